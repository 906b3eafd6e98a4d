using System.Globalization;
using LanmeRix.Reliability;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private List<ReliabilityRecordRow> reliabilityRecordRows = [];

    public sealed record DiagnosticFindingRow(
        string Severity,
        string Title,
        string Detail,
        string Recommendation,
        string Source,
        SolidColorBrush SeverityBrush)
    {
        public override string ToString() =>
            $"{Severity}. {Title}. {Detail}" +
            (string.IsNullOrWhiteSpace(Recommendation) ? "" : $"{Environment.NewLine}{Recommendation}") +
            (string.IsNullOrWhiteSpace(Source) ? "" : $"{Environment.NewLine}Source: {Source}");
    }

    public sealed record ReliabilityRecordRow(
        DateTime TimeGenerated,
        string Category,
        string Severity,
        string ProductName,
        string SourceName,
        string EventIdText,
        string Message,
        string DiagnosticToken,
        string ActionLabel,
        string ActionTarget,
        SolidColorBrush SeverityBrush)
    {
        public string TimeText => TimeGenerated.ToString("dd MMM yyyy HH:mm");

        public string DetailsText =>
            $"{TimeText} | {Severity} | {Category}{Environment.NewLine}" +
            $"Product: {ProductName}{Environment.NewLine}" +
            $"Source: {SourceName} | {EventIdText}{Environment.NewLine}" +
            Message;

        public override string ToString() => $"{TimeText}. {Severity}. {Category}. {ProductName}. {SourceName}. {Message}";
    }

    private async void RefreshReliabilityButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadReliabilityAsync();
    }

    private void ReliabilityFilter_Changed(object sender, RoutedEventArgs e)
    {
        ApplyReliabilityFilter();
    }

    private void CopyReliabilityDetailsButton_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is ReliabilityRecordRow row)
        {
            CopyTextToClipboard(row.DetailsText);
        }
    }

    private void ReliabilityActionButton_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is ReliabilityRecordRow row)
        {
            SelectNavigationItem(row.ActionTarget);
        }
    }

    private void ApplyReliabilityHistory(ReliabilityHistoryInfo info)
    {
        ReliabilityScoreText.Text = info.LatestStabilityIndex is double latest
            ? $"{latest.ToString("0.##", CultureInfo.InvariantCulture)} / 10"
            : "No stability score";
        ReliabilityScoreMetaText.Text = info.AverageStabilityIndex is double average
            ? $"Average {average.ToString("0.##", CultureInfo.InvariantCulture)} over {info.StabilitySamples.Count} sample(s)"
            : "Windows returned no stability index samples.";
        ReliabilityCriticalText.Text = $"{info.CriticalCount} critical record(s)";
        ReliabilityAppFailureText.Text = $"{info.AppFailureCount} application failure(s), {info.WindowsFailureCount} Windows failure(s)";
        ReliabilityUpdateText.Text = $"{info.UpdateOrInstallCount} update or install record(s)";
        ReliabilityOverallText.Text = info.OverallStatus;
        ReliabilityWarningText.Text = info.Warnings.Count == 0
            ? $"Read {info.Records.Count} reliability record(s) at {info.CollectedAt:HH:mm:ss}."
            : string.Join(Environment.NewLine, info.Warnings);

        var findings = info.Findings
            .Select(finding => new DiagnosticFindingRow(finding.Severity, finding.Title, finding.Detail, finding.Guidance, finding.Source, GetSeverityBrush(finding.Severity)))
            .ToList();
        ReliabilityFindingList.ItemsSource = findings;

        ReliabilityTriageActionPanel.Children.Clear();
        var lead = findings.FirstOrDefault(finding => finding.Severity == "Critical") ?? findings.FirstOrDefault(finding => finding.Severity == "Warning");
        if (lead is not null)
        {
            ReliabilityTriageActionPanel.Children.Add(new TextBlock { Text = lead.Title, Foreground = lead.SeverityBrush, TextWrapping = TextWrapping.Wrap });
            ReliabilityTriageActionPanel.Children.Add(new TextBlock { Text = lead.Recommendation, TextWrapping = TextWrapping.Wrap });
        }

        reliabilityRecordRows = info.Records
            .Select(record =>
            {
                var (label, target) = GetReliabilityRecordAction(record.Category);
                return new ReliabilityRecordRow(
                    record.TimeGenerated,
                    record.Category,
                    record.Severity,
                    record.ProductName,
                    record.SourceName,
                    $"Event {record.EventId}",
                    record.Message,
                    FindDiagnosticToken(record.Message, record.ProductName),
                    label,
                    target,
                    GetSeverityBrush(record.Severity));
            })
            .ToList();
        ApplyReliabilityFilter();
    }

    private void ApplyReliabilityFilter()
    {
        var search = ReliabilitySearchBox.Text?.Trim() ?? "";
        var severity = GetSelectedFilterTag(ReliabilitySeverityFilter);
        var category = GetSelectedFilterTag(ReliabilityCategoryFilter);
        var days = int.TryParse(GetSelectedFilterTag(ReliabilityDateRangeFilter), out var parsedDays) ? parsedDays : 0;
        var since = days > 0 ? DateTime.Now.AddDays(-days) : DateTime.MinValue;

        var rows = reliabilityRecordRows
            .Where(row => severity.Length == 0 || row.Severity == severity)
            .Where(row => category.Length == 0 || row.Category == category)
            .Where(row => row.TimeGenerated >= since)
            .Where(row => search.Length == 0 || row.DetailsText.Contains(search, StringComparison.OrdinalIgnoreCase))
            .ToList();

        ReliabilityRecordList.ItemsSource = rows;
        ReliabilityRecordCountText.Text = $"{rows.Count} of {reliabilityRecordRows.Count} record(s)";
    }

    private static (string Label, string Target) GetReliabilityRecordAction(string category)
    {
        return category switch
        {
            "Application failure" => ("Open Events", "Events"),
            "Windows failure" => ("Open crash dumps", "Dumps"),
            "Windows Update" or "Install / uninstall" => ("Open Updates", "Updates"),
            "Driver / device" => ("Open Device Manager", "Pcie"),
            _ => ("Open Timeline", "Timeline")
        };
    }

    private static string GetSelectedFilterTag(ComboBox comboBox)
    {
        return (comboBox.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
    }
}
