/*
 * Loads the Power and Reliability pages. In each, a per-page flag blocks re-entry, the page shows
 * progress, and the diagnostics object is built on a shutdown-tracked background task. After the
 * await, the window-closing flag decides whether controls are touched. Results go to
 * ApplyPowerDiagnostics or ApplyReliabilityHistory. A failure sets the warning text and, if
 * ShouldShowLoadFailureDialog allows, opens a dialog. BatteryReportButton is disabled at the start
 * of both loads and enabled again in both finally blocks.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Win32;
using LanmeRix;
using LanmeRix.Power;
using LanmeRix.Reliability;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.UI;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private async Task LoadPowerDiagnosticsAsync()
    {
        if (isWindowClosing || isLoadingPower)
        {
            return;
        }

        isLoadingPower = true;
        // All four power buttons are disabled during the scan. Refresh and battery report are
        // re-enabled directly in finally, while the two toggles are left to
        // UpdatePowerActionButtons.
        RefreshPowerButton.IsEnabled = false;
        ToggleFastStartupButton.IsEnabled = false;
        ToggleHibernateButton.IsEnabled = false;
        BatteryReportButton.IsEnabled = false;
        PowerProgress.IsActive = true;
        PowerProgress.Visibility = Visibility.Visible;
        PowerWarningText.Text = "Reading battery, power plan, sleep states, wake timers, power requests, last wake, and recent power events...";
        SetPageLoading(PowerPage, "Power", true, "Scanning power diagnostics...", "Reading battery health, power plan, sleep states, wake timers, blockers, and recent power events.", AssistantPoseThinking);

        try
        {
            // The constructor runs on the thread pool, and RunShutdownTrackedAsync keeps the task
            // in shutdownTrackedTasks until it completes.
            var info = await RunShutdownTrackedAsync(() => new PowerDiagnosticsInfo());

            // The window may have begun closing during the await; returning skips applying results
            // to controls.
            if (isWindowClosing)
            {
                return;
            }

            ApplyPowerDiagnostics(info);
            hasLoadedPower = true;
            SetLastUpdatedForPage($"Power updated {DateTime.Now:HH:mm:ss}", "Power");
        }
        catch (Exception ex)
        {
            if (isWindowClosing)
            {
                return;
            }

            PowerWarningText.Text = "Power diagnostics failed: " + ex.Message;

            if (ShouldShowLoadFailureDialog("Power"))
            {
                var dialog = new ContentDialog
                {
                    XamlRoot = RootGrid.XamlRoot,
                    Title = "Power diagnostics failed",
                    Content = ex.Message,
                    CloseButtonText = "Close"
                };

                await dialog.ShowAsync();
            }
        }
        finally
        {
            // Controls are reset only while the window stays open. The flag is cleared in every
            // case so a later refresh is not blocked.
            if (!isWindowClosing)
            {
                PowerProgress.IsActive = false;
                PowerProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(PowerPage, "Power", false, "", "", AssistantPoseThinking);
                RefreshPowerButton.IsEnabled = true;
                BatteryReportButton.IsEnabled = true;
                UpdatePowerActionButtons();
            }

            isLoadingPower = false;
        }
    }

    private async Task LoadReliabilityInfoAsync()
    {
        if (isWindowClosing || isLoadingReliability)
        {
            return;
        }

        isLoadingReliability = true;

        // Unlike the power loader, the busy UI is set inside the try, so an exception while
        // setting it still reaches the catch and the finally.
        try
        {
            BatteryReportButton.IsEnabled = false;
            ReliabilityProgress.IsActive = true;
            ReliabilityProgress.Visibility = Visibility.Visible;
            ReliabilityWarningText.Text = "Reading Reliability Monitor records, system instability events, Windows Update history, crash dumps, and current rolling telemetry...";
            SetPageLoading(ReliabilityPage, "Reliability", true, "Reading reliability history...", "Scanning Reliability Monitor, System event log, Windows Update history, and dump files.", AssistantPosePointing);

            // Builds ReliabilityHistoryInfo on a shutdown-tracked background task.
            var info = await RunShutdownTrackedAsync(() => new ReliabilityHistoryInfo());

            if (isWindowClosing)
            {
                return;
            }

            ApplyReliabilityHistory(info);
            hasLoadedReliability = true;
            SetLastUpdatedForPage($"History updated {DateTime.Now:HH:mm:ss}", "Reliability");
        }
        catch (Exception ex)
        {
            if (isWindowClosing)
            {
                return;
            }

            ReliabilityWarningText.Text = "Reliability diagnostics failed: " + ex.Message;

            if (ShouldShowLoadFailureDialog("Reliability"))
            {
                var dialog = new ContentDialog
                {
                    XamlRoot = RootGrid.XamlRoot,
                    Title = "Reliability diagnostics failed",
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
                ReliabilityProgress.IsActive = false;
                ReliabilityProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(ReliabilityPage, "Reliability", false, "", "", AssistantPosePointing);
            }

            // These two lines run after the closing check, so the flag drops and the button is
            // re-enabled even while the window closes.
            isLoadingReliability = false;
            BatteryReportButton.IsEnabled = true;
        }
    }
}
