/*
 * Holds one entry of a correlation timeline: a timestamp plus seven text fields, all set once by
 * the constructor and exposed read-only.
 */
namespace LanmeRix.Correlation
{
    public sealed class CorrelationTimelineItem
    {
        public DateTime Time { get; private set; }

        public string Category { get; private set; }

        public string Severity { get; private set; }

        public string Title { get; private set; }

        public string Detail { get; private set; }

        public string Source { get; private set; }

        public string Evidence { get; private set; }

        public string Reference { get; private set; }

        /// <summary>
        /// Stores each argument exactly as given, with no null, empty or range checks, so any text
        /// property may end up null.
        /// </summary>
        public CorrelationTimelineItem(DateTime time,
                                       string category,
                                       string severity,
                                       string title,
                                       string detail,
                                       string source,
                                       string evidence,
                                       string reference)
        {
            Time = time;
            Category = category;
            Severity = severity;
            Title = title;
            Detail = detail;
            Source = source;
            Evidence = evidence;
            Reference = reference;
        }

        /// <summary>
        /// Prints the time to the minute, then severity, title and detail separated by ". ";
        /// seconds are dropped, and category, source, evidence and reference are left out.
        /// </summary>
        public override string ToString() => $"{Time:yyyy-MM-dd HH:mm}. {Severity}. {Title}. {Detail}";
    }
}
