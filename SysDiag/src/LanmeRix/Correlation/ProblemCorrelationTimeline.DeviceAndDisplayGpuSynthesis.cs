/*
 * Turns the ordered timeline into at most two synthesized leads: one built around a device or
 * driver problem that is active now, and one around display or GPU records. Each path keeps
 * signals from the 14 days up to CollectedAt and gathers later incidents that fall within 6 hours
 * of some signal and pass the effect test. These incidents are collapsed into one per burst, and
 * the method pairs each incident with its nearest qualifying signal, then picks the best pair by
 * incident rank, gap, severity and recency. A path adds one CorrelationInsight with evidence text,
 * steps and a score, or returns without adding anything when any stage comes up empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    /// <summary>
    /// Needs three nonempty stages in order: current device findings, recent device signals, then
    /// follow-up incidents; the first empty one ends the method with no insight.
    /// </summary>
    private void BuildDeviceCenteredSynthesisInsight(List<CorrelationTimelineItem> ordered)
    {
        // Sorted by ascending SeverityRank, then newest first, so ChooseCurrentDeviceLeadFinding
        // receives them in that order.
        var currentFindings = ordered
            .Where(IsCurrentDeviceFinding)
            .OrderBy(item => SeverityRank(item.Severity))
            .ThenByDescending(item => item.Time)
            .ToList();

        if (currentFindings.Count == 0)
        {
            return;
        }

        // Current findings are excluded so the active symptom is not also counted as its own
        // history. The window keeps items dated from 14 days before CollectedAt up to CollectedAt
        // itself, so future-dated items drop out.
        var deviceSignals = ordered
            .Where(item =>
                !currentFindings.Contains(item) &&
                !IsSelfDiagnosticItem(item) &&
                !IsCurrentStateObservation(item) &&
                item.Time <= CollectedAt &&
                CollectedAt - item.Time <= TimeSpan.FromDays(14) &&
                (item.Category == "Device / driver" || item.Category == "Device Manager"))
            .OrderBy(item => item.Time)
            .ToList();

        if (deviceSignals.Count == 0)
        {
            return;
        }

        // An incident qualifies if at least one device signal precedes it by 0 to 6 hours and
        // IsIncidentEffectForTrigger accepts the pair. For example, a signal at 10:00 admits an
        // incident at 15:59 but not one at 16:01. The filter runs before CollapseBurstDuplicates,
        // and the result is re-sorted by time afterwards.
        var followUpIncidents = CollapseBurstDuplicates(ordered
            .Where(item => !IsSelfDiagnosticItem(item) && !IsCurrentStateObservation(item) && item.Time <= CollectedAt && CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .Where(item => deviceSignals.Any(device =>
                item.Time >= device.Time &&
                item.Time - device.Time <= TimeSpan.FromHours(6) &&
                IsIncidentEffectForTrigger(device, item))))
            .OrderBy(item => item.Time)
            .ToList();

        if (followUpIncidents.Count == 0)
        {
            return;
        }

        // Both lists are sorted ascending by time and known to be nonempty here, so [0] is the
        // earliest item and [^1] is the latest.
        var representativeCurrentFinding = ChooseCurrentDeviceLeadFinding(currentFindings);
        var representativeDeviceSignal = deviceSignals[0];
        var latestDeviceSignal = deviceSignals[^1];
        var representativeIncident = followUpIncidents[0];
        var latestIncident = followUpIncidents[^1];

        var deviceToIncidentLinks = BuildDeviceFollowUpLinks(deviceSignals, followUpIncidents);

        // These earliest-signal and earliest-incident defaults are used only when no incident
        // could be paired with a signal.
        var representativeTrigger = representativeDeviceSignal;
        var representativeFollowUp = representativeIncident;
        var representativeGap = representativeIncident.Time - representativeDeviceSignal.Time;

        if (deviceToIncidentLinks.Count > 0)
        {
            // The best link has the lowest incident rank, then the shortest gap, then the lowest
            // SeverityRank, then the latest incident time.
            var bestLink = deviceToIncidentLinks
                .OrderBy(link => DeviceFollowUpIncidentRank(link.Incident))
                .ThenBy(link => link.Gap)
                .ThenBy(link => SeverityRank(link.Incident.Severity))
                .ThenByDescending(link => link.Incident.Time)
                .First();

            representativeTrigger = bestLink.Trigger;
            representativeFollowUp = bestLink.Incident;
            representativeGap = bestLink.Gap;
        }

        var followUpCategories = FormatDistinctList(followUpIncidents.Select(item => item.Category), 4);
        var hasDirectSystemFailure = followUpIncidents.Any(IsDirectSystemFailureFollowUp);
        // The insight becomes Critical if any current finding or follow-up is Critical or Error,
        // or if any follow-up is a direct system failure. Otherwise it stays a Warning.
        var strongFollowUpSeverity = currentFindings.Any(item => item.Severity is "Critical" or "Error") ||
                                     followUpIncidents.Any(item => item.Severity is "Critical" or "Error") ||
                                     hasDirectSystemFailure
            ? "Critical"
            : "Warning";

        var evidence = $"Evidence story: a device or driver problem is active now and should be ruled out before broader repairs. Active device symptom: {CleanCurrentIssueTitle(representativeCurrentFinding.Title)}. {FormatCount(deviceSignals.Count, "recent device or driver signal")} lined up with {FormatCount(followUpIncidents.Count, "follow-up incident")} across {followUpCategories}. Earliest device signal: {representativeDeviceSignal.Title}. Best matching follow-up: {representativeFollowUp.Title} {FormatAge(representativeGap)} after {representativeTrigger.Title}.";

        evidence += hasDirectSystemFailure
            ? " The cluster includes crash, hardware, display, or device evidence, so this is stronger than a single app crash."
            : " The follow-ups are app or service failures, so this is a first-check lead from timing plus active device state, not confirmation that the device caused every failure.";

        // The evidence parts drop blanks and case-insensitive duplicates, so a latest incident
        // that is also the best follow-up appears once. For example, 3 device signals, 4
        // follow-ups and Critical severity score 184 + LeadCountBonus + 15 + 24 + 24. Device
        // signals stop adding after 6 and follow-ups after 7.
        AddInsight(new CorrelationInsight(
            CollectedAt,
            strongFollowUpSeverity,
            "Best current lead: device or driver issue with follow-on failures",
            evidence,
            string.Join(" | ", new[]
            {
                representativeCurrentFinding.Evidence,
                representativeTrigger.Evidence,
                representativeFollowUp.Evidence,
                latestIncident.Evidence
            }.Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase)),
            BuildDeviceSynthesisRecommendation(hasDirectSystemFailure),
            hasDirectSystemFailure ? "Strong lead" : "Strong first check",
            BuildInsightSteps(BuildDeviceSynthesisSteps(representativeCurrentFinding, representativeTrigger, representativeFollowUp, latestIncident, latestDeviceSignal)),
            hasDirectSystemFailure
                ? "Ranked high because a device issue is active now and recent device or driver signals were followed by system-level failure evidence."
                : "Ranked as a first check because a device issue is active now and recent device or driver signals were followed by app or service failures.",
            184 + LeadCountBonus(currentFindings.Count) + Math.Min(30, deviceSignals.Count * 5) + Math.Min(42, followUpIncidents.Count * 6) + (strongFollowUpSeverity == "Critical" ? 24 : 0)));
    }

    /// <summary>
    /// Same pipeline as the device path, but it needs no current finding. Signals come from
    /// IsDisplayGpuSynthesisSignal instead.
    /// </summary>
    private void BuildDisplayGpuCenteredSynthesisInsight(List<CorrelationTimelineItem> ordered)
    {
        var displaySignals = ordered
            .Where(IsDisplayGpuSynthesisSignal)
            .Where(item => !IsSelfDiagnosticItem(item) && !IsCurrentStateObservation(item) && item.Time <= CollectedAt && CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .OrderBy(item => item.Time)
            .ToList();

        if (displaySignals.Count == 0)
        {
            return;
        }

        // IsDisplayGpuFollowUpForSignal also admits a crash dump classified to the Display / GPU
        // area even when IsIncidentEffectForTrigger rejects it. The dump must still fall within 6
        // hours after a signal.
        var followUpIncidents = CollapseBurstDuplicates(ordered
            .Where(item => !IsSelfDiagnosticItem(item) && !IsCurrentStateObservation(item) && item.Time <= CollectedAt && CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .Where(item => displaySignals.Any(display =>
                item.Time >= display.Time &&
                item.Time - display.Time <= TimeSpan.FromHours(6) &&
                IsDisplayGpuFollowUpForSignal(display, item))))
            .OrderBy(item => item.Time)
            .ToList();

        if (followUpIncidents.Count == 0)
        {
            return;
        }

        var representativeDisplaySignal = displaySignals[0];
        var latestDisplaySignal = displaySignals[^1];
        var representativeIncident = followUpIncidents[0];
        var latestIncident = followUpIncidents[^1];

        var graphicsToIncidentLinks = BuildDisplayGpuFollowUpLinks(displaySignals, followUpIncidents);

        var representativeTrigger = representativeDisplaySignal;
        var representativeFollowUp = representativeIncident;
        var representativeGap = representativeIncident.Time - representativeDisplaySignal.Time;

        if (graphicsToIncidentLinks.Count > 0)
        {
            // The primary key is DisplayGpuFollowUpIncidentRank, so a graphics crash dump linked
            // to a signal wins over any shorter-gap app crash.
            var bestLink = graphicsToIncidentLinks
                .OrderBy(link => DisplayGpuFollowUpIncidentRank(link.Incident))
                .ThenBy(link => link.Gap)
                .ThenBy(link => SeverityRank(link.Incident.Severity))
                .ThenByDescending(link => link.Incident.Time)
                .First();

            representativeTrigger = bestLink.Trigger;
            representativeFollowUp = bestLink.Incident;
            representativeGap = bestLink.Gap;
        }

        // A graphics crash dump counts as a direct system failure on its own. Because of this,
        // hasCrashDump always implies hasDirectSystemFailure.
        var hasCrashDump = followUpIncidents.Any(IsDisplayGpuCrashDump);
        var hasDirectSystemFailure = followUpIncidents.Any(IsDirectSystemFailureFollowUp) || hasCrashDump;
        var followUpCategories = FormatDistinctList(followUpIncidents.Select(item => item.Category), 4);

        var evidence = $"Evidence story: graphics recovery, GPU driver instability, or the workload using the GPU is the first area to check. {FormatCount(displaySignals.Count, "display, GPU, or graphics-driver signal")} lined up with {FormatCount(followUpIncidents.Count, "follow-up incident")} across {followUpCategories}. Earliest graphics signal: {representativeDisplaySignal.Title}. Best matching follow-up: {representativeFollowUp.Title} {FormatAge(representativeGap)} after {representativeTrigger.Title}.";

        // Only one closing sentence is added: the crash-dump wording takes precedence over the
        // generic system-failure wording.
        if (hasCrashDump)
        {
            evidence += " Crash dump evidence also points toward display or GPU recovery, which makes this stronger than event timing alone.";
        }
        else if (hasDirectSystemFailure)
        {
            evidence += " The cluster includes system-level failure evidence, so this is stronger than a single app crash.";
        }
        else
        {
            evidence += " The follow-ups are app or service failures, so this is a first-check lead until GPU temperature, driver history, overlays, and the active workload are compared.";
        }

        // For example, 2 signals, 3 follow-ups and a graphics crash dump score 182 + 10 + 18 + 34
        // + 22 = 266. A crash dump earns both bonuses because it also sets hasDirectSystemFailure.
        // Signal points cap at 34, so 7 or more signals add 34 rather than 35.
        AddInsight(new CorrelationInsight(
            CollectedAt,
            hasDirectSystemFailure ? "Critical" : "Warning",
            "Best current lead: display or GPU recovery with follow-on failures",
            evidence,
            string.Join(" | ", new[]
            {
                representativeTrigger.Evidence,
                representativeFollowUp.Evidence,
                latestIncident.Evidence
            }.Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase)),
            BuildDisplayGpuSynthesisRecommendation(hasCrashDump, hasDirectSystemFailure),
            hasDirectSystemFailure ? "Strong lead" : "Strong first check",
            BuildInsightSteps(BuildDisplayGpuSynthesisSteps(representativeTrigger, representativeFollowUp, latestIncident, latestDisplaySignal)),
            hasCrashDump
                ? "Ranked high because display or GPU records were followed by crash dump evidence that points back to graphics recovery."
                : hasDirectSystemFailure
                    ? "Ranked high because display or GPU records were followed by system-level failure evidence."
                    : "Ranked as a first check because display or GPU records were followed by app or service failures.",
            182 + Math.Min(34, displaySignals.Count * 5) + Math.Min(42, followUpIncidents.Count * 6) + (hasCrashDump ? 34 : 0) + (hasDirectSystemFailure ? 22 : 0)));
    }

    /// <summary>
    /// Always yields the signal and best follow-up. A latest item is added only when its
    /// BuildTimelineItemSignature differs, ignoring case, from the matching representative one,
    /// which avoids listing the same record twice.
    /// </summary>
    private static IEnumerable<(string Label, CorrelationTimelineItem Item)> BuildDisplayGpuSynthesisSteps(
        CorrelationTimelineItem representativeDisplaySignal,
        CorrelationTimelineItem representativeFollowUp,
        CorrelationTimelineItem latestFollowUp,
        CorrelationTimelineItem latestDisplaySignal)
    {
        yield return ("Display/GPU signal", representativeDisplaySignal);
        yield return ("Best matching follow-up", representativeFollowUp);

        if (!BuildTimelineItemSignature(latestFollowUp).Equals(BuildTimelineItemSignature(representativeFollowUp), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest follow-up", latestFollowUp);
        }

        if (!BuildTimelineItemSignature(latestDisplaySignal).Equals(BuildTimelineItemSignature(representativeDisplaySignal), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest graphics signal", latestDisplaySignal);
        }
    }

    /// <summary>
    /// For each incident, it picks the qualifying signal with the smallest gap, using the same 0 to
    /// 6 hour window and follow-up test that selected the incidents. Incidents with no qualifying
    /// signal get no link, so the returned list may be shorter than followUpIncidents or empty.
    /// </summary>
    private static List<(CorrelationTimelineItem Trigger, CorrelationTimelineItem Incident, TimeSpan Gap)> BuildDisplayGpuFollowUpLinks(
        IReadOnlyList<CorrelationTimelineItem> displaySignals,
        IReadOnlyList<CorrelationTimelineItem> followUpIncidents)
    {
        var links = new List<(CorrelationTimelineItem Trigger, CorrelationTimelineItem Incident, TimeSpan Gap)>();

        foreach (var incident in followUpIncidents)
        {
            var nearestGraphicsSignal = displaySignals
                .Where(display => incident.Time >= display.Time &&
                                  incident.Time - display.Time <= TimeSpan.FromHours(6) &&
                                  IsDisplayGpuFollowUpForSignal(display, incident))
                .OrderBy(display => incident.Time - display.Time)
                .ThenByDescending(display => display.Time)
                .FirstOrDefault();

            if (nearestGraphicsSignal != null)
            {
                links.Add((nearestGraphicsSignal, incident, incident.Time - nearestGraphicsSignal.Time));
            }
        }

        return links;
    }

    /// <summary>
    /// Lower numbers sort first in the best-link choice. Graphics crash dumps rank 0, other crash
    /// dumps 1, and categories not listed rank 6.
    /// </summary>
    private static int DisplayGpuFollowUpIncidentRank(CorrelationTimelineItem item)
    {
        if (IsDisplayGpuCrashDump(item))
        {
            return 0;
        }

        return item.Category switch
        {
            "Crash dump" => 1,
            "Crash / unexpected shutdown" => 2,
            "Hardware error" => 3,
            "Application crash" => 4,
            "Service failure" => 5,
            _ => 6
        };
    }

    /// <summary>
    /// Display / GPU items always count. Device-category items count only when
    /// IsDisplayRelatedDeviceSignal accepts them.
    /// </summary>
    private static bool IsDisplayGpuSynthesisSignal(CorrelationTimelineItem item)
    {
        if (item.Category == "Display / GPU")
        {
            return true;
        }

        return item.Category is "Device / driver" or "Device Manager" &&
               IsDisplayRelatedDeviceSignal(item);
    }

    private static bool IsDisplayGpuFollowUpForSignal(CorrelationTimelineItem displaySignal, CorrelationTimelineItem item)
    {
        return IsIncidentEffectForTrigger(displaySignal, item) || IsDisplayGpuCrashDump(item);
    }

    /// <summary>
    /// Requires both the Crash dump category and a classified cause area of Display / GPU. A crash
    /// dump with another area is handled only by the normal effect test and ranks 1.
    /// </summary>
    private static bool IsDisplayGpuCrashDump(CorrelationTimelineItem item)
    {
        return item.Category == "Crash dump" && ClassifyCrashDumpCause(item).Area == "Display / GPU";
    }
}
