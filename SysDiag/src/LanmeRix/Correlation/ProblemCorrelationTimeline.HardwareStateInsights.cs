/*
 * Turns the ordered timeline into ranked insights about hardware errors, memory pressure, display
 * or GPU events, and storage and device problems that are active now. Each builder keeps only its
 * own category, drops self-diagnostic items and returns early when nothing matches. It then
 * collects nearby failures inside a fixed time window and picks a severity, a title and a detail
 * text. Finally it calls AddInsight with evidence, steps, a lead label and a numeric score. The
 * two current-state builders stamp their insight with CollectedAt and only consider history from
 * the 14 days before collection.
 */
using LanmeRix;
using System.Diagnostics.Eventing.Reader;
using Microsoft.Win32;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    /// <summary>
    /// Produces at most one insight covering every non-self-diagnostic "Hardware error" item,
    /// however many there are.
    /// </summary>
    private void BuildHardwareErrorInsights(List<CorrelationTimelineItem> ordered)
    {
        // Sorting again by time, instead of trusting the input order, makes hardware[^1] the
        // latest hardware error.
        var hardware = ordered
            .Where(item => item.Category == "Hardware error")
            .Where(item => !IsSelfDiagnosticItem(item))
            .OrderBy(item => item.Time)
            .ToList();

        // Without this return, hardware[^1] below would throw on an empty list.
        if (hardware.Count == 0)
        {
            return;
        }

        // Duration() makes the 6-hour window work in both directions, so a failure 5 hours before
        // a hardware error counts as well as one 5 hours after. A failure near several hardware
        // errors is still listed only once, because Any only tests for a match.
        var failures = ordered
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => IsFailureCategory(item.Category))
            .Where(item => hardware.Any(signal => (item.Time - signal.Time).Duration() <= TimeSpan.FromHours(6)))
            .OrderBy(item => item.Time)
            .ToList();

        var latestHardware = hardware[^1];
        var latestFailure = failures.LastOrDefault();
        // Critical from either side is enough. A Critical failure raises the insight even when
        // every hardware item is only a Warning.
        var severity = hardware.Any(item => item.Severity == "Critical") || failures.Any(item => item.Severity == "Critical")
            ? "Critical"
            : "Warning";
        // Nearby failures take priority over repetition. For example, one hardware error plus one
        // failure gets the "lined up" title, not "Hardware error reported".
        var title = failures.Count > 0
            ? "Hardware errors lined up with failures"
            : hardware.Count >= 2
                ? "Repeated hardware errors detected"
                : "Hardware error reported";
        var detail = FormatCount(hardware.Count, "hardware error record") + " found. Latest: " + latestHardware.Title + ".";
        // latestFailure is null exactly when the failure list is empty, so the failure sentence
        // appears only when something lined up.
        if (latestFailure is not null)
        {
            detail += " Timeline also found " + FormatCount(failures.Count, "failure record") + " within 6 hours of hardware errors. Latest related failure: " + latestFailure.Title + ".";
        }

        // Evidence and steps use at most the four latest items of each list. Score example: 3
        // hardware errors, 2 failures, none Critical gives 98 + LeadCountBonus(3) + min(36, 16) =
        // 114 + LeadCountBonus(3). The failure part stops growing at 5 failures, because 5 × 8 =
        // 40 is capped to 36.
        AddInsight(new CorrelationInsight(
            latestHardware.Time,
            severity,
            title,
            detail,
            BuildCurrentStateEvidence(hardware.TakeLast(4).ToList(), failures.TakeLast(4).ToList()),
            "Check hardware temperatures, memory settings, BIOS/chipset drivers, PCIe devices, storage controller, and recent hardware changes before reinstalling unrelated software.",
            hardware.Count >= 2 || failures.Count > 0 ? "Strong lead" : "Possible lead",
            BuildInsightSteps(BuildCurrentStateSteps("Hardware signal", hardware.TakeLast(4).ToList(), "Related failure", failures.TakeLast(4).ToList())),
            failures.Count > 0 ? "Ranked high because Windows reported hardware errors near failures." : "Ranked because Windows reported hardware errors that can explain instability.",
            98 + LeadCountBonus(hardware.Count) + Math.Min(36, failures.Count * 8) + (severity == "Critical" ? 22 : 0)));
    }

    private void BuildMemoryPressureInsights(List<CorrelationTimelineItem> ordered)
    {
        var memory = ordered
            .Where(item => item.Category == "Memory pressure")
            .Where(item => !IsSelfDiagnosticItem(item))
            .OrderBy(item => item.Time)
            .ToList();

        if (memory.Count == 0)
        {
            return;
        }

        // Unlike the hardware window, this one only looks forward. With pressure at 10:00, a crash
        // at 12:30 counts, while crashes at 09:50 or 13:01 do not. Only "Application crash" items
        // qualify, not every failure category.
        var appFailures = ordered
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => item.Category == "Application crash" && memory.Any(signal => item.Time >= signal.Time && item.Time - signal.Time <= TimeSpan.FromHours(3)))
            .OrderBy(item => item.Time)
            .ToList();

        var latestMemory = memory[^1];
        var latestAppFailure = appFailures.LastOrDefault();
        // Memory pressure alone is never worse than "Info" severity and "Context" lead. Only later
        // app crashes raise it to "Warning" and "Possible lead".
        var title = appFailures.Count > 0
            ? "Memory pressure appeared before app failures"
            : memory.Count >= 2
                ? "Repeated memory pressure detected"
                : "Memory pressure was reported";
        var detail = BuildMemoryPressureInsightDetail(memory, appFailures);

        // latestAppFailure is non-null whenever any app crash matched, so the extra 10 always
        // comes with the first crash. One crash scores 62 + LeadCountBonus(n) + 8 + 10.
        AddInsight(new CorrelationInsight(
            latestMemory.Time,
            appFailures.Count > 0 ? "Warning" : "Info",
            title,
            detail,
            BuildCurrentStateEvidence(memory.TakeLast(4).ToList(), appFailures.TakeLast(4).ToList()),
            "Open Performance and compare process memory, commit use, page file pressure, and the apps named around the same time.",
            appFailures.Count > 0 || memory.Count >= 2 ? "Possible lead" : "Context",
            BuildInsightSteps(BuildCurrentStateSteps("Memory pressure", memory.TakeLast(4).ToList(), "Later app failure", appFailures.TakeLast(4).ToList())),
            appFailures.Count > 0 ? "Ranked because app failures happened after Windows reported memory pressure." : "Context because memory pressure was reported but did not line up with app failures in this scan.",
            62 + LeadCountBonus(memory.Count) + Math.Min(30, appFailures.Count * 8) + (latestAppFailure is not null ? 10 : 0)));
    }

    private void BuildDisplayGpuInsights(List<CorrelationTimelineItem> ordered)
    {
        var display = ordered
            .Where(item => item.Category == "Display / GPU")
            .Where(item => !IsSelfDiagnosticItem(item))
            .OrderBy(item => item.Time)
            .ToList();

        if (display.Count == 0)
        {
            return;
        }

        // Besides failure categories, driver and Device Manager records count as related, because
        // they can explain a display reset. The window is 6 hours either side, as with hardware
        // errors.
        var relatedFailures = ordered
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => IsFailureCategory(item.Category) || item.Category == "Device / driver" || item.Category == "Device Manager")
            .Where(item => display.Any(signal => (item.Time - signal.Time).Duration() <= TimeSpan.FromHours(6)))
            .OrderBy(item => item.Time)
            .ToList();
        var latestDisplay = display[^1];
        var latestFailure = relatedFailures.LastOrDefault();
        // Severity comes only from the related records. A Critical display item with no related
        // Critical record still yields "Warning".
        var severity = relatedFailures.Any(item => item.Severity == "Critical") ? "Critical" : "Warning";
        var title = relatedFailures.Count > 0
            ? "Display or GPU events lined up with failures"
            : display.Count >= 2
                ? "Repeated display or GPU resets detected"
                : "Display or GPU reset was reported";
        var detail = BuildDisplayGpuInsightDetail(display, relatedFailures, latestFailure);

        // Score example: 2 display events, 1 related Critical failure gives 86 + LeadCountBonus(2)
        // + 8 + 18. The related part is capped at 34, which is reached from 5 records.
        AddInsight(new CorrelationInsight(
            latestDisplay.Time,
            severity,
            title,
            detail,
            BuildCurrentStateEvidence(display.TakeLast(4).ToList(), relatedFailures.TakeLast(4).ToList()),
            "Compare the time with GPU temperature, driver updates, games, overlays, and crash dumps before changing unrelated drivers.",
            relatedFailures.Count > 0 || display.Count >= 2 ? "Strong lead" : "Possible lead",
            BuildInsightSteps(BuildCurrentStateSteps("Display/GPU signal", display.TakeLast(4).ToList(), "Related signal", relatedFailures.TakeLast(4).ToList())),
            relatedFailures.Count > 0 ? "Ranked high because display or GPU events appeared near failures." : "Ranked because Windows reported display or GPU recovery events.",
            86 + LeadCountBonus(display.Count) + Math.Min(34, relatedFailures.Count * 8) + (severity == "Critical" ? 18 : 0)));
    }

    /// <summary>
    /// Reads memory[^1] without a guard, so memory must hold at least one item.
    /// BuildMemoryPressureInsights only calls it after its empty check.
    /// </summary>
    private static string BuildMemoryPressureInsightDetail(IReadOnlyList<CorrelationTimelineItem> memory, IReadOnlyList<CorrelationTimelineItem> appFailures)
    {
        var detail = FormatCount(memory.Count, "memory pressure record") + " found. Latest: " + memory[^1].Title + ".";
        if (appFailures.Count > 0)
        {
            detail += " " + FormatCount(appFailures.Count, "app failure record") + " followed within 3 hours. Latest app failure: " + appFailures[^1].Title + ".";
        }

        return detail;
    }

    /// <summary>
    /// latestFailure is passed in rather than taken from relatedFailures. The caller derives it
    /// with LastOrDefault, so it is null exactly when relatedFailures is empty.
    /// </summary>
    private static string BuildDisplayGpuInsightDetail(IReadOnlyList<CorrelationTimelineItem> display, IReadOnlyList<CorrelationTimelineItem> relatedFailures, CorrelationTimelineItem? latestFailure)
    {
        var detail = FormatCount(display.Count, "display or GPU event") + " found. Latest: " + display[^1].Title + ".";
        if (latestFailure is not null)
        {
            detail += " Timeline also found " + FormatCount(relatedFailures.Count, "related failure, driver, or device record") + " within 6 hours. Latest related signal: " + latestFailure.Title + ".";
        }

        return detail;
    }

    /// <summary>
    /// The current findings are ordered first by SeverityRank and then by newest time. That order
    /// decides which finding is chosen as the lead and which are shown first.
    /// </summary>
    private void BuildCurrentStorageStateInsight(List<CorrelationTimelineItem> ordered)
    {
        var currentFindings = ordered
            .Where(IsCurrentStorageFinding)
            .OrderBy(item => SeverityRank(item.Severity))
            .ThenByDescending(item => item.Time)
            .ToList();
        // Without any active storage finding there is no insight, even if past storage warnings
        // exist. This also keeps currentFindings[0] valid for ChooseCurrentStorageLeadFinding.
        if (currentFindings.Count == 0)
        {
            return;
        }

        // Current findings are excluded so they are not counted twice as history. Items stamped
        // after CollectedAt are dropped, and so are those older than 14 days before it.
        var storageSignals = ordered
            .Where(item => !currentFindings.Contains(item))
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => item.Time <= CollectedAt && CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .Where(item => item.Category == "Storage" && !IsCurrentStorageFinding(item))
            .OrderBy(item => item.Time)
            .ToList();

        // A record qualifies only if it falls 0 to 2 hours after some storage signal and
        // IsIncidentEffectForTrigger accepts that pair. It is not limited to failure categories.
        // Bursts of near-identical records are collapsed, so a crash loop does not inflate the
        // count.
        var relatedFailures = CollapseBurstDuplicates(ordered
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => !IsCurrentStateObservation(item))
            .Where(item => item.Time <= CollectedAt && CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .Where(item => storageSignals.Any(storage =>
                item.Time >= storage.Time &&
                item.Time - storage.Time <= TimeSpan.FromHours(2) &&
                IsIncidentEffectForTrigger(storage, item))))
            .ToList();

        var combinedSignals = MergeRelatedSignals(storageSignals, relatedFailures);
        var latestSignal = combinedSignals.LastOrDefault();
        // A specific finding is preferred over a summary one. For example, with findings [summary,
        // disk-specific], the disk-specific one becomes the lead even though the summary ranks
        // first.
        var leadFinding = ChooseCurrentStorageLeadFinding(currentFindings);
        // The chosen lead is handed to PrioritizeTimelineItem, so both the evidence and the steps
        // are built from this arranged list rather than the raw severity order.
        var displayedSignals = PrioritizeTimelineItem(currentFindings, leadFinding);
        var severity = currentFindings.Any(item => item.Severity == "Critical") || combinedSignals.Any(item => item.Severity == "Critical")
            ? "Critical"
            : "Warning";
        var title = relatedFailures.Count > 0
            ? "Current storage issue lines up with recent failures"
            : storageSignals.Count > 0
                ? "Current storage issue matches recent storage evidence"
                : "Current storage health needs attention";
        // The verb follows the count: one finding "is active now", two or more "are active now".
        var detail = BuildCurrentStorageDiagnosis(storageSignals.Count, relatedFailures.Count) +
            " " + FormatCount(currentFindings.Count, "current storage finding") + (currentFindings.Count == 1 ? " is active now. " : " are active now. ") +
            CleanCurrentIssueTitle(leadFinding.Title) + ".";
        // The three branches mirror the title choice: related incidents first, then storage
        // history only, then the current state alone.
        if (storageSignals.Count > 0 && relatedFailures.Count > 0)
        {
            detail += " Timeline also found " + FormatCount(storageSignals.Count, "recent storage signal") + " and " + FormatCount(relatedFailures.Count, "related incident record") + " within 2 hours after those storage signals. Latest related signal: " + latestSignal?.Title + ".";
        }
        else if (storageSignals.Count > 0)
        {
            detail += " Timeline also found " + FormatCount(storageSignals.Count, "recent storage signal") + " in the last 14 days. Latest storage signal: " + storageSignals[^1].Title + ".";
        }
        else
        {
            detail += " No recent crash or storage event lined up in the collected window, but the current storage state can still explain active symptoms.";
        }

        // The insight is stamped with CollectedAt instead of an event time, because it describes
        // the present state. Score example: 2 findings, 3 storage signals, 1 related incident,
        // Critical gives 118 + LeadCountBonus(2) + 15 + 8 + 22. Storage signals are capped at 30,
        // which is reached from 6 signals.
        AddInsight(new CorrelationInsight(
            CollectedAt,
            severity,
            title,
            detail,
            BuildCurrentStateEvidence(displayedSignals, combinedSignals),
            BuildStorageRiskRecommendation(currentFindings) + " Compare this with Timeline evidence before running broad repair actions.",
            combinedSignals.Count > 0 || severity == "Critical" ? "Strong lead" : "Possible lead",
            BuildInsightSteps(BuildCurrentStorageStateSteps(leadFinding, displayedSignals, storageSignals, relatedFailures)),
            relatedFailures.Count > 0
                ? "Ranked high because a current storage risk exists and recent crashes, service failures, or pressure signals followed storage warnings."
                : storageSignals.Count > 0
                    ? "Ranked because a current storage risk exists and recent storage evidence was also found."
                    : "Ranked because the storage risk exists right now, even without a nearby past failure in the collected window.",
            118 + LeadCountBonus(currentFindings.Count) + Math.Min(30, storageSignals.Count * 5) + Math.Min(32, relatedFailures.Count * 8) + (severity == "Critical" ? 22 : 0)));
    }

    private void BuildCurrentDeviceStateInsight(List<CorrelationTimelineItem> ordered)
    {
        var currentFindings = ordered
            .Where(IsCurrentDeviceFinding)
            .OrderBy(item => SeverityRank(item.Severity))
            .ThenByDescending(item => item.Time)
            .ToList();
        if (currentFindings.Count == 0)
        {
            return;
        }

        // A Device Manager item only counts as history when it is not itself a current finding.
        // "Device / driver" items always count.
        var driverSignals = ordered
            .Where(item => !currentFindings.Contains(item))
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => item.Time <= CollectedAt && CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .Where(item => item.Category == "Device / driver" || (item.Category == "Device Manager" && !IsCurrentDeviceFinding(item)))
            .OrderBy(item => item.Time)
            .ToList();

        // Failures within 12 hours either side of any driver signal count, and all of them must
        // fall inside the 14-day window before collection.
        var relatedFailures = ordered
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => IsFailureCategory(item.Category))
            .Where(item => item.Time <= CollectedAt && CollectedAt - item.Time <= TimeSpan.FromDays(14))
            .Where(item => driverSignals.Any(driver => (item.Time - driver.Time).Duration() <= TimeSpan.FromHours(12)))
            .OrderBy(item => item.Time)
            .ToList();

        var combinedSignals = MergeRelatedSignals(driverSignals, relatedFailures);
        var latestSignal = combinedSignals.LastOrDefault();
        // For devices, an "Error" current finding is also raised to Critical, which the storage
        // builder does not do.
        var severity = currentFindings.Any(item => item.Severity is "Critical" or "Error") || combinedSignals.Any(item => item.Severity == "Critical")
            ? "Critical"
            : "Warning";
        var title = relatedFailures.Count > 0
            ? "Current device issue lines up with recent failures"
            : driverSignals.Count > 0
                ? "Current device issue matches recent driver evidence"
                : "Current device issue needs attention";
        // Here the top-ranked finding, currentFindings[0], is named directly. There is no
        // preference for a specific finding as in the storage path.
        var detail = BuildCurrentDeviceDiagnosis(driverSignals.Count, relatedFailures.Count) +
            " " + FormatCount(currentFindings.Count, "current device or PCIe issue") + (currentFindings.Count == 1 ? " is active now. " : " are active now. ") +
            CleanCurrentIssueTitle(currentFindings[0].Title) + ".";
        if (driverSignals.Count > 0 && relatedFailures.Count > 0)
        {
            detail += " Timeline also found " + FormatCount(driverSignals.Count, "recent driver/device signal") + " and " + FormatCount(relatedFailures.Count, "failure record") + " within 12 hours of those device signals. Latest related signal: " + latestSignal?.Title + ".";
        }
        else if (driverSignals.Count > 0)
        {
            detail += " Timeline also found " + FormatCount(driverSignals.Count, "recent driver or device signal") + " in the last 14 days. Latest related signal: " + driverSignals[^1].Title + ".";
        }
        else
        {
            detail += " No recent crash lined up in the collected window, but the device state is still active and should be checked.";
        }

        // Score example: 1 finding, 2 driver signals, 3 failures, not Critical gives 106 +
        // LeadCountBonus(1) + 10 + 24. Driver signals are capped at 28 and failures at 30.
        AddInsight(new CorrelationInsight(
            CollectedAt,
            severity,
            title,
            detail,
            BuildCurrentStateEvidence(currentFindings, combinedSignals),
            "Open Device Manager and check the affected device first. Compare driver install date, device status, and crash times before reinstalling unrelated drivers.",
            combinedSignals.Count > 0 || severity == "Critical" ? "Strong lead" : "Possible lead",
            BuildInsightSteps(BuildCurrentStateSteps("Current device state", currentFindings, "Recent related signal", combinedSignals)),
            relatedFailures.Count > 0
                ? "Ranked high because a current device issue exists and recent failures occurred near driver or device signals."
                : driverSignals.Count > 0
                    ? "Ranked because a current device issue exists and recent driver or device evidence was also found."
                    : "Ranked because the device issue exists right now, even without a nearby past crash in the collected window.",
            106 + LeadCountBonus(currentFindings.Count) + Math.Min(28, driverSignals.Count * 5) + Math.Min(30, relatedFailures.Count * 8) + (severity == "Critical" ? 18 : 0)));
    }

    /// <summary>
    /// The sentence depends only on the two counts. It is chosen in the same order as the storage
    /// title: both present, then storage history only, then neither.
    /// </summary>
    private static string BuildCurrentStorageDiagnosis(int storageSignalCount, int nearbyFailureCount)
    {
        if (storageSignalCount > 0 && nearbyFailureCount > 0)
        {
            return "Current lead: storage. Active storage findings, recent storage warnings, and later crashes or service failures point to the storage path first.";
        }

        if (storageSignalCount > 0)
        {
            return "Current lead: storage. Active storage findings and recent storage evidence point to the same area.";
        }

        return "Current lead: storage. The issue is active now, even if matching recent failures were not found in this scan.";
    }

    /// <summary>
    /// Needs a non-empty list, because currentFindings[0] is the fallback when every finding is a
    /// summary finding.
    /// </summary>
    private static CorrelationTimelineItem ChooseCurrentStorageLeadFinding(IReadOnlyList<CorrelationTimelineItem> currentFindings)
    {
        var specificFinding = currentFindings.FirstOrDefault(item => !IsCurrentStorageSummaryFinding(item));
        return specificFinding ?? currentFindings[0];
    }
}
