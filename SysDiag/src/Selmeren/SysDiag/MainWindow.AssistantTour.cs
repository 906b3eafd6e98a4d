/*
 * Runs the assistant's per-page guide and the spotlight tour that walks through a page.
 * GetAssistantPageTourNarrative turns a navigation tag into fixed narrative text, and three
 * factories build fixed-position spots for a page's top, middle and lower bands. Back, Next and
 * Skip move assistantTourStepIndex through activeAssistantTourSteps, redrawing with
 * ShowAssistantTourStep or ending with CompleteAssistantTour. The layout helpers scroll a target
 * into view and wait for its bounds to settle. ApplyAssistantTourSpot then places the highlight,
 * bubble, image and card and rebuilds the dim strips. The counters assistantTourResizeVersion and
 * assistantTourStepRenderVersion let delayed work see that something newer has replaced it.
 */
#pragma warning disable 1591

using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Selmeren.SysDiag {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public sealed partial class MainWindow : global::Microsoft.UI.Xaml.Window, global::Microsoft.UI.Xaml.Markup.IComponentConnector {

        /// <summary>
        /// Builds the narrative for one page from its navigation tag. Matching is an ordinal,
        /// case-sensitive string switch, so a tag must equal a case label exactly. Any other value,
        /// including null, falls through to the default narrative. A new object is built on every
        /// call and nothing is cached.
        /// </summary>
        private static AssistantPageTourNarrative GetAssistantPageTourNarrative(string navigationTag)
        {
            // Each case returns directly, so no case runs into the next one and the order of the
            // cases does not matter.
            switch (navigationTag)
            {
                // The Overview text names other pages by their visible wording rather than by the
                // tags matched in this switch. Renaming a tag therefore does not change this text,
                // and the reverse is also true.
                case "Overview":
                    // Every case passes twelve strings in the same positional order: three groups
                    // of heading, explanation and follow-up advice, then three one-line takeaways.
                    // Keep that order when editing or adding a page, because swapped strings still
                    // compile and would simply show in the wrong place.
                    return new AssistantPageTourNarrative(
                        "Start with the main clue",
                        "Overview is the triage page. Read the attention card first because it names the strongest current clue and the page that can verify it.",
                        "Open the matching page from the clue instead of reading every tab at once. For example: update trouble goes to Windows Update, device trouble goes to Device Manager, and crashes go to Crash dumps.",
                        "Use the health shortcuts",
                        "The top cards are shortcuts to deeper pages. They show update state, storage health, system events, and device health at a glance.",
                        "Look for red, orange, missing, or unknown values. Green means that area has no current warning in this scan.",
                        "Follow recent evidence",
                        "Recent notable events show what Windows complained about most recently. Use them to connect a symptom to the time it started.",
                        "Start with the newest serious item, then open the related page for deeper evidence.",
                        "The attention card is the first place to look.",
                        "Health shortcuts point to deeper pages instead of making you inspect every detail.",
                        "Recent events are the first timeline clue.");
                case "Hardware":
                    return new AssistantPageTourNarrative(
                        "This is the machine identity page",
                        "Hardware gives you the machine baseline first, then keeps CPU and GPU readings live while the page or thermal overlay is open.",
                        "Start with identity and firmware. Open the thermal overlay before a game or full-screen app when temperatures need to stay visible.",
                        "Check firmware and platform security",
                        "BIOS version/date, motherboard, TPM readiness, Secure Boot, and memory profile evidence explain what Windows can safely rely on.",
                        "Old firmware, missing TPM readiness, disabled Secure Boot, or odd RAM speed can change update, security, encryption, virtualization, and crash clues.",
                        "Watch live readings",
                        "The live cards show CPU temperature, clock, load, per-core readings, and per-GPU readings while keeping expanded details usable.",
                        "Use the drop-downs for detail. If a temperature or clock changes under load, keep the overlay open and compare it with the symptom time.",
                        "Processor and motherboard identity explain what this machine is.",
                        "Firmware, TPM, Secure Boot, and memory profile affect what Windows can safely use.",
                        "Live CPU and GPU readings show current pressure.");
                // Case matters here: a tag spelled "GPU" or "gpu" would not match this label and
                // would get the default narrative.
                case "Gpu":
                    return new AssistantPageTourNarrative(
                        "This page is for graphics problems",
                        "The GPU page starts with the adapters Windows is actually using, then keeps live readings separated per device.",
                        "Use this first when display, game, rendering, driver, clock, memory, or temperature problems are part of the story.",
                        "Understand graphics memory",
                        "The memory section separates dedicated VRAM, shared system memory, live memory budget, and the memory family Windows reports.",
                        "If GDDR or HBM type says it is not exposed, Windows did not provide the exact memory technology.",
                        "Watch each GPU separately",
                        "Each live GPU card has its own clock, temperature, load, memory, hotspot, and sensor details so you can tell which adapter is active.",
                        "Open the device details only when needed. Compare the hot or loaded adapter with its driver version and date before calling it a game or hardware fault.",
                        "Adapter name, driver version, driver date, and dedicated memory are the first graphics clues.",
                        "Dedicated memory is not the same as shared memory, and Windows may not reveal exact GDDR generation.",
                        "Live readings show which GPU is working in this moment.");
                case "Storage":
                    return new AssistantPageTourNarrative(
                        "Start with the physical disk",
                        "A disk, live temperature, link speed, partition, volume, drive letter, and file system are different layers. Start with the physical disks before touching layout actions.",
                        "Check health, live temperature, live speed, negotiated link, bus type, media type, and capacity first. If the disk itself looks wrong, every partition and volume on it inherits that risk.",
                        "Then read disk layout",
                        "Use the layout card after you know which physical disk matters. It shows partitions, volumes, free space, drive letters, boot/system flags, and protected areas.",
                        "Use the row names and flags to confirm the exact disk, partition, or volume before opening actions. Scroll the page when lower storage cards are below the window.",
                        "Open actions from the exact row",
                        "Formatting, extending, assigning letters, creating volumes, and changing partition style can affect data or bootability.",
                        "Right-click only the disk, partition, or volume you actually want to change. Read the disabled reason and confirmation text before acting.",
                        "Disk telemetry, partitions, volumes, and drive letters are separate layers.",
                        "Layout rows tell you exactly which disk, partition, or volume you are operating on.",
                        "Actions belong to the selected row, not the whole page.");
                // The "Pcie" tag carries the device-list narrative, which covers problem codes,
                // drivers, services and hardware IDs as well as PCI link data.
                case "Pcie":
                    return new AssistantPageTourNarrative(
                        "Use this for device problems",
                        "Each device row keeps category, driver, service, status, problem code, hardware IDs, and PCI link clues together.",
                        "Use this when hardware is missing, disabled, using the wrong driver, or showing a code like 10, 28, 43, or 45.",
                        "Start with warning and error rows",
                        "Healthy devices have no current warning in this scan. Red or warning rows deserve attention first.",
                        "Problem codes can mean missing driver, failed startup, disabled device, resource conflict, blocked signature, or hardware that disappeared.",
                        "Use details before taking action",
                        "Driver version, service name, hardware IDs, and PCI link data explain what Windows thinks the device is.",
                        "Ask Elara about the problem code before changing drivers; the same number has a specific next-check direction.",
                        "Warnings and errors are the fastest route.",
                        "Device details explain why Windows is unhappy.",
                        "Problem codes should guide the next action.");
                case "Services":
                    return new AssistantPageTourNarrative(
                        "Use this to manage services safely",
                        "Services are background programs. This page shows what they are, whether they are running, how Windows starts them, and which actions fit the current state.",
                        "Use it when an app, update, driver, network, or security feature depends on a service.",
                        "Start with state and startup type",
                        "State tells you what is happening now. Startup type tells you what Windows plans to do after restart.",
                        "A stopped service is not always bad. A disabled service that something needs is more interesting.",
                        "Actions match the current service",
                        "Use start, stop, restart, or startup type changes from the exact service row you are investigating.",
                        "Some services are protected and may refuse changes even when you are administrator.",
                        "State means now; startup type means after reboot.",
                        "Rows show state, startup type, logon account, dependencies, and process ID.",
                        "Service actions should explain what will change.");
                // The tag is "Updates", plural. The narrative's own wording refers to this page as
                // Windows Update.
                case "Updates":
                    return new AssistantPageTourNarrative(
                        "Windows Update has several moving parts",
                        "Updates depend on scans, services, policies, hidden updates, history, pending restart state, and component health.",
                        "Use Scan again first, then read the state cards before downloading, installing, hiding, uninstalling, or changing policy.",
                        "Start with available and pending updates",
                        "Recommended, Optional, Hidden, Installed/removable, History, and Settings are separate tabs. Select rows before using Download, Install, Hide, Unhide, or Uninstall.",
                        "A pending restart, hidden update, paused scan, or disabled policy can change what Windows offers next.",
                        "Use Settings when scans fail",
                        "Settings shows automatic update behavior, policy, scan source, service health, Delivery Optimization, restart rules, and other blockers.",
                        "Result codes are copyable. Use History and Settings to prove the failed layer before running repair actions.",
                        "Available updates are only one part of update health.",
                        "Tabs separate recommended, optional, hidden, installed, history, and settings.",
                        "Repair should target the affected layer.");
                case "Repair":
                    return new AssistantPageTourNarrative(
                        "This is the safe repair area",
                        "Repair actions are for specific symptoms: system files, update components, drivers, caches, storage, networking, or affected settings.",
                        "Read what each repair changes before anything runs.",
                        "Start with the problem category",
                        "Pick the repair group that matches the symptom: updates, system files, networking, drivers, storage, or restore points.",
                        "Running random repairs can waste time or hide the real clue.",
                        "Read the risk label first",
                        "Every repair row says if it needs administrator rights, may restart services, may need reboot, or tries to create a restore point.",
                        "A good repair tool tells you what it can and cannot fix.",
                        "Elevation and health cards show whether repair actions can run.",
                        "Risk labels explain what changes.",
                        "Repair results are evidence, not decoration.");
                case "Security":
                    return new AssistantPageTourNarrative(
                        "Review security posture",
                        "This page checks important Windows security settings like Secure Boot, TPM, BitLocker, Defender, firewall, UAC, Remote Desktop, SMB, and VBS.",
                        "It explains configuration risk. It does not claim to detect every malware infection.",
                        "Use findings as a checklist",
                        "Findings explain why a setting matters and what to check next.",
                        "A critical finding means a protection layer is missing or incomplete. A warning means the setting deserves attention before you rely on the machine.",
                        "Open Actions before changing security",
                        "The Actions tab is where SysDiag can update Defender, change firewall profiles, adjust UAC, manage BitLocker, or open safer Windows settings paths.",
                        "Security changes can lock people out or affect recovery, so every action shows risk and asks for confirmation before changing anything.",
                        "Secure Boot, TPM, Defender, firewall, and BitLocker are summarized first.",
                        "Findings explain risk in plain language.",
                        "The Actions tab is for guarded security changes.");
                case "Network":
                    return new AssistantPageTourNarrative(
                        "Network is several layers",
                        "A network problem can be adapter, IP address, DNS, proxy, firewall, route, port, or local device discovery. This page separates them.",
                        "Use the tabs to move layer by layer instead of treating every network issue like a Wi-Fi problem.",
                        "Start with adapter and IP basics",
                        "Open Adapters, select the active adapter, then check link state, IPv4 address, gateway, DNS servers, and whether Windows thinks it is up.",
                        "If the adapter has no good IP address or gateway, DNS and websites cannot work correctly.",
                        "Use repair tools by layer",
                        "Network repair buttons target specific layers: DNS cache, DHCP leases, system proxy, Winsock, TCP/IP, and firewall state.",
                        "Only run the repair that matches the affected layer. If the minimum window hides lower results or buttons, scroll the page instead of guessing.",
                        "Adapter, IP, DNS, proxy, firewall, routes, ports, and local devices are separated.",
                        "The first clue is the IP/gateway/DNS state.",
                        "Repair buttons should match the affected layer.");
                case "Performance":
                    return new AssistantPageTourNarrative(
                        "This page watches the machine live",
                        "Performance is about what is happening right now: CPU, memory, disk, network, packet loss, GPU, and top processes.",
                        "Use it while the computer feels slow. Open the performance overlay before a game or full-screen app so the current bottleneck stays visible.",
                        "Start with pressure cards",
                        "The top cards tell you which resource is under stress. Green means responsive, warning colors mean that resource deserves the next click.",
                        "Open the matching tab for detail: processes for CPU, Disk for latency, Network for throughput or loss, and GPU for graphics pressure. Scroll down when the trace card or findings are below the window.",
                        "Use overlay, then trace when needed",
                        "The overlay is for live testing while gaming. Trace recorder is for repeatable slowdowns where you need evidence saved for later.",
                        "Pick a trace profile, start recording, reproduce the slowdown, then stop and save.",
                        "Live cards show current pressure.",
                        "Detail tabs show who or what is using resources.",
                        "Overlay first for gaming, trace recording for deeper performance evidence.");
                case "Power":
                    return new AssistantPageTourNarrative(
                        "This page explains sleep and battery behavior",
                        "Power problems can involve battery health, power plans, sleep states, wake timers, power requests, or recent shutdown events.",
                        "Use it when the laptop drains fast, wakes by itself, refuses sleep, or shuts down unexpectedly.",
                        "Start with battery and sleep support",
                        "Battery health tells you capacity loss. Sleep support tells you what power modes this machine can use.",
                        "A missing sleep mode can be normal for the hardware, not necessarily a bug.",
                        "Find what kept the machine awake",
                        "Wake timers, power requests, and last-wake data show what blocked sleep or woke the computer.",
                        "Recent power events help connect the symptom to time.",
                        "Battery, sleep support, and plan state come first.",
                        "Wake blockers explain sleep problems.",
                        "Events show when power trouble happened.");
                case "Startup":
                    return new AssistantPageTourNarrative(
                        "This page explains what launches with Windows",
                        "Startup items can come from app startup locations, Startup folders, scheduled tasks, automatic services, and other autostart locations.",
                        "Use it when sign-in is slow or apps keep opening by themselves.",
                        "Start with impact and missing entries",
                        "Items with high impact or missing paths are good first suspects.",
                        "A missing startup entry may do nothing useful but still slow down sign-in.",
                        "Separate apps, tasks, and services",
                        "Not every startup item is an app. Scheduled tasks and services can run without a visible window.",
                        "Disable choices should explain what will stop launching.",
                        "Startup apps, tasks, services, and missing paths are grouped.",
                        "Impact helps you sort the noisy list.",
                        "Disable actions should be reversible.");
                // Crash-dump guidance is keyed by "Dumps", while the Overview narrative refers to
                // this page as Crash dumps.
                case "Dumps":
                    return new AssistantPageTourNarrative(
                        "Crash dumps are crash evidence",
                        "After an app crash or blue screen, Windows can write a dump file with the code, faulting file, process, and crash context.",
                        "Use Refresh to list dumps, select a dump row, then copy the report or run the built-in local analyzer when quick facts are not enough.",
                        "Start with code plus faulting file",
                        "The stop code tells the crash type. The faulting file tells which Windows, driver, app, or hardware path was involved.",
                        "Click stop codes, exception codes, bucket IDs, and faulting file names to copy them. Ask Elara about them together, then compare crash time with events, drivers, updates, and storage warnings.",
                        "Use deep analysis when needed",
                        "Deep analysis can show process, reported driver or app, bucket ID, and key crash clues without requiring a separate crash analysis tool.",
                        "Treat the result as evidence. A named driver or faulting file is a lead to verify, not a verdict by itself.",
                        "Stop code, faulting file, and crash time are the first clues.",
                        "Reported driver is a lead, not a verdict.",
                        "Deep analysis adds local dump evidence.");
                case "Events":
                    return new AssistantPageTourNarrative(
                        "Event logs are Windows' timeline",
                        "Windows records warnings, errors, crashes, service failures, update events, storage issues, and driver messages over time.",
                        "Use this page to understand what happened before and after a symptom.",
                        "Start near the failure time",
                        "The most useful event can be just before the crash, failed update, or service problem.",
                        "Repeated errors matter more than one random warning.",
                        "Use provider, event ID, and codes",
                        "Provider tells who reported it. Event ID tells which kind of message it is. Result and exception codes identify the failure layer to verify.",
                        "Click event IDs, result codes, and exception codes when you need to copy them without retyping.",
                        "Time order matters most.",
                        "Provider, event ID, and codes identify the source.",
                        "Search and filters help remove noise.");
                case "Timeline":
                    return new AssistantPageTourNarrative(
                        "This page connects clues across Windows",
                        "The timeline compares crashes, updates, installs, storage warnings, services, devices, and Reliability Monitor records.",
                        "Use the top lead first, then read the evidence chain and source rows to prove or reject the lead.",
                        "Start with the lead",
                        "The top lead is the best current hypothesis, ranked by severity, timing, and repeated evidence.",
                        "Read the lead title, reason, connected signals, and investigation path before jumping into source rows.",
                        "Use confidence and evidence",
                        "The evidence cards group repeated patterns. The timeline rows show the source order: what happened before the crash, update failure, service break, or storage warning.",
                        "Expand rows when you need exact source records. Then open the related page to confirm the lead.",
                        "Lead first, evidence second.",
                        "Evidence cards explain why the lead was ranked.",
                        "Timeline rows give the source order.");
                case "Reliability":
                    return new AssistantPageTourNarrative(
                        "Reliability shows stability over time",
                        "This page tracks app crashes, Windows crashes, failed updates, hardware errors, and install failures.",
                        "Use Refresh reliability first, then read the score cards and triage banner before searching records.",
                        "Use findings to group the pattern",
                        "The findings list turns many reliability records into a smaller set of problem categories. Scroll it when there are more findings than the card can show.",
                        "Repeated categories matter because they show what keeps failing instead of making you chase one random crash.",
                        "Use records for detail",
                        "The records list lets you search and filter grouped entries by app, source, category, message, and time.",
                        "Use grouped counts to spot repeats, expand source records for evidence, and click copyable codes instead of manually typing them.",
                        "Trend first, individual record second.",
                        "Repeated categories are more useful than one random failure.",
                        "Grouped records connect reliability to updates and drivers.");
                case "Support":
                    return new AssistantPageTourNarrative(
                        "This page creates a shareable evidence package",
                        "Support bundles collect useful diagnostic files so someone else can review the machine without remote access.",
                        "Use privacy options before sharing anything outside your own device.",
                        "Start with what will be included",
                        "A good support ZIP should include enough evidence to help, but not more private data than needed.",
                        "Review sections before exporting.",
                        "Use redaction and optional sections",
                        "Redaction removes or reduces identity details. Optional sections should be chosen based on who receives the bundle.",
                        "The goal is useful, local-first sharing.",
                        "Bundle contents should be visible before export.",
                        "Privacy controls matter.",
                        "Export is for sharing evidence safely.");
                case "Remote":
                    return new AssistantPageTourNarrative(
                        "Remote diagnostics is local-first",
                        "This page creates a portable diagnostic package for another PC, then inspects the returned ZIP here.",
                        "Nothing is uploaded automatically. The other person controls whether they send the bundle back.",
                        "Start by creating a fresh diagnostic package",
                        "Create a fresh package from the current app before sending it to the other PC.",
                        "Old packages can miss newer sections, so refresh the package when the app changes.",
                        "Inspect the returned bundle",
                        "SysDiag checks whether expected sections are present and shows the key summaries.",
                        "Missing sections mean the remote diagnostic could not gather something or was from an older package.",
                        "Create package, run on other PC, inspect returned ZIP.",
                        "Fresh diagnostic packages avoid version mismatch.",
                        "Missing sections explain collection gaps.");
                case "Plugins":
                    return new AssistantPageTourNarrative(
                        "Custom checks are optional",
                        "Trusted custom checks can add extra diagnostics without changing the main app. SysDiag flags missing names, duplicate check IDs, disabled checks, and missing run actions before a check can run.",
                        "Use this for specialized diagnostics only when you know where the check came from.",
                        "Start with trust and risk",
                        "Before running a custom check, read what it runs, why it runs, and whether it is read-only or risky.",
                        "Unknown scripts should not be treated as safe.",
                        "Review setup and output",
                        "Setup issues, timeouts, and visible run details prevent custom checks from becoming hidden black boxes.",
                        "Good custom checks explain themselves.",
                        "Custom checks should be transparent.",
                        "Risk labels tell the user what kind of check may run.",
                        "Output should be easy to inspect.");
                // About has its own tour narrative here, separate from the fixed ownership and
                // risk notice that OpenAssistantPanel shows when no page guide is found.
                case "About":
                    return new AssistantPageTourNarrative(
                        "This page explains the product boundary",
                        "About is where SysDiag tells the user what the app is, who owns the build, what rights apply, and what the diagnostic limits are.",
                        "That matters for a commercial tool because users should not have to guess what is local, licensed, or advisory.",
                        "Start with ownership and version",
                        "The first card identifies the product and build context.",
                        "Use it when checking whether a support bundle, remote package, or installed copy is the expected SysDiag build.",
                        "Read rights and limits",
                        "The license and risk cards explain what the user can rely on and what still needs careful interpretation.",
                        "Diagnostic evidence can point strongly in a direction, but it should not pretend to be a warranty or a hardware verdict by itself.",
                        "Product identity comes first.",
                        "License and rights belong where the user can find them.",
                        "Risk wording keeps diagnostic advice honest.");
                // Reached for any tag without a case, so a page added to navigation still gets a
                // tour narrative, though only a generic one about summary, evidence and actions.
                // Add a case to give the page its own text.
                default:
                    return new AssistantPageTourNarrative(
                        "This page has its own guide",
                        "Elara explains one page at a time so the app does not become one giant tour.",
                        "Start with the top summary, then move into the detailed list or action area.",
                        "Start with the summary",
                        "The top section tells you whether this scan found anything that needs attention.",
                        "If it looks normal, the issue may be somewhere else.",
                        "Use details and actions carefully",
                        "Detailed rows explain the evidence. Actions should only run when the explanation matches the symptom.",
                        "When in doubt, read first and change later.",
                        "The top section gives direction.",
                        "The middle section gives evidence.",
                        "The lower/action area is where changes need care.");
            }
        }

        /// <summary>
        /// Builds a spot for the upper band of a page. Every number is a fixed literal, not a value
        /// measured from the live layout, so the spot only lines up with a target when the page is
        /// laid out the way these numbers assume. Only the title and label vary per call.
        /// AssistantTourImageWidth and the literal 300 are shared by all three factories.
        /// </summary>
        private static AssistantTourSpot CreateAssistantTourTopSpot(string title, string label)
        {
            return new AssistantTourSpot(
                286,
                116,
                1154,
                170,
                1030,
                140,
                title,
                label,
                0, 0, 0, 0, 1010, 280,
                AssistantTourImageWidth,
                300,
                600);
        }

        private static AssistantTourSpot CreateAssistantTourMiddleSpot(string title, string label)
        {
            // This factory shares the first, third and fifth numbers and the trailing image width
            // and 300 with the top spot. Only the second, fourth, sixth, fourteenth and final
            // numbers change: 285, 285, 270, 410 and 110 here, against 116, 170, 140, 280 and 600
            // in the top factory. Those values are all that tell the middle band from the top one.
            return new AssistantTourSpot(
                286,
                285,
                1154,
                285,
                1030,
                270,
                title,
                label,
                0, 0, 0, 0, 1010, 410,
                AssistantTourImageWidth,
                300,
                110);
        }

        private static AssistantTourSpot CreateAssistantTourLowerSpot(string title, string label)
        {
            // Same shape as the other two factories, with 560, 250, 510, 210 and 130 in the
            // varying positions. The shared values are repeated literals rather than constants, so
            // changing one means editing all three factories.
            return new AssistantTourSpot(
                286,
                560,
                1154,
                250,
                1030,
                510,
                title,
                label,
                0, 0, 0, 0, 1010, 210,
                AssistantTourImageWidth,
                300,
                130);
        }

        /// <summary>
        /// Steps back one tour step. Index 0 is the floor, so pressing Back on the first step does
        /// nothing instead of ending or wrapping the tour.
        /// </summary>
        private void AssistantTourBackButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (assistantTourStepIndex == 0)
            {
                return;
            }

            // The index is decremented before the redraw, so ShowAssistantTourStep runs after the
            // index already holds the earlier step.
            assistantTourStepIndex--;
            ShowAssistantTourStep();
        }

        /// <summary>
        /// Redraws the current step after the overlay is resized, but only while the overlay is
        /// visible and the index points at a real step. Otherwise resize events are ignored.
        /// </summary>
        private void AssistantTourOverlay_SizeChanged(object sender, global::Microsoft.UI.Xaml.SizeChangedEventArgs e)
        {
            if (AssistantTourOverlay.Visibility == Visibility.Visible &&
                activeAssistantTourSteps.Count > 0 &&
                assistantTourStepIndex >= 0 &&
                assistantTourStepIndex < activeAssistantTourSteps.Count)
            {
                // Each size change bumps the version and starts a delayed redraw carrying that
                // number, which collapses a burst of resizes into one redraw. Example: three
                // events 50 ms apart produce versions 5, 6 and 7. After their 160 ms waits, the
                // tasks holding 5 and 6 see the counter at 7 and return, so only one redraw
                // happens. The task is assigned to the discard, so nothing awaits it.
                int resizeVersion = ++assistantTourResizeVersion;
                _ = RepositionAssistantTourAfterResizeAsync(resizeVersion);
            }
        }

        /// <summary>
        /// The 160 ms wait gives a burst of resize events time to end before the step is redrawn.
        /// </summary>
        private async System.Threading.Tasks.Task RepositionAssistantTourAfterResizeAsync(int resizeVersion)
        {
            await System.Threading.Tasks.Task.Delay(160);
            // Everything is checked again after the wait. During it a newer resize may have
            // arrived, the tour may have closed, or the step list may have changed and left the
            // index out of range.
            if (resizeVersion != assistantTourResizeVersion ||
                AssistantTourOverlay.Visibility != Visibility.Visible ||
                activeAssistantTourSteps.Count == 0 ||
                assistantTourStepIndex < 0 ||
                assistantTourStepIndex >= activeAssistantTourSteps.Count)
            {
                return;
            }

            ShowAssistantTourStep();
        }

        /// <summary>
        /// Advances the tour or finishes it. On the last step the same button completes the tour
        /// instead of moving past the end. With an empty step list, Count - 1 is -1, so any
        /// non-negative index passes the test and the tour is completed rather than indexing into
        /// an empty list.
        /// </summary>
        private void AssistantTourNextButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (assistantTourStepIndex >= activeAssistantTourSteps.Count - 1)
            {
                CompleteAssistantTour(true);
                return;
            }

            assistantTourStepIndex++;
            ShowAssistantTourStep();
        }

        /// <summary>
        /// Skipping passes the same argument to CompleteAssistantTour as finishing from the last
        /// step, so both exits end the tour the same way.
        /// </summary>
        private void AssistantTourSkipButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            CompleteAssistantTour(true);
        }

        private void AssistantButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            OpenAssistantPanel();
        }

        /// <summary>
        /// Both Click and Tapped open the panel. Marking the tap as handled stops it from routing
        /// on to parent elements. If both events fire, OpenAssistantPanel simply runs a second time
        /// with the same inputs.
        /// </summary>
        private void AssistantButton_Tapped(object sender, global::Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            e.Handled = true;
            OpenAssistantPanel();
        }

        /// <summary>
        /// Shows the assistant panel with text for the current page, and TryGetCurrentPageGuide
        /// chooses between two outcomes. When a guide is found, the heading is the guide title plus
        /// " guide" and the pose comes from the guide. The body is the guide's message and hint
        /// followed by a fixed prompt about the Page guide button. When no guide is found, the
        /// panel shows a fixed ownership and risk notice with the calm pose.
        /// </summary>
        private void OpenAssistantPanel()
        {
            // The panel is made visible before any text is chosen, so it opens on the no-guide
            // path too.
            AssistantPanel.Visibility = Visibility.Visible;

            if (!TryGetCurrentPageGuide(out AssistantTourStep guide))
            {
                AssistantReplyTitle.Text = "About SysDiag";
                SetAssistantPanelPose(AssistantPoseCalm);
                // Shown whenever TryGetCurrentPageGuide returns false, whatever page is currently
                // open.
                SetCopyableDiagnosticText(AssistantReplyText, Explain(
                    "This page is the project ownership, rights, and risk notice.",
                    "It does not need a visual page guide. The important part is that SysDiag identifies Jordan Vale as the owner, reserves rights, and tells users that system changes are used at their own risk."));
                return;
            }

            // Example: a guide titled "Storage" produces the heading "Storage guide".
            AssistantReplyTitle.Text = guide.Title + " guide";
            SetAssistantPanelPose(guide.PoseFile);
            SetCopyableDiagnosticText(AssistantReplyText, Explain(
                guide.Message,
                guide.Hint,
                "Press Page guide to highlight how to operate this tab step by step, or ask me a question in your own words."));
        }

        /// <summary>
        /// Only the panel is collapsed. A tour overlay that is running is left as it is.
        /// </summary>
        private void AssistantClosePanel_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            AssistantPanel.Visibility = Visibility.Collapsed;
        }

        // Tag-keyed page guide: replays the operator walkthrough for the page the user is
        // currently looking at.
        private void AssistantTourRestartButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // The panel closes before the check, so pressing the button hides it even when the
            // current page has no tour.
            AssistantPanel.Visibility = Visibility.Collapsed;
            // The current tag is read twice, once for the check and once for the start, on the
            // same synchronous path.
            if (!HasAssistantTourForPage(GetCurrentNavigationTag()))
            {
                return;
            }

            StartAssistantTour(GetCurrentNavigationTag());
        }

        /// <summary>
        /// Navigates to the Overview page and then replaces the assistant reply with a description
        /// of it. The text is set after the navigation call, so anything that call writes to the
        /// reply is overwritten.
        /// </summary>
        private void AssistantOpenOverviewButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            SelectNavigationItem("Overview");
            AssistantReplyTitle.Text = "Overview opened";
            SetAssistantPanelPose(AssistantPoseWelcome);
            SetCopyableDiagnosticText(AssistantReplyText, Explain(
                "This is the main diagnostic board.",
                "It pulls the most important signals into one place so you can decide where to investigate first. Think of it as triage: update health, hardware identity, storage, PCI/device health, security state, and recent errors all point toward deeper pages."));
        }

        /// <summary>
        /// Lays four dim rectangles around the highlighted target so that everything except the
        /// target is shaded. The hole is the target rectangle clamped to the overlay's actual size.
        /// The top and bottom strips span the full width, while the left and right strips only span
        /// the hole's height. Example: an overlay of 1200 by 800 and a target at 300,100 sized 400
        /// by 200 give a hole from 300 to 700 across and 100 to 300 down. The strips are then top
        /// 0,0,1200x100; left 0,100,300x200; right 700,100,500x200; bottom 0,300,1200x500.
        /// </summary>
        private void UpdateAssistantTourDimming(AssistantTourSpot spot)
        {
            double viewportWidth = AssistantTourOverlay.ActualWidth;
            double viewportHeight = AssistantTourOverlay.ActualHeight;
            // Before the overlay has been measured its actual size is 0, so the method returns and
            // leaves the previous rectangles as they were.
            if (viewportWidth <= 0 || viewportHeight <= 0)
            {
                return;
            }

            // Clamping keeps a target that sits partly off screen from producing strips outside
            // the overlay. Example: a target at left -50 gives holeLeft 0, so the left strip has
            // zero width.
            double holeLeft = Math.Clamp(spot.TargetLeft, 0, viewportWidth);
            double holeTop = Math.Clamp(spot.TargetTop, 0, viewportHeight);
            double holeRight = Math.Clamp(spot.TargetLeft + spot.TargetWidth, 0, viewportWidth);
            double holeBottom = Math.Clamp(spot.TargetTop + spot.TargetHeight, 0, viewportHeight);

            SetCanvasRect(
                AssistantTourDimTop,
                0,
                0,
                viewportWidth,
                holeTop);
            // Math.Max keeps these sizes at zero or above when clamping leaves the hole empty or
            // inverted.
            SetCanvasRect(
                AssistantTourDimLeft,
                0,
                holeTop,
                holeLeft,
                Math.Max(0, holeBottom - holeTop));
            SetCanvasRect(
                AssistantTourDimRight,
                holeRight,
                holeTop,
                Math.Max(0, viewportWidth - holeRight),
                Math.Max(0, holeBottom - holeTop));
            SetCanvasRect(
                AssistantTourDimBottom,
                0,
                holeBottom,
                viewportWidth,
                Math.Max(0, viewportHeight - holeBottom));
        }

        /// <summary>
        /// Sets an element's size and places it through the Canvas attached properties. The
        /// position only takes effect when the element's parent is a Canvas.
        /// </summary>
        private static void SetCanvasRect(FrameworkElement element, double left, double top, double width, double height)
        {
            element.Width = width;
            element.Height = height;
            Canvas.SetLeft(element, left);
            Canvas.SetTop(element, top);
        }

        /// <summary>
        /// Tests two axis-aligned rectangles, each given as left, top, width and height, for
        /// overlap. The comparisons are strict, so rectangles that only share an edge do not count.
        /// Example: A at left 0 with width 100 and B at left 100: 0 &lt; 200 holds but 100 &gt; 100
        /// fails, so the result is false.
        /// </summary>
        private static bool RectanglesOverlap(
            double leftA,
            double topA,
            double widthA,
            double heightA,
            double leftB,
            double topB,
            double widthB,
            double heightB)
        {
            return leftA < leftB + widthB &&
                   leftA + widthA > leftB &&
                   topA < topB + heightB &&
                   topA + heightA > topB;
        }

        /// <summary>
        /// Scrolls a tour target into view before its step is drawn, and returns at once for a null
        /// target. The element whose bounds are used comes from GetAssistantTourBoundsTarget.
        /// Layout is forced on it first so that ActualWidth and ActualHeight are current.
        /// </summary>
        private async System.Threading.Tasks.Task BringAssistantTourTargetIntoViewAsync(FrameworkElement target)
        {
            if (target is null)
            {
                return;
            }

            try
            {
                FrameworkElement boundsTarget = GetAssistantTourBoundsTarget(target);
                boundsTarget.UpdateLayout();
                // Width is at least 1, and height stays between 1 and 520, so for a tall target
                // only its top 520 units are brought into view. Example: an element 900 high gives
                // a TargetRect of height 520.
                double targetWidth = Math.Max(1, boundsTarget.ActualWidth);
                double targetHeight = Math.Max(1, Math.Min(boundsTarget.ActualHeight, 520));
                // Animation is off, and the target is placed centred horizontally and 18 percent
                // of the way down the viewport.
                boundsTarget.StartBringIntoView(new global::Microsoft.UI.Xaml.BringIntoViewOptions
                {
                    AnimationDesired = false,
                    HorizontalAlignmentRatio = 0.5,
                    VerticalAlignmentRatio = 0.18,
                    TargetRect = new global::Windows.Foundation.Rect(0, 0, targetWidth, targetHeight)
                });
                // StartBringIntoView returns no task to await, so a fixed 320 ms wait gives the
                // scroller time to move before layout is refreshed at the new position.
                await System.Threading.Tasks.Task.Delay(320);
                boundsTarget.UpdateLayout();
                AssistantTourOverlay.UpdateLayout();
            }
            catch
            {
                // A target can disappear when route/page visibility changes during a tour.
                await System.Threading.Tasks.Task.Delay(80);
            }
        }

        /// <summary>
        /// Waits until the target's on-screen bounds stop moving. It samples the bounds up to four
        /// times, waiting 90 ms before the first sample and 55 ms before each later one. It returns
        /// once two successful samples in a row differ by less than 1 in every value. The earliest
        /// stable exit comes after the second sample, at about 145 ms. Otherwise the loop ends
        /// after about 255 ms.
        /// </summary>
        private async System.Threading.Tasks.Task SettleAssistantTourTargetLayoutAsync(FrameworkElement? target, int renderVersion)
        {
            // Without a target there is nothing to track, so a short wait and one overlay layout
            // pass take the place of the settle loop.
            if (target is null)
            {
                await System.Threading.Tasks.Task.Delay(80);
                AssistantTourOverlay.UpdateLayout();
                return;
            }

            // NaN marks that no sample has been taken yet. The IsNaN test below means the first
            // successful sample always counts as still moving.
            double previousLeft = double.NaN;
            double previousTop = double.NaN;
            double previousWidth = double.NaN;
            double previousHeight = double.NaN;
            for (int attempt = 0; attempt < 4; attempt++)
            {
                // Stops as soon as a newer step render has started or the overlay has been hidden,
                // so an old settle loop does no more work for a step that is no longer shown.
                if (renderVersion != assistantTourStepRenderVersion ||
                    AssistantTourOverlay.Visibility != Visibility.Visible)
                {
                    return;
                }

                await System.Threading.Tasks.Task.Delay(attempt == 0 ? 90 : 55);
                // Layout is forced on the target, its bounds element and the overlay, so the
                // bounds read next reflect the current state rather than an earlier pass.
                target.UpdateLayout();
                GetAssistantTourBoundsTarget(target).UpdateLayout();
                AssistantTourOverlay.UpdateLayout();

                if (!TryGetAssistantTourTargetBounds(
                    target,
                    out double currentLeft,
                    out double currentTop,
                    out double currentWidth,
                    out double currentHeight))
                {
                    // A failed read skips to the next attempt without replacing the previous
                    // sample, so the next success is compared with the last good one.
                    continue;
                }

                // Stability test: all four values moved by less than 1. Example: a top of 212.4
                // and then 212.9 differs by 0.5, so the loop returns. A top of 212 and then 240
                // differs by 28, so the new sample is stored and the loop tries again.
                if (!double.IsNaN(previousLeft) &&
                    Math.Abs(currentLeft - previousLeft) < 1 &&
                    Math.Abs(currentTop - previousTop) < 1 &&
                    Math.Abs(currentWidth - previousWidth) < 1 &&
                    Math.Abs(currentHeight - previousHeight) < 1)
                {
                    return;
                }

                previousLeft = currentLeft;
                previousTop = currentTop;
                previousWidth = currentWidth;
                previousHeight = currentHeight;
            }
        }

        /// <summary>
        /// Draws the current step from its resolved spot: the highlight box, bubble, texts, pointer
        /// line, image, card and dim strips. ResolveAssistantTourSpot supplies every position, so
        /// the step itself is only passed on to it.
        /// </summary>
        private void ApplyAssistantTourSpot(AssistantTourStep step)
        {
            AssistantTourSpot spot = ResolveAssistantTourSpot(step);
            AssistantTourTargetHighlight.Width = spot.TargetWidth;
            AssistantTourTargetHighlight.Height = spot.TargetHeight;
            Canvas.SetLeft(AssistantTourTargetHighlight, spot.TargetLeft);
            Canvas.SetTop(AssistantTourTargetHighlight, spot.TargetTop);

            Canvas.SetLeft(AssistantTourTargetBubble, spot.BubbleLeft);
            Canvas.SetTop(AssistantTourTargetBubble, spot.BubbleTop);

            AssistantTourTargetTitle.Text = spot.TargetTitle;
            AssistantTourTargetText.Text = spot.TargetLabel;

            AssistantTourPointerLine.X1 = spot.LineStartX;
            AssistantTourPointerLine.Y1 = spot.LineStartY;
            AssistantTourPointerLine.X2 = spot.LineEndX;
            AssistantTourPointerLine.Y2 = spot.LineEndY;
            // The pointer line's endpoints are written, but this method collapses the line every
            // time, so it never shows the line.
            AssistantTourPointerLine.Visibility = Visibility.Collapsed;

            AssistantTourImage.Width = spot.ImageWidth;
            Canvas.SetLeft(AssistantTourImage, spot.ImageLeft);
            Canvas.SetTop(AssistantTourImage, spot.ImageTop);
            // Facing is updated from the same spot once the image has its new width and position.
            UpdateAssistantTourImageFacing(spot);
            Canvas.SetLeft(AssistantTourCard, spot.CardLeft);
            Canvas.SetTop(AssistantTourCard, spot.CardTop);
            // The dim strips use the spot's target rectangle, so they are rebuilt here to keep the
            // hole matching the highlight placed above.
            UpdateAssistantTourDimming(spot);
            // Runs last, after every element has its new position and text.
            ShowAssistantTourResolvedDecorations();
        }
    }
}

#pragma warning restore 1591
