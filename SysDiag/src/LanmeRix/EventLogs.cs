using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;
using System.Text;

namespace LanmeRix;

/// <summary>
/// The newest critical, error and warning records of the System and Application event logs.
/// </summary>
public class EventLogs
{
    public const string AllScope = "All";
    private const int MaximumEventsPerLog = 250;
    private const string ProblemEventQuery = "*[System[(Level=1 or Level=2 or Level=3)]]";

    public static readonly string[] LogNames = ["System", "Application"];

    public DateTime CollectedAt { get; private set; } = DateTime.Now;

    public List<EventLogRecordInfo> Events { get; private set; } = [];

    public int CriticalCount => Events.Count(record => record.Level == "Critical");

    public int ErrorCount => Events.Count(record => record.Level == "Error");

    public int WarningCount => Events.Count(record => record.Level == "Warning");

    public EventLogs()
    {
        foreach (string logName in LogNames)
        {
            Events.AddRange(ReadLog(logName));
        }

        Events = Events.OrderByDescending(record => record.TimeCreated ?? DateTime.MinValue).ToList();
    }

    internal EventLogs(List<EventLogRecordInfo> events)
    {
        Events = events;
    }

    /// <summary>
    /// The records of one log (or all logs), of one level (or all levels), whose provider, event ID, log or message contains the search text.
    /// </summary>
    public List<EventLogRecordInfo> Filter(string logName, string level, string search)
    {
        return Events
            .Where(record => IsAll(logName) || record.LogName.Equals(logName, StringComparison.OrdinalIgnoreCase))
            .Where(record => IsAll(level) || record.Level.Equals(level, StringComparison.OrdinalIgnoreCase))
            .Where(record => string.IsNullOrWhiteSpace(search) || record.SearchText.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    public static string ToCsv(IEnumerable<EventLogRecordInfo> records)
    {
        var csv = new StringBuilder();
        csv.AppendLine("TimeCreated,LogName,Level,Provider,EventId,Message");
        foreach (EventLogRecordInfo record in records)
        {
            csv.AppendLine(string.Join(",",
                CsvField(record.TimeCreated?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) ?? ""),
                CsvField(record.LogName),
                CsvField(record.Level),
                CsvField(record.Provider),
                record.Id.ToString(CultureInfo.InvariantCulture),
                CsvField(record.Message)));
        }

        return csv.ToString();
    }

    private static bool IsAll(string value)
    {
        return string.IsNullOrWhiteSpace(value) || value.Equals(AllScope, StringComparison.OrdinalIgnoreCase);
    }

    private static string CsvField(string value)
    {
        return "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
    }

    private static List<EventLogRecordInfo> ReadLog(string logName)
    {
        List<EventLogRecordInfo> events = [];
        EventLogQuery query = new(logName, PathType.LogName, ProblemEventQuery)
        {
            ReverseDirection = true
        };

        using EventLogReader reader = new(query);
        while (events.Count < MaximumEventsPerLog)
        {
            using EventRecord? record = reader.ReadEvent();
            if (record is null)
                break;

            events.Add(new EventLogRecordInfo(
                record.Id,
                FormatLevel(record.Level),
                record.ProviderName ?? "Unknown",
                record.TimeCreated,
                logName,
                ReadEventDescription(record)));
        }

        return events;
    }

    private static string FormatLevel(byte? level)
    {
        return level switch
        {
            1 => "Critical",
            2 => "Error",
            3 => "Warning",
            _ => "Information"
        };
    }

    private static string ReadEventDescription(EventRecord record)
    {
        try
        {
            return record.FormatDescription() ?? "No description available";
        }
        catch (EventLogException)
        {
            return "No description available";
        }
    }
}

public class EventLogRecordInfo
{
    public int Id { get; private set; }
    public string Level { get; private set; }
    public string Provider { get; private set; }
    public DateTime? TimeCreated { get; private set; }
    public string LogName { get; private set; }
    public string Message { get; private set; }

    internal string SearchText => $"{Provider} {Id} {LogName} {Message}";

    public EventLogRecordInfo(int id, string level, string provider, DateTime? timeCreated, string logName, string message)
    {
        Id = id;
        Level = level;
        Provider = provider;
        TimeCreated = timeCreated;
        LogName = logName;
        Message = message;
    }
}
