/*
 * Holds one timestamped record that backs a correlation insight, set once through the constructor
 * since every setter is private; CorrelationInsight counts these to weigh its default score and
 * lead reason.
 */
using System;

namespace LanmeRix.Correlation;

public sealed class CorrelationInsightStep
{
    public string Role { get; private set; }
    public DateTime Time { get; private set; }
    /// <summary>
    /// The month abbreviation follows the current culture, and seconds are dropped.
    /// </summary>
    public string TimeText => Time.ToString("dd MMM yyyy HH:mm");
    public string Category { get; private set; }
    public string Severity { get; private set; }
    public string Title { get; private set; }
    public string Source { get; private set; }
    public string Evidence { get; private set; }

    public CorrelationInsightStep(
        string role,
        DateTime time,
        string category,
        string severity,
        string title,
        string source,
        string evidence)
    {
        Role = role;
        Time = time;
        Category = category;
        Severity = severity;
        Title = title;
        Source = source;
        Evidence = evidence;
    }
}
