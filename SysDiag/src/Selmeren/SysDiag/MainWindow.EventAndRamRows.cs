/*
 * Defines the row objects that the main window's event log and RAM tables display. EventRow holds
 * one event record and fills in a blank summary title, detail or recommended action from its other
 * fields. EventGroupRow collapses an EvidenceGroup of EventRows into one row: the group supplies
 * count, time range and source fields, the latest record supplies the summary text, and the
 * records together decide the triage label. RamRow holds one memory module's fields as
 * preformatted strings, and each row's ToString gives a compact one-line text form of it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using LanmeRix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmeren.SysDiag;

/// <summary>
/// Main application window.
/// </summary>
public sealed partial class MainWindow : Window
{
    // --- Nested types ---

    /// <summary>
    /// Represents a row in the recent dumps table.
    /// </summary>
    public sealed partial record DumpRow;

    /// <summary>
    /// Represents a row in the event logs list.
    /// </summary>
    public sealed class EventRow
    {
        public EventRow(int id, string level, string provider, DateTime? timeCreated, string logName, string message, string summaryTitle, string summaryDetail, string recommendedAction, string triageLabel, string triageDetail, bool isMiscellaneous, SolidColorBrush triageBrush, SolidColorBrush severityBrush)
        {
            Id = id;
            Level = level;
            Provider = provider;
            TimeCreated = timeCreated;
            LogName = logName;
            Message = message;
            // A blank title is built from provider and id, so provider "Disk" with id 7 gives
            // "Disk event 7".
            SummaryTitle = String.IsNullOrWhiteSpace(summaryTitle) ? provider + " event " + id : summaryTitle;
                // A blank detail falls back to the message passed through TrimForDisplay with a
                // limit of 340.
                SummaryDetail = String.IsNullOrWhiteSpace(summaryDetail) ? TrimForDisplay(message, 340) : summaryDetail;
            RecommendedAction = String.IsNullOrWhiteSpace(recommendedAction) ? "Use the event time to compare this with other diagnostics." : recommendedAction;
            TriageLabel = triageLabel;
            TriageDetail = triageDetail;
            IsMiscellaneous = isMiscellaneous;
            TriageBrush = triageBrush;
            SeverityBrush = severityBrush;
        }

        public int Id { get; }

        public string Level { get; }

        public string Provider { get; }

        public DateTime? TimeCreated { get; }

        public string LogName { get; }

        public string Message { get; }

        public string SummaryTitle { get; }

        public string SummaryDetail { get; }

        public string RecommendedAction { get; }

        public string TriageLabel { get; }

        public string TriageDetail { get; }

        public bool IsMiscellaneous { get; }

        public SolidColorBrush TriageBrush { get; }

        public SolidColorBrush SeverityBrush { get; }

        /// <summary>
        /// A missing creation time shows as "Unknown"; the month name in "dd MMM yyyy HH:mm"
        /// follows the current culture.
        /// </summary>
        public string TimeText => TimeCreated?.ToString("dd MMM yyyy HH:mm") ?? "Unknown";

        public string TechnicalText => $"{Provider} | Event {Id} | {LogName}";

        public override string ToString()
        {
            return $"{SummaryTitle}. {Level}. {TimeText}";
        }
    }

    /// <summary>
    /// Represents a grouped row in the event logs list (counter collapsed).
    /// </summary>
    public sealed class EventGroupRow
    {
        public EventGroupRow(EvidenceGroup<MainWindow.EventRow> group, SolidColorBrush triageBrush, SolidColorBrush severityBrush)
        {
            Level = group.Severity;
            Provider = group.Source;
            LogName = group.Category;
            EventIdText = "Event " + group.EventKey;
            // A non-numeric EventKey gives an Id of 0, while EventIdText still shows the raw key.
            Id = int.TryParse(group.EventKey, out int parsedId) ? parsedId : 0;
            Message = group.LatestMessage;
            Count = group.Count;
            // A count of 0 or 1 reads "1 record"; a count of 5 reads "5 repeated records".
            CountText = Count <= 1 ? "1 record" : Count + " repeated records";
            RawRecordsHeaderText = Count <= 1 ? "Recorded details" : "Recorded details in this repeated group";
            FirstSeenText = FormatNullableDate(group.FirstSeen);
            LastSeenText = FormatNullableDate(group.LastSeen);
            // For repeated groups the range runs from the newest time to the oldest, as "LastSeen
            // - FirstSeen".
            TimeText = Count <= 1 ? LastSeenText : LastSeenText + " - " + FirstSeenText;
            RawEvents = group.Items;

            // The summary fields come from the group's latest record, while the triage label and
            // detail come from its first record.
            var first = group.Items.FirstOrDefault();
            var latest = group.Latest;
            SummaryTitle = latest.SummaryTitle;
            SummaryDetail = latest.SummaryDetail;
            RecommendedAction = latest.RecommendedAction;
            // One miscellaneous record marks the whole group "Miscellaneous", whatever the first
            // record's label is; otherwise the first record's label is used, or "Actionable" when
            // there is no first record or its label is null.
            bool anyMisc = group.Items.Any(r => r.IsMiscellaneous);
            TriageLabel = anyMisc ? "Miscellaneous" : first?.TriageLabel ?? "Actionable";
            // The detail still comes from the first record even when the label has been switched
            // to "Miscellaneous".
            TriageDetail = first?.TriageDetail ?? "";
            TriageBrush = triageBrush;
            SeverityBrush = severityBrush;
        }

        public int Id { get; }
        public string Level { get; }
        public string Provider { get; }
        public string LogName { get; }
        public string EventIdText { get; }
        public string Message { get; }
        public int Count { get; }
        public string CountText { get; }
        public string RawRecordsHeaderText { get; }
        public string FirstSeenText { get; }
        public string LastSeenText { get; }
        public string TimeText { get; }
        public string SummaryTitle { get; }
        public string SummaryDetail { get; }
        public string RecommendedAction { get; }
        /// <summary>
        /// EventIdText is used here instead of Id, so a non-numeric key still shows as it is.
        /// </summary>
        public string TechnicalText => $"{Provider} | {EventIdText} | {LogName}";
        public IReadOnlyList<EventRow> RawEvents { get; }
        public string TriageLabel { get; }
        public string TriageDetail { get; }
        public SolidColorBrush TriageBrush { get; }
        public SolidColorBrush SeverityBrush { get; }

        public override string ToString()
        {
            return $"{SummaryTitle}. {CountText}. {TimeText}";
        }
    }

    /// <summary>
    /// Triage information for event log entries.
    /// </summary>
    private sealed record EventTriageInfo(string Label, string Title, string Detail, string RecommendedAction, bool IsMiscellaneous, SolidColorBrush Brush);

    /// <summary>
    /// Represents a row in the RAM memory table.
    /// </summary>
    public sealed partial record RamRow(
        string Module,
        string Slot,
        string Manufacturer,
        string Type,
        string Capacity,
        string Speed,
        string PartNumber,
        string SerialNumber)
    {
        /// <summary>
        /// The part number and serial number are left out of this one-line form.
        /// </summary>
        public override string ToString() =>
            $"{Module}. {Slot}. {Capacity}. {Speed}. {Type}. {Manufacturer}";
    }
}
