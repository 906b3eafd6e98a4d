/*
 * Builds two ranked "best current lead" insights from a time-ordered timeline: one ties account or
 * profile warnings to later failures and earlier context, and the other reports a repeating
 * application crash signature. Both start the same way. They keep items from the 14 days up to
 * CollectedAt, drop self-diagnostic items, group by a normalized signature, rank the groups and
 * pass only the top group to AddInsight. Follow-up and context lists are built by matching time
 * windows against the chosen account signals, keeping the newest item per signature, collapsing
 * bursts and trimming to the most recent few.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    private const int MaximumReliabilityItems = 180;
    private const int MaximumCrashDumpsToAnalyzeForTimeline = 5;

    private void BuildAccountProfileCenteredSynthesisInsight(List<CorrelationTimelineItem> ordered)
    {
        // Keeps only account items that are not later than CollectedAt and at most 14 days older;
        // with collection on day 20 at noon, items from day 6 at noon up to day 20 at noon
        // qualify.
        var accountSignals = ordered
            .Where(item => item.Category == "Account / profile")
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => item.Time <= CollectedAt)
            .Where(item => CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .OrderBy(item => item.Time)
            .ToList();

        if (accountSignals.Count == 0)
        {
            return;
        }

        // Each signature group gets its own follow-ups and context. A lone signal with no
        // follow-up is discarded. Ranking puts follow-up count ahead of signal count, so a group
        // with 1 signal and 1 follow-up beats a group with 3 signals and none.
        var group = accountSignals
            .GroupBy(BuildAccountProfileSignalSignature)
            .Select(groupItems =>
            {
                var members = groupItems.OrderBy(item => item.Time).ToList();
                return new AccountProfileSynthesisCandidate(
                    members,
                    BuildAccountProfileFollowUps(ordered, members),
                    BuildAccountProfileContextSignals(ordered, members));
            })
            .Where(item => item.AccountSignals.Count >= 2 || item.FollowUps.Count >= 1)
            .OrderByDescending(item => item.FollowUps.Count)
            .ThenByDescending(item => item.AccountSignals.Count)
            .ThenByDescending(item => item.ContextSignals.Count)
            .ThenByDescending(item => item.AccountSignals[^1].Time)
            .FirstOrDefault();

        // Every group was filtered out, so no account insight is added.
        if (group is null)
        {
            return;
        }

        // Members were sorted ascending by time, so index 0 is the earliest signal and ^1 the
        // newest.
        var first = group.AccountSignals[0];
        var latest = group.AccountSignals[^1];
        var subject = BuildAccountProfileSynthesisSubject(latest);
        // Sources differing only in letter case count once.
        var sourceCount = group.AccountSignals
            .Select(item => item.Source)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Count();

        var details = $"Evidence story: Windows reported a user profile, sign-in, saved credential, Group Policy, work account, or domain trust problem that can explain later app, service, scheduled task, update, remote diagnostics, remote-management, or network-share failures. {subject} appeared {group.AccountSignals.Count.ToString(CultureInfo.InvariantCulture)} times between {first.Time.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture)} and {latest.Time.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture)} across {FormatCount(sourceCount, "Windows source")}.";

        if (group.FollowUps.Count > 0)
        {
            // Follow-ups are sorted ascending, so the last one is the newest rather than the
            // nearest in time to any signal.
            details += $" Later symptoms to compare included {FormatDistinctList(group.FollowUps.Select(item => item.Category), 4)}. Closest follow-up: {group.FollowUps[^1].Title}.";
        }

        if (group.ContextSignals.Count > 0)
        {
            details += $" Earlier context also included {FormatDistinctList(group.ContextSignals.Select(item => item.Category), 4)}.";
        }

        // The reference time is the newest follow-up, or the latest signal when there are none.
        // Severity becomes Critical only from a follow-up, never from the account signals
        // themselves. Evidence takes the last 6 items of context, signals and follow-ups, then
        // drops blanks and duplicates, so it can hold fewer than 6 entries. Score example: 3
        // signals (24), 2 follow-ups (24), 1 context (6) and 2 sources (12) give 216. The caps
        // bound it at 282, and the signal part caps at 6 signals (48 becomes 42).
        AddInsight(new CorrelationInsight(
            referenceTime: group.FollowUps.Count == 0 ? latest.Time : group.FollowUps[^1].Time,
            severity: group.FollowUps.Any(item => item.Severity == "Critical") ? "Critical" : "Warning",
            title: "Best current lead: account, profile, or domain policy problem",
            detail: details,
            evidence: string.Join(" | ", group.ContextSignals.Concat(group.AccountSignals).Concat(group.FollowUps).TakeLast(6).Select(item => item.Evidence).Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase)),
            recommendation: BuildAccountProfileSynthesisRecommendation(group),
            confidence: group.FollowUps.Count >= 2 || group.AccountSignals.Count >= 2 || sourceCount >= 2 ? "Strong lead" : "Possible lead",
            evidenceSteps: BuildInsightSteps(BuildAccountProfileSynthesisSteps(group)),
            leadReason: BuildAccountProfileSynthesisLeadReason(group, sourceCount, subject),
            score: 150
                + Math.Min(42, group.AccountSignals.Count * 8)
                + Math.Min(48, group.FollowUps.Count * 12)
                + Math.Min(24, group.ContextSignals.Count * 6)
                + Math.Min(18, sourceCount * 6)));
    }

    /// <summary>
    /// An item counts as a follow-up when it is at or after some account signal, including at the
    /// same instant, and within its category's window of that signal. Only the newest item per
    /// signature survives before burst collapsing, and at most the 5 most recent are kept.
    /// </summary>
    private static List<CorrelationTimelineItem> BuildAccountProfileFollowUps(List<CorrelationTimelineItem> ordered, IReadOnlyList<CorrelationTimelineItem> accountSignals)
    {
        return CollapseBurstDuplicates(ordered
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => !IsCurrentStateObservation(item))
            .Where(item => IsAccountProfileFollowUpFailure(item))
            .Where(item => accountSignals.Any(account =>
                item.Time >= account.Time &&
                item.Time - account.Time <= AccountProfileFollowUpWindow(item)))
            .GroupBy(BuildTimelineItemSignature)
            .Select(group => group.OrderByDescending(item => item.Time).First())
            .OrderBy(item => item.Time)
            .ToList())
            .TakeLast(5)
            .ToList();
    }

    /// <summary>
    /// Mirrors the follow-up search backwards in time, keeping items at or before a signal within
    /// the context window, with at most 4 kept. Several categories appear in both category lists,
    /// so an item at the same instant as a signal can land in both lists.
    /// </summary>
    private static List<CorrelationTimelineItem> BuildAccountProfileContextSignals(List<CorrelationTimelineItem> ordered, IReadOnlyList<CorrelationTimelineItem> accountSignals)
    {
        return CollapseBurstDuplicates(ordered
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => !IsCurrentStateObservation(item))
            .Where(item => IsAccountProfileContextSignal(item))
            .Where(item => accountSignals.Any(account =>
                item.Time <= account.Time &&
                account.Time - item.Time <= AccountProfileContextWindow(item)))
            .GroupBy(BuildTimelineItemSignature)
            .Select(group => group.OrderByDescending(item => item.Time).First())
            .OrderBy(item => item.Time)
            .ToList())
            .TakeLast(4)
            .ToList();
    }

    /// <summary>
    /// Update failures qualify through IsUpdateFailureItem whatever their category string, in
    /// addition to the listed categories.
    /// </summary>
    private static bool IsAccountProfileFollowUpFailure(CorrelationTimelineItem item)
    {
        return item.Category is "Application crash"
            or "Security / policy"
            or "Service failure"
            or "Scheduled task"
            or "Management / COM"
            or "System integrity"
            or "Trust / certificate"
            or "Install / uninstall"
            or "Network"
            or "App platform"
            or "Crash dump"
            or "Crash / unexpected shutdown"
            || IsUpdateFailureItem(item);
    }

    private static bool IsAccountProfileContextSignal(CorrelationTimelineItem item)
    {
        return item.Category is "Network"
            or "Trust / certificate"
            or "Install / uninstall"
            or "Security / policy"
            or "Management / COM"
            or "App platform"
            or "Windows Update"
            or "Service failure"
            || IsUpdateFailureItem(item);
    }

    /// <summary>
    /// Install and update failures may trail a signal by 48 hours, the listed infrastructure
    /// categories by 24 hours, and anything else, such as an application crash, by only 12 hours. A
    /// crash 13 hours after a signal is therefore ignored unless another signal is closer.
    /// </summary>
    private static TimeSpan AccountProfileFollowUpWindow(CorrelationTimelineItem item)
    {
        if (item.Category == "Install / uninstall" || IsUpdateFailureItem(item))
        {
            return TimeSpan.FromHours(48);
        }

        if (item.Category is "Service failure" or "Scheduled task" or "Management / COM" or "Network" or "Security / policy" or "App platform")
        {
            return TimeSpan.FromHours(24);
        }

        return TimeSpan.FromHours(12);
    }

    /// <summary>
    /// Network, trust and update-failure context may precede a signal by 48 hours; other context
    /// categories by 24 hours.
    /// </summary>
    private static TimeSpan AccountProfileContextWindow(CorrelationTimelineItem item)
    {
        if (item.Category == "Network" || item.Category == "Trust / certificate" || IsUpdateFailureItem(item))
        {
            return TimeSpan.FromHours(48);
        }

        return TimeSpan.FromHours(24);
    }

    /// <summary>
    /// Emits steps in reading order: up to 2 newest context items, the first signal, the latest
    /// signal, then up to 3 newest follow-ups, for at most 7 steps. The latest signal is skipped
    /// when its item signature matches the first. Grouping used the account signature, so members
    /// of one group can still differ here.
    /// </summary>
    private static IEnumerable<(string Label, CorrelationTimelineItem Item)> BuildAccountProfileSynthesisSteps(AccountProfileSynthesisCandidate candidate)
    {
        foreach (var item in candidate.ContextSignals.TakeLast(2))
        {
            yield return ("Earlier context", item);
        }

        yield return ("First account or profile signal", candidate.AccountSignals[0]);
        var latest = candidate.AccountSignals[^1];
        if (!BuildTimelineItemSignature(latest).Equals(BuildTimelineItemSignature(candidate.AccountSignals[0]), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest account or profile signal", latest);
        }

        foreach (var item in candidate.FollowUps.TakeLast(3))
        {
            yield return ("Follow-up symptom", item);
        }
    }

    /// <summary>
    /// The base advice is always returned. Trust and network clauses trigger on either context or
    /// follow-ups, while scheduled-task and service clauses trigger only on follow-ups. Clauses are
    /// appended in a fixed order.
    /// </summary>
    private static string BuildAccountProfileSynthesisRecommendation(AccountProfileSynthesisCandidate candidate)
    {
        var recommendation = "Open Event logs, Security, Network, and Services first. Check the affected user profile, saved credentials, account lockout, password state, domain controller reachability, DNS, time sync, Group Policy, and whether the failing service or task runs under that account.";
        if (candidate.ContextSignals.Any(item => item.Category == "Trust / certificate") || candidate.FollowUps.Any(item => item.Category == "Trust / certificate"))
        {
            recommendation += " If trust or certificate warnings are nearby, verify time sync, domain trust, and certificate validation before changing the profile.";
        }
        if (candidate.ContextSignals.Any(item => item.Category == "Network") || candidate.FollowUps.Any(item => item.Category == "Network"))
        {
            recommendation += " If network evidence is nearby, verify DNS, VPN, domain controller reachability, and network share access before repairing apps.";
        }
        if (candidate.FollowUps.Any(item => item.Category == "Scheduled task"))
        {
            recommendation += " If scheduled tasks failed afterward, compare the run account, saved password, and profile availability.";
        }
        if (candidate.FollowUps.Any(item => item.Category == "Service failure"))
        {
            recommendation += " If services failed afterward, compare the service logon account, password, permissions, and domain trust.";
        }

        return recommendation;
    }

    /// <summary>
    /// The source phrase appears only with 2 or more distinct sources. The symptom list shows at
    /// most 3 distinct categories, compared with 4 in the detail text.
    /// </summary>
    private static string BuildAccountProfileSynthesisLeadReason(AccountProfileSynthesisCandidate candidate, int sourceCount, string subject)
    {
        var reason = $"Ranked first because {subject} appeared {candidate.AccountSignals.Count.ToString(CultureInfo.InvariantCulture)} times";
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

    /// <summary>
    /// Falls back to a generic label when nothing remains after stripping the prefix, so the result
    /// is never blank.
    /// </summary>
    private static string BuildAccountProfileSynthesisSubject(CorrelationTimelineItem item)
    {
        var title = StripSourceAgreementPrefix(item.Title, "Account warning:");
        return string.IsNullOrWhiteSpace(title) ? "Account or profile warning" : title.Trim();
    }

    /// <summary>
    /// Groups account items by their normalized subject, so the same warning reported by different
    /// sources merges into one group.
    /// </summary>
    private static string BuildAccountProfileSignalSignature(CorrelationTimelineItem item)
    {
        var title = BuildAccountProfileSynthesisSubject(item);
        return string.IsNullOrWhiteSpace(title)
            ? BuildTimelineItemSignature(item)
            : NormalizeInsightSignature(title);
    }

    private void BuildApplicationCrashPatternSynthesisInsight(List<CorrelationTimelineItem> ordered)
    {
        // Same 14-day filter as the account path, plus removal of runtime noise, so only real
        // crash reports are counted.
        var crashes = ordered
            .Where(item => item.Category == "Application crash")
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => !IsApplicationRuntimeNoise(item))
            .Where(item => item.Time <= CollectedAt)
            .Where(item => CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .OrderBy(item => item.Time)
            .ToList();

        // A pattern needs at least two crashes, so one crash can never produce this insight.
        if (crashes.Count < 2)
        {
            return;
        }

        // Groups need 2 or more crashes. Ties on count are broken by whether the newest crash
        // yields module or exception details, then by distinct sources, then by recency.
        var groups = crashes
            .GroupBy(BuildCrashPatternSignature)
            .Select(group => group.OrderBy(item => item.Time).ToList())
            .Where(group => group.Count >= 2)
            .OrderByDescending(group => group.Count)
            .ThenByDescending(group => ExtractApplicationCrashPatternParts(group[^1]).HasDetails)
            .ThenByDescending(group => group.Select(item => item.Source).Distinct(StringComparer.OrdinalIgnoreCase).Count())
            .ThenByDescending(group => group[^1].Time)
            .ToList();

        if (groups.Count == 0)
        {
            return;
        }

        var pattern = groups[0];
        var first = pattern[0];
        var latest = pattern[^1];
        // Pattern parts come from the newest crash only, so earlier members may carry different
        // details.
        var patternParts = ExtractApplicationCrashPatternParts(latest);
        var related = BuildApplicationCrashRelatedSignals(ordered, pattern);
        var sourceCount = pattern.Select(item => item.Source).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        var subject = BuildApplicationCrashPatternSubject(patternParts, latest);

        var details = $"Evidence story: the same application crash signature is repeating. {subject} appeared {pattern.Count.ToString(CultureInfo.InvariantCulture)} times between {first.Time.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture)} and {latest.Time.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture)} across {FormatCount(sourceCount, "Windows source")}.";
        if (related.Count > 0)
        {
            details += $" Related signals to compare before treating this as only an app bug: {FormatDistinctList(related.Select(item => item.Category), 4)}. Closest related signal: {related[^1].Title}.";
        }
        else
        {
            // When nothing related matched, the detail text says so explicitly, and the score
            // below adds 10 because the crash looks self-contained.
            details += " No broader storage, update, device, GPU, memory, hardware, or power signal repeatedly matched this crash in the collected window.";
        }

        // The confidence label is "Strong lead" when 2 or more sources agree or crash details were
        // extracted. Score example: 4 crashes (40), 2 sources (16), details (20) and no related
        // signals (10) give 252. The caps bound it at 270. Evidence uses only the last 4 crashes
        // of the pattern.
        AddInsight(new CorrelationInsight(
            referenceTime: latest.Time,
            severity: pattern.Any(item => item.Severity == "Critical") ? "Critical" : "Warning",
            title: "Best current lead: repeated application crash pattern",
            detail: details,
            evidence: string.Join(" | ", pattern.TakeLast(4).Select(item => item.Evidence).Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase)),
            recommendation: BuildApplicationCrashPatternRecommendation(patternParts, related),
            confidence: sourceCount >= 2 || patternParts.HasDetails ? "Strong lead" : "Repeated problem",
            evidenceSteps: BuildInsightSteps(BuildApplicationCrashPatternSteps(first, latest, related)),
            leadReason: BuildApplicationCrashPatternLeadReason(pattern, sourceCount, patternParts, related),
            score: 166
                + Math.Min(50, pattern.Count * 10)
                + Math.Min(24, sourceCount * 8)
                + (patternParts.HasDetails ? 20 : 0)
                + (related.Count == 0 ? 10 : 0)));
    }

    /// <summary>
    /// Reads the application, faulting module and exception code from the crash text. Each field is
    /// tried under several labels, including Dutch ones. Only the first token of each match is kept
    /// and then cleaned for use in a signature.
    /// </summary>
    private static ApplicationCrashPatternParts ExtractApplicationCrashPatternParts(CorrelationTimelineItem crash)
    {
        var searchText = BuildItemSearchText(crash);
        var applicationName = ExtractCrashApplicationName(searchText);
        var moduleName = CleanCrashPatternToken(FirstToken(ExtractMessageField(
            searchText,
            "Faulting module name:",
            "Naam van foutmodule:",
            "Module:",
            "Faulting module:")));
        var exceptionCode = CleanCrashPatternToken(FirstToken(ExtractMessageField(
            searchText,
            "Exception code:",
            "Uitzonderingscode:",
            "Code:")));

        return new ApplicationCrashPatternParts(applicationName, moduleName, exceptionCode);
    }
}
