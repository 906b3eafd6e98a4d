/*
 * Runs the actions a user starts from this window: custom collector plugins, repair actions,
 * security actions, and saving the Windows Update auto-restart deadline policy. Each path first
 * validates its input or asks for confirmation in a ContentDialog whose default button is Cancel.
 * It then marks the UI as busy, awaits the matching runner, and shows the result. Busy state is
 * reset in a finally block. Repair and security runs reload their status views afterwards, and the
 * policy save clears its loaded flag before reloading.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using LanmeRix.Plugins;
using WinUpdates;
using SecurityPosture;
using Windows.Storage.Pickers;
using WinRT.Interop;
using Microsoft.UI;
using Windows.Graphics;
using LanmeRix.Power;
using LanmeRix.Repair;
using LanmeRix.Startup;
using GpuDetailTuple = (string Vendor, string Model, string DriverVersion, string DriverDate, string DriverProvider);

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private async void RunSelectedPluginAsync()
    {
        // With no plugin row selected, the click does nothing and shows no message.
        if (PluginList.SelectedItem is not PluginRow row)
        {
            return;
        }

        // Setup problems stop the run before any confirmation is shown. Every blocking issue is
        // joined with ", " into a single dialog message.
        if (CustomCollectorPluginValidation.HasBlockingIssue(row.Plugin))
        {
            await ShowSimpleDialogAsync("Custom check cannot run", $"Fix these setup issues first: {string.Join(", ", CustomCollectorPluginValidation.BlockingIssues(row.Plugin))}");
            return;
        }

        // The risk check is an exact, case-sensitive match on "Safe". A plugin with risk "Low", or
        // "Safe" plus RequiresAdmin, still asks for confirmation; only "Safe" without admin runs
        // straight away.
        if (row.Plugin.Risk != "Safe" || row.Plugin.RequiresAdmin)
        {
            var confirm = new ContentDialog
            {
                XamlRoot = RootGrid.XamlRoot,
                Title = "Run custom check?",
                Content = $"{row.Name}\n\nRisk: {row.Plugin.Risk}\nRequires admin: {FormatYesNo(row.Plugin.RequiresAdmin)}\n\nOnly run custom checks you trust.",
                PrimaryButtonText = "Run check",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close
            };

            if (await confirm.ShowAsync() != ContentDialogResult.Primary)
            {
                return;
            }
        }

        // The flag is set before UpdateRunPluginButtonState so the button state reflects the run
        // in progress.
        isRunningPlugin = true;
        PluginProgress.IsActive = true;
        PluginProgress.Visibility = Visibility.Visible;
        UpdateRunPluginButtonState();
        PluginOutputText.Text = $"Running {row.Name}...";

        try
        {
            var runner = new CustomCollectorPluginRunner();
            var result = await runner.RunAsync(row.Plugin);

            // Duration is shown to one decimal place, so 2.345 seconds becomes "2.3 sec". If
            // either stream is null or whitespace, it shows "(empty)" rather than a blank section.
            PluginOutputText.Text =
                $"Check result: {result.ExitCode}{Environment.NewLine}" +
                $"Duration: {result.Duration.TotalSeconds:0.0} sec{Environment.NewLine}{Environment.NewLine}" +
                "Details" + Environment.NewLine + "-------" + Environment.NewLine + (string.IsNullOrWhiteSpace(result.StandardOutput) ? "(empty)" : result.StandardOutput) + Environment.NewLine +
                "Errors and warnings" + Environment.NewLine + "------" + Environment.NewLine + (string.IsNullOrWhiteSpace(result.StandardError) ? "(empty)" : result.StandardError);
            // Any result where Success is false uses the same failure-or-warning text, whatever
            // the exit code.
            PluginStatusText.Text = result.Success ? "Custom check completed successfully." : "Custom check failed or returned a warning result.";
        }
        finally
        {
            // Because these resets are in finally, the spinner is hidden and the button state
            // refreshed even when RunAsync throws.
            isRunningPlugin = false;
            PluginProgress.IsActive = false;
            PluginProgress.Visibility = Visibility.Collapsed;
            UpdateRunPluginButtonState();
        }
    }

    private async Task RunRepairActionAsync(string actionId)
    {
        // A second request while a repair is running returns before any picker or dialog is
        // opened.
        if (isRunningRepairAction)
        {
            return;
        }

        var runner = new RepairActionRunner();
        // The action's metadata is looked up before confirming because the dialog text, title and
        // button label all come from it.
        var action = runner.GetAction(actionId);
        string? driverPath = null;

        // Both driver actions ask for a folder through the same picker. Cancelling the picker ends
        // the whole action before any confirmation. For all other actions, driverPath stays null.
        if (actionId == "driver-export-all")
        {
            driverPath = await PickDriverExportFolderAsync();
            if (driverPath == null)
            {
                return;
            }
        }
        else if (actionId == "driver-install-folder")
        {
            driverPath = await PickDriverExportFolderAsync();
            if (driverPath == null)
            {
                return;
            }
        }

        // Extra paragraphs are appended only for the flags set on the action, in this order:
        // restore point, administrator, reboot, high risk.
        var confirmation = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = action.Name,
            Content = $"Risk: {action.Risk}\nArea: {action.Area}\n\n{action.Description}\n\n{action.Details}" +
                      (action.CreateRestorePointBeforeRun ? "\n\nSysDiag will ask Windows to create a restore point before running this repair. If System Restore is disabled or Windows refuses the request, the repair will continue and the result will show that warning." : string.Empty) +
                      (action.RequiresAdministrator ? "\n\nThis action normally requires administrator rights." : string.Empty) +
                      (action.RebootRecommended ? "\n\nA restart may be required before the repair fully takes effect." : string.Empty) +
                      (action.Risk == "High" ? "\n\nHigh-risk repair: this can remove defaults, schedule offline repair, change boot/recovery/security state, or make later rollback harder. Only continue when the explanation matches the symptom." : string.Empty),
            PrimaryButtonText = action.Risk == "Safe" ? "Run check" : action.Risk == "High" ? "Run high-risk repair" : "Run repair",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };

        // Anything other than the primary button, including closing the dialog, cancels the
        // action.
        if (await confirmation.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        SetRepairBusy(true, $"{action.Name} running...");
        try
        {
            // driverPath is passed through unchanged, so non-driver actions receive null.
            var result = await runner.RunAsync(actionId, driverPath);
            ShowRepairActionResult(result);
            // The status reload runs inside the try. If it throws, the catch block replaces the
            // result that was just shown with failure text.
            await LoadRepairCenterStatusAsync();
        }
        catch (Exception exception)
        {
            // Failures are written both to the last-result summary and to the detailed result
            // panel. The meta lines show only the exception type name, such as
            // "UnauthorizedAccessException", and the message goes in the body.
            RepairLastResultText.Text = $"{action.Name} failed.";
            RepairLastResultMetaText.Text = exception.GetType().Name;
            RepairResultTitle.Text = $"{action.Name} failed";
            RepairResultMeta.Text = exception.GetType().Name;
            RepairResultText.Text = exception.Message;
        }
        finally
        {
            SetRepairBusy(false);
        }
    }

    private async Task RunSecurityActionAsync(string actionId)
    {
        // Repeated requests are ignored while a security action is running, just as on the repair
        // path.
        if (isRunningSecurityAction)
        {
            return;
        }

        var runner = new SecurityActionRunner();
        var action = runner.GetAction(actionId);
        // When HighRiskConfirmation is set, the dialog title becomes the generic high-risk
        // heading, so the action name appears only in the body.
        var confirmation = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = action.HighRiskConfirmation ? "High-risk security change" : action.Name,
            Content = $"Action: {action.Name}\nRisk: {action.Risk}\nCategory: {action.Category}\n\n{action.Description}\n\n{action.Details}" +
                      (action.RequiresAdministrator ? "\n\nThis action normally requires administrator rights." : string.Empty) +
                      (action.RebootRequired ? "\n\nA restart may be required before the change takes effect." : string.Empty) +
                      (action.HighRiskConfirmation ? "\n\nThis can weaken protection or restart/change security-critical state. Only continue if you understand the impact." : string.Empty),
            PrimaryButtonText = action.HighRiskConfirmation ? "Run high-risk action" : "Run action",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };

        if (await confirmation.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        SetSecurityActionBusy(true, $"{action.Name} running...");
        try
        {
            var result = await runner.RunAsync(actionId);
            ShowSecurityActionResult(result);
            // The posture is reloaded after the result is displayed so the view matches the state
            // after the change.
            await LoadSecurityPostureAsync();
        }
        catch (Exception exception)
        {
            SecurityActionResultTitle.Text = $"{action.Name} failed";
            SecurityActionResultMeta.Text = exception.GetType().Name;
            SecurityActionResultText.Text = exception.Message;
        }
        finally
        {
            SetSecurityActionBusy(false);
        }
    }

    private async void SaveAutoRestartDeadlinePolicyButton_Click(object sender, RoutedEventArgs e)
    {
        // The controls are read before the dialog opens, so the request captures their values at
        // click time. The fallbacks passed are -1 for the policy combo and 7 days for each
        // deadline box.
        var requested = new UpdateAutoRestartDeadlinePolicySettings(
            ToNullablePolicy(ReadComboTag(AutoRestartDeadlinePolicy, -1)),
            ReadNumberBox(AutoRestartQualityDeadlineDays, 7),
            ReadNumberBox(AutoRestartFeatureDeadlineDays, 7));

        var confirmation = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Save auto-restart deadline policy?",
            Content = "This writes the legacy Windows Update policy that sets the deadline before Windows automatically restarts outside active hours.",
            PrimaryButtonText = "Save policy",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };

        if (await confirmation.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        // Apply runs through Task.Run, so the policy write does not execute on the UI thread. The
        // dialog's Success flag decides whether the status bar shows a success or an error
        // severity.
        var result = await Task.Run(() => new UpdateAutoRestartDeadlinePolicyConfiguration().Apply(requested));
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        // The flag is cleared before the reload is awaited, so the status shown after saving comes
        // from a fresh load rather than the earlier one.
        updateAutoRestartDeadlinePolicyLoaded = false;
        await LoadUpdateAutoRestartDeadlinePolicyAsync();
    }
}
