using System.Management;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using WinRT.Interop;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private Services.ServiceTarget serviceTarget = Services.ServiceTarget.Local;
    private List<ServiceRow> serviceRows = new();
    private string serviceSortColumn = "DisplayName";
    private bool serviceSortAscending = true;

    public sealed record ServiceRow(
        string Name,
        string DisplayName,
        string Description,
        string State,
        string StartMode,
        string StartName,
        uint ProcessId,
        string Dependencies,
        string PathName,
        bool DesktopInteract,
        bool AcceptStop,
        bool AcceptPause,
        uint ExitCode,
        uint ServiceSpecificExitCode)
    {
        public string ProcessIdText => ProcessId == 0 ? "-" : ProcessId.ToString();

        public override string ToString() => $"{DisplayName} ({Name}). {State}. {StartMode}. {StartName}. PID {ProcessIdText}. Depends on: {Dependencies}";
    }

    private sealed record ServicePropertiesChanges(
        bool DisplayNameChanged,
        string DisplayName,
        bool DescriptionChanged,
        string Description,
        bool LogonChanged,
        bool UseLocalSystem,
        string AccountName,
        string Password,
        bool DesktopInteract,
        bool AccountChanged,
        bool StartupTypeChanged,
        string StartupType,
        bool RecoveryChanged,
        Services.ServiceRecoverySettings? Recovery);

    private async void RefreshServicesButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadServicesAsync();
    }

    private async Task LoadServicesAsync()
    {
        if (isWindowClosing || isLoadingServices)
        {
            return;
        }

        isLoadingServices = true;
        RefreshServicesButton.IsEnabled = false;
        ConnectServiceComputerButton.IsEnabled = false;
        ExportServicesButton.IsEnabled = false;
        ServiceScanProgress.IsActive = true;
        UpdateServiceTargetDisplay();
        SetPageLoading(ServicesPage, "Services", true, "Reading services...", $"Service states, startup types, accounts, process IDs, and dependencies on {ServiceTargetText.Text}.", AssistantPoseExplain);
        try
        {
            var target = serviceTarget;
            var rows = await RunShutdownTrackedAsync(() => ReadServices(target));
            if (isWindowClosing)
            {
                return;
            }

            serviceRows = rows;
            ApplyServiceFilter();
            ApplyServiceSummary();
            hasLoadedServices = true;
            SetLastUpdatedForPage($"Services updated {DateTime.Now:HH:mm:ss}", "Services");
        }
        catch (Exception ex)
        {
            if (isWindowClosing)
            {
                return;
            }

            serviceRows = new List<ServiceRow>();
            ApplyServiceFilter();
            ApplyServiceSummary();
            ServiceVisibleCount.Text = $"Service scan failed on {ServiceTargetText.Text}: {ex.Message}";
            if (ShouldShowLoadFailureDialog("Services"))
            {
                await ShowDiskManagerResultDialogAsync("Service scan failed", ex.Message);
            }
        }
        finally
        {
            if (!isWindowClosing)
            {
                ServiceScanProgress.IsActive = false;
                SetPageLoading(ServicesPage, "Services", false);
                RefreshServicesButton.IsEnabled = true;
                ConnectServiceComputerButton.IsEnabled = true;
                ExportServicesButton.IsEnabled = true;
            }

            isLoadingServices = false;
        }
    }

    private static List<ServiceRow> ReadServices(Services.ServiceTarget target)
    {
        var scope = target.CreateScope();
        scope.Connect();

        var dependencies = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        using (var dependencySearcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT Antecedent, Dependent FROM Win32_DependentService")))
        {
            foreach (ManagementObject link in dependencySearcher.Get())
            {
                using (link)
                {
                    var dependent = ReadServiceReferenceName(link["Dependent"]);
                    if (!dependencies.TryGetValue(dependent, out var antecedents))
                    {
                        antecedents = new List<string>();
                        dependencies[dependent] = antecedents;
                    }

                    antecedents.Add(ReadServiceReferenceName(link["Antecedent"]));
                }
            }
        }

        var rows = new List<ServiceRow>();
        using var searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT * FROM Win32_Service"));
        foreach (ManagementObject service in searcher.Get())
        {
            using (service)
            {
                var name = service["Name"]?.ToString() ?? "";
                var startMode = service["StartMode"]?.ToString() ?? "Unknown";
                rows.Add(new ServiceRow(
                    name,
                    service["DisplayName"]?.ToString() ?? name,
                    service["Description"]?.ToString() ?? "",
                    service["State"]?.ToString() ?? "Unknown",
                    startMode == "Auto"
                        ? service["DelayedAutoStart"] is true ? "Automatic (Delayed Start)" : "Automatic"
                        : startMode,
                    service["StartName"]?.ToString() ?? "",
                    Convert.ToUInt32(service["ProcessId"] ?? 0u),
                    dependencies.TryGetValue(name, out var antecedents) ? string.Join(", ", antecedents.Order(StringComparer.OrdinalIgnoreCase)) : "",
                    service["PathName"]?.ToString() ?? "",
                    service["DesktopInteract"] is true,
                    service["AcceptStop"] is true,
                    service["AcceptPause"] is true,
                    Convert.ToUInt32(service["ExitCode"] ?? 0u),
                    Convert.ToUInt32(service["ServiceSpecificExitCode"] ?? 0u)));
            }
        }

        return rows;
    }

    private static string ReadServiceReferenceName(object? reference)
    {
        var match = Regex.Match(reference?.ToString() ?? "", "Name=\"(?<name>[^\"]+)\"");
        return match.Success ? match.Groups["name"].Value : reference?.ToString() ?? "";
    }

    private void UpdateServiceTargetDisplay()
    {
        ServiceTargetText.Text = serviceTarget.IsLocal ? "This computer" : serviceTarget.MachineName;
        ServicePageTitle.Text = serviceTarget.IsLocal ? "Services" : $"Services on {serviceTarget.MachineName}";
    }

    private void ServiceFilter_Changed(object sender, RoutedEventArgs e)
    {
        ApplyServiceFilter();
    }

    private void ServiceSort_Click(object sender, RoutedEventArgs e)
    {
        var column = (sender as FrameworkElement)?.Tag as string ?? "DisplayName";
        serviceSortAscending = column != serviceSortColumn || !serviceSortAscending;
        serviceSortColumn = column;
        ApplyServiceFilter();
    }

    private void ApplyServiceFilter()
    {
        if (ServiceList is null || ServiceVisibleCount is null)
        {
            return;
        }

        var search = ServiceSearchBox.Text?.Trim() ?? "";
        var state = (ServiceStateFilter.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
        var startMode = (ServiceStartModeFilter.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
        var filtered = serviceRows
            .Where(row => state.Length == 0 || row.State.Equals(state, StringComparison.OrdinalIgnoreCase))
            .Where(row => startMode.Length == 0 || row.StartMode.StartsWith(startMode, StringComparison.OrdinalIgnoreCase))
            .Where(row => search.Length == 0 || new[] { row.Name, row.DisplayName, row.Description, row.StartName, row.PathName }
                .Any(value => value.Contains(search, StringComparison.OrdinalIgnoreCase)));
        var visible = (serviceSortColumn == "ProcessId"
                ? serviceSortAscending ? filtered.OrderBy(row => row.ProcessId) : filtered.OrderByDescending(row => row.ProcessId)
                : serviceSortAscending
                    ? filtered.OrderBy(row => GetServiceSortText(row, serviceSortColumn), StringComparer.CurrentCultureIgnoreCase)
                    : filtered.OrderByDescending(row => GetServiceSortText(row, serviceSortColumn), StringComparer.CurrentCultureIgnoreCase))
            .ToList();

        ServiceList.ItemsSource = visible;
        ServiceVisibleCount.Text = $"{visible.Count} of {serviceRows.Count} services shown";
        NoServicesPanel.Visibility = visible.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        string Header(string title, string column) =>
            column == serviceSortColumn ? title + (serviceSortAscending ? " ▲" : " ▼") : title;
        ServiceDisplayNameHeader.Text = Header("Display name", "DisplayName");
        ServiceNameHeader.Text = Header("Name", "Name");
        ServiceStateHeader.Text = Header("State", "State");
        ServiceStartModeHeader.Text = Header("Startup type", "StartMode");
        ServiceStartNameHeader.Text = Header("Log on as", "StartName");
        ServiceDependenciesHeader.Text = Header("Depends on", "Dependencies");
        ServiceProcessIdHeader.Text = Header("PID", "ProcessId");
    }

    private static string GetServiceSortText(ServiceRow row, string column) => column switch
    {
        "Name" => row.Name,
        "State" => row.State,
        "StartMode" => row.StartMode,
        "StartName" => row.StartName,
        "Dependencies" => row.Dependencies,
        _ => row.DisplayName
    };

    private void ApplyServiceSummary()
    {
        ServiceTotalCount.Text = serviceRows.Count.ToString();
        ServiceRunningCount.Text = serviceRows.Count(row => row.State == "Running").ToString();
        ServiceStoppedCount.Text = serviceRows.Count(row => row.State == "Stopped").ToString();
        ServiceDisabledCount.Text = serviceRows.Count(row => row.StartMode == "Disabled").ToString();
    }

    private async void ExportServicesButton_Click(object sender, RoutedEventArgs e)
    {
        var path = NativeSaveFileDialog.Show(
            WindowNative.GetWindowHandle(this),
            "Export services",
            "SysDiag-services-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".csv",
            "CSV file (*.csv)\0*.csv\0All files (*.*)\0*.*\0\0",
            "csv");
        if (path is null)
        {
            return;
        }

        var rows = ServiceList.ItemsSource as IEnumerable<ServiceRow> ?? serviceRows;
        static string Csv(string value) => "\"" + value.Replace("\"", "\"\"") + "\"";
        var lines = new List<string> { "Name,Display name,State,Startup type,Log on as,Process ID,Depends on,Path,Description" };
        lines.AddRange(rows.Select(row => string.Join(",", new[]
        {
            row.Name, row.DisplayName, row.State, row.StartMode, row.StartName, row.ProcessIdText, row.Dependencies, row.PathName, row.Description
        }.Select(Csv))));

        try
        {
            await File.WriteAllLinesAsync(path, lines);
            await ShowDiskManagerResultDialogAsync("Services exported", $"{lines.Count - 1} services from {ServiceTargetText.Text} were written to:\n{path}");
        }
        catch (Exception ex)
        {
            await ShowDiskManagerResultDialogAsync("Service export failed", ex.Message);
        }
    }

    private void ServiceList_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (((e.OriginalSource as FrameworkElement)?.DataContext ?? ServiceList.SelectedItem) is ServiceRow row)
        {
            e.Handled = true;
            _ = ShowServicePropertiesAsync(row);
        }
    }

    private void ServiceItem_RightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        if (sender is not FrameworkElement element || element.DataContext is not ServiceRow row || isEditingService)
        {
            return;
        }

        var isRunning = row.State == "Running";
        var menu = new MenuFlyout();
        AddFlyoutMenuItem(menu, "Start", () => RunServiceControlAsync(row, "Start"), row.State == "Stopped" && row.StartMode != "Disabled");
        AddFlyoutMenuItem(menu, "Stop", () => RunServiceControlAsync(row, "Stop"), isRunning && row.AcceptStop);
        AddFlyoutMenuItem(menu, "Restart", () => RunServiceControlAsync(row, "Restart"), isRunning && row.AcceptStop);
        AddFlyoutMenuItem(menu, "Pause", () => RunServiceControlAsync(row, "Pause"), isRunning && row.AcceptPause);
        AddFlyoutMenuItem(menu, "Resume", () => RunServiceControlAsync(row, "Resume"), row.State == "Paused");
        menu.Items.Add(new MenuFlyoutSeparator());
        AddFlyoutMenuItem(menu, "Properties...", () => ShowServicePropertiesAsync(row), true);
        AddFlyoutMenuItem(menu, "Copy service name", () =>
        {
            CopyTextToClipboard(row.Name);
            return Task.CompletedTask;
        }, true);

        menu.ShowAt(element, e.GetPosition(element));
        e.Handled = true;
    }

    private async Task RunServiceControlAsync(ServiceRow row, string operation)
    {
        if (isEditingService)
        {
            return;
        }

        if (operation is "Stop" or "Restart" or "Pause")
        {
            var dialog = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = $"{operation} {row.DisplayName}?",
                Content = $"{row.DisplayName} ({row.Name}) on {ServiceTargetText.Text}\nCurrent state: {row.State}\n\n" +
                          (operation == "Pause"
                              ? "Windows will pause the service until it is resumed."
                              : "Windows also stops running services that depend on it. Apps or features that use it may stop working until it runs again."),
                PrimaryButtonText = operation,
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close
            };
            if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            {
                return;
            }
        }

        SetServiceBusy(true, $"{operation} {row.DisplayName}...");
        var machineName = serviceTarget.IsLocal ? "." : serviceTarget.MachineName!;
        string title;
        string message;
        try
        {
            var state = await RunShutdownTrackedAsync(() =>
            {
                using var controller = new ServiceController(row.Name, machineName);
                var timeout = TimeSpan.FromSeconds(30);
                if (operation is "Stop" or "Restart")
                {
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }

                if (operation is "Start" or "Restart")
                {
                    controller.Start();
                    controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
                else if (operation == "Pause")
                {
                    controller.Pause();
                    controller.WaitForStatus(ServiceControllerStatus.Paused, timeout);
                }
                else if (operation == "Resume")
                {
                    controller.Continue();
                    controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }

                controller.Refresh();
                return controller.Status.ToString();
            });
            title = "Service updated";
            message = $"{row.DisplayName} ({row.Name}): {operation} completed. Current state: {state}.";
        }
        catch (Exception ex)
        {
            title = "Service action failed";
            message = $"{row.DisplayName} ({row.Name}): {operation} failed.\n\n{ex.Message}" + (ex.InnerException is null ? "" : "\n" + ex.InnerException.Message);
        }
        finally
        {
            SetServiceBusy(false, "");
        }

        await ShowDiskManagerResultDialogAsync(title, message);
        await LoadServicesAsync();
    }

    private async Task ShowServicePropertiesAsync(ServiceRow row)
    {
        if (isEditingService)
        {
            return;
        }

        var isLocalSystem = row.StartName.Equals("LocalSystem", StringComparison.OrdinalIgnoreCase);
        var displayNameBox = new TextBox { Header = "Display name", Text = row.DisplayName };
        var descriptionBox = new TextBox { Header = "Description", Text = row.Description, TextWrapping = TextWrapping.Wrap };
        var startupBox = new ComboBox { Header = "Startup type", Width = 280 };
        foreach (var startupOption in new[] { "Automatic (Delayed Start)", "Automatic", "Manual", "Disabled" })
        {
            startupBox.Items.Add(startupOption);
        }

        startupBox.SelectedItem = startupBox.Items.Contains(row.StartMode) ? row.StartMode : null;
        var localSystemButton = new RadioButton { Content = "Local System account", GroupName = "ServiceLogOn", IsChecked = isLocalSystem };
        var desktopBox = new CheckBox { Content = "Allow service to interact with desktop", IsChecked = row.DesktopInteract };
        var accountButton = new RadioButton { Content = "This account", GroupName = "ServiceLogOn", IsChecked = !isLocalSystem };
        var accountBox = new TextBox { Header = "Account", Text = isLocalSystem ? "" : row.StartName };
        var passwordBox = new PasswordBox { Header = "Password (leave empty to keep it)" };
        var confirmBox = new PasswordBox { Header = "Confirm password" };
        var recoveryBox = new CheckBox { Content = "Set recovery actions (the current actions are replaced)" };
        var firstFailureBox = CreateServiceRecoveryActionBox("First failure");
        var secondFailureBox = CreateServiceRecoveryActionBox("Second failure");
        var subsequentFailuresBox = CreateServiceRecoveryActionBox("Subsequent failures");
        var resetDaysBox = new NumberBox { Header = "Reset fail count after (days)", Minimum = 0, Value = 1, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact };
        var restartMinutesBox = new NumberBox { Header = "Restart after (minutes)", Minimum = 0, Value = 1, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact };
        var programBox = new TextBox { Header = "Program to run" };

        var details = $"Service name: {row.Name}\nComputer: {ServiceTargetText.Text}\nState: {row.State}\nPath: {row.PathName}\nDepends on: {(row.Dependencies.Length == 0 ? "-" : row.Dependencies)}";
        if (row.ExitCode != 0)
        {
            var explanation = LanmeRix.Assistant.DiagnosticKnowledgeBase.ExplainServiceExitCode(row.ExitCode, row.ServiceSpecificExitCode, row.Name, row.DisplayName, row.State, row.StartMode);
            details += $"\nLast exit code: {row.ExitCode} ({explanation.Title}). {explanation.PlainMeaning}";
        }

        var panel = new StackPanel { Spacing = 10 };
        panel.Children.Add(new TextBlock { Text = details, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true, Foreground = MutedBrush });
        foreach (var element in new UIElement[]
        {
            displayNameBox, descriptionBox, startupBox,
            new TextBlock { Text = "Log on", FontWeight = Microsoft.UI.Text.FontWeights.SemiBold },
            localSystemButton, desktopBox, accountButton, accountBox, passwordBox, confirmBox,
            new TextBlock { Text = "Recovery", FontWeight = Microsoft.UI.Text.FontWeights.SemiBold },
            recoveryBox, firstFailureBox, secondFailureBox, subsequentFailuresBox, resetDaysBox, restartMinutesBox, programBox
        })
        {
            panel.Children.Add(element);
        }

        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = $"{row.DisplayName} properties",
            Content = new ScrollViewer { MaxHeight = 560, Content = panel },
            PrimaryButtonText = "Apply",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        if (passwordBox.Password != confirmBox.Password)
        {
            await ShowDiskManagerResultDialogAsync("Passwords do not match", "The password and its confirmation must be the same. Nothing was changed.");
            return;
        }

        var useLocalSystem = localSystemButton.IsChecked == true;
        var accountName = accountBox.Text.Trim();
        var accountChanged = useLocalSystem ? !isLocalSystem : isLocalSystem || !accountName.Equals(row.StartName, StringComparison.OrdinalIgnoreCase);
        var desktopInteract = desktopBox.IsChecked == true;
        var startupType = startupBox.SelectedItem as string ?? row.StartMode;
        var changes = new ServicePropertiesChanges(
            displayNameBox.Text.Trim() != row.DisplayName,
            displayNameBox.Text.Trim(),
            descriptionBox.Text.Trim() != row.Description.Trim(),
            descriptionBox.Text.Trim(),
            accountChanged || passwordBox.Password.Length > 0 || desktopInteract != row.DesktopInteract,
            useLocalSystem,
            accountName,
            passwordBox.Password,
            desktopInteract,
            accountChanged,
            startupType != row.StartMode,
            startupType,
            recoveryBox.IsChecked == true,
            recoveryBox.IsChecked == true
                ? new Services.ServiceRecoverySettings(
                    row.Name,
                    (Services.ServiceRecoveryAction)firstFailureBox.SelectedIndex,
                    (Services.ServiceRecoveryAction)secondFailureBox.SelectedIndex,
                    (Services.ServiceRecoveryAction)subsequentFailuresBox.SelectedIndex,
                    double.IsNaN(resetDaysBox.Value) ? 0 : (uint)resetDaysBox.Value,
                    double.IsNaN(restartMinutesBox.Value) ? 0 : (uint)restartMinutesBox.Value,
                    programBox.Text)
                : null);

        SetServiceBusy(true, $"Applying {row.DisplayName} settings...");
        var target = serviceTarget;
        (bool Success, string Message) outcome;
        try
        {
            outcome = await RunShutdownTrackedAsync(() => new ServiceProperties(changes, target, row).ApplyChanges());
        }
        catch (Exception ex)
        {
            outcome = (false, ex.Message);
        }
        finally
        {
            SetServiceBusy(false, "");
        }

        await ShowDiskManagerResultDialogAsync(outcome.Success ? "Service updated" : "Service action failed", outcome.Message);
        await LoadServicesAsync();
    }

    private static ComboBox CreateServiceRecoveryActionBox(string header)
    {
        var box = new ComboBox { Header = header, Width = 280 };
        foreach (var action in new[] { "Take no action", "Restart the service", "Run a program", "Restart the computer" })
        {
            box.Items.Add(action);
        }

        box.SelectedIndex = 0;
        return box;
    }

    private static string CreatePartialServiceFailure(List<string> completedOperations, string failedOperation, string message)
    {
        var completed = completedOperations.Count == 0
            ? string.Empty
            : $"{string.Join(", ", completedOperations)} was applied, but ";
        return completed + $"{failedOperation} failed: {message}";
    }

    private void SetServiceBusy(bool isBusy, string message)
    {
        isEditingService = isBusy;
        RefreshServicesButton.IsEnabled = !isBusy;
        ConnectServiceComputerButton.IsEnabled = !isBusy;
        ServiceScanProgress.IsActive = isBusy;
        SetPageLoading(ServicesPage, "Services", isBusy, message, "The Service Control Manager is handling the request.", AssistantPoseThinking);
    }
}
