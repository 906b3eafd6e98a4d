using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DumpLogs;

/// <summary>
/// Writes a text report of every crash dump in the Windows dump folders.
/// </summary>
public static class CrashDumpReportExporter
{
    public static void Export(string outputPath, bool useBundledAnalyzer)
    {
        List<CrashDumpFile> dumps = CrashDumpReader.ReadAll();
        if (useBundledAnalyzer)
        {
            dumps = dumps.Select(CrashDumpAnalyzer.Analyze).ToList();
        }

        string fullPath = Path.GetFullPath(outputPath);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        File.WriteAllText(fullPath, BuildReport(dumps, useBundledAnalyzer), new UTF8Encoding(false));
    }

    public static string BuildReport(IReadOnlyList<CrashDumpFile> dumps, bool useBundledAnalyzer)
    {
        var report = new StringBuilder();
        report.AppendLine("SysDiag crash dump report");
        report.AppendLine("=========================");
        report.AppendLine($"Created: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        report.AppendLine("Analysis: " + (useBundledAnalyzer ? CrashDumpAnalyzer.BundledAnalyzerName : "fast parser only (built-in local analyzer not run)"));
        report.AppendLine("Searched:");
        foreach (string location in CrashDumpReader.GetDumpLocations())
        {
            report.AppendLine("  " + location);
        }

        report.AppendLine($"Crash dump files: {dumps.Count}");
        foreach (CrashDumpFile dump in dumps)
        {
            report.AppendLine();
            report.AppendLine(new string('-', 70));
            report.AppendLine(dump.FileName);
            AppendField(report, "Path", dump.FilePath);
            AppendField(report, "Format", dump.DumpFormat);
            AppendField(report, "Size", $"{dump.SizeBytes:N0} bytes");
            AppendField(report, "Last written", $"{dump.LastWriteTime:yyyy-MM-dd HH:mm:ss}");
            AppendField(report, "Dump time", dump.DumpTime.HasValue ? $"{dump.DumpTime.Value:yyyy-MM-dd HH:mm:ss}" : "Not reported");
            AppendField(report, "Parser status", dump.ParserStatus);
            AppendField(report, "Crash code", dump.CrashCodeText);
            AppendField(report, "Bugcheck parameters", CrashDumpAnalyzer.BugCheckParametersText(dump));
            if (dump.ExceptionCode.HasValue)
            {
                AppendField(report, "Exception address", dump.CrashLocationText);
                AppendField(report, "Exception parameters", string.Join(", ", dump.ExceptionParameters.Select(value => $"0x{value:X}")));
                AppendField(report, "Exception thread", dump.ExceptionThreadId + (string.IsNullOrEmpty(dump.ExceptionThreadName) ? string.Empty : $" ({dump.ExceptionThreadName})"));
                AppendField(report, "Faulting location", dump.ExceptionModuleOffset);
                AppendField(report, "Faulting location (unloaded)", dump.ExceptionUnloadedModuleOffset);
                AppendField(report, "Memory region", dump.ExceptionMemoryRegion);
            }

            AppendField(report, "Process", dump.ProcessName + (dump.ProcessId.HasValue ? $" (PID {dump.ProcessId})" : string.Empty));
            AppendField(report, "Process times", dump.ProcessTimeSummary);
            AppendField(report, "Processor power", dump.ProcessorPowerSummary);
            AppendField(report, "Operating system", dump.OperatingSystem);
            AppendField(report, "Processor", dump.ProcessorCount > 0 ? $"{dump.ProcessorArchitecture}, {dump.ProcessorCount} processor(s)" : dump.ProcessorArchitecture);
            AppendField(report, "Comment", dump.DumpComment);

            CrashDumpAnalysis analysis = dump.Analysis;
            report.AppendLine("Analysis");
            AppendField(report, "  Summary", analysis.AnalysisSummary);
            AppendField(report, "  Bugcheck name", analysis.BugCheckName);
            AppendField(report, "  Lead", analysis.AnalysisLead);
            AppendField(report, "  Faulting module", analysis.FaultingModule);
            AppendField(report, "  Faulting process", analysis.FaultingProcess);
            AppendField(report, "  Failure bucket", analysis.FailureBucketId);
            AppendField(report, "  Suggested action", analysis.SuggestedAction);
            AppendField(report, "  Confidence", analysis.Confidence);
            AppendField(report, "  Source", analysis.AnalysisSource);
            AppendList(report, "Analyzer output", analysis.AnalyzerKeyValues.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).ToList());
            AppendList(report, $"Loaded modules ({dump.ModuleCount})", dump.Modules);
            AppendList(report, $"Unloaded modules ({dump.UnloadedModuleCount})", dump.UnloadedModules);
        }

        return report.ToString();
    }

    private static void AppendField(StringBuilder report, string label, string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            report.AppendLine(label + ": " + value);
        }
    }

    private static void AppendList(StringBuilder report, string label, List<string> values)
    {
        if (values == null || values.Count == 0)
        {
            return;
        }

        report.AppendLine(label + ":");
        foreach (string value in values)
        {
            report.AppendLine("  " + value);
        }
    }
}
