/*
 * Creates and formats a new partition in a chosen unallocated range after two user steps. The
 * first step collects the size, file system, label and drive letter, and the second confirms them.
 * The work runs on a thread-pool thread while the disk view shows a busy state. The outcome
 * appears in a result dialog, and the storage view is then reloaded.
 */
using System;
using System.Threading.Tasks;
using DiskInfoToolkit;
using Hardware;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    private async Task CreateSimpleVolumeAsync(PartitionRow range)
    {
        // A disk edit already in progress makes this call do nothing.
        if (this.isEditingDisk)
        {
            return;
        }

        // A null draft means the user backed out of the options step, so nothing is shown or
        // changed.
        var draft = await this.ChooseCreateSimpleVolumeAsync(range);
        if (draft == null)
        {
            return;
        }

        // Close is the default button, so pressing Enter cancels instead of creating. A blank
        // drive letter reads "next available", and "e" shows as "E:".
        var dialog = new ContentDialog
        {
            XamlRoot = this.RootGrid.XamlRoot,
            Title = "Create simple volume?",
            Content =
                $"Disk {range.DiskNumber}, unallocated space\n" +
                $"Offset: {FormatBytes(range.OffsetBytes)}\n" +
                $"Size: {FormatBytes(draft.SizeBytes)}\n" +
                $"File system: {draft.FileSystem}\n" +
                $"Label: {FormatEmptyLabel(draft.Label)}\n" +
                "Drive letter: " + (string.IsNullOrWhiteSpace(draft.DriveLetter) ? "next available" : draft.DriveLetter.ToUpperInvariant() + ":") + "\n\n" +
                "This creates and formats a live partition. Make sure the selected unallocated space is correct.",
            PrimaryButtonText = "Create volume",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };

        var result = await dialog.ShowAsync();
        if (result != ContentDialogResult.Primary)
        {
            return;
        }

        this.SetDiskBusy(true, "Creating simple volume...");
        try
        {
            // Execute runs off the UI thread so the window stays responsive. Its result is then
            // read back on the UI context.
            var operation = await Task.Run(() => new CreateVolumeWork(range, draft).Execute());

            // The busy state is cleared before the dialog so the result dialog is not shown over
            // the busy overlay.
            this.SetDiskBusy(false, "");
            await this.ShowDiskManagerResultDialogAsync(
                operation.Success ? "Simple volume created" : "Create simple volume failed",
                FormatSimpleVolumeManagerActionResult(operation));

            // The storage view is reloaded even when the operation reports failure, because the
            // disk may have been partly changed.
            await this.LoadStorageAsync();
        }
        catch (Exception ex)
        {
            // Any exception thrown inside the try clears the busy state and shows the exception
            // message.
            this.SetDiskBusy(false, "");
            await this.ShowDiskManagerResultDialogAsync(
                "Create simple volume failed",
                "SysDiag could not create a simple volume.\n\n" +
                ex.Message);
        }
    }
}
