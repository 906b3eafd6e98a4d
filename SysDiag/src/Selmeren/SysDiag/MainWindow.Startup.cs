using System.Diagnostics;
using LanmeRix.Startup;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    public sealed partial record StartupEntryRow
    {
        public override string ToString() => $"{Name}. {State}. {Source}. {Publisher}. {Location}{Environment.NewLine}{Command}{Environment.NewLine}{ActionHint}";
    }

    private async void RefreshStartupButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadStartupAutostartAsync();
    }

    private void StartupEntryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateStartupActionButtons();
    }

    private async void EnableStartupEntryButton_Click(object sender, RoutedEventArgs e)
    {
        await SetSelectedStartupEntryEnabledAsync(true);
    }

    private async void DisableStartupEntryButton_Click(object sender, RoutedEventArgs e)
    {
        await SetSelectedStartupEntryEnabledAsync(false);
    }

    private void CopyStartupCommandButton_Click(object sender, RoutedEventArgs e)
    {
        if (StartupEntryList.SelectedItem is StartupEntryRow row && !string.IsNullOrWhiteSpace(row.Command))
        {
            CopyTextToClipboard(row.Command);
        }
    }

    private async void OpenStartupFileButton_Click(object sender, RoutedEventArgs e)
    {
        if (StartupEntryList.SelectedItem is not StartupEntryRow { CanOpenFile: true } row)
        {
            return;
        }

        try
        {
            Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{row.ExecutablePath}\"") { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            await ShowDiskManagerResultDialogAsync("Could not open the file location", ex.Message);
        }
    }

    private void ApplyStartupAutostart(StartupAutostartInfo info)
    {
        var rows = info.Entries
            .Select(BuildStartupEntryRow)
            .OrderBy(row => row.Source)
            .ThenBy(row => row.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
        var broken = rows.Where(row => IsStartupFileMissing(row.ExecutablePath)).ToList();
        var enabledCount = rows.Count(row => row.Entry.Enabled);

        StartupEntryList.ItemsSource = rows;
        StartupEnabledText.Text = $"{enabledCount} enabled";
        StartupDisabledText.Text = $"{rows.Count - enabledCount} disabled";
        StartupBrokenText.Text = $"{broken.Count} with a missing file";
        StartupHighImpactText.Text = "Startup impact is not measured";
        StartupOverallText.Text = rows.Count == 0
            ? "No startup entries found"
            : broken.Count > 0
                ? $"{rows.Count} startup entries; {broken.Count} point to a file that was not found"
                : $"{rows.Count} startup entries; every file was found";
        StartupWarningText.Text = info.Warnings.Count == 0
            ? $"Scanned {info.CollectedAt:HH:mm:ss}."
            : string.Join(Environment.NewLine, info.Warnings);

        var findings = broken
            .Select(row => new DiagnosticFindingRow(
                row.Entry.Enabled ? "Warning" : "Info",
                $"Missing file: {row.Name}",
                row.Command,
                row.Entry.Enabled ? "This entry starts nothing useful. Disable it if the program was removed." : "This entry is already disabled.",
                $"{row.Source} | {row.Location}",
                row.Entry.Enabled ? WarningBrush : MutedBrush))
            .Concat(info.Warnings.Select(warning => new DiagnosticFindingRow(
                "Warning",
                "Partial startup data",
                warning,
                "Some startup sources need administrator rights or are unavailable.",
                "Collection warning",
                WarningBrush)))
            .ToList();
        if (findings.Count == 0)
        {
            findings.Add(new DiagnosticFindingRow("Healthy", "No broken startup entries", "Every startup entry points to a file that exists.", "", "", HealthyBrush));
        }

        StartupFindingList.ItemsSource = findings;
        UpdateStartupActionButtons();
    }

    private void UpdateStartupActionButtons()
    {
        var row = StartupEntryList.SelectedItem as StartupEntryRow;
        var isIdle = !isLoadingStartup && !isEditingStartup;
        EnableStartupEntryButton.IsEnabled = isIdle && row is { CanToggle: true } && !row.Entry.Enabled;
        DisableStartupEntryButton.IsEnabled = isIdle && row is { CanToggle: true } && row.Entry.Enabled;
        CopyStartupCommandButton.IsEnabled = isIdle && !string.IsNullOrWhiteSpace(row?.Command);
        OpenStartupFileButton.IsEnabled = isIdle && row is { CanOpenFile: true };
    }

    private static StartupEntryRow BuildStartupEntryRow(StartupEntryInfo entry)
    {
        var source = entry.Category switch
        {
            "Registry" => "Run key",
            "Folder" => "Startup folder",
            "Task" => "Scheduled task",
            _ => entry.Category
        };
        var executablePath = ResolveStartupExecutablePath(entry.Command);
        var canOpenFile = File.Exists(executablePath);
        var isFileMissing = IsStartupFileMissing(executablePath);
        var canToggle = StartupEntryController.CanSetEnabled(entry);
        var publisher = canOpenFile ? FileVersionInfo.GetVersionInfo(executablePath).CompanyName : null;

        return new StartupEntryRow(
            entry,
            source,
            entry.Name,
            entry.Enabled ? "Enabled" : "Disabled",
            "Not measured",
            string.IsNullOrWhiteSpace(publisher) ? "Unknown publisher" : publisher,
            entry.Location,
            $"{source} | {entry.Location}",
            entry.Command,
            executablePath,
            canToggle,
            canOpenFile,
            isFileMissing
                ? "The file was not found; this entry may do nothing useful but still slow down sign-in."
                : canToggle ? "Disable it to stop it launching at sign-in; enable it again at any time." : "Controlled by another page.",
            entry.Enabled ? HealthyBrush : MutedBrush,
            MutedBrush,
            isFileMissing ? WarningBrush : AccentBrush);
    }

    // A task whose only action is a COM handler has no command file: nothing is missing.
    internal static bool IsStartupFileMissing(string executablePath) => executablePath.Length > 0 && !File.Exists(executablePath);

    internal static string ResolveStartupExecutablePath(string command)
    {
        var text = Environment.ExpandEnvironmentVariables(command ?? "").Trim();
        if (text.Length == 0 || File.Exists(text))
        {
            return text;
        }

        if (text.StartsWith('"'))
        {
            var closingQuote = text.IndexOf('"', 1);
            return FindStartupProgramOnSearchPath(closingQuote > 1 ? text[1..closingQuote] : text.Trim('"'));
        }

        var exeEnd = text.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
        return FindStartupProgramOnSearchPath(exeEnd > 0 ? text[..(exeEnd + 4)] : text.Split(' ', 2)[0]);
    }

    // A bare program name is started from the system folder, then from PATH.
    private static string FindStartupProgramOnSearchPath(string path)
    {
        if (Path.GetFileName(path) != path)
        {
            return path;
        }

        return (Environment.SystemDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"))
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .SelectMany(folder => Path.HasExtension(path)
                ? new[] { Path.Combine(folder, path) }
                : new[] { Path.Combine(folder, path), Path.Combine(folder, path + ".exe") })
            .FirstOrDefault(File.Exists) ?? path;
    }
}
