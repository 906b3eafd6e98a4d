using System;
using System.Collections.Generic;
using System.Linq;

namespace LanmeRix;

/// <summary>
/// Repeated evidence records (same severity, source, category and event key) shown as one row, newest record first.
/// </summary>
public sealed class EvidenceGroup<T>
{
    public string Severity { get; private set; }
    public string Source { get; private set; }
    public string Category { get; private set; }
    public string EventKey { get; private set; }
    public IReadOnlyList<T> Items { get; private set; }
    public T Latest => Items[0];
    public string LatestMessage { get; private set; }
    public int Count => Items.Count;
    public DateTime? FirstSeen { get; private set; }
    public DateTime? LastSeen { get; private set; }

    private EvidenceGroup(string severity, string source, string category, string eventKey, IReadOnlyList<T> items, string latestMessage, DateTime? firstSeen, DateTime? lastSeen)
    {
        Severity = severity;
        Source = source;
        Category = category;
        EventKey = eventKey;
        Items = items;
        LatestMessage = latestMessage;
        FirstSeen = firstSeen;
        LastSeen = lastSeen;
    }

    /// <summary>
    /// Groups the records by their key; groups come newest first.
    /// </summary>
    public static List<EvidenceGroup<T>> Group(
        IEnumerable<T> records,
        Func<T, (string Severity, string Source, string Category, string EventKey)> key,
        Func<T, DateTime?> time,
        Func<T, string> message)
    {
        return records
            .GroupBy(key)
            .Select(group =>
            {
                List<T> items = group.OrderByDescending(record => time(record) ?? DateTime.MinValue).ToList();
                List<DateTime> times = items.Select(time).Where(value => value.HasValue).Select(value => value!.Value).ToList();
                return new EvidenceGroup<T>(
                    group.Key.Severity,
                    group.Key.Source,
                    group.Key.Category,
                    group.Key.EventKey,
                    items,
                    message(items[0]),
                    times.Count == 0 ? null : times.Min(),
                    times.Count == 0 ? null : times.Max());
            })
            .OrderByDescending(group => group.LastSeen ?? DateTime.MinValue)
            .ToList();
    }
}
