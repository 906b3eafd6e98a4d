/*
 * Runs the scan for the Reliability, Repair, Security and Startup pages, and pauses automatic
 * updates. Each page loader follows the same sequence. It guards against a second run, locks its
 * buttons, shows a spinner and loading overlay, and awaits the scan through
 * RunShutdownTrackedAsync. On success it applies the result; on failure it shows the error, and in
 * both cases it restores the controls. The shared isWindowClosing flag is checked after every
 * await so that no control is touched once the window starts closing. The update-pause handler
 * confirms with the user first, then refreshes the Updates page.
 */
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Text.Json;
using Windows.System;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Loads reliability history into the Reliability page. The scan itself is the construction of
    /// ReliabilityHistoryInfo, and ApplyReliabilityHistory renders the result.
    /// </summary>
    private async System.Threading.Tasks.Task LoadReliabilityAsync()
    {
        // The isLoadingReliability flag makes a second click or call a no-op while a scan is in
        // flight, so only one scan runs at a time.
        if(isWindowClosing || isLoadingReliability) return;
        isLoadingReliability = true;
        RefreshReliabilityButton.IsEnabled = false;
        ReliabilityProgress.IsActive = true;
        ReliabilityProgress.Visibility = Visibility.Visible;
        ReliabilityWarningText.Text = "Reading Windows Reliability Monitor records and stability index samples...";
        SetPageLoading(ReliabilityPage, "Reliability", true, "Reading reliability history...", "Collecting app crashes, Windows crashes, update failures, driver failures, hardware errors, and stability scores.", AssistantPoseExplain);
        try
        {
            // The info object is built inside the lambda passed to RunShutdownTrackedAsync, so all
            // the reading happens within that tracked call rather than here.
            var info = await RunShutdownTrackedAsync(() => new LanmeRix.Reliability.ReliabilityHistoryInfo());
            // The window may have begun closing during the await, and the controls below must not
            // be updated after that point.
            if(isWindowClosing) return;
            ApplyReliabilityHistory(info);
            // This flag is set only on success, so a failed scan leaves the page marked as not yet
            // loaded.
            hasLoadedReliability = true;
            SetLastUpdatedForPage($"Reliability updated {DateTime.Now:HH:mm:ss}", "Reliability");
        }
        catch(Exception e)
        {
            if(isWindowClosing) return;
            ReliabilityWarningText.Text = $"Reliability history scan failed: {e.Message}";
            // The error text is always written to the warning line, but the modal dialog only
            // appears when ShouldShowLoadFailureDialog allows it for this page.
            if(ShouldShowLoadFailureDialog("Reliability"))
            {
                var dlg = new ContentDialog { XamlRoot = RootGrid.XamlRoot, Title = "Reliability history scan failed", Content = e.Message, CloseButtonText = "Close" };
                await dlg.ShowAsync();
            }
        }
        finally
        {
            // While closing, the UI reset is skipped, but the loading flag below is still cleared
            // so the guard at the top never stays stuck.
            if(!isWindowClosing)
            {
                ReliabilityProgress.IsActive = false;
                ReliabilityProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(ReliabilityPage, "Reliability", false);
                RefreshReliabilityButton.IsEnabled = true;
            }
            isLoadingReliability = false;
        }
    }

    /// <summary>
    /// Same sequence as the reliability loader, applied to repair readiness. No placeholder status
    /// text is set beforehand, and failures are reported in RepairLastResultText.
    /// </summary>
    private async System.Threading.Tasks.Task LoadRepairCenterStatusAsync()
    {
        if(isWindowClosing || isLoadingRepair) return;
        isLoadingRepair = true;
        RefreshRepairStatusButton.IsEnabled = false;
        RepairProgress.IsActive = true;
        RepairProgress.Visibility = Visibility.Visible;
        SetPageLoading(RepairPage, "Repair", true, "Checking repair readiness...", "Checking administrator state, restore point support, Windows repair tools, update services, and driver repair options.", AssistantPoseCalm);
        try
        {
            var info = await RunShutdownTrackedAsync(() => new LanmeRix.Repair.RepairReadinessInfo());
            if(isWindowClosing) return;
            ApplyRepairStatus(info);
            hasLoadedRepair = true;
            SetLastUpdatedForPage($"Repair status updated {DateTime.Now:HH:mm:ss}", "Repair");
        }
        catch(Exception e)
        {
            if(isWindowClosing) return;
            RepairLastResultText.Text = $"Repair status failed: {e.Message}";
            if(ShouldShowLoadFailureDialog("Repair"))
            {
                var dlg = new ContentDialog { XamlRoot = RootGrid.XamlRoot, Title = "Repair status failed", Content = e.Message, CloseButtonText = "Close" };
                await dlg.ShowAsync();
            }
        }
        finally
        {
            if(!isWindowClosing)
            {
                RepairProgress.IsActive = false;
                RepairProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(RepairPage, "Repair", false);
                RefreshRepairStatusButton.IsEnabled = true;
            }
            isLoadingRepair = false;
        }
    }

    /// <summary>
    /// Same sequence, applied to the security posture. The scan is the construction of
    /// SecurityPostureInfo, and ApplySecurityPosture renders it.
    /// </summary>
    private async System.Threading.Tasks.Task LoadSecurityPostureAsync()
    {
        if(isWindowClosing || isLoadingSecurity) return;
        isLoadingSecurity = true;
        RefreshSecurityButton.IsEnabled = false;
        SecurityProgress.IsActive = true;
        SecurityProgress.Visibility = Visibility.Visible;
        SecurityWarningText.Text = "Reading Secure Boot, TPM, Defender, firewall, UAC, BitLocker, VBS, and update-reboot state...";
        SetPageLoading(SecurityPage, "Security", true, "Checking security posture...", "Reading Secure Boot, TPM, BitLocker, Defender, firewall, UAC, local administrators, remote access, SMB shares, VBS, and warnings.", AssistantPoseGentle);
        try
        {
            // The global:: prefix makes this name resolve from the root namespace, so it is not
            // resolved relative to the enclosing Selmeren.SysDiag namespace.
            var info = await RunShutdownTrackedAsync(() => new global::SysDiag.Core.SecurityPosture.SecurityPostureInfo());
            if(isWindowClosing) return;
            ApplySecurityPosture(info);
            hasLoadedSecurity = true;
            SetLastUpdatedForPage($"Security updated {DateTime.Now:HH:mm:ss}", "Security");
        }
        catch(Exception e)
        {
            if(isWindowClosing) return;
            SecurityWarningText.Text = $"Security posture scan failed: {e.Message}";
            if(ShouldShowLoadFailureDialog("Security"))
            {
                var dlg = new ContentDialog { XamlRoot = RootGrid.XamlRoot, Title = "Security posture scan failed", Content = e.Message, CloseButtonText = "Close" };
                await dlg.ShowAsync();
            }
        }
        finally
        {
            if(!isWindowClosing)
            {
                SecurityProgress.IsActive = false;
                SecurityProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(SecurityPage, "Security", false);
                RefreshSecurityButton.IsEnabled = true;
            }
            isLoadingSecurity = false;
        }
    }

    /// <summary>
    /// Same sequence for startup entries, with one difference. The four entry-action buttons are
    /// also disabled during the scan, so no enable, disable, copy or open action can run against a
    /// list that is being replaced.
    /// </summary>
    private async System.Threading.Tasks.Task LoadStartupAutostartAsync()
    {
        if(isWindowClosing || isLoadingStartup) return;
        isLoadingStartup = true;
        RefreshStartupButton.IsEnabled = false;
        EnableStartupEntryButton.IsEnabled = false;
        DisableStartupEntryButton.IsEnabled = false;
        CopyStartupCommandButton.IsEnabled = false;
        OpenStartupFileButton.IsEnabled = false;
        StartupProgress.IsActive = true;
        StartupProgress.Visibility = Visibility.Visible;
        StartupWarningText.Text = "Scanning startup locations, Startup folders, logon and boot scheduled tasks, and automatic services...";
        SetPageLoading(StartupPage, "Startup", true, "Scanning startup entries...", "Checking startup locations, Startup folders, scheduled tasks, boot drivers, automatic services, and missing entries.", AssistantPosePointing);
        try
        {
            var info = await RunShutdownTrackedAsync(() => new LanmeRix.Startup.StartupAutostartInfo());
            if(isWindowClosing) return;
            ApplyStartupAutostart(info);
            hasLoadedStartup = true;
            SetLastUpdatedForPage($"Startup updated {DateTime.Now:HH:mm:ss}", "Startup");
        }
        catch(Exception e)
        {
            if(isWindowClosing) return;
            StartupWarningText.Text = $"Startup analyzer failed: {e.Message}";
            if(ShouldShowLoadFailureDialog("Startup"))
            {
                var dlg = new ContentDialog { XamlRoot = RootGrid.XamlRoot, Title = "Startup analyzer failed", Content = e.Message, CloseButtonText = "Close" };
                await dlg.ShowAsync();
            }
        }
        finally
        {
            if(!isWindowClosing)
            {
                StartupProgress.IsActive = false;
                StartupProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(StartupPage, "Startup", false);
                RefreshStartupButton.IsEnabled = true;
                // Instead of turning the action buttons back on unconditionally, their state is
                // handed to UpdateStartupActionButtons. The refresh button alone is re-enabled
                // directly.
                UpdateStartupActionButtons();
            }
            isLoadingStartup = false;
        }
    }

    /// <summary>
    /// Asks for confirmation, pauses automatic updates through
    /// WinUpdates.AutomaticUpdateConfiguration, reports the outcome, and reloads the Updates page.
    /// Being async void, any exception here escapes to the dispatcher instead of to a caller.
    /// </summary>
    private async void PauseUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Pause automatic updates temporarily?",
            Content = "This uses the public Windows Update Agent pause call. Windows treats it as temporary for a short maintenance window.",
            PrimaryButtonText = "Pause updates",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        // The close button is the default, so pressing Enter or dismissing the dialog counts as
        // cancel, and only the primary button continues.
        if(await dlg.ShowAsync() != ContentDialogResult.Primary) return;
        // The anonymous delegate defers the Pause call until RunTrackedUpdateOperationAsync
        // invokes it, and the message is passed along as its progress text.
        var result = await RunTrackedUpdateOperationAsync("Pausing automatic updates...", delegate { return new WinUpdates.AutomaticUpdateConfiguration().Pause(); });
        // When the tracked operation returns null, the handler stops without showing a result
        // dialog, setting a status, or reloading.
        if(result == null) return;
        await ShowUpdateOperationResultAsync("Pause updates", result);
        // The Success flag chooses the status severity, Success or Error. The same Result text
        // appears both here and in the dialog above.
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        // Reloading the Updates page lets it reflect the new pause state. This happens after the
        // result dialog closes, whether or not the pause succeeded.
        await LoadUpdatesAsync();
    }
}
