using System;
using System.Collections.Generic;
using System.Linq;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    public IReadOnlyList<CorrelationTimelineItem> Items => BuildVisibleItems();

    public IReadOnlyList<CorrelationInsight> Insights => insights.AsReadOnly();

    internal ProblemCorrelationTimeline(IEnumerable<CorrelationTimelineItem> timelineItems, DateTime collectedAt)
    {
        CollectedAt = collectedAt;
        foreach (var item in timelineItems)
        {
            AddItem(item);
        }

        BuildInsights();
    }

    private void BuildInsights()
    {
        var ordered = items.OrderBy(item => item.Time).ToList();

        BuildStorageCenteredSynthesisInsight(ordered);
        BuildDeviceCenteredSynthesisInsight(ordered);
        BuildDisplayGpuCenteredSynthesisInsight(ordered);
        BuildMemoryPressureCenteredSynthesisInsight(ordered);
        BuildPowerTransitionCenteredSynthesisInsight(ordered);
        BuildServicingCenteredSynthesisInsight(ordered);
        BuildSystemIntegrityCenteredSynthesisInsight(ordered);
        BuildManagementComCenteredSynthesisInsight(ordered);
        BuildAccountProfileCenteredSynthesisInsight(ordered);
        BuildApplicationCrashPatternSynthesisInsight(ordered);
        BuildServiceFailurePatternSynthesisInsight(ordered);
        BuildCrashDumpCauseInsights(ordered);
        BuildIncidentTriggerInsights(ordered);
        BuildCrossSourceBurstInsights(ordered);
        BuildSourceAgreementInsights(ordered);
        BuildCurrentStateCorrelationInsights(ordered);
        BuildHardwareResourceInsights(ordered);
        BuildStorageRiskInsights(ordered);
        BuildUpdateFailureInsights(ordered);
        BuildCrashInsights(ordered);
        BuildInstallBeforeCrashInsights(ordered);
        BuildChangeImpactInsights(ordered);
        BuildRepeatedFailureInsights(ordered);
        BuildServiceClusterInsights(ordered);

        var ranked = insights
            .OrderByDescending(insight => insight.Score)
            .ThenByDescending(insight => insight.ReferenceTime)
            .ToList();
        insights.Clear();
        insights.AddRange(ranked);
    }

    private static IReadOnlyList<CorrelationInsightStep> BuildInsightSteps(params IEnumerable<(string Role, CorrelationTimelineItem Item)> steps)
    {
        return steps
            .Select(step => new CorrelationInsightStep(
                step.Role,
                step.Item.Time,
                step.Item.Category,
                step.Item.Severity,
                step.Item.Title,
                step.Item.Source,
                step.Item.Evidence))
            .ToList();
    }

    private static bool IsSelfDiagnosticItem(CorrelationTimelineItem item)
    {
        var text = BuildItemSearchText(item);
        return ContainsAny(text, "SysDiag")
            || text.Contains("ClientProcessId = " + Environment.ProcessId.ToString(System.Globalization.CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsFailureCategory(string category)
    {
        return category is "Application crash" or "Crash dump" or "Crash / unexpected shutdown" or "Service failure";
    }

    private static bool IsChangeCategory(string category)
    {
        return category is "Windows Update" or "Install / uninstall" or "Device / driver";
    }

    private static bool IsDirectSystemFailureFollowUp(CorrelationTimelineItem item)
    {
        return item.Category is "Crash dump" or "Crash / unexpected shutdown" or "Hardware error" or "Display / GPU";
    }

    private static bool IsUpdateFailureItem(CorrelationTimelineItem item)
    {
        return item.Category == "Windows Update" && IsLikelyUpdateFailureText(item.Title + " " + item.Detail);
    }

    private static string BuildUpdateFailureSignature(CorrelationTimelineItem item)
    {
        var identity = ExtractUpdateIdentity(item.Title + " " + item.Detail);
        return NormalizeInsightSignature(string.IsNullOrWhiteSpace(identity)
            ? StripSourceAgreementPrefix(item.Title, "Windows Update failed:", "Windows Update:")
            : identity);
    }

    private static bool IsApplicationRuntimeNoise(CorrelationTimelineItem item)
    {
        return item.Category == "Application crash"
            && (item.Title.StartsWith("Application error:", StringComparison.OrdinalIgnoreCase) || IsApplicationRuntimeNoiseText(BuildItemSearchText(item)));
    }

    private static int LeadCountBonus(int count)
    {
        return Math.Min(30, Math.Max(0, count) * 6);
    }

    private static int ScoreForGap(TimeSpan gap, int bonus)
    {
        gap = gap.Duration();
        var score = gap <= TimeSpan.FromMinutes(15) ? 92
            : gap <= TimeSpan.FromHours(1) ? 82
            : gap <= TimeSpan.FromHours(6) ? 70
            : gap <= TimeSpan.FromHours(24) ? 58
            : 46;
        return score + bonus;
    }

    private static string ConfidenceForGap(TimeSpan gap)
    {
        gap = gap.Duration();
        if (gap <= TimeSpan.FromMinutes(30))
        {
            return "Strong lead";
        }

        return gap <= TimeSpan.FromHours(12) ? "Possible lead" : "Context";
    }

    private static string BuildTimingOnlyConfidence(IReadOnlyList<CorrelationTimelineItem> failures, TimeSpan gap)
    {
        var confidence = ConfidenceForGap(gap);
        if (failures.Any(IsDirectSystemFailureFollowUp))
        {
            return confidence;
        }

        return confidence == "Strong lead" ? "Possible lead" : confidence;
    }

    private static string BuildTimingOnlyCaution(IReadOnlyList<CorrelationTimelineItem> failures, string changeLabel)
    {
        if (failures.Any(IsDirectSystemFailureFollowUp))
        {
            return string.Empty;
        }

        return " The timing lines up, but app or service failures can have unrelated causes; confirm that " + changeLabel + " touched the affected component before undoing it.";
    }

    private static string BuildTimingOnlyLeadReason(IReadOnlyList<CorrelationTimelineItem> failures, TimeSpan gap, string changeLabel)
    {
        if (failures.Any(IsDirectSystemFailureFollowUp))
        {
            return "Ranked from timing: a system-level failure followed the " + changeLabel + " after " + FormatAge(gap) + ".";
        }

        return "Ranked from timing only: the failure followed the " + changeLabel + " after " + FormatAge(gap) + ", which does not prove the cause.";
    }
}
