namespace DumpLogs;

public sealed class CrashDumpAnalysis
{
    public CrashDumpAnalysis(
        string analysisSummary,
        string bugCheckName,
        string analysisLead,
        string faultingModule,
        string faultingProcess,
        string failureBucketId,
        string suggestedAction,
        string confidence,
        string analysisSource,
        string analyzerKeyValues,
        string relatedEvents)
    {
        AnalysisSummary = analysisSummary;
        BugCheckName = bugCheckName;
        AnalysisLead = analysisLead;
        FaultingModule = faultingModule;
        FaultingProcess = faultingProcess;
        FailureBucketId = failureBucketId;
        SuggestedAction = suggestedAction;
        Confidence = confidence;
        AnalysisSource = analysisSource;
        AnalyzerKeyValues = analyzerKeyValues;
        RelatedEvents = relatedEvents;
    }

    public string AnalysisSummary { get; private set; }
    public string BugCheckName { get; private set; }
    public string AnalysisLead { get; private set; }
    public string FaultingModule { get; private set; }
    public string FaultingProcess { get; private set; }
    public string FailureBucketId { get; private set; }
    public string SuggestedAction { get; private set; }
    public string Confidence { get; private set; }
    public string AnalysisSource { get; private set; }
    public string AnalyzerKeyValues { get; private set; }
    public string RelatedEvents { get; private set; }
}
