namespace LanmeRix.Reliability;

public class ReliabilityRecordInfo
{
    public DateTime TimeGenerated { get; private set; }
    public string Category { get; private set; }
    public string Severity { get; private set; }
    public string ProductName { get; private set; }
    public string SourceName { get; private set; }
    public uint EventId { get; private set; }
    public string LogFile { get; private set; }
    public string Message { get; private set; }
    public string User { get; private set; }
    public string ComputerName { get; private set; }

    public ReliabilityRecordInfo(
        DateTime timeGenerated,
        string category,
        string severity,
        string productName,
        string sourceName,
        uint eventId,
        string logFile,
        string message,
        string user,
        string computerName)
    {
        TimeGenerated = timeGenerated;
        Category = category;
        Severity = severity;
        ProductName = productName;
        SourceName = sourceName;
        EventId = eventId;
        LogFile = logFile;
        Message = message;
        User = user;
        ComputerName = computerName;
    }
}

public class ReliabilityStabilitySample
{
    public DateTime TimeGenerated { get; private set; }
    public DateTime StartMeasurementDate { get; private set; }
    public DateTime EndMeasurementDate { get; private set; }
    public double SystemStabilityIndex { get; private set; }

    public ReliabilityStabilitySample(
        DateTime timeGenerated,
        DateTime startMeasurementDate,
        DateTime endMeasurementDate,
        double systemStabilityIndex)
    {
        TimeGenerated = timeGenerated;
        StartMeasurementDate = startMeasurementDate;
        EndMeasurementDate = endMeasurementDate;
        SystemStabilityIndex = systemStabilityIndex;
    }
}

public class ReliabilityFinding
{
    public string Severity { get; private set; }
    public string Title { get; private set; }
    public string Detail { get; private set; }
    public string Guidance { get; private set; }
    public string Source { get; private set; }

    public ReliabilityFinding(string severity, string title, string detail, string guidance, string source)
    {
        Severity = severity;
        Title = title;
        Detail = detail;
        Guidance = guidance;
        Source = source;
    }
}
