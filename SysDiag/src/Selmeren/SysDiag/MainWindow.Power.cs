using System.Diagnostics;
using LanmeRix.Power;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private async void RefreshPowerButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadPowerDiagnosticsAsync();
    }

    private void ApplyPowerDiagnostics(PowerDiagnosticsInfo info)
    {
        if (isWindowClosing)
        {
            return;
        }

        fastStartupEnabled = info.FastStartupEnabled;
        hibernateAvailable = info.HibernateAvailable;

        PowerOverallText.Text = info.OverallStatus;
        PowerOverallText.Foreground = info.CriticalCount > 0 ? CriticalBrush : info.WarningCount > 0 ? WarningBrush : HealthyBrush;
        PowerFindingCountText.Text = $"{info.CriticalCount} critical, {info.WarningCount} warning finding(s)";

        PowerPlanText.Text = info.ActivePlan?.Name ?? "Active power plan not reported";
        PowerPlanMetaText.Text = info.Plans.Count == 0
            ? "No power plans reported"
            : $"{info.Plans.Count} plan(s): " + string.Join(", ", info.Plans.Select(plan => plan.Name));

        var battery = info.Batteries.FirstOrDefault();
        PowerBatteryText.Text = battery is null
            ? "No battery reported"
            : $"{(battery.ChargePercent is null ? "Charge not reported" : battery.ChargePercent + "% charged")} | {battery.Status}";
        PowerBatteryMetaText.Text = battery is null
            ? "Desktop PCs have no battery; laptops report one through ACPI."
            : DescribeBatteryHealth(battery);
        PowerBatteryList.ItemsSource = info.Batteries
            .Select(item => $"{item.Name} | {(item.ChargePercent is null ? "charge not reported" : item.ChargePercent + "%")} | {item.Status} | {DescribeBatteryHealth(item)}")
            .ToList();

        var available = info.SleepStates.Where(state => state.Available).ToList();
        var unavailable = info.SleepStates.Where(state => !state.Available).ToList();
        PowerSleepText.Text = available.Count == 0 ? "No sleep states reported as available" : string.Join(", ", available.Select(state => state.Name));
        PowerSleepMetaText.Text = unavailable.Count == 0
            ? "No sleep state is reported as unavailable."
            : "Not available: " + string.Join(Environment.NewLine, unavailable.Select(state => state.Name + (string.IsNullOrWhiteSpace(state.Reason) ? "" : " - " + state.Reason)));
        PowerFastStartupText.Text = "Fast Startup: "
            + (info.FastStartupEnabled is null ? "not reported" : info.FastStartupEnabled.Value ? "On" : "Off")
            + (info.FastStartupAvailable ? "" : " (not available)")
            + " | Hibernation: " + (info.HibernateAvailable ? "available" : "not available");
        PowerLastWakeText.Text = $"Last wake: {info.LastWakeSource} ({info.LastWakeType})";

        PowerWakeTimerText.Text = info.WakeTimers.Count == 0 ? "No active wake timers" : $"{info.WakeTimers.Count} active wake timer(s)";
        PowerWakeTimerMetaText.Text = info.WakeTimers.Count == 0
            ? "Nothing is scheduled to wake this PC."
            : "Next: " + info.WakeTimers[0].Expires;
        PowerWakeTimerList.ItemsSource = info.WakeTimers
            .Select(timer => $"{timer.Owner} | expires {timer.Expires}" + (string.IsNullOrWhiteSpace(timer.Reason) ? "" : " | " + timer.Reason))
            .ToList();

        PowerBlockerText.Text = info.Requests.Count == 0 ? "Nothing is keeping the PC awake" : $"{info.Requests.Count} power request(s)";
        PowerBlockerMetaText.Text = info.Requests.Count == 0
            ? "No display, system, away-mode, or execution requests."
            : string.Join(", ", info.Requests.Select(request => request.Category).Distinct());
        PowerBlockerList.ItemsSource = info.Requests
            .Select(request => $"{request.Category} | {request.Requester}" + (string.IsNullOrWhiteSpace(request.Detail) ? "" : " | " + request.Detail))
            .ToList();

        PowerEventList.ItemsSource = info.Events
            .Select(item => $"{item.TimeCreated:g} | {item.Severity} | {item.Provider} {item.Id}: {item.Description}")
            .ToList();
        PowerFindingList.ItemsSource = info.Findings
            .Select(finding => $"{finding.Severity} | {finding.Area}: {finding.Title} {finding.Detail} {finding.Recommendation}")
            .ToList();
        PowerWarningText.Text = info.Warnings.Count == 0
            ? $"Power data read {info.CollectedAt:HH:mm:ss}."
            : string.Join(Environment.NewLine, info.Warnings.Select(warning => "- " + warning));
    }

    private static string DescribeBatteryHealth(PowerBatteryInfo battery)
    {
        var health = battery.HealthPercent is null
            ? "Health not reported"
            : $"Health {battery.HealthPercent:0.#}% of design ({battery.FullChargeCapacityMilliwattHours:N0} of {battery.DesignCapacityMilliwattHours:N0} mWh)";
        return battery.CycleCount is null ? health : $"{health} | {battery.CycleCount} cycles";
    }

    private void UpdatePowerActionButtons()
    {
        // LoadPowerDiagnosticsAsync calls this from its finally block, while isLoadingPower is still set.
        var isBusy = isEditingPower;
        ToggleHibernateButton.IsEnabled = !isBusy && hibernateAvailable is not null;
        ToggleHibernateButtonText.Text = hibernateAvailable == true ? "Turn hibernation off" : "Turn hibernation on";
        ToggleFastStartupButton.IsEnabled = !isBusy && fastStartupEnabled is not null && (fastStartupEnabled == true || hibernateAvailable == true);
        ToggleFastStartupButtonText.Text = fastStartupEnabled == true ? "Turn Fast Startup off" : "Turn Fast Startup on";
    }

    private async void ToggleFastStartupButton_Click(object sender, RoutedEventArgs e)
    {
        if (fastStartupEnabled is null)
        {
            return;
        }

        var enable = fastStartupEnabled != true;
        await RunPowerActionAsync(
            enable ? "Turning Fast Startup on..." : "Turning Fast Startup off...",
            () => PowerActions.SetFastStartupEnabled(enable));
    }

    private async void ToggleHibernateButton_Click(object sender, RoutedEventArgs e)
    {
        if (hibernateAvailable is null)
        {
            return;
        }

        var enable = hibernateAvailable != true;
        await RunPowerActionAsync(
            enable ? "Turning hibernation on..." : "Turning hibernation off. Fast Startup needs hibernation and stops with it...",
            () => PowerActions.SetHibernateEnabled(enable));
    }

    private async Task RunPowerActionAsync(string workingText, Func<CommandRunResult> action)
    {
        if (isLoadingPower || isEditingPower || isWindowClosing)
        {
            return;
        }

        isEditingPower = true;
        UpdatePowerActionButtons();
        PowerWarningText.Text = workingText;
        CommandRunResult result;
        try
        {
            result = await RunShutdownTrackedAsync(action);
        }
        finally
        {
            isEditingPower = false;
        }

        if (isWindowClosing)
        {
            return;
        }

        await LoadPowerDiagnosticsAsync();
        PowerWarningText.Text = result.Success
            ? result.Command + " done." + Environment.NewLine + PowerWarningText.Text
            : FormatPowerActionFailure(result);
    }

    private async void BatteryReportButton_Click(object sender, RoutedEventArgs e)
    {
        var outputPath = NativeSaveFileDialog.Show(
            WindowNative.GetWindowHandle(this),
            "Save battery report",
            $"battery-report-{DateTime.Now:yyyyMMdd-HHmmss}.html",
            "HTML report (*.html)\0*.html\0All files (*.*)\0*.*\0\0",
            "html");
        if (outputPath is null)
        {
            return;
        }

        BatteryReportButton.IsEnabled = false;
        PowerWarningText.Text = "Creating the battery report...";
        try
        {
            var result = await RunShutdownTrackedAsync(() => PowerActions.CreateBatteryReport(outputPath));
            if (isWindowClosing)
            {
                return;
            }

            if (result.Success && File.Exists(outputPath))
            {
                PowerWarningText.Text = "Battery report saved to " + outputPath;
                Process.Start(new ProcessStartInfo(outputPath) { UseShellExecute = true });
            }
            else
            {
                PowerWarningText.Text = FormatPowerActionFailure(result);
            }
        }
        catch (Exception ex)
        {
            PowerWarningText.Text = "Battery report failed: " + ex.Message;
        }
        finally
        {
            if (!isWindowClosing)
            {
                BatteryReportButton.IsEnabled = !isLoadingPower;
            }
        }
    }

    private static string FormatPowerActionFailure(CommandRunResult result) =>
        $"{result.Command} failed ({result.ExitCode}): {(string.IsNullOrWhiteSpace(result.Error) ? result.Output : result.Error)}"
        + Environment.NewLine + "Changing power settings needs SysDiag to run as administrator.";
}
