using System;
using System.Collections.Generic;
using System.Linq;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    private static List<(CorrelationTimelineItem Trigger, CorrelationTimelineItem FollowUp, TimeSpan Delay)> BuildStorageFollowUpLinks(
        IReadOnlyList<CorrelationTimelineItem> storageSignals,
        IReadOnlyList<CorrelationTimelineItem> followUps)
    {
        return BuildFollowUpLinks(storageSignals, followUps, _ => TimeSpan.FromHours(2), IsIncidentEffectForTrigger);
    }

    private static List<(CorrelationTimelineItem Trigger, CorrelationTimelineItem FollowUp, TimeSpan Delay)> BuildFollowUpLinks(
        IReadOnlyList<CorrelationTimelineItem> signals,
        IReadOnlyList<CorrelationTimelineItem> followUps,
        Func<CorrelationTimelineItem, TimeSpan> windowFor,
        Func<CorrelationTimelineItem, CorrelationTimelineItem, bool> isFollowUp)
    {
        var links = new List<(CorrelationTimelineItem Trigger, CorrelationTimelineItem FollowUp, TimeSpan Delay)>();
        foreach (var followUp in followUps)
        {
            var trigger = signals
                .Where(signal => followUp.Time >= signal.Time &&
                                 followUp.Time - signal.Time <= windowFor(signal) &&
                                 isFollowUp(signal, followUp))
                .OrderBy(signal => followUp.Time - signal.Time)
                .ThenByDescending(signal => signal.Time)
                .FirstOrDefault();
            if (trigger is not null)
            {
                links.Add((trigger, followUp, followUp.Time - trigger.Time));
            }
        }

        return links;
    }

    private static int StorageFollowUpIncidentRank(CorrelationTimelineItem item)
    {
        if (item.Category == "Crash dump" && ClassifyCrashDumpCause(item).Area == "Storage")
        {
            return 0;
        }

        return item.Category switch
        {
            "Crash dump" => 1,
            "Crash / unexpected shutdown" => 2,
            "Service failure" => 3,
            "Application crash" => 4,
            "Memory pressure" => 5,
            _ => 6
        };
    }

    private static IEnumerable<(string Role, CorrelationTimelineItem Item)> BuildStorageSynthesisSteps(
        CorrelationTimelineItem currentFinding,
        CorrelationTimelineItem storageSignal,
        CorrelationTimelineItem followUp,
        CorrelationTimelineItem latestFollowUp,
        CorrelationTimelineItem latestStorageSignal,
        CorrelationTimelineItem? updateFailure)
    {
        yield return ("Current storage state", currentFinding);
        yield return ("Storage signal", storageSignal);
        yield return ("Best matching follow-up", followUp);

        if (!BuildTimelineItemSignature(latestFollowUp).Equals(BuildTimelineItemSignature(followUp), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest follow-up", latestFollowUp);
        }

        if (!BuildTimelineItemSignature(latestStorageSignal).Equals(BuildTimelineItemSignature(storageSignal), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest storage signal", latestStorageSignal);
        }

        if (updateFailure is not null)
        {
            yield return ("Update failure to compare", updateFailure);
        }
    }

    private static string BuildStorageSynthesisRecommendation(bool hasDirectSystemFailure)
    {
        const string nextStep = "Next: open Storage and back up important data, then check drive health, SMART, controller and file-system events, free space, firmware, and cabling.";
        string spread = hasDirectSystemFailure
            ? "Confirms: storage warnings appear before crash, dump, or unexpected-shutdown evidence."
            : "Confirms: storage warnings repeat before the same app or service failures.";
        const string falsifier = "Weakens: drive health and storage events stay clean while the failures continue; then check drivers, memory, updates, and app-specific crashes.";
        return $"{nextStep} {spread} {falsifier}";
    }

    private static bool IsServicingSynthesisSignal(CorrelationTimelineItem item)
    {
        return IsUpdateFailureItem(item) || item.Category == "Install / uninstall";
    }

    private static TimeSpan ServicingFollowUpWindowFor(CorrelationTimelineItem servicing)
    {
        return IsUpdateFailureItem(servicing) ? TimeSpan.FromHours(24) : TimeSpan.FromHours(12);
    }

    private static bool IsServicingFollowUpForSignal(CorrelationTimelineItem servicing, CorrelationTimelineItem item)
    {
        return !ReferenceEquals(servicing, item) && IsIncidentEffectForTrigger(servicing, item);
    }

    private static List<(CorrelationTimelineItem Trigger, CorrelationTimelineItem FollowUp, TimeSpan Delay)> BuildServicingFollowUpLinks(
        IReadOnlyList<CorrelationTimelineItem> servicingSignals,
        IReadOnlyList<CorrelationTimelineItem> followUps)
    {
        return BuildFollowUpLinks(servicingSignals, followUps, ServicingFollowUpWindowFor, IsServicingFollowUpForSignal);
    }

    private static int ServicingFollowUpIncidentRank(CorrelationTimelineItem item)
    {
        return item.Category switch
        {
            "Crash dump" => 0,
            "Crash / unexpected shutdown" => 1,
            "Service failure" => 2,
            "System integrity" => 3,
            "Application crash" => 4,
            "Device / driver" or "Device Manager" => 5,
            _ => 6
        };
    }

    private static IEnumerable<(string Role, CorrelationTimelineItem Item)> BuildServicingSynthesisSteps(
        CorrelationTimelineItem servicingSignal,
        CorrelationTimelineItem followUp,
        CorrelationTimelineItem latestFollowUp,
        CorrelationTimelineItem latestServicingSignal)
    {
        yield return ("Servicing signal", servicingSignal);
        yield return ("Best matching follow-up", followUp);

        if (!BuildTimelineItemSignature(latestFollowUp).Equals(BuildTimelineItemSignature(followUp), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest follow-up", latestFollowUp);
        }

        if (!BuildTimelineItemSignature(latestServicingSignal).Equals(BuildTimelineItemSignature(servicingSignal), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest servicing signal", latestServicingSignal);
        }
    }

    private static CorrelationTimelineItem ChooseCurrentDeviceLeadFinding(IReadOnlyList<CorrelationTimelineItem> currentFindings)
    {
        var problemDevice = currentFindings.FirstOrDefault(item => IsProblemSeverity(item.Severity));
        return problemDevice ?? currentFindings[0];
    }

    private static List<(CorrelationTimelineItem Trigger, CorrelationTimelineItem Incident, TimeSpan Gap)> BuildDeviceFollowUpLinks(
        IReadOnlyList<CorrelationTimelineItem> deviceSignals,
        IReadOnlyList<CorrelationTimelineItem> followUpIncidents)
    {
        return BuildFollowUpLinks(deviceSignals, followUpIncidents, _ => TimeSpan.FromHours(6), IsIncidentEffectForTrigger);
    }

    private static int DeviceFollowUpIncidentRank(CorrelationTimelineItem item)
    {
        return item.Category switch
        {
            "Crash dump" => 0,
            "Crash / unexpected shutdown" => 1,
            "Hardware error" => 2,
            "Display / GPU" => 3,
            "Application crash" => 4,
            "Service failure" => 5,
            _ => 6
        };
    }

    private static IEnumerable<(string Role, CorrelationTimelineItem Item)> BuildDeviceSynthesisSteps(
        CorrelationTimelineItem currentFinding,
        CorrelationTimelineItem deviceSignal,
        CorrelationTimelineItem followUp,
        CorrelationTimelineItem latestFollowUp,
        CorrelationTimelineItem latestDeviceSignal)
    {
        yield return ("Current device state", currentFinding);
        yield return ("Device or driver signal", deviceSignal);
        yield return ("Best matching follow-up", followUp);

        if (!BuildTimelineItemSignature(latestFollowUp).Equals(BuildTimelineItemSignature(followUp), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest follow-up", latestFollowUp);
        }

        if (!BuildTimelineItemSignature(latestDeviceSignal).Equals(BuildTimelineItemSignature(deviceSignal), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest device signal", latestDeviceSignal);
        }
    }
}
