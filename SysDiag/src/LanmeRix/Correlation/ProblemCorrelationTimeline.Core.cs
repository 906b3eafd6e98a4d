/*
 * Gathers Windows event log entries, update history, crash dumps and current device and storage
 * state into one list of timeline items, then turns matches between those items into scored
 * insights. The constructor runs Collect and then BuildInsights, so a new instance is fully
 * collected and analysed before the caller can use it. Each source goes through TryCollect, so a
 * source that throws adds one line to Warnings and the remaining sources still run. The insight
 * builders shown compare crash dumps, failures and install changes against the same item list and
 * pass each finding, with a numeric score, to AddInsight.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline {
    /// <summary>
    /// Default cap used only by the System and Application level queries; every other source passes
    /// its own limit, from 60 to 160.
    /// </summary>
    private const int MaximumEventLogItemsPerLog = 220;
    /// <summary>
    /// Applied in BuildVisibleItems after filtering and sorting, so the newest 240 items survive
    /// and older ones are cut.
    /// </summary>
    private const int MaximumTimelineItems = 240;

    /// <summary>
    /// Raw collected items; BuildVisibleItems filters, sorts and caps a copy and leaves this list
    /// unchanged.
    /// </summary>
    private readonly List<CorrelationTimelineItem> items = [];
    private readonly List<CorrelationInsight> insights = [];
    /// <summary>
    /// Uses OrdinalIgnoreCase, so two keys that differ only in letter case count as the same entry.
    /// </summary>
    private readonly HashSet<string> insightKeys = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Uses the same case-insensitive comparer as insightKeys, so title counts ignore letter case.
    /// </summary>
    private readonly Dictionary<string, int> insightTitleCounts = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Local time, not UTC; the initializer runs before the constructor body, so the value is taken
    /// just before collection starts.
    /// </summary>
    public DateTime CollectedAt { get; private set; } = DateTime.Now;

    /// <summary>
    /// Holds one entry per source that threw during Collect, formatted as "section:
    /// ExceptionTypeName - message".
    /// </summary>
    public List<string> Warnings { get; private set; } = [];

    /// <summary>
    /// All collection and analysis run synchronously here; Collect must come first so that
    /// BuildInsights works on the gathered items.
    /// </summary>
    public ProblemCorrelationTimeline() {
        Collect();
        
        BuildInsights();
    }
    /// <summary>
    /// Drops self-diagnostic items, sorts newest first, and breaks ties at the same time by
    /// ascending SeverityRank before taking at most 240. For example, two items at 10:00 with ranks
    /// 2 and 0 come out as rank 0 first.
    /// </summary>
    private IReadOnlyList<CorrelationTimelineItem> BuildVisibleItems() 
        => [.. items.Where(item => !IsSelfDiagnosticItem(item))
            .OrderByDescending(item => item.Time)
            .ThenBy(item => SeverityRank(item.Severity))
            .Take(MaximumTimelineItems)];
    /// <summary>
    /// Sources run in a fixed order, and each one is wrapped separately. The System, Application
    /// and Diagnostics-Performance logs are each queried more than once with different filters, so
    /// one event can match more than one query.
    /// </summary>
    private void Collect() {
        // The XPath filter keeps only event levels 1 to 3 (critical, error and warning) and
        // returns at most 220 of them.
        TryCollect("System event log", () => AddEventLogItems("System", MaximumEventLogItemsPerLog, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        // Filters by provider and event ID instead of by level, so informational power events in
        // that ID list are also returned.
        TryCollect("Power transition system log", () => AddEventLogItems("System", 80, "*[System[(Provider[@Name='Microsoft-Windows-Kernel-Power'] and (EventID=41 or EventID=42 or EventID=107 or EventID=109 or EventID=506 or EventID=507)) or (Provider[@Name='Microsoft-Windows-Power-Troubleshooter'] and EventID=1)]]"));
        TryCollect("Processor throttling system log", () => AddEventLogItems("System", 80, "*[System[Provider[@Name='Microsoft-Windows-Kernel-Processor-Power'] and EventID=37]]"));
        TryCollect("Thermal operational log", () => AddEventLogItems("Microsoft-Windows-Kernel-Power/Thermal-Operational", 80, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Application event log", () => AddEventLogItems("Application", MaximumEventLogItemsPerLog, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        // Installer entries are chosen by provider and ID only, so successful install and removal
        // records with those IDs are included whatever their level.
        TryCollect("Windows Installer application log", () => AddEventLogItems("Application", 160, "*[System[Provider[@Name='MsiInstaller'] and (EventID=1033 or EventID=1034 or EventID=11707 or EventID=11708 or EventID=11724 or EventID=11725)]]"));
        TryCollect("Setup event log", () => AddEventLogItems("Setup", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        // Level 1 to 3 events are combined with OR against the listed IDs, so a listed ID is
        // returned at any level.
        TryCollect("Kernel device configuration log", () => AddEventLogItems("Microsoft-Windows-Kernel-PnP/Configuration", 120, "*[System[(Level=1 or Level=2 or Level=3) or (EventID=400 or EventID=410 or EventID=411 or EventID=420 or EventID=430)]]"));
        TryCollect("Kernel device management log", () => AddEventLogItems("Microsoft-Windows-Kernel-PnP/Device Management", 100, "*[System[(Level=1 or Level=2 or Level=3) or (EventID=1010 or EventID=1011)]]"));
        TryCollect("Driver watchdog log", () => AddEventLogItems("Microsoft-Windows-Kernel-PnP/Driver Watchdog", 80, "*[System[(Level=1 or Level=2 or Level=3) or (EventID=900 or EventID=908)]]"));
        TryCollect("Device setup manager admin log", () => AddEventLogItems("Microsoft-Windows-DeviceSetupManager/Admin", 100, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Device update agent log", () => AddEventLogItems("Microsoft-Windows-DeviceUpdateAgent/Operational", 80, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Servicing operational log", () => AddEventLogItems("Microsoft-Windows-Servicing/Operational", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Resource exhaustion operational log", () => AddEventLogItems("Microsoft-Windows-Resource-Exhaustion-Detector/Operational", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Diagnostics performance operational log", () => AddEventLogItems("Microsoft-Windows-Diagnostics-Performance/Operational", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        // The four ID ranges are contiguous, so together they accept IDs 100 through 499, and the
        // level filter still applies. For example, a warning with ID 250 passes, while ID 500 or
        // an informational event does not.
        TryCollect("Startup and shutdown performance log", () => AddEventLogItems("Microsoft-Windows-Diagnostics-Performance/Operational", 160, "*[System[(Level=1 or Level=2 or Level=3) and ((EventID >= 100 and EventID <= 199) or (EventID >= 200 and EventID <= 299) or (EventID >= 300 and EventID <= 399) or (EventID >= 400 and EventID <= 499))]]"));
        TryCollect("Certificate validation operational log", () => AddEventLogItems("Microsoft-Windows-CAPI2/Operational", 160, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Time synchronization operational log", () => AddEventLogItems("Microsoft-Windows-Time-Service/Operational", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("DNS client operational log", () => AddEventLogItems("Microsoft-Windows-DNS-Client/Operational", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("DHCP client admin log", () => AddEventLogItems("Microsoft-Windows-Dhcp-Client/Admin", 80, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("DHCP client operational log", () => AddEventLogItems("Microsoft-Windows-Dhcp-Client/Operational", 80, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("TCP/IP operational log", () => AddEventLogItems("Microsoft-Windows-TCPIP/Operational", 100, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("WLAN AutoConfig operational log", () => AddEventLogItems("Microsoft-Windows-WLAN-AutoConfig/Operational", 100, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Network profile operational log", () => AddEventLogItems("Microsoft-Windows-NetworkProfile/Operational", 80, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Network location awareness operational log", () => AddEventLogItems("Microsoft-Windows-NlaSvc/Operational", 100, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("WinHTTP operational log", () => AddEventLogItems("Microsoft-Windows-WinHttp/Operational", 80, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("WinINet operational log", () => AddEventLogItems("Microsoft-Windows-WinINet/Operational", 80, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        // "*" matches every event in the log with no level filter, so this source relies only on
        // the 60-item cap.
        TryCollect("Proxy configuration changes", () => AddEventLogItems("Microsoft-Windows-WinINet-Config/ProxyConfigChanged", 60, "*"));
        // Also unfiltered, so every firewall rule change up to 80 items is collected.
        TryCollect("Firewall rule changes", () => AddEventLogItems("Microsoft-Windows-Windows Firewall With Advanced Security/Firewall", 80, "*"));
        TryCollect("User profile operational log", () => AddEventLogItems("Microsoft-Windows-User Profile Service/Operational", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Group Policy operational log", () => AddEventLogItems("Microsoft-Windows-GroupPolicy/Operational", 140, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Kerberos operational log", () => AddEventLogItems("Microsoft-Windows-Kerberos/Operational", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Device registration admin log", () => AddEventLogItems("Microsoft-Windows-User Device Registration/Admin", 100, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("App platform runtime log", () => AddEventLogItems("Microsoft-Windows-AppModel-Runtime/Admin", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("App package deployment log", () => AddEventLogItems("Microsoft-Windows-AppXDeploymentServer/Operational", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("App readiness admin log", () => AddEventLogItems("Microsoft-Windows-AppReadiness/Admin", 100, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Store operational log", () => AddEventLogItems("Microsoft-Windows-Store/Operational", 80, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Store package repository log", () => AddEventLogItems("Microsoft-Windows-StateRepository/Operational", 80, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Windows Update client operational log", () => AddEventLogItems("Microsoft-Windows-WindowsUpdateClient/Operational", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Update transfer operational log", () => AddEventLogItems("Microsoft-Windows-Bits-Client/Operational", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Task Scheduler operational log", () => AddEventLogItems("Microsoft-Windows-TaskScheduler/Operational", 160, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Defender operational log", () => AddEventLogItems("Microsoft-Windows-Windows Defender/Operational", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("Code Integrity operational log", () => AddEventLogItems("Microsoft-Windows-CodeIntegrity/Operational", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("AppLocker executable log", () => AddEventLogItems("Microsoft-Windows-AppLocker/EXE and DLL", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("AppLocker script log", () => AddEventLogItems("Microsoft-Windows-AppLocker/MSI and Script", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        // The Security log is filtered by the listed event IDs only; if opening or reading it
        // throws, TryCollect records a warning like any other source.
        TryCollect("Security audit log", () => AddEventLogItems("Security", 140, "*[System[(EventID=4625 or EventID=4740 or EventID=4771 or EventID=4776 or EventID=5031 or EventID=5038 or EventID=6281 or EventID=6416)]]"));
        TryCollect("WMI Activity operational log", () => AddEventLogItems("Microsoft-Windows-WMI-Activity/Operational", 160, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        TryCollect("WinRM operational log", () => AddEventLogItems("Microsoft-Windows-WinRM/Operational", 120, "*[System[(Level=1 or Level=2 or Level=3)]]"));
        // The remaining sources are not event log queries and are passed as method groups; each is
        // still isolated by TryCollect.
        TryCollect("Reliability Monitor", AddReliabilityItems);
        TryCollect("Windows Update history", AddUpdateHistoryItems);
        TryCollect("Crash dumps", AddCrashDumpItems);
        TryCollect("Current storage health", AddCurrentStorageStateItems);
        TryCollect("Current PCIe / device state", AddPcieDeviceIssueItems);
    }

    /// <summary>
    /// Catches every exception type, so a failure in one source cannot stop the constructor or the
    /// later sources.
    /// </summary>
    private void TryCollect(string section, Action collect) {
        try {
            collect();
        } catch (Exception exception) {
            // Records only the exception type name and message, with no stack trace, under the
            // section label given by Collect.
            Warnings.Add($"{section}: {exception.GetType().Name} - {exception.Message}");
        }
    }
    /// <summary>
    /// Produces at most one insight per crash dump, using only dumps whose text classifies into a
    /// known cause area.
    /// </summary>
    private void BuildCrashDumpCauseInsights(
    List<CorrelationTimelineItem> ordered) {
        // Self-diagnostic dumps are excluded, as they are in every builder shown.
        foreach (var dump in ordered.Where(item => item.Category == "Crash dump").Where(item => !IsSelfDiagnosticItem(item))) {
            var cause = ClassifyCrashDumpCause(dump);

            // A dump that matches no keyword group produces no insight, whatever other evidence
            // exists.
            if (cause.Area == "Unknown") {
                continue;
            }

            // Keeps items of a matching category that fall at or before the dump and within the
            // cause's lookback window, ordered oldest first so that [^1] is the latest. For
            // example, with a Storage dump at 12:00 and a 24-hour window, a Storage item at 13:00
            // the day before is kept (23 hours earlier), but one at 11:00 the day before is not
            // (25 hours).
            var priorEvidence = ordered
                .Where(item => item != dump
                    && !IsSelfDiagnosticItem(item)
                    && IsCorroboratingEvidenceForCrashCause(cause.Area, item)
                    && item.Time <= dump.Time
                    && (dump.Time - item.Time) <= cause.LookbackWindow)
                .OrderBy(item => item.Time)
                .ToList();
            // Ignores time entirely: this flag is true if any current-state finding for the area
            // exists in the scan.
            var currentEvidence = ordered
                .Any(item => item != dump
                    && IsCurrentStateEvidenceForCrashCause(cause.Area, item));
            // Takes the first three current-state matches in list order. Memory and Power never
            // match here, because IsCurrentStateEvidenceForCrashCause returns false for them.
            var eventEvidence = ordered
                .Where(item => IsCurrentStateEvidenceForCrashCause(cause.Area, item))
                .Take(3)
                .ToList();
            // Both lists are combined by MergeRelatedSignals, and its count drives the skip rule,
            // the confidence label and the score.
            var evidence = MergeRelatedSignals(priorEvidence, eventEvidence);

            // Of the classifications shown, only Driver has IsStrongFromDumpAlone set to false, so
            // a Driver lead without any evidence is dropped.
            if (evidence.Count == 0 && !cause.IsStrongFromDumpAlone) {
                continue;
            }

            // The area name is lower-cased to fit the sentence, for example "points toward display
            // / gpu."
            var detail = $"{dump.Title} points toward {cause.Area.ToLowerInvariant()}. {cause.Detail}";
            // Prior timeline evidence takes precedence; the current-state wording is used only
            // when no prior match exists, and the dump-only wording only when neither exists.
            if (priorEvidence.Count > 0) {
                detail += $" Timeline found {FormatCount(priorEvidence.Count, "matching signal")} before the dump. Latest matching signal: {priorEvidence[^1].Title}.";
            } else if (currentEvidence) {
                detail += " Current system state has matching evidence in this scan.";
            } else {
                detail += " No matching prior event was found in the collected window, so this lead is based only on details inside the crash file.";
            }

            // Score is BaseScore plus 10 per evidence item, capped at 40, plus 12 for
            // current-state evidence. For example, a Storage dump with 3 evidence items and a
            // current finding scores 128 + 30 + 12 = 170, and with 5 items the evidence part stays
            // at 40.
            AddInsight(new CorrelationInsight(
                dump.Time,
                cause.Severity,
                cause.Title,
                detail,
                BuildCurrentStateEvidence([dump], evidence),
                cause.Recommendation,
                evidence.Count > 0 || cause.IsStrongFromDumpAlone ? "Strong lead" : "Possible lead",
                BuildInsightSteps(BuildCurrentStateSteps(
                    "Crash dump",
                    [dump],
                    "Matching evidence",
                    evidence)),
                evidence.Count > 0
                    ? "Ranked high because the dump's stop code or faulting file points to this area and matching Timeline evidence was found."
                    : "Ranked from the dump stop code and local crash analysis.",
                cause.BaseScore + Math.Min(40, evidence.Count * 10) + (currentEvidence ? 12 : 0)));
        }
    }

    /// <summary>
    /// The first matching group wins, so the order of checks decides the area. For example, text
    /// containing both "gpu" and "disk" is classed as Display / GPU, and DRIVER_POWER_STATE_FAILURE
    /// reaches Power before the generic DRIVER_ check.
    /// </summary>
    private static CrashDumpCauseInfo ClassifyCrashDumpCause(CorrelationTimelineItem dump) {
        var text = BuildItemSearchText(dump);

        // The arguments are area, title, detail, recommendation, lookback window, severity, base
        // score and the strong-from-dump-alone flag; the Display / GPU group uses a 24-hour window
        // and base 126.
        if (ContainsAny(text, "VIDEO_TDR", "VIDEO_ENGINE_TIMEOUT", "THREAD_STUCK_IN_DEVICE_DRIVER", "graphics", "gpu", "display", "nvlddmkm", "amdkmdag", "dxgkrnl")) {
            return new CrashDumpCauseInfo(
                "Display / GPU",
                "Crash dump points to display or GPU",
                "The stop code, faulting file, or analysis lead points toward graphics driver or GPU recovery.",
                "Compare the dump time with GPU temperature, display driver changes, games, overlays, and Display/GPU Timeline events. Clean-install or roll back the GPU driver only after checking those signals.",
                TimeSpan.FromHours(24),
                "Critical",
                126,
                true);
        }

        // Storage has the highest base score of the groups shown (128) and a 24-hour lookback.
        if (ContainsAny(text, "NTFS_FILE_SYSTEM", "KERNEL_DATA_INPAGE_ERROR", "UNMOUNTABLE_BOOT_VOLUME", "UNEXPECTED_STORE_EXCEPTION", "storage", "disk", "ntfs", "page-file", "controller", "0x7A", "0x24", "0xED", "0x154")) {
            return new CrashDumpCauseInfo(
                "Storage",
                "Crash dump points to storage",
                "The stop code or analysis lead points toward disk, file-system, page-file, or storage controller trouble.",
                "Check Storage first: drive health, recent disk/NTFS/controller events, free space, cabling, firmware, and controller drivers before broad repairs.",
                TimeSpan.FromHours(24),
                "Critical",
                128,
                true);
        }

        // Hardware and the groups after it use a 48-hour lookback, wider than Display / GPU and
        // Storage.
        if (ContainsAny(text, "WHEA_UNCORRECTABLE_ERROR", "CLOCK_WATCHDOG_TIMEOUT", "hardware", "cpu", "platform", "firmware", "overclock", "xmp", "0x124", "0x101")) {
            return new CrashDumpCauseInfo(
                "Hardware error",
                "Crash dump points to hardware instability",
                "The stop code or analysis lead points toward CPU, memory, motherboard, PCIe, firmware, power, or overclock instability.",
                "Check temperatures, BIOS/chipset drivers, memory settings, PCIe devices, power stability, and remove overclocks/XMP for testing.",
                TimeSpan.FromHours(48),
                "Critical",
                124,
                true);
        }

        // The Power group sits ahead of Memory and Driver, so power-state stop codes are not
        // absorbed by the broader DRIVER_ check.
        if (ContainsAny(text, "DRIVER_POWER_STATE_FAILURE", "INTERNAL_POWER_ERROR", "power-management", "sleep", "hibernate", "fast-startup", "0x9F", "0xA0")) {
            return new CrashDumpCauseInfo(
                "Power",
                "Crash dump points to power transition",
                "The stop code or analysis lead points toward a device driver or firmware problem during sleep, hibernate, shutdown, or resume.",
                "Check Power and Device Manager first. Update chipset, GPU, storage, USB, network, and firmware drivers involved in sleep or resume before broad repairs.",
                TimeSpan.FromHours(48),
                "Critical",
                112,
                true);
        }

        // "ram" and "0xA" use whole-word matching because as plain substrings they would match
        // inside longer text. For example, "program" contains "ram" but does not match \bram\b.
        if (ContainsAny(text, "MEMORY_MANAGEMENT", "PAGE_FAULT_IN_NONPAGED_AREA", "IRQL_NOT_LESS_OR_EQUAL", "BAD_POOL", "KERNEL_SECURITY_CHECK_FAILURE", "memory_corruption", "memory", "0x1A", "0x50", "0xC2", "0x139")
            || ContainsWholeCrashTerm(text, "ram") || ContainsWholeCrashTerm(text, "0xA")) {
            return new CrashDumpCauseInfo(
                "Memory",
                "Crash dump points to memory corruption",
                "The stop code or analysis lead points toward RAM instability, driver memory corruption, or storage/page-file memory pressure.",
                "Run memory diagnostics, check memory settings/XMP, compare with storage health and driver changes, and inspect repeated memory pressure events.",
                TimeSpan.FromHours(48),
                "Critical",
                116,
                true);
        }

        // Acts as the fallback group with broad terms such as ".sys" and "driver", reached only
        // when no earlier group matched, and it is the one group marked not strong on its own.
        if (ContainsAny(text, "DRIVER_", ".sys", "driver", "faulting module", "probably caused by", "analysis lead", "module ")) {
            return new CrashDumpCauseInfo(
                "Driver",
                "Crash dump points to a driver",
                "The dump analysis points toward a kernel driver or system file.",
                "Compare the named driver or file with recent driver installs, Device Manager warnings, Windows Update driver history, and crashes before reinstalling unrelated drivers.",
                TimeSpan.FromHours(36),
                "Critical",
                104,
                false);
        }

        // The caller skips any result whose Area is "Unknown".
        return CrashDumpCauseInfo.Unknown;
    }
    
    /// <summary>
    /// Wraps the escaped term in \b boundaries and matches case-insensitively; null or empty text
    /// returns false. For example, "0xA" does not match inside "0xA0" because a word character
    /// follows it, but it does match in "stop 0xA,".
    /// </summary>
    private static bool ContainsWholeCrashTerm(string text, string term) =>
        !string.IsNullOrEmpty(text) && Regex.IsMatch(text, $@"\b{Regex.Escape(term)}\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Maps each cause area to the item categories that count as earlier supporting signals. Power
    /// also accepts any item whose text mentions power, sleep, hibernate, resume or Kernel-Power,
    /// and any unlisted area matches nothing.
    /// </summary>
    private static bool IsCorroboratingEvidenceForCrashCause(string area, CorrelationTimelineItem item) => area switch {
        "Storage" => item.Category == "Storage",
        "Display / GPU" => item.Category == "Display / GPU" || IsDisplayRelatedDeviceSignal(item),
        "Hardware error" => item.Category == "Hardware error" || item.Category == "Device Manager",
        "Memory" => item.Category == "Memory pressure" || item.Category == "Hardware error",
        "Power" => item.Category == "Crash / unexpected shutdown" || ContainsAny(BuildItemSearchText(item), "power", "sleep", "hibernate", "resume", "Kernel-Power"),
        "Driver" => item.Category is "Device / driver" or "Device Manager" or "Display / GPU",
        _ => false
    };
    
    /// <summary>
    /// Only Storage, Display / GPU, Hardware error and Driver have current-state checks; every
    /// other area returns false here.
    /// </summary>
    private static bool IsCurrentStateEvidenceForCrashCause(string area, CorrelationTimelineItem item) => area switch {
        "Storage" => IsCurrentStorageFinding(item),
        "Display / GPU" => IsCurrentDeviceFinding(item) && IsDisplayRelatedDeviceSignal(item),
        "Hardware error" => IsCurrentDeviceFinding(item),
        "Driver" => IsCurrentDeviceFinding(item),
        _ => false
    };
    
    /// <summary>
    /// Keyword list shared by the Display / GPU corroboration and current-state checks.
    /// </summary>
    private static bool IsDisplayRelatedDeviceSignal(CorrelationTimelineItem item) => ContainsAny(
        BuildItemSearchText(item),
        "display", "gpu", "video", "nvidia", "geforce", "radeon", "intel graphics", "nvlddmkm", "amdkmdag", "dxgkrnl"
    );

    /// <summary>
    /// For each failure, looks up an install or uninstall item through FindPrior within 36 hours of
    /// the failure; a failure with no match produces nothing.
    /// </summary>
    private void BuildInstallBeforeCrashInsights(List<CorrelationTimelineItem> ordered) {
        foreach (var failure in ordered.Where(item => IsFailureCategory(item.Category) && !IsSelfDiagnosticItem(item))) {
            var install = FindPrior(
                ordered,
                failure,
                item => item.Category == "Install / uninstall",
                TimeSpan.FromHours(36));

            if (install is null) {
                continue;
            }

            // This gap feeds the detail text, the confidence label, the lead reason and the score.
            var age = failure.Time - install.Time;
            // Application crashes are rated Warning with a gap base of 12; other failure
            // categories are rated Critical with a base of 20, both passed to ScoreForGap.
            AddInsight(new CorrelationInsight(
                failure.Time,
                failure.Category == "Application crash" ? "Warning" : "Critical",
                "Failure followed an install change",
                failure.Title + " happened " + FormatAge(age) + " after " + install.Title + "." + BuildTimingOnlyCaution([failure], "the install change"),
                install.Evidence + " | " + failure.Evidence,
                "Check whether that install, runtime, workload, or driver changed the affected app before running broader repairs.",
                BuildTimingOnlyConfidence([failure], age),
                BuildInsightSteps([("Install change", install), ("Failure", failure)]),
                BuildTimingOnlyLeadReason([failure], age, "install change"),
                ScoreForGap(age, failure.Category == "Application crash" ? 12 : 20)));
        }
    }

    /// <summary>
    /// Groups failures by a normalized "category|title" signature, orders each group oldest first,
    /// and keeps groups with two or more occurrences.
    /// </summary>
    private void BuildRepeatedFailureInsights(List<CorrelationTimelineItem> ordered) {
        var repeated = ordered
            .Where(item => IsFailureCategory(item.Category))
            .Where(item => !IsSelfDiagnosticItem(item))
            .GroupBy(item => NormalizeInsightSignature(item.Category + "|" + item.Title))
            .Select(group => group.OrderBy(item => item.Time).ToList())
            .Where(group => group.Count >= 2);

        // Each qualifying group yields one insight, dated at its latest occurrence.
        foreach (var group in repeated) {
            // Because each group is sorted by time, the last entry is the latest occurrence and
            // the first is the earliest.
            var latest = group[^1];
            var first = group[0];
            // The dates use the current culture for month names, and evidence is taken from the
            // last four occurrences. The score is 80 plus 10 per occurrence, capped at 50: three
            // occurrences score 110 and are labelled "Possible lead", four score 120 and are
            // labelled "Repeated pattern", and six or more stay at 130.
            AddInsight(new CorrelationInsight(
                latest.Time,
                latest.Category == "Application crash" ? "Warning" : "Critical",
                "Repeated failure pattern",
                latest.Title + " appeared " + group.Count.ToString(CultureInfo.InvariantCulture) + " times between " + first.Time.ToString("dd MMM yyyy HH:mm") + " and " + latest.Time.ToString("dd MMM yyyy HH:mm") + ".",
                string.Join(" | ", group.TakeLast(4).Select(item => item.Evidence)),
                "Treat this as a pattern. Compare the first occurrence with installs, updates, drivers, and service failures around that time.",
                group.Count >= 4 ? "Repeated pattern" : "Possible lead",
                BuildInsightSteps([("First occurrence", first), ("Latest occurrence", latest)]),
                "Shown as a repeated pattern because the same failure appeared more than once; compare the first occurrence with earlier changes.",
                80 + Math.Min(50, group.Count * 10)));
        }
    }
}
