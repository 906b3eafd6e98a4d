using System;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    private sealed record ApplicationCrashPatternParts(
        string ApplicationName,
        string ModuleName,
        string ExceptionCode)
    {
        public bool HasDetails => !string.IsNullOrWhiteSpace(ModuleName) || !string.IsNullOrWhiteSpace(ExceptionCode);
    }

    private sealed record CrashDumpCauseInfo(
        string Area,
        string Title,
        string Detail,
        string Recommendation,
        TimeSpan LookbackWindow,
        string Severity,
        int BaseScore,
        bool IsStrongFromDumpAlone)
    {
        public static CrashDumpCauseInfo Unknown { get; } = new("Unknown", string.Empty, string.Empty, string.Empty, TimeSpan.Zero, "Info", 0, false);
    }
}
