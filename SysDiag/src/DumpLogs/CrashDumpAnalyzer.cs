using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LanmeRix.Assistant;

namespace DumpLogs;

/// <summary>
/// Turns the parsed facts of a crash dump, and the analyzer output when an analyzer has run, into one analysis.
/// </summary>
public static class CrashDumpAnalyzer
{
    public const string BundledAnalyzerName = "SysDiag built-in local analyzer";
    private const string FastParserSource = "Fast crash-dump parser (dump header and streams only)";

    public static CrashDumpAnalysis Create(CrashDumpFile file, string analyzerSummary)
    {
        Dictionary<string, string> values = ParseKeyValues(analyzerSummary);
        bool analyzed = values.Count > 0;
        bool readable = !file.ParserStatus.StartsWith("Unreadable", StringComparison.OrdinalIgnoreCase);
        bool hasCrashCode = file.BugCheckCode.HasValue || file.ExceptionCode.HasValue;

        string bugCheckName = Value(values, "BUGCHECK_NAME");
        string faultingModule = FirstUseful(Value(values, "MODULE_NAME"), file.ExceptionModule, file.ExceptionUnloadedModule);
        string faultingProcess = FirstUseful(Value(values, "PROCESS_NAME"), file.ProcessName);
        string code = file.CrashCodeText + (bugCheckName.Length > 0 ? " (" + bugCheckName + ")" : string.Empty);

        string summary;
        string lead;
        string suggestedAction;
        string confidence;
        if (!readable)
        {
            summary = file.ParserStatus;
            lead = "The file could not be read, so it gives no lead.";
            suggestedAction = "Check that Windows finished writing the dump and that SysDiag may read it (system dump folders need administrator rights), then reload the list.";
            confidence = "No lead";
        }
        else if (!hasCrashCode)
        {
            summary = $"{file.DumpFormat} without a crash code" + (faultingProcess.Length > 0 ? " for " + faultingProcess : string.Empty) + ".";
            lead = file.CrashCodeText + ".";
            suggestedAction = "Compare the dump time with Reliability Monitor and the event logs to find what wrote it.";
            confidence = "No lead";
        }
        else
        {
            summary = code
                + (faultingProcess.Length > 0 ? " in " + faultingProcess : string.Empty)
                + (file.ExceptionModuleOffset.Length > 0 ? " at " + file.ExceptionModuleOffset : file.ExceptionUnloadedModuleOffset.Length > 0 ? " at " + file.ExceptionUnloadedModuleOffset + " (unloaded)" : string.Empty)
                + (file.DumpTime.HasValue ? $" on {file.DumpTime.Value:yyyy-MM-dd HH:mm:ss}" : string.Empty)
                + ".";
            lead = faultingModule.Length > 0
                ? $"{code}; faulting module {faultingModule}" + (faultingProcess.Length > 0 ? " in " + faultingProcess : string.Empty) + "."
                : $"{code}; no faulting module is named in the dump.";
            suggestedAction = FirstUseful(
                Value(values, "NEXT_CHECKS"),
                "Run the built-in local analyzer for an explanation of this crash code and the checks to make next.");
            confidence = faultingModule.Length > 0 ? "Strong lead" : "Possible lead";
        }

        return new CrashDumpAnalysis(
            summary,
            bugCheckName,
            lead,
            faultingModule,
            faultingProcess,
            Value(values, "FAILURE_BUCKET_ID"),
            suggestedAction,
            confidence,
            analyzed ? FirstUseful(Value(values, "ANALYZER"), "Analyzer output") : FastParserSource,
            string.Join(Environment.NewLine, values.Select(pair => pair.Key + ": " + pair.Value)),
            string.Empty);
    }

    /// <summary>
    /// The built-in local analyzer: explains the parsed crash code and faulting module through the diagnostic knowledge base.
    /// </summary>
    public static CrashDumpFile Analyze(CrashDumpFile file)
    {
        if (!file.BugCheckCode.HasValue && !file.ExceptionCode.HasValue)
        {
            return file;
        }

        return file.WithAnalyzerOutput(RunBundledAnalyzer(file));
    }

