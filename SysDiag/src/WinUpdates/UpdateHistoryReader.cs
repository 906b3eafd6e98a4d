/*
 * Reads update history through late-bound COM calls, mapping up to a caller-set number of records
 * into UpdateHistoryEntry values and handing the three COM objects back in reverse order even when
 * a call throws.
 */
using System;
using System.Collections.Generic;

namespace WinUpdates;

public class UpdateHistoryReader
{
  public List<UpdateHistoryEntry> GetRecent(int maximumEntries = 200)
  {
    // Zero or negative limits are rejected before any COM object is created.
    if (maximumEntries < 1)
    {
      throw new ArgumentOutOfRangeException(nameof(maximumEntries));
    }

    object? session = null;
    object? searcher = null;
    object? history = null;

    try
    {
      session = UpdateCom.CreateSession();
      searcher = ((dynamic)session).CreateUpdateSearcher();
      int total = Convert.ToInt32(((dynamic)searcher).GetTotalHistoryCount());
      // Taking the smaller keeps the query within the stored history: a limit of 200 with 45
      // records yields 45.
      int count = Math.Min(total, maximumEntries);
      history = ((dynamic)searcher).QueryHistory(0, count);
      List<UpdateHistoryEntry> entries = [];

      for (int index = 0; index < count; index++)
      {
        dynamic entry = ((dynamic)history).Item(index);
        int operation = Convert.ToInt32(entry.Operation);
        int result = Convert.ToInt32(entry.ResultCode);

        // Operation 2 maps to Uninstall; every other code, unknown ones included, reads as
        // Install.
        entries.Add(new UpdateHistoryEntry(
            Convert.ToDateTime(entry.Date).ToLocalTime(),
            entry.Title?.ToString() ?? "Unknown update",
            entry.Description?.ToString() ?? string.Empty,
            operation == 2 ? "Uninstall" : "Install",
            UpdateCom.ResultCodeToString(result),
            Convert.ToInt32(entry.HResult),
            entry.ClientApplicationID?.ToString() ?? "Unknown",
            entry.SupportUrl?.ToString() ?? string.Empty));
      }

      return entries;
    }
    finally
    {
      // A variable still null here means an earlier step threw before that object was created.
      UpdateCom.Release(history);
      UpdateCom.Release(searcher);
      UpdateCom.Release(session);
    }
  }
}
