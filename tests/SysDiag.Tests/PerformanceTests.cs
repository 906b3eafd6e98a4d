using Hardware;
using LanmeRix.Performance;
using LanmeRix.Power;
using NetworkDiagnostics;

namespace SysDiag.Tests;

public sealed class PerformanceTests
{
    private const ulong Frequency = 10_000_000;

    [Fact]
    public void DiskRatesComeFromTwoRawCounterSamples()
    {
        // 1 s apart: 60% idle, 20 transfers taking 0.4 s in total, 4 MiB read and 1 MiB written.
        var before = new PerformanceDiskCounterSample("0 C:", 1_000, 10_000, 5 * Frequency, 100, 0, 0, 50 * Frequency, Frequency, 0);
        var after = new PerformanceDiskCounterSample("0 C:", 7_000, 20_000, 5 * Frequency + 4 * Frequency / 10, 120, 4 << 20, 1 << 20, 51 * Frequency, Frequency, 3);

        var disk = Assert.Single(PerformanceDiagnosticsInfo.BuildDiskRates([before], [after]));

        Assert.Equal(40, disk.ActivePercent, 3);
        Assert.Equal(20, disk.AverageResponseMilliseconds, 3);
        Assert.Equal(4 << 20, disk.ReadBytesPerSecond, 3);
        Assert.Equal(1 << 20, disk.WriteBytesPerSecond, 3);
        Assert.Equal(3u, disk.QueueLength);
    }

    [Theory]
    [InlineData(0, 0, 2_500, 10_000, 75)]
    [InlineData(0, 0, 10_000, 10_000, 0)]
    [InlineData(0, 10_000, 0, 10_000, 0)]
    public void CpuUseIsTheShareOfTimeNotSpentIdle(ulong idleBefore, ulong timeBefore, ulong idleAfter, ulong timeAfter, double expected)
    {
        Assert.Equal(expected, PerformanceDiagnosticsInfo.CpuPercentFromSamples((idleBefore, timeBefore), (idleAfter, timeAfter)), 3);
    }

    [Fact]
    public void TopProcessesAreRankedByCpuShareOfAllProcessors()
    {
        var before = new Dictionary<int, PerformanceDiagnosticsInfo.ProcessSample?>
        {
            [10] = new("game", TimeSpan.FromMilliseconds(1_000), 2_000),
            [20] = new("browser", TimeSpan.FromMilliseconds(500), 9_000),
            [30] = new("old", TimeSpan.FromMilliseconds(9_000), 100)
        };
        var after = new Dictionary<int, PerformanceDiagnosticsInfo.ProcessSample?>
        {
            [10] = new("game", TimeSpan.FromMilliseconds(3_000), 2_000),
            [20] = new("browser", TimeSpan.FromMilliseconds(900), 9_000),
            [30] = new("new", TimeSpan.FromMilliseconds(9_500), 100),
            [40] = null
        };

        var top = PerformanceDiagnosticsInfo.BuildTopProcesses(before, after, TimeSpan.FromSeconds(1), 4);

        Assert.Equal(["game", "browser", "new"], top.Select(process => process.Name));
        Assert.Equal([50, 10, 0], top.Select(process => process.CpuPercent));
    }

    [Fact]
    public void NetworkRatesAndLinkUseComeFromTwoByteCounts()
    {
        var before = new Dictionary<string, (string Name, long Received, long Sent, long Speed)> { ["eth"] = ("Ethernet", 1_000, 0, 100_000_000) };
        var after = new Dictionary<string, (string Name, long Received, long Sent, long Speed)> { ["eth"] = ("Ethernet", 1_000 + 20_000_000, 500_000, 100_000_000) };

        var adapter = Assert.Single(PerformanceDiagnosticsInfo.BuildNetworkRates(before, after, TimeSpan.FromSeconds(2)));

        Assert.Equal(10_000_000, adapter.ReceivedBytesPerSecond);
        Assert.Equal(250_000, adapter.SentBytesPerSecond);
        Assert.Equal(80, adapter.UtilizationPercent);
    }

    [Theory]
    [InlineData(95, 50, 0, "CPU", "Critical", "CPU is saturated at 95%.")]
    [InlineData(20, 85, 0, "Memory", "Warning", "85% of physical memory is in use.")]
    [InlineData(20, 50, 1, "Network", "Critical", "25% packet loss to 10.0.0.1.")]
    [InlineData(20, 50, 0, "Performance", "Healthy", "No resource is under pressure.")]
    public void ReadingsBecomeTheFindingsThePageShows(double cpu, int memoryUsedPercent, int lostPings, string area, string severity, string title)
    {
        var ping = new NetworkPingSummary("10.0.0.1", 4, 4 - lostPings, lostPings, 12, "");
        var info = new PerformanceDiagnosticsInfo(cpu, 100, (ulong)(100 - memoryUsedPercent), 10, 100, [], [], ping, [], []);

        var finding = Assert.Single(info.Findings);
        Assert.Equal((area, severity, title), (finding.Area, finding.Severity, finding.Title));
        Assert.Equal(severity switch { "Critical" => "Under heavy pressure", "Warning" => "Review recommended", _ => "Responsive" }, info.OverallStatus);
    }

    [Fact]
    public void ALiveSampleHereReadsProcessesAndNetworkAndReportsTheWindowsCounters()
    {
        var info = new PerformanceDiagnosticsInfo();

        Assert.True(info.ProcessCount > 0);
        Assert.Contains(info.TopProcesses, process => process.Id == Environment.ProcessId);
        Assert.Contains(info.Warnings, warning => warning.StartsWith("CPU:"));
        Assert.Contains(info.Warnings, warning => warning.StartsWith("Memory:"));
    }

    [Fact]
    public void TraceStatusAndCommandsFollowWpr()
    {
        var profile = PerformanceTraceRecorder.Profiles.Single(candidate => candidate.Id == "disk");
        Assert.Equal("wpr.exe -start DiskIO -start FileIO -filemode", PerformanceTraceRecorder.FormatCommand(PerformanceTraceRecorder.BuildStartArguments(profile)));
        Assert.Equal("wpr.exe -stop \"C:\\My Traces\\a.etl\"", PerformanceTraceRecorder.FormatCommand(PerformanceTraceRecorder.BuildStopArguments("C:\\My Traces\\a.etl")));

        var recording = PerformanceTraceRecorder.ParseStatus(new CommandRunResult(0, "WPR recording is in progress...\n\nTime since start        : 00:01:05\nLogging mode            : File", "", "wpr.exe -status"));
        Assert.True(recording.IsRecording);
        Assert.Equal("Recording." + Environment.NewLine + "Time since start: 00:01:05" + Environment.NewLine + "Logging mode: File", recording.Text);

        Assert.False(PerformanceTraceRecorder.ParseStatus(new CommandRunResult(0, "WPR is not recording", "", "wpr.exe -status")).IsRecording);
        Assert.StartsWith("Windows Performance Recorder is not available", new PerformanceTraceRecorder().GetStatus().Text);
    }
}
