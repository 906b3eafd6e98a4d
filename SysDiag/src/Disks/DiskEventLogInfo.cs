/*
 * Turns the raw event records collected for one disk into display rows of text. Each record
 * becomes one row, in the same order as the context's list. Missing timestamps become "Unknown",
 * and the other fields are copied across unchanged.
 */
using System.Collections.Generic;

namespace Disks;

/// <summary>
/// One event-log entry as display strings, and the defaults stand for any field that is never set.
/// </summary>
public sealed class DiskEventRecordInfo
{
    public string TimeCreated { get; init; } = "Unknown";
    public string LogName { get; init; } = "Unknown";
    public string Provider { get; init; } = "Unknown";
    public string EventId { get; init; } = "Unknown";
    public string Level { get; init; } = "Unknown";
    public string Message { get; init; } = "No message";
}

public sealed class DiskEventLogInfo
{
    public IReadOnlyList<DiskEventRecordInfo> RecentEvents { get; init; } = [];

    /// <summary>
    /// An empty EventRecords list gives an empty RecentEvents list, not null.
    /// </summary>
    internal static DiskEventLogInfo FromContext(DiskDiagnosticContext context)
    {
        List<DiskEventRecordInfo> events = [];
        foreach (DiskEventData record in context.EventRecords)
        {
            // TimeCreated is nullable: a present value prints as, e.g., "2021-03-04 05:06:07" in
            // 24-hour form, and a missing one prints as "Unknown".
            events.Add(new DiskEventRecordInfo
            {
                TimeCreated = record.TimeCreated?.ToString("yyyy-MM-dd HH:mm:ss") ?? "Unknown",
                LogName = record.LogName,
                Provider = record.ProviderName,
                EventId = record.EventId.ToString(),
                Level = record.Level,
                Message = record.Message
            });
        }

        return new DiskEventLogInfo
        {
            RecentEvents = events
        };
    }
}
