using System.Runtime.InteropServices;
using LanmeRix.Performance;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Graphics;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private const int MinMaxInfoMinTrackSizeOffset = 24;
    private const double ShutdownWaitSeconds = 8;
    private const double AssistantTourCardWidth = 460;
    private const double AssistantTourCardFallbackHeight = 280;

    private static readonly string[] AssistantLoadingPoseFiles =
    {
        "loading-1.png",
        "loading-2.png",
        "loading-3.png",
        "loading-4.png",
        "loading-5.png",
        "loading-6.png"
    };

    private static readonly string[] CoreLoadPageTags = { "Overview", "Hardware", "Gpu", "Storage", "Pcie", "Events" };

    private static readonly string[] BackgroundPreloadPageTags =
    {
        "Updates", "Services", "Security", "Startup", "Reliability", "Repair", "Network", "Power", "Timeline", "Dumps", "Plugins"
    };

    private static readonly IReadOnlyList<AssistantTourStep> assistantTourSteps = BuildAssistantPageGuides();

    private IReadOnlyList<AssistantTourStep> activeAssistantTourSteps = Array.Empty<AssistantTourStep>();
    private readonly GpuLoadTracker gpuLoadTracker = new();
    private readonly Dictionary<string, object> backgroundPageData = new(StringComparer.OrdinalIgnoreCase);
    private SubclassProc? minimumSizeSubclassProc;

    private delegate nint SubclassProc(nint windowHandle, uint message, nint wParam, nint lParam, nuint subclassId, nuint refData);

    // ---- Window set-up ----

    private void ApplyAssistantLaunchArgument()
    {
        SetAssistantImage(AssistantButtonImage, AssistantPoseWave);
        SetAssistantPanelPose(AssistantPoseWelcome);
        SetAssistantStartupPose(0);

        if (Environment.GetCommandLineArgs().Any(argument => argument.Equals("--assistant", StringComparison.OrdinalIgnoreCase)))
        {
            OpenAssistantPanel();
        }
    }

    private void ApplyStartPageArgument()
    {
        var arguments = Environment.GetCommandLineArgs();
        var index = Array.FindIndex(arguments, argument => argument.Equals("--start-page", StringComparison.OrdinalIgnoreCase));
        var navigationTag = index >= 0 && index + 1 < arguments.Length ? arguments[index + 1] : "Overview";
        if (FindNavigationItem(navigationTag) is null)
        {
            navigationTag = "Overview";
        }

        SelectNavigationItem(navigationTag);
    }

    private void InstallMinimumWindowSizeHandler(nint windowHandle, AppWindow appWindow)
    {
        mainAppWindow = appWindow;
        minimumSizeWindowHandle = windowHandle;
        minimumSizeSubclassProc = MinimumSizeSubclassProc;
        isMinimumSizeSubclassInstalled = SetWindowSubclass(windowHandle, minimumSizeSubclassProc, MainWindowMinimumSizeSubclassId, 0);
    }

    private void RemoveMinimumWindowSizeHandler()
    {
        if (!isMinimumSizeSubclassInstalled || minimumSizeSubclassProc is null)
        {
            return;
        }

        RemoveWindowSubclass(minimumSizeWindowHandle, minimumSizeSubclassProc, MainWindowMinimumSizeSubclassId);
        isMinimumSizeSubclassInstalled = false;
    }

    private nint MinimumSizeSubclassProc(nint windowHandle, uint message, nint wParam, nint lParam, nuint subclassId, nuint refData)
    {
        var result = DefSubclassProc(windowHandle, message, wParam, lParam);
        if (message == WmGetMinMaxInfo && lParam != 0)
        {
            var scale = GetWindowScale(windowHandle);
            Marshal.WriteInt32(lParam, MinMaxInfoMinTrackSizeOffset, (int)Math.Ceiling(MinimumWindowWidthDips * scale));
            Marshal.WriteInt32(lParam, MinMaxInfoMinTrackSizeOffset + sizeof(int), (int)Math.Ceiling(MinimumWindowHeightDips * scale));
        }

        return result;
    }

    private static double GetWindowScale(nint windowHandle)
    {
        var dpi = GetDpiForWindow(windowHandle);
        return dpi == 0 ? 1.0 : dpi / 96.0;
    }

    private static SizeInt32 GetInitialWindowSize(nint windowHandle, RectInt32 workArea)
    {
        var scale = GetWindowScale(windowHandle);
        var margin = (int)Math.Round(InitialWindowWorkAreaMarginDips * scale);
        var width = Math.Min((int)Math.Round(DefaultWindowWidthDips * scale), workArea.Width - (2 * margin));
        var height = Math.Min((int)Math.Round(DefaultWindowHeightDips * scale), workArea.Height - (2 * margin));
        width = Math.Max(width, Math.Min((int)Math.Round(MinimumWindowWidthDips * scale), workArea.Width));
        height = Math.Max(height, Math.Min((int)Math.Round(MinimumWindowHeightDips * scale), workArea.Height));
        return new SizeInt32(width, height);
    }

    private async Task ShowLicenseGateErrorAsync(string message)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "SysDiag cannot start",
            Content = new TextBlock
            {
                Text = message + Environment.NewLine + Environment.NewLine + "SysDiag closes because the end-user license could not be reviewed and accepted.",
                TextWrapping = TextWrapping.Wrap
            },
            CloseButtonText = "Exit"
        };

        await dialog.ShowAsync();
    }

    // ---- Startup load ----

    private async Task ReportStartupProgressAsync(double progress, string title, string detail)
    {
        if (isWindowClosing)
        {
            return;
        }

        StartupProgressBar.Value = progress;
        StartupProgressPercentText.Text = $"{progress:0}%";
        LoadingText.Text = title;
        StartupProgressDetailText.Text = detail;
        SetAssistantStartupPose(progress);
        StartupStepCollectorsStateText.Text = "Diagnostic collectors: " + (progress >= 92 ? "done" : "running");
        StartupStepModulesStateText.Text = "Page modules: " + (progress >= 92 ? "ready" : progress >= 10 ? "loading" : "waiting");
        StartupStepInterfaceStateText.Text = "Interface: " + (progress >= 100 ? "ready" : progress >= 92 ? "preparing" : "waiting");
        await Task.Delay(16);
    }

    private async Task LoadDataAsync(bool updateLoadingProgress = false)
    {
        if (isLoading || isWindowClosing)
        {
            return;
        }

        isLoading = true;
        RefreshButton.IsEnabled = false;
        ScanStatusText.Text = "Scanning";
        ScanStatusDot.Fill = WarningBrush;

        try
        {
            await RunCoreLoadStepAsync(updateLoadingProgress, 10, "Reading hardware...", "Processor, motherboard, BIOS, memory, TPM, Secure Boot, and graphics adapters.", LoadHardwareAsync);
            await RunCoreLoadStepAsync(updateLoadingProgress, 35, "Reading storage...", "Physical disks, partitions, volumes, and drive health.", LoadStorageAsync);
            await RunCoreLoadStepAsync(updateLoadingProgress, 55, "Reading devices...", "Device Manager state, drivers, problem codes, and PCI links.", LoadPcieDevicesAsync);
            await RunCoreLoadStepAsync(updateLoadingProgress, 75, "Reading event logs...", "Recent critical, error, and warning events.", LoadEventsAsync);
            if (isWindowClosing)
            {
                return;
            }

            overviewAttentionHasScanResults = true;
            ApplyOverviewAttention();
            var updatedText = $"Updated {DateTime.Now:HH:mm:ss}";
            foreach (var navigationTag in CoreLoadPageTags)
            {
                SetLastUpdatedForPage(updatedText, navigationTag);
            }

            ScanStatusText.Text = "Scan complete";
            ScanStatusDot.Fill = HealthyBrush;
        }
        catch (Exception ex)
        {
            App.LogException("LoadDataAsync", ex);
            if (isWindowClosing)
            {
                return;
            }

            ScanStatusText.Text = "Scan failed";
            ScanStatusDot.Fill = CriticalBrush;
            LastUpdatedText.Text = ex.Message;
        }
        finally
        {
            isLoading = false;
            if (!isWindowClosing && LoadingOverlay.Visibility != Visibility.Visible)
            {
                RefreshButton.IsEnabled = true;
            }
        }
    }

    private void ApplyOverviewAttention()
    {
        var clues = new List<(int Severity, string Headline, string Detail, string NavigationTag)>();
        var storageFinding = latestStorageHealth?.Findings
            .Where(finding => finding.Severity is "Critical" or "Warning")
            .OrderBy(finding => finding.Severity == "Critical" ? 0 : 1)
            .FirstOrDefault();
        if (storageFinding is not null)
        {
            clues.Add((storageFinding.Severity == "Critical" ? 2 : 1, "Storage: " + storageFinding.Title, storageFinding.Recommendation, "Storage"));
        }

        var deviceErrors = pcieRows.Where(row => row.ConfigCode != 0 && row.Severity == "Error").ToList();
        if (deviceErrors.Count > 0)
        {
            clues.Add((deviceErrors.Any(row => row.IsPci) ? 2 : 1, $"{deviceErrors.Count} device(s) report a problem code", deviceErrors[0].Name + ": " + deviceErrors[0].StatusSummary, "Pcie"));
        }

        var newestProblemEvent = currentEvents?.Events.FirstOrDefault(record => record.Level is "Critical" or "Error");
        if (newestProblemEvent is not null)
        {
            var count = currentEvents!.CriticalCount + currentEvents.ErrorCount;
            clues.Add((currentEvents.CriticalCount > 0 ? 2 : 1, $"{count} critical or error event(s)", $"Newest: {newestProblemEvent.Provider} {newestProblemEvent.Id} at {FormatNullableDate(newestProblemEvent.TimeCreated)}", "Events"));
        }

        OverviewAttentionItemsPanel.Children.Clear();
        OverviewAttentionCard.BorderThickness = new Thickness(1);
        if (clues.Count == 0)
        {
            OverviewAttentionHeadline.Text = "No current warning in this scan";
            OverviewAttentionMeta.Text = "Storage, devices and event logs have nothing that needs attention now.";
            OverviewAttentionCard.BorderBrush = HealthyBrush;
            return;
        }

        var lead = clues.OrderByDescending(clue => clue.Severity).First();
        OverviewAttentionHeadline.Text = lead.Headline;
        OverviewAttentionMeta.Text = lead.Detail;
        OverviewAttentionCard.BorderBrush = lead.Severity == 2 ? CriticalBrush : WarningBrush;
        foreach (var clue in clues.OrderByDescending(clue => clue.Severity))
        {
            var button = new HyperlinkButton { Content = clue.Headline, Tag = clue.NavigationTag };
            button.Click += (_, _) => SelectNavigationItem(clue.NavigationTag);
            OverviewAttentionItemsPanel.Children.Add(button);
        }
    }

    private async Task RunCoreLoadStepAsync(bool updateLoadingProgress, double progress, string title, string detail, Func<Task> load)
    {
        if (isWindowClosing)
        {
            return;
        }

        if (updateLoadingProgress)
        {
            await ReportStartupProgressAsync(progress, title, detail);
        }

        await load();
    }

    private void StartBackgroundTabPreload()
    {
        if (hasStartedBackgroundTabPreload || isWindowClosing)
        {
            return;
        }

        hasStartedBackgroundTabPreload = true;
        backgroundTabPreloadCancellation = new CancellationTokenSource();
        backgroundTabPreloadTask = PreloadTabsInBackgroundAsync(backgroundTabPreloadCancellation.Token);
    }

    private async Task PreloadTabsInBackgroundAsync(CancellationToken cancellationToken)
    {
        isPreloadingTabsInBackground = true;
        try
        {
            foreach (var navigationTag in BackgroundPreloadPageTags)
            {
                await Task.Delay(400, cancellationToken);
                if (isWindowClosing)
                {
                    return;
                }

                if (!IsPageDataLoaded(navigationTag))
                {
                    await LoadPageDataAsync(navigationTag);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            App.LogException("PreloadTabsInBackgroundAsync", ex);
        }
        finally
        {
            isPreloadingTabsInBackground = false;
        }
    }

    // ---- Navigation ----

    private (string NavigationTag, Grid Page)[] GetNavigationPages()
    {
        return new[]
        {
            ("Overview", OverviewPage), ("Hardware", HardwarePage), ("Performance", PerformancePage), ("Power", PowerPage),
            ("Storage", StoragePage), ("Gpu", GpuPage), ("Pcie", PciePage), ("Services", ServicesPage), ("Updates", UpdatesPage),
            ("Repair", RepairPage), ("Timeline", TimelinePage), ("Network", NetworkPage), ("Security", SecurityPage),
            ("Startup", StartupPage), ("Reliability", ReliabilityPage), ("Dumps", DumpsPage), ("Support", SupportPage),
            ("Remote", RemotePage), ("Plugins", PluginsPage), ("About", AboutPage), ("Events", EventsPage)
        };
    }

    private void Navigation_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        if (args.SelectedItem is not NavigationViewItem { Tag: string navigationTag })
        {
            return;
        }

        navigationSwitchVersion++;
        foreach (var (pageTag, page) in GetNavigationPages())
        {
            page.Visibility = pageTag.Equals(navigationTag, StringComparison.OrdinalIgnoreCase) ? Visibility.Visible : Visibility.Collapsed;
        }

        LastUpdatedText.Text = lastUpdatedTextByPage.TryGetValue(navigationTag, out var updatedText) ? updatedText : string.Empty;
        ApplyBackgroundPageData(navigationTag);

        if (!hasShownStartupSplash || isWindowClosing)
        {
            return;
        }

        if (navigationTag == "Performance")
        {
            InitializePerformancePage();
        }
        else if (!IsPageDataLoaded(navigationTag))
        {
            _ = LoadPageDataAsync(navigationTag);
        }

        _ = ShowAssistantTourIfNeededAsync();
    }

    private NavigationViewItem? FindNavigationItem(string navigationTag)
    {
        return Navigation.MenuItems
            .OfType<NavigationViewItem>()
            .FirstOrDefault(item => item.Tag is string tag && tag.Equals(navigationTag, StringComparison.OrdinalIgnoreCase));
    }

    private void SelectNavigationItem(string navigationTag)
    {
        var item = FindNavigationItem(navigationTag);
        if (item is not null)
        {
            Navigation.SelectedItem = item;
        }
    }

    private string GetCurrentNavigationTag()
    {
        return (Navigation?.SelectedItem as NavigationViewItem)?.Tag as string ?? "Overview";
    }

    private bool IsPageDataLoaded(string navigationTag)
    {
        return navigationTag switch
        {
            "Performance" => hasLoadedPerformance,
            "Power" => hasLoadedPower,
            "Storage" => hasLoadedStorage,
            "Pcie" => hasLoadedPcie,
            "Services" => hasLoadedServices,
            "Updates" => hasLoadedUpdates,
            "Repair" => hasLoadedRepair,
            "Timeline" => hasLoadedTimeline,
            "Network" => hasLoadedNetwork,
            "Security" => hasLoadedSecurity,
            "Startup" => hasLoadedStartup,
            "Reliability" => hasLoadedReliability,
            "Dumps" => hasLoadedDumps,
            "Events" => hasLoadedEvents,
            "Plugins" => hasLoadedPlugins,
            _ => true
        };
    }

    private Task LoadPageDataAsync(string navigationTag)
    {
        return navigationTag switch
        {
            "Hardware" or "Gpu" => LoadHardwareAsync(),
            "Performance" => LoadPerformanceDiagnosticsAsync(showProgress: true),
            "Power" => LoadPowerDiagnosticsAsync(),
            "Storage" => LoadStorageAsync(),
            "Pcie" => LoadPcieDevicesAsync(),
            "Services" => LoadServicesAsync(),
            "Updates" => LoadUpdatesAsync(),
            "Repair" => LoadRepairCenterStatusAsync(),
            "Timeline" => LoadTimelineAsync(),
            "Network" => LoadNetworkDiagnosticsAsync(),
            "Security" => LoadSecurityPostureAsync(),
            "Startup" => LoadStartupAutostartAsync(),
            "Reliability" => LoadReliabilityAsync(),
            "Dumps" => LoadDumpsAsync(),
            "Events" => LoadEventsAsync(),
            "Plugins" => LoadPluginsAsync(),
            _ => Task.CompletedTask
        };
    }

    private void StoreBackgroundPageData(string navigationTag, object data)
    {
        backgroundPageData[navigationTag] = data;
    }

    private void ApplyBackgroundPageData(string navigationTag)
    {
        if (!backgroundPageData.Remove(navigationTag, out var data))
        {
            return;
        }

        if (data is PerformanceDiagnosticsInfo performance)
        {
            ApplyPerformanceDiagnostics(performance);
            hasLoadedPerformance = true;
        }
    }

    private async void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
        var navigationTag = GetCurrentNavigationTag();
        await LoadDataAsync();
        if (!isWindowClosing && !CoreLoadPageTags.Contains(navigationTag, StringComparer.OrdinalIgnoreCase))
        {
            await LoadPageDataAsync(navigationTag);
        }
    }

    private void CopyDiagnosticTokenButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not ButtonBase button)
        {
            return;
        }

        var token = button.Tag as string;
        if (string.IsNullOrWhiteSpace(token))
        {
            token = button.Content as string ?? (button.Content as TextBlock)?.Text;
        }

        if (string.IsNullOrWhiteSpace(token))
        {
            return;
        }

        CopyTextToClipboard(token.Trim());
        ToolTipService.SetToolTip(button, "Copied " + token.Trim());
    }

    private void OverviewOpenGpuButton_Click(object sender, RoutedEventArgs e)
    {
        SelectNavigationItem("Gpu");
    }

    private void OverviewOpenHardwareButton_Click(object sender, RoutedEventArgs e)
    {
        SelectNavigationItem("Hardware");
    }

    private void OverviewOpenEventsButton_Click(object sender, RoutedEventArgs e)
    {
        SelectNavigationItem("Events");
    }

    private void OverviewOpenPcieButton_Click(object sender, RoutedEventArgs e)
    {
        SelectNavigationItem("Pcie");
    }

    private void OverviewOpenStorageButton_Click(object sender, RoutedEventArgs e)
    {
        SelectNavigationItem("Storage");
    }

    private void OpenUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        SelectNavigationItem("Updates");
    }

    // ---- Closing ----

    private void MainAppWindow_Closing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (isShutdownCleanupComplete)
        {
            return;
        }

        args.Cancel = true;
        if (isCloseAfterCleanupRequested)
        {
            return;
        }

        isCloseAfterCleanupRequested = true;
        _ = CloseAfterCleanupAsync();
    }

    private async Task CloseAfterCleanupAsync()
    {
        isWindowClosing = true;
        ShowShutdownOverlay();

        try
        {
            await ReleaseMainWindowResourcesAsync();
        }
        catch (Exception ex)
        {
            App.LogException("ReleaseMainWindowResourcesAsync", ex);
        }

        isShutdownCleanupComplete = true;
        Close();
    }

    private void ShowShutdownOverlay()
    {
        if (isShutdownAnimationStarted)
        {
            return;
        }

        isShutdownAnimationStarted = true;
        AssistantPanel.Visibility = Visibility.Collapsed;
        AssistantTourOverlay.Visibility = Visibility.Collapsed;
        LoadingOverlay.Visibility = Visibility.Collapsed;
        ShutdownOverlay.Visibility = Visibility.Visible;

        var fadeIn = new DoubleAnimation { From = 0, To = 1, Duration = TimeSpan.FromMilliseconds(180) };
        Storyboard.SetTarget(fadeIn, ShutdownOverlayContent);
        Storyboard.SetTargetProperty(fadeIn, "Opacity");
        var storyboard = new Storyboard();
        storyboard.Children.Add(fadeIn);
        storyboard.Begin();
    }

    private async Task ReleaseMainWindowResourcesAsync()
    {
        if (hasReleasedMainWindowResources)
        {
            return;
        }

        hasReleasedMainWindowResources = true;

        performanceTimer?.Stop();
        storageLiveTimer?.Stop();
        temperatureTimer?.Stop();
        temperatureStopTimer?.Stop();
        foreach (var timer in actionButtonStateClearTimers.Values)
        {
            timer.Stop();
        }

        actionButtonStateClearTimers.Clear();

        backgroundTabPreloadCancellation?.Cancel();
        temperatureRefreshCancellation?.Cancel();
        performanceTraceCancellation?.Cancel();
        deferredResourceMonitorCts?.Cancel();

        performanceOverlayWindow?.Close();
        performanceOverlayWindow = null;
        temperatureOverlayWindow?.Close();
        temperatureOverlayWindow = null;

        backgroundTabPreloadShutdownTask = backgroundTabPreloadTask ?? Task.CompletedTask;

        var monitor = temperatureMonitor;
        temperatureMonitor = null;
        var pendingTemperatureTasks = new[] { temperatureMonitorOpeningTask, activeTemperatureReadTask }.OfType<Task>().ToArray();
        temperatureMonitorShutdownDisposeTask = Task.Run(async () =>
        {
            try
            {
                await Task.WhenAll(pendingTemperatureTasks);
            }
            catch
            {
                // A failed temperature read must not keep the monitor open.
            }

            monitor?.Dispose();
        });

        Task[] trackedTasks;
        lock (shutdownTrackedTasks)
        {
            trackedTasks = shutdownTrackedTasks.ToArray();
        }

        var pendingTasks = trackedTasks
            .Concat(new[]
            {
                backgroundTabPreloadShutdownTask, temperatureMonitorShutdownDisposeTask, activeUpdateLoadTask, activeUpdateOperationTask,
                activePerformanceTraceOperationTask, activeStorageLoadTask, activeStorageLiveSampleTask, activePerformanceLoadTask
            }.OfType<Task>())
            .ToArray();

        var allPending = Task.WhenAll(pendingTasks);
        await Task.WhenAny(allPending, Task.Delay(TimeSpan.FromSeconds(ShutdownWaitSeconds)));
        _ = allPending.ContinueWith(task => _ = task.Exception, TaskContinuationOptions.OnlyOnFaulted);

        RemoveMinimumWindowSizeHandler();
    }

    // ---- Assistant page tour ----

    private static IReadOnlyList<AssistantTourStep> BuildAssistantPageGuides()
    {
        (string NavigationTag, string Title, string PoseFile)[] pages =
        {
            ("Overview", "Overview", AssistantPoseWelcome),
            ("Hardware", "Hardware", AssistantPoseExplain),
            ("Performance", "Performance", AssistantPoseHappy),
            ("Power", "Power", AssistantPoseCalm),
            ("Storage", "Storage", AssistantPosePointing),
            ("Gpu", "GPU", AssistantPoseExplain),
            ("Pcie", "Device Manager", AssistantPoseThinking),
            ("Services", "Services", AssistantPoseCalm),
            ("Updates", "Windows Update", AssistantPoseHappy),
            ("Repair", "Repair", AssistantPoseCalm),
            ("Timeline", "Timeline", AssistantPoseThinking),
            ("Network", "Network", AssistantPoseExplain),
            ("Security", "Security", AssistantPoseGentle),
            ("Startup", "Startup", AssistantPosePointing),
            ("Reliability", "Reliability", AssistantPoseExplain),
            ("Dumps", "Crash dumps", AssistantPoseGentle),
            ("Support", "Support bundle", AssistantPoseCalm),
            ("Remote", "Remote diagnostics", AssistantPoseWave),
            ("Plugins", "Custom checks", AssistantPoseThinking),
            ("Events", "Events", AssistantPoseWelcome)
        };

        return pages
            .Select(page =>
            {
                var narrative = GetAssistantPageTourNarrative(page.NavigationTag);
                return new AssistantTourStep(
                    page.NavigationTag,
                    page.Title,
                    narrative.StartMessage,
                    narrative.StartHint,
                    page.PoseFile,
                    CreateAssistantTourTopSpot("START HERE", narrative.StartTarget),
                    GetAssistantTourTargetElementName(page.NavigationTag, 0));
            })
            .ToList();
    }

    private static string AssistantTourSeenFolderPath => Path.Combine(AppLocalDataFolderPath, AssistantTourSeenFolderName);

    private static string GetAssistantTourSeenMarkerPath(string navigationTag)
    {
        return Path.Combine(AssistantTourSeenFolderPath, navigationTag + ".seen");
    }

    private static void MarkAssistantTourSeen(string navigationTag)
    {
        try
        {
            Directory.CreateDirectory(AssistantTourSeenFolderPath);
            File.WriteAllText(GetAssistantTourSeenMarkerPath(navigationTag), DateTime.UtcNow.ToString("O"));
        }
        catch (Exception ex)
        {
            App.LogException("MarkAssistantTourSeen", ex);
        }
    }

    private async Task ShowAssistantTourIfNeededAsync()
    {
        var navigationTag = GetCurrentNavigationTag();
        if (isWindowClosing
            || LoadingOverlay.Visibility == Visibility.Visible
            || AssistantTourOverlay.Visibility == Visibility.Visible
            || !HasAssistantTourForPage(navigationTag))
        {
            return;
        }

        var requestVersion = ++assistantTourRequestVersion;
        var markerPath = GetAssistantTourSeenMarkerPath(navigationTag);
        var seen = await Task.Run(() => File.Exists(markerPath));
        if (seen
            || requestVersion != assistantTourRequestVersion
            || isWindowClosing
            || !GetCurrentNavigationTag().Equals(navigationTag, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        StartAssistantTour(navigationTag);
    }

    private void StartAssistantTour(string navigationTag)
    {
        var steps = BuildAssistantTourStepsForPage(navigationTag);
        if (steps.Count == 0 || isWindowClosing)
        {
            return;
        }

        activeAssistantTourSteps = steps;
        assistantTourStepIndex = 0;
        AssistantTourOverlay.Visibility = Visibility.Visible;
        ShowAssistantTourStep();
    }

    private void ShowAssistantTourStep()
    {
        if (activeAssistantTourSteps.Count == 0)
        {
            return;
        }

        assistantTourStepIndex = Math.Clamp(assistantTourStepIndex, 0, activeAssistantTourSteps.Count - 1);
        var step = activeAssistantTourSteps[assistantTourStepIndex];
        var renderVersion = ++assistantTourStepRenderVersion;
        var isLastStep = assistantTourStepIndex == activeAssistantTourSteps.Count - 1;

        AssistantTourTitle.Text = step.Title;
        AssistantTourMessage.Text = step.Message;
        AssistantTourHint.Text = step.Hint;
        AssistantTourProgress.Text = $"Step {assistantTourStepIndex + 1} of {activeAssistantTourSteps.Count}";
        AssistantTourBackButton.IsEnabled = assistantTourStepIndex > 0;
        AssistantTourNextButton.Content = isLastStep ? "Finish" : "Next";
        AssistantTourImage.Source = AssistantPoseSource(step.PoseFile);
        AssistantTourCardBodyScrollViewer.ChangeView(null, 0, null, true);
        AssistantTourOverlay.Visibility = Visibility.Visible;
        HideAssistantTourDecorations();

        _ = ShowAssistantTourStepAsync(step, renderVersion);
    }

    private async Task ShowAssistantTourStepAsync(AssistantTourStep step, int renderVersion)
    {
        if (!GetCurrentNavigationTag().Equals(step.NavigationTag, StringComparison.OrdinalIgnoreCase))
        {
            SelectNavigationItem(step.NavigationTag);
        }

        var target = FindAssistantTourTarget(step);
        if (target is not null)
        {
            await BringAssistantTourTargetIntoViewAsync(target);
        }

        await SettleAssistantTourTargetLayoutAsync(target, renderVersion);
        if (renderVersion != assistantTourStepRenderVersion || AssistantTourOverlay.Visibility != Visibility.Visible)
        {
            return;
        }

        ApplyAssistantTourSpot(step);
    }

    private void CompleteAssistantTour(bool markSeen)
    {
        var navigationTag = activeAssistantTourSteps.Count > 0 ? activeAssistantTourSteps[0].NavigationTag : GetCurrentNavigationTag();
        assistantTourRequestVersion++;
        assistantTourStepRenderVersion++;
        activeAssistantTourSteps = Array.Empty<AssistantTourStep>();
        assistantTourStepIndex = 0;
        AssistantTourOverlay.Visibility = Visibility.Collapsed;

        if (markSeen)
        {
            MarkAssistantTourSeen(navigationTag);
        }
    }

    private FrameworkElement? FindAssistantTourTarget(AssistantTourStep step)
    {
        return RootGrid.FindName(step.TargetElementName) as FrameworkElement;
    }

    private static FrameworkElement GetAssistantTourBoundsTarget(FrameworkElement target)
    {
        // Empty cards have no size of their own: point at the nearest parent that is laid out.
        FrameworkElement current = target;
        while ((current.ActualWidth <= 0 || current.ActualHeight <= 0) && VisualTreeHelper.GetParent(current) is FrameworkElement parent)
        {
            current = parent;
        }

        return current;
    }

    private bool TryGetAssistantTourTargetBounds(FrameworkElement target, out double left, out double top, out double width, out double height)
    {
        left = top = width = height = 0;
        try
        {
            var boundsTarget = GetAssistantTourBoundsTarget(target);
            if (boundsTarget.ActualWidth <= 0 || boundsTarget.ActualHeight <= 0 || boundsTarget.XamlRoot is null)
            {
                return false;
            }

            var bounds = boundsTarget
                .TransformToVisual(AssistantTourOverlay)
                .TransformBounds(new Windows.Foundation.Rect(0, 0, boundsTarget.ActualWidth, Math.Min(boundsTarget.ActualHeight, 520)));
            left = bounds.X;
            top = bounds.Y;
            width = bounds.Width;
            height = bounds.Height;
            return width > 0 && height > 0;
        }
        catch
        {
            return false;
        }
    }

    private AssistantTourSpot ResolveAssistantTourSpot(AssistantTourStep step)
    {
        var fallback = step.Spot;
        var target = FindAssistantTourTarget(step);
        if (target is null || !TryGetAssistantTourTargetBounds(target, out var left, out var top, out var width, out var height))
        {
            return fallback;
        }

        var viewportWidth = AssistantTourOverlay.ActualWidth;
        var viewportHeight = AssistantTourOverlay.ActualHeight;
        var cardWidth = AssistantTourCard.ActualWidth > 0 ? AssistantTourCard.ActualWidth : AssistantTourCardWidth;
        var cardHeight = AssistantTourCard.ActualHeight > 0 ? AssistantTourCard.ActualHeight : AssistantTourCardFallbackHeight;

        var bubbleLeft = Math.Clamp(left + width - 280, 8, Math.Max(8, viewportWidth - 290));
        var bubbleTop = top + height + 96 < viewportHeight ? top + height + 8 : Math.Max(8, top - 96);

        (double Left, double Top)[] cardCandidates =
        {
            (fallback.CardLeft, fallback.CardTop),
            (viewportWidth - cardWidth - 24, viewportHeight - cardHeight - 24),
            (viewportWidth - cardWidth - 24, 24),
            (24, viewportHeight - cardHeight - 24)
        };
        var card = cardCandidates.FirstOrDefault(
            candidate => !RectanglesOverlap(candidate.Left, candidate.Top, cardWidth, cardHeight, left, top, width, height),
            cardCandidates[1]);
        var cardLeft = Math.Clamp(card.Left, 0, Math.Max(0, viewportWidth - cardWidth));
        var cardTop = Math.Clamp(card.Top, 0, Math.Max(0, viewportHeight - cardHeight));

        var imageLeft = cardLeft + cardWidth + 12 + fallback.ImageWidth <= viewportWidth
            ? cardLeft + cardWidth + 12
            : Math.Max(0, cardLeft - fallback.ImageWidth - 12);

        return new AssistantTourSpot(
            left,
            top,
            width,
            height,
            bubbleLeft,
            bubbleTop,
            fallback.TargetTitle,
            fallback.TargetLabel,
            bubbleLeft,
            bubbleTop,
            left + (width / 2),
            top + (height / 2),
            imageLeft,
            cardTop,
            fallback.ImageWidth,
            cardLeft,
            cardTop);
    }

    private void UpdateAssistantTourImageFacing(AssistantTourSpot spot)
    {
        var imageIsRightOfTarget = spot.ImageLeft + (spot.ImageWidth / 2) > spot.TargetLeft + (spot.TargetWidth / 2);
        AssistantTourImage.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
        AssistantTourImage.RenderTransform = new ScaleTransform { ScaleX = imageIsRightOfTarget ? -1 : 1 };
    }

    private void HideAssistantTourDecorations()
    {
        AssistantTourTargetHighlight.Visibility = Visibility.Collapsed;
        AssistantTourTargetBubble.Visibility = Visibility.Collapsed;
        AssistantTourImage.Visibility = Visibility.Collapsed;
        AssistantTourCard.Visibility = Visibility.Collapsed;
    }

    private void ShowAssistantTourResolvedDecorations()
    {
        AssistantTourTargetHighlight.Visibility = Visibility.Visible;
        AssistantTourTargetBubble.Visibility = Visibility.Visible;
        AssistantTourImage.Visibility = Visibility.Visible;
        AssistantTourCard.Visibility = Visibility.Visible;
    }
}
