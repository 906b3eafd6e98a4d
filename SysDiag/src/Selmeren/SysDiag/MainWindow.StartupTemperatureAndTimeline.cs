/*
 * Holds the timer for the startup assistant bubble and builds the Timeline page. The page is built
 * by running ProblemCorrelationTimeline on a shutdown-tracked background task and passing the
 * result to ApplyCorrelationTimeline.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using LanmeRix;
using LanmeRix.Correlation;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private readonly Microsoft.UI.Xaml.DispatcherTimer startupAssistantBubbleTimer;

    /// <summary>
    /// isLoadingTimeline makes a second call during a scan return at once. RefreshTimelineButton
    /// stays disabled until the finally block, and only if the window remains open.
    /// </summary>
    private async Task LoadTimelineAsync()
    {
        if (isWindowClosing || isLoadingTimeline)
        {
            return;
        }

        isLoadingTimeline = true;
        RefreshTimelineButton.IsEnabled = false;
        TimelineProgress.IsActive = true;
        TimelineProgress.Visibility = Visibility.Visible;
        TimelineWarningText.Text = "Reading event logs, Reliability Monitor, Windows Update history, crash dumps, and current device state...";
        SetPageLoading(TimelinePage, "Timeline", true, "Building problem timeline...", "Correlating event logs, Reliability Monitor, Windows Update history, crash dumps, services, devices, and current system state.", AssistantPosePointing);

        try
        {
            // The timeline constructor does all the correlation work off the UI thread. Its task
            // is recorded until it ends.
            var timeline = await RunShutdownTrackedAsync(() => new ProblemCorrelationTimeline());

            // The window may have begun closing while the scan ran; returning skips applying
            // results to controls.
            if (isWindowClosing)
            {
                return;
            }

            ApplyCorrelationTimeline(timeline);
            hasLoadedTimeline = true;
            SetLastUpdatedForPage($"Timeline updated {DateTime.Now:HH:mm:ss}", "Timeline");
        }
        catch (Exception ex)
        {
            if (isWindowClosing)
            {
                return;
            }

            TimelineWarningText.Text = "Timeline scan failed: " + ex.Message;

            // The dialog appears only if the Timeline page is still current and no loading overlay
            // covers the window.
            if (ShouldShowLoadFailureDialog("Timeline"))
            {
                var dialog = new ContentDialog
                {
                    XamlRoot = RootGrid.XamlRoot,
                    Title = "Timeline scan failed",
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
                TimelineProgress.IsActive = false;
                TimelineProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(TimelinePage, "Timeline", false, "", "", AssistantPosePointing);
                RefreshTimelineButton.IsEnabled = true;
            }

            // Cleared after the closing check so the flag never stays set, even during shutdown.
            isLoadingTimeline = false;
        }
    }
}
