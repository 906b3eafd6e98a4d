/*
 * Builds two summary insights from the ordered timeline, one led by storage trouble and one by
 * Windows servicing or install changes. Each method takes trigger items from the 14 days up to
 * CollectedAt and collects later items that fall inside a per-trigger window and pass a
 * trigger-specific effect test. It then collapses burst duplicates, picks the strongest trigger
 * and follow-up pair, and adds a single CorrelationInsight through AddInsight. Each method returns
 * without adding anything as soon as one of its stages comes up empty.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    private void BuildStorageCenteredSynthesisInsight(List<CorrelationTimelineItem> ordered)
    {
        // Active storage findings come first, sorted by ascending severity rank and then newest
        // first; this order is what ChooseCurrentStorageLeadFinding receives.
        var currentFindings = ordered
            .Where(IsCurrentStorageFinding)
            .OrderBy(item => SeverityRank(item.Severity))
            .ThenByDescending(item => item.Time)
            .ToList();
        // Without an active storage symptom there is no storage lead, whatever the history shows.
        if (currentFindings.Count == 0)
        {
            return;
        }

        // Past storage signals must fall in the 14 days up to CollectedAt and must not be current
        // findings. For example, with CollectedAt at day 20 10:00, an item at day 6 09:00 (14 days
        // 1 hour old) is dropped, and so is any item stamped after CollectedAt.
        var storageSignals = ordered
            .Where(item =>
                !currentFindings.Contains(item) &&
                !IsSelfDiagnosticItem(item) &&
                item.Time <= CollectedAt &&
                CollectedAt - item.Time <= TimeSpan.FromDays(14) &&
                item.Category == "Storage" &&
                !IsCurrentStorageFinding(item))
            .OrderBy(item => item.Time)
            .ToList();
        if (storageSignals.Count == 0)
        {
            return;
        }

        // A candidate counts as a follow-up when some storage signal precedes it by at most two
        // hours and IsIncidentEffectForTrigger accepts the pair. For example, a signal at 08:00
        // admits items up to 10:00, so 09:30 qualifies and 10:05 does not.
        var downstream = CollapseBurstDuplicates(ordered
                .Where(item =>
                    !IsSelfDiagnosticItem(item) &&
                    !IsCurrentStateObservation(item) &&
                    item.Time <= CollectedAt &&
                    CollectedAt - item.Time <= TimeSpan.FromDays(14) &&
                    storageSignals.Any(storage =>
                        item.Time >= storage.Time &&
                        item.Time - storage.Time <= TimeSpan.FromHours(2) &&
                        IsIncidentEffectForTrigger(storage, item)))
                .ToList())
            .OrderBy(item => item.Time)
            .ToList();
        if (downstream.Count == 0)
        {
            return;
        }

        // The lead finding supplies the active-symptom title and the first evidence entry.
        var leadFinding = ChooseCurrentStorageLeadFinding(currentFindings);
        var firstStorage = storageSignals[0];
        var lastStorage = storageSignals[^1];
        var firstFollowUp = downstream[0];
        var lastFollowUp = downstream[^1];
        var bestLink = BuildStorageFollowUpLinks(storageSignals, downstream);
        // These defaults pair the earliest signal with the earliest follow-up. They are used when
        // BuildStorageFollowUpLinks returns no links, so the delay can span different triggers.
        var strongestStorage = firstStorage;
        var strongestFollowUp = firstFollowUp;
        var strongestDelay = firstFollowUp.Time - firstStorage.Time;
        if (bestLink.Count > 0)
        {
            // The link with the smallest incident rank wins. Ties go to the shorter delay, then
            // the smaller severity rank, then the later follow-up.
            var best = bestLink
                .OrderBy(link => StorageFollowUpIncidentRank(link.FollowUp))
                .ThenBy(link => link.Delay)
                .ThenBy(link => SeverityRank(link.FollowUp.Severity))
                .ThenByDescending(link => link.FollowUp.Time)
                .First();
            strongestStorage = best.Trigger;
            strongestFollowUp = best.FollowUp;
            strongestDelay = best.Delay;
        }
        // Update failures use the same 14-day window. Their presence adds one sentence, and only
        // the latest one reaches the steps.
        var updateFailures = ordered
            .Where(IsUpdateFailureItem)
            .Where(item => item.Time <= CollectedAt && CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .OrderBy(item => item.Time)
            .ToList();
        // Follow-up categories are passed with a limit argument of 4.
        var followUpCategories = FormatDistinctList(downstream.Select(item => item.Category), 4);
        // System-level crash evidence changes the wording, confidence label and ranking reason of
        // the insight below.
        var directSignal = downstream.Any(IsDirectSystemFailureFollowUp);
        var detail = "Evidence story: storage instability is the first area to rule out. " +
            "Active storage symptom: " + CleanCurrentIssueTitle(leadFinding.Title) + ". " +
            FormatCount(storageSignals.Count, "recent storage signal") + " lined up with " + FormatCount(downstream.Count, "follow-up incident") +
            " across " + followUpCategories + ". " +
            "Earliest storage signal: " + firstStorage.Title + ". " +
            "Best matching follow-up: " + strongestFollowUp.Title + " " + FormatAge(strongestDelay) + " after " + strongestStorage.Title + ".";
        if (directSignal)
        {
            detail += " The cluster includes system-level crash evidence, which makes this stronger than timing alone.";
        }
        else
        {
            detail += " The follow-ups are app or service failures, so this is a first-check lead from timing plus active storage health, not confirmation that storage caused every failure.";
        }
        if (updateFailures.Count > 0)
        {
            detail += " Windows Update failures are also present, but the active storage state makes storage the safer first check before focusing on update failures.";
        }

        // Blank evidence values are removed and the rest de-duplicated case-insensitively before
        // joining with " | ". The score is 190 + LeadCountBonus + min(32, 4 × signals) + min(48, 4
        // × follow-ups) + 28 when any current finding is Critical or Error. For example, 3
        // signals, 5 follow-ups and one Error finding give 190 + bonus + 12 + 20 + 28 = 250 +
        // bonus. The caps are reached at 8 signals and 12 follow-ups.
        AddInsight(new CorrelationInsight(
            CollectedAt,
            "Critical",
            "Best current lead: storage instability with follow-on failures",
            detail,
            string.Join(" | ", new[] { leadFinding.Evidence, strongestStorage.Evidence, strongestFollowUp.Evidence, lastFollowUp.Evidence }.Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase)),
            BuildStorageSynthesisRecommendation(directSignal),
            directSignal ? "Strong lead" : "Strong first check",
            BuildInsightSteps(BuildStorageSynthesisSteps(leadFinding, strongestStorage, strongestFollowUp, lastFollowUp, lastStorage, updateFailures.LastOrDefault())),
            directSignal
                ? "Ranked first because a storage problem is active now and recent storage warnings were followed by system-level failure evidence."
                : "Ranked first because a storage problem is active now and recent storage warnings were followed by app or service failures; treat this as a first-check lead, not confirmation.",
            190 + LeadCountBonus(currentFindings.Count) + Math.Min(32, storageSignals.Count * 4) + Math.Min(48, downstream.Count * 4) + (currentFindings.Any(item => item.Severity is "Critical" or "Error") ? 28 : 0)));
    }

    private void BuildServicingCenteredSynthesisInsight(List<CorrelationTimelineItem> ordered)
    {
        // Servicing signals exclude self-diagnostic and current-state items and are sorted oldest
        // first, so index 0 is the earliest.
        var servicingSignals = ordered
            .Where(IsServicingSynthesisSignal)
            .Where(item =>
                !IsSelfDiagnosticItem(item) &&
                !IsCurrentStateObservation(item) &&
                item.Time <= CollectedAt &&
                CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .OrderBy(item => item.Time)
            .ToList();
        if (servicingSignals.Count == 0)
        {
            return;
        }

        // Unlike the fixed two hours used for storage, the window here comes from
        // ServicingFollowUpWindowFor for each signal. A follow-up needs just one signal whose
        // window covers it and that IsServicingFollowUpForSignal accepts.
        var followUps = CollapseBurstDuplicates(ordered
                .Where(item =>
                    !IsSelfDiagnosticItem(item) &&
                    !IsCurrentStateObservation(item) &&
                    item.Time <= CollectedAt &&
                    CollectedAt - item.Time <= TimeSpan.FromDays(14) &&
                    servicingSignals.Any(servicing =>
                        item.Time >= servicing.Time &&
                        item.Time - servicing.Time <= ServicingFollowUpWindowFor(servicing) &&
                        IsServicingFollowUpForSignal(servicing, item)))
                .ToList())
            .OrderBy(item => item.Time)
            .ToList();
        if (followUps.Count == 0)
        {
            return;
        }

        // The first and last items feed the narrative and the steps. The last signal is passed to
        // the steps even when a different signal is strongest.
        var firstSignal = servicingSignals[0];
        var lastSignal = servicingSignals[^1];
        var firstFollowUp = followUps[0];
        var lastFollowUp = followUps[^1];
        var bestLink = BuildServicingFollowUpLinks(servicingSignals, followUps);
        // These defaults survive only when BuildServicingFollowUpLinks yields no links.
        var strongestSignal = firstSignal;
        var strongestFollowUp = firstFollowUp;
        var strongestDelay = firstFollowUp.Time - firstSignal.Time;
        if (bestLink.Count > 0)
        {
            // The same tie-break order as the storage path is used, but ranking goes through
            // ServicingFollowUpIncidentRank.
            var best = bestLink
                .OrderBy(link => ServicingFollowUpIncidentRank(link.FollowUp))
                .ThenBy(link => link.Delay)
                .ThenBy(link => SeverityRank(link.FollowUp.Severity))
                .ThenByDescending(link => link.FollowUp.Time)
                .First();
            strongestSignal = best.Trigger;
            strongestFollowUp = best.FollowUp;
            strongestDelay = best.Delay;
        }

        // A failure counts as repeated only when at least two update failures share one
        // BuildUpdateFailureSignature value. Two failures with different signatures do not count.
        var repeatedUpdateFailure = servicingSignals
            .Where(IsUpdateFailureItem)
            .GroupBy(BuildUpdateFailureSignature)
            .Any(group => group.Count() >= 2);
        // Category checks are exact string comparisons, so any other spelling of the category is
        // not matched.
        var installSignal = servicingSignals.Any(item => item.Category == "Install / uninstall");
        var serviceSignal = followUps.Any(item => item.Category == "Service failure");
        var directSignal = followUps.Any(IsDirectSystemFailureFollowUp);
        var followUpCategories = FormatDistinctList(followUps.Select(item => item.Category), 4);
        var detail = "Evidence story: Windows servicing, an update result, or an install change is the first area to compare with the later failures. " +
            FormatCount(servicingSignals.Count, "update, installer, or servicing signal") + " lined up with " + FormatCount(followUps.Count, "follow-up incident") +
            " across " + followUpCategories + ". " +
            "Earliest servicing signal: " + firstSignal.Title + ". " +
            "Best matching follow-up: " + strongestFollowUp.Title + " " + FormatAge(strongestDelay) + " after " + strongestSignal.Title + ".";
        // The repeat and install sentences are independent and can both be added.
        if (repeatedUpdateFailure)
        {
            detail += " The same update failure repeats, so check the specific package and result code before broad repair actions.";
        }
        if (installSignal)
        {
            detail += " Install or uninstall history is also present, so compare changed runtimes, drivers, packages, or app versions with the first failure time.";
        }
        // Only one of these three closing sentences is added. Direct failure evidence takes
        // priority, so service failures are mentioned only when no system-level follow-up exists.
        if (directSignal)
        {
            detail += " The cluster includes system-level failure evidence, which makes this stronger than a single failed update record.";
        }
        else if (serviceSignal)
        {
            detail += " Service failures are part of the follow-up chain, so update services, installer services, dependencies, and reboot state should be checked together.";
        }
        else
        {
            detail += " The follow-ups are app or device records, so this is a first-check lead until package logs and the affected workload are compared.";
        }

        // Severity is Critical only with direct failure evidence and Warning otherwise. The score
        // is 174 + min(34, 5 × signals) + min(42, 6 × follow-ups) + 28 for a repeated update + 16
        // for a service follow-up + 22 for direct evidence, with a maximum of 316. For example, 2
        // signals, 3 follow-ups and a repeated update give 174 + 10 + 18 + 28 = 230.
        AddInsight(new CorrelationInsight(
            CollectedAt,
            directSignal ? "Critical" : "Warning",
            "Best current lead: servicing or install change with follow-on failures",
            detail,
            string.Join(" | ", new[] { strongestSignal.Evidence, strongestFollowUp.Evidence, lastFollowUp.Evidence }.Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase)),
            BuildServicingSynthesisRecommendation(strongestSignal, repeatedUpdateFailure, serviceSignal, directSignal),
            directSignal || repeatedUpdateFailure ? "Strong lead" : "Strong first check",
            BuildInsightSteps(BuildServicingSynthesisSteps(strongestSignal, strongestFollowUp, lastFollowUp, lastSignal)),
            directSignal
                ? "Ranked high because servicing or install evidence was followed by system-level failure evidence."
                : repeatedUpdateFailure
                    ? "Ranked high because the same update problem repeats and later failures appear in the same window."
                    : "Ranked as a first check because servicing or install evidence was followed by app, service, device, or driver failures.",
            174 + Math.Min(34, servicingSignals.Count * 5) + Math.Min(42, followUps.Count * 6) + (repeatedUpdateFailure ? 28 : 0) + (serviceSignal ? 16 : 0) + (directSignal ? 22 : 0)));
    }
}
