using LanmeRix;

namespace SysDiag.Tests;

public class EventLogTests
{
    private static readonly DateTime Start = new(2024, 5, 6, 8, 0, 0);

    private static readonly EventLogs Logs = new(
    [
        new(7, "Error", "disk", Start.AddMinutes(30), "System", "The device \\Device\\Harddisk0 has a bad block."),
        new(41, "Critical", "Microsoft-Windows-Kernel-Power", Start.AddMinutes(20), "System", "The system has rebooted without cleanly shutting down first."),
        new(7, "Error", "disk", Start.AddMinutes(10), "System", "The device \\Device\\Harddisk1 has a bad block."),
        new(1000, "Error", "Application Error", Start.AddMinutes(5), "Application", "Faulting application name: app.exe"),
        new(10016, "Warning", "DistributedCOM", Start, "System", "The application-specific permission settings do not grant Local Activation permission.")
    ]);

    [Theory]
    [InlineData("All", "All", "", new[] { 7, 41, 7, 1000, 10016 })]
    [InlineData("Application", "All", "", new[] { 1000 })]
    [InlineData("System", "Error", "", new[] { 7, 7 })]
    [InlineData("All", "All", "bad block", new[] { 7, 7 })]
    [InlineData("All", "All", "distributedcom", new[] { 10016 })]
    [InlineData("All", "Warning", "41", new int[0])]
    public void EventsAreFilteredByLogLevelAndSearchText(string logName, string level, string search, int[] ids)
    {
        Assert.Equal(ids, Logs.Filter(logName, level, search).Select(record => record.Id));
    }

    [Fact]
    public void RepeatedEventsBecomeOneGroupWithFirstAndLastSeen()
    {
        var groups = EvidenceGroup<EventLogRecordInfo>.Group(
            Logs.Events,
            record => (record.Level, record.Provider, record.LogName, record.Id.ToString()),
            record => record.TimeCreated,
            record => record.Message);

        Assert.Equal(["7", "41", "1000", "10016"], groups.Select(group => group.EventKey));
        var disk = groups[0];
        Assert.Equal((2, Start.AddMinutes(10), Start.AddMinutes(30)), (disk.Count, disk.FirstSeen, disk.LastSeen));
        Assert.Contains("Harddisk0", disk.LatestMessage);
        Assert.Same(Logs.Events[0], disk.Latest);
    }
}
