/*
 * Turns a list of correlation timeline items into ranked insights of two kinds. Incident-trigger
 * insights come from one candidate item followed, within a per-trigger window, by related effects.
 * Burst insights come from item clusters spanning up to 90 minutes. BuildIncidentTriggerInsights
 * gathers candidate chains, keeps the best chain per trigger family, scores them and emits the top
 * five, filling each insight from the recommendation, confidence, lead-reason, step and score
 * helpers. BuildCrossSourceBurstInsights builds a window from each item, drops clusters for which
 * HasIncidentTriggerCoverage returns true, and emits up to eight with distinct cluster keys. Both
 * methods hand their results to AddInsight.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    /// <summary>
    /// Picks advice text by the trigger's category, using exact case-sensitive equality, so
    /// category strings must match these spellings. The checks run top to bottom and the first
    /// match wins. For example, an "Install / uninstall" item that IsUpdateFailureItem flags gets
    /// the update advice, because that check comes first.
    /// </summary>
    private static string BuildIncidentTriggerRecommendation(
        CorrelationTimelineItem trigger,
        IReadOnlyList<CorrelationTimelineItem> chain)
    {
        if (trigger.Category == "Storage")
        {
            // As called from BuildIncidentTriggerInsights, the chain contains the Storage trigger,
            // so the filtered list always holds at least one item.
            return BuildStorageRiskRecommendation(chain.Where(item => item.Category == "Storage").ToList())
                + " Treat later app or service failures as symptoms until storage is ruled out.";
        }

        if (trigger.Category == "Memory pressure")
        {
            return "Open Performance first and check commit use, page file pressure, and processes that were active before the first crash. Treat later app failures as symptoms until memory pressure is ruled out.";
        }

        if (trigger.Category == "Power transition")
        {
            return "Open Power and Device Manager first. Compare sleep, resume, shutdown, wake source, fast startup, chipset, GPU, storage, USB, network, Bluetooth, and firmware driver timing before app repairs.";
        }

        if (trigger.Category == "Thermal / throttling")
        {
            return "Open Hardware and Performance first. Compare CPU and GPU temperatures, clocks, fan or pump behavior, dust and airflow, power plan, BIOS/firmware settings, chipset drivers, and the workload active at the first warning.";
        }

        if (trigger.Category == "Network")
        {
            return "Open Network first. Check DNS, gateway, adapter state, proxy, VPN, firewall profile, packet loss, route state, and whether the later app, update, service, or sign-in failure depends on a remote endpoint.";
        }

        if (trigger.Category == "Update transport")
        {
            return "Open Windows Update and Network first. Compare BITS, Delivery Optimization, proxy/VPN/firewall, metered-network policy, free space, update cache state, Store downloads, and the exact update result code before broad repair actions.";
        }

        if (trigger.Category == "Startup / shutdown")
        {
            return "Open Startup, Performance, Services, and Device Manager first. Compare the named app, service, or driver with disk latency, CPU pressure, security scanning, network waits, delayed-start services, and recent updates.";
        }

        if (trigger.Category == "Hardware error")
        {
            return "Check hardware stability first: temperatures, memory settings, BIOS/chipset drivers, PCIe devices, and recent hardware changes.";
        }

        if (trigger.Category == "Display / GPU")
        {
            return "Check GPU temperature, driver version, overlays, and the app or game active at the first display event before reinstalling unrelated software.";
        }

        if (trigger.Category == "Device / driver"
            || trigger.Category == "Device Manager")
        {
            return "Check the affected device and driver first, then compare its timestamp with the first crash before changing unrelated drivers.";
        }

        if (trigger.Category == "Windows Update"
            || IsUpdateFailureItem(trigger))
        {
            return "Review the failed update first. Retry after closing the affected app or rebooting, then compare later crashes or service failures with that update.";
        }

        if (trigger.Category == "Install / uninstall")
        {
            return "Review the installer record first. Compare the changed app, runtime, driver, package, service, pending reboot state, and installer error code before repairing unrelated components.";
        }

        // Fallback for any category not matched above, including categories added later that get
        // no dedicated branch.
        return "Start with the first signal, then inspect the follow-up records in timestamp order.";
    }

    /// <summary>
    /// Returns one of three labels, and BuildIncidentTriggerLeadReason branches on these exact
    /// strings. Chains from BuildIncidentTriggerInsights hold at least three items (the trigger
    /// plus two effects), so the Count thresholds below decide between the two weaker labels.
    /// </summary>
    private static string BuildIncidentTriggerConfidence(
        CorrelationTimelineItem trigger,
        IReadOnlyList<CorrelationTimelineItem> chain)
    {
        // System-failure evidence or a crash dump anywhere in the chain outranks every category
        // rule below. The trigger itself is part of the chain and is included in this test.
        if (chain.Any(IsDirectSystemFailureFollowUp)
            || chain.Any(item => item.Category == "Crash dump"))
        {
            return "Strong lead";
        }

        // For these infrastructure categories, a chain of 4 or more (trigger plus three effects)
        // counts as a first check. A chain of 3 stays a possible lead.
        if (trigger.Category == "Storage"
            || trigger.Category == "Network"
            || trigger.Category == "Memory pressure"
            || trigger.Category == "Device / driver"
            || trigger.Category == "Thermal / throttling"
            || trigger.Category == "Update transport"
            || trigger.Category == "Power transition"
            || trigger.Category == "Startup / shutdown"
            || trigger.Category == "Hardware error"
            || trigger.Category == "Device Manager"
            || trigger.Category == "Display / GPU")
        {
            return chain.Count < 4 ? "Possible lead" : "Strong first check";
        }

        // Update triggers without system-failure follow-ups never rise above "Possible lead",
        // however long the chain. An item whose category is listed above is caught there first,
        // even if IsUpdateFailureItem would flag it.
        if (trigger.Category == "Windows Update"
            || IsUpdateFailureItem(trigger))
        {
            return "Possible lead";
        }

        if (trigger.Category == "Install / uninstall")
        {
            return chain.Count < 4 ? "Possible lead" : "Strong first check";
        }

        // Uncategorized triggers need one more item. A chain of 4 gives "Possible lead"; a chain
        // of 5 gives "Strong first check".
        return chain.Count < 5 ? "Possible lead" : "Strong first check";
    }

    /// <summary>
    /// Explains the confidence label. Its first two branches depend on the exact strings produced
    /// by BuildIncidentTriggerConfidence. The category branches are reached only for "Possible
    /// lead".
    /// </summary>
    private static string BuildIncidentTriggerLeadReason(
        CorrelationTimelineItem trigger,
        IReadOnlyList<CorrelationTimelineItem> chain,
        string confidence)
    {
        if (confidence == "Strong lead")
        {
            return "Ranked high because one probable trigger appeared first and system-level failure evidence followed in the same time window.";
        }

        if (confidence == "Strong first check")
        {
            return "Ranked as a first check because the signal appeared first and several app or service symptoms followed; timing still needs confirmation.";
        }

        if (trigger.Category == "Windows Update"
            || IsUpdateFailureItem(trigger))
        {
            return "Possible lead because update timing lines up with later failures, but app or service failures can have unrelated causes.";
        }

        if (trigger.Category == "Update transport")
        {
            return "Possible lead because update download or transfer trouble appeared before update, Store, app, or service symptoms; compare exact result codes before clearing caches.";
        }

        if (trigger.Category == "Install / uninstall")
        {
            return "Possible lead because an installer or package change appeared before later failures; compare the changed component before broad repairs.";
        }

        return "Possible lead because the records line up in time, but the collected evidence does not prove the first signal caused the later failures.";
    }
    /// <summary>
    /// Labels the trigger and its effects for the insight steps. It reads effects[0] and
    /// effects[^1], so effects must be non-empty; the caller guarantees at least two. Middle
    /// effects are yielded only when their category, compared case-insensitively, is new. The last
    /// effect always closes the sequence.
    /// </summary>
    private static IEnumerable<(string Role, CorrelationTimelineItem Item)> BuildIncidentTriggerSteps(
        CorrelationTimelineItem trigger,
        IReadOnlyList<CorrelationTimelineItem> effects)
    {
        yield return ("Probable trigger", trigger);
        yield return ("First follow-up", effects[0]);

        HashSet<string> usedCategories = new(StringComparer.OrdinalIgnoreCase)
        {
            trigger.Category,
            effects[0].Category
        };

        foreach (CorrelationTimelineItem item in effects.Skip(1))
        {
            if (usedCategories.Add(item.Category))
            {
                yield return ("Supporting signal", item);
            }
        }

        yield return ("Latest signal", effects[^1]);
    }

    /// <summary>
    /// Ranks candidate chains; the same value becomes the insight score. Example: a Storage trigger
    /// with a 4-item chain over 10 minutes, 3 categories, 2 sources, and no dump or critical item
    /// scores 112+20+30+12=174, then +20 for duration and +14 for category, giving 208.
    /// </summary>
    private static int ScoreIncidentTrigger(
        CorrelationTimelineItem trigger,
        IReadOnlyList<CorrelationTimelineItem> chain)
    {
        // chain is sorted by time, so its last item is the latest and duration is never negative.
        TimeSpan duration = chain[^1].Time - trigger.Time;
        int distinctCategories = chain.Select(item => item.Category).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        int distinctSources = chain.Select(item => item.Source).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        // The count term is capped at 36, so chains longer than seven items add no further count
        // points.
        int score = 112
            + Math.Min(36, chain.Count * 5)
            + (distinctCategories * 10)
            + (distinctSources * 6);

        // Duration bands: up to 15 minutes adds 20, up to one hour adds 10, and longer spans add
        // nothing.
        if (duration <= TimeSpan.FromMinutes(15))
        {
            score += 20;
        }
        else if (duration <= TimeSpan.FromHours(1))
        {
            score += 10;
        }

        if (trigger.Category == "Storage"
            || trigger.Category == "Network"
            || trigger.Category == "Hardware error"
            || trigger.Category == "Thermal / throttling"
            || trigger.Category == "Update transport"
            || trigger.Category == "Startup / shutdown"
            || trigger.Category == "Memory pressure")
        {
            score += 14;
        }

        if (chain.Any(item => item.Category == "Crash dump"))
        {
            score += 18;
        }

        if (chain.Any(item => item.Severity == "Critical"))
        {
            score += 12;
        }

        return score;
    }

    private void BuildIncidentTriggerInsights(List<CorrelationTimelineItem> ordered)
    {
        // Sorting by Time here lets the effect window and the chain ordering below rely on
        // chronological order.
        List<CorrelationTimelineItem> burstItems = ordered
            .Where(IsBurstSignal)
            .Where(item => !IsCurrentStateObservation(item))
            .OrderBy(item => item.Time)
            .ToList();

        var candidates = new List<(CorrelationTimelineItem Trigger, List<CorrelationTimelineItem> Effects, List<CorrelationTimelineItem> Chain)>();

        foreach (CorrelationTimelineItem trigger in burstItems.Where(IsIncidentTriggerCandidate))
        {
            TimeSpan window = IncidentTriggerWindowFor(trigger);
            // An effect must be a different object, not earlier than the trigger, and no more than
            // the trigger's window after it. Items sharing the trigger's timestamp qualify.
            // Another trigger candidate can also be an effect if IsIncidentEffectForTrigger
            // accepts it.
            List<CorrelationTimelineItem> rawEffects = burstItems
                .Where(item =>
                    !ReferenceEquals(item, trigger)
                    && item.Time >= trigger.Time
                    && (item.Time - trigger.Time) <= window
                    && IsIncidentEffectForTrigger(trigger, item))
                .ToList();
            // Duplicates are collapsed before counting, then re-sorted so effects[0] is the
            // earliest and effects[^1] the latest effect.
            List<CorrelationTimelineItem> effects = CollapseBurstDuplicates(rawEffects)
                .OrderBy(item => item.Time)
                .ToList();
            // At least two distinct effects are required. This also keeps the effects[0] and
            // effects[^1] accesses in BuildIncidentTriggerSteps and below in range.
            if (effects.Count < 2)
            {
                continue;
            }

            // Every effect is at or after the trigger, and OrderBy is stable. The trigger is
            // placed first in the source sequence, so it stays at chain[0] even when effects share
            // its timestamp.
            List<CorrelationTimelineItem> chain = new[] { trigger }
                .Concat(effects)
                .OrderBy(item => item.Time)
                .ToList();
            if (!IsUsefulIncidentChain(chain))
            {
                continue;
            }

            candidates.Add((trigger, effects, chain));
        }

        // Grouping by trigger family keeps one chain per family: the highest score, with ties
        // going to the chain that ends later. The survivors are ranked the same way and at most
        // five become insights.
        foreach ((CorrelationTimelineItem trigger, List<CorrelationTimelineItem> effects, List<CorrelationTimelineItem> chain) in candidates
            .GroupBy(candidate => BuildIncidentTriggerFamily(candidate.Trigger))
            .Select(group => group
                .OrderByDescending(candidate => ScoreIncidentTrigger(candidate.Trigger, candidate.Chain))
                .ThenByDescending(candidate => candidate.Chain[^1].Time)
                .First())
            .OrderByDescending(candidate => ScoreIncidentTrigger(candidate.Trigger, candidate.Chain))
            .ThenByDescending(candidate => candidate.Chain[^1].Time)
            .Take(5))
        {
            CorrelationTimelineItem firstEffect = effects[0];
            CorrelationTimelineItem latest = chain[^1];
            TimeSpan duration = latest.Time - trigger.Time;
            // Lists the categories of the follow-up items only, because Skip(1) drops the trigger
            // at chain[0].
            string sourceText = FormatDistinctList(chain.Skip(1).Select(item => item.Category), 4);
            string confidence = BuildIncidentTriggerConfidence(trigger, chain);
            // Severity is the worst of Critical, then Error, otherwise Warning. The evidence text
            // joins up to six non-blank values, distinct case-insensitively, in chain time order.
            AddInsight(new CorrelationInsight(
                latest.Time,
                chain.Any(item => item.Severity == "Critical")
                    ? "Critical"
                    : chain.Any(item => item.Severity == "Error")
                        ? "Error"
                        : "Warning",
                BuildIncidentTriggerTitle(trigger, chain),
                BuildIncidentTriggerDiagnosis(trigger, chain) +
                $" {trigger.Title} was the first signal. {FormatCount(effects.Count, "related record")} followed over {FormatAge(duration)} across {sourceText}. First follow-up: {firstEffect.Title}. Latest signal: {latest.Title}.",
                string.Join(" | ",
                    chain.Select(item => item.Evidence)
                         .Where(value => !string.IsNullOrWhiteSpace(value))
                         .Distinct(StringComparer.OrdinalIgnoreCase)
                         .Take(6)),
                BuildIncidentTriggerRecommendation(trigger, chain),
                confidence,
                BuildInsightSteps(BuildIncidentTriggerSteps(trigger, effects)),
                BuildIncidentTriggerLeadReason(trigger, chain, confidence),
                ScoreIncidentTrigger(trigger, chain)));
        }
    }
    /// <summary>
    /// Covers bursts of problem records that no incident trigger explains. A burst insight may
    /// therefore appear where no single first signal was found.
    /// </summary>
    private void BuildCrossSourceBurstInsights(List<CorrelationTimelineItem> ordered)
    {
        List<CorrelationTimelineItem> burstItems = ordered
            .Where(IsBurstSignal)
            .Where(item => !IsCurrentStateObservation(item))
            .OrderBy(item => item.Time)
            .ToList();

        List<IReadOnlyList<CorrelationTimelineItem>> clusters = new();

        // Each item starts its own window, so overlapping clusters sharing items are produced.
        // Repeats are dropped later by cluster key.
        for (int i = 0; i < burstItems.Count; i++)
        {
            DateTime start = burstItems[i].Time;
            // TakeWhile depends on burstItems being sorted by time. The window includes items up
            // to exactly 90 minutes after the starting item.
            List<CorrelationTimelineItem> cluster = CollapseBurstDuplicates(burstItems
                .Skip(i)
                .TakeWhile(item => item.Time - start <= TimeSpan.FromMinutes(90)))
                .ToList();

            if (!IsUsefulBurstCluster(cluster))
            {
                continue;
            }

            // Clusters that HasIncidentTriggerCoverage reports are skipped so the same records are
            // not reported again as a burst.
            if (HasIncidentTriggerCoverage(cluster))
            {
                continue;
            }

            clusters.Add(cluster);
        }

        // Keys are compared case-insensitively. Take(8) is applied before key de-duplication, so
        // fewer than eight insights can be added when keys repeat.
        HashSet<string> addedClusters = new(StringComparer.OrdinalIgnoreCase);
        foreach (IReadOnlyList<CorrelationTimelineItem> cluster in clusters
            .OrderByDescending(ScoreBurstCluster)
            .ThenByDescending(items => items[^1].Time)
            .Take(8))
        {
            string clusterKey = BuildBurstClusterKey(cluster);
            if (!addedClusters.Add(clusterKey))
            {
                continue;
            }

            CorrelationTimelineItem first = cluster[0];
            CorrelationTimelineItem last = cluster[^1];
            TimeSpan duration = last.Time - first.Time;
            string categoryText = FormatDistinctList(cluster.Select(item => item.Category), 4);
            string sourceText = FormatDistinctList(cluster.Select(item => item.Source), 3);
            // Worst severity in the cluster, using the same Critical, then Error, otherwise
            // Warning order as the trigger insights.
            string severity = cluster.Any(item => item.Severity == "Critical")
                ? "Critical"
                : cluster.Any(item => item.Severity == "Error")
                    ? "Error"
                    : "Warning";
            AddInsight(new CorrelationInsight(
                last.Time,
                severity,
                BuildBurstTitle(cluster),
                BuildBurstDetail(cluster, categoryText, duration),
                string.Join(" | ", cluster.TakeLast(5).Select(item => item.Evidence).Distinct(StringComparer.OrdinalIgnoreCase)),
                BuildBurstRecommendation(cluster),
                BuildBurstConfidence(cluster),
                BuildInsightSteps(BuildBurstSteps(cluster)),
                BuildBurstLeadReason(cluster, sourceText),
                ScoreBurstCluster(cluster)));
        }
    }
    /// <summary>
    /// Clusters of fewer than five collapsed items stay possible leads. Larger ones are a first
    /// check when IsStorageFirstCheckBurst holds, otherwise a strong lead.
    /// </summary>
    private static string BuildBurstConfidence(IReadOnlyList<CorrelationTimelineItem> cluster)
    {
        if (cluster.Count < 5)
        {
            return "Possible lead";
        }

        return IsStorageFirstCheckBurst(cluster) ? "Strong first check" : "Strong lead";
    }

    /// <summary>
    /// Uses the same IsStorageFirstCheckBurst test as BuildBurstConfidence, so the reason text
    /// matches the label for clusters of five or more items.
    /// </summary>
    private static string BuildBurstLeadReason(
        IReadOnlyList<CorrelationTimelineItem> cluster,
        string sourceText)
    {
        if (IsStorageFirstCheckBurst(cluster))
        {
            return $"Ranked as a first check because separate evidence sources ({sourceText}) reported storage warnings and app or service symptoms in the same short window; timing still needs confirmation.";
        }

        return $"Ranked because separate evidence sources ({sourceText}) reported different problem types in the same short window.";
    }
}
