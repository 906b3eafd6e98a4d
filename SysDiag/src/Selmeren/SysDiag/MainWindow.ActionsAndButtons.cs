/*
 * Sets the look of action buttons from result messages and runs the network load for the Network
 * page. A result message is checked against substring markers, mapped to a Working, Idle, Success
 * or Failed state, and applied through SetActionButtonVisualState, which swaps the button's
 * content and border brush. A per-button DispatcherTimer kept in actionButtonStateClearTimers can
 * later put a button back to Idle. The network loader blocks re-entry with isLoadingNetwork and
 * builds NetworkDiagnosticsInfo on a shutdown-tracked background task. It then applies the result
 * and restores the page's progress UI and action buttons, and three IPv6 helpers turn the finished
 * info into display text and a status label with brush.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using NetworkDiagnostics;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.UI;
using Windows.UI.Text;
using WinRT.Interop;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Classifies a result message by case-insensitive substring search. Failure markers are
    /// checked first and win, so "Export complete, copy failed" gives false. A message matching
    /// neither list, such as "OK", also gives false. Because matching is by substring, "permission"
    /// also catches "Permissions updated".
    /// </summary>
    private bool IsActionResultSuccessful(string message)
    {
        string normalized = (message ?? string.Empty).Trim();

        // A null or all-whitespace message counts as not successful.
        if (normalized.Length == 0)
        {
            return false;
        }

        string lowerMessage = normalized.ToLowerInvariant();

        string[] failureMarkers =
        {
            "failed",
            "error",
            "cancelled",
            "canceled",
            "not found",
            "not available",
            "access denied",
            "permission",
            "unable",
            "could not",
            "timed out",
            "timeout",
            "invalid",
            "exception",
            "rejected",
            "denied"
        };

        if (failureMarkers.Any(marker => lowerMessage.Contains(marker)))
        {
            return false;
        }

        string[] successMarkers =
        {
            "completed",
            "complete",
            "started",
            "queued",
            "restart",
            "restarting",
            "copied",
            "saved",
            "export complete",
            "scheduled",
            "enabled",
            "disabled",
            "revoked",
            "refreshed"
        };

        return successMarkers.Any(marker => lowerMessage.Contains(marker));
    }

    /// <summary>
    /// A pending action always shows Working, whatever the message says. With no pending action, a
    /// blank message means Idle, and any other message is classified by IsActionResultSuccessful.
    /// </summary>
    private ActionButtonVisualState ResolveActionButtonState(
        string message,
        bool isPending)
    {
        if (isPending)
        {
            return ActionButtonVisualState.Working;
        }

        if (string.IsNullOrWhiteSpace(message))
        {
            return ActionButtonVisualState.Idle;
        }

        return IsActionResultSuccessful(message)
            ? ActionButtonVisualState.Success
            : ActionButtonVisualState.Failed;
    }

    /// <summary>
    /// Gives the short label shown on the button for each state. Idle and any unlisted value give
    /// "Ready".
    /// </summary>
    private string GetActionButtonActiveMessage(ActionButtonVisualState state)
    {
        return state switch
        {
            ActionButtonVisualState.Working => "Working...",
            ActionButtonVisualState.Success => "Done",
            ActionButtonVisualState.Failed => "Failed",
            _ => "Ready"
        };
    }

    /// <summary>
    /// Disables the button while its action is pending. It then replaces the content with the state
    /// label, so a finished successful action reads "Done" instead of its original caption.
    /// </summary>
    private void SetActionButtonStateNow(
        Button button,
        bool isPending,
        string message)
    {
        button.IsEnabled = !isPending;

        ActionButtonVisualState state =
            ResolveActionButtonState(
                message,
                isPending);

        SetActionButtonVisualState(
            button,
            state,
            GetActionButtonActiveMessage(state));
    }

    /// <summary>
    /// Stops and forgets the button's pending reset timer, if there is one. Without a timer it does
    /// nothing.
    /// </summary>
    private void ClearActionButtonStateTimer(
        Button button)
    {
        if (actionButtonStateClearTimers.TryGetValue(
                button,
                out DispatcherTimer? timer))
        {
            timer.Stop();
            actionButtonStateClearTimers.Remove(button);
        }
    }

    /// <summary>
    /// Keeps at most one reset timer per button by clearing any earlier one before arming a new
    /// one-shot timer.
    /// </summary>
    private void ArmActionButtonResetTimer(
        Button button,
        string idleMessage,
        TimeSpan delay)
    {
        ClearActionButtonStateTimer(button);

        DispatcherTimer timer =
            new DispatcherTimer
            {
                Interval = delay
            };

        actionButtonStateClearTimers[button] =
            timer;

        // The tick stops the timer and drops it from the map first, so it fires only once.
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            actionButtonStateClearTimers.Remove(button);

            // The reset is skipped while the window closes, when the button has been re-enabled,
            // or when its content is no longer this same string object. ReferenceEquals compares
            // identity, so an equal string built elsewhere does not match.
            if (isWindowClosing ||
                button.IsEnabled ||
                !ReferenceEquals(button.Content, idleMessage))
            {
                return;
            }

            // No message is passed, so SetActionButtonVisualState restores the content saved in
            // actionButtonIdleContent and clears the border brush.
            SetActionButtonVisualState(
                button,
                ActionButtonVisualState.Idle);
        };

        timer.Start();
    }

    private void SetActionButtonState(
        Button button,
        bool isPending,
        string message)
    {
        SetActionButtonStateNow(button, isPending, message);
    }

    /// <summary>
    /// Runs full network diagnostics once at a time. isLoadingNetwork makes a call during a running
    /// load return at once.
    /// </summary>
    private async Task LoadNetworkDiagnosticsAsync()
    {
        if (isWindowClosing || isLoadingNetwork)
        {
            return;
        }

        // The flag is raised before the five action-button updates run, and those updates run
        // again in finally after it drops.
        isLoadingNetwork = true;
        RefreshNetworkButton.IsEnabled = false;
        UpdateNetworkProxyActionButtons();
        UpdateNetworkFirewallActionButtons();
        UpdateNetworkDnsActionButtons();
        UpdateNetworkIpActionButtons();
        UpdateNetworkAdapterActionButtons();
        NetworkProgress.IsActive = true;
        NetworkProgress.Visibility = Visibility.Visible;
        NetworkWarningText.Text = "Running adapter, DNS, ping, traceroute, proxy, firewall, port, and local device checks...";
        SetPageLoading(NetworkPage, "Network", true, "Running network diagnostics...", "Checking adapters, DNS, ping, traceroute, proxy, firewall profile, listening ports, and local network devices.", AssistantPoseExplain);

        try
        {
            // The NetworkDiagnosticsInfo constructor does the work on the thread pool.
            // RunShutdownTrackedAsync records the task in shutdownTrackedTasks until it ends.
            var info = await RunShutdownTrackedAsync(() => new NetworkDiagnosticsInfo());

            // The window may have started closing during the await; returning skips writing to
            // controls.
            if (isWindowClosing)
            {
                return;
            }

            ApplyNetworkInfo(info);
            hasLoadedNetwork = true;
            SetLastUpdatedForPage($"Network updated {DateTime.Now:HH:mm:ss}", "Network");
        }
        catch (Exception ex)
        {
            if (isWindowClosing)
            {
                return;
            }

            NetworkWarningText.Text = "Network diagnostics failed: " + ex.Message;

            // The dialog appears only if the Network page is still current and no loading overlay
            // is shown. Otherwise only the warning text records the failure.
            if (ShouldShowLoadFailureDialog("Network"))
            {
                var dialog = new ContentDialog
                {
                    XamlRoot = RootGrid.XamlRoot,
                    Title = "Network diagnostics failed",
                    Content = ex.Message,
                    CloseButtonText = "Close"
                };

                await dialog.ShowAsync();
            }
        }
        finally
        {
            // The flag is cleared on every path, including while closing, so a later load is never
            // blocked. Controls are reset only while the window stays open.
            isLoadingNetwork = false;
            if (!isWindowClosing)
            {
                NetworkProgress.IsActive = false;
                NetworkProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(NetworkPage, "Network", false, "", "", AssistantPoseExplain);
                RefreshNetworkButton.IsEnabled = true;
                UpdateNetworkProxyActionButtons();
                UpdateNetworkFirewallActionButtons();
                UpdateNetworkDnsActionButtons();
                UpdateNetworkIpActionButtons();
                UpdateNetworkAdapterActionButtons();
            }
        }
    }

    /// <summary>
    /// Checks IPv6Enabled first, so a disabled stack gives the disabled text even if
    /// IPv6InternetConnectivity is set.
    /// </summary>
    private string BuildIpv6StateText(
        NetworkDiagnosticsInfo info)
    {
        if (!info.IPv6Enabled)
        {
            return
                "IPv6 is disabled on this device.\n" +
                "IPv6 tunnel adapters, if present, do not represent a normal internet path.";
        }

        if (info.IPv6InternetConnectivity)
        {
            return
                "IPv6 internet connectivity detected.\n" +
                "Many websites and game servers may use IPv6.";
        }

        return
            "IPv6 is enabled, but no internet-capable path was detected.\n" +
            "This can cause websites or game servers to fail while IPv4 still works.";
    }

    /// <summary>
    /// Lists up to eight non-loopback addresses, one per line, each as the address, two spaces, and
    /// its ClassifyIPv6Address result in parentheses. An empty list and a list of only loopback
    /// addresses give different fixed texts.
    /// </summary>
    private string BuildIpv6AdapterText(
        NetworkDiagnosticsInfo info)
    {
        if (info.IPv6Addresses.Count == 0)
        {
            return "No IPv6 addresses.";
        }

        var lines =
            info.IPv6Addresses
                .Where(address =>
                    !NetworkDiagnosticsInfo.IsLoopbackAddress(address))
                .Take(8)
                .Select(address =>
                    address +
                    "  (" +
                    NetworkDiagnosticsInfo
                        .ClassifyIPv6Address(address) +
                    ")")
                .ToList();

        return lines.Count == 0
            ? "Only loopback IPv6 addresses detected."
            : string.Join(
                Environment.NewLine,
                lines);
    }

    /// <summary>
    /// Follows the same order as BuildIpv6StateText. Both the disabled case and the working case
    /// use HealthNetworkBrush, and only an enabled stack with no internet path gets
    /// HealthWarningBrush.
    /// </summary>
    private (string Label, Brush Color)
        BuildIpv6SimpleStatus(
            NetworkDiagnosticsInfo info)
    {
        if (!info.IPv6Enabled)
        {
            return (
                "IPv6 not used",
                HealthNetworkBrush);
        }

        if (info.IPv6InternetConnectivity)
        {
            return (
                "IPv6 works",
                HealthNetworkBrush);
        }

        return (
            "IPv6 path issue",
            HealthWarningBrush);
    }
}
