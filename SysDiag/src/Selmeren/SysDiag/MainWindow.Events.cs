using System.Text;
using LanmeRix;
using LanmeRix.Assistant;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private const int OverviewRecentEventCount = 5;
    private Dictionary<EventLogRecordInfo, DiagnosticExplanation?> currentEventExplanations = new();

    private async Task LoadEventsAsync()
    {
        if (isWindowClosing || isLoadingEvents) return;
        isLoadingEvents = true;
        RefreshEventsButton.IsEnabled = false;
        EventProgress.IsActive = true;
        EventProgress.Visibility = Visibility.Visible;
        SetPageLoading(EventsPage, "Events", true, "Reading event logs...", "Reading the newest critical, error, and warning events of the System and Application logs.", AssistantPoseExplain);
        try
        {
            var (events, explanations) = await RunShutdownTrackedAsync(() =>
            {
                var logs = new EventLogs();
                return (logs, logs.Events.ToDictionary(
                    record => record,
                    record => DiagnosticKnowledgeBase.ExplainText($"{record.Provider} Event ID {record.Id}: {record.Message}").FirstOrDefault()));
            });
            if (isWindowClosing) return;
            currentEvents = events;
            currentEventExplanations = explanations;
            ApplyEventFilter();
            ApplyOverviewEvents(events);
            hasLoadedEvents = true;
            SetLastUpdatedForPage($"Events updated {DateTime.Now:HH:mm:ss}", "Events");
        }
        catch (Exception e)
        {
            if (isWindowClosing) return;
            EventDetailTitle.Text = "Event log scan failed";
            EventDetailMessage.Text = e.Message;
            OverviewEventValue.Text = "Event logs unavailable";
            OverviewEventMeta.Text = e.Message;
            if (ShouldShowLoadFailureDialog("Events"))
            {
                var dlg = new ContentDialog { XamlRoot = RootGrid.XamlRoot, Title = "Event log scan failed", Content = e.Message, CloseButtonText = "Close" };
                await dlg.ShowAsync();
            }
        }
        finally
        {
            if (!isWindowClosing)
            {
                EventProgress.IsActive = false;
                EventProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(EventsPage, "Events", false);
                RefreshEventsButton.IsEnabled = true;
            }
            isLoadingEvents = false;
        }
    }

    private async void RefreshEventsButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadEventsAsync();
    }

    private void EventFilter_Changed(object sender, RoutedEventArgs e)
    {
        ApplyEventFilter();
    }

    private void EventList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ShowEventDetails(EventList.SelectedItem as EventGroupRow);
    }

    private void EventGroupExpander_Expanding(Expander sender, ExpanderExpandingEventArgs args)
    {
        if (sender.DataContext is not EventGroupRow group)
        {
            return;
        }

        var records = new TextBlock { TextWrapping = TextWrapping.Wrap };
        SetCopyableDiagnosticText(records, string.Join(Environment.NewLine + Environment.NewLine, group.RawEvents.Select(row => $"{row.TimeText} | {row.Level} | {row.TechnicalText}{Environment.NewLine}{row.Message}")));
        sender.Content = records;
    }

    private void CopyEventButton_Click(object sender, RoutedEventArgs e)
    {
        if (EventList.SelectedItem is EventGroupRow row)
        {
            CopyTextToClipboard(BuildEventDetailsText(row));
        }
    }

    private async void ExportEventsButton_Click(object sender, RoutedEventArgs e)
    {
        if (currentEvents is null) return;
        var path = NativeSaveFileDialog.Show(
            WindowNative.GetWindowHandle(this),
            "Export events",
            "SysDiag-events-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".csv",
            "CSV files (*.csv)\0*.csv\0All files (*.*)\0*.*\0\0",
            "csv");
        if (path is null) return;

        var records = FilterCurrentEvents();
        try
        {
            await RunShutdownTrackedAsync(() =>
            {
                File.WriteAllText(path, EventLogs.ToCsv(records), new UTF8Encoding(false));
                return path;
            });
            await ShowDiskManagerResultDialogAsync("Events exported", $"{records.Count} event(s) saved to {path}");
        }
        catch (Exception ex)
        {
            await ShowDiskManagerResultDialogAsync("Event export failed", ex.Message);
        }
    }

    private List<EventLogRecordInfo> FilterCurrentEvents()
    {
        return currentEvents?.Filter(ReadEventFilterTag(EventScopeFilter), ReadEventFilterTag(EventSeverityFilter), EventSearchBox.Text) ?? [];
    }

    private void ApplyEventFilter()
    {
        if (currentEvents is null)
        {
            return;
        }

        var rows = FilterCurrentEvents().Select(CreateEventRow).ToList();
        var groups = GroupEventRows(rows);
        EventList.ItemsSource = groups;
        EventVisibleBadge.Text = $"{rows.Count} event(s) in {groups.Count} group(s)";
        EventCriticalBadge.Text = $"{rows.Count(row => row.Level is "Critical" or "Error")} critical or error";
        EventWarningBadge.Text = $"{rows.Count(row => row.Level == "Warning")} warning(s)";
        EventMiscBadge.Text = $"{rows.Count(row => row.IsMiscellaneous)} miscellaneous";
        EventList.SelectedItem = groups.FirstOrDefault();
        ShowEventDetails(groups.FirstOrDefault());
    }

    private void ApplyOverviewEvents(EventLogs events)
    {
        var problems = events.CriticalCount + events.ErrorCount;
        OverviewEventValue.Text = problems == 0 ? "No critical or error events" : $"{problems} critical or error event(s)";
        OverviewEventMeta.Text = $"{events.WarningCount} warning(s) | newest {FormatNullableDate(events.Events.FirstOrDefault()?.TimeCreated)} | System and Application logs";
        OverviewSystemEventsCard.BorderBrush = problems > 0 ? CriticalBrush : events.WarningCount > 0 ? WarningBrush : HealthyBrush;
        OverviewSystemEventsCard.BorderThickness = new Thickness(1);
        RecentEventsList.ItemsSource = GroupEventRows(events.Events.Select(CreateEventRow).ToList()).Take(OverviewRecentEventCount).ToList();
    }

    private void ShowEventDetails(EventGroupRow? row)
    {
        CopyEventButton.IsEnabled = row is not null;
        if (row is null)
        {
            EventDetailTitle.Text = "No event selected";
            EventDetailMeta.Text = currentEvents is null || currentEvents.Events.Count == 0 ? "No events were read." : "No event matches the filters.";
            EventDetailMessage.Text = string.Empty;
            return;
        }

        EventDetailTitle.Text = row.SummaryTitle;
        EventDetailMeta.Text = $"{row.Level} | {row.TechnicalText} | {row.CountText} | {row.TimeText} | {row.TriageLabel}";
        SetCopyableDiagnosticText(EventDetailMessage, BuildEventDetailsText(row));
    }

    private static string BuildEventDetailsText(EventGroupRow row)
    {
        var text = new StringBuilder();
        text.AppendLine(row.SummaryTitle);
        text.AppendLine($"{row.Level} | {row.TechnicalText} | {row.CountText} | First seen {row.FirstSeenText} | Last seen {row.LastSeenText}");
        text.AppendLine();
        text.AppendLine(row.SummaryDetail);
        text.AppendLine();
        text.AppendLine($"{row.TriageLabel}: {row.TriageDetail}");
        text.AppendLine("Recommended action: " + row.RecommendedAction);
        text.AppendLine();
        text.AppendLine(row.Message);
        return text.ToString().TrimEnd();
    }

    private EventRow CreateEventRow(EventLogRecordInfo record)
    {
        currentEventExplanations.TryGetValue(record, out var explanation);
        var triage = TriageEvent(record, explanation);
        return new EventRow(
            record.Id,
            record.Level,
            record.Provider,
            record.TimeCreated,
            record.LogName,
            record.Message,
            triage.Title,
            explanation?.PlainMeaning ?? string.Empty,
            triage.RecommendedAction,
            triage.Label,
            triage.Detail,
            triage.IsMiscellaneous,
            triage.Brush,
            EventSeverityBrush(record.Level));
    }

    private static List<EventGroupRow> GroupEventRows(List<EventRow> rows)
    {
        return EvidenceGroup<EventRow>.Group(
                rows,
                row => (row.Level, row.Provider, row.LogName, row.Id.ToString()),
                row => row.TimeCreated,
                row => row.Message)
            .Select(group => new EventGroupRow(group, group.Latest.TriageBrush, group.Latest.SeverityBrush))
            .ToList();
    }

    private static EventTriageInfo TriageEvent(EventLogRecordInfo record, DiagnosticExplanation? explanation)
    {
        if (explanation is not null)
        {
            return new EventTriageInfo("Actionable", explanation.Title, explanation.WhyItMatters, explanation.NextChecks, false, EventSeverityBrush(record.Level));
        }

        if (record.Level is "Critical" or "Error")
        {
            return new EventTriageInfo("Actionable", string.Empty, "Critical and error events are worth comparing with the time of the problem.", string.Empty, false, EventSeverityBrush(record.Level));
        }

        return new EventTriageInfo("Miscellaneous", string.Empty, "Windows records warnings like this during normal operation; it matters when it repeats or sits next to a problem.", string.Empty, true, MutedBrush);
    }

    private static SolidColorBrush EventSeverityBrush(string level)
    {
        return level switch
        {
            "Critical" or "Error" => CriticalBrush,
            "Warning" => WarningBrush,
            _ => MutedBrush
        };
    }

    private static string ReadEventFilterTag(ComboBox filter)
    {
        return (filter.SelectedItem as ComboBoxItem)?.Tag as string ?? EventLogs.AllScope;
    }

    private static string FormatNullableDate(DateTime? value)
    {
        return value?.ToString("dd MMM yyyy HH:mm") ?? "Unknown";
    }

    private static string TrimForDisplay(string text, int maximumLength)
    {
        var oneLine = (text ?? string.Empty).ReplaceLineEndings(" ").Trim();
        return oneLine.Length <= maximumLength ? oneLine : oneLine[..(maximumLength - 3)].TrimEnd() + "...";
    }
}
