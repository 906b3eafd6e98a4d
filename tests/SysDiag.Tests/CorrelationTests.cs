using LanmeRix.Correlation;

namespace SysDiag.Tests;

public class CorrelationTests
{
    private static readonly DateTime Now = new(2025, 3, 14, 12, 0, 0);

    [Fact]
    public void TimelineCompletesWithWarningsWhenWindowsSourcesAreMissing()
    {
        var timeline = new ProblemCorrelationTimeline();

        Assert.Contains(timeline.Warnings, warning => warning.StartsWith("System event log: PlatformNotSupportedException"));
        Assert.Contains(timeline.Warnings, warning => warning.StartsWith("Reliability Monitor: "));
        Assert.Contains(timeline.Warnings, warning => warning.StartsWith("Windows Update history: "));
        Assert.Contains(timeline.Warnings, warning => warning.StartsWith("Current storage health: "));
        Assert.Contains(timeline.Warnings, warning => warning.StartsWith("Current PCIe / device state: "));
        Assert.Empty(timeline.Items);
        Assert.Empty(timeline.Insights);
    }

    [Theory]
    [InlineData("disk errors before a crash dump", "Crash dump points to storage", 4)]
    [InlineData("failed update then rollback", "Multiple sources agree: Windows Update failure for KB5034441", 2)]
    [InlineData("repeated application crash", "Best current lead: repeated application crash pattern", 2)]
    [InlineData("active storage problem before failures", "Best current lead: storage instability with follow-on failures", 3)]
    [InlineData("driver crash dump after a driver install", "Crash dump points to a driver", 2)]
    public void LeadInsightNamesTheStrongestPattern(string scenario, string leadTitle, int leadSteps)
    {
        var timeline = new ProblemCorrelationTimeline(Scenario(scenario), Now);

        Assert.Equal(leadTitle, timeline.Insights[0].Title);
        Assert.Equal(leadSteps, timeline.Insights[0].EvidenceSteps.Count);
    }

    [Theory]
    [InlineData("lone install")]
    [InlineData("lone update")]
    [InlineData("own crashes")]
    public void HarmlessOrSelfCausedItemsYieldNoInsight(string scenario)
    {
        Assert.Empty(new ProblemCorrelationTimeline(Scenario(scenario), Now).Insights);
    }

    private static CorrelationTimelineItem[] Scenario(string name) => name switch
    {
        "disk errors before a crash dump" =>
        [
            Item(-95, "Storage", "Error", "Storage warning: disk event 153", "The IO operation at logical block address 0x2a1 for Disk 0 was retried.", "System", "disk event 153"),
            Item(-60, "Storage", "Error", "Storage warning: disk event 153", "The IO operation at logical block address 0x3f7 for Disk 0 was retried.", "System", "disk event 153"),
            Item(-20, "Storage", "Error", "Storage warning: file-system problem", "A corruption was discovered in the file system structure on volume C:.", "System", "Ntfs event 55"),
            Item(0, "Crash dump", "Critical", "Blue screen crash dump: KERNEL_DATA_INPAGE_ERROR (0x7A)", "Bugcheck 0x7A (KERNEL_DATA_INPAGE_ERROR); no faulting module is named in the dump.", "Crash dumps", "Crash dump 0x7A")
        ],
        "failed update then rollback" =>
        [
            Item(-50, "Windows Update", "Error", "Windows Update failed: 2024-01 Security Update for Windows (KB5034441)", "Install result: Failed (0x80070643).", "Windows Update history", "Windows Update history: Install Failed (0x80070643)"),
            Item(-20, "Windows Update", "Warning", "Windows Update: KB5034441", "The update could not be completed and the changes were rolled back after the restart.", "Setup", "Microsoft-Windows-Servicing event 4")
        ],
        "repeated application crash" =>
        [
            Item(-3 * 24 * 60, "Application crash", "Error", "Application crash: contoso.exe", "Faulting file: contoso.dll. Code: 0xc0000005.", "Application", "Application Error event 1000"),
            Item(-26 * 60, "Application crash", "Error", "Application crash: contoso.exe", "Faulting file: contoso.dll. Code: 0xc0000005.", "Application", "Application Error event 1000"),
            Item(-30, "Application crash", "Error", "Application crash: contoso.exe", "Faulting file: contoso.dll. Code: 0xc0000005.", "Application", "Application Error event 1000"),
            Item(-6 * 60, "Install / uninstall", "Info", "Install completed: Fabrikam Viewer", "Product: Fabrikam Viewer -- Installation completed successfully.", "Application", "MsiInstaller event 11707")
        ],
        "active storage problem before failures" =>
        [
            Item(0, "Storage", "Critical", "Current storage issue: Samsung SSD 980 reports Warning.", "Back up important data.", "Storage health", "Observed during scan: Disk health (MSFT_PhysicalDisk)"),
            Item(-180, "Storage", "Error", "Storage warning: disk event 153", "The IO operation was retried.", "System", "disk event 153"),
            Item(-170, "Application crash", "Error", "Application crash: contoso.exe", "Code: 0xc0000006.", "Application", "Application Error event 1000"),
            Item(-155, "Service failure", "Error", "Service failed: Windows Search", "The Windows Search service terminated unexpectedly.", "System", "Service Control Manager event 7031")
        ],
        "driver crash dump after a driver install" =>
        [
            Item(-120, "Device / driver", "Warning", "Driver installed: Contoso Audio", "Driver management concluded the process to install driver contoso.inf.", "System", "UserPnp event 20001"),
            Item(0, "Crash dump", "Critical", "Blue screen crash dump: SYSTEM_SERVICE_EXCEPTION (0x3B)", "Bugcheck 0x3B; faulting module: contoso.sys; first parameter 0xC0000005.", "Crash dumps", "Crash dump 0x3B")
        ],
        "lone install" => [Item(-60, "Install / uninstall", "Info", "Install completed: Fabrikam Viewer", "Product: Fabrikam Viewer -- Installation completed successfully.", "Application", "MsiInstaller event 11707")],
        "lone update" => [Item(-60, "Windows Update", "Info", "Windows Update: KB2267602", "Install result: Succeeded.", "Windows Update history", "Windows Update history: Install Succeeded")],
        "own crashes" =>
        [
            Item(-90, "Application crash", "Error", "Application crash: SysDiag.exe", "Code: 0xe0434352.", "Application", "Application Error event 1000"),
            Item(-30, "Application crash", "Error", "Application crash: SysDiag.exe", "Code: 0xe0434352.", "Application", "Application Error event 1000")
        ],
        _ => throw new ArgumentOutOfRangeException(nameof(name))
    };

    private static CorrelationTimelineItem Item(int minutes, string category, string severity, string title, string detail, string source, string evidence) =>
        new(Now.AddMinutes(minutes), category, severity, title, detail, source, evidence, string.Empty);
}
