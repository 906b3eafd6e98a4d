using LanmeRix.Repair;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    public sealed record ActionCatalogRow(
        string Id,
        string Name,
        string Category,
        string Risk,
        string Description,
        string Details,
        bool RequiresAdministrator,
        bool RebootRecommended,
        SolidColorBrush RiskBrush)
    {
        public override string ToString() =>
            $"{Name}. {Category}. Risk: {Risk}" +
            (RequiresAdministrator ? ". Needs administrator" : "") +
            (RebootRecommended ? ". Restart may be needed" : "") +
            $"{Environment.NewLine}{Description}";
    }

    private async void RepairActionButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string actionId } && !string.IsNullOrWhiteSpace(actionId))
        {
            await RunRepairActionAsync(actionId);
        }
    }

    private void RepairActionFilter_Changed(object sender, RoutedEventArgs e)
    {
        ApplyRepairActionFilter();
    }

    private async void RefreshRepairStatusButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadRepairCenterStatusAsync();
    }

    private void ApplyRepairStatus(RepairReadinessInfo info)
    {
        RepairAdminStatusText.Text = info.IsAdministrator ? "Running as administrator" : "Not running as administrator";
        RepairAdminMetaText.Text = (info.IsAdministrator
                ? "Repairs that change Windows can run from here."
                : "Checks still run; repairs marked as needing administrator rights may fail. Restart SysDiag as administrator for those.") +
            " Restore points: " + (info.RestorePointsEnabled switch
            {
                true => "System Restore is on.",
                false => "System Restore is off; repairs continue without a restore point.",
                null => "System Restore state unknown."
            });
        RepairDismStatusText.Text = info.DismAvailable ? "DISM available" : "DISM not found";
        RepairDismMetaText.Text = info.DismLogUpdatedAt is DateTime dismLog ? $"DISM log last written {dismLog:g}" : "No DISM log found";
        RepairCbsStatusText.Text = info.ServicingRebootPending ? "Component servicing restart pending" : "No component servicing restart pending";
        RepairCbsMetaText.Text = (info.CbsLogUpdatedAt is DateTime cbsLog ? $"CBS log last written {cbsLog:g}" : "No CBS log found") +
            (info.Warnings.Count == 0 ? "" : Environment.NewLine + string.Join(Environment.NewLine, info.Warnings));
        ApplyRepairActionFilter();
    }

    private void ApplyRepairActionFilter()
    {
        FillFilterComboBox(RepairCategoryFilter, "All areas", RepairActionCatalog.All.Select(action => action.Area));
        RepairActionList.ItemsSource = FilterActionCatalogRows(
            RepairActionCatalog.All.Select(action => new ActionCatalogRow(
                action.Id,
                action.Name,
                action.Area,
                action.Risk,
                action.Description,
                action.Details,
                action.RequiresAdministrator,
                action.RebootRecommended,
                GetRiskBrush(action.Risk))),
            RepairSearchBox.Text,
            GetSelectedFilterTag(RepairCategoryFilter),
            GetSelectedFilterTag(RepairRiskFilter));
    }

    private void SetRepairBusy(bool isBusy, string message = "")
    {
        isRunningRepairAction = isBusy;
        RepairProgress.IsActive = isBusy;
        RepairProgress.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
        RepairActionList.IsEnabled = !isBusy;
        RefreshRepairStatusButton.IsEnabled = !isBusy;
        if (isBusy)
        {
            RepairLastResultText.Text = message;
            RepairLastResultMetaText.Text = $"Started {DateTime.Now:HH:mm:ss}";
        }
    }

    private void ShowRepairActionResult(RepairActionResult result)
    {
        RepairLastResultText.Text = result.Summary;
        RepairLastResultMetaText.Text = $"{(result.Success ? "Succeeded" : "Failed")} at {result.FinishedAt:HH:mm:ss}";
        RepairResultTitle.Text = result.Summary;
        RepairResultMeta.Text = BuildRepairActionResultMeta(result);
        SetCopyableDiagnosticText(RepairResultText, BuildRepairActionResultOutput(result));
    }

    private static string BuildRepairActionResultMeta(RepairActionResult result)
    {
        return $"{result.ActionName} | Risk: {result.Risk} | Result code: {result.ExitCode} | " +
               $"{result.StartedAt:HH:mm:ss} to {result.FinishedAt:HH:mm:ss} ({(result.FinishedAt - result.StartedAt).TotalSeconds:0} s)" +
               (result.RebootRequired ? " | Restart required" : "") +
               (result.RestorePoint.Requested ? $"{Environment.NewLine}Restore point: {result.RestorePoint.Message}" : "");
    }

    private static string BuildRepairActionResultOutput(RepairActionResult result)
    {
        return (string.IsNullOrWhiteSpace(result.Output) ? "(no output)" : result.Output) +
               (string.IsNullOrWhiteSpace(result.Error) ? "" : $"{Environment.NewLine}{Environment.NewLine}Errors{Environment.NewLine}{result.Error}");
    }

    private static List<ActionCatalogRow> FilterActionCatalogRows(IEnumerable<ActionCatalogRow> rows, string? search, string category, string risk)
    {
        var text = search?.Trim() ?? "";
        return rows
            .Where(row => category.Length == 0 || row.Category == category)
            .Where(row => risk.Length == 0 || row.Risk == risk)
            .Where(row => text.Length == 0 || row.ToString().Contains(text, StringComparison.OrdinalIgnoreCase) || row.Details.Contains(text, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    private static void FillFilterComboBox(ComboBox comboBox, string allLabel, IEnumerable<string> values)
    {
        if (comboBox.Items.Count > 0)
        {
            return;
        }

        comboBox.PlaceholderText = allLabel;
        comboBox.Items.Add(new ComboBoxItem { Content = allLabel, Tag = "" });
        foreach (var value in values.Distinct())
        {
            comboBox.Items.Add(new ComboBoxItem { Content = value, Tag = value });
        }
    }

    private static SolidColorBrush GetRiskBrush(string risk)
    {
        return risk switch
        {
            "Safe" => HealthyBrush,
            "Moderate" => WarningBrush,
            "High" => CriticalBrush,
            _ => MutedBrush
        };
    }
}
