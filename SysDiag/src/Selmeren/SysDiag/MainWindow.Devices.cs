using Hardware;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private List<PcieRow> pcieRows = new();
    private bool isLoadingPcie;

    public sealed partial record PcieRow(
        string Name,
        string DeviceId,
        string Manufacturer,
        string PnpClass,
        string Service,
        string Status,
        string Present,
        uint ConfigCode,
        string Severity,
        string ProblemText,
        string InfName,
        string DriverProvider,
        string DriverVersion,
        string InstallDate,
        bool IsPci,
        string CurrentLink,
        string MaximumLink,
        string LinkStatus,
        string PayloadInfo,
        string ExpressSpecVersion,
        string AerCapability)
    {
        public string StatusSummary => ConfigCode == 0 ? GetHealthyStatusSummary() : ProblemText;

        public string RecommendedAction => PnpProblemCode.GetRecommendedAction(ConfigCode);
    }

    private async void RefreshPcieButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadPcieDevicesAsync();
    }

    private async void ScanPcieHardwareButton_Click(object sender, RoutedEventArgs e)
    {
        await RunPcieActionAsync("ScanForChanges", null);
    }

    private async Task LoadPcieDevicesAsync()
    {
        if (isWindowClosing || isLoadingPcie)
        {
            return;
        }

        isLoadingPcie = true;
        RefreshPcieButton.IsEnabled = false;
        ScanPcieHardwareButton.IsEnabled = false;
        PcieActionProgress.IsActive = true;
        SetPageLoading(PciePage, "Device Manager", true, "Reading devices...", "Plug and Play devices, driver packages, problem codes, and PCI Express links.", AssistantPoseExplain);
        try
        {
            var inventory = await RunShutdownTrackedAsync(() => new PnpDeviceInventory());
            if (isWindowClosing)
            {
                return;
            }

            pcieRows = inventory.Devices.Select(CreatePcieRow).ToList();
            UpdateDeviceClassFilter();
            ApplyPcieFilter();
            ApplyPcieSummary();
            hasLoadedPcie = true;
            SetLastUpdatedForPage($"Devices updated {DateTime.Now:HH:mm:ss}", "Pcie");
        }
        catch (Exception ex)
        {
            if (isWindowClosing)
            {
                return;
            }

            PcieVisibleCountText.Text = $"Device scan failed: {ex.Message}";
            if (ShouldShowLoadFailureDialog("Pcie"))
            {
                await ShowPcieResultDialogAsync("Device scan failed", ex.Message);
            }
        }
        finally
        {
            if (!isWindowClosing)
            {
                PcieActionProgress.IsActive = isEditingPcie;
                SetPageLoading(PciePage, "Device Manager", false);
                RefreshPcieButton.IsEnabled = !isEditingPcie;
                ScanPcieHardwareButton.IsEnabled = !isEditingPcie;
            }

            isLoadingPcie = false;
        }
    }

    private static PcieRow CreatePcieRow(PnpDevice device)
    {
        var link = device.LinkInfo ?? PcieLinkInfo.Unknown;
        return new PcieRow(
            device.DeviceName,
            device.DeviceId,
            device.DeviceManufacturer,
            device.PnpClass,
            device.Service,
            device.Status,
            device.Present,
            device.ConfigCode,
            device.Severity,
            device.Code,
            device.InfName,
            device.DriverProvider,
            device.DriverVersion,
            device.DriverInstallDate,
            device.IsPci,
            link.CurrentLink,
            link.MaximumLink,
            link.LinkStatus,
            link.PayloadInfo,
            link.ExpressSpecVersion,
            link.AerCapability);
    }

    private void UpdateDeviceClassFilter()
    {
        var selectedClass = (DeviceClassFilter.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
        DeviceClassFilter.Items.Clear();
        DeviceClassFilter.Items.Add(new ComboBoxItem { Tag = "", Content = "All classes" });
        foreach (var pnpClass in pcieRows.Select(row => row.PnpClass).Distinct(StringComparer.OrdinalIgnoreCase).Order(StringComparer.OrdinalIgnoreCase))
        {
            DeviceClassFilter.Items.Add(new ComboBoxItem { Tag = pnpClass, Content = pnpClass });
        }

        DeviceClassFilter.SelectedItem = DeviceClassFilter.Items
            .OfType<ComboBoxItem>()
            .FirstOrDefault(item => string.Equals(item.Tag as string, selectedClass, StringComparison.OrdinalIgnoreCase));
    }

    private void DeviceFilter_Changed(object sender, SelectionChangedEventArgs e)
    {
        ApplyPcieFilter();
    }

    private void DeviceSearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        ApplyPcieFilter();
    }

    private void ApplyPcieFilter()
    {
        if (PcieList is null || PcieVisibleCountText is null)
        {
            return;
        }

        var scope = (DeviceScopeFilter.SelectedItem as ComboBoxItem)?.Tag as string ?? "All";
        var pnpClass = (DeviceClassFilter.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
        var search = DeviceSearchBox.Text?.Trim() ?? "";
        var visible = pcieRows
            .Where(row => scope switch
            {
                "Problems" => row.ConfigCode != 0,
                "Pci" => row.IsPci,
                _ => true
            })
            .Where(row => pnpClass.Length == 0 || string.Equals(row.PnpClass, pnpClass, StringComparison.OrdinalIgnoreCase))
            .Where(row => search.Length == 0 || new[] { row.Name, row.DeviceId, row.PnpClass, row.Manufacturer, row.Service, row.InfName, row.DriverProvider, row.StatusSummary }
                .Any(value => value?.Contains(search, StringComparison.OrdinalIgnoreCase) == true))
            .OrderByDescending(row => row.ConfigCode != 0)
            .ThenBy(row => row.PnpClass, StringComparer.OrdinalIgnoreCase)
            .ThenBy(row => row.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        PcieList.ItemsSource = visible;
        PcieVisibleCountText.Text = $"{visible.Count} of {pcieRows.Count} devices shown";
    }

    private void ApplyPcieSummary()
    {
        var errors = pcieRows.Where(row => row.ConfigCode != 0 && row.Severity == "Error").ToList();
        var disabled = pcieRows.Count(row => row.Severity == "Disabled");
        var pciRows = pcieRows.Where(row => row.IsPci).ToList();
        var reducedLinks = pciRows.Count(row => row.LinkStatus == "Running below its maximum link");

        PcieCriticalCount.Text = errors.Count(row => row.IsPci).ToString();
        PcieErrorCount.Text = errors.Count(row => !row.IsPci).ToString();
        PcieWarningCount.Text = disabled.ToString();
        PcieHealthyCount.Text = pcieRows.Count(row => row.ConfigCode == 0).ToString();

        OverviewDeviceManagerValue.Text = errors.Count + disabled == 0 ? "No device problems" : $"{errors.Count + disabled} devices need attention";
        OverviewDeviceManagerValue.Foreground = errors.Count > 0 ? CriticalBrush : disabled > 0 ? WarningBrush : HealthyBrush;
        OverviewDeviceManagerMeta.Text = $"{pcieRows.Count} devices | {errors.Count} with errors | {disabled} disabled";
        OverviewPcieValue.Text = $"{pciRows.Count} PCI devices";
        OverviewPcieValue.Foreground = errors.Any(row => row.IsPci) ? CriticalBrush : reducedLinks > 0 ? WarningBrush : HealthyBrush;
        OverviewPcieMeta.Text = reducedLinks == 0
            ? $"{errors.Count(row => row.IsPci)} with errors | no reported link below its maximum"
            : $"{errors.Count(row => row.IsPci)} with errors | {reducedLinks} links below their maximum";
    }

    private void PcieItem_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is PcieRow row)
        {
            e.Handled = true;
            _ = ShowPcieDeviceDetailsAsync(row);
        }
    }

    private void PcieItem_RightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        if (sender is not FrameworkElement element || element.DataContext is not PcieRow row || isEditingPcie)
        {
            return;
        }

        var hasDriverPackage = !string.IsNullOrWhiteSpace(row.InfName) && !row.InfName.Equals("Unknown", StringComparison.OrdinalIgnoreCase);
        var menu = new MenuFlyout();
        AddFlyoutMenuItem(menu, "Device details", () => ShowPcieDeviceDetailsAsync(row), true);
        AddFlyoutMenuItem(menu, "Driver package details", () => ShowDriverPackageDetailsAsync(row), hasDriverPackage);
        menu.Items.Add(new MenuFlyoutSeparator());
        AddFlyoutMenuItem(menu, row.ConfigCode == 22 ? "Enable device" : "Disable device", () => RunPcieActionAsync(row.ConfigCode == 22 ? "Enable" : "Disable", row), true);
        AddFlyoutMenuItem(menu, "Restart device", () => RunPcieActionAsync("Restart", row), true);
        AddFlyoutMenuItem(menu, "Remove device", () => RunPcieActionAsync("Remove", row), true);
        AddFlyoutMenuItem(menu, "Scan this device for hardware changes", () => RunPcieActionAsync("ScanDeviceSubtree", row), true);
        menu.Items.Add(new MenuFlyoutSeparator());
        AddFlyoutMenuItem(menu, "Install driver from INF...", () => RunPcieActionAsync("InstallDriver", row), true);
        AddFlyoutMenuItem(menu, "Install drivers from folder...", () => RunPcieActionAsync("InstallDriversFromFolder", row), true);
        AddFlyoutMenuItem(menu, "Export driver package...", () => RunPcieActionAsync("ExportDriver", row), hasDriverPackage);
        AddFlyoutMenuItem(menu, "Delete driver package", () => RunPcieActionAsync("DeleteDriver", row), row.InfName.StartsWith("oem", StringComparison.OrdinalIgnoreCase));
        menu.Items.Add(new MenuFlyoutSeparator());
        AddFlyoutMenuItem(menu, "Copy details", () =>
        {
            CopyTextToClipboard(row.CopyableDetails);
            return Task.CompletedTask;
        }, true);

        menu.ShowAt(element, e.GetPosition(element));
        e.Handled = true;
    }

    private async Task ShowPcieDeviceDetailsAsync(PcieRow row)
    {
        if (isEditingPcie)
        {
            return;
        }

        SetPcieBusy(true, "Reading device details...");
        PnpDeviceDetails? details = null;
        Exception? error = null;
        try
        {
            details = await RunShutdownTrackedAsync(() => new PnpDeviceDetailsReader().Read(row.DeviceId)).Unwrap();
        }
        catch (Exception ex)
        {
            error = ex;
        }
        finally
        {
            SetPcieBusy(false, "");
        }

        if (isWindowClosing)
        {
            return;
        }

        var sections = details is null
            ? new[] { ("Device", row.CopyableDetails), ("Details unavailable", error?.Message ?? "") }
            : new[]
            {
                ("Device", row.CopyableDetails),
                ("General", details.GeneralText),
                ("Identifiers", details.IdentifierText),
                ("Driver", details.DriverText),
                ("Service", details.ServiceText),
                ("Resources", details.ResourcesText),
                ("Properties", details.PropertiesText)
            };
        var panel = new StackPanel { Spacing = 12 };
        foreach (var (title, text) in sections.Where(section => !string.IsNullOrWhiteSpace(section.Item2)))
        {
            panel.Children.Add(new TextBlock { Text = title, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold });
            var body = new TextBlock { TextWrapping = TextWrapping.Wrap };
            SetCopyableDiagnosticText(body, text);
            panel.Children.Add(body);
        }

        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = row.Name,
            Content = new ScrollViewer { MaxHeight = 520, Content = panel },
            PrimaryButtonText = "Copy details",
            SecondaryButtonText = "Driver package",
            IsSecondaryButtonEnabled = !row.InfName.Equals("Unknown", StringComparison.OrdinalIgnoreCase),
            CloseButtonText = "Close",
            DefaultButton = ContentDialogButton.Close
        };
        var result = await dialog.ShowAsync();
        if (result == ContentDialogResult.Primary)
        {
            CopyTextToClipboard(details is null ? row.CopyableDetails : row.CopyableDetails + Environment.NewLine + Environment.NewLine + details.RawText);
        }
        else if (result == ContentDialogResult.Secondary)
        {
            await ShowDriverPackageDetailsAsync(row);
        }
    }

    private async Task ShowDriverPackageDetailsAsync(PcieRow row)
    {
        if (isEditingPcie)
        {
            return;
        }

        SetPcieBusy(true, "Reading driver package...");
        string text;
        try
        {
            var package = await RunShutdownTrackedAsync(() => new PnpDriverPackageDetailsReader().Read(row.InfName)).Unwrap();
            text = package.Success
                ? package.Details
                : FormatActionResultLines(("Driver package", package.InfName), ("Exit code", package.ExitCode.ToString()), ("Error", package.Error), ("Command", package.Command));
        }
        catch (Exception ex)
        {
            text = ex.Message;
        }
        finally
        {
            SetPcieBusy(false, "");
        }

        await ShowPcieResultDialogAsync($"Driver package {row.InfName}", text);
    }

    private void SetPcieBusy(bool isBusy, string message)
    {
        isEditingPcie = isBusy;
        RefreshPcieButton.IsEnabled = !isBusy;
        ScanPcieHardwareButton.IsEnabled = !isBusy;
        PcieActionProgress.IsActive = isBusy;
        SetPageLoading(PciePage, "Device Manager", isBusy, message, "Windows Plug and Play is handling the request.", AssistantPoseThinking);
    }

    private static string BuildPcieBusyMessage(string operation) => operation switch
    {
        "Enable" => "Enabling device...",
        "Disable" => "Disabling device...",
        "Restart" => "Restarting device...",
        "Remove" => "Removing device...",
        "InstallDriver" => "Installing driver package...",
        "InstallDriversFromFolder" => "Installing driver packages from folder...",
        "ExportDriver" => "Exporting driver package...",
        "DeleteDriver" => "Deleting driver package...",
        "ScanDeviceSubtree" => "Scanning device for hardware changes...",
        _ => "Scanning for hardware changes..."
    };

    private static string FormatPcieActionResult(PnpDeviceActionResult? result) => result is null
        ? "Windows did not return a result."
        : FormatActionResultLines(
            ("Result", result.Message),
            ("Command", result.Command),
            ("Exit code", result.ExitCode.ToString()),
            ("Output", result.Output),
            ("Error", result.Error));

    private Task ShowPcieResultDialogAsync(string title, string message) => ShowDiskManagerResultDialogAsync(title, message);
}
