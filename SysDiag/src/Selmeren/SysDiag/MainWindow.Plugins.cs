using LanmeRix.Plugins;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Represents a row in the custom checks list.
    /// </summary>
    public sealed record PluginRow(CustomCollectorPlugin Plugin, IReadOnlyList<string> SetupIssues)
    {
        public string Name => string.IsNullOrWhiteSpace(Plugin.Name) ? Path.GetFileName(Plugin.DefinitionPath) : Plugin.Name;

        public override string ToString()
        {
            return $"{Name}. Risk: {Plugin.Risk}. Requires admin: {FormatYesNo(Plugin.RequiresAdmin)}. "
                + (SetupIssues.Count == 0 ? "Ready" : "Setup issues: " + string.Join(", ", SetupIssues));
        }
    }

    private async Task LoadPluginsAsync()
    {
        if (isWindowClosing || isLoadingPlugins) return;
        isLoadingPlugins = true;
        UpdateRunPluginButtonState();
        PluginProgress.IsActive = true;
        PluginProgress.Visibility = Visibility.Visible;
        SetPageLoading(PluginsPage, "Plugins", true, "Looking for custom checks...", "Reading custom check definitions from the plugin search folders and checking their setup.", AssistantPoseThinking);
        try
        {
            var catalog = await RunShutdownTrackedAsync(() => new CustomCollectorPluginCatalog());
            if (isWindowClosing) return;
            ApplyPluginCatalog(catalog);
            hasLoadedPlugins = true;
            SetLastUpdatedForPage($"Custom checks updated {DateTime.Now:HH:mm:ss}", "Plugins");
        }
        catch (Exception e)
        {
            if (isWindowClosing) return;
            PluginStatusText.Text = $"Custom check scan failed: {e.Message}";
            if (ShouldShowLoadFailureDialog("Plugins"))
            {
                var dlg = new ContentDialog { XamlRoot = RootGrid.XamlRoot, Title = "Custom check scan failed", Content = e.Message, CloseButtonText = "Close" };
                await dlg.ShowAsync();
            }
        }
        finally
        {
            if (!isWindowClosing)
            {
                PluginProgress.IsActive = false;
                PluginProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(PluginsPage, "Plugins", false);
            }
            isLoadingPlugins = false;
            if (!isWindowClosing) UpdateRunPluginButtonState();
        }
    }

    private async void RefreshPluginsButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadPluginsAsync();
    }

    private void RunPluginButton_Click(object sender, RoutedEventArgs e)
    {
        RunSelectedPluginAsync();
    }

    private void PluginList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateRunPluginButtonState();
        if (PluginList.SelectedItem is not PluginRow row || isRunningPlugin)
        {
            return;
        }

        PluginOutputText.Text =
            $"{row.Name}{Environment.NewLine}" +
            (string.IsNullOrWhiteSpace(row.Plugin.Description) ? string.Empty : row.Plugin.Description + Environment.NewLine) +
            $"Runs: {row.Plugin.Command} {row.Plugin.Arguments}{Environment.NewLine}" +
            $"Risk: {row.Plugin.Risk} | Requires admin: {FormatYesNo(row.Plugin.RequiresAdmin)} | Timeout: {row.Plugin.TimeoutSeconds} sec{Environment.NewLine}" +
            $"Definition: {row.Plugin.DefinitionPath}{Environment.NewLine}" +
            (row.SetupIssues.Count == 0 ? "No setup issues." : "Setup issues: " + string.Join(", ", row.SetupIssues));
    }

    private void ApplyPluginCatalog(CustomCollectorPluginCatalog catalog)
    {
        var rows = catalog.Plugins.Select(plugin => new PluginRow(plugin, CustomCollectorPluginValidation.BlockingIssues(plugin))).ToList();
        PluginList.ItemsSource = rows;
        PluginCountText.Text = $"{rows.Count} custom check(s) found";
        PluginEnabledText.Text = $"{rows.Count(row => row.Plugin.Enabled)} enabled | {rows.Count(row => row.SetupIssues.Count == 0)} ready to run";
        var blocked = rows.Count(row => row.SetupIssues.Count > 0);
        PluginWarningText.Text = blocked == 0 ? string.Empty : $"{blocked} custom check(s) have setup issues and cannot run until they are fixed.";
        PluginSearchPathText.Text = "Search folders:" + Environment.NewLine + string.Join(Environment.NewLine, catalog.SearchFolders.Select(folder => folder + (Directory.Exists(folder) ? string.Empty : " (not present)")));
        PluginStatusText.Text = rows.Count == 0
            ? "No custom checks found. Put a custom check definition (.json) in one of the search folders, then refresh."
            : "Select a custom check to see what it runs before running it.";
        UpdateRunPluginButtonState();
    }

    private void UpdateRunPluginButtonState()
    {
        RunPluginButton.IsEnabled = !isRunningPlugin && !isLoadingPlugins && PluginList.SelectedItem is PluginRow;
        RefreshPluginsButton.IsEnabled = !isRunningPlugin && !isLoadingPlugins;
    }
}
