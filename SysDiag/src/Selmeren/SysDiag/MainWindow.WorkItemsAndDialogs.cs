/*
 * Wraps each management action (service settings, disk, partition, volume, startup entry) in a
 * small work class that captures its inputs and returns the action's result, and adds dialog
 * helpers and two click handlers. ServiceProperties applies changed service settings in a fixed
 * order and stops at the first failure, reporting what already succeeded. The disk and partition
 * work classes map an operation string to one action call and fall back to a failure result with
 * code 5 for unknown strings. The click handlers show ContentDialogs on RootGrid's XamlRoot: one
 * switches the service target and reloads services, the other builds a remote diagnostic ZIP off
 * the UI thread.
 */
using System.Collections.Concurrent;
using WinRT.Interop;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Text;
using Selmeren.SysDiag;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private sealed class ServiceProperties(ServicePropertiesChanges changes, Services.ServiceTarget target, ServiceRow service)
    {
        /// <summary>
        /// Runs the steps in this order: display name, description, Log On, startup type, recovery.
        /// The first failure returns at once, so later steps never run. completedOperations
        /// collects the steps that already succeeded so the failure message can name them.
        /// </summary>
        internal (bool Success, string Message) ApplyChanges()
        {
            var completedOperations = new List<string>();

        if (changes.DisplayNameChanged)
        {
            try
            {
                // Each step creates its own configuration object bound to the same target.
                var displayNameService = new Services.ServiceGeneralConfiguration(target);
                var result = displayNameService.ChangeDisplayName(service.Name, changes.DisplayName);
                if (!result.Success)
                {
                    return (false, CreatePartialServiceFailure(
                        completedOperations,
                        "display name",
                        $"{result.Message} (service action return code {result.ReturnCode})."));
                }
            }
            catch (Exception exception)
            {
                // Exceptions from this step become a failure result with partial-success text
                // instead of propagating to the caller.
                return (false, CreatePartialServiceFailure(completedOperations, "display name", exception.Message));
            }

            // A step is added only after it succeeds, so a later failure message lists exactly the
            // steps that were applied.
            completedOperations.Add("display name");
        }

        if (changes.DescriptionChanged)
        {
            try
            {
                var descriptionService = new Services.ServiceGeneralConfiguration(target);
                var result = descriptionService.ChangeDescription(service.Name, changes.Description);
                if (!result.Success)
                {
                    return (false, CreatePartialServiceFailure(
                        completedOperations,
                        "description",
                        $"{result.Message} (service action return code {result.ReturnCode})."));
                }
            }
            catch (Exception exception)
            {
                return (false, CreatePartialServiceFailure(completedOperations, "description", exception.Message));
            }

            completedOperations.Add("description");
        }

        if (changes.LogonChanged)
        {
            // This block has no try/catch, so an exception thrown by Apply leaves the method.
            var logonService = new Services.ServiceLogonConfiguration(target);
            var result = logonService.Apply(new Services.ServiceLogonSettings(
                service.Name,
                changes.UseLocalSystem,
                changes.AccountName,
                changes.Password,
                changes.DesktopInteract,
                changes.AccountChanged));

            if (!result.Success)
            {
                // The message names only the Log On failure and does not include the earlier
                // completed steps.
                return (false, $"Log On settings failed: {result.Message} (service action return code {result.ReturnCode}).");
            }

            completedOperations.Add("Log On settings");
        }

        if (changes.StartupTypeChanged)
        {
            var startupService = new Services.ServiceStartupConfiguration(target);
            var result = startupService.ChangeStartMode(service.Name, changes.StartupType);
            if (!result.Success)
            {
                // The prefix is built here rather than by CreatePartialServiceFailure. For
                // example, with display name and description done, the message starts "display
                // name, description was applied, but the startup type failed: …".
                var completed = completedOperations.Count == 0
                    ? string.Empty
                    : $"{string.Join(", ", completedOperations)} was applied, but ";
                return (false, completed + $"the startup type failed: {result.Message} (service action return code {result.ReturnCode}).");
            }

            completedOperations.Add("startup type");
        }

        if (changes.RecoveryChanged)
        {
            try
            {
                var recoveryService = new Services.ServiceRecoveryConfiguration(target);
                // RecoveryChanged is expected to come with a non-null Recovery. The null-forgiving
                // operator only silences the compiler's null check.
                var result = recoveryService.Apply(changes.Recovery!);
                if (!result.Success)
                {
                    return (false, CreatePartialServiceFailure(
                        completedOperations,
                        "Recovery settings",
                        $"{result.Message} (service action return code {result.ReturnCode})."));
                }
            }
            catch (Exception exception)
            {
                return (false, CreatePartialServiceFailure(completedOperations, "Recovery settings", exception.Message));
            }

            completedOperations.Add("Recovery settings");
        }

            // Succeeded steps are joined with " and ", so ["display name", "startup type"] gives
            // "display name and startup type applied successfully.". An empty list reports that
            // nothing persistent changed.
            return (
                true,
                completedOperations.Count == 0
                    ? "No persistent settings changed."
                    : string.Join(" and ", completedOperations) + " applied successfully.");
        }
    }

    /// <summary>
    /// The partition style comes only from targetPartitionStyle. The Gpt or Mbr in the operation
    /// name only selects the branch, so "InitializeGpt" initializes with whatever style value was
    /// passed.
    /// </summary>
    private sealed class DiskOperationWork(DiskManagerRow disk, string operation, ushort targetPartitionStyle)
    {
        internal Hardware.DiskManagerActionResult Execute()
        {
            var actions = new Hardware.DiskManagerActions();
            // An unknown operation string returns a failure result with code 5. It carries the
            // disk's current status, health, offline and read-only values, so the caller still
            // sees its present state.
            return operation switch
                {
                    "Online" => actions.Online(disk.DiskNumber),
                    "Offline" => actions.Offline(disk.DiskNumber),
                    "SetReadOnly" => actions.SetReadOnly(disk.DiskNumber, true),
                    "ClearReadOnly" => actions.SetReadOnly(disk.DiskNumber, false),
                    "RefreshDisk" => actions.Refresh(disk.DiskNumber),
                    "InitializeGpt" or "InitializeMbr" => actions.InitializeDisk(disk.DiskNumber, targetPartitionStyle),
                    "ConvertToGpt" or "ConvertToMbr" => actions.ConvertPartitionStyle(disk.DiskNumber, targetPartitionStyle),
                    _ => new Hardware.DiskManagerActionResult(false, disk.DiskNumber, operation, 5, "Unknown disk operation.", disk.OperationalStatus, disk.Health, disk.IsOffline, disk.IsReadOnly, string.Empty)
                };
        }
    }

    private sealed class StartupEntryWork(StartupEntryRow row, bool enabled)
    {
        /// <summary>
        /// Delegates directly to the static startup controller with the row's entry and the
        /// requested enabled state.
        /// </summary>
        internal LanmeRix.Startup.StartupEntryControlResult Execute() => LanmeRix.Startup.StartupEntryController.SetEnabled(row.Entry, enabled);
    }

    private sealed class CreateVolumeWork(PartitionRow range, SimpleVolumeDraft draft)
    {
        internal Hardware.SimpleVolumeManagerActionResult Execute()
        {
            var actions = new Hardware.DiskManagerActions();
            // The new volume starts at the free range's disk offset. Its size, file system, label
            // and drive letter come from the draft.
            return actions.CreateSimpleVolume(range.DiskNumber, range.OffsetBytes, draft.SizeBytes, draft.FileSystem, draft.Label, draft.DriveLetter);
        }
    }

    private sealed class FormatWork(PartitionRow partition, FormatVolumeDraft draft)
    {
        internal Hardware.VolumeManagerActionResult Execute()
        {
            var actions = new Hardware.DiskManagerActions();
            // Formatting targets the volume by its VolumePath rather than by disk and partition
            // number.
            return actions.FormatVolume(partition.VolumePath, draft.FileSystem, draft.Label, draft.QuickFormat);
        }
    }

    private sealed class LabelWork(PartitionRow partition, string newLabel)
    {
        internal Hardware.VolumeManagerActionResult Execute()
        {
            var actions = new Hardware.DiskManagerActions();
            // Relabels the volume at the partition's VolumePath. The partition row itself is not
            // updated here.
            return actions.SetVolumeLabel(partition.VolumePath, newLabel);
        }
    }

    private sealed class PartitionOperationWork(PartitionRow partition, string operation, ulong requestedResizeBytes, string requestedDriveLetter)
    {
        internal Hardware.PartitionManagerActionResult Execute()
        {
            var actions = new Hardware.DiskManagerActions();
            // requestedResizeBytes is used only by ResizePartition and requestedDriveLetter only
            // by AssignSpecificDriveLetter. RemoveDriveLetter passes the partition's current
            // letter. Unknown strings produce a code 5 failure result that echoes the partition's
            // current state.
            return operation switch
                {
                    "AssignNextDriveLetter" => actions.AssignNextDriveLetter(partition.DiskNumber, partition.PartitionNumber),
                    "AssignSpecificDriveLetter" => actions.AssignDriveLetter(partition.DiskNumber, partition.PartitionNumber, requestedDriveLetter),
                    "RemoveDriveLetter" => actions.RemoveDriveLetter(partition.DiskNumber, partition.PartitionNumber, partition.DriveLetter),
                    "ResizePartition" => actions.ResizePartition(partition.DiskNumber, partition.PartitionNumber, requestedResizeBytes),
                    "DeletePartition" => actions.DeletePartition(partition.DiskNumber, partition.PartitionNumber),
                    _ => new Hardware.PartitionManagerActionResult(false, partition.DiskNumber, partition.PartitionNumber, operation, 5, "Unknown partition operation.", partition.Status, partition.IsOffline, partition.IsReadOnly, string.Empty, string.Empty)
                };
        }
    }

    /// <summary>
    /// Builds the dialog text from the profile's name, mode, risk and description followed by the
    /// detail. Close is the default button, so pressing Enter cancels. Returns true only when the
    /// primary button is chosen.
    /// </summary>
    private async Task<bool> ConfirmVolumeOperationAsync(string title, LanmeRix.Performance.PerformanceTraceProfile profile, string detail, string primaryButtonText)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = title,
            Content = "Profile: " + profile.Name + "\nMode: " + profile.Mode + "\nRisk: " + profile.Risk + "\n\n" + profile.Description + "\n\n" + detail,
            PrimaryButtonText = primaryButtonText,
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        };
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }
    /// <summary>
    /// Unlike the confirmation dialog, Primary is the default button here. The raw result is
    /// returned so callers can tell Cancel from dismissal.
    /// </summary>
    private async Task<ContentDialogResult> ShowSimpleDialogAsync(string title, string message, string primaryButtonText = "OK")
    {
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = title,
            Content = message,
            PrimaryButtonText = primaryButtonText,
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
        };
        return await dialog.ShowAsync();
    }

    private async void ConnectServiceComputerButton_Click(object sender, RoutedEventArgs e)
    {
        // The box is prefilled with the remote machine name when a remote target is active, and
        // left empty for the local target.
        var computerBox = new TextBox { Header = "Computer name", PlaceholderText = "Computer name, DNS name or \\\\computer", Text = serviceTarget.IsLocal ? string.Empty : serviceTarget.MachineName ?? string.Empty };
        var content = new StackPanel { Spacing = 10 };
        content.Children.Add(new TextBlock { Text = "The current Windows credentials are used. Remote service access, Windows management services, firewall rules, and permissions must allow the connection.", TextWrapping = TextWrapping.Wrap, Foreground = MutedBrush });
        content.Children.Add(computerBox);
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Choose service computer",
            Content = content,
            PrimaryButtonText = "Connect",
            SecondaryButtonText = "This computer",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
        };

        var result = await dialog.ShowAsync();
        // None covers both the Cancel button and dismissing the dialog, and leaves the current
        // target unchanged.
        if (result == ContentDialogResult.None)
        {
            return;
        }

        // The empty-name check applies only to Connect. "This computer" ignores the box entirely.
        if (result == ContentDialogResult.Primary && string.IsNullOrWhiteSpace(computerBox.Text))
        {
            var validationDialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = "Computer name required",
                Content = "Enter the computer that should be managed.",
                CloseButtonText = "Close",
            };
            await validationDialog.ShowAsync();
            return;
        }

        // Secondary selects the local target and Primary builds a target from the typed name. The
        // search text is then cleared and the target display updated before services are reloaded
        // from the new target.
        serviceTarget = result == ContentDialogResult.Secondary ? Services.ServiceTarget.Local : new Services.ServiceTarget(computerBox.Text);
        ServiceSearchBox.Text = string.Empty;
        UpdateServiceTargetDisplay();
        await LoadServicesAsync();
    }

    private async void CreateRemotePackageButton_Click(object sender, RoutedEventArgs e)
    {
        // Suggested name uses local time, e.g. SysDiag-remote-diagnostics-20240101-093000.zip, so
        // repeated packages do not collide by default.
        string fileName = "SysDiag-remote-diagnostics-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".zip";
        var destinationPath = NativeSaveFileDialog.Show(
            WindowNative.GetWindowHandle(this),
            "Create SysDiag remote diagnostic package",
            fileName,
            "ZIP archive (*.zip)\0*.zip\0All files (*.*)\0*.*\0\0",
            "zip");
        // A null path means the user cancelled the save dialog, so nothing is shown as busy.
        if (destinationPath is null) return;

        SetRemoteBusy(true, "Creating remote diagnostic package...");
        try
        {
            // Package creation runs on the thread pool so the UI thread stays responsive. The
            // app's base directory is passed to the package builder.
            var result = await Task.Run(() => new LanmeRix.Remote.RemoteDiagnosticsPackage().CreateCollectorPackage(destinationPath, AppContext.BaseDirectory));
            RemotePackageStatusText.Text = "Package ready";
            RemotePackageStatusText.Foreground = HealthyBrush;
            // Math.Max clamps a negative size to 0 before the cast. A raw cast would turn -1 into
            // 18446744073709551615 bytes.
            RemotePackageMetaText.Text = FormatBytes((ulong)Math.Max(0, result.SizeBytes)) + " | " + result.Entries.Count + " files";
            RemoteSummaryText.Text = "Created " + Path.GetFileName(result.FilePath) + ". Send this ZIP to the other PC. They extract it, run the included diagnostic as administrator, then send back the generated SysDiag-remote ZIP.";
            RemoteHealthPanel.Visibility = Visibility.Visible;

            var dialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = "Remote diagnostic package created",
                Content = result.FilePath + "\n\nSend this package to the other machine. The returned support bundle can be inspected from this Remote diagnostics page.",
                CloseButtonText = "Close",
            };
            await dialog.ShowAsync();
        }
        catch (Exception ex)
        {
            // Failure is reported on the page and in a dialog, and the health panel is shown in
            // both outcomes so the status is visible.
            RemotePackageStatusText.Text = "Package failed";
            RemotePackageStatusText.Foreground = CriticalBrush;
            RemoteSummaryText.Text = ex.Message;
            RemoteHealthPanel.Visibility = Visibility.Visible;
            await ShowSimpleDialogAsync("Remote package failed", ex.Message);
        }
        finally
        {
            // Runs after success or failure, so the busy state is always cleared once the attempt
            // ends.
            SetRemoteBusy(false, "");
        }
    }
}
