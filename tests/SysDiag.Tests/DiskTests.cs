using DiskInfoToolkit;
using Disks;

namespace SysDiag.Tests;

public sealed class DiskTests
{
    [Fact]
    public void SnapshotTextShowsHealthTemperatureAndUsageFromTheDisk()
    {
        var context = new DiskDiagnosticContext
        {
            HealthStatus = "Healthy",
            ToolkitStorage = new StorageDevice { Health = 97, Temperature = 41, TemperatureWarning = 70, HostWrites = 1234, PowerOnHours = 812 },
            Reliability = new DiskReliabilityCounterData { Temperature = 39, TemperatureMax = 55 }
        };

        var health = DiskHealthInfo.FromContext(context);
        var temperature = DiskTemperatureInfo.FromContext(context);
        var usage = DiskUsageInfo.FromContext(context);

        Assert.Equal("Healthy", health.Status);
        Assert.Equal("97%", health.Life);
        Assert.Equal("41 C", temperature.Current);
        Assert.Equal("70 C", temperature.Warning);
        Assert.Equal("Unavailable", temperature.Critical);
        Assert.Equal("55 C", temperature.Maximum);
        Assert.Equal("1234 GB", usage.HostWrites);
        Assert.Equal("Unavailable", usage.HostReads);
        Assert.Equal("97%", usage.Wear);
        Assert.Equal("812 h", DiskPowerOnInfo.FromContext(context).Hours);
    }

    [Fact]
    public void MissingReadingsShowTheReliabilityAccessNote()
    {
        const string note = "Requires administrator privileges or is unsupported on this device";
        var context = new DiskDiagnosticContext { Reliability = new DiskReliabilityCounterData { AccessNote = note } };

        Assert.Equal(note, DiskTemperatureInfo.FromContext(context).Current);
        Assert.Equal(note, DiskUsageInfo.FromContext(context).HostReads);
        Assert.Equal(note, DiskUsageInfo.FromContext(context).Wear);
        Assert.Equal(note, DiskPowerOnInfo.FromContext(context).Hours);
        Assert.Equal(note, DiskReliabilityInfo.FromContext(context).Access);
        Assert.Equal("Unavailable", DiskHealthInfo.FromContext(context).Life);
    }

    [Theory]
    [InlineData(512ul, "512 B")]
    [InlineData(1536ul, "1.5 KB")]
    [InlineData(1048576ul, "1 MB")]
    [InlineData(500107862016ul, "465.76 GB")]
    public void StorageSizesUseTheLargestWholeUnit(ulong bytes, string expected)
    {
        var storage = DiskStorageInfo.FromContext(new DiskDiagnosticContext { TotalSizeBytes = bytes });

        Assert.Equal(expected, storage.TotalSize);
    }
}
