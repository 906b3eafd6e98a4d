/*
 * Downloads the user's selected Windows updates after confirmation and then refreshes the update
 * list. It needs the pending-update collection, the update state and the error store to have been
 * loaded first. Updates that are already downloaded are filtered out before anything is shown.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinUpdates;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    private async void DownloadUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        if (this.pendingUpdates == null || this.updateState == null || this.updateErrors == null)
        {
            return;
        }

        // With nothing left to download after the filter, no dialog is shown.
        var selected = this.GetSelectedVisibleUpdates().Where(update => !update.IsDownloaded).ToList();
        if (selected.Count == 0)
        {
            return;
        }

        // The sizes are summed as ulong starting from 0UL. For example, 100 MB and 50 MB give a
        // reported maximum of 150 MB.
        var totalSize = selected.Aggregate(0UL, (total, update) => total + update.MaximumDownloadSize);
        var dialog = new ContentDialog
        {
            XamlRoot = this.RootGrid.XamlRoot,
            Title = $"Download {selected.Count} " + (selected.Count == 1 ? "update?" : "updates?"),
            Content = $"Maximum reported download size: {FormatBytes(totalSize)}.\n\nLicense terms required by the selected updates will be accepted.",
            PrimaryButtonText = "Download",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary
        };

        var answer = await dialog.ShowAsync();
        if (answer != ContentDialogResult.Primary)
        {
            return;
        }

        // Only the identities of the filtered selection are passed to the downloader.
        var result = await this.RunTrackedUpdateOperationAsync(
            "Downloading selected Windows updates...",
            () => new DownloadUpdates().Download(this.pendingUpdates, selected.Select(update => update.Identity), this.updateState, this.updateErrors));

        // A null result from the tracked runner ends the handler without showing a result or
        // reloading the list.
        if (result == null)
        {
            return;
        }

        await this.ShowUpdateOperationResultAsync("Update download", result);
        await this.LoadUpdatesAsync();
    }
}
