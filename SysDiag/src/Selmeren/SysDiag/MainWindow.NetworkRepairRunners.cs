/*
 * Drives each Network page repair action from the UI. Every runner guards against overlapping
 * work, optionally asks for confirmation and switches the page into a busy state. It then runs the
 * system change off the UI thread or through a supplied delegate, writes a formatted result, shows
 * a dialog and reloads diagnostics, and it always restores the page in a finally block. Seven
 * boolean flags shared across the partial class form the mutual-exclusion check. Each runner
 * raises exactly one of them, so the three proxy actions share one flag and the DNS flush and
 * adapter DNS reset share another. The IP, adapter and firewall variants take their titles and
 * action delegates from callers, while the other runners hard-code their system call.
 */
using System.IO.Compression;
using System.Management;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading.Channels;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.Win32;
using LibreHardwareMonitor.Hardware;
using OpenHardwareMonitor.Hardware;
using NetworkDiagnostics;
using WinRT.Interop;
using WinUpdates;
using Windows.Foundation;
using Windows.Graphics;
using UiAppWindow = Microsoft.UI.Windowing.AppWindow;
using Windows.Media.Capture;
using Vortice.Direct3D;
using Vortice.DXGI;
using SysIO = System.IO;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private async void StubButton_Click(object sender, RoutedEventArgs e)
    {
        await ShowSimpleDialogAsync("Test Message", "Lol rest mode");
    }

    /// <summary>
    /// Confirmation is asked here, before the busy check inside RunNetworkRepairAsync, so a user
    /// who confirms while another network task is running gets no repair and no message.
    /// </summary>
    private async void RunNetworkRepairButton_Click(object sender, RoutedEventArgs e)
    {
        var confirmed = await ShowConfirmDialogAsync(
            "Reset Winsock catalog and IP stack?",
            "This runs netsh Winsock reset and netsh IP reset as the current Windows user. A restart is recommended after the command finishes.",
            "Run network reset");

        if (!confirmed)
        {
            // Cancellation is recorded only in the result text; the rest of the page is left as it
            // was.
            NetworkRepairResultText.Text = "Network repair cancelled.";
            return;
        }

        await RunNetworkRepairAsync();
    }

    /// <summary>
    /// Resets Winsock and then the TCP/IP stack as one combined repair, with no confirmation of its
    /// own; the button handler is the path that confirms first.
    /// </summary>
    private async Task RunNetworkRepairAsync()
    {
        // Returns silently when any network load or action is already in progress, leaving the
        // page untouched.
        if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
        {
            return;
        }

        // The flag is set first, then the buttons are refreshed, then progress and the loading
        // overlay are shown; the finally block undoes the same groups of steps.
        isRunningNetworkRepair = true;
        RefreshNetworkButton.IsEnabled = false;
        UpdateNetworkProxyActionButtons();
        UpdateNetworkFirewallActionButtons();
        UpdateNetworkDnsActionButtons();
        UpdateNetworkIpActionButtons();
        UpdateNetworkAdapterActionButtons();
        NetworkProgress.IsActive = true;
        NetworkProgress.Visibility = Visibility.Visible;
        NetworkWarningText.Text = "Running Winsock reset and IP reset...";
        NetworkRepairResultText.Text = "Running netsh Winsock reset and netsh IP reset...";
        SetPageLoading(NetworkPage, "Network", true, "Running Winsock reset and IP reset...", "Using system tools.", AssistantPoseExplain);

        try
        {
            // The two resets run on the thread pool one after the other, and the IP reset runs
            // even when the Winsock reset failed. The await resumes on the caller's context for
            // the UI updates below.
            var result = await Task.Run(async () =>
            {
                var repair = new NetworkRepairActions();
                var winsock = await repair.ResetWinsock();
                var ip = await repair.ResetTcpIp();
                // The combined result succeeds only if both resets did. It takes its start time
                // from the Winsock reset and its finish time from the IP reset, joins the two
                // descriptions with a space, and lists the Winsock commands before the IP
                // commands.
                return new NetworkRepairResult(winsock.Success && ip.Success, "Reset Winsock and IP stack", winsock.Description + " " + ip.Description, true, winsock.StartedAt, ip.FinishedAt, winsock.Commands.Concat(ip.Commands).ToList());
            });
            NetworkRepairResultText.Text = FormatNetworkRepairResult(result);
            NetworkWarningText.Text = result.Success
                ? "Winsock and IP reset completed. Refreshing network diagnostics..."
                : "Winsock/IP reset finished with errors.";

            await ShowSimpleDialogAsync(
                result.Success ? "Network reset completed" : "Network reset finished with errors",
                result.Success
                    ? "The Winsock and IP stack reset commands completed successfully. Some Windows network changes may need a restart before they are fully active."
                    : "One or both Windows network reset commands failed. Open Network and check the repair result for details.");

            // Diagnostics are reloaded after the dialog closes, regardless of success, while the
            // repair flag is still raised.
            await LoadNetworkDiagnosticsAsync();
        }
        catch (Exception ex)
        {
            // Any exception from the resets, the result dialog or the reload lands here and is
            // shown as a network reset failure.
            NetworkWarningText.Text = "Network reset failed.";
            NetworkRepairResultText.Text = $"Network reset failed: {ex.Message}";
            await ShowSimpleDialogAsync("Network reset failed", ex.Message);
        }
        finally
        {
            // Because the page is restored in finally, the flag is cleared even when the error
            // dialog itself throws.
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

    /// <summary>
    /// Clears the current user's manual proxy settings under the shared proxy flag, so it cannot
    /// overlap the WinHTTP reset or the WPAD change.
    /// </summary>
    private async Task RunClearSystemProxyAsync()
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
        NetworkWarningText.Text = "Clearing Windows proxy settings...";
        NetworkRepairResultText.Text = "Disabling manual proxy and clearing manual proxy server/bypass values...";
        SetPageLoading(NetworkPage, "Network", true, "Clearing proxy settings...", "Windows manual proxy will be disabled.", AssistantPoseExplain);

        try
        {
            // The static proxy call runs on the thread pool; its result goes through the
            // proxy-action formatter, not the repair formatter used for the WinHTTP reset.
            var result = await Task.Run(() => NetworkProxyActions.ClearUserProxySettings());
            NetworkRepairResultText.Text = FormatNetworkProxyActionResult(result);
            NetworkWarningText.Text = result.Success
                ? "Proxy settings cleared. Refreshing network diagnostics..."
                : "Clear proxy finished with errors.";

            await ShowSimpleDialogAsync(
                result.Success ? "Proxy settings cleared" : "Proxy clear finished with errors",
                result.Success
                    ? "Windows manual proxy has been disabled and manual proxy server/bypass values were cleared where supported. Applications that capture the old setting may need to restart."
                    : "One or more Windows proxy settings could not be cleared. Open Network and check the repair result for details.");

            await LoadNetworkDiagnosticsAsync();
        }
        catch (Exception ex)
        {
            NetworkWarningText.Text = "Clear proxy failed.";
            NetworkRepairResultText.Text = $"Clear proxy failed: {ex.Message}";
            await ShowSimpleDialogAsync("Clear proxy failed", ex.Message);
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

    /// <summary>
    /// Resets the WinHTTP proxy under the same proxy flag as the other two proxy runners.
    /// </summary>
    private async Task RunWinHttpProxyResetAsync()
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
        NetworkWarningText.Text = "Resetting WinHTTP proxy...";
        NetworkRepairResultText.Text = "Running netsh winhttp reset proxy as the current Windows user...";
        SetPageLoading(NetworkPage, "Network", true, "Resetting WinHTTP proxy...", "Using netsh winhttp reset proxy.", AssistantPoseExplain);

        try
        {
            // A fresh NetworkRepairActions instance is created for each run; its repair result
            // goes through the proxy repair formatter, which labels commands "Command/API".
            var result = await Task.Run(() => new NetworkRepairActions().ResetWinHttpProxy());
            NetworkRepairResultText.Text = FormatNetworkProxyRepairResult(result);
            NetworkWarningText.Text = result.Success
                ? "WinHTTP proxy reset completed. Refreshing network diagnostics..."
                : "WinHTTP proxy reset finished with errors.";

            await ShowSimpleDialogAsync(
                result.Success ? "WinHTTP proxy reset completed" : "WinHTTP proxy reset finished with errors",
                result.Success
                    ? "The WinHTTP proxy reset command completed successfully."
                    : "The WinHTTP proxy reset command failed. Open Network and check the repair result for details.");

            await LoadNetworkDiagnosticsAsync();
        }
        catch (Exception ex)
        {
            NetworkWarningText.Text = "WinHTTP proxy reset failed.";
            NetworkRepairResultText.Text = $"WinHTTP proxy reset failed: {ex.Message}";
            await ShowSimpleDialogAsync("WinHTTP proxy reset failed", ex.Message);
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

    /// <summary>
    /// Turns off WPAD automatic proxy discovery for the current user by passing false to
    /// SetAutoDetect, again under the shared proxy flag.
    /// </summary>
    private async Task RunDisableWpadAsync()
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
        NetworkWarningText.Text = "Disabling WPAD auto-discovery...";
        NetworkRepairResultText.Text = "Setting the current user's WPAD AutoDetect value to 0.";
        SetPageLoading(NetworkPage, "Network", true, "Disabling WPAD auto-discovery...", "HKCU AutoDetect = 0.", AssistantPoseExplain);

        try
        {
            var result = await Task.Run(() => NetworkProxyActions.SetAutoDetect(false));
            NetworkRepairResultText.Text = FormatNetworkProxyActionResult(result);
            NetworkWarningText.Text = result.Success
                ? "WPAD auto-discovery disabled. Refreshing network diagnostics..."
                : "WPAD change finished with errors.";

            await ShowSimpleDialogAsync(
                result.Success ? "WPAD auto-discovery disabled" : "WPAD change finished with errors",
                result.Success
                    ? "The current user's WPAD AutoDetect setting is now disabled. New network connections may need a moment or app restart to notice the change."
                    : "The WPAD AutoDetect setting could not be changed. Open Network and check the repair result for details.");

            await LoadNetworkDiagnosticsAsync();
        }
        catch (Exception ex)
        {
            NetworkWarningText.Text = "WPAD change failed.";
            NetworkRepairResultText.Text = $"WPAD change failed: {ex.Message}";
            await ShowSimpleDialogAsync("WPAD change failed", ex.Message);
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

    /// <summary>
    /// Flushes the DNS Client cache under the DNS flag, so it cannot overlap the adapter DNS reset
    /// or a guarded DNS action.
    /// </summary>
    private async Task RunDnsFlushResetAsync()
    {
        if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
        {
            return;
        }

        isRunningNetworkDnsAction = true;
        RefreshNetworkButton.IsEnabled = false;
        UpdateNetworkProxyActionButtons();
        UpdateNetworkFirewallActionButtons();
        UpdateNetworkDnsActionButtons();
        UpdateNetworkIpActionButtons();
        UpdateNetworkAdapterActionButtons();
        NetworkProgress.IsActive = true;
        NetworkProgress.Visibility = Visibility.Visible;
        NetworkWarningText.Text = "Flushing Windows DNS Client cache...";
        NetworkRepairResultText.Text = "Running ipconfig /flushdns.";
        SetPageLoading(NetworkPage, "Network", true, "Flushing DNS Client cache...", "Using ipconfig /flushdns.", AssistantPoseExplain);

        try
        {
            var result = await Task.Run(() => new NetworkRepairActions().FlushDns());
            NetworkRepairResultText.Text = FormatNetworkRepairResult(result);
            NetworkWarningText.Text = result.Success
                ? "DNS Client cache flush completed. Refreshing network diagnostics..."
                : "DNS Client cache flush finished with errors.";

            // On failure the dialog shows the result's own Message instead of a fixed sentence,
            // unlike the proxy runners.
            await ShowSimpleDialogAsync(
                result.Success ? "DNS Client cache flushed" : "DNS Client cache flush finished with errors",
                result.Success
                    ? "Windows DNS Client cache was flushed with ipconfig /flushdns."
                    : result.Message);

            await LoadNetworkDiagnosticsAsync();
        }
        catch (Exception ex)
        {
            NetworkWarningText.Text = "DNS Client cache flush failed.";
            NetworkRepairResultText.Text = $"DNS Client cache flush failed: {ex.Message}";
            await ShowSimpleDialogAsync("DNS Client cache flush failed", ex.Message);
        }
        finally
        {
            NetworkProgress.IsActive = false;
            NetworkProgress.Visibility = Visibility.Collapsed;
            SetPageLoading(NetworkPage, "Network", false, "", "", AssistantPoseExplain);
            isRunningNetworkDnsAction = false;
            RefreshNetworkButton.IsEnabled = true;
            UpdateNetworkProxyActionButtons();
            UpdateNetworkFirewallActionButtons();
            UpdateNetworkDnsActionButtons();
            UpdateNetworkIpActionButtons();
            UpdateNetworkAdapterActionButtons();
        }
    }

    /// <summary>
    /// Sets DNS back to automatic for every adapter whose status reads "Up", without confirmation,
    /// and reports all per-adapter results together.
    /// </summary>
    private async Task RunActiveDnsAdapterResetAsync()
    {
        if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
        {
            return;
        }

        isRunningNetworkDnsAction = true;
        RefreshNetworkButton.IsEnabled = false;
        UpdateNetworkProxyActionButtons();
        UpdateNetworkFirewallActionButtons();
        UpdateNetworkDnsActionButtons();
        UpdateNetworkIpActionButtons();
        UpdateNetworkAdapterActionButtons();
        NetworkProgress.IsActive = true;
        NetworkProgress.Visibility = Visibility.Visible;
        NetworkWarningText.Text = "Resetting active adapter DNS settings...";
        NetworkRepairResultText.Text = "Setting active adapter IPv4 DNS and IPv6 DNS back to automatic. Routing, IP addresses, gateways, and saved route cache are not changed.";
        SetPageLoading(NetworkPage, "Network", true, "Resetting active adapter DNS...", "Using DHCP/router DNS for the active adapter.", AssistantPoseExplain);

        try
        {
            // The diagnostics snapshot is constructed on the thread pool; the per-adapter DNS
            // calls below are awaited from this method one at a time.
            var snapshot = await Task.Run(() => new NetworkDiagnosticsInfo());
            var results = new List<NetworkDnsActionResult>();
            // Status is compared with "Up" ignoring case, so "up" and "UP" also match; adapters in
            // any other state are left alone.
            foreach (var adapter in snapshot.Adapters.Where(adapter => adapter.Status.Equals("Up", StringComparison.OrdinalIgnoreCase)))
            {
                // An exception from one adapter stops the loop and goes to the catch, so later
                // adapters are not reset and the results already gathered are not displayed.
                results.Add(await new NetworkDnsActions().SetDnsToDhcp(adapter.Name));
            }

            // All() is true for an empty list, so when no adapter is up the reset reports success
            // with an empty result text.
            var success = results.All(result => result.Success);
            // A blank line separates each adapter's formatted result from the next; two up
            // adapters give two blocks.
            NetworkRepairResultText.Text = string.Join(Environment.NewLine + Environment.NewLine, results.Select(FormatNetworkDnsActionResult));
            NetworkWarningText.Text = success
                ? "Active adapter DNS reset completed. Refreshing network diagnostics..."
                : "Active adapter DNS reset finished with errors.";

            await ShowSimpleDialogAsync(
                success ? "Active adapter DNS reset" : "Active adapter DNS reset finished with errors",
                success
                    ? "DNS servers of the active adapters are set back to automatic (DHCP)."
                    : "One or more DNS configuration commands failed. Open Network and check the DNS reset result for details.");

            await LoadNetworkDiagnosticsAsync();
        }
        catch (Exception ex)
        {
            NetworkWarningText.Text = "Active adapter DNS reset failed.";
            NetworkRepairResultText.Text = $"Active adapter DNS reset failed: {ex.Message}";
            await ShowSimpleDialogAsync("Active adapter DNS reset failed", ex.Message);
        }
        finally
        {
            NetworkProgress.IsActive = false;
            NetworkProgress.Visibility = Visibility.Collapsed;
            SetPageLoading(NetworkPage, "Network", false, "", "", AssistantPoseExplain);
            isRunningNetworkDnsAction = false;
            RefreshNetworkButton.IsEnabled = true;
            UpdateNetworkProxyActionButtons();
            UpdateNetworkFirewallActionButtons();
            UpdateNetworkDnsActionButtons();
            UpdateNetworkIpActionButtons();
            UpdateNetworkAdapterActionButtons();
        }
    }

    /// <summary>
    /// IP configuration variant that uses the shared confirm dialog and IPv6-specific wording.
    /// Unlike RunNetworkIpActionGuardedAsync it returns nothing and writes a message when
    /// cancelled.
    /// </summary>
    private async Task RunIpConfigurationResetAsync(
        string confirmTitle,
        string confirmMessage,
        string confirmButtonText,
        string busyTitle,
        string busyDetail,
        Func<Task<NetworkDiagnostics.NetworkIpActionResult>> action)
    {
        // The busy check comes before confirmation here, so no dialog opens while another network
        // task runs.
        if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
        {
            return;
        }

        var confirmed = await ShowConfirmDialogAsync(confirmTitle, confirmMessage, confirmButtonText);

        if (!confirmed)
        {
            NetworkRepairResultText.Text = "IPv6 repair cancelled.";
            return;
        }

        isRunningNetworkIpAction = true;
        RefreshNetworkButton.IsEnabled = false;
        UpdateNetworkProxyActionButtons();
        UpdateNetworkFirewallActionButtons();
        UpdateNetworkDnsActionButtons();
        UpdateNetworkIpActionButtons();
        UpdateNetworkAdapterActionButtons();
        NetworkProgress.IsActive = true;
        NetworkProgress.Visibility = Visibility.Visible;
        NetworkWarningText.Text = busyTitle;
        NetworkRepairResultText.Text = busyTitle;
        SetPageLoading(NetworkPage, "Network", true, busyTitle, busyDetail, AssistantPoseExplain);

        try
        {
            // The delegate is awaited directly, so any thread-pool work is up to the caller; the
            // success dialog is titled with the result's Operation.
            var result = await action();
            NetworkRepairResultText.Text = FormatNetworkIpRepairResult(result);
            NetworkWarningText.Text = result.Success
                ? "IPv6 repair action completed. Refreshing network diagnostics..."
                : "IPv6 repair action finished with errors.";

            await ShowSimpleDialogAsync(
                result.Success ? result.Operation : "IPv6 repair action finished with errors",
                result.Success
                    ? (result.RestartRecommended
                        ? "The selected IPv6/IP repair action completed successfully. A restart is recommended before judging whether IPv6 is fully back."
                        : "The selected IPv6/IP repair action completed successfully.")
                    : "One or more netsh IPv6/IP commands failed. Open Network and check the IPv6 repair result for details.");

            // The reload runs inside the try while the IP flag is still raised.
            await LoadNetworkDiagnosticsAsync();
        }
        catch (Exception ex)
        {
            NetworkWarningText.Text = "IPv6 repair action failed.";
            NetworkRepairResultText.Text = $"IPv6 repair action failed: {ex.Message}";
            await ShowSimpleDialogAsync("IPv6 repair action failed", ex.Message);
        }
        finally
        {
            NetworkProgress.IsActive = false;
            NetworkProgress.Visibility = Visibility.Collapsed;
            SetPageLoading(NetworkPage, "Network", false, "", "", AssistantPoseExplain);
            isRunningNetworkIpAction = false;
            RefreshNetworkButton.IsEnabled = true;
            UpdateNetworkProxyActionButtons();
            UpdateNetworkFirewallActionButtons();
            UpdateNetworkDnsActionButtons();
            UpdateNetworkIpActionButtons();
            UpdateNetworkAdapterActionButtons();
        }
    }

    /// <summary>
    /// Adapter variant built like the DNS wrapper: cleanup happens before reporting, and
    /// diagnostics are reloaded after any action that did not throw, successful or not.
    /// </summary>
    private async Task RunNetworkAdapterActionAsync(
        string confirmTitle,
        string confirmMessage,
        string confirmButtonText,
        string busyTitle,
        string busyDetail,
        Func<Task<NetworkDiagnostics.NetworkAdapterActionResult>> action)
    {
        if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
        {
            return;
        }

        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = confirmTitle,
            Content = confirmMessage,
            PrimaryButtonText = confirmButtonText,
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };

        var choice = await dialog.ShowAsync();
        if (choice != ContentDialogResult.Primary)
        {
            return;
        }

        isRunningNetworkAdapterAction = true;
        RefreshNetworkButton.IsEnabled = false;
        UpdateNetworkProxyActionButtons();
        UpdateNetworkFirewallActionButtons();
        UpdateNetworkDnsActionButtons();
        UpdateNetworkIpActionButtons();
        UpdateNetworkAdapterActionButtons();
        NetworkProgress.IsActive = true;
        NetworkProgress.Visibility = Visibility.Visible;
        NetworkWarningText.Text = busyTitle;
        NetworkRepairResultText.Text = busyTitle;
        SetPageLoading(NetworkPage, "Network", true, busyTitle, busyDetail, AssistantPoseExplain);

        // Declared outside the try so the finally block can restore the page before the outcome
        // dialogs are shown.
        NetworkDiagnostics.NetworkAdapterActionResult? result = null;
        Exception? error = null;
        try
        {
            result = await action();
        }
        catch (Exception ex)
        {
            error = ex;
        }
        finally
        {
            NetworkProgress.IsActive = false;
            NetworkProgress.Visibility = Visibility.Collapsed;
            SetPageLoading(NetworkPage, "Network", false, "", "", AssistantPoseExplain);
            isRunningNetworkAdapterAction = false;
            RefreshNetworkButton.IsEnabled = true;
            UpdateNetworkProxyActionButtons();
            UpdateNetworkFirewallActionButtons();
            UpdateNetworkDnsActionButtons();
            UpdateNetworkIpActionButtons();
            UpdateNetworkAdapterActionButtons();
        }

        if (error is not null)
        {
            NetworkWarningText.Text = "Adapter action failed.";
            NetworkRepairResultText.Text = $"Adapter action failed: {error.Message}";
            await ShowSimpleDialogAsync("Adapter action failed", error.Message);
            return;
        }

        // Reached only when the action did not throw.
        var adapterResult = result!;
        NetworkRepairResultText.Text = FormatNetworkAdapterActionResult(adapterResult);
        NetworkWarningText.Text = adapterResult.Success
            ? "Adapter action completed. Refreshing network diagnostics..."
            : "Adapter action finished with errors.";

        await ShowSimpleDialogAsync(
            adapterResult.Success ? adapterResult.Operation : $"{adapterResult.Operation} failed",
            adapterResult.Success
                ? "Selected adapter action completed."
                : adapterResult.Message);

        // The reload runs for failed results too, while the DNS wrapper reloads only on success.
        await LoadNetworkDiagnosticsAsync();
    }

    /// <summary>
    /// Firewall variant whose action yields a list of results; the action counts as successful only
    /// if every entry succeeded.
    /// </summary>
    private async Task RunNetworkFirewallActionAsync(
        string confirmTitle,
        string confirmMessage,
        string confirmButtonText,
        string busyTitle,
        string busyDetail,
        Func<Task<List<NetworkDiagnostics.NetworkFirewallActionResult>>> action)
    {
        if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
        {
            return;
        }

        // The busy check runs first, then confirmation; cancelling writes a message to the result
        // area.
        var confirmed = await ShowConfirmDialogAsync(confirmTitle, confirmMessage, confirmButtonText);

        if (!confirmed)
        {
            NetworkRepairResultText.Text = "Firewall action cancelled.";
            return;
        }

        isRunningNetworkFirewallAction = true;
        RefreshNetworkButton.IsEnabled = false;
        UpdateNetworkProxyActionButtons();
        UpdateNetworkFirewallActionButtons();
        UpdateNetworkDnsActionButtons();
        UpdateNetworkIpActionButtons();
        UpdateNetworkAdapterActionButtons();
        NetworkProgress.IsActive = true;
        NetworkProgress.Visibility = Visibility.Visible;
        NetworkWarningText.Text = busyTitle;
        NetworkRepairResultText.Text = busyTitle;
        SetPageLoading(NetworkPage, "Network", true, busyTitle, busyDetail, AssistantPoseExplain);

        try
        {
            var result = await action();
            NetworkRepairResultText.Text = FormatNetworkFirewallActionResults(result);
            // All() is evaluated three times against the same list, and an empty list counts as
            // success.
            NetworkWarningText.Text = result.All(item => item.Success)
                ? "Firewall profile action completed. Refreshing network diagnostics..."
                : "Firewall profile action finished with errors.";

            // The dialog title reads the first entry's Operation, so an empty list throws here and
            // the catch reports it as a failed firewall action.
            await ShowSimpleDialogAsync(
                result.All(item => item.Success) ? result[0].Operation : $"{result[0].Operation} failed",
                result.All(item => item.Success)
                    ? "Firewall profile action completed."
                    : "NetSecurity stopped enforcing firewall profile settings or failed to restore them on at least one profile. Open Network and check the repair result for details.");

            // The reload runs after any completed action, inside the try and with the firewall
            // flag still raised.
            await LoadNetworkDiagnosticsAsync();
        }
        catch (Exception ex)
        {
            NetworkWarningText.Text = "Firewall profile action failed.";
            NetworkRepairResultText.Text = $"Firewall profile action failed: {ex.Message}";
            await ShowSimpleDialogAsync("Firewall profile action failed", ex.Message);
        }
        finally
        {
            NetworkProgress.IsActive = false;
            NetworkProgress.Visibility = Visibility.Collapsed;
            SetPageLoading(NetworkPage, "Network", false, "", "", AssistantPoseExplain);
            isRunningNetworkFirewallAction = false;
            RefreshNetworkButton.IsEnabled = true;
            UpdateNetworkProxyActionButtons();
            UpdateNetworkFirewallActionButtons();
            UpdateNetworkDnsActionButtons();
            UpdateNetworkIpActionButtons();
            UpdateNetworkAdapterActionButtons();
        }
    }
}
