using LanmeRix.Remote;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private async void InspectRemoteBundleButton_Click(object sender, RoutedEventArgs e)
    {
        var bundlePath = NativeFileDialogs.Show(
            save: false,
            WindowNative.GetWindowHandle(this),
            "Inspect a returned SysDiag support bundle",
            string.Empty,
            "ZIP archive (*.zip)\0*.zip\0All files (*.*)\0*.*\0\0",
            "zip",
            NativeFileDialogs.OfnFileMustExist | NativeFileDialogs.OfnPathMustExist);
        if (bundlePath is null) return;

        SetRemoteBusy(true, "Inspecting the returned support bundle...");
        try
        {
            var inspection = await RunShutdownTrackedAsync(() => new RemoteDiagnosticsPackage().InspectSupportBundle(bundlePath));
            if (isWindowClosing) return;
            ApplyRemoteBundleInspection(inspection);
        }
        catch (Exception ex)
        {
            if (isWindowClosing) return;
            RemoteBundleStatusText.Text = "Inspection failed";
            RemoteBundleStatusText.Foreground = CriticalBrush;
            RemoteSummaryText.Text = ex.Message;
            await ShowSimpleDialogAsync("Support bundle inspection failed", ex.Message);
        }
        finally
        {
            SetRemoteBusy(false, "");
        }
    }

    private void ApplyRemoteBundleInspection(RemoteSupportBundleInspection inspection)
    {
        var unreadable = inspection.SectionCount == 0 && inspection.MissingEntries.Count > 0 && !string.IsNullOrWhiteSpace(inspection.Warnings);
        RemoteBundleSectionList.ItemsSource = inspection.Sections.Select(section => $"{section.Name} | {FormatBytes((ulong)Math.Max(0, section.SizeBytes))}").ToList();
        RemoteSectionsEmptyText.Visibility = inspection.Sections.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        RemoteBundleStatusText.Text = unreadable ? "Bundle unreadable" : "Bundle inspected";
        RemoteBundleStatusText.Foreground = unreadable ? CriticalBrush : HealthyBrush;
        RemoteBundleMetaText.Text = $"{Path.GetFileName(inspection.BundlePath)} | {FormatBytes((ulong)Math.Max(0, inspection.SizeBytes))} | {inspection.SectionCount} sections | {inspection.LastWriteTime:dd MMM yyyy HH:mm}";
        RemoteMissingText.Text = inspection.MissingEntries.Count == 0 ? "All expected sections are present" : $"{inspection.MissingEntries.Count} expected section(s) missing";
        RemoteMissingMetaText.Text = inspection.MissingEntries.Count == 0
            ? string.Empty
            : string.Join(", ", inspection.MissingEntries) + ". Missing sections mean the remote diagnostic could not gather something or came from an older package.";
        RemoteSummaryText.Text = string.IsNullOrWhiteSpace(inspection.SystemSummary) ? "The bundle holds no system summary." : inspection.SystemSummary;

        RemoteHealthTitleText.Text = unreadable ? "The returned file is not a readable support bundle"
            : inspection.MissingEntries.Count > 0 ? "Partial support bundle"
            : "Complete support bundle";
        RemoteHealthTitleText.Foreground = unreadable ? CriticalBrush : inspection.MissingEntries.Count > 0 ? WarningBrush : HealthyBrush;
        RemoteHealthDetailsText.Text = string.IsNullOrWhiteSpace(inspection.Warnings) ? "No collection warnings." : inspection.Warnings;
        RemoteHealthActionText.Text = unreadable ? "Ask for the SysDiag-remote ZIP that the collector created, not another file."
            : inspection.MissingEntries.Count > 0 ? "Create a fresh remote package and run it again as administrator on the other PC."
            : "Review the sections here, starting with the system summary and the collection warnings.";
        RemoteHealthPanel.BorderBrush = RemoteHealthTitleText.Foreground;
        RemoteHealthPanel.BorderThickness = new Thickness(1);
        RemoteHealthPanel.Visibility = Visibility.Visible;
    }

    private void SetRemoteBusy(bool isBusy, string message)
    {
        RemoteProgress.IsActive = isBusy;
        RemoteProgress.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
        CreateRemotePackageButton.IsEnabled = !isBusy;
        InspectRemoteBundleButton.IsEnabled = !isBusy;
        if (!string.IsNullOrWhiteSpace(message))
        {
            RemoteSummaryText.Text = message;
        }
    }
}
