/*
 * Runs the confirmed network page actions in MainWindow: toggling firewall profiles, applying an
 * IPv4 change, and applying a proxy change. All three share one flow. Each returns early if any
 * network load or action is already running, then asks for confirmation in a ContentDialog. It
 * then sets its own busy flag, disables refresh and every action button group, and shows progress
 * while the work runs. A finally block restores the UI before the outcome is reported and
 * diagnostics are reloaded. The seven busy flags act as a shared gate, so only one network
 * operation runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using Windows.UI;

namespace Selmeren.SysDiag
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Toggles one or more firewall profiles in a single confirmed step. The first profile is
        /// always included and the rest follow in the order given, so the result list lines up with
        /// that order.
        /// </summary>
        private async Task ToggleNetworkFirewallProfileAction(NetworkDiagnostics.NetworkFirewallProfile profile, bool enabled, params NetworkDiagnostics.NetworkFirewallProfile[] additionalProfiles)
        {
            // Returns silently, with no message, when any network load, repair or action is in
            // progress. The busy flag is only set after confirmation, so this check does not cover
            // the time the dialog is open.
            if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
            {
                return;
            }

            List<NetworkDiagnostics.NetworkFirewallProfile> profiles = new() { profile };
            profiles.AddRange(additionalProfiles);

            // The label is singular only for exactly one profile. Any larger count, even two,
            // gives "all firewall profiles". For example, Domain alone gives the Domain display
            // name plus " firewall", while Domain and Private give "all firewall profiles".
            string targetLabel = profiles.Count == 1
                ? $"{GetNetworkFirewallProfileDisplayName(profiles[0])} firewall"
                : "all firewall profiles";

            // When enabling, Enter confirms. When disabling, the default is Close, so pressing
            // Enter cancels the riskier change.
            ContentDialog confirmDialog = new()
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = enabled ? $"Enable {targetLabel}?" : $"Disable {targetLabel}?",
                Content = enabled
                    ? $"SysDiag will turn on Windows Defender Firewall for {targetLabel}. This improves protection for that network profile."
                    : $"SysDiag will turn off Windows Defender Firewall for {targetLabel}. Only do this temporarily for troubleshooting or when another managed firewall is taking over.",
                PrimaryButtonText = enabled ? "Enable" : "Disable",
                CloseButtonText = "Cancel",
                DefaultButton = enabled ? ContentDialogButton.Primary : ContentDialogButton.Close
            };

            ContentDialogResult confirmResult = await confirmDialog.ShowAsync();
            // Cancel, Escape and any other result besides Primary leave the firewall untouched and
            // change no UI state.
            if (confirmResult != ContentDialogResult.Primary)
            {
                return;
            }

            // The firewall flag is set before the five button groups are refreshed and the refresh
            // button is disabled. This keeps them inactive for the whole operation.
            isRunningNetworkFirewallAction = true;
            RefreshNetworkButton.IsEnabled = false;
            UpdateNetworkProxyActionButtons();
            UpdateNetworkFirewallActionButtons();
            UpdateNetworkDnsActionButtons();
            UpdateNetworkIpActionButtons();
            UpdateNetworkAdapterActionButtons();

            NetworkProgress.IsActive = true;
            NetworkProgress.Visibility = Visibility.Visible;

            string busyTitle = enabled
                ? $"Enabling {targetLabel}..."
                : $"Disabling {targetLabel}...";

            NetworkWarningText.Text = busyTitle;
            NetworkRepairResultText.Text = busyTitle;
            // The page-level loading overlay is turned off again in the finally block below, so it
            // never stays on after an exception.
            SetPageLoading(NetworkPage, "Network", true, busyTitle, "Updating the selected firewall profile and refreshing the visible firewall state.");

            List<NetworkDiagnostics.NetworkFirewallActionResult> results = new();
            Exception? actionException = null;

            try
            {
                // Moves the firewall calls off the UI thread. Profiles are applied one after
                // another, each with a new NetworkFirewallActions instance. If any call throws,
                // the remaining profiles are skipped and `results` stays the empty list, because
                // the assignment never completes.
                results = await Task.Run(async () =>
                {
                    List<NetworkDiagnostics.NetworkFirewallActionResult> actionResults = new()
                    {
                        await new NetworkDiagnostics.NetworkFirewallActions().SetProfileEnabledAsync(profile, enabled)
                    };

                    // Iterates `additionalProfiles`, not `profiles`, because the first profile was
                    // already handled above.
                    foreach (var additionalProfile in additionalProfiles)
                        actionResults.Add(await new NetworkDiagnostics.NetworkFirewallActions().SetProfileEnabledAsync(additionalProfile, enabled));

                    return actionResults;
                });
            }
            catch (Exception ex)
            {
                actionException = ex;
            }
            finally
            {
                // Runs on both success and exception, so the progress ring, overlay, busy flag and
                // buttons are always restored before any result dialog appears.
                NetworkProgress.IsActive = false;
                NetworkProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(NetworkPage, "Network", false);

                isRunningNetworkFirewallAction = false;
                RefreshNetworkButton.IsEnabled = true;
                UpdateNetworkProxyActionButtons();
                UpdateNetworkFirewallActionButtons();
                UpdateNetworkDnsActionButtons();
                UpdateNetworkIpActionButtons();
                UpdateNetworkAdapterActionButtons();
            }

            // On an exception, the partial outcome is unknown. The error is shown and diagnostics
            // are not reloaded.
            if (actionException != null)
            {
                NetworkWarningText.Text = "Firewall action failed.";
                NetworkRepairResultText.Text = $"Firewall action failed: {actionException.Message}";
                await ShowSimpleDialogAsync("Firewall action failed", actionException.Message);
                return;
            }

            // `All` returns true for an empty list, so the count check keeps an empty result from
            // counting as success. Example: three profiles where the second fails gives false.
            bool success = results.Count > 0 && results.All(result => result.Success);
            NetworkRepairResultText.Text = FormatNetworkFirewallActionResults(results);
            NetworkWarningText.Text = success
                ? "Firewall action completed. Refreshing network diagnostics..."
                : "Firewall action finished with errors. Review the result panel.";

            await ShowSimpleDialogAsync(
                success ? "Firewall action completed" : "Firewall action finished with errors",
                success
                    ? "Windows Defender Firewall profile state was changed."
                    : "One or more firewall repair steps failed. Review the result panel for details.");

            // Reloads diagnostics even when some profiles failed, so the visible firewall state
            // matches what actually changed.
            await LoadNetworkDiagnosticsAsync();
        }

        /// <summary>
        /// Generic runner for an IPv4 change on an adapter. Callers supply the dialog text, the
        /// busy text and the async work. Confirmation defaults to Cancel.
        /// </summary>
        private async Task ExecuteNetworkIpActionAsync(string confirmTitle, string confirmMessage, string confirmButtonText, string busyTitle, string busyDetail, Func<Task<NetworkDiagnostics.NetworkIpActionResult>> action)
        {
            if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
            {
                return;
            }

            ContentDialog confirmDialog = new()
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = confirmTitle,
                Content = confirmMessage,
                PrimaryButtonText = confirmButtonText,
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close
            };

            ContentDialogResult confirmResult = await confirmDialog.ShowAsync();
            if (confirmResult != ContentDialogResult.Primary)
            {
                return;
            }

            // The same busy pattern as the firewall path, but using the IPv4 flag so the other
            // action groups stay disabled too.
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
            SetPageLoading(NetworkPage, "Network", true, busyTitle, busyDetail);

            NetworkDiagnostics.NetworkIpActionResult? actionResult = null;
            Exception? actionException = null;

            try
            {
                // The delegate is awaited directly, not through Task.Run. Any synchronous part of
                // it, before its first await, runs on the calling UI context.
                actionResult = await action();
            }
            catch (Exception ex)
            {
                actionException = ex;
            }
            finally
            {
                // Restores the UI whether the delegate returned or threw, before any dialog is
                // shown.
                NetworkProgress.IsActive = false;
                NetworkProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(NetworkPage, "Network", false);

                isRunningNetworkIpAction = false;
                RefreshNetworkButton.IsEnabled = true;
                UpdateNetworkProxyActionButtons();
                UpdateNetworkFirewallActionButtons();
                UpdateNetworkDnsActionButtons();
                UpdateNetworkIpActionButtons();
                UpdateNetworkAdapterActionButtons();
            }

            // An exception skips result formatting and the diagnostics reload.
            if (actionException != null)
            {
                NetworkWarningText.Text = "IPv4 action failed.";
                NetworkRepairResultText.Text = $"IPv4 action failed: {actionException.Message}";
                await ShowSimpleDialogAsync("IPv4 action failed", actionException.Message);
                return;
            }

            // Reaching this point means the await completed without throwing, so `actionResult`
            // holds the delegate's value. The null-forgiving operators assume the delegate never
            // yields null.
            NetworkRepairResultText.Text = FormatNetworkIpActionResult(actionResult!);
            NetworkWarningText.Text = actionResult!.Success
                ? "IPv4 configuration changed. Refreshing network diagnostics..."
                : "IPv4 configuration action finished with errors.";

            // On failure, the title is the operation name with " failed" appended, and the body is
            // the result's own message. On success, a fixed confirmation text is used instead.
            await ShowSimpleDialogAsync(actionResult.Success ? actionResult.Operation : $"{actionResult.Operation} failed", actionResult.Success ? "IPv4 configuration was changed for the selected adapter." : actionResult.Message);

            // Diagnostics are only reloaded after a successful change. A failed result leaves the
            // current view as it was.
            if (actionResult.Success)
            {
                await LoadNetworkDiagnosticsAsync();
            }
        }

        /// <summary>
        /// Proxy counterpart of the IPv4 runner. Here the action is a synchronous function, which
        /// is sent to the thread pool so the UI stays responsive.
        /// </summary>
        private async Task ExecuteNetworkProxyActionAsync(string confirmTitle, string confirmMessage, string confirmButtonText, string busyTitle, string busyDetail, Func<NetworkDiagnostics.NetworkProxyActionResult> action)
        {
            if (isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction)
            {
                return;
            }

            ContentDialog confirmDialog = new()
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = confirmTitle,
                Content = confirmMessage,
                PrimaryButtonText = confirmButtonText,
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close
            };

            ContentDialogResult confirmResult = await confirmDialog.ShowAsync();
            if (confirmResult != ContentDialogResult.Primary)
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
            NetworkWarningText.Text = busyTitle;
            NetworkRepairResultText.Text = busyTitle;
            SetPageLoading(NetworkPage, "Network", true, busyTitle, busyDetail);

            NetworkDiagnostics.NetworkProxyActionResult? actionResult = null;
            Exception? actionException = null;

            try
            {
                // Task.Run carries the function's result back, and any exception it throws is
                // rethrown by this await into the catch below.
                actionResult = await Task.Run(action);
            }
            catch (Exception ex)
            {
                actionException = ex;
            }
            finally
            {
                // Clears the proxy flag and re-enables all button groups on every path, including
                // an exception.
                NetworkProgress.IsActive = false;
                NetworkProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(NetworkPage, "Network", false);

                isRunningNetworkProxyAction = false;
                RefreshNetworkButton.IsEnabled = true;
                UpdateNetworkProxyActionButtons();
                UpdateNetworkFirewallActionButtons();
                UpdateNetworkDnsActionButtons();
                UpdateNetworkIpActionButtons();
                UpdateNetworkAdapterActionButtons();
            }

            if (actionException != null)
            {
                NetworkWarningText.Text = "Network proxy action failed.";
                NetworkRepairResultText.Text = $"Network proxy action failed: {actionException.Message}";
                await ShowSimpleDialogAsync("Network proxy action failed", actionException.Message);
                return;
            }

            // As in the IPv4 path, the null-forgiving operator assumes a non-null result whenever
            // no exception was caught.
            NetworkRepairResultText.Text = FormatNetworkProxyActionResult(actionResult!);
            NetworkWarningText.Text = actionResult!.Success
                ? "Network proxy action completed. Refreshing network diagnostics..."
                : "Network proxy action could not be completed.";

            // The dialog body always shows the result message. When RestartRecommended is true, a
            // blank line and a restart note are appended. For example, message M becomes M, an
            // empty line, then "Restart is recommended."
            await ShowSimpleDialogAsync(actionResult.Success ? actionResult.Operation : $"{actionResult.Operation} failed", $"{actionResult.Message}{(actionResult.RestartRecommended ? "\n\nRestart is recommended." : string.Empty)}");

            // Only a successful proxy change triggers a diagnostics reload. A failed result leaves
            // the current view in place.
            if (actionResult.Success)
            {
                await LoadNetworkDiagnosticsAsync();
            }
        }
    }
}
