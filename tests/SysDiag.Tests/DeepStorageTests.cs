using LanmeRix.Storage;

namespace SysDiag.Tests;

public class DeepStorageTests
{
    [Theory]
    [InlineData("Warning", "OK", 0, 0, 0, 0, 0, "Disk health", "Warning")]
    [InlineData("Unhealthy", "OK", 0, 0, 0, 0, 0, "Disk health", "Critical")]
    [InlineData("Healthy", "OK, Predictive Failure", 0, 0, 0, 0, 0, "Disk operational status", "Critical")]
    [InlineData("Healthy", "Degraded", 0, 0, 0, 0, 0, "Disk operational status", "Warning")]
    [InlineData("Healthy", "OK", 70, 0, 0, 0, 0, "Disk temperature", "Critical")]
    [InlineData("Healthy", "OK", 55, 0, 0, 0, 0, "Disk temperature", "Warning")]
    [InlineData("Healthy", "OK", 40, 80, 0, 0, 0, "Peak disk temperature", "Warning")]
    [InlineData("Healthy", "OK", 0, 0, 90, 0, 0, "Disk wear", "Critical")]
    [InlineData("Healthy", "OK", 0, 0, 70, 0, 0, "Disk wear", "Warning")]
    [InlineData("Healthy", "OK", 0, 0, 0, 1, 0, "Uncorrected storage errors", "Critical")]
    [InlineData("Healthy", "OK", 0, 0, 0, 0, 1000, "Storage latency", "Critical")]
    [InlineData("Healthy", "OK", 0, 0, 0, 0, 250, "Storage latency", "Warning")]
    [InlineData("Healthy", "OK", 54, 79, 69, 0, 249, "Deep storage health", "Healthy")]
    public void DiskCountersBecomeFindings(string health, string operational, int temperature, int peakTemperature, int wear, int uncorrected, int latencyMs, string area, string severity)
    {
        var disk = new DeepStorageDiskInfo(
            deviceId: "0", friendlyName: "Test SSD", model: "Test SSD", serialNumber: "", uniqueId: "", firmwareVersion: "1.0",
            healthStatus: health, operationalStatus: operational, busType: "NVMe", mediaType: "SSD", sizeBytes: 1_000_000_000,
            spindleSpeedRpm: null, logicalSectorSize: 512, physicalSectorSize: 4096, physicalLocation: "", reliabilityCounterAvailable: true,
            temperatureC: temperature == 0 ? null : (ushort)temperature, temperatureMaxC: peakTemperature == 0 ? null : (ushort)peakTemperature,
            wearPercent: wear == 0 ? null : (ushort)wear, powerOnHours: 100,
            readErrorsCorrected: 0, readErrorsTotal: 0, readErrorsUncorrected: (ulong)uncorrected,
            writeErrorsCorrected: 0, writeErrorsTotal: 0, writeErrorsUncorrected: 0,
            readLatencyMaxMs: 10, writeLatencyMaxMs: (ulong)latencyMs, flushLatencyMaxMs: null);

        var finding = Assert.Single(new DeepStorageHealthInfo([disk], [], [], []).Findings);

        Assert.Equal((area, severity), (finding.Area, finding.Severity));
    }

    [Fact]
    public void LowFreeSpaceSmartPredictionAndErrorEventsBecomeFindings()
    {
        var info = new DeepStorageHealthInfo(
            [],
            [Volume("D", "Games", 8), Volume("C", "Windows", 4), Volume("E", "", 50), Volume("", "Recovery", 0)],
            [new SmartPredictionInfo(@"SCSI\Disk&Ven_Test\0_0", true, true, 0), new SmartPredictionInfo("healthy", true, false, 0)],
            [Event("Warning", 51), Event("Error", 7)]);

        Assert.Equal(
            [("Critical", "SMART prediction"), ("Critical", "Free space"), ("Warning", "Free space"), ("Critical", "Storage event log")],
            info.Findings.Select(finding => (finding.Severity, finding.Area)));
        Assert.Equal("C: (Windows) has 4% free.", info.Findings[1].Title);
        Assert.StartsWith("Latest: disk event 7 at", info.Findings[3].Detail);
        Assert.Equal("Storage risk detected", info.OverallStatus);
    }

    [Fact]
    public void WarningEventsAloneGiveAWarning()
    {
        var finding = Assert.Single(new DeepStorageHealthInfo([], [], [], [Event("Warning", 51), Event("Warning", 153)]).Findings);

        Assert.Equal(("Warning", "2 warning storage events found."), (finding.Severity, finding.Title));
    }

    private static DeepStorageVolumeInfo Volume(string driveLetter, string label, double freePercent) =>
        new(driveLetter, label, "NTFS", "Healthy", "OK", "Fixed",
            sizeBytes: freePercent == 0 ? 0UL : 100_000UL, freeBytes: (ulong)(freePercent * 1000), freePercent: freePercent);

    private static StorageEventInfo Event(string severity, int id) => new(DateTime.Now.AddMinutes(-id), severity, "disk", id, "message");
}
