/*
 * Confirms and runs partition actions and PCI/PCIe device actions from the main window. Each
 * handler first gathers any extra input its operation needs (drive letter, resize target, INF path
 * or folder) and stops quietly if that input comes back null. It then shows a confirmation dialog
 * whose default button is Cancel. Only after the primary button is pressed does it mark its pane
 * busy, run the work on a thread-pool task, and clear the busy state. It then shows a result
 * dialog and reloads its list: the disk path reloads after the dialog, the PCIe path before it.
 * Operations are plain strings matched against fixed literals, and names that don't match fall
 * back to generic wording.
 */
using System;
using System.Threading.Tasks;
using Hardware;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;

namespace Selmeren.SysDiag
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// The operation string selects the extra input, the dialog wording and what
        /// PartitionOperationWork is asked to do.
        /// </summary>
        private async Task RunSelectedDiskActionAsync(string operation, PartitionRow partition)
        {
            // While the disk editing flag is set, the call does nothing and shows no dialog.
            if (isEditingDisk)
                return;

            // These defaults, an empty letter and zero bytes, are passed to PartitionOperationWork
            // by operations that don't use them.
            string requestedDriveLetter = "";
            ulong requestedResizeBytes = 0;

            if (operation == "AssignSpecificDriveLetter")
            {
                // A null result ends the action before any confirmation is shown.
                var driveLetter = await ChooseDiskManagerDriveLetterAsync();

                if (driveLetter == null)
                    return;

                requestedDriveLetter = driveLetter;
            }
            else if (operation == "ResizePartition")
            {
                // The result is a nullable byte count, and null ends the action the same way.
                var requestedSize = await ChooseResizeTargetAsync(partition);

                if (requestedSize == null)
                    return;

                requestedResizeBytes = requestedSize.Value;
            }

            // DeletePartition's title depends on HasVolume, so a partition carrying a volume is
            // described as a volume deletion.
            var actionTitle = operation switch
            {
                "AssignNextDriveLetter" => "Assign drive letter?",
                "AssignSpecificDriveLetter" => "Assign drive letter?",
                "RemoveDriveLetter" => "Remove drive letter?",
                "ResizePartition" => "Resize partition?",
                "DeletePartition" => HasVolume(partition)
                    ? "Delete volume?"
                    : "Delete partition?",
                _ => "Run partition action?"
            };

            // The button text is also reused in the busy message for drive-letter operations.
            var actionButton = operation switch
            {
                "AssignNextDriveLetter" => "Assign",
                "AssignSpecificDriveLetter" => "Assign",
                "RemoveDriveLetter" => "Remove",
                "ResizePartition" => "Resize",
                "DeletePartition" => "Delete",
                _ => "Run"
            };

            // This gives a base line such as "Disk 1, 3" from the disk number and the partition
            // number.
            var confirmText =
                $"Disk {partition.DiskNumber}, {partition.Number}";

            if (operation == "AssignSpecificDriveLetter")
            {
                // The chosen letter is upper-cased invariantly, so "e" is shown as "E:".
                confirmText +=
                    $"\nDrive letter: {requestedDriveLetter.ToUpperInvariant()}:";
            }
            else if (operation == "RemoveDriveLetter")
            {
                confirmText +=
                    $"\nCurrent drive letter: {partition.DriveLetter}";
            }
            else if (operation == "ResizePartition")
            {
                // The current size, the requested size and the partition's own ResizeRange text
                // are listed together so the target can be checked against the range.
                confirmText +=
                    $"\nCurrent size: {FormatBytes(partition.SizeBytes)}" +
                    $"\nTarget size: {FormatBytes(requestedResizeBytes)}" +
                    $"\nSupported range: {partition.ResizeRange}";
            }
            else if (operation == "DeletePartition")
            {
                confirmText +=
                    $"\nDrive letter: {partition.DriveLetter}" +
                    $"\nVolume: {partition.Volume}" +
                    $"\nSize: {FormatBytes(partition.SizeBytes)}";
            }

            // The content adds a data-loss warning for DeletePartition and a live-layout warning
            // for every other operation.
            var confirmDialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = actionTitle,
                Content =
                    confirmText +
                    (operation == "DeletePartition"
                        ? "\n\nDeleting removes this partition/volume and all data on it. "
                        : "\n\nThis changes the live partition layout. ") +
                    "Make sure backups exist and no important file operation is in progress.",
                PrimaryButtonText = actionButton,
                CloseButtonText = "Cancel",

                // Make Cancel the safest default for destructive disk actions.
                DefaultButton = ContentDialogButton.Close
            };

            var confirm = await confirmDialog.ShowAsync();

            // Cancel and any other non-Primary result stop here, before anything changes.
            if (confirm != ContentDialogResult.Primary)
                return;

            // Drive-letter operations fall through to the default branch, which gives "Assign
            // drive letter..." or "Remove drive letter..." from the button text.
            SetDiskBusy(
                true,
                operation switch
                {
                    "ResizePartition" => "Resizing partition...",
                    "DeletePartition" => "Deleting partition...",
                    _ => $"{actionButton} drive letter..."
                });

            // The work runs off the UI thread, and the chosen letter and byte count are handed
            // over with the partition row.
            var result = await Task.Run(() => new PartitionOperationWork(partition, operation, requestedResizeBytes, requestedDriveLetter).Execute());

            // Busy is cleared before the result dialog so the pane isn't locked while the dialog
            // is waiting.
            SetDiskBusy(false, "");

            await ShowDiskManagerResultDialogAsync(
                result.Success
                    ? "Partition action complete"
                    : "Partition action failed",
                FormatPartitionManagerActionResult(result));

            // The storage view is reloaded after the result is dismissed so it shows the changed
            // layout.
            await LoadStorageAsync();
        }

        /// <summary>
        /// The device may be null, and only ScanForChanges can succeed without one.
        /// </summary>
        private async Task RunPcieActionAsync(string operation, PcieRow? device)
        {
            if (isEditingPcie)
                return;

            // Names that aren't listed get the generic title.
            var confirmTitle = operation switch
            {
                "Enable" => "Enable device?",
                "Disable" => "Disable device?",
                "Restart" => "Restart device?",
                "Remove" => "Remove device?",
                "InstallDriver" => "Install driver package?",
                "InstallDriversFromFolder" => "Install driver packages from folder?",
                "ExportDriver" => "Export driver package?",
                "DeleteDriver" => "Delete driver package?",
                "ScanDeviceSubtree" => "Scan this device subtree?",
                "ScanForChanges" => "Scan for hardware changes?",
                _ => "Run device action?"
            };

            string? driverInfPath = null;
            // The native INF picker is parented to this window's handle, and a null path ends the
            // action before confirmation.
            if (operation == "InstallDriver")
            {
                driverInfPath = NativeOpenFileDialog.ShowInfPicker(
                    WindowNative.GetWindowHandle(this),
                    "Select driver INF");

                if (driverInfPath == null)
                    return;
            }

            string? driverFolderPath = null;
            if (operation == "InstallDriversFromFolder")
            {
                // The same folder picker serves both as the install source here and as the export
                // destination below.
                driverFolderPath = await PickDriverExportFolderAsync();
                if (driverFolderPath == null)
                    return;
            }

            string? driverExportFolder = null;
            if (operation == "ExportDriver")
            {
                driverExportFolder = await PickDriverExportFolderAsync();
                if (driverExportFolder == null)
                    return;
            }

            // When the device is null, the interpolated name becomes empty text. The default
            // branch covers ScanForChanges and any unlisted name.
            var confirmText = operation switch
            {
                "Disable" =>
                    $"{device?.Name}\n\nDisabling hardware can disconnect storage, networking, USB controllers, display adapters, or other devices until it is enabled again.",
                "Restart" =>
                    $"{device?.Name}\n\nWindows will stop and start this device. The screen, network, audio, or connected devices may briefly disconnect.",
                "Remove" =>
                    $"{device?.Name}\n\nWindows will attempt to uninstall this device instance. It can return after a hardware scan or reboot if the hardware is still present.",
                "Enable" =>
                    $"{device?.Name}\n\nWindows will attempt to enable this device instance.",
                "InstallDriver" =>
                    $"{device?.Name}\n\n" +
                    $"INF file:\n{driverInfPath}\n\n" +
                    "Windows will add this driver package to the driver store and install it on matching devices. If the driver is not a better match, Windows may keep the current driver.",
                "InstallDriversFromFolder" =>
                    $"{device?.Name}\n\n" +
                    $"Driver folder:\n{driverFolderPath}\n\n" +
                    "Windows will search this folder and its subfolders for *.inf files, add matching packages to the driver store, and install them on matching devices.",
                "ExportDriver" =>
                    $"{device?.Name}\n\n" +
                    $"Driver package: {device?.InfName}\n" +
                    $"Provider: {device?.DriverProvider}\n" +
                    $"Version: {device?.DriverVersion}\n" +
                    $"Destination:\n{driverExportFolder}\n\n" +
                    "Windows will copy the driver package files to the selected folder.",
                "DeleteDriver" =>
                    $"{device?.Name}\n\n" +
                    $"Driver package: {device?.InfName}\n" +
                    $"Provider: {device?.DriverProvider}\n" +
                    $"Version: {device?.DriverVersion}\n\n" +
                    "Windows will remove this third-party driver package from the driver store and uninstall it from matching devices if possible. Windows may refuse when the package is in use.",
                "ScanDeviceSubtree" =>
                    $"{device?.Name}\n\nWindows will scan below this device instance for hardware changes.",
                _ => "Windows will scan the system for Plug and Play hardware changes."
            };

            // As with disk actions, Cancel is the default button so Enter doesn't start a device
            // change.
            var confirmDialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = confirmTitle,
                Content = confirmText,
                PrimaryButtonText = "Continue",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close
            };

            var confirm = await confirmDialog.ShowAsync();

            if (confirm != ContentDialogResult.Primary)
                return;

            SetPcieBusy(true, BuildPcieBusyMessage(operation));

            // The result and any exception are held apart so the busy state can be cleared in
            // finally whichever way the work ends.
            PnpDeviceActionResult? result = null;
            Exception? error = null;

            try
            {
                var actions = new PnpDeviceActions();
                // The async lambda makes Task.Run return the inner action's result, so its await
                // yields a PnpDeviceActionResult.
                result = await Task.Run(async () =>
                {
                    // ScanForChanges is checked before the null-device guard so it can run with
                    // nothing selected.
                    if (operation == "ScanForChanges")
                        return await actions.ScanForHardwareChanges();

                    // Without a device, every other operation, including unknown names, returns a
                    // failure result instead of throwing.
                    if (device == null)
                    {
                        return new PnpDeviceActionResult
                        {
                            Success = false,
                            Message = "Select a PCI/PCIe device first."
                        };
                    }

                    // The paths passed here are non-null only for the operation that picked them,
                    // because every other operation leaves them null.
                    return operation switch
                    {
                        "Disable" => await actions.Disable(device.DeviceId),
                        "Enable" => await actions.Enable(device.DeviceId),
                        "Restart" => await actions.Restart(device.DeviceId),
                        "Remove" => await actions.Remove(device.DeviceId),
                        "InstallDriver" => await actions.InstallDriver(driverInfPath),
                        "InstallDriversFromFolder" =>
                            await actions.InstallDriversFromFolder(driverFolderPath),
                        "ExportDriver" => await actions.ExportDriver(device.InfName, driverExportFolder),
                        "DeleteDriver" => await actions.DeleteDriver(device.InfName),
                        "ScanDeviceSubtree" => await actions.ScanForHardwareChanges(device.DeviceId),
                        _ => new PnpDeviceActionResult
                        {
                            Success = false,
                            Message = $"Unknown PCIe operation: {operation}"
                        }
                    };
                });
            }
            catch (Exception ex)
            {
                // The exception is stored so that its message can be shown in the result dialog.
                error = ex;
            }
            finally
            {
                SetPcieBusy(false, "");
            }

            // The device list is reloaded before the result dialog, whether the action succeeded
            // or failed.
            await LoadPcieDevicesAsync();

            // An exception's message takes precedence over the formatted result.
            var resultText = error != null
                ? error.Message
                : FormatPcieActionResult(result);

            // After an exception the result is still null, so the null check makes the title read
            // "failed".
            await ShowPcieResultDialogAsync(
                result?.Success == true
                    ? "Device action completed"
                    : "Device action failed",
                resultText);
        }
    }
}
