/*
 * Handlers for the Windows Update maintenance buttons. Each one asks for confirmation in a
 * ContentDialog whose default button is Cancel, runs the reset off the UI thread and reports the
 * outcome in the update settings status bar. The policy resets then clear the matching loaded
 * flags and reload those cards. The cache reset also reads the service status again and checks
 * isWindowClosing after each await, so it stops touching the UI once the window starts closing.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Graphics;
using Windows.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Composition;
using System;
using System.Management;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.Json;
using DXGI = Vortice.DXGI;
using D3D = Vortice.Direct3D;
using OHM = OpenHardwareMonitor.Hardware;
using LHM = LibreHardwareMonitor.Hardware;
using Windows.Storage.Pickers;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Win32;
using WinUpdates;

namespace Selmeren.SysDiag
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Resets the update cache and then refreshes the service health display. A failed reset is
        /// still reported to the user, with a dialog and then a status message.
        /// </summary>
        private async void ResetUpdateComponentsButton_Click(object sender, RoutedEventArgs e)
        {
            // Opening a dialog on a window that is closing would fail, so the handler returns
            // before building one.
            if (isWindowClosing) return;
            ContentDialog dialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = "Reset Windows Update cache?",
                Content = "SysDiag will stop Windows Update services, rename the SoftwareDistribution and catroot2 cache folders to backup names, then start the services again.\n\nThis does not uninstall installed updates, but Windows may need to rebuild update history/cache information afterward.",
                PrimaryButtonText = "Reset cache",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close
            };
            ContentDialogResult result = await dialog.ShowAsync();
            // The dialog can stay open while the window starts closing, so both a cancel and a
            // closing window end the handler here.
            if (result != ContentDialogResult.Primary || isWindowClosing) return;
            
            // This is declared outside the try so that both the catch block and the code after
            // finally can read it.
            UpdateOperationResult? operationResult = null;
            try
            {
                // The busy state is turned on before the slow work, and the finally block is what
                // turns it off again.
                SetUpdateOperationBusy(true, "Resetting Windows Update cache...");
                operationResult = await RunShutdownTrackedAsync(() => new UpdateComponentRepair().ResetUpdateCache());
                if (isWindowClosing) return;
                
                // The services are stopped and started during the reset, so their status is read
                // fresh afterwards rather than reused from an earlier check.
                UpdateServices services = await RunShutdownTrackedAsync(() =>
                {
                    // A new UpdateServices instance is filled by CheckStatus, and only its
                    // Services collection is passed to ApplyUpdateServiceHealth.
                    UpdateServices result = new UpdateServices();
                    result.CheckStatus();
                    return result;
                });
                if (isWindowClosing) return;
                ApplyUpdateServiceHealth(services.Services);
            }
            catch (Exception ex)
            {
                if (isWindowClosing) return;
                // Any exception from the reset or the status check becomes a failed result that
                // keeps ex.Message and ex.HResult, so the user still sees a report.
                operationResult = new UpdateOperationResult(false, ex.Message, false, ex.HResult, 0);
            }
            finally
            {
                // The busy state is only cleared while the window is open, because the UI may
                // already be going away.
                if (!isWindowClosing)
                {
                    SetUpdateOperationBusy(false);
                }
            }
            
            // If neither the try nor the catch block assigned a result, a generic failure is
            // reported, so the dialog below always has something to show.
            operationResult ??= new UpdateOperationResult(false, "Windows Update cache reset did not return a result.", false, 0, 0);
            // The detailed result dialog is awaited first, and the short status message is set
            // only after the dialog closes.
            await ShowUpdateOperationResultAsync("Windows Update cache reset", operationResult);
            ShowUpdateSettingsStatus(
                operationResult.Success ? "Windows Update cache reset completed." : "Windows Update cache reset failed.",
                operationResult.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        }
        
        /// <summary>
        /// Resets only the WSUS, update source and detection frequency policy values, then reloads
        /// that card.
        /// </summary>
        private async void ResetUpdateServerPolicyButton_Click(object sender, RoutedEventArgs e)
        {
            ContentDialog dialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = "Reset WSUS/source policy?",
                Content = "This removes only the WSUS, update source and detection frequency values managed by this card.",
                PrimaryButtonText = "Reset",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close
            };
            ContentDialogResult result = await dialog.ShowAsync();
            if (result != ContentDialogResult.Primary) return;
            // The reset runs through Task.Run so the UI thread stays free while it works.
            UpdateOperationResult operationResult = await Task.Run(() => new UpdateServerPolicyConfiguration().Reset());
            ShowUpdateSettingsStatus(operationResult.Result,
                operationResult.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
            // The loaded flag is cleared before the loader is called, so the card is treated as
            // not yet loaded and is read again.
            updateServerPolicyLoaded = false;
            await LoadUpdateServerPolicyAsync();
        }
        
        private async void ResetUpdatePolicyButton_Click(object sender, RoutedEventArgs e)
        {
            ContentDialog dialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = "Reset SysDiag update policies?",
                Content = "Only the Windows Update policy values managed on this page will be removed. Domain and MDM policy are not changed.",
                PrimaryButtonText = "Reset",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close
            };
            ContentDialogResult result = await dialog.ShowAsync();
            if (result != ContentDialogResult.Primary) return;
            
            // Removes only the policy values this page manages, on a worker thread.
            UpdateOperationResult operationResult = await Task.Run(() => new UpdatePolicyConfiguration().Reset());
            ShowUpdateSettingsStatus(operationResult.Result,
                operationResult.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
            // Clearing the flag makes the following load read the policy card again.
            updatePolicyLoaded = false;
            await LoadUpdatePolicyAsync();
        }
        
        private async void ResetUpdateExperiencePolicyButton_Click(object sender, RoutedEventArgs e)
        {
            ContentDialog dialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = "Reset classic update experience policy?",
                Content = "This removes only the classic Windows Update experience policy values managed by this card.",
                PrimaryButtonText = "Reset",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close
            };
            ContentDialogResult result = await dialog.ShowAsync();
            if (result != ContentDialogResult.Primary) return;
            // Resetting the classic experience policy also changes what the automatic update
            // settings card shows.
            UpdateOperationResult operationResult = await Task.Run(() => new UpdateExperiencePolicyConfiguration().Reset());
            ShowUpdateSettingsStatus(operationResult.Result,
                operationResult.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
            // Both loaded flags are cleared because the experience policy and the automatic update
            // settings are shown on separate cards and both now need reading.
            updateExperiencePolicyLoaded = false;
            updateSettingsLoaded = false;
            // The two cards are reloaded one after the other, not in parallel.
            await LoadUpdateExperiencePolicyAsync();
            await LoadAutomaticUpdateSettingsAsync();
        }

        private async void ResetUpdateUserPolicyButton_Click(object sender, RoutedEventArgs e)
        {
            ContentDialog dialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = "Reset current-user Windows Update policy?",
                Content = "This removes only the current-user Windows Update policy values managed by this card.",
                PrimaryButtonText = "Reset",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close
            };
            ContentDialogResult result = await dialog.ShowAsync();
            if (result != ContentDialogResult.Primary) return;
            // Resets the current-user update policy on a worker thread.
            UpdateOperationResult operationResult = await Task.Run(() => new UpdateUserPolicyConfiguration().Reset());
            
            ShowUpdateSettingsStatus(operationResult.Result,
                operationResult.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
            // Current-user policy also feeds the automatic update settings, so both flags are
            // cleared and both cards are reloaded in order.
            updateUserPolicyLoaded = false;
            updateSettingsLoaded = false;
            await LoadUpdateUserPolicyAsync();
            await LoadAutomaticUpdateSettingsAsync();
        }
    }
}
