/*
 * Finds the strongest recent system-integrity pattern on the timeline and turns it into one ranked
 * insight, and also holds the text builders for servicing, display/GPU, memory, hardware,
 * power-transition and device leads. The insight path filters integrity items from the last 14
 * days before CollectedAt and groups them by normalized subject. For each group it pulls later
 * follow-up failures and earlier context from the full ordered timeline, then keeps the
 * best-ranked group. That group feeds the story text, evidence line, recommendation, step list,
 * lead reason and score that are passed to AddInsight. The flag-driven builders each join a
 * "Next", a "Confirms" and a "Weakens" sentence, chosen by the flags passed in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LanmeRix.Correlation
{
    public partial class ProblemCorrelationTimeline
    {
        /// <summary>
        /// The sentence order is fixed: next step, confirming pattern, optional known-update hint,
        /// then the weakening test. Only the first true flag in the spread chain picks the
        /// "Confirms" sentence: repeated update failure, then direct system failure, then service
        /// failure.
        /// </summary>
        private static string BuildServicingSynthesisRecommendation(
            CorrelationTimelineItem representativeServicingSignal,
            bool hasRepeatedUpdateFailure,
            bool hasServiceFailure,
            bool hasDirectSystemFailure)
        {
            string servicingPrefix = IsUpdateFailureItem(representativeServicingSignal)
                ? "Next: open Windows Update and compare the package name, result code, update services, retry state, and pending reboot state."
                : "Next: open Timeline, Reliability, and Event logs, then compare the install or uninstall time with the affected app, runtime, driver, package, or service that failed afterward.";
            // Example: hasRepeatedUpdateFailure false, hasDirectSystemFailure true and
            // hasServiceFailure true yields the crash/dump sentence, so the service flag is never
            // consulted.
            string spread = hasRepeatedUpdateFailure
                ? "Confirms: the same update or package failure repeats and later failures appear in the same window."
                : hasDirectSystemFailure
                    ? "Confirms: servicing or install evidence appears before crash, dump, device, or unexpected-shutdown evidence."
                    : hasServiceFailure
                        ? "Confirms: service failures appear after the servicing event, especially update, installer, dependency, or app services."
                        : "Confirms: the same app, device, package, or workload fails after the servicing event.";
            string falsifier = "Weakens: the package installs cleanly, services stay healthy, reboot state is clear, and failures continue without nearby update, installer, or package records; then check storage, drivers, memory, and app-specific crashes.";
            // The hint is built only when the representative item is an update failure, and it is
            // passed as a one-element collection.
            string knownUpdateHint = IsUpdateFailureItem(representativeServicingSignal)
                ? BuildKnownUpdateFailureHint([representativeServicingSignal])
                : string.Empty;
            // A blank hint adds nothing, including its trailing space, so the spread and the
            // falsifier stay separated by a single space.
            return $"{servicingPrefix} {spread} {(string.IsNullOrWhiteSpace(knownUpdateHint) ? string.Empty : knownUpdateHint + " ")}{falsifier}";
        }

        /// <summary>
        /// A crash-dump flag outranks the direct-failure flag when choosing the "Confirms"
        /// sentence; with both false the app/workload wording is used.
        /// </summary>
        private static string BuildDisplayGpuSynthesisRecommendation(bool hasDisplayCrashDump, bool hasDirectSystemFailure)
        {
            const string nextStep = "Next: compare GPU temperature, display driver version, recent driver changes, overlays, and the app or game active at the first graphics event.";
            string spread = hasDisplayCrashDump
                ? "Confirms: crash dump analysis names display, GPU recovery, or graphics-driver evidence near the same time."
                : hasDirectSystemFailure
                    ? "Confirms: display or GPU records appear near crash, hardware, or unexpected-shutdown evidence."
                    : "Confirms: display or GPU records repeat near the same app or workload failures.";
            const string falsifier = "Weakens: graphics records stop and failures continue without GPU load, display resets, driver changes, overlays, or matching dump clues; then check storage, memory, and app-specific crashes.";
            return $"{nextStep} {spread} {falsifier}";
        }

        /// <summary>
        /// Same precedence as the display builder: memory crash-dump evidence first, then direct
        /// system failure, then the repeated app/service wording.
        /// </summary>
        private static string BuildMemoryPressureSynthesisRecommendation(bool hasMemoryCrashDump, bool hasDirectSystemFailure)
        {
            const string nextStep = "Next: open Performance and compare commit use, RAM pressure, page file pressure, top memory processes, and the app active before the first memory signal.";
            string spread = hasMemoryCrashDump
                ? "Confirms: crash dump analysis points toward memory corruption, RAM instability, driver memory corruption, or page-file pressure near the same time."
                : hasDirectSystemFailure
                    ? "Confirms: memory pressure appears near crash, shutdown, or dump evidence."
                    : "Confirms: memory pressure repeats near the same app or service failures.";
            const string falsifier = "Weakens: memory pressure stops and failures continue without high commit use, page-file pressure, memory dump clues, or the same high-memory workload; then check storage, drivers, and app-specific crashes.";
            return $"{nextStep} {spread} {falsifier}";
        }

        /// <summary>
        /// Hardware crash-dump evidence is checked before direct system failure; the next step and
        /// falsifier are constant.
        /// </summary>
        private static string BuildHardwareSynthesisRecommendation(bool hasHardwareCrashDump, bool hasDirectSystemFailure)
        {
            const string nextStep = "Next: check temperatures, power stability, BIOS/chipset version, memory settings, PCIe/device state, storage controller health, and recent hardware or firmware changes.";
            string spread = hasHardwareCrashDump
                ? "Confirms: crash dump analysis points toward CPU, memory, PCIe, firmware, power, or overclock instability near the same time."
                : hasDirectSystemFailure
                    ? "Confirms: hardware errors appear near crash, display, device, or unexpected-shutdown evidence."
                    : "Confirms: hardware errors repeat near the same app or service failures.";
            const string falsifier = "Weakens: hardware errors stop and failures continue without temperature, memory-setting, PCIe, firmware, power, or matching dump clues; then check storage, drivers, and app-specific crashes.";
            return $"{nextStep} {spread} {falsifier}";
        }

        /// <summary>
        /// Returns four sentences instead of three. The device hint depends only on
        /// hasDeviceEvidence, separately from the spread choice. There a power crash dump outranks
        /// unexpected-shutdown evidence.
        /// </summary>
        private static string BuildPowerTransitionSynthesisRecommendation(
            bool hasPowerCrashDump,
            bool hasUnexpectedShutdown,
            bool hasDeviceEvidence)
        {
            const string nextStep = "Next: open Power and Device manager, then compare sleep, hibernate, shutdown, fast startup, firmware, and driver timing around the first transition failure.";
            string spread = hasPowerCrashDump
                ? "Confirms: crash dump analysis points toward a driver or firmware problem during sleep, hibernate, shutdown, or resume."
                : hasUnexpectedShutdown
                    ? "Confirms: Kernel-Power or unexpected-shutdown records appear near sleep, resume, shutdown, or driver evidence."
                    : "Confirms: the same transition pattern repeats near device, driver, firmware, or service records.";
            string deviceHint = hasDeviceEvidence
                ? "Check chipset, GPU, storage, USB, network, Bluetooth, and firmware drivers before broad app repairs."
                : "If it repeats, check chipset, GPU, storage, USB, network, Bluetooth, and firmware drivers involved in power transitions.";
            const string falsifier = "Weakens: the machine fails while fully awake with no sleep/resume/shutdown timing, no Kernel-Power pattern, and no matching power-transition dump clues; then check hardware, storage, memory, or app-specific crashes.";
            return $"{nextStep} {spread} {deviceHint} {falsifier}";
        }

        /// <summary>
        /// Only the "Confirms" sentence varies: direct system failure points at crash or
        /// device-state evidence, otherwise at repeated app or service failures.
        /// </summary>
        private static string BuildDeviceSynthesisRecommendation(bool hasDirectSystemFailure)
        {
            const string nextStep = "Next: open Device manager and inspect the affected device, problem code, driver version, driver date, hardware ID, and recent driver changes.";
            string spread = hasDirectSystemFailure
                ? "Confirms: the same device or driver appears near crash, display, hardware, or device-state evidence."
                : "Confirms: the same device or driver appears near repeated app or service failures.";
            const string falsifier = "Weakens: the device state clears and failures continue without nearby driver or device events; then check storage, memory, app-specific crashes, and updates.";
            return $"{nextStep} {spread} {falsifier}";
        }

        /// <summary>
        /// Adds at most one insight and returns silently when there are no qualifying integrity
        /// signals or no group passes the strength filter. The ordered list is searched again, in
        /// full, for follow-ups and context, so those can come from any category.
        /// </summary>
        private void BuildSystemIntegrityCenteredSynthesisInsight(List<CorrelationTimelineItem> ordered)
        {
            // Keeps items dated no later than CollectedAt and no more than 14 days before it, so
            // future-stamped items and self-diagnostic items are dropped.
            var integritySignals = ordered
                .Where(item => item.Category == "System integrity" &&
                               !IsSelfDiagnosticItem(item) &&
                               item.Time <= CollectedAt &&
                               CollectedAt - item.Time <= TimeSpan.FromDays(14))
                .OrderBy(item => item.Time)
                .ToList();

            if (integritySignals.Count == 0)
            {
                return;
            }

            // Candidate groups need two or more integrity signals or at least one follow-up; a
            // lone signal with nothing after it is not a lead. Ranking runs by follow-up count,
            // then signal count, context count and latest signal time. Example: a group with 3
            // signals and no follow-ups loses to a group with 1 signal and 1 follow-up.
            var group = integritySignals
                .GroupBy(BuildSystemIntegritySignalSignature)
                .Select(group =>
                {
                    // Sorting lets the rest of the method treat index 0 as the first signal and ^1
                    // as the latest one.
                    var signals = group.OrderBy(item => item.Time).ToList();
                    var followUps = BuildSystemIntegrityFollowUps(ordered, signals);
                    var contextSignals = BuildSystemIntegrityContextSignals(ordered, signals);
                    return new SystemIntegritySynthesisCandidate(signals, followUps, contextSignals);
                })
                .Where(item => item.SystemIntegritySignals.Count >= 2 || item.FollowUps.Count >= 1)
                .OrderByDescending(item => item.FollowUps.Count)
                .ThenByDescending(item => item.SystemIntegritySignals.Count)
                .ThenByDescending(item => item.ContextSignals.Count)
                .ThenByDescending(item => item.SystemIntegritySignals[^1].Time)
                .FirstOrDefault();

            if (group == null)
            {
                return;
            }

            var first = group.SystemIntegritySignals[0];
            var last = group.SystemIntegritySignals[^1];
            // The subject text comes from the latest signal in the group, not the first.
            var subject = BuildSystemIntegritySynthesisSubject(last);
            // Sources are counted case-insensitively, so source names differing only in case count
            // once.
            int sourceCount = group.SystemIntegritySignals.Select(item => item.Source).Distinct(StringComparer.OrdinalIgnoreCase).Count();
            // Counts and dates are formatted with the invariant culture and a fixed "dd MMM yyyy
            // HH:mm" pattern, so the story reads the same on any locale.
            string evidencePath = $"Evidence story: Windows reported a runtime, dependency, Windows component-store, or servicing integrity problem that can explain later app, service, installer, update, task, or Windows repair failures. {subject} appeared {group.SystemIntegritySignals.Count.ToString(CultureInfo.InvariantCulture)} times between {first.Time.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture)} and {last.Time.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture)} across {FormatCount(sourceCount, "Windows source")}.";
            if (group.FollowUps.Count > 0)
            {
                // Follow-ups are sorted by time, so the item named as closest is the latest
                // follow-up that was kept.
                evidencePath += $" Later symptoms to compare included {FormatDistinctList(group.FollowUps.Select(item => item.Category), 4)}. Closest follow-up: {group.FollowUps[^1].Title}.";
            }
            if (group.ContextSignals.Count > 0)
            {
                evidencePath += $" Earlier context also included {FormatDistinctList(group.ContextSignals.Select(item => item.Category), 4)}.";
            }

            // The insight is timed at the latest follow-up when one exists, else at the latest
            // signal, and is Critical only if some follow-up is Critical. The evidence line takes
            // the last six items of context, then signals, then follow-ups. It drops blank
            // evidence and case-insensitive duplicates, so fewer than six may show. Score caps:
            // signals 8 each up to 42, follow-ups 12 each up to 48, context 6 each up to 24,
            // sources 6 each up to 18. Example: 2 signals, 1 follow-up, no context and 1 source
            // give 154+16+12+0+6 = 188.
            AddInsight(new CorrelationInsight(
                (group.FollowUps.Count > 0 ? group.FollowUps[^1].Time : last.Time), group.FollowUps.Any(item => item.Severity == "Critical") ? "Critical" : "Warning",
                "Best current lead: system integrity or runtime dependency failure",
                evidencePath,
                string.Join(" | ", group.ContextSignals.Concat(group.SystemIntegritySignals).Concat(group.FollowUps).TakeLast(6).Select(item => item.Evidence).Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase)),
                BuildSystemIntegritySynthesisRecommendation(group),
                (group.FollowUps.Count >= 2 || group.SystemIntegritySignals.Count >= 2 || sourceCount >= 2 ? "Strong lead" : "Possible lead"),
                BuildInsightSteps(BuildSystemIntegritySynthesisSteps(group)),
                BuildSystemIntegritySynthesisLeadReason(group, sourceCount, subject),
                154 + Math.Min(42, group.SystemIntegritySignals.Count * 8) + Math.Min(48, group.FollowUps.Count * 12) + Math.Min(24, group.ContextSignals.Count * 6) + Math.Min(18, sourceCount * 6)));
        }

        /// <summary>
        /// An item qualifies when it is at or after some integrity signal and within its category's
        /// window of that signal. Per timeline signature only the newest copy survives. The rest
        /// are sorted ascending, burst-collapsed, and the newest five kept.
        /// </summary>
        private static List<CorrelationTimelineItem> BuildSystemIntegrityFollowUps(
            List<CorrelationTimelineItem> ordered,
            IReadOnlyList<CorrelationTimelineItem> integritySignals)
        {
            return CollapseBurstDuplicates(ordered
                    .Where(item => !IsSelfDiagnosticItem(item) &&
                                   !IsCurrentStateObservation(item) &&
                                   IsSystemIntegrityFollowUpFailure(item) &&
                                   integritySignals.Any(integrity => item.Time >= integrity.Time && item.Time - integrity.Time <= SystemIntegrityFollowUpWindow(item)))
                    .GroupBy(BuildTimelineItemSignature)
                    .Select(group => group.OrderByDescending(item => item.Time).First())
                    .OrderBy(item => item.Time)
                    .ToList())
                .TakeLast(5)
                .ToList();
        }

        /// <summary>
        /// Mirror of the follow-up search looking backwards: an item qualifies when it is at or
        /// before some signal within its context window, and the newest four are kept after
        /// deduplication and burst collapsing.
        /// </summary>
        private static List<CorrelationTimelineItem> BuildSystemIntegrityContextSignals(
            List<CorrelationTimelineItem> ordered,
            IReadOnlyList<CorrelationTimelineItem> integritySignals)
        {
            return CollapseBurstDuplicates(ordered
                    .Where(item => !IsSelfDiagnosticItem(item) &&
                                   !IsCurrentStateObservation(item) &&
                                   IsSystemIntegrityContextSignal(item) &&
                                   integritySignals.Any(integrity => item.Time <= integrity.Time &&
                                                                     integrity.Time - item.Time <= SystemIntegrityContextWindow(item)))
                    .GroupBy(BuildTimelineItemSignature)
                    .Select(group => group.OrderByDescending(item => item.Time).First())
                    .OrderBy(item => item.Time)
                    .ToList())
                .TakeLast(4)
                .ToList();
        }

        /// <summary>
        /// Several categories also count as context. An item at exactly the same time as an
        /// integrity signal meets both the at-or-after and at-or-before tests, so it can appear as
        /// both follow-up and context.
        /// </summary>
        private static bool IsSystemIntegrityFollowUpFailure(CorrelationTimelineItem item)
        {
            return item.Category is "Application crash" or "Security / policy" or "Account / profile" or "Service failure" or "Device / driver" or "Scheduled task" or "Device Manager" or "Management / COM" or "Trust / certificate" or "Install / uninstall" or "App platform" or "Crash dump" or "Crash / unexpected shutdown" ||
                   IsUpdateFailureItem(item);
        }

        private static bool IsSystemIntegrityContextSignal(CorrelationTimelineItem item)
        {
            return item.Category is "Storage" or "Windows Update" or "Scheduled task" or "Device Manager" or "Install / uninstall" or "Trust / certificate" or "Security / policy" or "Account / profile" or "Management / COM" or "App platform" or "Service failure" or "Device / driver" ||
                   IsUpdateFailureItem(item);
        }

        /// <summary>
        /// Install and update failures get 48 hours, service and scheduled-task failures 24 hours,
        /// and everything else 12 hours. Example: a service failure 20 hours after a signal
        /// qualifies, an application crash 20 hours after does not.
        /// </summary>
        private static TimeSpan SystemIntegrityFollowUpWindow(CorrelationTimelineItem item)
        {
            if (item.Category == "Install / uninstall" || IsUpdateFailureItem(item))
            {
                return TimeSpan.FromHours(48);
            }

            return item.Category is "Service failure" or "Scheduled task"
                ? TimeSpan.FromHours(24)
                : TimeSpan.FromHours(12);
        }

        /// <summary>
        /// Storage, install and update evidence may precede a signal by up to 48 hours; every other
        /// context category by up to 24 hours.
        /// </summary>
        private static TimeSpan SystemIntegrityContextWindow(CorrelationTimelineItem item)
        {
            if (item.Category == "Storage" || item.Category == "Install / uninstall" || IsUpdateFailureItem(item))
            {
                return TimeSpan.FromHours(48);
            }

            return TimeSpan.FromHours(24);
        }

        /// <summary>
        /// Yields steps in story order: up to two latest context items, the first signal, the
        /// latest signal when distinct, then up to three latest follow-ups, so at most seven steps.
        /// </summary>
        private static IEnumerable<(string Label, CorrelationTimelineItem Item)> BuildSystemIntegritySynthesisSteps(
            SystemIntegritySynthesisCandidate candidate)
        {
            foreach (var item in candidate.ContextSignals.TakeLast(2))
            {
                yield return ("Earlier context", item);
            }

            yield return ("First system integrity signal", candidate.SystemIntegritySignals[0]);

            var lastSignal = candidate.SystemIntegritySignals[^1];
            // Compares timeline signatures, not the group signature, so two signals grouped by
            // subject can still both be listed when their timeline signatures differ.
            if (!BuildTimelineItemSignature(lastSignal).Equals(BuildTimelineItemSignature(candidate.SystemIntegritySignals[0]), StringComparison.OrdinalIgnoreCase))
            {
                yield return ("Latest system integrity signal", lastSignal);
            }

            foreach (var item in candidate.FollowUps.TakeLast(3))
            {
                yield return ("Follow-up symptom", item);
            }
        }

        /// <summary>
        /// Starts from a fixed base and appends one sentence per matched condition. Storage is
        /// checked only in context, and crash, service and update checks look only at follow-ups.
        /// Security, trust, account and app-platform checks look at both lists.
        /// </summary>
        private static string BuildSystemIntegritySynthesisRecommendation(SystemIntegritySynthesisCandidate candidate)
        {
            string nextStep = "Open Event logs and Repair Center first. Identify the named runtime, assembly, manifest, package, error code, Windows component-store entry, or repair result. Check pending reboot, recent updates, storage health, and the affected app or package before broad reinstalling.";
            if (candidate.ContextSignals.Any(item => item.Category == "Storage"))
            {
                nextStep += " If storage warnings came first, verify drive health before treating Windows component-store damage as the originating failure.";
            }

            if (candidate.FollowUps.Any(item => item.Category == "Application crash"))
            {
                nextStep += " If an app crashed afterward, compare the app name, faulting file, runtime dependency, and install history.";
            }

            if (candidate.FollowUps.Any(item => item.Category == "Service failure"))
            {
                nextStep += " If services failed afterward, compare the service owner with the runtime, manifest, or package named by the integrity event.";
            }

            if (candidate.FollowUps.Any(IsUpdateFailureItem))
            {
                nextStep += " If updates failed afterward, check Windows component-store health and pending reboot before resetting Windows Update data.";
            }

            if (candidate.FollowUps.Any(item => item.Category == "Security / policy") ||
                candidate.ContextSignals.Any(item => item.Category == "Security / policy"))
            {
                nextStep += " If security or policy events are nearby, check whether a runtime, DLL, script, or package was blocked before repairing the runtime.";
            }

            if (candidate.FollowUps.Any(item => item.Category == "Trust / certificate") ||
                candidate.ContextSignals.Any(item => item.Category == "Trust / certificate"))
            {
                nextStep += " If trust or certificate evidence is nearby, check time sync, certificate chain, package signatures, and revocation reachability before repairing Windows components.";
            }

            if (candidate.FollowUps.Any(item => item.Category == "Account / profile") ||
                candidate.ContextSignals.Any(item => item.Category == "Account / profile"))
            {
                nextStep += " If account or profile evidence is nearby, check profile load, policy application, work account registration, and permissions before repairing Windows components.";
            }

            if (candidate.FollowUps.Any(item => item.Category == "App platform") ||
                candidate.ContextSignals.Any(item => item.Category == "App platform"))
            {
                nextStep += " If app platform evidence is nearby, compare the package, WebView runtime, Store state, and package signatures before repairing broad Windows components.";
            }

            return nextStep;
        }

        /// <summary>
        /// The source clause appears only with two or more distinct sources, and the follow-up
        /// category list is limited to three entries, shorter than the story text's four.
        /// </summary>
        private static string BuildSystemIntegritySynthesisLeadReason(
            SystemIntegritySynthesisCandidate candidate,
            int sourceCount,
            string subject)
        {
            string reason = $"Ranked first because {subject} appeared {candidate.SystemIntegritySignals.Count.ToString(CultureInfo.InvariantCulture)} times";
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
        /// Removes the source-agreement prefix and the "System integrity warning:" label from the
        /// title; when nothing readable remains, the generic label is used.
        /// </summary>
        private static string BuildSystemIntegritySynthesisSubject(CorrelationTimelineItem item)
        {
            string normalized = StripSourceAgreementPrefix(item.Title, "System integrity warning:");
            return !string.IsNullOrWhiteSpace(normalized) ? normalized.Trim() : "System integrity warning";
        }

        /// <summary>
        /// Grouping on the normalized subject lets signals with the same subject text from
        /// different sources or times land in one candidate group.
        /// </summary>
        private static string BuildSystemIntegritySignalSignature(CorrelationTimelineItem item)
        {
            string normalized = BuildSystemIntegritySynthesisSubject(item);
            return string.IsNullOrWhiteSpace(normalized)
                ? BuildTimelineItemSignature(item)
                : NormalizeInsightSignature(normalized);
        }
    }
}
