using LanmeRix.Correlation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    public sealed partial record TimelineInvestigationPointRow(int Number, string Text)
    {
        public override string ToString() => $"{Number}. {Text}";
    }

    public sealed record TimelineInsightRow(
        string Title,
        string Severity,
        string Confidence,
        int Score,
        string TimeText,
        string Detail,
        string Evidence,
        string Recommendation,
        string LeadReason,
        IReadOnlyList<CorrelationInsightStepRow> Steps,
        string DiagnosticToken,
        SolidColorBrush SeverityBrush)
    {
        public override string ToString() =>
            $"{Severity}. {Confidence} (score {Score}). {Title}. {Detail}" +
            string.Concat(Steps.Select(step => $"{Environment.NewLine}{step.Role}: {step}"));
    }

    public sealed record TimelineEventRow(
        string TimeText,
        string Category,
        string Severity,
        string Title,
        string Detail,
        string Source,
        string Evidence,
        string DiagnosticToken,
        SolidColorBrush SeverityBrush)
    {
        public override string ToString() => $"{TimeText}. {Severity}. {Category}. {Title}. {Detail}";
    }

    private async void RefreshTimelineButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadTimelineAsync();
    }

    private void ApplyCorrelationTimeline(ProblemCorrelationTimeline timeline)
    {
        var items = timeline.Items;
        var insights = timeline.Insights;

        TimelineEventCountText.Text = $"{items.Count} timeline event(s)";
        TimelineInsightCountText.Text = $"{insights.Count} correlated lead(s)";
        TimelineWindowText.Text = items.Count == 0
            ? $"No events found. Scanned {timeline.CollectedAt:g}."
            : $"{items.Min(item => item.Time):g} to {items.Max(item => item.Time):g}. Scanned {timeline.CollectedAt:g}.";
        TimelineWarningText.Text = timeline.Warnings.Count == 0
            ? "All timeline sources were read."
            : $"{timeline.Warnings.Count} source(s) could not be read:" + string.Concat(timeline.Warnings.Select(warning => Environment.NewLine + "- " + warning));

        ApplyTimelineLead(insights.FirstOrDefault());

        TimelineInsightList.ItemsSource = insights
            .Select(insight => new TimelineInsightRow(
                insight.Title,
                insight.Severity,
                insight.Confidence,
                insight.Score,
                insight.ReferenceTime.ToString("dd MMM yyyy HH:mm"),
                insight.Detail,
                insight.Evidence,
                insight.Recommendation,
                insight.LeadReason,
                insight.EvidenceSteps.Select(BuildCorrelationInsightStepRow).ToList(),
                FindDiagnosticToken(insight.Evidence + " " + insight.Detail, insight.Title),
                GetSeverityBrush(insight.Severity)))
            .ToList();

        TimelineEventList.ItemsSource = items
            .Select(item => new TimelineEventRow(
                item.Time.ToString("dd MMM yyyy HH:mm"),
                item.Category,
                item.Severity,
                item.Title,
                item.Detail,
                item.Source,
                item.Evidence,
                FindDiagnosticToken(item.Evidence + " " + item.Detail, string.IsNullOrWhiteSpace(item.Reference) ? item.Title : item.Reference),
                GetSeverityBrush(item.Severity)))
            .ToList();
    }

    private void ApplyTimelineLead(CorrelationInsight? lead)
    {
        if (lead is null)
        {
            TimelineLeadTitleText.Text = "No correlated lead";
            TimelineLeadMetaText.Text = "";
            TimelineLeadDetailText.Text = "The scan did not find failures that line up in time. Review the timeline rows for single events.";
            TimelineLeadReasonText.Text = "";
            SetCopyableDiagnosticText(TimelineLeadEvidenceText, "");
            TimelineLeadRecommendationText.Text = "";
            TimelineLeadChainList.ItemsSource = null;
            TimelineInvestigationPathList.ItemsSource = null;
            TimelineSignalTrailList.ItemsSource = null;
            return;
        }

        TimelineLeadTitleText.Text = lead.Title;
        TimelineLeadMetaText.Text = $"{lead.Severity} | {lead.Confidence} | score {lead.Score} | {lead.ReferenceTime:g}";
        TimelineLeadDetailText.Text = lead.Detail;
        TimelineLeadReasonText.Text = lead.LeadReason;
        SetCopyableDiagnosticText(TimelineLeadEvidenceText, lead.Evidence);
        TimelineLeadRecommendationText.Text = lead.Recommendation;
        TimelineLeadChainList.ItemsSource = lead.EvidenceSteps.Select(BuildCorrelationInsightStepRow).ToList();
        TimelineSignalTrailList.ItemsSource = lead.EvidenceSteps
            .OrderBy(step => step.Time)
            .GroupBy(step => step.Category)
            .Select(group => new TimelineSignalTrailRow($"{group.Key} ({group.Count()})", GetSeverityBrush(group.First().Severity)))
            .ToList();
        TimelineInvestigationPathList.ItemsSource = lead.Recommendation
            .Split(". ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select((text, index) => new TimelineInvestigationPointRow(index + 1, text.TrimEnd('.') + "."))
            .ToList();
    }

    private static CorrelationInsightStepRow BuildCorrelationInsightStepRow(CorrelationInsightStep step)
    {
        return new CorrelationInsightStepRow(
            step.Role,
            step.TimeText,
            step.Category,
            step.Severity,
            step.Title,
            step.Source,
            step.Evidence,
            GetSeverityBrush(step.Severity));
    }

    private static SolidColorBrush GetSeverityBrush(string severity)
    {
        return severity switch
        {
            "Critical" or "Error" => CriticalBrush,
            "Warning" => WarningBrush,
            "Healthy" => HealthyBrush,
            "Info" => AccentBrush,
            _ => MutedBrush
        };
    }

    private static string FindDiagnosticToken(string text, string fallback)
    {
        var match = DiagnosticTokenPattern.Match(text ?? "");
        return match.Success ? match.Value : fallback;
    }
}
