/*
 * Scans an ordered timeline and turns patterns into ranked insights: clusters of service failures,
 * repeated or single Windows Update failures, and a lead that connects a management or COM failure
 * to the symptoms that follow it. Every insight goes through AddInsight, which uses the shared
 * insightTitleCounts and insightKeys state to limit repeats before adding to insights. AddItem
 * applies the same kind of duplicate check to the items list. FindPrior and FindNearby look up the
 * closest matching item inside a time window. Update and management/COM evidence is merged by
 * signature and collapsed with CollapseBurstDuplicates before it is summarised into detail text,
 * steps, a recommendation and a score.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    private void BuildServiceClusterInsights(List<CorrelationTimelineItem> ordered)
    {
        // Every service failure is compared against all the others, and the list includes the item
        // itself, because its own distance is zero.
        var serviceFailures = ordered.Where(item => item.Category == "Service failure").ToList();
        foreach (var serviceFailure in serviceFailures)
        {
            // The window reaches 30 minutes on both sides of the current failure. A failure at
            // 10:00 therefore counts ones at 09:35 and 10:20.
            var nearby = serviceFailures
                .Where(item => (item.Time - serviceFailure.Time).Duration() <= TimeSpan.FromMinutes(30))
                .ToList();
            // The first failure that has at least three neighbours, itself included, creates the
            // insight. The break below means this method adds at most one cluster insight.
            if (nearby.Count >= 3)
            {
                // The score grows by 8 for each failure and the bonus stops at 35. Three failures
                // give 70 + 24 = 94, and five or more give 105.
                AddInsight(new CorrelationInsight(
                    serviceFailure.Time,
                    "Warning",
                    "Service failures are clustered",
                    nearby.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + " service failures were logged within 30 minutes. Check for a shared dependency, account problem, update, or damaged component.",
                    string.Join(" | ", nearby.Take(4).Select(item => item.Evidence)),
                    "Open Services and Event logs. Check whether the failing services share the same executable path, account, dependency, or recent update.",
                    "Possible lead",
                    BuildInsightSteps(nearby.OrderBy(item => item.Time).Take(4).Select((item, index) => ("Service failure " + (index + 1).ToString(System.Globalization.CultureInfo.InvariantCulture), item))),
                    "Ranked from several service failures happening in the same short window.",
                    70 + Math.Min(35, nearby.Count * 8)));
                break;
            }
        }
    }

    private void BuildUpdateFailureInsights(List<CorrelationTimelineItem> ordered)
    {
        // Records that share an update-failure signature are grouped, and each group is sorted
        // oldest first. The biggest groups come first, with the newest latest record breaking
        // ties, and only the top two groups become insights.
        var groups = ordered
            .Where(IsUpdateFailureItem)
            .GroupBy(BuildUpdateFailureSignature)
            .Select(group => group.OrderBy(item => item.Time).ToList())
            .Where(group => group.Count > 0)
            .OrderByDescending(group => group.Count)
            .ThenByDescending(group => group[^1].Time)
            .Take(2);

        foreach (var group in groups)
        {
            var latest = group[^1];
            // Any Critical or Error record in the group raises the whole insight to Critical.
            var severity = group.Any(item => item.Severity == "Critical" || item.Severity == "Error") ? "Critical" : "Warning";
            var priority = group.Count >= 2 ? "Repeated problem" : "Possible lead";
            // The update identity is taken from the latest record's title and detail. If none is
            // found, the headline falls back to that record's title.
            var update = ExtractUpdateIdentity(latest.Title + " " + latest.Detail);
            var target = string.IsNullOrWhiteSpace(update) ? latest.Title : update;
            // Repeated groups score 112 plus LeadCountBonus and are placed above single failures.
            // A single failure scores 95 when Critical and 72 otherwise. Evidence is taken from
            // the last four records, with duplicates removed ignoring case.
            AddInsight(new CorrelationInsight(
                latest.Time,
                severity,
                group.Count >= 2 ? "Repeated Windows Update failures" : "Windows Update reported a failed or partial result",
                BuildUpdateFailureDetail(target, group),
                string.Join(" | ", group.TakeLast(4).Select(item => item.Evidence).Distinct(StringComparer.OrdinalIgnoreCase)),
                BuildUpdateFailureRecommendation(group),
                priority,
                BuildInsightSteps(BuildUpdateFailureSteps(group)),
                BuildUpdateFailureLeadReason(group),
                score: (group.Count >= 2 ? 112 + LeadCountBonus(group.Count) : severity == "Critical" ? 95 : 72)));
        }
    }

    /// <summary>
    /// The caller must pass a non-empty list ordered oldest first, because the first and last
    /// elements give the reported time range.
    /// </summary>
    private static string BuildUpdateFailureDetail(string target, IReadOnlyList<CorrelationTimelineItem> failures)
    {
        var count = failures.Count;
        var first = failures[0];
        var latest = failures[^1];
        // The hint about a known error code is added after the detail, but only when one of the
        // recognised codes appears somewhere in the group.
        var known = BuildKnownUpdateFailureHint(failures);
        if (count >= 2)
        {
            var detail = count.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + " failed or partial update records were found for "
                + target
                + " between "
                + first.Time.ToString("dd MMM yyyy HH:mm")
                + " and "
                + latest.Time.ToString("dd MMM yyyy HH:mm")
                + ". Latest record: "
                + latest.Detail;
            return string.IsNullOrWhiteSpace(known) ? detail : detail + " " + known;
        }

        // A single record is reported as its title followed by its detail, with no time range.
        var single = latest.Title + " reported " + latest.Detail;
        return string.IsNullOrWhiteSpace(known) ? single : single + " " + known;
    }

    private static string BuildUpdateFailureLeadReason(IReadOnlyList<CorrelationTimelineItem> failures)
    {
        // The reason text depends only on whether the group has two or more records. The
        // known-code hint is appended the same way the detail text appends it.
        var reason = failures.Count >= 2
            ? "Ranked high because the same update problem appears more than once, using update history, Event Viewer, or Reliability Monitor evidence."
            : "Ranked from Windows Update reporting a failed or partial result.";
        var known = BuildKnownUpdateFailureHint(failures);
        if (!string.IsNullOrWhiteSpace(known))
        {
            reason += " " + known;
        }

        return reason;
    }

    private static string BuildUpdateFailureRecommendation(IReadOnlyList<CorrelationTimelineItem> failures)
    {
        // The error code is checked first, so when a group contains both codes the 0x80073D02
        // advice wins.
        var text = BuildUpdateFailureText(failures);

        if (text.Contains("0x80073D02", StringComparison.OrdinalIgnoreCase))
        {
            return "Close the affected app or restart Windows, then retry the update. If it repeats, check the package named in the evidence before resetting update components.";
        }

        if (text.Contains("0x80070005", StringComparison.OrdinalIgnoreCase))
        {
            return "Check permissions, security software, and Windows Update services before retrying the update.";
        }

        // Groups with neither recognised code get this general advice.
        return "Use the Windows Update page to verify services, retry the scan, inspect the result code, or reset update components if failures repeat.";
    }

    private static string BuildKnownUpdateFailureHint(IReadOnlyList<CorrelationTimelineItem> failures)
    {
        // The codes are checked in the same order as in BuildUpdateFailureRecommendation, so the
        // hint and the recommendation always describe the same code.
        var text = BuildUpdateFailureText(failures);
        if (text.Contains("0x80073D02", StringComparison.OrdinalIgnoreCase))
        {
            return "Error 0x80073D02 indicates the app package operation could not continue because required resources are in use.";
        }

        if (text.Contains("0x80070005", StringComparison.OrdinalIgnoreCase))
        {
            return "Error 0x80070005 is the access-denied code. Check permissions, policy, service account, and file or registry access.";
        }

        // An empty result tells the callers to leave the hint out.
        return string.Empty;
    }

    private static string BuildUpdateFailureText(IReadOnlyList<CorrelationTimelineItem> failures)
    {
        // Title, detail and evidence from every record are joined together, so a code that appears
        // in any field of any record is found.
        return string.Join(" ", failures.Select(item => item.Title + " " + item.Detail + " " + item.Evidence));
    }

    private static IEnumerable<(string Label, CorrelationTimelineItem Item)> BuildUpdateFailureSteps(IReadOnlyList<CorrelationTimelineItem> failures)
    {
        // A single record becomes one step and nothing else.
        if (failures.Count == 1)
        {
            yield return ("Update result", failures[0]);
            yield break;
        }

        yield return ("First update failure", failures[0]);
        // Only the records between the first and the last are checked. Math.Max stops the count
        // from going negative, and with exactly two records the loop does nothing.
        foreach (var item in failures.Skip(1).Take(Math.Max(0, failures.Count - 2)))
        {
            // Middle records are shown only when their source or title differs from the first
            // record. For titles A, A, B, A the steps are First, Related (B), Latest.
            if (!item.Source.Equals(failures[0].Source, StringComparison.OrdinalIgnoreCase)
                || !item.Title.Equals(failures[0].Title, StringComparison.OrdinalIgnoreCase))
            {
                yield return ("Related update record", item);
            }
        }

        yield return ("Latest update failure", failures[^1]);
    }

    private static IEnumerable<CorrelationTimelineItem> CollapseBurstDuplicates(IEnumerable<CorrelationTimelineItem> items)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Items are visited oldest first, so the earliest item with each signature is kept. The
        // signature leaves out time, so the same event repeated hours apart still collapses into
        // one item. Items are yielded lazily as the caller enumerates.
        foreach (var item in items.OrderBy(item => item.Time))
        {
            var signature = NormalizeInsightSignature(item.Category + "|" + item.Source + "|" + item.Title + "|" + item.Evidence);
            if (seen.Add(signature))
            {
                yield return item;
            }
        }
    }

    private void AddInsight(CorrelationInsight insight)
    {
        // Each normalised title may produce at most four insights, and any further ones are
        // dropped quietly. This cap is checked before the key is recorded, so rejected insights do
        // not take up keys.
        var titleSignature = NormalizeInsightSignature(insight.Title);
        if (insightTitleCounts.TryGetValue(titleSignature, out var titleCount) && titleCount >= 4)
        {
            return;
        }

        // The key joins the title with the reference time truncated to the minute. An insight with
        // the same title at 10:05:10 and another at 10:05:50 make the second a duplicate.
        var signature = titleSignature + "|" + insight.ReferenceTime.ToString("yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
        if (!insightKeys.Add(signature))
        {
            return;
        }

        // When the title has not been seen yet, TryGetValue sets titleCount to 0, so the first
        // stored count is 1.
        insightTitleCounts[titleSignature] = titleCount + 1;
        insights.Add(insight);
    }

    private void AddItem(CorrelationTimelineItem item)
    {
        // Items count as duplicates only when time, category, title and evidence all match
        // exactly, comparing case. Source and detail are ignored. The check scans the whole list
        // on every add.
        if (items.Any(existing =>
                existing.Time == item.Time
                && existing.Category == item.Category
                && existing.Title == item.Title
                && existing.Evidence == item.Evidence))
        {
            return;
        }

        items.Add(item);
    }

    /// <summary>
    /// Returns the newest matching item at or before the target's time and no more than the window
    /// earlier, or null if there is none. An item with the same timestamp as the target still
    /// qualifies.
    /// </summary>
    private static CorrelationTimelineItem? FindPrior(List<CorrelationTimelineItem> ordered, CorrelationTimelineItem target, Func<CorrelationTimelineItem, bool> predicate, TimeSpan window)
    {
        return ordered
            .Where(item => item != target && predicate(item) && item.Time <= target.Time && target.Time - item.Time <= window)
            .OrderByDescending(item => item.Time)
            .FirstOrDefault();
    }

    /// <summary>
    /// Looks on both sides of the target and returns the match with the smallest absolute time gap.
    /// Because OrderBy is stable, ties go to the item that comes first in the list.
    /// </summary>
    private static CorrelationTimelineItem? FindNearby(List<CorrelationTimelineItem> ordered, CorrelationTimelineItem target, Func<CorrelationTimelineItem, bool> predicate, TimeSpan window)
    {
        return ordered
            .Where(item => item != target && predicate(item) && (target.Time - item.Time).Duration() <= window)
            .OrderBy(item => (target.Time - item.Time).Duration())
            .FirstOrDefault();
    }

    private void BuildManagementComCenteredSynthesisInsight(List<CorrelationTimelineItem> ordered)
    {
        // Only management/COM signals from the 14 days up to CollectedAt are considered. Items
        // timestamped after collection are skipped.
        var managementSignals = ordered
            .Where(item => item.Category == "Management / COM"
                           && !IsSelfDiagnosticItem(item)
                           && item.Time <= CollectedAt
                           && CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .OrderBy(item => item.Time)
            .ToList();
        if (managementSignals.Count == 0)
        {
            return;
        }

        // Each signal signature becomes a candidate. A candidate needs two signals or two
        // follow-ups, and candidates are ranked by follow-ups, then signal count, then context
        // count, then how recent the latest signal is.
        var best = managementSignals
            .GroupBy(BuildManagementComSignalSignature)
            .Select(group =>
            {
                var signals = group.OrderBy(item => item.Time).ToList();
                return new ManagementComSynthesisCandidate(
                    signals,
                    BuildManagementComFollowUps(ordered, signals),
                    BuildManagementComContextSignals(ordered, signals));
            })
            .Where(item => item.ManagementSignals.Count >= 2 || item.FollowUps.Count >= 2)
            .OrderByDescending(item => item.FollowUps.Count)
            .ThenByDescending(item => item.ManagementSignals.Count)
            .ThenByDescending(item => item.ContextSignals.Count)
            .ThenByDescending(item => item.ManagementSignals[^1].Time)
            .FirstOrDefault();
        if (best is null)
        {
            return;
        }

        var first = best.ManagementSignals[0];
        var latest = best.ManagementSignals[^1];
        var componentSubject = BuildManagementComSynthesisSubject(latest);
        // The number of distinct sources, ignoring case, feeds the detail text, the priority and
        // the score.
        var sourceCount = best.ManagementSignals.Select(item => item.Source).Distinct(StringComparer.OrdinalIgnoreCase).Count();

        var detail = "Evidence story: a COM, WMI, RPC, WinRM, service-management, or automation component failed before higher-level symptoms appeared. "
                     + componentSubject
                     + " appeared " + best.ManagementSignals.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)
                     + " times between " + first.Time.ToString("dd MMM yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture)
                     + " and " + latest.Time.ToString("dd MMM yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture)
                     + " across " + FormatCount(sourceCount, "Windows source") + ".";
        if (best.FollowUps.Count > 0)
        {
            detail += " Later symptoms to compare included "
                      + FormatDistinctList(best.FollowUps.Select(item => item.Category), 4)
                      + ". Closest follow-up: " + best.FollowUps[^1].Title + ".";
        }

        if (best.ContextSignals.Count > 0)
        {
            detail += " Earlier context also included " + FormatDistinctList(best.ContextSignals.Select(item => item.Category), 4) + ".";
        }

        // The reference time is the latest follow-up, or the latest signal when there are none.
        // For example, 3 signals, 2 follow-ups, 1 context item and 2 sources score 150 + 24 + 20 +
        // 6 + 12 = 212.
        AddInsight(new CorrelationInsight(
            best.FollowUps.Count > 0 ? best.FollowUps[^1].Time : latest.Time,
            best.FollowUps.Any(item => item.Severity == "Critical") ? "Critical" : "Warning",
            "Best current lead: management or COM failure with follow-on symptoms",
            detail,
            string.Join(" | ", best.ContextSignals.Concat(best.ManagementSignals).Concat(best.FollowUps).TakeLast(6).Select(item => item.Evidence).Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase)),
            BuildManagementComSynthesisRecommendation(best),
            best.FollowUps.Count >= 2 || sourceCount >= 2 ? "Strong lead" : "Possible lead",
            BuildInsightSteps(BuildManagementComSynthesisSteps(best)),
            BuildManagementComSynthesisLeadReason(best, sourceCount, componentSubject),
            score: 150
                   + Math.Min(42, best.ManagementSignals.Count * 8)
                   + Math.Min(42, best.FollowUps.Count * 10)
                   + Math.Min(24, best.ContextSignals.Count * 6)
                   + Math.Min(18, sourceCount * 6)));
    }

    private static List<CorrelationTimelineItem> BuildManagementComFollowUps(List<CorrelationTimelineItem> ordered, IReadOnlyList<CorrelationTimelineItem> managementSignals)
    {
        // A follow-up must come at or after some management signal, within a window that depends
        // on the candidate item. Items that share a timeline signature are reduced to the newest
        // one, then collapsed again by burst signature, and only the last five are kept.
        return CollapseBurstDuplicates(ordered
                .Where(item => !IsSelfDiagnosticItem(item)
                               && !IsCurrentStateObservation(item)
                               && IsManagementComFollowUpFailure(item)
                               && managementSignals.Any(management => item.Time >= management.Time && item.Time - management.Time <= ManagementComFollowUpWindow(item)))
                .GroupBy(BuildTimelineItemSignature)
                .Select(group => group.OrderByDescending(item => item.Time).First())
                .OrderBy(item => item.Time))
            .TakeLast(5)
            .ToList();
    }

    private static List<CorrelationTimelineItem> BuildManagementComContextSignals(List<CorrelationTimelineItem> ordered, IReadOnlyList<CorrelationTimelineItem> managementSignals)
    {
        // This mirrors the follow-up selection, but looks before the signals within the context
        // window and keeps the last four.
        return CollapseBurstDuplicates(ordered
                .Where(item => !IsSelfDiagnosticItem(item)
                               && !IsCurrentStateObservation(item)
                               && IsManagementComContextSignal(item)
                               && managementSignals.Any(management => item.Time <= management.Time && management.Time - item.Time <= ManagementComContextWindow(item)))
                .GroupBy(BuildTimelineItemSignature)
                .Select(group => group.OrderByDescending(item => item.Time).First())
                .OrderBy(item => item.Time))
            .TakeLast(4)
            .ToList();
    }

    private static bool IsManagementComFollowUpFailure(CorrelationTimelineItem item)
    {
        // Fixed categories count directly as follow-up failures. Any other category counts only
        // when it is an update failure.
        return item.Category switch
        {
            "Application crash" => true,
            "Account / profile" => true,
            "Security / policy" => true,
            "Service failure" => true,
            "Device / driver" => true,
            "System integrity" => true,
            "Trust / certificate" => true,
            "Install / uninstall" => true,
            "App platform" => true,
            "Scheduled task" => true,
            "Device Manager" => true,
            "Crash dump" => true,
            "Crash / unexpected shutdown" => true,
            _ => IsUpdateFailureItem(item)
        };
    }
}
