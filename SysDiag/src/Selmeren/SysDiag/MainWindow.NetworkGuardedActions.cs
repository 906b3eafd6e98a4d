/*
 * Wraps a caller-supplied DNS or IP configuration action in the Network page's shared busy
 * protocol. Each method refuses to start while any network load or action flag is set, asks for
 * confirmation, raises its own flag, disables the refresh button, refreshes the action button
 * groups and shows progress. It then runs the action and restores the page, either before or after
 * reporting. The two methods differ in where that cleanup happens: the DNS wrapper clears its busy
 * state before showing results and reloads diagnostics only on success. The IP wrapper keeps its
 * flag raised through the result dialog and the reload, and returns the result to its caller.
 */
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Channels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using NetworkDiagnostics;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    /// <summary>
    /// Runs a DNS action after confirmation; the delegate is invoked once, and only after the user
    /// picks the primary button. Nothing is returned, so callers learn the outcome only from the
    /// page text and dialogs.
    /// </summary>
    private async Task RunNetworkDnsActionGuardedAsync(
        string confirmTitle,
        string confirmMessage,
        string confirmButtonText,
        string busyTitle,
        string busyDetail,
        Func<Task<NetworkDnsActionResult>> action)
    {
        // All seven flags are checked so that at most one network load or action runs at a time; a
        // busy page makes the call return silently, with no dialog or status text.
        if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
        {
            return;
        }

        // Close is the default button, so pressing Enter cancels; only an explicit press of the
        // primary button proceeds, and Escape or dismissing the dialog also counts as cancel.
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

        // The flag is raised before the button groups are refreshed, so any check they make of it
        // sees the action as running.
        isRunningNetworkDnsAction = true;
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

        // The outcome is captured here instead of being handled inside the try, so the finally
        // block restores the page before any outcome dialog appears.
        NetworkDnsActionResult result = null;
        Exception error = null;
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
            // Clearing the flag and re-enabling refresh runs on success and on a thrown exception
            // alike, so a failing action does not leave the page locked.
            isRunningNetworkDnsAction = false;
            RefreshNetworkButton.IsEnabled = true;
            UpdateNetworkProxyActionButtons();
            UpdateNetworkFirewallActionButtons();
            UpdateNetworkDnsActionButtons();
            UpdateNetworkIpActionButtons();
            UpdateNetworkAdapterActionButtons();
        }

        // A thrown action reports its exception message in both text areas and in a dialog, and
        // skips the diagnostics reload.
        if (error is not null)
        {
            NetworkWarningText.Text = "DNS action failed.";
            NetworkRepairResultText.Text = $"DNS action failed: {error.Message}";
            await ShowSimpleDialogAsync("DNS action failed", error.Message);
            return;
        }

        var dnsResult = result;
        NetworkRepairResultText.Text = FormatNetworkDnsActionResult(dnsResult);
        NetworkWarningText.Text = dnsResult.Success
            ? "DNS configuration changed. Refreshing network diagnostics..."
            : "DNS configuration action finished with errors.";

        await ShowSimpleDialogAsync(
            dnsResult.Success ? dnsResult.Operation : $"{dnsResult.Operation} failed",
            dnsResult.Success
                ? "DNS configuration was changed for the selected adapter."
                : dnsResult.Message);

        // Diagnostics are reloaded only when the action succeeded; a reported failure leaves the
        // previous diagnostics on screen.
        if (dnsResult.Success)
        {
            await LoadNetworkDiagnosticsAsync();
        }
    }

    /// <summary>
    /// Same confirmation and busy protocol as the DNS wrapper, but it returns the action's result.
    /// The value is null when the page was busy, the user cancelled or an exception was caught;
    /// otherwise it is the result, even when Success is false.
    /// </summary>
    private async Task<NetworkIpActionResult> RunNetworkIpActionGuardedAsync(
        string confirmTitle,
        string confirmMessage,
        string confirmButtonText,
        string busyTitle,
        string busyDetail,
        Func<Task<NetworkIpActionResult>> action)
    {
        if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
        {
            return null;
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
            return null;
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

        // Result reporting and the diagnostics reload run inside the try, so the IP flag stays
        // raised and the loading overlay stays visible until the reload finishes.
        try
        {
            var result = await action();
            NetworkRepairResultText.Text = FormatNetworkIpRepairResult(result);
            NetworkWarningText.Text = result.Success
                ? "IP configuration action completed. Refreshing network diagnostics..."
                : "IP configuration action finished with errors.";

            await ShowSimpleDialogAsync(
                result.Success ? "IP configuration action finished" : "IP configuration action finished with errors",
                result.Success
                    ? (result.RestartRecommended
                        ? "The selected IP configuration action completed. A restart is recommended before judging whether IPv6 behavior has changed."
                        : "The selected IP configuration action completed.")
                    : "One or more netsh IP configuration commands failed. Open Network and review the action result.");

            // The reload runs whether or not the action succeeded, unlike the DNS wrapper.
            await LoadNetworkDiagnosticsAsync();
            return result;
        }
        catch (Exception ex)
        {
            NetworkWarningText.Text = "IP configuration action failed.";
            NetworkRepairResultText.Text = $"IP configuration action failed: {ex.Message}";
            await ShowSimpleDialogAsync("IP configuration action failed", ex.Message);
            return null;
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
}
