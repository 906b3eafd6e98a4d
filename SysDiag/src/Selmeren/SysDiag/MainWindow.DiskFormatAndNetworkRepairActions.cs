/*
 * Runs confirmed disk, volume-format and network-repair actions for the main window. Each one asks
 * for confirmation in a ContentDialog whose default button is Cancel. It then runs the work off
 * the UI thread with Task.Run, shows the outcome and reloads the affected view. Disk actions and
 * formatting share SetDiskBusy, ShowDiskManagerResultDialogAsync and LoadStorageAsync. Network
 * repair instead sets its own running flag and refreshes every network action button around the
 * work. It refuses to start while any network load or action flag is already set.
 */
using System;
using System.Threading.Tasks;
using Hardware;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Selmeren.SysDiag {
    public sealed partial class MainWindow : Window {
        private async Task RunDiskActionAsync(string operation, DiskManagerRow disk)
        {
            // While a disk edit is in progress the request is dropped silently, with no dialog or
            // message.
            if (isEditingDisk)
            {
                return;
            }

            // Maps the operation to the partition style passed to DiskOperationWork: 1 for the MBR
            // operations, 2 for the GPT ones, 0 otherwise. For example, "ConvertToGpt" gives 2,
            // and "Online" gives 0, which also leaves out the "Target style" line in the dialog.
            ushort targetPartitionStyle;
            switch (operation)
            {
                case "InitializeMbr":
                case "ConvertToMbr":
                    targetPartitionStyle = 1;
                    break;
                case "InitializeGpt":
                case "ConvertToGpt":
                    targetPartitionStyle = 2;
                    break;
                default:
                    targetPartitionStyle = 0;
                    break;
            }

            // Unrecognised operation strings fall back to generic title and button text rather
            // than failing.
            string title;
            switch (operation)
            {
                case "Online":
                    title = "Bring disk online?";
                    break;
                case "Offline":
                    title = "Take disk offline?";
                    break;
                case "SetReadOnly":
                    title = "Set disk read-only?";
                    break;
                case "ClearReadOnly":
                    title = "Clear disk read-only?";
                    break;
                case "RefreshDisk":
                    title = "Refresh disk?";
                    break;
                case "InitializeGpt":
                    title = "Initialize disk as GPT?";
                    break;
                case "InitializeMbr":
                    title = "Initialize disk as MBR?";
                    break;
                case "ConvertToGpt":
                    title = "Convert disk to GPT?";
                    break;
                case "ConvertToMbr":
                    title = "Convert disk to MBR?";
                    break;
                default:
                    title = "Run disk action?";
                    break;
            }

            // actionText is both the dialog's primary button label and the start of the busy
            // message. For example, Convert on disk 3 shows "Convert 3...".
            string actionText;
            switch (operation)
            {
                case "Online":
                    actionText = "Online";
                    break;
                case "Offline":
                    actionText = "Offline";
                    break;
                case "SetReadOnly":
                    actionText = "Set read-only";
                    break;
                case "ClearReadOnly":
                    actionText = "Clear read-only";
                    break;
                case "RefreshDisk":
                    actionText = "Refresh";
                    break;
                case "InitializeGpt":
                case "InitializeMbr":
                    actionText = "Initialize";
                    break;
                case "ConvertToGpt":
                case "ConvertToMbr":
                    actionText = "Convert";
                    break;
                default:
                    actionText = "Run";
                    break;
            }

            // RefreshDisk skips confirmation and goes straight to the busy state and the work.
            if (operation != "RefreshDisk")
            {
                // The warning paragraph is picked by a case-insensitive prefix check. Initialize
                // and Convert operations get their own notes, and every other operation gets the
                // live-state warning.
                var dialog = new ContentDialog
                {
                    XamlRoot = RootGrid.XamlRoot,
                    Title = title,
                    Content = $"{disk.Number}: {disk.Name}\n" + $"Current style: {disk.PartitionStyle}\n" + (targetPartitionStyle == 0 ? "" : "Target style: " + FormatPartitionStyleName(targetPartitionStyle) + "\n") + "\n" + (operation.StartsWith("Initialize", StringComparison.OrdinalIgnoreCase) ? "Initializing writes a new partition table to a RAW disk. " : operation.StartsWith("Convert", StringComparison.OrdinalIgnoreCase) ? "Conversion is only allowed for empty disks. " : "This changes the live disk state. ") + "Make sure no important file operation is in progress.",
                    PrimaryButtonText = actionText,
                    CloseButtonText = "Cancel",
                    DefaultButton = ContentDialogButton.Close
                };
                // Any result other than the primary button, such as Cancel or dismissing the
                // dialog, returns before any busy state is set.
                if (await dialog.ShowAsync() != ContentDialogResult.Primary)
                {
                    return;
                }
            }

            SetDiskBusy(true, actionText + " " + disk.Number + "...");
            // The disk row, operation and target style are captured into DiskOperationWork and
            // executed on a thread-pool thread. This keeps the UI responsive while the disk
            // changes.
            DiskManagerActionResult result = await Task.Run(() => new DiskOperationWork(disk, operation, targetPartitionStyle).Execute());
            SetDiskBusy(false, "");
            // The result dialog is awaited before LoadStorageAsync, so the storage view is
            // reloaded only after the user closes it. This happens whether the action succeeded or
            // failed.
            await ShowDiskManagerResultDialogAsync(result.Success ? "Disk action complete" : "Disk action failed", FormatDiskManagerActionResult(result));
            await LoadStorageAsync();
        }

        private async Task FormatVolumeAsync(PartitionRow partition)
        {
            // A null draft means the user backed out of the format options dialog, so nothing
            // further is shown.
            FormatVolumeDraft draft = await ShowFormatVolumeDialogAsync(partition);
            if (draft == null)
            {
                return;
            }

            // A second confirmation repeats the target volume and the chosen label, file system
            // and quick-format setting. This lets the user check them before anything is erased.
            var dialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = "Format volume?",
                Content = $"Disk {partition.DiskNumber}, {partition.Number}\n" + $"Drive letter: {partition.DriveLetter}\n" + $"Current label: {FormatEmptyLabel(partition.VolumeLabel)}\n" + $"New label: {FormatEmptyLabel(draft.Label)}\n" + $"File system: {draft.FileSystem}\n" + $"Quick format: {FormatYesNo(draft.QuickFormat)}\n\n" + "Formatting erases the file system on this volume. Only continue if this is definitely the correct volume.",
                PrimaryButtonText = "Format",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close
            };
            if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            {
                return;
            }

            SetDiskBusy(true, "Formatting volume...");
            // FormatWork gets both the partition and the confirmed draft, and it runs on a
            // thread-pool thread.
            VolumeManagerActionResult result = await Task.Run(() => new FormatWork(partition, draft).Execute());
            SetDiskBusy(false, "");
            await ShowDiskManagerResultDialogAsync(result.Success ? "Volume formatted" : "Format volume failed", FormatVolumeManagerActionResult(result));
            await LoadStorageAsync();
        }

        private async Task RunNetworkRepairAsync(string operation)
        {
            // Any network load or other network action in progress blocks a repair, so these
            // operations never overlap through this entry point.
            if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
            {
                return;
            }

            // The descriptor supplies the dialog title and description, plus the warning appended
            // after a blank line.
            NetworkRepairDescriptor descriptor = GetNetworkRepairDescriptor(operation);
            var dialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = descriptor.Title,
                Content = descriptor.Description + Environment.NewLine + Environment.NewLine + descriptor.Warning,
                PrimaryButtonText = "Run",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close
            };
            if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            {
                return;
            }

            // The repair flag is set before the Update...ActionButtons calls, so those refreshes
            // happen while the repair counts as running.
            isRunningNetworkRepair = true;
            RefreshNetworkButton.IsEnabled = false;
            UpdateNetworkProxyActionButtons();
            UpdateNetworkFirewallActionButtons();
            UpdateNetworkDnsActionButtons();
            UpdateNetworkIpActionButtons();
            UpdateNetworkAdapterActionButtons();
            NetworkProgress.IsActive = true;
            NetworkProgress.Visibility = Visibility.Visible;
            NetworkWarningText.Text = "Running network repair action: " + descriptor.Title;
            NetworkRepairResultText.Text = "Running " + descriptor.Title + "...";
            SetPageLoading(NetworkPage, "Network", true, "Running network repair...", descriptor.Description, AssistantPoseExplain);

            NetworkDiagnostics.NetworkRepairResult result = null;
            Exception error = null;
            // Exceptions from the work are stored rather than thrown, so the finally block
            // restores the page before any error text is shown.
            try
            {
                result = await Task.Run(() => new NetworkDiagnostics.NetworkRepairActions().Execute(operation));
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                // The progress ring, page loading state and refresh button are restored on both
                // success and failure. The flag is cleared before the buttons are refreshed again.
                NetworkProgress.IsActive = false;
                NetworkProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(NetworkPage, "Network", false, "", "", AssistantPoseExplain);
                RefreshNetworkButton.IsEnabled = true;
                isRunningNetworkRepair = false;
                UpdateNetworkProxyActionButtons();
                UpdateNetworkFirewallActionButtons();
                UpdateNetworkDnsActionButtons();
                UpdateNetworkIpActionButtons();
                UpdateNetworkAdapterActionButtons();
            }

            // On an exception the error message is shown and network diagnostics are not reloaded.
            if (error != null)
            {
                NetworkRepairResultText.Text = "Network repair failed: " + error.Message;
                NetworkWarningText.Text = "Network repair failed.";
                return;
            }

            // A returned result, even one reporting failure, is formatted into the result panel
            // and followed by a full diagnostics reload.
            NetworkRepairResultText.Text = FormatNetworkRepairResult(result);
            NetworkWarningText.Text = result.Success ? "Network repair action completed. Refreshing network diagnostics..." : "Network repair action finished with errors. Review the result panel.";
            await LoadNetworkDiagnosticsAsync();
        }
    }
}