    private static string RunBundledAnalyzer(CrashDumpFile file)
    {
        string faultingModule = FirstUseful(file.ExceptionModule, file.ExceptionUnloadedModule);
        string bugCheckName = BugCheckName(file);
        DiagnosticExplanation explanation = DiagnosticKnowledgeBase.ExplainCrash(
            file.ExceptionCode,
            file.BugCheckCode,
            file.CrashCodeText,
            bugCheckName,
            faultingModule,
            file.ProcessName,
            string.Empty);

        var output = new StringBuilder();
        AppendValue(output, "ANALYZER", BundledAnalyzerName);
        if (file.BugCheckCode.HasValue)
        {
            AppendValue(output, "BUGCHECK_CODE", $"0x{file.BugCheckCode.Value:X}");
            AppendValue(output, "BUGCHECK_PARAMETERS", BugCheckParametersText(file));
            AppendValue(output, "BUGCHECK_NAME", bugCheckName);
        }

        if (file.ExceptionCode.HasValue)
        {
            AppendValue(output, "EXCEPTION_CODE", $"0x{file.ExceptionCode.Value:X8}");
            AppendValue(output, "FAULTING_OFFSET", FirstUseful(file.ExceptionModuleOffset, file.ExceptionUnloadedModuleOffset));
        }

        AppendValue(output, "PROCESS_NAME", file.ProcessName);
        AppendValue(output, "MODULE_NAME", faultingModule);
        AppendValue(output, "FAILURE_BUCKET_ID", (file.BugCheckCode.HasValue ? $"0x{file.BugCheckCode.Value:X}" : $"{file.ExceptionCode.Value:x8}") + "_" + FirstUseful(faultingModule, "UNKNOWN_MODULE"));
        AppendValue(output, "EXPLANATION", explanation.Title);
        AppendValue(output, "MEANING", explanation.PlainMeaning);
        AppendValue(output, "WHY_IT_MATTERS", explanation.WhyItMatters);
        AppendValue(output, "CORRELATIONS", explanation.Correlations);
        AppendValue(output, "NEXT_CHECKS", explanation.NextChecks);
        return output.ToString();
    }

    private static string BugCheckName(CrashDumpFile file)
    {
        if (!file.BugCheckCode.HasValue)
        {
            return string.Empty;
        }

        // Without a module the knowledge base titles a known bug check "0x0000009F: DRIVER_POWER_STATE_FAILURE".
        string title = DiagnosticKnowledgeBase.ExplainCrash(null, file.BugCheckCode, file.CrashCodeText, string.Empty, string.Empty, string.Empty, string.Empty).Title;
        int separator = title.IndexOf(": ", StringComparison.Ordinal);
        return separator > 0 ? title.Substring(separator + 2) : string.Empty;
    }

    internal static string BugCheckParametersText(CrashDumpFile file)
    {
        return string.Join(", ", new[] { file.BugCheckParameter1, file.BugCheckParameter2, file.BugCheckParameter3, file.BugCheckParameter4 }.Where(value => value.HasValue).Select(value => $"0x{value.Value:X}"));
    }

    private static void AppendValue(StringBuilder output, string key, string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            output.AppendLine(key + ": " + value.ReplaceLineEndings(" ").Trim());
        }
    }

    private static Dictionary<string, string> ParseKeyValues(string analyzerSummary)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string line in (analyzerSummary ?? string.Empty).Split('\n'))
        {
            int separator = line.IndexOf(':');
            if (separator > 0 && line.Substring(0, separator).Trim().All(character => char.IsUpper(character) || char.IsDigit(character) || character == '_'))
            {
                values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
        }

        return values;
    }

    private static string Value(Dictionary<string, string> values, string key)
    {
        return values.TryGetValue(key, out string value) ? value : string.Empty;
    }

    private static string FirstUseful(params string[] values)
    {
        return values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value)) ?? string.Empty;
    }
}
