using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    private static string BuildManagementComSynthesisSubject(CorrelationTimelineItem item)
    {
        var title = StripSourceAgreementPrefix(item.Title, "Management warning:");
        return string.IsNullOrWhiteSpace(title) ? "Management or COM warning" : title.Trim();
    }

    private static string BuildManagementComSignalSignature(CorrelationTimelineItem item)
    {
        var title = BuildManagementComSynthesisSubject(item);
        return string.IsNullOrWhiteSpace(title)
            ? BuildTimelineItemSignature(item)
            : NormalizeInsightSignature(title);
    }

    private static bool IsManagementComContextSignal(CorrelationTimelineItem item)
    {
        return item.Category is "Network"
            or "Account / profile"
            or "Security / policy"
            or "Trust / certificate"
            or "Install / uninstall"
            or "System integrity"
            or "Windows Update"
            || IsUpdateFailureItem(item);
    }

    private static TimeSpan ManagementComFollowUpWindow(CorrelationTimelineItem item)
    {
        if (item.Category == "Install / uninstall" || IsUpdateFailureItem(item))
        {
            return TimeSpan.FromHours(48);
        }

        return item.Category is "Service failure" or "Scheduled task" or "Account / profile" or "Security / policy"
            ? TimeSpan.FromHours(24)
            : TimeSpan.FromHours(12);
    }

    private static TimeSpan ManagementComContextWindow(CorrelationTimelineItem item)
    {
        return item.Category is "Network" or "Trust / certificate" or "Install / uninstall" || IsUpdateFailureItem(item)
            ? TimeSpan.FromHours(48)
            : TimeSpan.FromHours(24);
    }

    private static IEnumerable<(string Label, CorrelationTimelineItem Item)> BuildManagementComSynthesisSteps(ManagementComSynthesisCandidate candidate)
    {
        foreach (var item in candidate.ContextSignals.TakeLast(2))
        {
            yield return ("Earlier context", item);
        }

        yield return ("First management or COM signal", candidate.ManagementSignals[0]);
        var latest = candidate.ManagementSignals[^1];
        if (!BuildTimelineItemSignature(latest).Equals(BuildTimelineItemSignature(candidate.ManagementSignals[0]), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest management or COM signal", latest);
        }

        foreach (var item in candidate.FollowUps.TakeLast(3))
        {
            yield return ("Follow-up symptom", item);
        }
    }

    private static string BuildManagementComSynthesisRecommendation(ManagementComSynthesisCandidate candidate)
    {
        var recommendation = "Open Event logs and Services first. Use the CLSID/APPID, WMI namespace, provider, client process, or WinRM details to find the owning app, service, or driver, and check its service state, account, and permissions before repairing WMI or DCOM globally.";
        if (candidate.ContextSignals.Any(item => item.Category is "Network" or "Trust / certificate"))
        {
            recommendation += " If network or trust warnings came first, check firewall, RPC, DNS, VPN, and remote-host reachability before changing local components.";
        }
        if (candidate.ContextSignals.Any(item => item.Category is "Install / uninstall" or "Windows Update") || candidate.ContextSignals.Any(IsUpdateFailureItem))
        {
            recommendation += " If an install or update came first, compare the changed package with the failing provider or COM server.";
        }
        if (candidate.FollowUps.Any(item => item.Category is "Service failure" or "Scheduled task"))
        {
            recommendation += " If services or scheduled tasks failed afterward, check whether they call the same WMI provider, COM server, or remote-management endpoint.";
        }

        return recommendation;
    }

    private static string BuildManagementComSynthesisLeadReason(ManagementComSynthesisCandidate candidate, int sourceCount, string subject)
    {
        var reason = $"Ranked first because {subject} appeared {candidate.ManagementSignals.Count.ToString(CultureInfo.InvariantCulture)} times";
        if (sourceCount >= 2)
        {
            reason += $" across {FormatCount(sourceCount, "Windows source")}";
        }
        if (candidate.FollowUps.Count > 0)
        {
            reason += $" and later symptoms included {FormatDistinctList(candidate.FollowUps.Select(item => item.Category), 3)}";
        }
        return reason + ".";
    }

    private static List<CorrelationTimelineItem> BuildApplicationCrashRelatedSignals(List<CorrelationTimelineItem> ordered, IReadOnlyList<CorrelationTimelineItem> crashes)
    {
        return CollapseBurstDuplicates(ordered
                .Where(item => !IsSelfDiagnosticItem(item) &&
                               !IsCurrentStateObservation(item) &&
                               (item.Category is "Storage" or "Device / driver" or "Device Manager" or "Display / GPU" or "Memory pressure" or "Hardware error" or "Power transition" or "Thermal / throttling" || IsUpdateFailureItem(item)) &&
                               crashes.Any(crash => item.Time <= crash.Time && crash.Time - item.Time <= TimeSpan.FromHours(6)))
                .GroupBy(BuildTimelineItemSignature)
                .Select(group => group.OrderByDescending(item => item.Time).First())
                .OrderBy(item => item.Time)
                .ToList())
            .TakeLast(5)
            .ToList();
    }

    private static string BuildApplicationCrashPatternSubject(ApplicationCrashPatternParts parts, CorrelationTimelineItem latest)
    {
        if (string.IsNullOrWhiteSpace(parts.ApplicationName))
        {
            return latest.Title;
        }

        var subject = parts.ApplicationName + " crash";
        if (!string.IsNullOrWhiteSpace(parts.ModuleName))
        {
            subject += " in " + parts.ModuleName;
        }
        if (!string.IsNullOrWhiteSpace(parts.ExceptionCode))
        {
            subject += " (" + parts.ExceptionCode + ")";
        }
        return subject;
    }

    private static IEnumerable<(string Label, CorrelationTimelineItem Item)> BuildApplicationCrashPatternSteps(
        CorrelationTimelineItem first,
        CorrelationTimelineItem latest,
        IReadOnlyList<CorrelationTimelineItem> related)
    {
        yield return ("First matching crash", first);
        if (!ReferenceEquals(first, latest))
        {
            yield return ("Latest matching crash", latest);
        }

        foreach (var signal in related.TakeLast(3))
        {
            yield return ("Related signal to compare", signal);
        }
    }

    private static string BuildApplicationCrashPatternRecommendation(ApplicationCrashPatternParts parts, IReadOnlyList<CorrelationTimelineItem> related)
    {
        var recommendation = (string.IsNullOrWhiteSpace(parts.ApplicationName)
            ? "Open Reliability and Event logs for the repeated application crash."
            : "Open Reliability and Event logs for " + parts.ApplicationName + ".") +
            " Compare the first crash with app updates, plugins, runtimes, and install history.";
        if (!string.IsNullOrWhiteSpace(parts.ModuleName))
        {
            recommendation += " The faulting file " + parts.ModuleName + " is the first component to identify: app, runtime, driver, overlay, or security tool.";
        }
        if (related.Any(item => item.Category == "Storage"))
        {
            recommendation += " Storage evidence is nearby, so check drive health before reinstalling the app.";
        }
        else if (related.Any(item => item.Category is "Device / driver" or "Device Manager" or "Display / GPU"))
        {
            recommendation += " Device or GPU evidence is nearby, so compare driver changes and resets with the crash times.";
        }
        else if (related.Any(IsUpdateFailureItem))
        {
            recommendation += " Update failures are nearby, so compare the failed package with the crashing app or its runtime.";
        }

        return recommendation;
    }

    private static string BuildApplicationCrashPatternLeadReason(
        IReadOnlyList<CorrelationTimelineItem> pattern,
        int sourceCount,
        ApplicationCrashPatternParts parts,
        IReadOnlyList<CorrelationTimelineItem> related)
    {
        var application = string.IsNullOrWhiteSpace(parts.ApplicationName) ? "the same application crash" : parts.ApplicationName;
        var reason = "Ranked first because " + application + " crashed " + pattern.Count.ToString(CultureInfo.InvariantCulture) + " times with the same signature";
        if (sourceCount >= 2)
        {
            reason += " across " + FormatCount(sourceCount, "Windows source");
        }
        if (related.Count > 0)
        {
            reason += " and nearby evidence also mentioned " + FormatDistinctList(related.Select(item => item.Category), 3);
        }

        return reason + ".";
    }

    private static bool IsSourceAgreementCandidate(CorrelationTimelineItem item)
    {
        return !IsSelfDiagnosticItem(item)
            && !IsCurrentStateObservation(item)
            && !IsApplicationRuntimeNoise(item)
            && (IsFailureCategory(item.Category) || IsUpdateFailureItem(item));
    }

    private static string BuildSourceAgreementFamily(CorrelationTimelineItem item)
    {
        if (IsUpdateFailureItem(item))
        {
            return "Windows Update";
        }

        return item.Category is "Crash dump" or "Crash / unexpected shutdown" ? "System crash" : item.Category;
    }

    private static TimeSpan SourceAgreementWindowFor(CorrelationTimelineItem anchor)
    {
        return BuildSourceAgreementFamily(anchor) switch
        {
            "Windows Update" => TimeSpan.FromHours(3),
            "System crash" => TimeSpan.FromMinutes(30),
            _ => TimeSpan.FromMinutes(5)
        };
    }

    private static bool AreSourceAgreementCompatible(CorrelationTimelineItem anchor, CorrelationTimelineItem item)
    {
        var family = BuildSourceAgreementFamily(anchor);
        if (family != BuildSourceAgreementFamily(item))
        {
            return false;
        }

        return family switch
        {
            "Windows Update" => BuildUpdateFailureSignature(anchor) == BuildUpdateFailureSignature(item),
            "Service failure" => ExtractServiceFailureDisplayName(anchor).Equals(ExtractServiceFailureDisplayName(item), StringComparison.OrdinalIgnoreCase),
            "Application crash" => AreSameOrUnknown(ExtractCrashApplicationName(BuildItemSearchText(anchor)), ExtractCrashApplicationName(BuildItemSearchText(item))),
            _ => true
        };

        static bool AreSameOrUnknown(string left, string right)
            => string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right) || left.Equals(right, StringComparison.OrdinalIgnoreCase);
    }

    private static string BuildSourceAgreementSourceKey(CorrelationTimelineItem item)
    {
        return NormalizeInsightSignature(item.Source);
    }

    private static string BuildSourceAgreementDisplaySource(CorrelationTimelineItem item)
    {
        return item.Source;
    }

    private static string BuildSourceAgreementSubject(CorrelationTimelineItem anchor, IReadOnlyList<CorrelationTimelineItem> group)
    {
        switch (BuildSourceAgreementFamily(anchor))
        {
            case "Application crash":
                var application = group.Select(item => ExtractCrashApplicationName(BuildItemSearchText(item))).FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
                return string.IsNullOrWhiteSpace(application) ? "application crash" : application + " crash";
            case "Windows Update":
                var update = group.Select(item => ExtractUpdateIdentity(item.Title + " " + item.Detail)).FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
                return string.IsNullOrWhiteSpace(update) ? "Windows Update failure" : "Windows Update failure for " + update;
            case "Service failure":
                var service = ExtractServiceFailureDisplayName(anchor);
                return string.IsNullOrWhiteSpace(service) ? "service failure" : service + " service failure";
            case "System crash":
                return "system crash or unexpected shutdown";
            default:
                return anchor.Title;
        }
    }

    private static string BuildSourceAgreementKey(CorrelationTimelineItem anchor, IReadOnlyList<CorrelationTimelineItem> group)
    {
        return BuildSourceAgreementFamily(anchor) + "|" +
            NormalizeInsightSignature(BuildSourceAgreementSubject(anchor, group)) + "|" +
            group.Min(item => item.Time).ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);
    }

    private static int ScoreSourceAgreement(IReadOnlyList<CorrelationTimelineItem> group)
    {
        var sourceCount = group.Select(BuildSourceAgreementSourceKey).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        return 120
            + Math.Min(36, sourceCount * 12)
            + Math.Min(20, group.Count * 4)
            + (group.Any(item => item.Severity == "Critical") ? 15 : 0);
    }

    private void AddApplicationCrashAgreementSummary(List<SourceAgreementGroup> groups)
    {
        AddSourceAgreementSummary(
            groups,
            "application crashes",
            "Open Reliability and Event logs for the confirmed crash, then compare its first occurrence with app updates, runtimes, drivers, and storage evidence.");
    }

    private void AddUpdateFailureAgreementSummary(List<SourceAgreementGroup> groups)
    {
        AddSourceAgreementSummary(
            groups,
            "Windows Update failures",
            BuildUpdateFailureRecommendation(groups.SelectMany(group => group.Matches).ToList()));
    }

    private void AddSourceAgreementSummary(List<SourceAgreementGroup> groups, string pluralLabel, string recommendation)
    {
        var subjects = groups
            .GroupBy(group => NormalizeInsightSignature(group.Subject))
            .Select(subjectGroups => subjectGroups.OrderByDescending(group => group.Score).ThenByDescending(group => group.Latest.Time).First())
            .OrderByDescending(group => group.Score)
            .ThenByDescending(group => group.Latest.Time)
            .ToList();
        if (subjects.Count == 0)
        {
            return;
        }

        var best = subjects[0];
        var occurrences = groups.Count(group => NormalizeInsightSignature(group.Subject) == NormalizeInsightSignature(best.Subject));
        var sources = FormatDistinctList(best.Matches.Select(BuildSourceAgreementDisplaySource), 4);
        var detail = sources + " reported " + best.Subject + " within " + FormatAge(best.Latest.Time - best.First.Time) + ".";
        if (occurrences > 1)
        {
            detail += " The same confirmed failure appeared " + occurrences.ToString(CultureInfo.InvariantCulture) + " times.";
        }
        if (subjects.Count > 1)
        {
            detail += " Other " + pluralLabel + " confirmed by more than one source: " + FormatDistinctList(subjects.Skip(1).Select(group => group.Subject), 3) + ".";
        }

        AddInsight(new CorrelationInsight(
            best.Latest.Time,
            best.Severity,
            "Multiple sources agree: " + best.Subject,
            detail,
            string.Join(" | ", best.Matches.Select(item => item.Evidence).Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase).Take(5)),
            recommendation,
            "Confirmed evidence",
            BuildInsightSteps(best.Matches.Select((item, index) => ("Matching source " + (index + 1).ToString(CultureInfo.InvariantCulture), item))),
            "Shown as confirmed evidence because independent Windows sources reported the same failure in the same short time window.",
            best.Score + LeadCountBonus(occurrences - 1)));
    }

    private static bool IsBurstSignal(CorrelationTimelineItem item)
    {
        return !IsSelfDiagnosticItem(item)
            && !IsApplicationRuntimeNoise(item)
            && (item.Severity != "Info" || IsIncidentTriggerCandidate(item) || IsFailureCategory(item.Category));
    }

    private static bool IsUsefulBurstCluster(IReadOnlyList<CorrelationTimelineItem> cluster)
    {
        return cluster.Count >= 3
            && cluster.Select(item => item.Category).Distinct(StringComparer.OrdinalIgnoreCase).Count() >= 2
            && cluster.Select(item => item.Source).Distinct(StringComparer.OrdinalIgnoreCase).Count() >= 2
            && cluster.Any(item => IsFailureCategory(item.Category) || IsUpdateFailureItem(item));
    }

    private static bool HasIncidentTriggerCoverage(IReadOnlyList<CorrelationTimelineItem> cluster)
    {
        return cluster.Any(trigger =>
            IsIncidentTriggerCandidate(trigger) &&
            cluster.Count(item =>
                !ReferenceEquals(item, trigger) &&
                item.Time >= trigger.Time &&
                item.Time - trigger.Time <= IncidentTriggerWindowFor(trigger) &&
                IsIncidentEffectForTrigger(trigger, item)) >= 2);
    }

    private static int ScoreBurstCluster(IReadOnlyList<CorrelationTimelineItem> cluster)
    {
        var categoryCount = cluster.Select(item => item.Category).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        var sourceCount = cluster.Select(item => item.Source).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        return 90
            + Math.Min(40, cluster.Count * 5)
            + (categoryCount * 8)
            + (sourceCount * 5)
            + (cluster.Any(item => item.Severity == "Critical") ? 12 : 0);
    }

    private static string BuildBurstClusterKey(IReadOnlyList<CorrelationTimelineItem> cluster)
    {
        var start = cluster[0].Time;
        var bucket = new DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute < 30 ? 0 : 30, 0);
        return bucket.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture) + "|" +
            string.Join("+", cluster.Select(item => item.Category).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(value => value, StringComparer.OrdinalIgnoreCase));
    }

    private static bool IsStorageFirstCheckBurst(IReadOnlyList<CorrelationTimelineItem> cluster)
    {
        return cluster.Any(item => item.Category == "Storage") && !cluster.Any(IsDirectSystemFailureFollowUp);
    }

    private static string BuildBurstTitle(IReadOnlyList<CorrelationTimelineItem> cluster)
    {
        if (IsStorageFirstCheckBurst(cluster))
        {
            return "Storage warnings appeared together with app or service failures";
        }

        return cluster.Any(IsDirectSystemFailureFollowUp)
            ? "System failure burst across several sources"
            : "Several problem types appeared in the same short window";
    }

    private static string BuildBurstDetail(IReadOnlyList<CorrelationTimelineItem> cluster, string categoryText, TimeSpan duration)
    {
        var sourceCount = cluster.Select(item => item.Source).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        return FormatCount(cluster.Count, "record") + " from " + FormatCount(sourceCount, "source") + " appeared within " + FormatAge(duration) +
            " across " + categoryText + ". First: " + cluster[0].Title + ". Latest: " + cluster[^1].Title + ".";
    }

    private static string BuildBurstRecommendation(IReadOnlyList<CorrelationTimelineItem> cluster)
    {
        if (IsStorageFirstCheckBurst(cluster))
        {
            return BuildStorageRiskRecommendation(cluster.Where(item => item.Category == "Storage").ToList());
        }

        return "Start with the earliest record in the burst, then check whether the later records share a device, driver, update, service, or app.";
    }

    private static IEnumerable<(string Role, CorrelationTimelineItem Item)> BuildBurstSteps(IReadOnlyList<CorrelationTimelineItem> cluster)
    {
        yield return ("First signal", cluster[0]);

        HashSet<string> usedCategories = new(StringComparer.OrdinalIgnoreCase)
        {
            cluster[0].Category,
            cluster[^1].Category
        };

        foreach (var item in cluster.Skip(1).Take(cluster.Count - 2))
        {
            if (usedCategories.Add(item.Category))
            {
                yield return ("Supporting signal", item);
            }
        }

        yield return ("Latest signal", cluster[^1]);
    }
}
