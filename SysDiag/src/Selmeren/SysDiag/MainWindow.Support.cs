using Microsoft.UI.Xaml;
using SupportBundle;
using WinRT.Interop;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private async void ExportSupportBundleButton_Click(object sender, RoutedEventArgs e)
    {
        var path = NativeSaveFileDialog.Show(
            WindowNative.GetWindowHandle(this),
            "Export SysDiag support bundle",
            "SysDiag-support-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".zip",
            "ZIP archive (*.zip)\0*.zip\0All files (*.*)\0*.*\0\0",
            "zip");
        if (path is null) return;

        var options = new SupportBundlePrivacyOptions
        {
            RedactUserName = SupportRedactUserNameCheckBox.IsChecked == true,
            RedactMachineName = SupportRedactMachineNameCheckBox.IsChecked == true,
            RedactSerialNumbers = SupportRedactSerialNumbersCheckBox.IsChecked == true,
            RedactIpAddresses = SupportRedactIpAddressesCheckBox.IsChecked == true,
            RedactFilePaths = SupportRedactFilePathsCheckBox.IsChecked == true,
            IncludeCrashDumpSummaries = SupportIncludeCrashDumpSummariesCheckBox.IsChecked == true,
            IncludeRawLogs = SupportIncludeRawLogsCheckBox.IsChecked == true
        };

        ExportSupportBundleButton.IsEnabled = false;
        SupportBundleProgress.IsActive = true;
        SupportBundleProgress.Visibility = Visibility.Visible;
        SupportBundleStatusText.Text = "Collecting hardware, storage, network, reliability, event log, and custom check data for the support bundle...";
        SupportBundleStatusText.Foreground = MutedBrush;
        try
        {
            var result = await RunShutdownTrackedAsync(() => new SupportBundleExporter().Create(path, options));
            if (isWindowClosing) return;
            SupportBundleEntryList.ItemsSource = result.Entries.Select(entry => $"{entry.Name} | {FormatBytes((ulong)Math.Max(0, entry.SizeBytes))}").ToList();
            SupportBundleEmptyPanel.Visibility = result.Entries.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            SupportBundleStatusText.Text = $"Saved {result.FilePath} ({result.Entries.Count} entries, {result.CreatedAt:HH:mm:ss})."
                + (result.Warnings.Count == 0 ? string.Empty : $" Not collected: {string.Join(", ", result.Warnings.Select(warning => $"{warning.Section} ({warning.Message})"))}");
            SupportBundleStatusText.Foreground = result.Warnings.Count == 0 ? HealthyBrush : WarningBrush;
        }
        catch (Exception ex)
        {
            if (isWindowClosing) return;
            SupportBundleStatusText.Text = "Support bundle export failed: " + ex.Message;
            SupportBundleStatusText.Foreground = CriticalBrush;
        }
        finally
        {
            if (!isWindowClosing)
            {
                SupportBundleProgress.IsActive = false;
                SupportBundleProgress.Visibility = Visibility.Collapsed;
                ExportSupportBundleButton.IsEnabled = true;
            }
        }
    }
}
