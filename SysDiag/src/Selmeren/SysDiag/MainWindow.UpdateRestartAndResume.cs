/*
 * Handles the update page's restart and resume buttons. Each sits behind a confirmation dialog
 * whose default button is Cancel and routes the chosen operation through the shared
 * tracked-operation runner.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using WinRT.Interop;
using WinUpdates;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    private async void RestartForUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        // Close is the default button, so Enter cancels; only the primary button leads to the
        // restart.
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Restart this computer now?",
            Content = "Open work will be interrupted. Windows will restart immediately to finish pending updates.",
            PrimaryButtonText = "Restart now",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };

        var choice = await dialog.ShowAsync();
        if (choice != ContentDialogResult.Primary)
        {
            return;
        }

        // A null or successful result from the tracked runner shows no dialog; only a failed
        // result is reported.
        var result = await RunTrackedUpdateOperationAsync("Restarting for updates...", () => new UpdateRestartController().RestartNow());
        if (result is not null && !result.Success)
        {
            await ShowUpdateOperationResultAsync("Restart", result);
        }
    }

    private async void ResumeUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Resume automatic updates?",
            Content = "Windows Update will be allowed to search, download, and install updates again according to the current settings and policy.",
            PrimaryButtonText = "Resume updates",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };

        var choice = await dialog.ShowAsync();
        if (choice != ContentDialogResult.Primary)
        {
            return;
        }

        var result = await RunTrackedUpdateOperationAsync("Resuming automatic updates...", () => new AutomaticUpdateConfiguration().Resume());
        // A null result from the runner ends the handler without a dialog, status change or
        // reload.
        if (result is null)
        {
            return;
        }

        await ShowUpdateOperationResultAsync("Resume updates", result);
        // The status bar reuses the operation's Result text, marked as success or error, before
        // the update list is reloaded.
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        await LoadUpdatesAsync();
    }
}
