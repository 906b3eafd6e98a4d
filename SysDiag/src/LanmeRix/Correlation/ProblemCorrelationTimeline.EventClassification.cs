/*
 * Turns raw Windows event log records and scan findings into the categories, titles, details and
 * summary text shown on the problem correlation timeline. ClassifyEvent picks one category from
 * the provider, log name, event id and message, and BuildEventTitle and BuildEventDetail then use
 * that category to choose a formatter. The storage and device helpers filter timeline items into
 * current findings, related failures and incidents, then assemble ordered (role, item) steps,
 * evidence strings and recommendation text. Message fields are pulled from multi-line event text
 * by matching labels in English or Dutch after normalizing whitespace and colons.
 */
using System.Diagnostics.Eventing.Reader;
using System.Globalization;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    /// <summary>
    /// Yields the lead finding, then the final storage signal and the final incident record when
    /// those lists are not empty, then up to two more current findings other than the lead. With
    /// three current findings, one signal and no incidents, that gives four steps.
    /// </summary>
    private static IEnumerable<(string Role, CorrelationTimelineItem Item)>
        BuildCurrentStorageStateSteps(
            CorrelationTimelineItem currentLeadFinding,
            IReadOnlyList<CorrelationTimelineItem> currentFindings,
            IReadOnlyList<CorrelationTimelineItem> storageSignals,
            IReadOnlyList<CorrelationTimelineItem> incidentRecords)
    {
        yield return ("Current storage state", currentLeadFinding);

        var recentSignal = storageSignals.LastOrDefault();
        if (recentSignal is not null)
            yield return ("Recent storage signal", recentSignal);

        var incident = incidentRecords.LastOrDefault();
        if (incident is not null)
            yield return ("Related incident", incident);

        // The lead was already yielded first, so it is excluded here. Take(2) caps extra findings
        // even when more are available.
        foreach (var finding in currentFindings.Where(item => item != currentLeadFinding).Take(2))
            yield return ("Current storage state", finding);
    }

    /// <summary>
    /// Returns a new list with the preferred item at index 0 and the rest in their original order.
    /// Entries equal to preferred are dropped, so it appears once. It is added even when it is not
    /// in items.
    /// </summary>
    private static List<CorrelationTimelineItem> PrioritizeTimelineItem(
        IReadOnlyList<CorrelationTimelineItem> items,
        CorrelationTimelineItem preferred)
    {
        var prioritized = new List<CorrelationTimelineItem>
        {
            preferred
        };

        prioritized.AddRange(items.Where(item => item != preferred));
        return prioritized;
    }

    /// <summary>
    /// Matches the wording of aggregate summary findings, such as counts of storage events, rather
    /// than single events. The text is checked through ContainsAny on title plus detail.
    /// </summary>
    private static bool IsCurrentStorageSummaryFinding(CorrelationTimelineItem item)
        => ContainsAny(
            item.Title + " " + item.Detail,
            "critical and",
            "error storage event",
            "storage events were found");

    /// <summary>
    /// All three branches name device or driver as the lead. The counts only change the supporting
    /// sentence: both above zero cite nearby failures, drivers alone cite driver evidence, and
    /// otherwise the text notes that no matching crashes were found.
    /// </summary>
    private static string BuildCurrentDeviceDiagnosis(int driverSignalCount, int nearbyFailureCount)
    {
        if (driverSignalCount > 0 && nearbyFailureCount > 0)
            return "Current lead: device or driver. Active device state and nearby failures point there first.";

        if (driverSignalCount > 0)
            return "Current lead: device or driver. Active device state and recent driver evidence point to the same area.";

        return "Current lead: device or driver. The issue is active now, even if matching recent crashes were not found in this scan.";
    }

    /// <summary>
    /// Current findings come from the front of their list and related items from the end, three of
    /// each at most. BuildCurrentStateEvidence uses the same slices, so steps and evidence stay
    /// aligned.
    /// </summary>
    private static IEnumerable<(string Role, CorrelationTimelineItem Item)> BuildCurrentStateSteps(
        string currentRole,
        IReadOnlyList<CorrelationTimelineItem> currentFindings,
        string relatedRole,
        IReadOnlyList<CorrelationTimelineItem> related)
    {
        foreach (var finding in currentFindings.Take(3))
            yield return (currentRole, finding);

        foreach (var item in related.TakeLast(3))
            yield return (relatedRole, item);
    }

    /// <summary>
    /// Collects evidence from the same slices as BuildCurrentStateSteps, drops blank values and
    /// removes case-insensitive duplicates, keeping the first spelling. For example, "Observed
    /// during scan", "observed during scan" and "Event 7" become "Observed during scan | Event 7".
    /// Empty inputs give an empty string.
    /// </summary>
    private static string BuildCurrentStateEvidence(
        IReadOnlyList<CorrelationTimelineItem> currentFindings,
        IReadOnlyList<CorrelationTimelineItem> related)
    {
        var values = currentFindings.Take(3).Select(item => item.Evidence)
            .Concat(related.TakeLast(3).Select(item => item.Evidence))
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.OrdinalIgnoreCase);

        return string.Join(" | ", values);
    }

    /// <summary>
    /// Appends primary then secondary items, skipping any that are == to an item already kept, then
    /// sorts by Time. OrderBy is stable, so items with equal times keep primary-before-secondary
    /// order.
    /// </summary>
    private static List<CorrelationTimelineItem> MergeRelatedSignals(
        IReadOnlyList<CorrelationTimelineItem> primary,
        IReadOnlyList<CorrelationTimelineItem> secondary)
    {
        var merged = new List<CorrelationTimelineItem>();

        foreach (var item in primary.Concat(secondary))
        {
            // Linear scan of the merged list per item. The cost grows quadratically with input
            // size, which stays small for these short signal lists.
            if (!merged.Any(existing => existing == item))
                merged.Add(item);
        }

        return merged.OrderBy(item => item.Time).ToList();
    }

    /// <summary>
    /// Shortens the title first, then removes the "Current storage issue: " and "Current device
    /// issue: " prefixes in any case. It also strips trailing dots and spaces so the title can be
    /// placed inside a sentence.
    /// </summary>
    private static string CleanCurrentIssueTitle(string title)
    {
        return Trim(title, 240)
            .Replace("Current storage issue: ", "", StringComparison.OrdinalIgnoreCase)
            .Replace("Current device issue: ", "", StringComparison.OrdinalIgnoreCase)
            .TrimEnd('.', ' ');
    }

    /// <summary>
    /// All three conditions must hold. A Storage item from another source, or one without the
    /// in-scan evidence marker, is treated as history rather than current state.
    /// </summary>
    private static bool IsCurrentStorageFinding(CorrelationTimelineItem item)
        => item.Category == "Storage"
            && item.Source.Equals("Storage health", StringComparison.OrdinalIgnoreCase)
            && item.Evidence.Contains("Observed during scan", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Looser than IsCurrentStorageFinding. Either the in-scan marker in any category or the
    /// Storage health source alone qualifies.
    /// </summary>
    private static bool IsCurrentStateObservation(CorrelationTimelineItem item)
        => item.Evidence.Contains("Observed during scan", StringComparison.OrdinalIgnoreCase)
            || item.Source.Equals("Storage health", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Crash dumps and unexpected shutdowns always count. Application crashes count only when their
    /// combined title, detail and evidence mention disk, file-system, paging or in-page I/O terms,
    /// or the listed status code.
    /// </summary>
    private static bool IsStorageRelatedFailure(CorrelationTimelineItem item)
        => item.Category is "Crash dump" or "Crash / unexpected shutdown"
            || (item.Category == "Application crash"
                && ContainsAny(
                    item.Title + " " + item.Detail + " " + item.Evidence,
                    "disk",
                    "storage",
                    "ntfs",
                    "i/o",
                    "io operation",
                    "inpage",
                    "paging",
                    "0xc0000006"));

    /// <summary>
    /// Requires a Device Manager item that carries the in-scan marker. Past driver events with
    /// other categories never match.
    /// </summary>
    private static bool IsCurrentDeviceFinding(CorrelationTimelineItem item)
        => item.Category == "Device Manager"
            && item.Evidence.Contains("Observed during scan", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The count uses invariant culture, so five items always read "5 disk, NTFS, ...". The pattern
    /// hint is appended after a space only when BuildStorageSignalSummary finds at least one known
    /// pattern.
    /// </summary>
    private static string BuildStorageRiskDetail(IReadOnlyList<CorrelationTimelineItem> storage)
    {
        var patternSummary = BuildStorageSignalSummary(storage);
        var summary = storage.Count.ToString(CultureInfo.InvariantCulture)
            + " disk, NTFS, volume shadow copy, or storage-controller events were found in the collected event window.";

        return string.IsNullOrWhiteSpace(patternSummary)
            ? summary
            : summary + " " + patternSummary;
    }

    /// <summary>
    /// Checks run in priority order and the first match wins. Bad blocks beat disk identity
    /// changes, which beat shadow copy trouble. The fallback still advises a backup.
    /// </summary>
    private static string BuildStorageRiskRecommendation(IReadOnlyList<CorrelationTimelineItem> storage)
    {
        var signalText = BuildStorageSignalText(storage);

        if (ContainsAny(signalText, "bad block"))
            return "Check Storage first. Back up important data, then check drive health before running repair actions.";

        if (ContainsAny(signalText, "disk identity", "configuration change", "event 158"))
            return "Check Storage first. Look for cloned, external, or recently changed disks in Disk Management before running repair actions.";

        if (ContainsAny(signalText, "shadow copy", "volsnap"))
            return "Check Storage first. Verify free space and backup or snapshot software before resetting services.";

        return "Check Storage first. Back up important data before running destructive repair actions.";
    }

    /// <summary>
    /// Unlike the recommendation, every matching pattern is kept. Text containing both "bad block"
    /// and "volsnap" yields "Pattern hint: bad blocks were reported; Volume Shadow Copy reported
    /// snapshot trouble." No match yields an empty string.
    /// </summary>
    private static string BuildStorageSignalSummary(IReadOnlyList<CorrelationTimelineItem> storage)
    {
        var signalText = BuildStorageSignalText(storage);
        var signals = new List<string>();

        if (ContainsAny(signalText, "bad block"))
            signals.Add("bad blocks were reported");

        if (ContainsAny(signalText, "disk identity", "configuration change", "event 158"))
            signals.Add("Windows saw a disk identity or configuration change");

        if (ContainsAny(signalText, "shadow copy", "volsnap"))
            signals.Add("Volume Shadow Copy reported snapshot trouble");

        if (ContainsAny(signalText, "ntfs", "file-system"))
            signals.Add("NTFS or file-system warnings are present");

        if (signals.Count == 0)
            return string.Empty;

        return "Pattern hint: " + string.Join("; ", signals.Distinct()) + ".";
    }

    /// <summary>
    /// Flattens every item's title, detail, evidence and source into one space-joined string. The
    /// keyword checks above therefore match across all items at once, not per item.
    /// </summary>
    private static string BuildStorageSignalText(IReadOnlyList<CorrelationTimelineItem> storage)
        => string.Join(
            " ",
            storage.Select(item => item.Title + " " + item.Detail + " " + item.Evidence + " " + item.Source));

    /// <summary>
    /// Rules are tested top to bottom and the first match decides, so order sets the priority. A
    /// message mentioning both a display driver and a disk becomes Display / GPU, because that rule
    /// runs before the Storage rule. Returns null when nothing matches.
    /// </summary>
    private static string ClassifyEvent(string logName, string provider, int eventId, string message)
    {
        // Provider, log name and message are joined into one string, so keyword rules can hit any
        // of the three.
        var text = provider + " " + logName + " " + message;

        // Any Service Control Manager id from 7000 to 7099 matches. This rule comes first, so a
        // service failure whose message mentions a disk is still classed as a service failure.
        if (provider.Contains("Service Control Manager", StringComparison.OrdinalIgnoreCase)
            && ((eventId >= 7000 && eventId <= 7099) || eventId is 7023 or 7024 or 7031 or 7034 or 7038))
            return "Service failure";

        if (IsUnexpectedShutdownEvent(provider, eventId, text)
            || provider.Contains("BugCheck", StringComparison.OrdinalIgnoreCase))
            return "Crash / unexpected shutdown";

        if (IsPowerTransitionEvent(provider, eventId, text))
            return "Power transition";

        if (IsThermalThrottlingEvent(provider, logName, eventId, text))
            return "Thermal / throttling";

        // Beyond the WHEA provider, hardware keywords in any provider's text also qualify, such as
        // "machine check" or "cache hierarchy".
        if (provider.Contains("WHEA", StringComparison.OrdinalIgnoreCase)
            || ContainsAny(text, "hardware error", "corrected hardware", "machine check", "bus/interconnect", "cache hierarchy", "memory hierarchy"))
            return "Hardware error";

        // The keyword list includes a Dutch phrase, so localized low-memory messages also match.
        if (provider.Contains("Resource-Exhaustion", StringComparison.OrdinalIgnoreCase)
            || IsDiagnosticsPerformanceResourcePressure(provider, eventId, text)
            || ContainsAny(text, "virtual memory", "low memory", "resource exhaustion", "virtueel geheugen"))
            return "Memory pressure";

        if (IsStartupShutdownPerformanceEvent(provider, eventId, text))
            return "Startup / shutdown";

        // Event id 4101 matches from any provider. Short tokens such as "tdr" are plain substring
        // checks and can match inside longer words.
        if (eventId == 4101
            || provider.Contains("Display", StringComparison.OrdinalIgnoreCase)
            || ContainsAny(text, "display driver", "nvlddmkm", "amdkmdag", "dxgkrnl", "gpu reset", "tdr"))
            return "Display / GPU";

        if (IsAccountProfileEvent(provider, logName, eventId, text))
            return "Account / profile";

        if (IsSecurityPolicyEvent(provider, logName, eventId, text))
            return "Security / policy";

        if (IsTrustCertificateEvent(provider, logName, eventId, text))
            return "Trust / certificate";

        if (IsUpdateTransportEvent(provider, logName, eventId, text))
            return "Update transport";

        if (IsAppPlatformEvent(provider, logName, eventId, text))
            return "App platform";

        if (IsNetworkEvent(provider, eventId, text))
            return "Network";

        if (IsScheduledTaskEvent(provider, logName, eventId, text))
            return "Scheduled task";

        if (IsManagementComEvent(provider, logName, eventId, text))
            return "Management / COM";

        if (IsSystemIntegrityEvent(provider, logName, eventId, text))
            return "System integrity";

        // Storage is a broad keyword fallback placed after the more specific families. A message
        // naming "disk" that an earlier rule claims keeps that earlier category.
        if (ContainsAny(text, "disk", "ntfs", "storahci", "stornvme", "iaStor", "volsnap", "bad block", "controller error"))
            return "Storage";

        // Application Error and Windows Error Reporting providers match with any id. Otherwise the
        // Application log matches only for ids 1000, 1001 or 1026.
        if (provider.Contains("Application Error", StringComparison.OrdinalIgnoreCase)
            || provider.Contains("Windows Error Reporting", StringComparison.OrdinalIgnoreCase)
            || logName.Equals("Application", StringComparison.OrdinalIgnoreCase) && (eventId == 1000 || eventId == 1001 || eventId == 1026))
            return "Application crash";

        if (IsInstallerEvent(provider, logName, eventId, text))
            return "Install / uninstall";

        if (provider.Contains("WindowsUpdateClient", StringComparison.OrdinalIgnoreCase)
            || logName.Equals("Setup", StringComparison.OrdinalIgnoreCase))
            return "Windows Update";

        if (IsDeviceDriverEvent(provider, logName, eventId, text))
            return "Device / driver";

        // Callers receive null for unclassified events and must handle that case.
        return null;
    }

    /// <summary>
    /// FormatDescription can return null when no message template is available and can throw
    /// EventLogException. Both cases yield the same placeholder text, so callers always get a
    /// non-null string.
    /// </summary>
    private static string ReadEventDescription(EventRecord record)
    {
        try
        {
            return record.FormatDescription() ?? "No description available";
        }
        catch (EventLogException)
        {
            return "No description available";
        }
    }

    /// <summary>
    /// Dispatches on the category from ClassifyEvent. Categories without their own formatter, or
    /// whose formatter finds nothing, fall through to "category: provider event id".
    /// </summary>
    private static string BuildEventTitle(string category, string provider, int eventId, string message)
    {
        // A title uses the update identity when one is found, with a "failed" wording when the
        // message looks like a failure. Without an identity the title falls back to a generic
        // failure text or the event id.
        if (category == "Windows Update")
        {
            var title = ExtractUpdateIdentity(message);
            if (!string.IsNullOrWhiteSpace(title))
                return IsLikelyUpdateFailureText(message)
                    ? "Windows Update failed: " + title
                    : "Windows Update: " + title;

            return IsLikelyUpdateFailureText(message)
                ? "Windows Update failure"
                : "Windows Update event " + eventId.ToString(CultureInfo.InvariantCulture);
        }

        if (category == "Storage")
            return BuildStorageEventTitle(provider, eventId, message);

        if (category == "Hardware error")
            return BuildHardwareEventTitle(provider, eventId, message);

        if (category == "Memory pressure")
            return "Memory pressure detected";

        if (category == "Power transition")
            return BuildPowerTransitionEventTitle(provider, eventId, message);

        if (category == "Thermal / throttling")
            return BuildThermalThrottlingEventTitle(provider, eventId, message);

        if (category == "Startup / shutdown")
            return BuildStartupShutdownEventTitle(eventId, message);

        if (category == "Display / GPU")
            return BuildDisplayEventTitle(provider, eventId, message);

        if (category == "Account / profile")
            return BuildAccountProfileEventTitle(provider, eventId, message);

        if (category == "Security / policy")
            return BuildSecurityPolicyEventTitle(provider, eventId, message);

        if (category == "Trust / certificate")
            return BuildTrustCertificateEventTitle(provider, eventId, message);

        if (category == "Update transport")
            return BuildUpdateTransportEventTitle(provider, eventId, message);

        if (category == "App platform")
            return BuildAppPlatformEventTitle(provider, eventId, message);

        if (category == "Network")
            return BuildNetworkEventTitle(provider, eventId, message);

        if (category == "Scheduled task")
            return BuildScheduledTaskEventTitle(eventId, message);

        if (category == "Management / COM")
            return BuildManagementComEventTitle(provider, eventId, message);

        if (category == "System integrity")
            return BuildSystemIntegrityEventTitle(provider, eventId, message);

        if (category == "Install / uninstall")
            return BuildInstallerEventTitle(provider, eventId, message);

        if (category == "Device / driver")
            return BuildDeviceDriverEventTitle(provider, eventId, message);

        // When no service name can be extracted, control falls through to the generic title at the
        // end.
        if (category == "Service failure")
        {
            var serviceName = ExtractServiceName(message);
            if (!string.IsNullOrWhiteSpace(serviceName))
                return "Service failed: " + serviceName;
        }

        // Checks run from most to least specific: a runtime error title, then the faulting
        // application name in English or Dutch labels, then provider-based wording. Only the first
        // token of the extracted name is kept.
        if (category == "Application crash")
        {
            var appError = BuildApplicationRuntimeErrorTitle(provider, message);
            if (!string.IsNullOrWhiteSpace(appError))
                return appError;

            var appName = FirstToken(ExtractMessageField(
                message,
                "Faulting application name:",
                "Toepassingsnaam met fout:",
                "Applicatie:",
                "Application:"));

            if (!string.IsNullOrWhiteSpace(appName))
                return "Application crash: " + appName;

            if (provider.Contains(".NET Runtime", StringComparison.OrdinalIgnoreCase))
                return "Application crash: .NET application";

            if (provider.Contains("Windows Error Reporting", StringComparison.OrdinalIgnoreCase))
                return "Application crash report";
        }

        // Invariant culture keeps the event id free of locale formatting, for example "Network:
        // Tcpip event 4227".
        return category + ": " + provider + " event " + eventId.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Each category has a matching detail builder. Anything unmatched, including a null category,
    /// falls back to the shortened raw message.
    /// </summary>
    private static string BuildEventDetail(string category, string provider, int eventId, string message)
    {
        return category switch
        {
            "Application crash" => BuildApplicationCrashEventDetail(message),
            "Service failure" => BuildServiceFailureEventDetail(message),
            "Storage" => BuildStorageEventDetail(provider, eventId, message),
            "Hardware error" => BuildHardwareEventDetail(provider, eventId, message),
            "Memory pressure" => BuildMemoryPressureEventDetail(provider, eventId, message),
            "Power transition" => BuildPowerTransitionEventDetail(provider, eventId, message),
            "Thermal / throttling" => BuildThermalThrottlingEventDetail(provider, eventId, message),
            "Startup / shutdown" => BuildStartupShutdownEventDetail(eventId, message),
            "Display / GPU" => BuildDisplayEventDetail(provider, eventId, message),
            "Account / profile" => BuildAccountProfileEventDetail(provider, eventId, message),
            "Security / policy" => BuildSecurityPolicyEventDetail(provider, eventId, message),
            "Trust / certificate" => BuildTrustCertificateEventDetail(provider, eventId, message),
            "Update transport" => BuildUpdateTransportEventDetail(provider, eventId, message),
            "App platform" => BuildAppPlatformEventDetail(provider, eventId, message),
            "Network" => BuildNetworkEventDetail(provider, eventId, message),
            "Scheduled task" => BuildScheduledTaskEventDetail(eventId, message),
            "Management / COM" => BuildManagementComEventDetail(provider, eventId, message),
            "System integrity" => BuildSystemIntegrityEventDetail(provider, eventId, message),
            "Install / uninstall" => BuildInstallerEventDetail(provider, eventId, message),
            "Device / driver" => BuildDeviceDriverEventDetail(provider, eventId, message),
            _ => Trim(message, 460)
        };
    }

    /// <summary>
    /// Only WHEA ids 17, 18, 19 and 47 get specific titles. Other WHEA ids get a generic title, and
    /// non-WHEA providers include the provider and id.
    /// </summary>
    private static string BuildHardwareEventTitle(string provider, int eventId, string message)
    {
        if (provider.Contains("WHEA", StringComparison.OrdinalIgnoreCase))
        {
            return eventId switch
            {
                17 => "Corrected hardware warning",
                18 => "Fatal hardware error",
                19 => "Corrected hardware error",
                47 => "Memory hardware warning",
                _ => "Hardware error reported"
            };
        }

        return "Hardware error: " + provider + " event " + eventId.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Mirrors the title switch. Known WHEA ids get fixed advice, while unknown ids and other
    /// providers show the message shortened to 420 characters.
    /// </summary>
    private static string BuildHardwareEventDetail(string provider, int eventId, string message)
    {
        if (provider.Contains("WHEA", StringComparison.OrdinalIgnoreCase))
        {
            return eventId switch
            {
                17 => "Windows corrected a hardware error. Check PCIe, GPU, storage controller, chipset, and firmware communication evidence.",
                18 => "Windows reported a fatal hardware error. This can point to CPU, memory, PCIe, motherboard, firmware, or power instability.",
                19 => "Windows corrected a hardware error. Repeated entries can point to instability even when the PC keeps running.",
                47 => "Windows reported a memory-related hardware warning.",
                _ => Trim(message, 420)
            };
        }

        return Trim(message, 420);
    }

    /// <summary>
    /// Four outcomes: message plus hint, message alone, hint alone, or a fixed sentence when both
    /// are blank.
    /// </summary>
    private static string BuildMemoryPressureEventDetail(string provider, int eventId, string message)
    {
        var summary = Trim(message, 420);
        var hint = BuildKnownMemoryPressureHint(provider, eventId, message);

        if (string.IsNullOrWhiteSpace(summary))
            return string.IsNullOrWhiteSpace(hint)
                ? "Windows reported memory or resource pressure."
                : hint;

        return string.IsNullOrWhiteSpace(hint)
            ? summary
            : summary + " " + hint;
    }

    /// <summary>
    /// Diagnostics-Performance needs both the provider and a video-memory or DWM keyword.
    /// Resource-Exhaustion matches on the provider alone. Any other provider gets an empty hint.
    /// </summary>
    private static string BuildKnownMemoryPressureHint(string provider, int eventId, string message)
    {
        var text = provider + " " + message;

        if (provider.Contains("Diagnostics-Performance", StringComparison.OrdinalIgnoreCase)
            && ContainsAny(text, "video memory", "desktop window manager", "dwm", "thrashing"))
            return "Desktop video memory pressure can cause stutter, slow window drawing, game capture trouble, overlay issues, or app hangs. Compare GPU VRAM use, displays, overlays, browsers, and the active workload.";

        if (provider.Contains("Resource-Exhaustion", StringComparison.OrdinalIgnoreCase))
            return "Low virtual memory means commit pressure was high. Compare RAM use, page file pressure, top processes, browser/game workloads, and storage latency before blaming one app.";

        return string.Empty;
    }

    /// <summary>
    /// Only the Diagnostics-Performance provider qualifies. After that, an id from 100 to 499 is
    /// enough on its own, and other ids need a boot, shutdown, standby or degradation phrase in
    /// English or Dutch.
    /// </summary>
    private static bool IsStartupShutdownPerformanceEvent(string provider, int eventId, string text)
    {
        if (!provider.Contains("Diagnostics-Performance", StringComparison.OrdinalIgnoreCase))
            return false;

        // The four ranges together cover 100 through 499 with no gaps.
        if ((eventId >= 100 && eventId <= 199)
            || (eventId >= 200 && eventId <= 299)
            || (eventId >= 300 && eventId <= 399)
            || (eventId >= 400 && eventId <= 499))
            return true;

        return ContainsAny(
            text,
            "boot performance",
            "startup process",
            "opstartproces",
            "opgestart",
            "shutdown performance",
            "afgesloten",
            "afsluiten",
            "standby performance",
            "resume performance",
            "degradation",
            "degradatie",
            "verslechterd");
    }

    /// <summary>
    /// Specific ids get specific wording. Ids 104 and 105, and ids outside 100–499 that reached
    /// this category by keyword, fall to the generic degraded title. The subject suffix is added
    /// only when a component name is found, so id 100 never shows one.
    /// </summary>
    private static string BuildStartupShutdownEventTitle(int eventId, string message)
    {
        var subject = ExtractDiagnosticsPerformanceSubject(message);
        var subjectSuffix = string.IsNullOrWhiteSpace(subject) ? string.Empty : ": " + subject;

        return eventId switch
        {
            100 => "Startup warning: Windows boot took longer than expected",
            101 => "Startup warning: app slowed startup" + subjectSuffix,
            102 => "Startup warning: driver slowed startup" + subjectSuffix,
            103 => "Startup warning: service slowed startup" + subjectSuffix,
            106 or 107 or 108 or 109 or 110 => "Startup warning: startup component slowed boot" + subjectSuffix,
            200 => "Shutdown warning: Windows shutdown took longer than expected",
            201 => "Shutdown warning: app slowed shutdown" + subjectSuffix,
            202 => "Shutdown warning: driver slowed shutdown" + subjectSuffix,
            203 => "Shutdown warning: service slowed shutdown" + subjectSuffix,
            >= 300 and <= 399 => "Power warning: standby or resume took longer than expected" + subjectSuffix,
            >= 400 and <= 499 => "Startup warning: system responsiveness was degraded" + subjectSuffix,
            _ => "Startup warning: performance degraded" + subjectSuffix
        };
    }

    /// <summary>
    /// Builds "Component: X. Total time: Y. Degradation: Z." from whichever fields are present.
    /// When none are found it uses the shortened message instead. The id-based hint is always
    /// appended after a space.
    /// </summary>
    private static string BuildStartupShutdownEventDetail(int eventId, string message)
    {
        var subject = ExtractDiagnosticsPerformanceSubject(message);
        var totalTime = ExtractDiagnosticsPerformanceField(message, "Total Time:", "Total time:", "Totale tijd:");
        var degradation = ExtractDiagnosticsPerformanceField(message, "Degradation Time:", "Degradation:", "Tijd van degradatie:", "Degradatie:");
        var duration = ExtractDiagnosticsPerformanceField(message, "Boot Duration:", "Shutdown Duration:", "Duur van opstarten:", "Duur van afsluiten:");

        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(subject))
            parts.Add("Component: " + subject);

        // Total time wins over boot or shutdown duration. The duration is used only when no total
        // time is found.
        if (!string.IsNullOrWhiteSpace(totalTime))
            parts.Add("Total time: " + Trim(totalTime, 80));
        else if (!string.IsNullOrWhiteSpace(duration))
            parts.Add("Duration: " + Trim(duration, 80));

        if (!string.IsNullOrWhiteSpace(degradation))
            parts.Add("Degradation: " + Trim(degradation, 80));

        var summary = parts.Count == 0
            ? Trim(message, 360)
            : string.Join(". ", parts) + ".";

        // BuildKnownStartupShutdownHint always returns non-empty text, so the detail always ends
        // with advice.
        var hint = BuildKnownStartupShutdownHint(eventId);

        return summary + " " + hint;
    }

    private static string BuildKnownStartupShutdownHint(int eventId)
    {
        return eventId switch
        {
            101 => "Check Startup for this app, then compare CPU, disk, security scanning, updates, and network waits during sign-in.",
            102 => "Check Device Manager and driver timing. Compare slow boot drivers with storage, network, USB, security, and chipset initialization.",
            103 => "Check Services for this service, its account, dependencies, delayed-start setting, and whether disk, network, update, or security software slowed initialization.",
            >= 200 and <= 203 => "Slow shutdown can point to apps, services, drivers, sync/backup work, update cleanup, or devices waiting to stop.",
            >= 300 and <= 399 => "Slow standby or resume can point to chipset, GPU, storage, USB, network, Bluetooth, firmware, or power-management drivers.",
            _ => "Compare Startup, Performance, Services, Device Manager, Storage, Network, and recent updates before focusing on one app."
        };
    }

    /// <summary>
    /// Tries file, driver, service and friendly-name labels in English and Dutch. It keeps only the
    /// first token and strips surrounding punctuation and quotes, returning an empty string when
    /// nothing is found.
    /// </summary>
    private static string ExtractDiagnosticsPerformanceSubject(string message)
    {
        var value = FirstToken(ExtractDiagnosticsPerformanceField(
            message,
            "File Name:",
            "Filename:",
            "Bestandsnaam:",
            "Driver Name:",
            "Service Name:",
            "Service Name :",
            "Friendly Name:",
            "Beschrijvende naam:"));

        return string.IsNullOrWhiteSpace(value)
            ? string.Empty
            : Trim(value, 140).Trim(' ', '.', ',', ';', ':', '"', '\'');
    }

    /// <summary>
    /// Label matching ignores spaces and colons, so "Service Name :" and "Total Time:" are compared
    /// as "ServiceName" and "TotalTime". The first matching line wins, and its value is shortened
    /// to 140 characters.
    /// </summary>
    private static string ExtractDiagnosticsPerformanceField(string message, params string[] labels)
    {
        if (string.IsNullOrWhiteSpace(message))
            return string.Empty;

        var normalizedLabels = labels
            .Select(NormalizeDiagnosticsPerformanceLabel)
            .Where(label => !string.IsNullOrWhiteSpace(label))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Each line is checked separately; the split drops blank lines produced by CRLF pairs.
        foreach (var line in message.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries))
        {
            // Only the first colon splits label from value, so a value like "12:30" stays whole.
            // Lines starting with a colon or having none are skipped.
            var separator = line.IndexOf(':');
            if (separator <= 0)
                continue;

            // For example, "Total Time : 1500ms" gives the label "Total Time ", which normalizes
            // to "TotalTime" and matches. The returned value is " 1500ms" shortened by Trim.
            var label = NormalizeDiagnosticsPerformanceLabel(line[..separator]);
            if (normalizedLabels.Contains(label))
                return Trim(line[(separator + 1)..], 140);
        }

        // When no line-level label matches, ExtractMessageField searches the whole message with
        // the original labels.
        return ExtractMessageField(message, labels);
    }

    /// <summary>
    /// Removes every whitespace character and every colon, so "Driver Name :" becomes "DriverName".
    /// The final Trim has no effect after that removal.
    /// </summary>
    private static string NormalizeDiagnosticsPerformanceLabel(string value)
    {
        return new string(value.Where(character => !char.IsWhiteSpace(character) && character != ':').ToArray()).Trim();
    }
}
