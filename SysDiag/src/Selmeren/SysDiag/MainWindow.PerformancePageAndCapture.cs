/*
 * Loads the Startup & Drivers page and runs sampling for the Performance page. Each loader raises
 * a re-entry flag, shows busy UI, builds a diagnostics object in the background, and checks for
 * window closing after the await. It then applies the result or reports the failure, and resets in
 * finally. InitializePerformancePage chooses between a one-shot load and a live DispatcherTimer
 * wired to PerformanceTimer_Tick. LoadPerformanceDiagnosticsAsync sends each sample to the
 * overlay, then either to the visible page or to the background page store.
 */
using System;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using LanmeRix;
using LanmeRix.Performance;
using Windows.Graphics.Capture;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Storage;
using Windows.UI;
using WinRT.Interop;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Runs StartupAutostartInfo through a plain Task.Run, so this load is not recorded in
    /// shutdownTrackedTasks. A call made while isLoadingStartup is set returns at once.
    /// </summary>
    private async Task LoadStartupDiagnosticsAsync()
    {
        if (isWindowClosing || isLoadingStartup)
        {
            return;
        }

        isLoadingStartup = true;

        try
        {
            // Both entry buttons stay disabled until UpdateStartupActionButtons runs in finally.
            EnableStartupEntryButton.IsEnabled = false;
            DisableStartupEntryButton.IsEnabled = false;
            StartupProgress.IsActive = true;
            StartupProgress.Visibility = Visibility.Visible;
            StartupWarningText.Text = "Reading startup sources, scheduled tasks, services, third-party drivers, and launch risk signals...";
            SetPageLoading(StartupPage, "Startup & Drivers", true, "Reviewing startup sources...", "Checking startup items, scheduled tasks, services, and third-party driver launch risks.", AssistantPoseThinking);

            var info = await Task.Run(() => new LanmeRix.Startup.StartupAutostartInfo());

            // The window may have begun closing during the await; returning here leaves the
            // controls alone.
            if (isWindowClosing)
            {
                return;
            }

            ApplyStartupAutostart(info);
            hasLoadedStartup = true;
            SetLastUpdatedForPage($"Startup updated {DateTime.Now:HH:mm:ss}", "Startup");
        }
        catch (Exception ex)
        {
            if (isWindowClosing)
            {
                return;
            }

            StartupWarningText.Text = "Startup/Drivers diagnostics failed: " + ex.Message;

            // A failure on a page the user has already left only updates the warning text and
            // raises no dialog.
            if (ShouldShowLoadFailureDialog("Startup"))
            {
                var dialog = new ContentDialog
                {
                    XamlRoot = RootGrid.XamlRoot,
                    Title = "Startup / Drivers failed",
                    Content = ex.Message,
                    CloseButtonText = "Close"
                };

                await dialog.ShowAsync();
            }
        }
        finally
        {
            if (!isWindowClosing)
            {
                StartupProgress.IsActive = false;
                StartupProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(StartupPage, "Startup & Drivers", false, "", "", AssistantPoseThinking);
            }

            // The flag is cleared and the buttons are refreshed even while closing, unlike the
            // progress UI above. This way the flag never stays set after a failure.
            isLoadingStartup = false;
            UpdateStartupActionButtons();
        }
    }
    private void InitializePerformancePage()
    {
        // If startup data is already shown and the process scan has finished, live sampling is
        // stopped and the method returns before any timer or load starts.
        if (hasVisibleStartupData)
        {
            if (!isLoadingProcesses)
            {
                StopPerformanceLive();
                PerformanceProgress.IsActive = false;
                PerformanceProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(
                    PerformancePage,
                    "Performance",
                    false,
                    "",
                    "",
                    AssistantPoseThinking);
                return;
            }

            PerformanceProgress.IsActive = true;
            PerformanceProgress.Visibility = Visibility.Visible;
            PerformanceWarningText.Text =
                "Collecting a startup snapshot, then continuing lightweight live sampling...";
            SetPageLoading(
                PerformancePage,
                "Performance",
                true,
                "Collecting performance data...",
                "Resource snapshot is still scanning. The next refresh should replace this startup estimate.",
                AssistantPoseThinking);
        }
        else
        {
            PerformanceWarningText.Text = "Loading performance counters...";
            SetPageLoading(
                PerformancePage,
                "Performance",
                true,
                "Collecting performance data...",
                "Waiting for the startup resource scan before live sampling starts.",
                AssistantPoseHappy);
        }

        // With live mode off, any running timer is stopped and a single sample is taken without
        // the progress UI.
        if (!performanceLiveEnabled)
        {
            if (performanceTimer is not null)
            {
                performanceTimer.Stop();
            }

            _ = LoadPerformanceDiagnosticsAsync(showProgress: false);
            return;
        }

        // The timer is created once and then reused. Its interval is PerformanceVisibleInterval
        // while the page and every ancestor are visible, and PerformanceBackgroundInterval
        // otherwise.
        performanceTimer ??= new DispatcherTimer();
        performanceTimer.Interval = IsPageElementVisible(
            PerformancePage)
                ? PerformanceVisibleInterval
                : PerformanceBackgroundInterval;

        // Removing the handler before adding it keeps exactly one subscription however often this
        // method runs, so each tick starts a single load.
        performanceTimer.Tick -=
            PerformanceTimer_Tick;
        performanceTimer.Tick +=
            PerformanceTimer_Tick;

        if (!performanceTimer.IsEnabled)
        {
            performanceTimer.Start();
        }

        // Starts an immediate load so the page fills without waiting for the first tick.
        _ = LoadPerformanceDiagnosticsAsync(showProgress: false);
    }

    private async Task LoadPerformanceDiagnosticsAsync(bool showProgress)
    {
        // isLoadingPerformance makes overlapping timer ticks drop out instead of stacking samples.
        if (isWindowClosing || isLoadingPerformance)
        {
            return;
        }

        isLoadingPerformance = true;

        // Captured once for the opening status text. Later checks read the navigation tag again,
        // because the user can switch pages during the await.
        bool isCurrentPagePerformance = GetCurrentNavigationTag() == "Performance";

        if (isCurrentPagePerformance)
        {
            PerformanceLiveStatusText.Text = "Live sampling";
        }

        if (showProgress && isCurrentPagePerformance)
        {
            PerformanceProgress.IsActive = true;
            PerformanceProgress.Visibility = Visibility.Visible;
            PerformanceWarningText.Text = "Live sampling CPU/processes, memory, disk, network, packet loss, and GPU telemetry...";
            SetPageLoading(PerformancePage, "Performance", true, "Starting live performance sampling...", "Sampling CPU, top processes, memory pressure, disk latency, network throughput, packet loss, and GPU counters.", AssistantPoseHappy);
        }

        // Declared outside the try so finally can compare it with activePerformanceLoadTask. It
        // stays null if Task.Run itself throws.
        Task<PerformanceDiagnosticsInfo>? loadTask = null;

        try
        {
            loadTask = Task.Run(() => new PerformanceDiagnosticsInfo());
            activePerformanceLoadTask =
                loadTask;

            var info = await loadTask;

            if (isWindowClosing)
            {
                return;
            }

            latestPerformanceDiagnostics = info;
            // The overlay, when one is open, gets every sample whichever page is shown.
            performanceOverlayWindow?.ApplyPerformance(info);

            if (GetCurrentNavigationTag() == "Performance")
            {
                ApplyPerformanceDiagnostics(info);
                hasLoadedPerformance = true;
                SetLastUpdatedForPage($"Performance updated {DateTime.Now:HH:mm:ss}", "Performance");
                PerformanceLiveStatusText.Text = performanceLiveEnabled
                ? $"Live {DateTime.Now:HH:mm:ss}"
                : "Paused";
            }
            else
            {
                // While another page is shown, the sample is kept through StoreBackgroundPageData
                // instead of being drawn.
                StoreBackgroundPageData("Performance", info);
            }
        }
        catch (Exception ex)
        {
            if (isWindowClosing)
            {
                return;
            }

            if (GetCurrentNavigationTag() == "Performance")
            {
                PerformanceWarningText.Text = "Performance diagnostics failed: " + ex.Message;
            }

            // Timer and initial loads pass showProgress as false, so their failures only set the
            // warning text and never open a dialog.
            if (showProgress && GetCurrentNavigationTag() == "Performance" && ShouldShowLoadFailureDialog("Performance"))
            {
                var dialog = new ContentDialog
                {
                    XamlRoot = RootGrid.XamlRoot,
                    Title = "Performance diagnostics failed",
                    Content = ex.Message,
                    CloseButtonText = "Close"
                };

                await dialog.ShowAsync();
            }
        }
        finally
        {
            // Clears the shared field only if it still points at this load's task, so a newer
            // load's task is never wiped.
            if (ReferenceEquals(activePerformanceLoadTask, loadTask))
            {
                activePerformanceLoadTask = null;
            }

            if (!isWindowClosing)
            {
                if (showProgress && GetCurrentNavigationTag() == "Performance")
                {
                    PerformanceProgress.IsActive = false;
                    PerformanceProgress.Visibility = Visibility.Collapsed;
                    SetPageLoading(PerformancePage, "Performance", false, "", "", AssistantPoseHappy);
                }

                // Shows "Paused" after a load only when live mode is off and the page has loaded
                // data at least once.
                if (GetCurrentNavigationTag() == "Performance" && !performanceLiveEnabled && hasLoadedPerformance)
                {
                    PerformanceLiveStatusText.Text = "Paused";
                }
            }

            isLoadingPerformance = false;
        }
    }
}
