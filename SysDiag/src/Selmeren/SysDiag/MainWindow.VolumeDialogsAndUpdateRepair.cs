/*
 * Builds the dialogs that gather input for formatting and relabeling a volume, and handles two
 * buttons on the Windows Update card. The two volume methods check the partition first, then
 * collect input, and return either a draft or a label. They return null when a check fails or the
 * user cancels, and they change nothing on disk themselves. The service-repair handler runs its
 * work through RunShutdownTrackedAsync and checks isWindowClosing again after each await, so it
 * stops touching the UI once the window is closing. The deadline-policy reset runs on the thread
 * pool, shows its outcome and then reloads the card.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Text;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.Win32;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.Graphics;
using Windows.UI;
using WinRT.Interop;
using iTin.Core.Hardware.Common;
using iTin.Hardware.Specification;
using TextChangedEventArgs = Microsoft.UI.Xaml.Controls.TextChangedEventArgs;
using Vortice.DXGI;
using WinUpdates;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Returns null on every refusal or cancel, so callers can treat null as "do nothing". The
    /// checks run in this order: no volume, protected volume, offline or read-only, the user's
    /// choice in the dialog, and last the FAT32 size limit.
    /// </summary>
    private async Task<FormatVolumeDraft?> ShowFormatVolumeDialogAsync(PartitionRow partition)
    {
        if (!HasVolume(partition))
        {
            await ShowDiskManagerResultDialogAsync("No mounted volume", "This partition does not expose a mounted volume that can be formatted.");
            return null;
        }

        if (IsProtectedPartition(partition))
        {
            await ShowDiskManagerResultDialogAsync("Protected volume", "Boot/system volumes cannot be formatted from SysDiag.");
            return null;
        }

        if (partition.IsOffline || partition.IsReadOnly)
        {
            await ShowDiskManagerResultDialogAsync("Format unavailable", "Offline or read-only volumes cannot be formatted.");
            return null;
        }

        var filesystemBox = new ComboBox { Header = "File system", Width = 260 };
        foreach (var filesystem in new[] { "NTFS", "exFAT", "FAT32", "ReFS" })
        {
            filesystemBox.Items.Add(new ComboBoxItem { Content = filesystem });
        }

        var defaultFileSystem = GuessCurrentFileSystem(partition);
        // This array repeats the list used to fill the ComboBox, so each index matches an item.
        // For example, a guessed "exfat" matches index 1 because case is ignored, while an unknown
        // guess gives -1 and selection falls back to NTFS at index 0.
        var defaultSelectionIndex = Array.FindIndex(new[] { "NTFS", "exFAT", "FAT32", "ReFS" }, filesystem => string.Equals(filesystem, defaultFileSystem, StringComparison.OrdinalIgnoreCase));
        filesystemBox.SelectedIndex = defaultSelectionIndex < 0 ? 0 : defaultSelectionIndex;

        var labelBox = new TextBox { Header = "Volume label", PlaceholderText = "Optional", Text = partition.VolumeLabel, MaxLength = 32, Width = 320 };
        var quickFormatBox = new CheckBox { Content = "Quick format", IsChecked = true };
        var panel = new StackPanel { Spacing = 10 };
        panel.Children.Add(new TextBlock { Text = $"Target: Disk {partition.DiskNumber}, {partition.Number}\nDrive letter: {partition.DriveLetter}\nSize: {partition.Size}\nCurrent volume: {partition.Volume}", TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(filesystemBox);
        panel.Children.Add(labelBox);
        panel.Children.Add(quickFormatBox);
        panel.Children.Add(new TextBlock { Text = "Formatting erases the file system on this volume. SysDiag will ask one more time before applying it.", Foreground = WarningBrush, TextWrapping = TextWrapping.Wrap });

        // Cancel is the default button here, unlike the label dialog, which defaults to Continue.
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Format volume",
            Content = panel,
            PrimaryButtonText = "Continue",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return null;
        }

        // If nothing is selected, NTFS is used.
        var fileSystem = (filesystemBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "NTFS";
        // The label is trimmed, and an empty result is passed on as an empty label rather than
        // rejected.
        var label = labelBox.Text.Trim();
        var quickFormat = quickFormatBox.IsChecked == true;
        // This check runs only after the dialog because it depends on the chosen file system. It
        // compares the partition's byte size against Fat32WindowsFormatLimitBytes, and other file
        // systems skip it.
        if (fileSystem.Equals("FAT32", StringComparison.OrdinalIgnoreCase) && partition.SizeBytes > Fat32WindowsFormatLimitBytes)
        {
            await ShowDiskManagerResultDialogAsync("FAT32 size limit", "Windows Disk Management does not format FAT32 volumes larger than 32 GiB.");
            return null;
        }

        return new FormatVolumeDraft(fileSystem, label, quickFormat);
    }

    /// <summary>
    /// Returns the trimmed new label, which may be empty to clear the current one. It returns null
    /// when there is no volume, the user cancels or the label would not change.
    /// </summary>
    private async Task<string?> ShowLabelVolumeDialogAsync(PartitionRow partition)
    {
        if (!HasVolume(partition))
        {
            await ShowDiskManagerResultDialogAsync("No mounted volume", "This partition does not expose a mounted volume that can be relabeled.");
            return null;
        }

        var labelBox = new TextBox { Header = "Volume label", PlaceholderText = "New label", Text = partition.VolumeLabel, MaxLength = 32, Width = 320 };
        var panel = new StackPanel { Spacing = 10 };
        panel.Children.Add(new TextBlock { Text = $"Current label: {FormatEmptyLabel(partition.VolumeLabel)}\nLeave empty to clear the label.", TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(labelBox);

        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Set volume label",
            Content = panel,
            PrimaryButtonText = "Continue",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return null;
        }

        var newLabel = labelBox.Text.Trim();
        // The comparison is ordinal, so a change of case alone counts as a new label. For example,
        // "Data" to "DATA" goes ahead.
        if (string.Equals(newLabel, partition.VolumeLabel, StringComparison.Ordinal))
        {
            await ShowDiskManagerResultDialogAsync("Label unchanged", "The new label is the same as the current label.");
            return null;
        }

        return newLabel;
    }

    /// <summary>
    /// As an async void handler, it catches its own exceptions and reports them in the update
    /// status bar instead of letting them escape.
    /// </summary>
    private async void RepairUpdateServicesButton_Click(object sender, RoutedEventArgs e)
    {
        if (isWindowClosing)
        {
            return;
        }

        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Repair Windows Update services?",
            Content = "SysDiag will check the required Windows Update services, start stopped services, and change disabled required services back to their needed startup mode.",
            PrimaryButtonText = "Repair services",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        // The window may have started closing while the dialog was open, so this is checked again
        // before any work starts.
        if (isWindowClosing)
        {
            return;
        }

        try
        {
            SetUpdateOperationBusy(true, "Repairing Windows Update services...");
            // The work creates an UpdateServices instance, calls EnsureRunning on it and returns
            // it, so its Services collection can feed the health display afterwards.
            var result = await RunShutdownTrackedAsync(() =>
            {
                var updateServices = new WinUpdates.UpdateServices();
                updateServices.EnsureRunning();
                return updateServices;
            });
            // The repair may finish after the window has begun closing, and the UI is left alone
            // in that case.
            if (isWindowClosing)
            {
                return;
            }

            ApplyUpdateServiceHealth(result.Services);
            ShowUpdateSettingsStatus("Windows Update services checked and repaired.", InfoBarSeverity.Success);
        }
        catch (Exception ex)
        {
            // Errors that arrive during shutdown are dropped instead of being shown.
            if (isWindowClosing)
            {
                return;
            }

            ShowUpdateSettingsStatus($"Windows Update services: {ex.Message}", InfoBarSeverity.Error);
        }
        finally
        {
            // The finally block also runs after the early returns above. In those cases
            // isWindowClosing is true, so the busy state is left as it is.
            if (!isWindowClosing)
            {
                SetUpdateOperationBusy(false);
            }
        }
    }

    private async void ResetAutoRestartDeadlinePolicyButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Reset auto-restart deadline policy?",
            Content = "This removes only the legacy auto-restart deadline policy values managed by this card.",
            PrimaryButtonText = "Reset",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        // Reset runs on the thread pool. Its result has a Success flag and a Result message, and
        // the status bar shows both.
        var result = await Task.Run(() => new WinUpdates.UpdateAutoRestartDeadlinePolicyConfiguration().Reset());
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        // The loaded flag is cleared before the reload is awaited, so the card reads the policy
        // values again after the reset.
        updateAutoRestartDeadlinePolicyLoaded = false;
        await LoadUpdateAutoRestartDeadlinePolicyAsync();
    }
}
