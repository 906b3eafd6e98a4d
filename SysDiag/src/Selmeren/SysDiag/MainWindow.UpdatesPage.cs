using System.Globalization;
using System.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinUpdates;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private async void ScanUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadUpdatesAsync();
    }

    private async Task LoadUpdatesAsync()
    {
        if (isWindowClosing || isUpdating)
        {
            return;
        }

        SetUpdateOperationBusy(true, "Searching for Windows updates...");
        SetPageLoading(UpdatesPage, "Updates", true, "Searching for Windows updates...", "Starting the Windows Update services when needed, asking Windows Update for available and optional updates, and checking whether a restart is pending.", AssistantPoseHappy);
        try
        {
            var scan = RunShutdownTrackedAsync(() =>
            {
                var updates = new GetUpdates();
                var state = new State();
                var errors = new UpdateErrors();
                updates.Search(state, errors);
                return new UpdateSnapshot(updates, state, errors);
            });
            activeUpdateLoadTask = scan;
            var snapshot = await scan;
            if (isWindowClosing)
            {
                snapshot.Updates.Dispose();
                return;
            }

            pendingUpdates?.Dispose();
            pendingUpdates = snapshot.Updates;
            updateState = snapshot.State;
            updateErrors = snapshot.Errors;
            hiddenUpdatesLoaded = false;
            installedUpdatesLoaded = false;
            ApplyUpdateSnapshot(snapshot);
            hasLoadedUpdates = true;
            SetLastUpdatedForPage($"Updates checked {DateTime.Now:HH:mm:ss}", "Updates");
        }
        catch (Exception ex)
        {
            if (isWindowClosing)
            {
                return;
            }

            ShowUpdateError($"Windows Update scan failed: {ex.Message}");
            OverviewUpdateCount.Text = "?";
            OverviewUpdateState.Text = "Update scan failed";
            if (ShouldShowLoadFailureDialog("Updates"))
            {
                var dialog = new ContentDialog { XamlRoot = RootGrid.XamlRoot, Title = "Windows Update scan failed", Content = ex.Message, CloseButtonText = "Close" };
                await dialog.ShowAsync();
            }
        }
        finally
        {
            if (!isWindowClosing)
            {
                SetPageLoading(UpdatesPage, "Updates", false);
                SetUpdateOperationBusy(false);
            }
        }

        if (pendingUpdates is not null)
        {
            await LoadSelectedUpdateTabAsync();
        }
    }

    private void ApplyUpdateSnapshot(UpdateSnapshot snapshot)
    {
        var recommended = snapshot.Updates.AvailableUpdates.Where(update => !update.IsOptional).Select(CreateUpdateRow).ToList();
        var optional = snapshot.Updates.OptionalUpdates.Select(CreateUpdateRow).ToList();
        UpdateList.ItemsSource = recommended;
        OptionalUpdateList.ItemsSource = optional;
        HiddenUpdateList.ItemsSource = null;
        InstalledUpdateList.ItemsSource = null;
        NoUpdatesPanel.Visibility = recommended.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        NoOptionalUpdatesText.Text = optional.Count == 0 ? "No optional updates were found in the last scan." : string.Empty;
        UpdateCountText.Text = snapshot.Errors.HasError
            ? "The update list could not be read."
            : $"{recommended.Count} recommended " + (recommended.Count == 1 ? "update" : "updates") + " available.";
        OptionalUpdateCountText.Text = $"{optional.Count} optional " + (optional.Count == 1 ? "update" : "updates") + " offered.";

        var count = snapshot.Updates.Count;
        OverviewUpdateCount.Text = snapshot.Errors.HasError ? "?" : count.ToString(CultureInfo.CurrentCulture);
        OverviewUpdateState.Text = snapshot.Errors.HasError
            ? "Update scan failed"
            : snapshot.State.RebootRequired
                ? "Restart required"
                : count == 0 ? "Up to date" : count == 1 ? "1 update available" : $"{count} updates available";
        if (snapshot.Errors.HasError)
        {
            ShowUpdateError($"{snapshot.Errors.Operation} failed: {snapshot.Errors.Message}" +
                (snapshot.Errors.HResult == 0 ? string.Empty : $" (0x{snapshot.Errors.HResult:X8})"));
        }
        else
        {
            UpdateErrorPanel.Visibility = Visibility.Collapsed;
        }

        ShowUpdateStateText();
    }

    private void ShowUpdateStateText()
    {
        if (updateState is null || updateErrors is null)
        {
            UpdateStateText.Text = "Windows Update has not been scanned yet.";
            return;
        }

        UpdateStateText.Text = $"Windows Update: {updateState.Phase}" +
            (string.IsNullOrWhiteSpace(updateState.LastResult) ? "." : $", last result {updateState.LastResult}.");
        UpdateRestartText.Text = updateState.RebootRequired
            ? "A restart is required to finish installing updates."
            : "No restart is pending for updates.";
    }

    private void ShowUpdateError(string message)
    {
        SetCopyableDiagnosticText(UpdateErrorText, message);
        UpdateErrorPanel.Visibility = Visibility.Visible;
    }

    private static UpdateRow CreateUpdateRow(AvailableUpdate update)
    {
        var knowledgeBaseArticles = string.Join(", ", update.KbArticleIds
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(article => "KB" + article));
        var summary = string.Join("; ", new[] { update.Categories, knowledgeBaseArticles, update.MsrcSeverity }
            .Where(part => !string.IsNullOrWhiteSpace(part)));

        return new UpdateRow(
            update.Identity,
            update.Title,
            update.Description,
            summary,
            update.UpdateType,
            update.MaxDownloadSize,
            update.IsDownloaded,
            update.IsOptional,
            update.IsHidden,
            update.IsInstalled,
            update.IsUninstallable,
            update.RebootBehavior,
            update.SupportUrl,
            update.IsInstalled ? HealthyBrush : update.IsHidden ? MutedBrush : update.IsDownloaded ? AccentBrush : WarningBrush);
    }

    private async void UpdateTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateUpdateActionButtons();
        await LoadSelectedUpdateTabAsync();
    }

    private string GetSelectedUpdateTab()
    {
        return (UpdateTabs?.SelectedItem as TabViewItem)?.Tag as string ?? "Recommended";
    }

    private async Task LoadSelectedUpdateTabAsync()
    {
        if (isWindowClosing)
        {
            return;
        }

        switch (GetSelectedUpdateTab())
        {
            case "Hidden" when !hiddenUpdatesLoaded:
                await LoadHiddenOrInstalledUpdatesAsync(installed: false);
                break;
            case "Installed" when !installedUpdatesLoaded:
                await LoadHiddenOrInstalledUpdatesAsync(installed: true);
                break;
            case "History" when !updateHistoryLoaded:
                await LoadUpdateHistoryAsync();
                break;
            case "Settings":
                await LoadUpdateSettingsAsync();
                break;
        }
    }

    private async Task LoadHiddenOrInstalledUpdatesAsync(bool installed)
    {
        if (pendingUpdates is null)
        {
            await LoadUpdatesAsync();
            return;
        }

        if (isWindowClosing || isUpdating)
        {
            return;
        }

        var updates = pendingUpdates;
        var errors = new UpdateErrors();
        var kind = installed ? "installed" : "hidden";
        SetUpdateOperationBusy(true, $"Reading {kind} updates...");
        try
        {
            var found = await RunShutdownTrackedAsync(() =>
            {
                if (installed)
                {
                    updates.LoadInstalled(errors);
                    return updates.InstalledUpdates.ToList();
                }

                updates.LoadHidden(errors);
                return updates.HiddenUpdates.ToList();
            });
            if (isWindowClosing)
            {
                return;
            }

            var rows = found.Select(CreateUpdateRow).ToList();
            if (installed)
            {
                InstalledUpdateList.ItemsSource = rows;
                NoInstalledUpdatesText.Text = rows.Count == 0 ? "Windows reports no installed updates that can be uninstalled." : string.Empty;
                installedUpdatesLoaded = true;
            }
            else
            {
                HiddenUpdateList.ItemsSource = rows;
                NoHiddenUpdatesText.Text = rows.Count == 0 ? "No updates are hidden." : string.Empty;
                hiddenUpdatesLoaded = true;
            }

            if (errors.HasError)
            {
                ShowUpdateError($"{errors.Operation} could not be read: {errors.Message}");
            }
        }
        catch (Exception ex)
        {
            if (!isWindowClosing)
            {
                ShowUpdateError($"The {kind} updates could not be read: {ex.Message}");
            }
        }
        finally
        {
            if (!isWindowClosing)
            {
                SetUpdateOperationBusy(false);
            }
        }
    }

    private async Task LoadUpdateHistoryAsync()
    {
        if (isWindowClosing || UpdateHistoryProgress.IsActive)
        {
            return;
        }

        UpdateHistoryProgress.IsActive = true;
        UpdateHistoryProgress.Visibility = Visibility.Visible;
        try
        {
            var entries = await RunShutdownTrackedAsync(() => new UpdateHistoryReader().GetRecent());
            if (isWindowClosing)
            {
                return;
            }

            UpdateHistoryList.ItemsSource = entries.Select(entry => new UpdateHistoryRow(
                entry.Date,
                entry.Title,
                entry.Operation,
                entry.Result,
                entry.HResult,
                entry.ClientApplicationId,
                entry.Result switch
                {
                    "Succeeded" => HealthyBrush,
                    "Failed" => CriticalBrush,
                    "SucceededWithErrors" or "Aborted" => WarningBrush,
                    _ => MutedBrush
                })).ToList();
            updateHistoryLoaded = true;
        }
        catch (Exception ex)
        {
            if (!isWindowClosing)
            {
                ShowUpdateError($"Windows Update history could not be read: {ex.Message}");
            }
        }
        finally
        {
            if (!isWindowClosing)
            {
                UpdateHistoryProgress.IsActive = false;
                UpdateHistoryProgress.Visibility = Visibility.Collapsed;
            }
        }
    }

    private void UpdateSelection_Changed(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox { DataContext: UpdateRow row } checkBox)
        {
            row.IsSelected = checkBox.IsChecked == true;
        }

        UpdateUpdateActionButtons();
    }

    private void SelectAllUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        SetVisibleUpdatesSelected(true);
    }

    private void ClearUpdateSelectionButton_Click(object sender, RoutedEventArgs e)
    {
        SetVisibleUpdatesSelected(false);
    }

    private void SetVisibleUpdatesSelected(bool selected)
    {
        foreach (var row in GetVisibleUpdateRows())
        {
            row.IsSelected = selected;
        }

        UpdateUpdateActionButtons();
    }

    private IEnumerable<UpdateRow> GetVisibleUpdateRows()
    {
        var list = GetSelectedUpdateTab() switch
        {
            "Recommended" => UpdateList,
            "Optional" => OptionalUpdateList,
            "Hidden" => HiddenUpdateList,
            "Installed" => InstalledUpdateList,
            _ => null
        };
        return list?.ItemsSource as IEnumerable<UpdateRow> ?? Enumerable.Empty<UpdateRow>();
    }

    private List<UpdateRow> GetSelectedVisibleUpdates()
    {
        return GetVisibleUpdateRows().Where(row => row.IsSelected).ToList();
    }

    private void UpdateUpdateActionButtons()
    {
        if (UpdateTabs is null || ScanUpdatesButton is null)
        {
            return;
        }

        var tab = GetSelectedUpdateTab();
        var selected = GetSelectedVisibleUpdates();
        var canChange = !isUpdating && pendingUpdates is not null && selected.Count > 0;
        ScanUpdatesButton.IsEnabled = !isUpdating;
        DownloadUpdatesButton.IsEnabled = canChange && tab is "Recommended" or "Optional" && selected.Any(update => !update.IsDownloaded);
        InstallUpdatesButton.IsEnabled = canChange && tab is "Recommended" or "Optional";
        HideUpdatesButton.IsEnabled = canChange && tab == "Recommended";
        HideOptionalUpdatesButton.IsEnabled = canChange && tab == "Optional";
        UnhideUpdatesButton.IsEnabled = canChange && tab == "Hidden";
        UninstallUpdatesButton.IsEnabled = canChange && tab == "Installed" && selected.Any(update => update.IsUninstallable);
        PauseUpdatesToolbarButton.IsEnabled = !isUpdating;
        ResumeUpdatesToolbarButton.IsEnabled = !isUpdating;
        RestartForUpdatesButton.IsEnabled = !isUpdating;
    }

    private void SetUpdateOperationBusy(bool isBusy, string? message = null)
    {
        isUpdating = isBusy;
        UpdateScanProgress.IsActive = isBusy;
        UpdateScanProgress.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
        if (isBusy)
        {
            UpdateStateText.Text = message ?? "Working...";
        }
        else
        {
            ShowUpdateStateText();
        }

        UpdateUpdateActionButtons();
    }

    private async Task<UpdateOperationResult?> RunTrackedUpdateOperationAsync(string message, Func<UpdateOperationResult> operation)
    {
        if (isWindowClosing || isUpdating)
        {
            return null;
        }

        SetUpdateOperationBusy(true, message);
        try
        {
            var task = RunShutdownTrackedAsync(operation);
            activeUpdateOperationTask = task;
            var result = await task;
            return isWindowClosing ? null : result;
        }
        catch (Exception ex)
        {
            return isWindowClosing ? null : new UpdateOperationResult(false, ex.Message, HResult: ex.HResult);
        }
        finally
        {
            if (!isWindowClosing)
            {
                SetUpdateOperationBusy(false);
            }
        }
    }

    private async Task ShowUpdateOperationResultAsync(string title, UpdateOperationResult result)
    {
        var builder = new StringBuilder(result.Result);
        if (result.AffectedCount > 0)
        {
            builder.AppendLine().Append("Updates: ").Append(result.AffectedCount);
        }

        if (result.HResult != 0)
        {
            builder.AppendLine().Append($"Result code: 0x{result.HResult:X8}");
        }

        if (result.ExitCode != 0)
        {
            builder.AppendLine().Append("Exit code: ").Append(result.ExitCode);
        }

        if (result.RebootRequired)
        {
            builder.AppendLine().Append("A restart is required to finish.");
        }

        if (!result.Success && updateErrors is { HasError: true } && updateErrors.Message != result.Result)
        {
            builder.AppendLine().Append("Details: ").Append(updateErrors.Message);
        }

        if (!result.Success && result.RequiresElevation)
        {
            builder.AppendLine().Append("Windows allows this only when SysDiag runs as administrator.");
        }

        await ShowDiskManagerResultDialogAsync(result.Success ? title : title + " failed", builder.ToString());
    }

    private async void UpdateDetailsButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: UpdateRow row })
        {
            await ShowDiskManagerResultDialogAsync(row.Title, row.CopyableDetails);
        }
    }

    private async void InstallUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        if (pendingUpdates == null || updateState == null || updateErrors == null)
        {
            return;
        }

        var selected = GetSelectedVisibleUpdates().Where(update => !update.IsInstalled).ToList();
        if (selected.Count == 0)
        {
            return;
        }

        var toDownload = selected.Where(update => !update.IsDownloaded).ToList();
        var downloadSize = toDownload.Aggregate(0UL, (total, update) => total + update.MaximumDownloadSize);
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = $"Install {selected.Count} " + (selected.Count == 1 ? "update?" : "updates?"),
            Content = (toDownload.Count == 0 ? string.Empty : $"{toDownload.Count} of them will be downloaded first (maximum reported download size: {FormatBytes(downloadSize)}).\n\n") +
                      "License terms required by the selected updates will be accepted. Some updates need a restart to finish installing.",
            PrimaryButtonText = "Install",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        var updates = pendingUpdates;
        var state = updateState;
        var errors = updateErrors;
        var result = await RunTrackedUpdateOperationAsync("Installing selected Windows updates...", () =>
        {
            if (toDownload.Count > 0)
            {
                var download = new DownloadUpdates().Download(updates, toDownload.Select(update => update.Identity), state, errors);
                if (!download.Success)
                {
                    return download;
                }
            }

            return new InstallUpdates().Install(updates, selected.Select(update => update.Identity), state, errors);
        });
        if (result == null)
        {
            return;
        }

        await ShowUpdateOperationResultAsync("Update installation", result);
        await LoadUpdatesAsync();
    }

    private async void UninstallUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        if (pendingUpdates == null || updateState == null || updateErrors == null)
        {
            return;
        }

        var selected = GetSelectedVisibleUpdates().Where(update => update.IsUninstallable).ToList();
        if (selected.Count == 0)
        {
            return;
        }

        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = $"Uninstall {selected.Count} " + (selected.Count == 1 ? "update?" : "updates?"),
            Content = string.Join("\n", selected.Select(update => update.Title)) +
                      "\n\nWindows will remove the selected updates. A restart is usually needed to finish, and Windows Update may offer them again.",
            PrimaryButtonText = "Uninstall",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        var updates = pendingUpdates;
        var state = updateState;
        var errors = updateErrors;
        var result = await RunTrackedUpdateOperationAsync(
            "Uninstalling selected Windows updates...",
            () => new UninstallUpdates().Uninstall(updates, selected.Select(update => update.Identity), state, errors));
        if (result == null)
        {
            return;
        }

        await ShowUpdateOperationResultAsync("Update removal", result);
        installedUpdatesLoaded = false;
        await LoadHiddenOrInstalledUpdatesAsync(installed: true);
    }

    private async void HideUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        await SetSelectedUpdatesHiddenAsync(true);
    }

    private async void UnhideUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        await SetSelectedUpdatesHiddenAsync(false);
    }

    private async Task SetSelectedUpdatesHiddenAsync(bool hidden)
    {
        var updates = pendingUpdates;
        var selected = GetSelectedVisibleUpdates();
        if (updates == null || selected.Count == 0)
        {
            return;
        }

        var result = await RunTrackedUpdateOperationAsync(
            hidden ? "Hiding selected updates..." : "Unhiding selected updates...",
            () => new UpdateVisibilityController().SetHidden(updates, selected.Select(update => update.Identity), hidden));
        if (result == null)
        {
            return;
        }

        if (!result.Success)
        {
            await ShowUpdateOperationResultAsync(hidden ? "Hide updates" : "Unhide updates", result);
        }

        await LoadUpdatesAsync();
    }

    private async void ScheduleUpdateRestartButton_Click(object sender, RoutedEventArgs e)
    {
        var restartAt = UpdateRestartDate.Date.Date + UpdateRestartTime.Time;
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Schedule a restart?",
            Content = $"Windows will restart this computer at {restartAt:g} to finish installing updates. Save open work before then.",
            PrimaryButtonText = "Schedule restart",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        var result = await RunTrackedUpdateOperationAsync("Scheduling a restart...", () => new UpdateRestartController().Schedule(restartAt));
        if (result == null)
        {
            return;
        }

        await ShowUpdateOperationResultAsync("Schedule restart", result);
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
    }

    private async void CancelUpdateRestartButton_Click(object sender, RoutedEventArgs e)
    {
        var result = await RunTrackedUpdateOperationAsync("Cancelling the scheduled restart...", () => new UpdateRestartController().Cancel());
        if (result == null)
        {
            return;
        }

        await ShowUpdateOperationResultAsync("Cancel restart", result);
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
    }

    private async void RecheckUpdateServicesButton_Click(object sender, RoutedEventArgs e)
    {
        await CheckUpdateServicesAsync(showStatus: true);
    }

    private async Task CheckUpdateServicesAsync(bool showStatus)
    {
        if (isWindowClosing)
        {
            return;
        }

        RecheckUpdateServicesButton.IsEnabled = false;
        try
        {
            var services = await RunShutdownTrackedAsync(() =>
            {
                var updateServices = new UpdateServices();
                updateServices.CheckStatus();
                return updateServices;
            });
            if (isWindowClosing)
            {
                return;
            }

            ApplyUpdateServiceHealth(services.Services);
            if (showStatus)
            {
                ShowUpdateSettingsStatus("Windows Update services checked.", InfoBarSeverity.Informational);
            }
        }
        catch (Exception ex)
        {
            if (!isWindowClosing)
            {
                ShowUpdateSettingsStatus($"Windows Update services: {ex.Message}", InfoBarSeverity.Error);
            }
        }
        finally
        {
            if (!isWindowClosing)
            {
                RecheckUpdateServicesButton.IsEnabled = true;
            }
        }
    }

    private void ApplyUpdateServiceHealth(IReadOnlyList<UpdateServiceStatus> services)
    {
        UpdateServiceHealthList.ItemsSource = services.Select(service =>
            $"{service.Name}: {service.State}, start mode {service.StartMode}" +
            (service.Started ? ", started by SysDiag" : string.Empty) +
            (service.StartModeChanged ? ", start mode repaired by SysDiag" : string.Empty) +
            (service.Required ? ". " : " (supporting). ") +
            service.Details).ToList();
    }

    private void ShowUpdateSettingsStatus(string message, InfoBarSeverity severity)
    {
        UpdateSettingsStatus.Message = message;
        UpdateSettingsStatus.Severity = severity;
        UpdateSettingsStatus.IsOpen = true;
    }
}
