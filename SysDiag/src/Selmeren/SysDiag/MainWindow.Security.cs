using LanmeRix.Repair;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SecurityPosture;
using SecurityPostureInfo = global::SysDiag.Core.SecurityPosture.SecurityPostureInfo;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    public sealed record BitLockerVolumeRow(
        string Volume,
        string ProtectionStatus,
        string ConversionStatus,
        string EncryptionMethod,
        bool IsSystemDrive,
        SolidColorBrush ProtectionBrush)
    {
        public override string ToString() =>
            $"{Volume}{(IsSystemDrive ? " (system drive)" : "")}. Protection {ProtectionStatus}. {ConversionStatus}. {EncryptionMethod}";
    }

    private async void RefreshSecurityButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadSecurityPostureAsync();
    }

    private void SecurityActionFilter_Changed(object sender, RoutedEventArgs e)
    {
        ApplySecurityActionFilter();
    }

    private async void SecurityActionButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string actionId } && !string.IsNullOrWhiteSpace(actionId))
        {
            await RunSecurityActionAsync(actionId);
        }
    }

    private void ApplySecurityPosture(SecurityPostureInfo info)
    {
        SecurityOverallStatusText.Text = info.OverallStatus;
        SecurityIssueCountText.Text = $"{info.IssueCount} issue(s) to review";
        SecuritySecureBootText.Text = $"Secure Boot: {info.SecureBoot}";
        SecurityTpmText.Text = $"TPM: {info.Tpm.SpecificationSummary}";
        SecurityDefenderText.Text = $"Microsoft Defender: {info.Defender.Status}";
        SecurityDefenderMetaText.Text = $"{info.Defender.Details} Signatures {info.Defender.SignatureVersion}" +
            (info.Defender.SignatureLastUpdated is DateTime updated ? $", updated {updated:g}." : ".");
        SecurityFirewallText.Text = $"Firewall: {info.Firewall.Summary}";
        SecurityUacText.Text = $"User Account Control: {info.Uac.Summary}";
        SecurityUacMetaText.Text = info.Uac.Details;
        SecurityBitLockerText.Text = info.BitLockerVolumes.Count == 0
            ? "BitLocker: no volumes reported"
            : $"BitLocker: {info.BitLockerVolumes.Count(volume => volume.ProtectionStatus == "On")} of {info.BitLockerVolumes.Count} volume(s) protected";
        SecurityDeviceGuardText.Text = $"Virtualization-based security: {info.DeviceGuard.Summary}";
        SecurityUpdateText.Text = info.UpdateRebootRequired ? "Windows Update: restart required" : "Windows Update: no pending restart";
        SecurityWarningText.Text = info.Warnings.Count == 0 ? "" : string.Join(Environment.NewLine, info.Warnings);

        SecurityFindingList.ItemsSource = info.Findings
            .Select(finding => new DiagnosticFindingRow(finding.Severity, $"{finding.Category}: {finding.Status}", finding.Detail, finding.Recommendation, "", GetSeverityBrush(finding.Severity)))
            .ToList();
        SecurityBitLockerList.ItemsSource = info.BitLockerVolumes
            .Select(volume => new BitLockerVolumeRow(
                volume.Volume,
                volume.ProtectionStatus,
                volume.ConversionStatus,
                volume.EncryptionMethod,
                volume.IsSystemDrive,
                volume.ProtectionStatus == "On" ? HealthyBrush : WarningBrush))
            .ToList();
        ApplySecurityActionFilter();
    }

    private void ApplySecurityActionFilter()
    {
        var actions = new SecurityActionRunner().Actions;
        FillFilterComboBox(SecurityActionCategoryFilter, "All categories", actions.Select(action => action.Category));
        SecurityActionList.ItemsSource = FilterActionCatalogRows(
            actions.Select(action => new ActionCatalogRow(
                action.Id,
                action.Name,
                action.Category,
                action.Risk,
                action.Description,
                action.Details,
                action.RequiresAdministrator,
                action.RebootRequired,
                GetRiskBrush(action.Risk))),
            SecurityActionSearchBox.Text,
            GetSelectedFilterTag(SecurityActionCategoryFilter),
            GetSelectedFilterTag(SecurityActionRiskFilter));
    }

    private void SetSecurityActionBusy(bool isBusy, string message = "")
    {
        isRunningSecurityAction = isBusy;
        SecurityProgress.IsActive = isBusy;
        SecurityProgress.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
        SecurityActionList.IsEnabled = !isBusy;
        RefreshSecurityButton.IsEnabled = !isBusy;
        if (isBusy)
        {
            SecurityActionResultTitle.Text = message;
            SecurityActionResultMeta.Text = $"Started {DateTime.Now:HH:mm:ss}";
            SecurityActionResultText.Text = "";
        }
    }

    private void ShowSecurityActionResult(RepairActionResult result)
    {
        SecurityActionResultTitle.Text = result.Summary;
        SecurityActionResultMeta.Text = BuildRepairActionResultMeta(result);
        SetCopyableDiagnosticText(SecurityActionResultText, BuildRepairActionResultOutput(result));
    }
}
