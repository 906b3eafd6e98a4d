using System.Diagnostics;
using DumpLogs;
using LanmeRix.Assistant;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private List<CrashDumpFile> currentDumps = [];

    private async Task LoadDumpsAsync()
    {
        if (isWindowClosing || isLoadingDumps) return;
        isLoadingDumps = true;
        UpdateDumpButtonState();
        DumpProgress.IsActive = true;
        DumpProgress.Visibility = Visibility.Visible;
        DumpCountText.Text = "Reading crash dump folders...";
        SetPageLoading(DumpsPage, "Dumps", true, "Reading crash dumps...", "Searching the Minidump folder, MEMORY.DMP, LiveKernelReports, and the per-user CrashDumps folder.", AssistantPoseGentle);
        try
        {
            var dumps = await RunShutdownTrackedAsync(CrashDumpReader.ReadAll);
            if (isWindowClosing) return;
            currentDumps = dumps;
            dumpAnalyzerAvailable = dumps.Any(dump => dump.BugCheckCode.HasValue || dump.ExceptionCode.HasValue);
            ApplyDumpRows(null);
            DumpAnalyzerStatus.Text = dumpAnalyzerAvailable
                ? CrashDumpAnalyzer.BundledAnalyzerName + " is ready. Select a dump, or none for all, then choose Analyze dumps."
                : "No dump with a crash code to analyze.";
            hasLoadedDumps = true;
            SetLastUpdatedForPage($"Crash dumps updated {DateTime.Now:HH:mm:ss}", "Dumps");
        }
        catch (Exception e)
        {
            if (isWindowClosing) return;
            DumpCountText.Text = $"Crash dump scan failed: {e.Message}";
            if (ShouldShowLoadFailureDialog("Dumps"))
            {
                var dlg = new ContentDialog { XamlRoot = RootGrid.XamlRoot, Title = "Crash dump scan failed", Content = e.Message, CloseButtonText = "Close" };
                await dlg.ShowAsync();
            }
        }
        finally
        {
            if (!isWindowClosing)
            {
                DumpProgress.IsActive = false;
                DumpProgress.Visibility = Visibility.Collapsed;
                SetPageLoading(DumpsPage, "Dumps", false);
            }
            isLoadingDumps = false;
            if (!isWindowClosing) UpdateDumpButtonState();
        }
    }

    private async void RefreshDumpsButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadDumpsAsync();
    }

    private void DumpList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateDumpButtonState();
    }

    private async void AnalyzeDumpsButton_Click(object sender, RoutedEventArgs e)
    {
        if (isAnalyzingDumps || !dumpAnalyzerAvailable) return;
        var selectedPath = (DumpList.SelectedItem as DumpRow)?.FilePath;
        var targets = currentDumps.Where(dump => selectedPath is null || dump.FilePath == selectedPath).ToList();
        isAnalyzingDumps = true;
        UpdateDumpButtonState();
        DumpProgress.IsActive = true;
        DumpProgress.Visibility = Visibility.Visible;
        DumpAnalyzerStatus.Text = $"Analyzing {targets.Count} crash dump(s) with the {CrashDumpAnalyzer.BundledAnalyzerName}...";
        try
        {
            var analyzed = await RunShutdownTrackedAsync(() => targets.Select(CrashDumpAnalyzer.Analyze).ToList());
            if (isWindowClosing) return;
            currentDumps = currentDumps.Select(dump => analyzed.FirstOrDefault(result => result.FilePath == dump.FilePath) ?? dump).ToList();
            ApplyDumpRows(selectedPath);
            DumpAnalyzerStatus.Text = $"Analyzed {analyzed.Count} crash dump(s) with the {CrashDumpAnalyzer.BundledAnalyzerName}.";
        }
        catch (Exception ex)
        {
            if (isWindowClosing) return;
            DumpAnalyzerStatus.Text = "Crash dump analysis failed: " + ex.Message;
        }
        finally
        {
            isAnalyzingDumps = false;
            if (!isWindowClosing)
            {
                DumpProgress.IsActive = false;
                DumpProgress.Visibility = Visibility.Collapsed;
                UpdateDumpButtonState();
            }
        }
    }

    private void OpenDumpFolderButton_Click(object sender, RoutedEventArgs e)
    {
        var folder = (DumpList.SelectedItem as DumpRow)?.DirectoryPath
            ?? CrashDumpReader.GetDumpLocations()
                .Select(location => File.Exists(location) ? Path.GetDirectoryName(location) : location)
                .FirstOrDefault(Directory.Exists);
        if (string.IsNullOrWhiteSpace(folder))
        {
            DumpCountText.Text = "No crash dump folder exists on this PC yet.";
            return;
        }

        try
        {
            Process.Start(new ProcessStartInfo(folder) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            DumpCountText.Text = "The dump folder could not be opened: " + ex.Message;
        }
    }

    private async void ExportDumpsButton_Click(object sender, RoutedEventArgs e)
    {
        var path = NativeSaveFileDialog.Show(
            WindowNative.GetWindowHandle(this),
            "Export crash dump report",
            "SysDiag-crash-dumps-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt",
            "Text files (*.txt)\0*.txt\0All files (*.*)\0*.*\0\0",
            "txt");
        if (path is null) return;

        ExportDumpsButton.IsEnabled = false;
        try
        {
            var useBundledAnalyzer = dumpAnalyzerAvailable;
            await RunShutdownTrackedAsync(() =>
            {
                CrashDumpReportExporter.Export(path, useBundledAnalyzer);
                return path;
            });
            await ShowDiskManagerResultDialogAsync("Crash dump report exported", path);
        }
        catch (Exception ex)
        {
            await ShowDiskManagerResultDialogAsync("Crash dump report failed", ex.Message);
        }
        finally
        {
            if (!isWindowClosing) UpdateDumpButtonState();
        }
    }

    private void CopyDumpReportButton_Click(object sender, RoutedEventArgs e)
    {
        var selectedPath = (DumpList.SelectedItem as DumpRow)?.FilePath;
        var dumps = currentDumps.Where(dump => selectedPath is null || dump.FilePath == selectedPath).ToList();
        var analyzed = dumps.Any(dump => dump.Analysis.AnalysisSource == CrashDumpAnalyzer.BundledAnalyzerName);
        CopyTextToClipboard(CrashDumpReportExporter.BuildReport(dumps, analyzed));
        DumpCountText.Text = selectedPath is null
            ? $"Report of {dumps.Count} crash dump file(s) copied."
            : $"Report of {Path.GetFileName(selectedPath)} copied.";
    }

    private void ApplyDumpRows(string? selectedPath)
    {
        var rows = currentDumps.Select(CreateDumpRow).ToList();
        DumpList.ItemsSource = rows;
        DumpList.SelectedItem = rows.FirstOrDefault(row => row.FilePath == selectedPath);
        DumpEmptyText.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        DumpCountText.Text = rows.Count == 0
            ? "No crash dump files were found in the Windows dump folders."
            : $"{rows.Count} crash dump file(s) | {currentDumps.Count(dump => dump.IsKernelDump)} kernel | {currentDumps.Count(dump => dump.IsMinidump)} minidump";
        UpdateDumpButtonState();
    }

    private void UpdateDumpButtonState()
    {
        var busy = isLoadingDumps || isAnalyzingDumps;
        RefreshDumpsButton.IsEnabled = !busy;
        AnalyzeDumpsButton.IsEnabled = !busy && dumpAnalyzerAvailable;
        ExportDumpsButton.IsEnabled = !busy;
        CopyDumpReportButton.IsEnabled = !busy && currentDumps.Count > 0;
    }

    private static DumpRow CreateDumpRow(CrashDumpFile dump)
    {
        var analysis = dump.Analysis;
        var explanation = DiagnosticKnowledgeBase.ExplainCrash(dump.ExceptionCode, dump.BugCheckCode, dump.CrashCodeText, analysis.BugCheckName, analysis.FaultingModule, analysis.FaultingProcess, analysis.RelatedEvents);
        var crashOffset = string.IsNullOrWhiteSpace(dump.ExceptionModuleOffset) ? dump.ExceptionUnloadedModuleOffset : dump.ExceptionModuleOffset;
        var parameters = dump.BugCheckCode.HasValue
            ? CrashDumpAnalyzer.BugCheckParametersText(dump)
            : string.Join(", ", dump.ExceptionParameters.Select(value => $"0x{value:X}"));
        var crashCode = dump.BugCheckCode.HasValue
            ? $"0x{dump.BugCheckCode.Value:X}"
            : dump.ExceptionCode.HasValue ? $"0x{dump.ExceptionCode.Value:X8}" : dump.CrashCodeText;

        return new DumpRow(
            dump.FilePath,
            dump.DirectoryPath,
            dump.FileName,
            dump.DumpFormat,
            FormatBytes((ulong)Math.Max(0, dump.SizeBytes)),
            dump.LastWriteTime.ToString("dd MMM yyyy HH:mm"),
            dump.DumpTime?.ToString("dd MMM yyyy HH:mm:ss") ?? "Not reported",
            crashCode,
            dump.CrashLocationText,
            string.IsNullOrWhiteSpace(crashOffset) ? "No faulting location reported" : "Faulting location: " + crashOffset,
            crashOffset,
            !string.IsNullOrWhiteSpace(crashOffset),
            string.IsNullOrWhiteSpace(crashOffset) ? Visibility.Collapsed : Visibility.Visible,
            dump.OperatingSystem,
            dump.ProcessorCount > 0 ? $"{dump.ProcessorArchitecture}, {dump.ProcessorCount} processor(s)" : dump.ProcessorArchitecture,
            dump.ParserStatus,
            string.Join(Environment.NewLine, dump.Modules),
            parameters,
            parameters,
            !string.IsNullOrWhiteSpace(parameters),
            explanation.Title,
            explanation.PlainMeaning,
            explanation.WhyItMatters,
            explanation.Correlations,
            explanation.NextChecks,
            analysis.AnalysisSummary,
            analysis.BugCheckName,
            analysis.AnalysisLead,
            analysis.FaultingModule,
            !string.IsNullOrWhiteSpace(analysis.FaultingModule),
            analysis.FaultingProcess,
            analysis.FailureBucketId,
            !string.IsNullOrWhiteSpace(analysis.FailureBucketId),
            analysis.SuggestedAction,
            analysis.Confidence,
            analysis.AnalysisSource,
            analysis.AnalyzerKeyValues,
            analysis.RelatedEvents);
    }
}
