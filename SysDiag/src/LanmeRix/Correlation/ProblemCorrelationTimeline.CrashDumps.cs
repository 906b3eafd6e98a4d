using System.Globalization;
using System.Linq;
using DumpLogs;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    private void AddCrashDumpItems()
    {
        foreach (var path in CrashDumpReader.FindDumpFiles().Take(MaximumCrashDumpsToAnalyzeForTimeline))
        {
            var dump = CrashDumpAnalyzer.Analyze(CrashDumpReader.Read(path));
            var code = dump.BugCheckCode.HasValue
                ? "0x" + dump.BugCheckCode.Value.ToString("X", CultureInfo.InvariantCulture)
                : dump.ExceptionCode.HasValue
                    ? "0x" + dump.ExceptionCode.Value.ToString("X8", CultureInfo.InvariantCulture)
                    : string.Empty;
            var name = string.IsNullOrWhiteSpace(dump.Analysis.BugCheckName) ? code : $"{dump.Analysis.BugCheckName} ({code})";
            var title = dump.BugCheckCode.HasValue
                ? "Blue screen crash dump: " + name
                : dump.ExceptionCode.HasValue
                    ? $"Application crash dump: {(string.IsNullOrWhiteSpace(dump.Analysis.FaultingProcess) ? "unknown process" : dump.Analysis.FaultingProcess)} ({code})"
                    : "Crash dump without a readable crash code";
            var detail = code.Length == 0
                ? "Windows wrote a crash dump at this time, but no crash code could be read from it. Compare its time with Reliability Monitor and the event logs."
                : dump.Analysis.AnalysisLead;

            AddItem(new CorrelationTimelineItem(
                dump.DumpTime ?? dump.LastWriteTime,
                "Crash dump",
                dump.BugCheckCode.HasValue ? "Critical" : "Error",
                title,
                detail,
                "Crash dumps",
                code.Length == 0 ? "Crash dump without crash code" : "Crash dump " + code,
                dump.FilePath));
        }
    }
}
