/*
 * Event handlers in the main window that save Windows Update source policy, the Microsoft Update
 * opt-in and current-user update policy, and that enable or disable the selected startup entry.
 * Each one follows the same path: read the current controls into a request, ask for confirmation
 * in a ContentDialog, run the write on a thread-pool thread through Task.Run, then report the
 * outcome. The three update handlers then clear the matching "loaded" flag and reload, so the form
 * is refilled from stored values. The startup method also refuses to start while a startup load or
 * edit is already in progress, and it locks its buttons until the work finishes.
 */
using System.Text.Json.Nodes;
using System.IO.Compression;
using System.Text.Json;
using System.Security.Cryptography;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Runtime.InteropServices.ComTypes;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Provider;
using Windows.Storage.Streams;
using WinRT.Interop;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private async void SaveUpdateServerPolicyButton_Click(object sender, RoutedEventArgs e)
    {
        // Each field is read from the controls at click time. For the trusted publisher and
        // internet fallback combos, ReadComboTag is called with -1, and any negative result
        // becomes null. For example, a tag of -1 passes null, while a tag of 0 or 2 passes through
        // unchanged.
        var requested = new WinUpdates.UpdateServerPolicySettings(
            ConfigureWsusServerPolicy.IsChecked == true,
            WsusServerTextBox.Text.Trim(),
            WsusStatusServerTextBox.Text.Trim(),
            WsusAlternateServerTextBox.Text.Trim(),
            WsusFillEmptyContentUrls.IsChecked == true,
            WsusDoNotEnforceTlsPinning.IsChecked == true,
            ReadComboTag(WsusProxyBehaviorPolicy, 0),
            ConfigureWsusTargetGroupPolicy.IsChecked == true,
            WsusTargetGroupTextBox.Text.Trim(),
            ReadComboTag(WsusTrustedPublisherPolicy, -1) is >= 0 ? ReadComboTag(WsusTrustedPublisherPolicy, -1) : null,
            ReadComboTag(WsusInternetFallbackPolicy, -1) is >= 0 ? ReadComboTag(WsusInternetFallbackPolicy, -1) : null,
            ConfigureUpdateClassSourcePolicy.IsChecked == true,
            ReadComboTag(FeatureUpdateSourcePolicy, 1),
            ReadComboTag(QualityUpdateSourcePolicy, 1),
            ReadComboTag(DriverUpdateSourcePolicy, 1),
            ReadComboTag(OtherUpdateSourcePolicy, 1),
            ConfigureDetectionFrequencyPolicy.IsChecked == true,
            ReadNumberBox(DetectionFrequencyHours, 22));

        // DefaultButton is Close, so pressing Enter cancels instead of writing machine policy.
        var confirm = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Save WSUS/source policy?",
            Content = "This writes local computer policy values for WSUS, update source selection and detection frequency. Domain or MDM policy can override them.",
            PrimaryButtonText = "Save",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        // Cancelling returns before anything is written and does not reload the form, so unsaved
        // edits stay on screen.
        if (await confirm.ShowAsync() != ContentDialogResult.Primary) return;

        // Apply runs off the UI thread, and its result supplies both the Success flag and the
        // status text shown afterwards.
        var result = await Task.Run(() => new WinUpdates.UpdateServerPolicyConfiguration().Apply(requested));
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        // The flag is reset before the reload, so the form is refreshed from what was stored
        // rather than left as typed.
        updateServerPolicyLoaded = false;
        await LoadUpdateServerPolicyAsync();
    }

    private async void SaveUpdateSourceButton_Click(object sender, RoutedEventArgs e)
    {
        // The toggle's current position is the requested state, because the user has already
        // flipped it before pressing save.
        var enabled = MicrosoftUpdateToggle.IsOn;
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = enabled ? "Enable Microsoft Update?" : "Disable Microsoft Update?",
            Content = enabled
                ? "Windows Update will also search for updates for Office and other supported Microsoft products."
                : "Windows itself will continue receiving updates, but other Microsoft products may no longer be included.",
            PrimaryButtonText = enabled ? "Enable" : "Disable",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };

        var result = await dialog.ShowAsync();
        // On cancel the sources are reloaded anyway, which puts the already-flipped toggle back to
        // the actual stored state.
        if (result != ContentDialogResult.Primary)
        {
            updateSourcesLoaded = false;
            await LoadUpdateSourcesAsync();
            return;
        }

        // The busy state is set before the background call and cleared after it, on the UI thread,
        // before the status is shown.
        SetUpdateOperationBusy(true, enabled ? "Enabling Microsoft Update..." : "Disabling Microsoft Update...");
        var operation = await Task.Run(() => new WinUpdates.UpdateSourceManager().SetMicrosoftUpdateEnabled(enabled));
        SetUpdateOperationBusy(false, null);
        ShowUpdateSettingsStatus(operation.Result, operation.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        updateSourcesLoaded = false;
        await LoadUpdateSourcesAsync();
    }

    private async void SaveUpdateUserPolicyButton_Click(object sender, RoutedEventArgs e)
    {
        // Four combos go through ToNullablePolicy after being read with -1. The access mode is
        // passed as a plain number read with 0, so it always has a value.
        var requested = new WinUpdates.UpdateUserPolicySettings(
            ToNullablePolicy(ReadComboTag(UserRemoveWindowsUpdateFeaturesPolicy, -1)),
            ToNullablePolicy(ReadComboTag(UserDisableWindowsUpdateAccessPolicy, -1)),
            ReadComboTag(UserDisableWindowsUpdateAccessMode, 0),
            ToNullablePolicy(ReadComboTag(UserHideInstallUpdatesAndShutdownPolicy, -1)),
            ToNullablePolicy(ReadComboTag(UserDefaultShutdownUpdateOptionPolicy, -1)));

        var confirm = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Save current-user Windows Update policy?",
            Content = "This writes HKCU policy values for the signed-in Windows account. These can hide or limit Windows Update features for this user only.",
            PrimaryButtonText = "Save user policy",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        if (await confirm.ShowAsync() != ContentDialogResult.Primary) return;

        var result = await Task.Run(() => new WinUpdates.UpdateUserPolicyConfiguration().Apply(requested));
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        updateUserPolicyLoaded = false;
        // Both flags are reset and both views reloaded, so the automatic update settings view is
        // also refreshed after the HKCU policy changes.
        updateSettingsLoaded = false;
        await LoadUpdateUserPolicyAsync();
        await LoadAutomaticUpdateSettingsAsync();
    }

    private async Task SetSelectedStartupEntryEnabledAsync(bool enabled)
    {
        // The method returns silently when nothing is selected, when the row cannot be toggled, or
        // while the startup list is loading or another edit is running.
        if (StartupEntryList.SelectedItem is not StartupEntryRow row || !row.CanToggle || isLoadingStartup || isEditingStartup) return;

        // Unlike the policy dialogs, DefaultButton is Primary, so Enter confirms the change.
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = enabled ? "Enable startup entry?" : "Disable startup entry?",
            Content = $"{row.Name}\n\n" +
                      $"Source: {row.Source}\n" +
                      $"Location: {row.Location}\n\n" +
                      (enabled
                          ? "This allows the item to start with Windows again."
                          : "This keeps the entry but blocks it from starting with Windows."),
            PrimaryButtonText = enabled ? "Enable" : "Disable",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary
        };

        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

        // isEditingStartup is set only after confirmation, which blocks re-entry. All action
        // buttons are disabled until the finally block runs.
        isEditingStartup = true;
        RefreshStartupButton.IsEnabled = false;
        EnableStartupEntryButton.IsEnabled = false;
        DisableStartupEntryButton.IsEnabled = false;
        CopyStartupCommandButton.IsEnabled = false;
        OpenStartupFileButton.IsEnabled = false;
        StartupProgress.IsActive = true;
        StartupProgress.Visibility = Visibility.Visible;
        SetPageLoading(StartupPage, "Startup", true, enabled ? "Enabling startup entry..." : "Disabling startup entry...", "Changing Windows startup approval or scheduled task state, then refreshing the startup inventory.", AssistantPosePointing);

        try
        {
            // The work runs on a background thread. The inventory is reloaded only on success, so
            // after a failure the list keeps its previous state.
            var result = await Task.Run(() => new StartupEntryWork(row, enabled).Execute());
            await ShowDiskManagerResultDialogAsync(result.Success ? result.Operation : "Startup action failed", result.Message);
            if (result.Success)
            {
                await LoadStartupAutostartAsync();
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and shown in the same dialog style as a reported failure.
            App.LogException("SetSelectedStartupEntryEnabledAsync", ex);
            await ShowDiskManagerResultDialogAsync("Startup action failed", ex.Message);
        }
        finally
        {
            StartupProgress.IsActive = false;
            StartupProgress.Visibility = Visibility.Collapsed;
            SetPageLoading(StartupPage, "Startup", false, "", "", AssistantPosePointing);
            // In the finally block the edit flag is cleared first. Refresh is re-enabled
            // unconditionally, but UpdateStartupActionButtons decides the other buttons from the
            // current selection.
            isEditingStartup = false;
            RefreshStartupButton.IsEnabled = true;
            UpdateStartupActionButtons();
        }
    }
}
