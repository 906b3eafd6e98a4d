using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using NetworkDiagnostics;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    private async Task RunNetworkProxyActionAsync(
        string confirmTitle,
        string confirmMessage,
        string confirmButtonText,
        string busyTitle,
        string busyDetail,
        Func<NetworkProxyActionResult> action)
    {
        var confirmed = await ShowConfirmationAsync(
            confirmTitle,
            confirmMessage,
            confirmButtonText);

        if (!confirmed)
            return;

        RefreshButton.IsEnabled = false;
        SetActionStatus("Repair Tools", busyTitle);
        SetBusyPanel("Repair Tools", busyTitle, busyDetail);

        try
        {
            var result = await Task.Run(action);
            repairResultSummaryText.Text = FormatNetworkProxyActionResult(result);
            repairResultText.Text = System.Text.Json.JsonSerializer.Serialize(
                result,
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
            AddOperationCenterEntry(
                result.Operation,
                result.Success ? "Completed" : "Needs attention",
                result.Success ? "Network" : "Warning");

            if (!result.Success)
            {
                SetActionStatus("Repair Tools", "Proxy action needs attention");
                return;
            }

            NetworkProxyActions.NotifySettingsChanged();
            SetActionStatus("Repair Tools", "Proxy settings changed");
            SetBusyPanel(
                "Repair Tools",
                "Proxy settings saved",
                "Refreshing Network diagnostics to show the current proxy state.");

            await LoadNetworkAsync();
        }
        catch (Exception ex)
        {
            AddOperationCenterEntry(confirmButtonText + " proxy setting", "Failed", "Warning");
            SetCollectionErrorStatus("Repair Tools", "Proxy action unavailable", ex.Message);
        }
        finally
        {
            RefreshButton.IsEnabled = true;
        }
    }

    private async Task RunNetworkIpActionAsync(
        string confirmTitle,
        string confirmMessage,
        string confirmButtonText,
        string busyTitle,
        string busyDetail,
        Func<Task<NetworkIpActionResult>> action)
    {
        var confirmed = await ShowConfirmationAsync(
            confirmTitle,
            confirmMessage,
            confirmButtonText);

        if (!confirmed)
            return;

        RefreshButton.IsEnabled = false;
        SetActionStatus("Repair Tools", busyTitle);
        SetBusyPanel("Repair Tools", busyTitle, busyDetail);

        try
        {
            var result = await Task.Run(action);
            repairResultSummaryText.Text = FormatNetworkIpActionResult(result);
            repairResultText.Text = System.Text.Json.JsonSerializer.Serialize(
                result,
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
            AddOperationCenterEntry(
                result.Operation,
                result.Success ? "Completed" : "Needs attention",
                result.Success ? "Network" : "Warning");

            if (!result.Success)
            {
                SetActionStatus("Repair Tools", "IPv4 setting needs attention");
                return;
            }

            SetActionStatus("Repair Tools", "IPv4 settings changed");
            SetBusyPanel(
                "Repair Tools",
                "IPv4 settings saved",
                "Refreshing Network diagnostics to show the current adapter IPv4 state.");

            await LoadNetworkAsync();
        }
        catch (Exception ex)
        {
            AddOperationCenterEntry(confirmButtonText + " IPv4 setting", "Failed", "Warning");
            SetCollectionErrorStatus("Repair Tools", "IPv4 setting unavailable", ex.Message);
        }
        finally
        {
            RefreshButton.IsEnabled = true;
        }
    }

    private async Task LoadNetworkAsync()
    {
        SetLoadingPanel();

        NetworkDiagnosticsInfo network;
        try
        {
            network = await Task.Run(() => CollectWithRetry(SystemInfoProvider.GetNetwork));
        }
        catch (Exception ex)
        {
            SetCollectionErrorStatus("Network", "Network collection failed", ex.Message);

            network = new NetworkDiagnosticsInfo
            {
                Engine = nameof(BuildNetworkDiagnosticsPs1) + " | nic-autorun-modern",
                Computer = "$env:COMPUTERNAME",
                Time = DateTime.Now,
                PowerShell = "Unknown",
                Adapters = Array.Empty<NetworkAdapterInfo>(),
                Firewall = new NetworkFirewallInfo
                {
                    DomainProfile = "Unknown",
                    PrivateProfile = "Unknown",
                    PublicProfile = "Unknown"
                },
                Proxy = new NetworkProxyInfo
                {
                    Proxy = "(Get-NetworkProxyStatus).Proxy",
                    Status = "Unknown"
                },
                DnsTest = new DnsTestInfo
                {
                    Name = "google.com",
                    Status = "Unknown"
                },
                TraceRoute = Array.Empty<NetworkTraceHop>(),
                ListeningPorts = Array.Empty<NetworkEndpointInfo>(),
                LocalDevices = Array.Empty<LocalNetworkDeviceInfo>(),
                Warnings = new[] { ex.Message }
            };
        }

        ApplyNetworkInfo(network);
    }

    private async Task ExecuteNetworkRepairAsync(string operation)
    {
        var repair = GetNetworkRepairDescriptor(operation);
        var confirmed = await ShowConfirmationAsync(
            repair.Title,
            repair.Message + Environment.NewLine + Environment.NewLine + repair.Warning,
            "Run");
        if (!confirmed)
            return;

        RefreshButton.IsEnabled = false;
        SetActionStatus("Repair Tools", repair.Title.TrimEnd('?'));
        SetBusyPanel(
            "Repair Tools",
            repair.Title.TrimEnd('?'),
            repair.Message);

        try
        {
            var summary = await Task.Run(() => new NetworkRepairActions().Execute(operation));
            repairResultSummaryText.Text = summary;
            AddOperationCenterEntry(
                repair.Title.TrimEnd('?'),
                "Completed",
                IsWarning(summary) ? "Warning" : "Network");
            SetActionStatus("Repair Tools", "Network repair completed");
            SetBusyPanel(
                "Repair Tools",
                "Network repair completed",
                "The operation finished. Refresh network diagnostics if you want to verify the change.");

            await LoadNetworkAsync();
        }
        catch (Exception ex)
        {
            AddOperationCenterEntry(repair.Title.TrimEnd('?'), "Failed", "Warning");
            SetCollectionErrorStatus(
                "Repair Tools",
                "Network repair unavailable",
                ex.Message,
                "critical");
        }
        finally
        {
            RefreshButton.IsEnabled = true;
        }
    }

    private async void ClearMicrosoftRouteCacheButton_Click(object sender, RoutedEventArgs e)
    {
        var confirmed = await ShowConfirmDialogAsync(
            "Clear saved network cache?",
            "This resets only the Microsoft Edge configured HTTP cache. It does not change learned TCP, TLS, QUIC, or timeout adaptation state.",
            "Reset network cache");

        if (!confirmed)
        {
            NetworkRepairResultText.Text = "TCP state reset cancelled.";
            return;
        }

        await ResetTcpLearnedStateAsync();
    }

    private async Task ResetTcpLearnedStateAsync()
    {
        if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
        {
            return;
        }

        isRunningNetworkRepair = true;
        RefreshNetworkButton.IsEnabled = false;
        foreach (var button in networkProxyActionButtons)
        {
            button.IsEnabled = false;
        }
        UpdateNetworkFirewallActionButtons();
        UpdateNetworkDnsActionButtons();
        UpdateNetworkIpActionButtons();
        UpdateNetworkAdapterActionButtons();
        NetworkProgress.IsActive = true;
        NetworkProgress.Visibility = Visibility.Visible;
        NetworkWarningText.Text = "Resetting Microsoft Edge network cache...";
        NetworkRepairResultText.Text = "Resetting Microsoft Edge configured HTTP cache...";
        SetPageLoading(NetworkPage, "Network", true, "Resetting saved network cache...", "Resetting the Edge configured HTTP cache.", AssistantPoseExplain);

        try
        {
            var result = await Task.Run(() => new TcpNetworkReset().ClearKnownRouteState());
            NetworkRepairResultText.Text = $"{result.Summary}{Environment.NewLine}{Environment.NewLine}{FormatTcpCacheCleanupResult(result)}";
            NetworkWarningText.Text = result.Success
                ? "Edge HTTP cache reset completed. Refreshing network diagnostics..."
                : "Edge HTTP cache reset finished with errors.";

            await ShowSimpleDialogAsync(
                result.Success
                    ? "Edge HTTP cache reset completed"
                    : $"Edge HTTP cache reset finished with {result.ErrorCount} error(s)",
                result.Summary);

            await LoadNetworkAsync();
        }
        catch (Exception ex)
        {
            NetworkWarningText.Text = "Edge HTTP cache reset failed.";
            NetworkRepairResultText.Text = $"Edge HTTP cache reset failed: {ex.Message}";
            await ShowSimpleDialogAsync("Edge HTTP cache reset failed", ex.Message);
        }
        finally
        {
            NetworkProgress.IsActive = false;
            NetworkProgress.Visibility = Visibility.Collapsed;
            SetPageLoading(NetworkPage, "Network", false, "", "", AssistantPoseExplain);
            isRunningNetworkRepair = false;
            RefreshNetworkButton.IsEnabled = true;
            UpdateNetworkProxyActionButtons();
            UpdateNetworkFirewallActionButtons();
            UpdateNetworkDnsActionButtons();
            UpdateNetworkIpActionButtons();
            UpdateNetworkAdapterActionButtons();
        }
    }

    private async Task RunPacFallbackDirectAsync()
    {
        if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
        {
            return;
        }

        isRunningNetworkProxyAction = true;
        RefreshNetworkButton.IsEnabled = false;
        UpdateNetworkProxyActionButtons();
        UpdateNetworkFirewallActionButtons();
        UpdateNetworkDnsActionButtons();
        UpdateNetworkIpActionButtons();
        UpdateNetworkAdapterActionButtons();
        NetworkProgress.IsActive = true;
        NetworkProgress.Visibility = Visibility.Visible;
        NetworkWarningText.Text = "Applying PAC direct fallback...";
        NetworkRepairResultText.Text = "Setting bounded WinHTTP auto-discovery for each active LAN/Wi-Fi interface and applying a direct PAC fallback.";
        SetPageLoading(NetworkPage, "Network", true, "Applying PAC direct fallback...", "Marking problematic PAC/WPAD infrastructure direct for future requests.", AssistantPoseExplain);

        try
        {
            var interfaces = TryLoadLastNetworkData()?.Diagnostics.NetworkInterfaces;
            var result = await Task.Run(() => new NetworkDiagnostics.NetworkProxyRepair().ApplyPacFallbackDirect(interfaces));
            NetworkRepairResultText.Text = FormatNetworkProxyRepairResult(result);
            NetworkWarningText.Text = result.Success
                ? "PAC direct fallback applied. Refreshing network diagnostics..."
                : "PAC direct fallback finished with errors.";

            await ShowSimpleDialogAsync(
                result.Success ? "PAC direct fallback applied" : "PAC direct fallback finished with errors",
                result.Success
                    ? "SysDiag disabled WPAD, cleared explicit proxy overrides, and set each detected active LAN/Wi-Fi interface to bounded WinHTTP/WPAD auto-discovery with a direct PAC fallback. Re-test slow-domain PAC clients after this change."
                    : "One or more WPAD, proxy override, or interface-scoped PAC fallback settings could not be applied. Open Network and check the repair result, especially Curl.exe/Edge results.");

            await LoadNetworkAsync();
        }
        catch (Exception ex)
        {
            NetworkWarningText.Text = "PAC direct fallback failed.";
            NetworkRepairResultText.Text = $"PAC direct fallback failed: {ex.Message}";
            await ShowSimpleDialogAsync("PAC direct fallback failed", ex.Message);
        }
        finally
        {
            NetworkProgress.IsActive = false;
            NetworkProgress.Visibility = Visibility.Collapsed;
            SetPageLoading(NetworkPage, "Network", false, "", "", AssistantPoseExplain);
            isRunningNetworkProxyAction = false;
            RefreshNetworkButton.IsEnabled = true;
            UpdateNetworkProxyActionButtons();
            UpdateNetworkFirewallActionButtons();
            UpdateNetworkDnsActionButtons();
            UpdateNetworkIpActionButtons();
            UpdateNetworkAdapterActionButtons();
        }
    }

    private static string BuildDnsRepairDiagnostics(NetworkDiagnosticsResult networkDiagnostics)
    {
        var report = networkDiagnostics?.ProcessEvidence?.DnsDiagnostics?.FocusedProcessOwnershipReport
                     ?? string.Empty;
        if (string.IsNullOrWhiteSpace(report))
        {
            return string.Empty;
        }

        var normalized = report.Trim();
        if (normalized.Length <= 1800)
        {
            return normalized;
        }

        return normalized.Substring(0, 1797) + "...";
    }

    private static string FormatNetworkDnsActionResult(NetworkDiagnostics.NetworkDnsActionResult result, NetworkDiagnosticsResult networkDiagnostics = null)
    {
        if (result is null)
        {
            return "No DNS action result is available.";
        }

        var lines = new List<string>
        {
            DateTimeOffset.Now.ToString("u"),
            result.Operation,
            result.Message,
            "",
            $"Success: {(result.Success ? "Yes" : "No")}",
            ""
        };

        foreach (var action in result.Actions ?? new List<NetworkDiagnostics.NetworkDnsAction>())
        {
            lines.Add($"{action.Name}:");
            lines.Add($"  Success: {(action.Success ? "Yes" : "No")}");
            lines.Add($"  Command/API: {action.Command}");
            lines.Add($"  Exit code: {action.ExitCode}");
            if (!string.IsNullOrWhiteSpace(action.Output))
            {
                lines.Add("  Output:");
                lines.AddRange(action.Output.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            lines.Add("");
        }
        var dnsDiagnostics = BuildDnsRepairDiagnostics(networkDiagnostics);
        if (!string.IsNullOrWhiteSpace(dnsDiagnostics))
        {
            lines.Add(dnsDiagnostics);
        }

        return string.Join(Environment.NewLine, lines).TrimEnd();
    }

    private static string FormatNetworkAdapterActionResult(NetworkDiagnostics.NetworkAdapterActionResult result)
    {
        if (result is null)
        {
            return "No adapter action result is available.";
        }

        var lines = new List<string>
        {
            DateTimeOffset.Now.ToString("u"),
            result.Operation,
            result.Message,
            "",
            $"Success: {(result.Success ? "Yes" : "No")}",
            ""
        };

        foreach (var action in result.Actions ?? new List<NetworkDiagnostics.NetworkAdapterAction>())
        {
            lines.Add($"{action.Name}:");
            lines.Add($"  Success: {(action.Success ? "Yes" : "No")}");
            lines.Add($"  Command/API: {action.Command}");
            lines.Add($"  Exit code: {action.ExitCode}");
            if (!string.IsNullOrWhiteSpace(action.Output))
            {
                lines.Add("  Output:");
                lines.AddRange(action.Output.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            lines.Add("");
        }

        return string.Join(Environment.NewLine, lines).TrimEnd();
    }

    private static string FormatNetworkFirewallActionResults(List<NetworkDiagnostics.NetworkFirewallActionResult> results)
    {
        var safeResults = results ?? new List<NetworkDiagnostics.NetworkFirewallActionResult>();
        var lines = new List<string>
        {
            DateTimeOffset.Now.ToString("u"),
            "Firewall profile action",
            safeResults.Count == 0
                ? "No firewall profile action result is available."
                : safeResults.All(result => result.Success)
                    ? "Firewall profile state transition completed."
                    : "NetSecurity stopped enforcing one or more firewall profiles or failed to restore a profile.",
            ""
        };

        foreach (var result in safeResults)
        {
            lines.Add($"{result.Profile} profile:");
            lines.Add($"  Success: {(result.Success ? "Yes" : "No")}");
            lines.Add($"  Note: {result.Message}");
            lines.Add("");

            foreach (var action in result.Actions ?? new List<NetworkDiagnostics.NetworkFirewallAction>())
            {
                lines.Add($"  {action.Name}:");
                lines.Add($"    Success: {(action.Success ? "Yes" : "No")}");
                lines.Add($"    Command/API: {action.Command}");
                lines.Add($"    Exit code: {action.ExitCode}");
                if (!string.IsNullOrWhiteSpace(action.Output))
                {
                    lines.Add("    Output:");
                    lines.AddRange(action.Output.Split('\n').Select(line => $"      {line.TrimEnd()}"));
                }
                lines.Add("");
            }
        }

        return string.Join(Environment.NewLine, lines).TrimEnd();
    }

    private static string FormatTcpCacheCleanupResult(NetworkDiagnostics.TcpCacheCleanupResult result)
    {
        if (result is null)
        {
            return "No repair result is available.";
        }

        var lines = new List<string>
        {
            DateTimeOffset.Now.ToString("u"),
            result.Operation,
            result.Summary,
            "",
            $"Success: {(result.Success ? "Yes" : "No")}",
            $"Attempted: {result.AttemptedCount}; succeeded: {result.SucceededCount}; not found: {result.NotFoundCount}; errors: {result.ErrorCount}",
            $"Detail: {result.Detail}",
            ""
        };

        foreach (var action in result.Actions ?? new List<NetworkDiagnostics.TcpCacheCleanupAction>())
        {
            lines.Add($"{action.Name}:");
            lines.Add($"  Success: {(action.Success ? "Yes" : "No")}");
            lines.Add($"  Not found: {(action.NotFound ? "Yes" : "No")}");
            lines.Add($"  Command/API: {action.Command}");
            lines.Add($"  Exit code: {action.ExitCode}");
            if (!string.IsNullOrWhiteSpace(action.Target))
            {
                lines.Add($"  Target: {action.Target}");
            }
            if (!string.IsNullOrWhiteSpace(action.Detail))
            {
                lines.Add($"  Detail: {action.Detail}");
            }
            if (!string.IsNullOrWhiteSpace(action.Output))
            {
                lines.Add("  Output:");
                lines.AddRange(action.Output.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            lines.Add("");
        }

        return string.Join(Environment.NewLine, lines).TrimEnd();
    }

    private async Task TryLaunchBestAppAsync(BestAppSuggestion suggestion)
    {
        suggestion ??= new BestAppSuggestion(
            true,
            "Browser",
            "Recommended via URI",
            "Opening your default browser for web safety.",
            new Dictionary<string, string>
            {
                ["Browser"] = "https://www.startpage.com",
                ["Mail"] = "mailto:",
                ["Messenger"] = BuildMessengerUri("telegram", "")
            });

        if (string.IsNullOrWhiteSpace(suggestion.QueryUri))
        {
            await ShowSimpleDialogAsync("Unable to launch this app", "Windows did not find a protocol/query URI for this app. Install or register the selected app, then try again.");
            return;
        }

        try
        {
            var queried = await Windows.System.Launcher.QueryUriSupportAsync(new Uri(suggestion.QueryUri), Windows.System.LaunchQuerySupportType.Uri);
            if (queried != Windows.System.LaunchQuerySupportStatus.Available)
            {
                await ShowSimpleDialogAsync("Unable to launch this app", "Windows did not register a protocol/query URI for the selected app. Install or register the app, then try again.");
                return;
            }
            await Windows.System.Launcher.LaunchUriAsync(new Uri(suggestion.QueryUri));
        }
        catch (Exception ex)
        {
            await ShowSimpleDialogAsync("Unable to launch this app", ex.Message);
        }
    }

    private void ApplySimpleModeToNetworkPage()
    {
        bool hide = isSimpleMode;

        // Title header already shows status. Avoid a second "[no data]" chip.
        NetworkStatus.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;

        // Firewall port actions are useful, but too advanced for the first simple screen.
        var firewallCreate = RootGrid.FindName("CreateFirewallPortButton") as Button;
        if (firewallCreate != null)
            firewallCreate.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;

        var firewallRevoke = RootGrid.FindName("RevokeFirewallAllowPortButton") as Button;
        if (firewallRevoke != null)
            firewallRevoke.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;

        // Adapter action container.
        if (RootGrid.FindName("NetworkAdapterActionsPanel") is FrameworkElement adapterActions)
        {
            // Simple mode hides the adapter actions unless a Bluetooth network adapter is present.
            adapterActions.Visibility = hide && !hasSimpleModeBluetoothAdapter
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        if (NetworkRestartAdapterButton != null)
        {
            // Restart is never exposed; Disable/Enable and Bluetooth toggles stay.
            NetworkRestartAdapterButton.Visibility = Visibility.Collapsed;
        }

        if (NetworkSecondaryStatusPanel != null)
            NetworkSecondaryStatusPanel.Visibility = Visibility.Visible;
    }

    private void ApplySimpleModePerformanceHistory(
        NetworkThroughputMonitor.NetworkThroughputSample sample)
    {
        PerformanceTrendInfo info =
            PerformanceTrendInfo.FromSample(sample);

        SimplePerformanceHistoryChart.Title =
            "Simple performance history (" +
            info.WindowText + ")";

        SimplePerformanceHistoryChart.SetSeries(
        [
            new SimplePerformanceHistorySeries
            {
                Name = "CPU",
                Values = info.CpuHistory,
                Color = Windows.UI.Color.FromArgb(
                    255,
                    96,
                    165,
                    250)
            },
            new SimplePerformanceHistorySeries
            {
                Name = "Memory",
                Values = info.MemoryHistory,
                Color = Windows.UI.Color.FromArgb(
                    255,
                    167,
                    139,
                    250)
            },
            new SimplePerformanceHistorySeries
            {
                Name = "Disk",
                Values = info.DiskHistory,
                Color = Windows.UI.Color.FromArgb(
                    255,
                    52,
                    211,
                    153)
            },
            new SimplePerformanceHistorySeries
            {
                Name = "Network",
                Values = info.NetworkHistory,
                Color = Windows.UI.Color.FromArgb(
                    255,
                    251,
                    191,
                    36)
            }
        ]);
    }
}
