/*
 * Shows modal dialogs that collect and check user choices for disk-management actions: a
 * restore-point folder, a drive letter, a resize target, a new simple volume and format options.
 * Each method builds its controls in code, hosts them in a ContentDialog attached to RootGrid's
 * XamlRoot, awaits ShowAsync, and reads the controls only after the primary button was pressed.
 * Cancelling or failing a check returns null; failed checks are first explained through
 * ShowDiskManagerResultDialogAsync. Drive-letter availability is judged from the partitions in
 * diskManagerRows, so those rows must be current before these dialogs open. None of these methods
 * applies a change itself; each only returns the chosen values.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Microsoft.UI.Text;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Hardware;

namespace Selmeren.SysDiag
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Returns the full path of the chosen folder, or null when the picker is dismissed without
        /// a choice.
        /// </summary>
        private async Task<string?> ChooseNewRestorePointDestinationAsync()
        {
            var picker = new Windows.Storage.Pickers.FolderPicker();
            picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.Downloads;
            // The WinRT picker expects a non-empty filter list; "*" matches every item.
            picker.FileTypeFilter.Add("*");
            // In a desktop WinUI app a picker must be bound to this window's handle before it is
            // shown, or showing it fails.
            WinRT.Interop.InitializeWithWindow.Initialize(
                picker,
                WinRT.Interop.WindowNative.GetWindowHandle(this));

            var folder = await picker.PickSingleFolderAsync();
            return folder?.Path;
        }

        /// <summary>
        /// Returns a single uppercase letter without a colon, such as "E", or null on cancel or
        /// invalid input.
        /// </summary>
        private async Task<string?> ChooseDiskManagerDriveLetterAsync()
        {
            // MaxLength is 2 so a user can type the letter together with a colon, as in "e:".
            var input = new TextBox
            {
                Header = "Drive letter",
                PlaceholderText = "E",
                MaxLength = 2,
                Width = 220,
            };

            var dialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = "Choose a drive letter",
                Content = input,
                PrimaryButtonText = "Continue",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Primary,
            };

            if (await dialog.ShowAsync() != ContentDialogResult.Primary)
                return null;

            // Null characters are removed and trailing colons or slashes stripped, so "e:" becomes
            // "e" and "F\" becomes "F".
            var selected = input.Text
                .Replace("\0", "")
                .Trim()
                .TrimEnd(':', '\\', '/');

            // Input that is empty after trimming, such as a lone ":", or a non-letter like "1",
            // fails here.
            if (selected.Length != 1 || !char.IsLetter(selected[0]))
            {
                await ShowDiskManagerResultDialogAsync(
                    "Invalid drive letter",
                    "Enter one letter from A through Z.");
                return null;
            }

            selected = char.ToUpperInvariant(selected[0]).ToString();
            // A letter counts as taken only when a partition's DriveLetter ends with ":" and
            // starts with the same letter, compared case-insensitively; entries without a colon
            // are ignored.
            bool used = diskManagerRows
                .SelectMany(disk => disk.Partitions)
                .Any(partition =>
                    !string.IsNullOrEmpty(partition.DriveLetter) &&
                    partition.DriveLetter.EndsWith(":", StringComparison.OrdinalIgnoreCase) &&
                    partition.DriveLetter[0].ToString().Equals(selected, StringComparison.OrdinalIgnoreCase));
            if (used)
            {
                await ShowDiskManagerResultDialogAsync(
                    "Drive letter already in use",
                    $"{selected}: is already assigned to another volume.");
                return null;
            }

            return selected;
        }

        /// <summary>
        /// Returns the target size in bytes, or null when the partition reports no usable range,
        /// the dialog is cancelled, or the value is rejected.
        /// </summary>
        private async Task<ulong?> ChooseResizeTargetAsync(PartitionRow partition)
        {
            // Both bounds are needed because the NumberBox limits and the later range check are
            // built from them.
            if (!partition.SupportedSizeMinBytes.HasValue ||
                !partition.SupportedSizeMaxBytes.HasValue)
            {
                await ShowDiskManagerResultDialogAsync(
                    "Resize range unavailable",
                    "Windows did not report a supported resize range for this partition.");
                return null;
            }

            var min = partition.SupportedSizeMinBytes.Value;
            var max = partition.SupportedSizeMaxBytes.Value;
            // Equal bounds leave no size to move to, so the dialog is not shown at all.
            if (min == max)
            {
                await ShowDiskManagerResultDialogAsync(
                    "Resize unavailable",
                    "This partition cannot currently be shrunk or extended.");
                return null;
            }

            // The box works in MiB through BytesToMib and starts at the current size, so the user
            // edits relative to what exists now.
            var box = new NumberBox
            {
                Header = "Target size (MiB)",
                Minimum = BytesToMib(min),
                Maximum = BytesToMib(max),
                Value = BytesToMib(partition.SizeBytes),
                SmallChange = 1,
                LargeChange = 1024,
                Width = 260,
                SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact,
            };

            var content = new StackPanel { Spacing = 10 };
            content.Children.Add(new TextBlock
            {
                Text = $"Current: {FormatBytes(partition.SizeBytes)}\n" +
                       $"Minimum: {FormatBytes(min)}\n" +
                       $"Maximum: {FormatBytes(max)}",
                TextWrapping = TextWrapping.Wrap,
            });
            content.Children.Add(box);
            content.Children.Add(new TextBlock
            {
                Text = "This only chooses the target size. SysDiag will ask for confirmation before applying it.",
                Foreground = MutedBrush,
                TextWrapping = TextWrapping.Wrap,
            });

            var dialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = "Resize partition",
                Content = content,
                PrimaryButtonText = "Continue",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Primary,
            };

            if (await dialog.ShowAsync() != ContentDialogResult.Primary)
                return null;
            // NumberBox reports NaN when its field is left empty.
            if (double.IsNaN(box.Value))
            {
                await ShowDiskManagerResultDialogAsync("Invalid size", "Enter a target size in MiB.");
                return null;
            }

            // The chosen MiB value is converted back and checked against the original byte bounds,
            // so the result is validated in the same units the caller receives.
            var size = MibToBytes(box.Value);
            if (size < min || size > max)
            {
                await ShowDiskManagerResultDialogAsync(
                    "Size outside supported range",
                    $"Target size must be between {FormatBytes(min)} and {FormatBytes(max)}.");
                return null;
            }
            // Picking exactly the current size would be a no-op resize, so it is refused.
            if (size == partition.SizeBytes)
            {
                await ShowDiskManagerResultDialogAsync(
                    "Size unchanged",
                    "The target size is the same as the current partition size.");
                return null;
            }

            return size;
        }

        /// <summary>
        /// Returns a draft of size in bytes, drive letter (empty meaning not mounted) and label, or
        /// null on cancel or an empty size.
        /// </summary>
        private async Task<SimpleVolumeDraft?> ChooseCreateSimpleVolumeAsync(
            PartitionRow range)
        {
            // When the range reports no bounds, both fall back to the range's own size, so the box
            // is pinned to that single value.
            var minMib = BytesToMib(range.SupportedSizeMinBytes ?? range.SizeBytes);
            var maxMib = BytesToMib(range.SupportedSizeMaxBytes ?? range.SizeBytes);
            // The box starts at the maximum, so accepting the defaults uses the whole free range.
            var sizeBox = new NumberBox
            {
                Header = "Size (MiB)",
                Minimum = minMib,
                Maximum = maxMib,
                Value = BytesToMib(range.SupportedSizeMaxBytes ?? range.SizeBytes),
                SmallChange = 512,
                LargeChange = 1024,
                Width = 260,
                SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline,
            };

            var letterBox = new ComboBox
            {
                Header = "Drive letter",
                Width = 220,
            };
            // The empty tag is what the draft carries when the user chooses not to mount the
            // volume.
            letterBox.Items.Add(new ComboBoxItem { Tag = "", Content = "Do not mount" });
            // Only letters that no partition already holds are offered, using the same
            // colon-and-first-letter rule as ChooseDiskManagerDriveLetterAsync.
            for (char letter = 'A'; letter <= 'Z'; letter++)
            {
                string drive = letter.ToString();
                bool used = diskManagerRows
                    .SelectMany(d => d.Partitions)
                    .Any(p => !string.IsNullOrEmpty(p.DriveLetter) &&
                              p.DriveLetter.EndsWith(":", StringComparison.OrdinalIgnoreCase) &&
                              p.DriveLetter[0].ToString()
                                  .Equals(drive, StringComparison.OrdinalIgnoreCase));
                if (!used)
                    letterBox.Items.Add(new ComboBoxItem { Tag = drive, Content = $"{drive}:" });
            }
            // Index 1 is the first free letter when any exists; otherwise "Do not mount" stays
            // selected.
            letterBox.SelectedIndex = letterBox.Items.Count > 1 ? 1 : 0;

            var labelBox = new TextBox
            {
                Header = "Volume label",
                Text = "New Volume",
                MaxLength = 32,
                Width = 260,
            };

            var panel = new StackPanel { Spacing = 12 };
            panel.Children.Add(new TextBlock
            {
                Text = $"Free range: {FormatBytes(range.SupportedSizeMinBytes ?? range.SizeBytes)} to " +
                       $"{FormatBytes(range.SupportedSizeMaxBytes ?? range.SizeBytes)}",
                TextWrapping = TextWrapping.Wrap,
            });
            panel.Children.Add(sizeBox);
            panel.Children.Add(letterBox);
            panel.Children.Add(labelBox);

            var dialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = "Create simple volume",
                Content = panel,
                PrimaryButtonText = "Create",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Primary,
            };
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return null;
            // An empty size field yields NaN and is refused before any conversion to bytes.
            if (double.IsNaN(sizeBox.Value))
            {
                await ShowDiskManagerResultDialogAsync("Invalid size", "Enter a size in MiB.");
                return null;
            }
            // The item's Tag, not its displayed text, supplies the letter, so "E:" in the list
            // becomes "E"; with no selection the letter is empty.
            return new SimpleVolumeDraft(
                MibToBytes(sizeBox.Value),
                (letterBox.SelectedItem as ComboBoxItem)?.Tag as string ?? "",
                labelBox.Text.Replace("\0", "").Trim());
        }

        /// <summary>
        /// Returns the chosen file system, label and quick-format flag, or null when the dialog is
        /// cancelled.
        /// </summary>
        private async Task<FormatVolumeDraft?> ChooseFormatVolumeAsync(
            PartitionRow partition)
        {
            var filesystem = new ComboBox
            {
                Header = "File system",
                Width = 260,
            };
            // NTFS is preselected; each item's Tag is the value handed back in the draft.
            foreach (var item in new[]
            {
                new ComboBoxItem { Tag = "NTFS", Content = "NTFS", IsSelected = true },
                new ComboBoxItem { Tag = "exFAT", Content = "exFAT" },
                new ComboBoxItem { Tag = "FAT32", Content = "FAT32" },
                new ComboBoxItem { Tag = "ReFS", Content = "ReFS" },
            }) filesystem.Items.Add(item);

            // The label box is prefilled with the current volume label, or empty when there is
            // none.
            var label = new TextBox
            {
                Header = "New label",
                Text = partition.VolumeLabel ?? "",
                MaxLength = 32,
                Width = 260,
            };

            var quick = new CheckBox
            {
                Content = "Quick format",
                IsChecked = true,
            };

            var panel = new StackPanel { Spacing = 12 };
            panel.Children.Add(new TextBlock
            {
                Text = "This erases the filesystem on the selected partition. It does not resize or move partitions.",
                Foreground = MutedBrush,
                TextWrapping = TextWrapping.Wrap,
            });
            panel.Children.Add(filesystem);
            panel.Children.Add(label);
            panel.Children.Add(quick);

            var dialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = "Format partition",
                Content = panel,
                PrimaryButtonText = "Continue",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Primary,
            };
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return null;
            // With no selected item the file system falls back to "NTFS", and quick format is true
            // only when the box is checked, since a null IsChecked compares as false.
            return new FormatVolumeDraft(
                (filesystem.SelectedItem as ComboBoxItem)?.Tag as string ?? "NTFS",
                label.Text.Replace("\0", "").Trim(),
                quick.IsChecked == true);
        }

    }
}
