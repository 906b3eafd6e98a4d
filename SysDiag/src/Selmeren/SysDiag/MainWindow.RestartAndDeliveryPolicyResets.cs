/*
 * Handles the Reset buttons of five Windows Update policy cards in the main window, all with the
 * same sequence. Each handler asks for confirmation in a dialog and runs the matching
 * configuration object's Reset on a thread-pool thread. It then reports the result text through
 * ShowUpdateSettingsStatus, clears that card's loaded flag and awaits the card's load method. Each
 * handler touches only its own flag and loader.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Threading.Tasks;
using WinUpdates;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Microsoft.UI.Xaml.Window
{
	private async void ResetDeliveryOptimizationButton_Click(object sender, RoutedEventArgs e)
	{
		// A WinUI 3 dialog needs the XamlRoot of a shown element before it can open. Close is the
		// default button, so pressing Enter cancels instead of resetting.
		ContentDialog dialog = new()
		{
			XamlRoot = RootGrid.XamlRoot,
			Title = "Reset Delivery Optimization policy?",
			Content = "This removes only the DODownloadMode value managed by this page.",
			PrimaryButtonText = "Reset",
			CloseButtonText = "Cancel",
			DefaultButton = ContentDialogButton.Close
		};

		// Any result other than Primary leaves the policy untouched, including Cancel or
		// dismissing with Escape.
		if (await dialog.ShowAsync() != ContentDialogResult.Primary)
			return;

		// Reset runs off the UI thread so the window stays responsive. The await resumes on the UI
		// thread before the status and reload steps touch controls.
		UpdateOperationResult result = await Task.Run(() => new DeliveryOptimizationConfiguration().Reset());
		// Success only picks the InfoBar severity. The message comes from the result whether the
		// reset worked or failed.
		ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
		// The flag is cleared before reloading whatever the outcome, so the card is treated as
		// stale and re-read after the reset attempt.
		deliveryOptimizationLoaded = false;
		await LoadDeliveryOptimizationAsync();
	}

	private async void ResetEngagedRestartPolicyButton_Click(object sender, RoutedEventArgs e)
	{
		ContentDialog dialog = new()
		{
			XamlRoot = RootGrid.XamlRoot,
			Title = "Reset engaged restart policy?",
			Content = "This removes only the engaged restart policy values managed by this card.",
			PrimaryButtonText = "Reset",
			CloseButtonText = "Cancel",
			DefaultButton = ContentDialogButton.Close
		};

		if (await dialog.ShowAsync() != ContentDialogResult.Primary)
			return;

		// Same reset, report and reload sequence as the Delivery Optimization handler, applied to
		// the engaged restart values.
		UpdateOperationResult result = await Task.Run(() => new UpdateEngagedRestartPolicyConfiguration().Reset());
		ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
		updateEngagedRestartPolicyLoaded = false;
		await LoadUpdateEngagedRestartPolicyAsync();
	}

	private async void ResetMaintenanceWakePolicyButton_Click(object sender, RoutedEventArgs e)
	{
		ContentDialog dialog = new()
		{
			XamlRoot = RootGrid.XamlRoot,
			Title = "Reset maintenance wake policy?",
			Content = "This removes only the Automatic Maintenance WakeUp policy value managed by this card.",
			PrimaryButtonText = "Reset",
			CloseButtonText = "Cancel",
			DefaultButton = ContentDialogButton.Close
		};

		if (await dialog.ShowAsync() != ContentDialogResult.Primary)
			return;

		// Same sequence, for the Automatic Maintenance wake policy value.
		UpdateOperationResult result = await Task.Run(() => new UpdateMaintenanceSchedulerPolicyConfiguration().Reset());
		ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
		updateMaintenanceSchedulerPolicyLoaded = false;
		await LoadUpdateMaintenanceSchedulerPolicyAsync();
	}

	private async void ResetMaintenanceWindowPolicyButton_Click(object sender, RoutedEventArgs e)
	{
		ContentDialog dialog = new()
		{
			XamlRoot = RootGrid.XamlRoot,
			Title = "Reset maintenance-window policy?",
			Content = "This removes only the maintenance-window policy values managed by this card.",
			PrimaryButtonText = "Reset",
			CloseButtonText = "Cancel",
			DefaultButton = ContentDialogButton.Close
		};

		if (await dialog.ShowAsync() != ContentDialogResult.Primary)
			return;

		// Same sequence, for the maintenance-window values.
		UpdateOperationResult result = await Task.Run(() => new UpdateMaintenanceWindowPolicyConfiguration().Reset());
		ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
		updateMaintenanceWindowPolicyLoaded = false;
		await LoadUpdateMaintenanceWindowPolicyAsync();
	}

	private async void ResetRestartNotificationPolicyButton_Click(object sender, RoutedEventArgs e)
	{
		ContentDialog dialog = new()
		{
			XamlRoot = RootGrid.XamlRoot,
			Title = "Reset restart notification policy?",
			Content = "This removes only the restart-notification policy values managed by this card.",
			PrimaryButtonText = "Reset",
			CloseButtonText = "Cancel",
			DefaultButton = ContentDialogButton.Close
		};

		if (await dialog.ShowAsync() != ContentDialogResult.Primary)
			return;

		// Same sequence, for the restart-notification values.
		UpdateOperationResult result = await Task.Run(() => new UpdateRestartNotificationPolicyConfiguration().Reset());
		ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
		updateRestartNotificationPolicyLoaded = false;
		await LoadUpdateRestartNotificationPolicyAsync();
	}
}
