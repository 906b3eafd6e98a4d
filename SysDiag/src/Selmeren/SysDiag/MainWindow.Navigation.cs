using Microsoft.UI.Composition;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using LanmeRix;
using Vortice.DXGI;
using Windows.ApplicationModel.DataTransfer;
using Windows.Security.Cryptography;
using Windows.Security.Credentials.UI;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.System.RemoteSystems;
using Windows.UI.Core;
using WinRT.Interop;
using Windows.Graphics;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    private void ConfigureWindow()
    {
        var windowHandle = WindowNative.GetWindowHandle(this);
        var windowId = Win32Interop.GetWindowIdFromWindow(windowHandle);
        var appWindow = AppWindow.GetFromWindowId(windowId);
        InstallMinimumWindowSizeHandler(windowHandle, appWindow);
        appWindow.Closing += MainAppWindow_Closing;
        ApplyWindowIcon(appWindow);

        var displayArea = DisplayArea.GetFromWindowId(windowId, DisplayAreaFallback.Primary);
        var workArea = displayArea.WorkArea;
        var initialSize = GetInitialWindowSize(windowHandle, workArea);
        appWindow.Resize(initialSize);

        var left = workArea.X + Math.Max(0, (workArea.Width - initialSize.Width) / 2);
        var top = workArea.Y + Math.Max(0, (workArea.Height - initialSize.Height) / 2);
        appWindow.Move(new PointInt32(left, top));
    }

    private static void ApplyWindowIcon(AppWindow appWindow)
    {
        try
        {
            var iconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.ico");
            if (File.Exists(iconPath))
            {
                appWindow.SetIcon(iconPath);
            }
        }
        catch (Exception iconException)
        {
            App.LogException("ApplyWindowIcon", iconException);
        }
    }

    private async void RootGrid_Loaded(object sender, RoutedEventArgs e)
    {
        if (hasLoaded)
        {
            return;
        }

        hasLoaded = true;

        if (!await EnsureLicenseAcceptedAsync())
        {
            Microsoft.UI.Xaml.Application.Current.Exit();
            return;
        }

        await RunStartupLoadAsync();
        if (isWindowClosing)
        {
            return;
        }
        ApplyStartPageArgument();
        StartTemperatureMonitoringAsync();
        StartStorageLiveSampling();
        StartPerformanceLiveSampling();
        StartBackgroundTabPreload();
        await ShowAssistantTourIfNeededAsync();
    }

    private async Task RunStartupLoadAsync()
    {
        var loadingStarted = DateTime.Now;
        LoadingOverlay.Visibility = Visibility.Visible;
        RefreshButton.IsEnabled = false;
        ScanStatusText.Text = "Scanning";
        ScanStatusDot.Fill = WarningBrush;

        try
        {
            await ReportStartupProgressAsync(4, "Starting diagnostics...", "Preparing core diagnostics and local data sources.");
            await LoadDataAsync(updateLoadingProgress: true);
            await ReportStartupProgressAsync(92, "Preparing interface...", "Finishing the diagnostics workspace.");
            await ReportStartupProgressAsync(100, "Overview ready", "The overview is ready.");
            if (!hasShownStartupSplash)
            {
                var elapsed = DateTime.Now - loadingStarted;
                var minimumDisplayTime = TimeSpan.FromMilliseconds(1400);
                if (elapsed < minimumDisplayTime)
                {
                    await Task.Delay(minimumDisplayTime - elapsed);
                }

                hasShownStartupSplash = true;
            }
        }
        finally
        {
            if (!isWindowClosing)
            {
                LoadingOverlay.Visibility = Visibility.Collapsed;
                RefreshButton.IsEnabled = true;
            }
        }
    }

    private void AssistantSendButton_Click(object sender, RoutedEventArgs e)
    {
        var question = AssistantQuestionBox.Text.Trim();
        if (question.Length == 0)
        {
            AssistantReplyTitle.Text = "Ask me anything in SysDiag";
            SetAssistantPanelPose(AssistantPoseWave);
            SetCopyableDiagnosticText(AssistantReplyText, Explain(
                "Ask me what a code, event, faulting file, or page means, and I will translate it into plain language.",
                "Examples: \"0xc0000005 ntdll.dll\", \"0xe0434352 KERNELBASE.dll\", \"Kernel-Power event 41\", \"WHEA event 18\", or \"why would Windows Update fail?\""));
            return;
        }

        var answer = BuildAssistantAnswer(question);
        SetAssistantPanelPose(answer.PoseFile);
        AssistantReplyTitle.Text = answer.Title;
        SetCopyableDiagnosticText(AssistantReplyText, answer.Message);

        if (!string.IsNullOrWhiteSpace(answer.NavigationTag))
        {
            SelectNavigationItem(answer.NavigationTag);
        }
    }

    private AssistantAnswer BuildAssistantAnswer(string question)
    {
        var diagnosticExplanations = LanmeRix.Assistant.DiagnosticKnowledgeBase.ExplainText(question);
        if (diagnosticExplanations.Count > 0)
        {
            return BuildDiagnosticCodeAnswer(diagnosticExplanations);
        }

        var lowered = question.ToLowerInvariant();
        if (lowered.Contains("this page") || lowered.Contains("current page") || lowered.Contains("page guide") || lowered.Equals("guide", StringComparison.OrdinalIgnoreCase))
        {
            return BuildPageGuideAnswer(GetCurrentNavigationTag());
        }

        if (lowered.Contains("performance") || lowered.Contains("slow") || lowered.Contains("lag") || lowered.Contains("trace") || lowered.Contains("wpr"))
        {
            return BuildPageGuideAnswer("Performance");
        }

        if (lowered.Contains("power") || lowered.Contains("battery") || lowered.Contains("sleep") || lowered.Contains("wake"))
        {
            return BuildPageGuideAnswer("Power");
        }

        if (lowered.Contains("startup") || lowered.Contains("autostart") || lowered.Contains("scheduled task") || lowered.Contains("boot slow"))
        {
            return BuildPageGuideAnswer("Startup");
        }

        if (lowered.Contains("network") || lowered.Contains("dns") || lowered.Contains("ping") || lowered.Contains("firewall"))
        {
            return BuildPageGuideAnswer("Network");
        }

        if (lowered.Contains("security") || lowered.Contains("bitlocker") || lowered.Contains("defender") || lowered.Contains("uac") || lowered.Contains("credential guard"))
        {
            return BuildPageGuideAnswer("Security");
        }

        if (lowered.Contains("repair") || lowered.Contains("sfc") || lowered.Contains("dism"))
        {
            return BuildPageGuideAnswer("Repair");
        }

        if (lowered.Contains("timeline") || lowered.Contains("correlation") || lowered.Contains("what changed"))
        {
            return BuildPageGuideAnswer("Timeline");
        }

        if (lowered.Contains("reliability") || lowered.Contains("stability") || lowered.Contains("monitor"))
        {
            return BuildPageGuideAnswer("Reliability");
        }

        if (lowered.Contains("support bundle") || lowered.Contains("export") || lowered.Contains("diagnostic package"))
        {
            return BuildPageGuideAnswer("Support");
        }

        if (lowered.Contains("remote"))
        {
            return BuildPageGuideAnswer("Remote");
        }

        if (lowered.Contains("plugin") || lowered.Contains("collector") || lowered.Contains("custom check"))
        {
            return BuildPageGuideAnswer("Plugins");
        }

        if (lowered.Contains("dump") || lowered.Contains("crash") || lowered.Contains("bsod") || lowered.Contains("blue screen"))
        {
            return new AssistantAnswer(
                "Crash dumps",
                Explain(
                    "How it works: Windows writes dump files after a blue screen or crash. SysDiag first reads the dump header and bugcheck data so it can show the stop code, crash time, OS/build, CPU count, and basic crash facts inside the app.",
                    "Deep analysis uses SysDiag's local crash dump analysis for richer clues: reported faulting driver or app, process name, failure bucket, and key values, without sending the user outside the app.",
                    "What to look for: a driver name is not a verdict. Treat it as evidence to verify, then compare the crash time with Event Logs, storage warnings, driver install events, and hardware errors."),
                "Dumps",
                AssistantPoseGentle);
        }

        if (lowered.Contains("event") || lowered.Contains("log"))
        {
            return new AssistantAnswer(
                "Event logs",
                Explain(
                    "How it works: Windows records system events from services, drivers, updates, storage, security, and the kernel. SysDiag reads the newest critical, error, and warning records and keeps the provider, event ID, time, log name, and message together.",
                    "Why it matters: one event alone can be noisy. The useful part is timing. If a crash, failed update, disk warning, or service failure happens, the surrounding events can show what changed right before it.",
                    "What to look for: repeated errors, events at the exact crash time, Service Control Manager failures, disk or NTFS warnings, Windows Update errors, and driver-related providers."),
                "Events",
                AssistantPoseWelcome);
        }

        if (lowered.Contains("service"))
        {
            return new AssistantAnswer(
                "Services",
                Explain(
                    "How it works: Windows services are background programs controlled by the Service Control Manager. SysDiag reads each service name, display name, description, running state, startup mode, account, process ID, trigger state, and accepted actions.",
                    "Why some actions are disabled: a stopped service can be started only when Windows allows that action, but it cannot be stopped. A running service can only be stopped or paused if Windows reports that it accepts that control. Driver services and protected services may refuse changes.",
                    "What to look for: disabled services that an app needs, services stuck starting or stopping, wrong startup type, missing dependencies, or services running under an unexpected account."),
                "Services",
                AssistantPoseCalm);
        }

        if (lowered.Contains("update"))
        {
            return new AssistantAnswer(
                "Windows Update",
                Explain(
                    "How it works: SysDiag talks to the Windows Update Agent to scan for updates, then separates available, optional, hidden, installed, and history data. It also checks update services and local policy because those can block the scan before updates are even listed.",
                    "Why updates fail: the problem can be the update itself, Windows Update services, Delivery Optimization, WSUS/policy settings, pending reboot state, or the component store. That is why the page should show both updates and the update system health.",
                    "What to look for: stopped update services, configured organization policy, repeated result codes, updates needing a reboot, or a scan that never reaches a normal result."),
                "Updates",
                AssistantPoseHappy);
        }

        if (lowered.Contains("disk") || lowered.Contains("drive") || lowered.Contains("partition") || lowered.Contains("volume"))
        {
            return new AssistantAnswer(
                "Storage",
                Explain(
                    "How it works: storage is layered. Physical disks expose health, size, bus type, and media type. Partitions divide a disk. Volumes get drive letters, file systems, labels, free space, and boot/system flags.",
                    "Why actions must be careful: a volume can be formatted or extended only when Windows reports the layout makes that safe. Boot, system, recovery, EFI, and reserved partitions need stricter rules because changing them can make Windows unbootable.",
                    "What to look for: unhealthy disks, unknown partition styles, missing drive letters, low free space, unallocated space, recovery/system partitions, and whether an action touches only a data volume or the boot path."),
                "Storage",
                AssistantPosePointing);
        }

        if (lowered.Contains("device") || lowered.Contains("driver") || lowered.Contains("pci") || lowered.Contains("pcie"))
        {
            return new AssistantAnswer(
                "Device manager",
                Explain(
                    "How it works: Windows Plug and Play assigns devices an instance ID, category, status, driver, service, and problem code. SysDiag groups that into a Device Manager style table and highlights warnings or errors.",
                    "Why a device can show an issue: it may have no driver, a failed driver start, a disabled state, a missing resource, or hardware that disappeared. PCI link data is separate: it helps show whether hardware is connected and negotiated correctly.",
                    "What to look for: red or warning rows, problem codes, missing manufacturers, unknown devices, changed drivers, devices with no current link, and actions available from right-click."),
                "Pcie",
                AssistantPoseThinking);
        }

        if (lowered.Contains("gpu") || lowered.Contains("graphics") || lowered.Contains("vram"))
        {
            return new AssistantAnswer(
                "GPU",
                Explain(
                    "How it works: SysDiag reads graphics adapters through Windows, then shows adapter name, driver version/date, dedicated VRAM, and live telemetry when Windows reports it. Vendor-only details are not always available.",
                    "Why some values show unknown: Windows may report VRAM size but not the exact memory type, especially for newer cards or vendor-specific fields. Some specialist tools can show extra vendor-only details that Windows does not report.",
                    "What to look for: wrong driver date/version, multiple adapters, missing dedicated VRAM, high live temperature/load, or display devices that also show driver errors in Device Manager."),
                "Gpu",
                AssistantPoseExplain);
        }

        if (lowered.Contains("cpu") || lowered.Contains("ram") || lowered.Contains("memory") || lowered.Contains("motherboard") || lowered.Contains("tpm") || lowered.Contains("secure boot") || lowered.Contains("hardware"))
        {
            return new AssistantAnswer(
                "Hardware",
                Explain(
                    "How it works: hardware is the baseline. SysDiag reads CPU identity, core/thread count, RAM modules, motherboard model, BIOS version/date, Secure Boot, TPM readiness, memory profile evidence, and live performance signals.",
                    "Why it matters: diagnostics need context. A crash or update failure means something different on an old BIOS, unsupported TPM state, mixed RAM kit, disabled virtualization, or a machine with unusual storage and PCI devices.",
                    "What to look for: wrong RAM speed/profile, missing TPM readiness, Secure Boot disabled when you expect it enabled, old BIOS, unexpected CPU architecture, or live telemetry that stays pinned under normal use."),
                "Hardware",
                AssistantPoseExplain);
        }

        return new AssistantAnswer(
            "I can guide you around SysDiag",
            Explain(
                "Ask about the current page, crash dumps, Event Viewer, services, Windows Update, disk manager, device manager, GPU, hardware, security, network, performance, power, startup, reliability, support bundles, remote diagnostics, or custom checks.",
                "I will explain how that part of Windows works, what SysDiag is reading, why the values matter, and which warning signs deserve attention."),
            string.Empty,
            AssistantPoseWave);
    }

    private AssistantAnswer BuildPageGuideAnswer(string navigationTag)
    {
        var guide = assistantTourSteps.FirstOrDefault(step => step.NavigationTag.Equals(navigationTag, StringComparison.OrdinalIgnoreCase)) ?? GetCurrentPageGuide();
        return new AssistantAnswer(
            guide.Title,
            Explain(guide.Message, guide.Hint),
            guide.NavigationTag,
            guide.PoseFile);
    }

    private static AssistantAnswer BuildDiagnosticCodeAnswer(IReadOnlyList<LanmeRix.Assistant.DiagnosticExplanation> explanations)
    {
        var sections = new List<string>();
        foreach (var explanation in explanations.Take(3))
        {
            sections.Add(
                $"{explanation.Title}{Environment.NewLine}" +
                $"{explanation.PlainMeaning.Trim()}{Environment.NewLine}" +
                $"{explanation.WhyItMatters.Trim()}{Environment.NewLine}" +
                $"{explanation.Correlations.Trim()}{Environment.NewLine}" +
                $"{explanation.NextChecks.Trim()}");
        }

        if (explanations.Count > 3)
        {
            sections.Add($"I found {explanations.Count} recognizable diagnostic clues. I showed the first three so the answer stays readable.");
        }

        return new AssistantAnswer(
            "Diagnostic translation",
            Explain(sections.ToArray()),
            string.Empty,
            AssistantPoseExplain);
    }

    private static string Explain(params string[] sections)
    {
        return string.Join(Environment.NewLine + Environment.NewLine, sections);
    }

    private static BitmapImage AssistantPoseSource(string poseFile)
    {
        return new BitmapImage(new Uri($"ms-appx:///Assets/Assistant/{poseFile}"));
    }

    private static BitmapImage AssistantLoadingPoseSource(string poseFile)
    {
        return new BitmapImage(new Uri($"ms-appx:///Assets/Loading/{poseFile}"));
    }

    private static string GetAssistantLoadingPoseForProgress(double progress)
    {
        var normalized = Math.Clamp(progress, 0, 100) / 100;
        var stepCount = Math.Max(1, AssistantLoadingPoseFiles.Length);
        var index = (int)Math.Floor(normalized * stepCount);
        return AssistantLoadingPoseFiles[Math.Clamp(index, 0, AssistantLoadingPoseFiles.Length - 1)];
    }

    private static string GetAssistantLoadingPoseForKey(string key)
    {
        var hash = 17;
        var normalized = key.ToUpperInvariant();
        foreach (var character in normalized)
        {
            hash = (hash * 31) + character;
        }

        var index = Math.Abs(hash % AssistantLoadingPoseFiles.Length);
        return AssistantLoadingPoseFiles[index];
    }

    private static void SetAssistantImage(Image image, string poseFile)
    {
        image.Source = AssistantPoseSource(poseFile);
    }

    private void SetAssistantPanelPose(string poseFile)
    {
        SetAssistantImage(AssistantPanelImage, poseFile);
    }

    private void SetAssistantStartupPose(double progress)
    {
        StartupAssistantImage.Source = AssistantLoadingPoseSource(GetAssistantLoadingPoseForProgress(progress));
    }

    private AssistantTourStep GetCurrentPageGuide()
    {
        return TryGetCurrentPageGuide(out var guide)
            ? guide
            : assistantTourSteps.First(step => step.NavigationTag == "Overview");
    }

    private bool TryGetCurrentPageGuide(out AssistantTourStep guide)
    {
        var tag = GetCurrentNavigationTag();
        guide = assistantTourSteps.FirstOrDefault(step => step.NavigationTag.Equals(tag, StringComparison.OrdinalIgnoreCase));
        return guide != null;
    }

    private bool HasAssistantTourForPage(string navigationTag)
    {
        return assistantTourSteps.Any(step => step.NavigationTag.Equals(navigationTag, StringComparison.OrdinalIgnoreCase));
    }

    private IReadOnlyList<AssistantTourStep> BuildAssistantTourStepsForPage(string navigationTag)
    {
        var base_step = assistantTourSteps.FirstOrDefault(step => step.NavigationTag.Equals(navigationTag, StringComparison.OrdinalIgnoreCase));
        if (base_step == null)
        {
            return Array.Empty<AssistantTourStep>();
        }

        var narrative = GetAssistantPageTourNarrative(base_step.NavigationTag);
        return new List<AssistantTourStep>
        {
            new(
                base_step.NavigationTag,
                narrative.StartTitle,
                narrative.StartMessage,
                narrative.StartHint,
                base_step.PoseFile,
                CreateAssistantTourTopSpot("START HERE", narrative.StartTarget),
                GetAssistantTourTargetElementName(base_step.NavigationTag, 0)),
            new(
                base_step.NavigationTag,
                narrative.DetailTitle,
                narrative.DetailMessage,
                narrative.DetailHint,
                AssistantPoseExplain,
                CreateAssistantTourMiddleSpot("MAIN DETAILS", narrative.DetailTarget),
                GetAssistantTourTargetElementName(base_step.NavigationTag, 1)),
            new(
                base_step.NavigationTag,
                narrative.ActionTitle,
                narrative.ActionMessage,
                narrative.ActionHint,
                AssistantPoseGentle,
                CreateAssistantTourLowerSpot("WHAT TO DO NEXT", narrative.ActionTarget),
                GetAssistantTourTargetElementName(base_step.NavigationTag, 2))
        };
    }

    private static string GetAssistantTourTargetElementName(string navigationTag, int stepIndex)
    {
        return navigationTag switch
        {
            "Overview" => stepIndex switch
            {
                0 => "OverviewAttentionCard",
                1 => "OverviewSystemEventsCard",
                2 => "OverviewRecentEventsCard",
                _ => "OverviewPage"
            },
            "Hardware" => stepIndex switch
            {
                0 => "HardwarePlatformIdentityGrid",
                1 => "HardwarePlatformSecurityCard",
                2 => "HardwareLivePerformanceCard",
                _ => "HardwarePage"
            },
            "Gpu" => stepIndex switch
            {
                0 => "GpuAdapterIdentityCard",
                1 => "GpuMemoryCard",
                2 => "GpuLiveTelemetryCard",
                _ => "GpuPage"
            },
            "Storage" => stepIndex switch
            {
                0 => "StoragePhysicalDisksCard",
                1 => "StorageDiskLayoutCard",
                2 => "DiskManagerList",
                _ => "StoragePage"
            },
            "Pcie" => stepIndex switch
            {
                0 => "PcieSummaryGrid",
                1 => "PcieDeviceTableViewport",
                2 => "PcieDeviceTableViewport",
                _ => "PciePage"
            },
            "Services" => stepIndex switch
            {
                0 => "ServiceSummaryGrid",
                1 => "ServiceList",
                2 => "ServiceList",
                _ => "ServicesPage"
            },
            "Updates" => stepIndex switch
            {
                0 => "UpdateSummaryGrid",
                1 => "UpdateTabs",
                2 => "UpdateAutomaticBehaviorCard",
                _ => "UpdatesPage"
            },
            "Repair" => stepIndex switch
            {
                0 => "RepairSummaryGrid",
                1 => "RepairActionList",
                2 => "RepairResultText",
                _ => "RepairPage"
            },
            "Security" => stepIndex switch
            {
                0 => "SecuritySummaryGrid",
                1 => "SecurityFindingList",
                2 => "SecurityActionList",
                _ => "SecurityPage"
            },
            "Network" => stepIndex switch
            {
                0 => "NetworkSummaryGrid",
                1 => "NetworkAdapterList",
                2 => "NetworkRepairActionsPanel",
                _ => "NetworkPage"
            },
            "Performance" => stepIndex switch
            {
                0 => "PerformanceSummaryGrid",
                1 => "PerformanceFindingList",
                2 => "PerformanceTraceCard",
                _ => "PerformancePage"
            },
            "Power" => stepIndex switch
            {
                0 => "PowerSummaryGrid",
                1 => "PowerFindingList",
                2 => "PowerEventList",
                _ => "PowerPage"
            },
            "Startup" => stepIndex switch
            {
                0 => "StartupSummaryGrid",
                1 => "StartupEntryList",
                2 => "StartupFindingList",
                _ => "StartupPage"
            },
            "Dumps" => stepIndex switch
            {
                0 => "DumpAnalyzerStatus",
                1 => "DumpList",
                2 => "AnalyzeDumpsButton",
                _ => "DumpsPage"
            },
            "Events" => stepIndex switch
            {
                0 => "EventList",
                1 => "EventList",
                2 => "EventList",
                _ => "EventsPage"
            },
            "Timeline" => stepIndex switch
            {
                0 => "TimelineLeadCard",
                1 => "TimelineInsightCard",
                2 => "TimelineEventCard",
                _ => "TimelinePage"
            },
            "Reliability" => stepIndex switch
            {
                0 => "ReliabilitySummaryGrid",
                1 => "ReliabilityFindingList",
                2 => "ReliabilityRecordList",
                _ => "ReliabilityPage"
            },
            "Support" => stepIndex switch
            {
                0 => "SupportBundleOptionsGrid",
                1 => "SupportBundleEntryList",
                2 => "SupportBundleOptionsGrid",
                _ => "SupportPage"
            },
            "Remote" => stepIndex switch
            {
                0 => "RemoteSummaryText",
                1 => "RemoteSummaryGrid",
                2 => "RemoteBundleSectionList",
                _ => "RemotePage"
            },
            "Plugins" => stepIndex switch
            {
                0 => "PluginSummaryGrid",
                1 => "PluginList",
                2 => "PluginOutputText",
                _ => "PluginsPage"
            },
            "About" => stepIndex switch
            {
                0 => "AboutOwnershipCard",
                1 => "AboutRightsCard",
                2 => "AboutRiskCard",
                _ => "AboutPage"
            },
            _ => $"{navigationTag}Page"
        };
    }
}
