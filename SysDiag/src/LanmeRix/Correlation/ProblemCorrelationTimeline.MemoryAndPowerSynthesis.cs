/*
 * Builds two independent "best current lead" insights from the ordered timeline: one centred on
 * memory pressure followed by failures, and one centred on sleep, shutdown, resume or device
 * power-transition trouble. Both builders keep only items from the 14 days up to CollectedAt and
 * drop self-diagnostic and current-state items. Each then picks its signal items and gathers
 * nearby follow-up or related items, collapsing bursts of duplicates. It links each gathered item
 * to its closest qualifying signal and ranks those links to choose the strongest pair. That pair
 * drives the narrative text, severity, confidence, step chain and numeric score handed to
 * AddInsight.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    /// <summary>
    /// Adds nothing when there are no qualifying memory signals, or when none of them is followed
    /// by a matching incident within three hours.
    /// </summary>
    private void BuildMemoryPressureCenteredSynthesisInsight(List<CorrelationTimelineItem> ordered)
    {
        // The window rejects items dated after CollectedAt as well as those older than 14 days.
        // Sorting ascending makes index 0 the earliest signal and ^1 the latest.
        var memorySignals = ordered
            .Where(item => item.Category == "Memory pressure")
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => !IsCurrentStateObservation(item))
            .Where(item => item.Time <= CollectedAt && CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .OrderBy(item => item.Time)
            .ToList();
        if (memorySignals.Count == 0)
        {
            return;
        }

        // A follow-up must fall at or after some memory signal, by at most three hours, and pass
        // the pairing test for that signal. For example, with memory pressure at 10:00, an app
        // crash at 12:30 qualifies, while one at 13:30 or at 09:50 does not.
        var followUpIncidents = CollapseBurstDuplicates(ordered
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => !IsCurrentStateObservation(item))
            .Where(item => item.Time <= CollectedAt && CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .Where(item => memorySignals.Any(memory =>
                item.Time >= memory.Time &&
                item.Time - memory.Time <= TimeSpan.FromHours(3) &&
                IsMemoryPressureFollowUpForSignal(memory, item))))
            .OrderBy(item => item.Time)
            .ToList();
        if (followUpIncidents.Count == 0)
        {
            return;
        }

        // These serve as fallbacks if no link is built; otherwise the strongest link below
        // replaces them.
        var earliestMemory = memorySignals[0];
        var latestMemory = memorySignals[^1];
        var representativeFollowUp = followUpIncidents[0];
        var latestFollowUp = followUpIncidents[^1];
        var memoryFollowUpLinks = BuildMemoryPressureFollowUpLinks(memorySignals, followUpIncidents);
        var strongestMemory = earliestMemory;
        var strongestFollowUp = representativeFollowUp;
        var strongestGap = representativeFollowUp.Time - earliestMemory.Time;
        if (memoryFollowUpLinks.Count > 0)
        {
            // Category rank wins before timing, so a crash dump two hours after pressure beats an
            // app crash ten minutes after. Gap, severity rank and recency only break ties within
            // the same rank.
            var strongestLink = memoryFollowUpLinks
                .OrderBy(link => MemoryPressureFollowUpIncidentRank(link.FollowUp))
                .ThenBy(link => link.Gap)
                .ThenBy(link => SeverityRank(link.FollowUp.Severity))
                .ThenByDescending(link => link.FollowUp.Time)
                .First();
            strongestMemory = strongestLink.Memory;
            strongestFollowUp = strongestLink.FollowUp;
            strongestGap = strongestLink.Gap;
        }
        // A memory-classified crash dump also counts as direct system failure, so it lifts both
        // severity and confidence.
        var hasMemoryCrashDump = followUpIncidents.Any(IsMemoryCrashDump);
        var hasDirectSystemFailure =
            followUpIncidents.Any(IsDirectSystemFailureFollowUp) ||
            hasMemoryCrashDump;
        // At most four distinct categories are named in the story text.
        var followUpCategories = FormatDistinctList(followUpIncidents.Select(item => item.Category), 4);
        var insight = "Evidence story: memory pressure or memory corruption is the first area to rule out before treating later app failures as separate issues. " +
            FormatCount(memorySignals.Count, "memory pressure signal") +
            " lined up with " +
            FormatCount(followUpIncidents.Count, "follow-up incident") +
            " across " +
            followUpCategories +
            ". Earliest memory signal: " +
            earliestMemory.Title +
            ". Best matching follow-up: " +
            strongestFollowUp.Title +
            " " +
            FormatAge(strongestGap) +
            " after " +
            strongestMemory.Title +
            ".";
        // Only one closing sentence is added; crash dump evidence takes precedence over other
        // system-level failure.
        if (hasMemoryCrashDump)
        {
            insight += " Crash dump evidence also points toward memory corruption or RAM/driver memory trouble, so this is stronger than performance pressure alone.";
        }
        else if (hasDirectSystemFailure)
        {
            insight += " The cluster includes system-level failure evidence, so memory pressure should be checked before repairing individual apps.";
        }
        else
        {
            insight += " The follow-ups are app or service failures, so this is a first-check lead from timing and resource pressure.";
        }
        var severity = hasDirectSystemFailure ? "Critical" : "Warning";
        var confidence = hasDirectSystemFailure ? "Strong lead" : "Strong first check";
        // Blank evidence is dropped and repeats are removed case-insensitively, keeping the order
        // strongest memory, strongest follow-up, latest follow-up.
        var supportingEvidence = string.Join(" | ", new[] { strongestMemory.Evidence, strongestFollowUp.Evidence, latestFollowUp.Evidence }
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.OrdinalIgnoreCase));
        // The step chain is built from the strongest memory and follow-up pair, not from the
        // earliest items.
        var chain = BuildInsightSteps(BuildMemoryPressureSynthesisSteps(strongestMemory, strongestFollowUp, latestFollowUp, latestMemory));
        // Score is 170 plus up to 34 (5 per signal) plus up to 38 (6 per follow-up), plus 32 for a
        // memory crash dump and 22 for direct failure. For example, 3 signals, 4 follow-ups and a
        // memory crash dump give 170+15+24+32+22 = 263; the ceiling is 296.
        AddInsight(new CorrelationInsight(CollectedAt, severity, "Best current lead: memory pressure with follow-on failures", insight, supportingEvidence, BuildMemoryPressureSynthesisRecommendation(hasMemoryCrashDump, hasDirectSystemFailure), confidence, chain, hasMemoryCrashDump ? "Ranked high because memory pressure was followed by crash dump evidence that points back to memory corruption." : hasDirectSystemFailure ? "Ranked high because memory pressure was followed by system-level failure evidence." : "Ranked as a first check because memory pressure was followed by app or service failures.", 170 + Math.Min(34, memorySignals.Count * 5) + Math.Min(38, followUpIncidents.Count * 6) + (hasMemoryCrashDump ? 32 : 0) + (hasDirectSystemFailure ? 22 : 0)));
    }

    /// <summary>
    /// The first two steps are always emitted. The latest follow-up and latest memory signal are
    /// appended, in that order, only when their signatures differ case-insensitively from the
    /// representative ones, which avoids listing one record twice.
    /// </summary>
    private static IEnumerable<(string Role, CorrelationTimelineItem Item)> BuildMemoryPressureSynthesisSteps(CorrelationTimelineItem representativeMemorySignal, CorrelationTimelineItem representativeFollowUp, CorrelationTimelineItem latestFollowUp, CorrelationTimelineItem latestMemorySignal)
    {
        yield return ("Memory pressure", representativeMemorySignal);
        yield return ("Best matching follow-up", representativeFollowUp);
        if (!BuildTimelineItemSignature(latestFollowUp).Equals(BuildTimelineItemSignature(representativeFollowUp), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest follow-up", latestFollowUp);
        }

        if (!BuildTimelineItemSignature(latestMemorySignal).Equals(BuildTimelineItemSignature(representativeMemorySignal), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest memory signal", latestMemorySignal);
        }
    }

    /// <summary>
    /// For each follow-up, picks the memory signal with the smallest non-negative gap, up to three
    /// hours, that passes the pairing test. Follow-ups with no such signal get no link, so the
    /// result can be shorter than the input.
    /// </summary>
    private static List<(CorrelationTimelineItem Memory, CorrelationTimelineItem FollowUp, TimeSpan Gap)> BuildMemoryPressureFollowUpLinks(IReadOnlyList<CorrelationTimelineItem> memorySignals, IReadOnlyList<CorrelationTimelineItem> followUpIncidents)
    {
        var links = new List<(CorrelationTimelineItem Memory, CorrelationTimelineItem FollowUp, TimeSpan Gap)>();
        foreach (var incident in followUpIncidents)
        {
            var matchingMemory = memorySignals
                .Where(memory => incident.Time >= memory.Time &&
                    incident.Time - memory.Time <= TimeSpan.FromHours(3) &&
                    IsMemoryPressureFollowUpForSignal(memory, incident))
                .OrderBy(memory => incident.Time - memory.Time)
                .ThenByDescending(memory => memory.Time)
                .FirstOrDefault();
            if (matchingMemory is not null)
            {
                links.Add((matchingMemory, incident, incident.Time - matchingMemory.Time));
            }
        }

        return links;
    }

    /// <summary>
    /// Lower numbers mean stronger evidence: memory crash dumps come first, and any unlisted
    /// category gets 6.
    /// </summary>
    private static int MemoryPressureFollowUpIncidentRank(CorrelationTimelineItem item)
    {
        if (IsMemoryCrashDump(item))
        {
            return 0;
        }

        return item.Category switch
        {
            "Crash dump" => 1,
            "Crash / unexpected shutdown" => 2,
            "Application crash" => 3,
            "Service failure" => 4,
            "Storage" => 5,
            _ => 6
        };
    }

    /// <summary>
    /// A memory crash dump qualifies with any signal, whether or not it is an effect of that
    /// trigger. The callers still apply the three-hour window.
    /// </summary>
    private static bool IsMemoryPressureFollowUpForSignal(CorrelationTimelineItem memorySignal, CorrelationTimelineItem item)
    {
        return IsIncidentEffectForTrigger(memorySignal, item) || IsMemoryCrashDump(item);
    }

    /// <summary>
    /// Depends on ClassifyCrashDumpCause labelling the dump's area exactly "Memory".
    /// </summary>
    private static bool IsMemoryCrashDump(CorrelationTimelineItem item)
    {
        return item.Category == "Crash dump" &&
            ClassifyCrashDumpCause(item).Area == "Memory";
    }

    /// <summary>
    /// Unlike the memory builder, related evidence may fall up to 12 hours before or after a power
    /// signal, and an item is never paired with itself. An insight can still be produced without
    /// related evidence when the signals alone repeat and include direct failure.
    /// </summary>
    private void BuildPowerTransitionCenteredSynthesisInsight(List<CorrelationTimelineItem> ordered)
    {
        var powerSignals = ordered
            .Where(IsPowerTransitionSignal)
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => !IsCurrentStateObservation(item))
            .Where(item => item.Time <= CollectedAt && CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .OrderBy(item => item.Time)
            .ToList();
        if (powerSignals.Count == 0)
        {
            return;
        }

        // Duration makes the gap absolute: with a power signal at 02:00, a driver event at 20:00
        // the previous day (6 hours earlier) still counts. ReferenceEquals matters because
        // shutdown and crash dump items can be both signals and related evidence.
        var relatedEvidence = CollapseBurstDuplicates(ordered
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => !IsCurrentStateObservation(item))
            .Where(item => item.Time <= CollectedAt && CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .Where(item => powerSignals.Any(power =>
                !ReferenceEquals(power, item) &&
                (item.Time - power.Time).Duration() <= TimeSpan.FromHours(12) &&
                IsPowerTransitionRelatedEvidence(power, item))))
            .OrderBy(item => item.Time)
            .ToList();
        // Direct failure here comes from the power signals themselves: a power crash dump, an
        // unexpected shutdown, or a problem-level severity.
        var hasDirectFailureEvidence = powerSignals.Any(item => IsPowerTransitionCrashDump(item) || item.Category == "Crash / unexpected shutdown" || IsProblemSeverity(item.Severity));
        // With no related evidence, a single unexpected shutdown is not enough. It takes at least
        // two power signals, with at least one showing direct failure.
        if (relatedEvidence.Count == 0)
        {
            if (!hasDirectFailureEvidence || powerSignals.Count < 2)
            {
                return;
            }
        }

        var earliestPower = powerSignals[0];
        var latestPower = powerSignals[^1];
        // This is null only when there is no related evidence, in which case the gap stays zero
        // and the latest power signal is the fallback anchor.
        var representativeRelated = relatedEvidence.FirstOrDefault();
        var strongestPower = latestPower;
        var strongestRelated = representativeRelated;
        var strongestGap = TimeSpan.Zero;
        var relatedLinks = BuildPowerTransitionRelatedLinks(powerSignals, relatedEvidence);
        if (relatedLinks.Count > 0)
        {
            // Ranking is the same as for memory: category rank, then smaller gap, then severity
            // rank, then most recent.
            var strongestLink = relatedLinks
                .OrderBy(link => PowerTransitionRelatedRank(link.Related))
                .ThenBy(link => link.Gap)
                .ThenBy(link => SeverityRank(link.Related.Severity))
                .ThenByDescending(link => link.Related.Time)
                .First();
            strongestPower = strongestLink.Power;
            strongestRelated = strongestLink.Related;
            strongestGap = strongestLink.Gap;
        }

        // These flags look at both lists, so a shutdown counted as a power signal still sets
        // hasShutdown.
        var hasPowerCrashDump = powerSignals.Any(IsPowerTransitionCrashDump) || relatedEvidence.Any(IsPowerTransitionCrashDump);
        var hasShutdown = powerSignals.Any(item => item.Category == "Crash / unexpected shutdown") || relatedEvidence.Any(item => item.Category == "Crash / unexpected shutdown");
        var hasDeviceContext = relatedEvidence.Any(item => item.Category is "Device / driver" or "Device Manager");
        // Falls back to fixed wording so the story reads correctly when only repeated power
        // signals exist.
        var relatedCategories = relatedEvidence.Count == 0 ? "the same power transition pattern" : FormatDistinctList(relatedEvidence.Select(item => item.Category), 4);
        var insight = "Evidence story: a sleep, hibernate, shutdown, resume, firmware, or device power-transition problem is the first area to check. " +
            FormatCount(powerSignals.Count, "power-transition signal") +
            (relatedEvidence.Count > 0
                ? " lined up with " + FormatCount(relatedEvidence.Count, "related record") + " across " + relatedCategories
                : " repeated in the collected window") +
            ". Earliest power signal: " + earliestPower.Title + ".";
        // Names the strongest related record when there is one; otherwise names the latest power
        // signal.
        if (strongestRelated is not null)
        {
            insight += " Best related record: " + strongestRelated.Title + " within " + FormatAge(strongestGap) + " of " + strongestPower.Title + ".";
        }
        else
        {
            insight += " Latest power signal: " + latestPower.Title + ".";
        }

        // As with the memory story, a crash dump sentence replaces the shutdown sentence. The
        // device sentence below is independent and can be added to either.
        if (hasPowerCrashDump)
        {
            insight += " Crash dump evidence points toward driver or firmware trouble during sleep, hibernate, shutdown, or resume.";
        }
        else if (hasShutdown)
        {
            insight += " Unexpected shutdown or Kernel-Power evidence is present, so compare power state, sleep/resume, and driver timing before app repairs.";
        }

        if (hasDeviceContext)
        {
            insight += " Device or driver evidence appears near the same window, which makes chipset, GPU, USB, storage, network, and firmware drivers important checks.";
        }

        // The null-conditional entries become null when there is no related evidence, and the
        // whitespace filter drops them along with blank strings.
        var supportingEvidence = string.Join(" | ", new[] { strongestPower.Evidence, strongestRelated?.Evidence, latestPower.Evidence, relatedEvidence.LastOrDefault()?.Evidence }
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.OrdinalIgnoreCase));
        // Any unexpected shutdown, even one that is just a power signal, makes the insight
        // Critical.
        var severity = (hasPowerCrashDump || hasShutdown) ? "Critical" : "Warning";
        var confidence = hasPowerCrashDump || hasShutdown ? "Strong lead" : "Strong first check";
        var chain = BuildInsightSteps(BuildPowerTransitionSynthesisSteps(strongestPower, strongestRelated, latestPower, relatedEvidence.LastOrDefault()));
        // Score is 180 plus up to 34 (6 per signal) plus up to 38 (5 per related record), plus 34
        // for a power crash dump, 22 for a shutdown and 16 for device context. For example, 2
        // signals, 3 related records, a shutdown and device context give 180+12+15+22+16 = 245.
        AddInsight(new CorrelationInsight(CollectedAt, severity, "Best current lead: power transition or resume failure", insight, supportingEvidence, BuildPowerTransitionSynthesisRecommendation(hasPowerCrashDump, hasShutdown, hasDeviceContext), confidence, chain, hasPowerCrashDump ? "Ranked high because crash dump evidence points toward a power-transition driver or firmware path." : hasShutdown ? "Ranked high because power-transition evidence appears near unexpected shutdown records." : "Ranked as a first check because repeated power-transition evidence appears near device, driver, or service records.", 180 + Math.Min(34, powerSignals.Count * 6) + Math.Min(38, relatedEvidence.Count * 5) + (hasPowerCrashDump ? 34 : 0) + (hasShutdown ? 22 : 0) + (hasDeviceContext ? 16 : 0)));
    }

    /// <summary>
    /// Both related arguments may be null. The latest power signal is added only when its signature
    /// differs from the representative signal.
    /// </summary>
    private static IEnumerable<(string Role, CorrelationTimelineItem Item)> BuildPowerTransitionSynthesisSteps(CorrelationTimelineItem representativePowerSignal, CorrelationTimelineItem? representativeRelated, CorrelationTimelineItem latestPowerSignal, CorrelationTimelineItem? latestRelated)
    {
        yield return ("Power transition signal", representativePowerSignal);
        if (representativeRelated is not null)
        {
            yield return ("Best related record", representativeRelated);
        }

        if (!BuildTimelineItemSignature(latestPowerSignal).Equals(BuildTimelineItemSignature(representativePowerSignal), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest power signal", latestPowerSignal);
        }

        // The latest related record is shown when there is no representative to compare with, or
        // when its signature differs case-insensitively.
        if (latestRelated is not null && (representativeRelated is null || !BuildTimelineItemSignature(latestRelated).Equals(BuildTimelineItemSignature(representativeRelated), StringComparison.OrdinalIgnoreCase)))
        {
            yield return ("Latest related record", latestRelated);
        }
    }

    /// <summary>
    /// For each related item, picks the power signal nearest in absolute time within 12 hours,
    /// never itself, that passes the relatedness test. The stored gap is the absolute distance.
    /// </summary>
    private static List<(CorrelationTimelineItem Power, CorrelationTimelineItem Related, TimeSpan Gap)> BuildPowerTransitionRelatedLinks(IReadOnlyList<CorrelationTimelineItem> powerSignals, IReadOnlyList<CorrelationTimelineItem> relatedEvidence)
    {
        var links = new List<(CorrelationTimelineItem Power, CorrelationTimelineItem Related, TimeSpan Gap)>();
        foreach (var related in relatedEvidence)
        {
            var matchingPower = powerSignals
                .Where(power =>
                    !ReferenceEquals(power, related) &&
                    (related.Time - power.Time).Duration() <= TimeSpan.FromHours(12) &&
                    IsPowerTransitionRelatedEvidence(power, related))
                .OrderBy(power => (related.Time - power.Time).Duration())
                .ThenByDescending(power => power.Time)
                .FirstOrDefault();
            if (matchingPower is not null)
            {
                links.Add((matchingPower, related, (related.Time - matchingPower.Time).Duration()));
            }
        }

        return links;
    }

    /// <summary>
    /// Lower is stronger. Service failure shares rank 8 with every unlisted category, so those fall
    /// back on gap and severity to order.
    /// </summary>
    private static int PowerTransitionRelatedRank(CorrelationTimelineItem item)
    {
        if (IsPowerTransitionCrashDump(item))
        {
            return 0;
        }

        return item.Category switch
        {
            "Crash dump" => 1,
            "Crash / unexpected shutdown" => 2,
            "Device Manager" => 3,
            "Device / driver" => 4,
            "Hardware error" => 5,
            "Thermal / throttling" => 6,
            "Display / GPU" => 7,
            "Service failure" => 8,
            _ => 8
        };
    }

    /// <summary>
    /// Crash dumps, unexpected shutdowns and Power transition items qualify on category alone.
    /// Device items qualify only when their search text mentions a power term.
    /// </summary>
    private static bool IsPowerTransitionSignal(CorrelationTimelineItem item)
    {
        if (IsPowerTransitionCrashDump(item))
        {
            return true;
        }

        if (item.Category == "Crash / unexpected shutdown")
        {
            return true;
        }

        if (item.Category == "Power transition")
        {
            return true;
        }

        var text = BuildItemSearchText(item);
        return item.Category is "Device / driver" or "Device Manager" && ContainsPowerTransitionText(text);
    }

    /// <summary>
    /// Power transition items are excluded here because they are signals, not supporting records.
    /// The listed categories count regardless of wording; any other item counts only when both it
    /// and the signal mention a power term.
    /// </summary>
    private static bool IsPowerTransitionRelatedEvidence(CorrelationTimelineItem powerSignal, CorrelationTimelineItem item)
    {
        if (IsPowerTransitionCrashDump(item))
        {
            return true;
        }

        if (item.Category == "Power transition")
        {
            return false;
        }

        if (item.Category is "Crash / unexpected shutdown" or "Device / driver" or "Service failure" or "Device Manager" or "Hardware error" or "Thermal / throttling" or "Display / GPU")
        {
            return true;
        }

        return ContainsPowerTransitionText(BuildItemSearchText(powerSignal)) && ContainsPowerTransitionText(BuildItemSearchText(item));
    }

    private static bool IsPowerTransitionCrashDump(CorrelationTimelineItem item)
    {
        return item.Category == "Crash dump" &&
            ClassifyCrashDumpCause(item).Area == "Power";
    }

    /// <summary>
    /// True when ContainsAny finds any one of the listed terms in the text.
    /// </summary>
    private static bool ContainsPowerTransitionText(string text)
    {
        return ContainsAny(text, new[]
        {
            "power",
            "sleep",
            "hibernate",
            "resume",
            "shutdown",
            "fast-startup",
            "Kernel-Power",
            "DRIVER_POWER_STATE_FAILURE",
            "INTERNAL_POWER_ERROR",
            "0x9F",
            "0xA0"
        });
    }
}
