using LanmeRix.Reliability;

namespace SysDiag.Tests;

public class ReliabilityTests
{
    [Theory]
    [InlineData("Application Error", 1000u, "app.exe", "Faulting application name: app.exe", "Application failure", "Critical")]
    [InlineData("Windows Error Reporting", 0u, "Windows", "LiveKernelEvent 141", "Windows failure", "Critical")]
    [InlineData("Microsoft-Windows-WER-SystemErrorReporting", 1001u, "Windows", "The computer has rebooted from a bugcheck.", "Windows failure", "Critical")]
    [InlineData("Microsoft-Windows-WindowsUpdateClient", 20u, "KB5034441", "Installation Failure: Windows failed to install an update", "Windows Update", "Critical")]
    [InlineData("Microsoft-Windows-WindowsUpdateClient", 19u, "KB5034441", "Installation Successful", "Windows Update", "Info")]
    [InlineData("MsiInstaller", 11707u, "Contoso Tool", "Product: Contoso Tool -- Installation completed successfully.", "Install / uninstall", "Info")]
    [InlineData("UserPnp", 20003u, "Device", "Driver management concluded adding service xyz", "Driver / device", "Warning")]
    [InlineData("EventLog", 6008u, "Windows", "The previous system shutdown was unexpected.", "System event", "Info")]
    public void RecordsAreClassifiedByCategoryAndSeverity(string source, uint eventId, string product, string message, string category, string severity)
    {
        Assert.Equal(category, ReliabilityHistoryInfo.ClassifyRecord(source, eventId, product, message));
        Assert.Equal(severity, ReliabilityHistoryInfo.SeverityForCategory(category, source, eventId, message));
    }

    [Theory]
    [InlineData(4.2, "Critical", "Reliability issues found")]
    [InlineData(6.5, "Warning", "Review recommended")]
    [InlineData(9.1, "Healthy", "Reliability looks stable")]
    public void LatestStabilityIndexSetsTheScoreFinding(double latestIndex, string severity, string overallStatus)
    {
        var info = new ReliabilityHistoryInfo(
            [],
            [Sample(DateTime.Now.AddDays(-3), 1.0), Sample(DateTime.Now, latestIndex)]);

        Assert.Equal(severity, info.Findings.Single(finding => finding.Title == "Stability index").Severity);
        Assert.Equal(overallStatus, info.OverallStatus);
    }

    [Fact]
    public void FailureAndInstallRecordsBecomeFindings()
    {
        var info = new ReliabilityHistoryInfo(
            [Record("Application failure", "Critical", "app.exe"), Record("Install / uninstall", "Info", "Contoso Tool")],
            []);

        Assert.Equal(
            [("Warning", "No stability index"), ("Critical", "Recent critical reliability events"), ("Warning", "Application crashes or hangs"), ("Info", "Update or installer activity")],
            info.Findings.Select(finding => (finding.Severity, finding.Title)));
        Assert.StartsWith("Latest: app.exe at", info.Findings[2].Source);
    }

    private static ReliabilityStabilitySample Sample(DateTime time, double index) => new(time, time.AddHours(-1), time, index);

    private static ReliabilityRecordInfo Record(string category, string severity, string product) =>
        new(DateTime.Now, category, severity, product, "source", 0, "Application", "message", "", "PC");
}
