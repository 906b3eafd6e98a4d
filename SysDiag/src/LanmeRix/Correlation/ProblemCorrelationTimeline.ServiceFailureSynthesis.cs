/*
 * Finds Windows service failures that repeat within the 14 days before CollectedAt, and builds one
 * ranked insight for the most repeated one. Related signals found shortly before those failures
 * are added as context. Failures are grouped by a signature built from the extracted service name,
 * and the largest group wins. A separate routine looks for failures that two or more distinct
 * sources report close together in time. It adds most of these as insights directly, but holds
 * application crash and Windows Update groups back for summary methods called at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    /// <summary>
    /// Produces at most one insight per call, and only when at least two failures share a
    /// signature.
    /// </summary>
    private void BuildServiceFailurePatternSynthesisInsight(List<CorrelationTimelineItem> ordered)
    {
        // Items stamped after CollectedAt are dropped, as are items older than 14 days before it,
        // so stale or future-dated rows cannot form a pattern.
        var serviceFailures = ordered
            .Where(item =>
                item.Category == "Service failure" &&
                !IsSelfDiagnosticItem(item) &&
                item.Time <= CollectedAt &&
                CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .OrderBy(item => item.Time)
            .ToList();

        // One failure cannot repeat, so the grouping work is skipped.
        if (serviceFailures.Count < 2)
        {
            return;
        }

        // Groups with fewer than two items are discarded, and ties are broken in order. For
        // example, two groups of three failures each are separated by distinct source count (two
        // sources beat one), then by the later final failure. FirstOrDefault yields null when no
        // group survives, which becomes an empty list.
        var repeatedFailures = serviceFailures
            .GroupBy(BuildServiceFailurePatternSignature)
            .Select(group => group.OrderBy(item => item.Time).ToList())
            .Where(group => group.Count >= 2)
            .OrderByDescending(group => group.Count)
            .ThenByDescending(group => group.Select(item => item.Source).Distinct(StringComparer.OrdinalIgnoreCase).Count())
            .ThenByDescending(group => group[group.Count - 1].Time)
            .FirstOrDefault() ?? new List<CorrelationTimelineItem>();

        // Reached when every signature occurred only once.
        if (repeatedFailures.Count < 2)
        {
            return;
        }

        // Each group was sorted by time, so index 0 is the earliest failure and the last index is
        // the latest.
        var first = repeatedFailures[0];
        var latest = repeatedFailures[repeatedFailures.Count - 1];
        var serviceName = ExtractServiceFailureDisplayName(latest);
        // Related signals are searched across the whole ordered list, not just the 14-day failure
        // window.
        var relatedSignals = BuildServiceFailureRelatedSignals(ordered, repeatedFailures);
        var sourceCount = repeatedFailures.Select(item => item.Source).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        var serviceDisplay = string.IsNullOrWhiteSpace(serviceName) ? "the same Windows service failure" : serviceName;
        var detail = "Evidence story: a Windows service or one of its dependencies is failing repeatedly. " +
            serviceDisplay +
            " appeared " +
            repeatedFailures.Count.ToString(CultureInfo.InvariantCulture) +
            " times between " +
            first.Time.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture) +
            " and " +
            latest.Time.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture) +
            " across " +
            FormatCount(sourceCount, "Windows source") +
            ".";

        // Related signals are sorted oldest first, so the last entry is the one nearest the
        // failures.
        if (relatedSignals.Count > 0)
        {
            detail += " Compare nearby signals before treating this as a simple service restart: " +
                FormatDistinctList(relatedSignals.Select(item => item.Category), 4) +
                ". Closest related signal: " +
                relatedSignals[relatedSignals.Count - 1].Title +
                ".";
        }
        else
        {
            detail += " No nearby storage, update, device, app crash, memory, hardware, GPU, or power signal repeatedly matched this service failure in the collected window.";
        }

        // Score example: 3 failures, 2 sources and no related signals gives 154 + 27 + 16 + 8 =
        // 205. The failure term caps at 45 from 5 failures, and the source term caps at 24 from 3
        // sources. Evidence joins the distinct, non-blank values of the last four failures.
        AddInsight(new CorrelationInsight(
            latest.Time,
            repeatedFailures.Any(item => item.Severity == "Critical") ? "Critical" : "Warning",
            "Best current lead: repeated service failure pattern",
            detail,
            string.Join(" | ", repeatedFailures.TakeLast(4).Select(item => item.Evidence).Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase)),
            BuildServiceFailurePatternRecommendation(serviceName, relatedSignals),
            sourceCount >= 2 ? "Strong lead" : "Repeated problem",
            BuildInsightSteps(BuildServiceFailurePatternSteps(first, latest, relatedSignals)),
            BuildServiceFailurePatternLeadReason(repeatedFailures, sourceCount, serviceName, relatedSignals),
            154 +
                Math.Min(45, repeatedFailures.Count * 9) +
                Math.Min(24, sourceCount * 8) +
                (relatedSignals.Count == 0 ? 8 : 0)));
    }

    /// <summary>
    /// Keeps a non-service item only if it falls at or before some failure, within that item's
    /// category lookback. Each signature is then reduced to its newest occurrence, the list is
    /// re-sorted oldest first and burst duplicates are collapsed. Only the five most recent results
    /// are kept.
    /// </summary>
    private List<CorrelationTimelineItem> BuildServiceFailureRelatedSignals(
        List<CorrelationTimelineItem> ordered,
        IReadOnlyList<CorrelationTimelineItem> serviceFailures)
    {
        return CollapseBurstDuplicates(ordered
                .Where(item =>
                    !IsSelfDiagnosticItem(item) &&
                    !IsCurrentStateObservation(item) &&
                    IsServiceFailureRelatedSignal(item) &&
                    serviceFailures.Any(failure =>
                        item.Time <= failure.Time &&
                        failure.Time - item.Time <= ServiceFailureRelatedLookback(item)))
                .GroupBy(BuildTimelineItemSignature)
                .Select(group => group.OrderByDescending(item => item.Time).First())
                .OrderBy(item => item.Time)
                .ToList())
            .TakeLast(5)
            .ToList();
    }

    /// <summary>
    /// Service failures are excluded so that a failure never counts as evidence for its own
    /// pattern. Categories not listed qualify only when they are update failures or power
    /// transitions.
    /// </summary>
    private static bool IsServiceFailureRelatedSignal(CorrelationTimelineItem item)
    {
        if (item.Category == "Service failure")
        {
            return false;
        }

        return item.Category switch
        {
            "Install / uninstall" or
            "Trust / certificate" or
            "System integrity" or
            "Management / COM" or
            "Account / profile" or
            "Security / policy" or
            "Application crash" or
            "App platform" or
            "Device / driver" or
            "Memory pressure" or
            "Device Manager" or
            "Hardware error" or
            "Crash dump" or
            "Crash / unexpected shutdown" or
            "Thermal / throttling" or
            "Startup / shutdown" or
            "Storage" or
            "Display / GPU" => true,
            _ => IsUpdateFailureItem(item) || IsPowerTransitionSignal(item),
        };
    }

    /// <summary>
    /// Example: a Device Manager event 20 hours before a failure qualifies, but one 30 hours before
    /// does not. Install, integrity, trust, account, app platform and update items reach back 36
    /// hours. Startup and shutdown items reach back only 3 hours, and every other category uses 12
    /// hours.
    /// </summary>
    private static TimeSpan ServiceFailureRelatedLookback(CorrelationTimelineItem item)
    {
        if (item.Category == "Install / uninstall" ||
            item.Category == "System integrity" ||
            item.Category == "Trust / certificate" ||
            item.Category == "Account / profile" ||
            item.Category == "App platform" ||
            IsUpdateFailureItem(item))
        {
            return TimeSpan.FromHours(36);
        }

        if (item.Category == "Device / driver" || item.Category == "Device Manager")
        {
            return TimeSpan.FromHours(24);
        }

        if (item.Category == "Thermal / throttling")
        {
            return TimeSpan.FromHours(12);
        }

        if (item.Category == "Startup / shutdown")
        {
            return TimeSpan.FromHours(3);
        }

        return TimeSpan.FromHours(12);
    }

    /// <summary>
    /// Yields at most five steps: the first failure, the latest failure and up to three related
    /// signals.
    /// </summary>
    private static IEnumerable<(string Label, CorrelationTimelineItem Item)> BuildServiceFailurePatternSteps(
        CorrelationTimelineItem firstFailure,
        CorrelationTimelineItem latestFailure,
        IReadOnlyList<CorrelationTimelineItem> relatedSignals)
    {
        yield return ("First matching service failure", firstFailure);

        // The latest failure is skipped when its item signature matches the first, which avoids
        // two identical-looking steps.
        if (!BuildTimelineItemSignature(latestFailure).Equals(BuildTimelineItemSignature(firstFailure), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest matching service failure", latestFailure);
        }

        foreach (var signal in relatedSignals.TakeLast(3))
        {
            yield return ("Related signal to compare", signal);
        }
    }

    /// <summary>
    /// The extra advice branches are exclusive. Update or install evidence outranks device or
    /// driver evidence, which outranks application crash evidence, so only one hint is ever
    /// appended.
    /// </summary>
    private static string BuildServiceFailurePatternRecommendation(string serviceName, IReadOnlyList<CorrelationTimelineItem> relatedSignals)
    {
        var recommendation = (string.IsNullOrWhiteSpace(serviceName)
            ? "Open Services and Event logs for the repeated service failure."
            : "Open Services and Event logs for " + serviceName + ".") +
            " Check the service executable path, dependencies, account, permissions, and the first event logged before the service stopped or failed to start.";

        if (relatedSignals.Any(IsUpdateFailureItem) || relatedSignals.Any(item => item.Category == "Install / uninstall"))
        {
            recommendation += " Compare recent updates, installs, removals, runtimes, and pending reboot state before reinstalling the service.";
        }
        else if (relatedSignals.Any(item => item.Category is "Device / driver" or "Device Manager"))
        {
            recommendation += " Compare the service with the named device or driver because driver-backed services can fail when their device stack is unhealthy.";
        }
        else if (relatedSignals.Any(item => item.Category == "Application crash"))
        {
            recommendation += " Compare the crashing app with the service name, executable path, and account because the app may depend on this service.";
        }

        return recommendation;
    }

    /// <summary>
    /// The source count is only mentioned when it is at least two, and at most three related
    /// categories are named.
    /// </summary>
    private static string BuildServiceFailurePatternLeadReason(
        IReadOnlyList<CorrelationTimelineItem> serviceFailures,
        int sourceCount,
        string serviceName,
        IReadOnlyList<CorrelationTimelineItem> relatedSignals)
    {
        var service = string.IsNullOrWhiteSpace(serviceName) ? "the same service failure" : serviceName;
        var reason = "Ranked first because " + service + " repeated " +
                     serviceFailures.Count.ToString(CultureInfo.InvariantCulture) + " times";

        if (sourceCount >= 2)
        {
            reason += " across " + FormatCount(sourceCount, "Windows source");
        }
        if (relatedSignals.Count > 0)
        {
            reason += " and nearby evidence also mentioned " + FormatDistinctList(relatedSignals.Select(item => item.Category), 3);
        }

        return reason + ".";
    }

    /// <summary>
    /// Keying on the normalized service name lets differently worded events about the same service
    /// group together. Items with no extractable name fall back to their general timeline
    /// signature.
    /// </summary>
    private static string BuildServiceFailurePatternSignature(CorrelationTimelineItem item)
    {
        var serviceName = ExtractServiceFailureDisplayName(item);
        return string.IsNullOrWhiteSpace(serviceName)
            ? BuildTimelineItemSignature(item)
            : NormalizeInsightSignature(serviceName);
    }

    /// <summary>
    /// A title prefix is trusted only if stripping it changed the title. Otherwise the combined
    /// item text is searched for a service name. If neither step finds one, an empty string is
    /// returned, and callers turn that into generic wording.
    /// </summary>
    private static string ExtractServiceFailureDisplayName(CorrelationTimelineItem item)
    {
        var title = StripSourceAgreementPrefix(item.Title, "Service failed:", "Service failure:");
        if (!string.IsNullOrWhiteSpace(title) && !title.Equals(item.Title, StringComparison.OrdinalIgnoreCase))
        {
            return CleanServiceName(title);
        }

        var searchText = BuildItemSearchText(item);
        var serviceName = ExtractServiceName(searchText);
        if (!string.IsNullOrWhiteSpace(serviceName))
        {
            return CleanServiceName(serviceName);
        }

        return string.Empty;
    }

    /// <summary>
    /// Each candidate acts as an anchor. Compatible items within the anchor's window are collected,
    /// keeping one item per source key, namely the one closest in time to the anchor.
    /// </summary>
    private void BuildSourceAgreementInsights(List<CorrelationTimelineItem> ordered)
    {
        var candidates = ordered
            .Where(IsSourceAgreementCandidate)
            .OrderBy(item => item.Time)
            .ToList();

        var emitted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var applicationCrashGroups = new List<SourceAgreementGroup>();
        var updateFailureGroups = new List<SourceAgreementGroup>();

        // Nearby anchors often rebuild overlapping groups, which is why emitted keys are tracked
        // below.
        foreach (var anchor in candidates)
        {
            var window = SourceAgreementWindowFor(anchor);
            var group = candidates
                .Where(item => (item.Time - anchor.Time).Duration() <= window)
                .Where(item => AreSourceAgreementCompatible(anchor, item))
                .GroupBy(BuildSourceAgreementSourceKey)
                .Select(sourceGroup => sourceGroup.OrderBy(item => (item.Time - anchor.Time).Duration()).First())
                .OrderBy(item => item.Time)
                .ToList();

            var sourceCount = group.Select(BuildSourceAgreementSourceKey).Distinct(StringComparer.OrdinalIgnoreCase).Count();
            // Agreement needs at least two distinct source keys, so a single source repeating
            // itself does not count.
            if (sourceCount < 2)
            {
                continue;
            }

            var key = BuildSourceAgreementKey(anchor, group);
            // HashSet.Add returns false for a key already seen, so a group produced again from a
            // different anchor is emitted only once.
            if (!emitted.Add(key))
            {
                continue;
            }

            var first = group[0];
            var last = group[group.Count - 1];
            var gap = last.Time - first.Time;
            var sources = FormatDistinctList(group.Select(BuildSourceAgreementDisplaySource), 4);
            var subject = BuildSourceAgreementSubject(anchor, group);
            var family = BuildSourceAgreementFamily(anchor);
            // Severity takes the worst level present in the group: Critical, then Error, otherwise
            // Warning.
            var severity = group.Any(item => item.Severity == "Critical")
                ? "Critical"
                : group.Any(item => item.Severity == "Error")
                    ? "Error"
                    : "Warning";
            var csvSourceCount = group.Select(BuildSourceAgreementSourceKey).Distinct(StringComparer.OrdinalIgnoreCase).Count();
            var score = ScoreSourceAgreement(group);

            // Application crash and Windows Update groups are collected rather than emitted, so
            // each can be reported through its own summary.
            if (family == "Application crash")
            {
                applicationCrashGroups.Add(new SourceAgreementGroup(family, subject, group, csvSourceCount, severity, score));
                continue;
            }

            if (family == "Windows Update")
            {
                updateFailureGroups.Add(new SourceAgreementGroup(family, subject, group, csvSourceCount, severity, score));
                continue;
            }

            AddInsight(new CorrelationInsight(
                last.Time,
                severity,
                "Multiple sources agree: " + subject,
                sources + " reported " + subject + " within " + FormatAge(gap) + ". This is stronger than a single log row because the same failure is visible from more than one Windows source.",
                string.Join(" | ", group.Select(item => item.Evidence).Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase).Take(5)),
                "Start with this shared failure. Open the matching source records, compare their timestamps, then check the change or device activity immediately before the first one.",
                "Confirmed evidence",
                BuildInsightSteps(group.Select((item, index) => ("Matching source " + (index + 1).ToString(CultureInfo.InvariantCulture), item))),
                "Shown as confirmed evidence because independent Windows sources reported the same failure in the same short time window.",
                score));
        }

        // These run after the loop so each summary sees every group collected for its family.
        AddApplicationCrashAgreementSummary(applicationCrashGroups);
        AddUpdateFailureAgreementSummary(updateFailureGroups);
    }
}
