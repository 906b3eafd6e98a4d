using LanmeRix.Repair;

namespace SysDiag.Tests;

public class RepairTests
{
    [Fact]
    public async Task UnknownActionIsRefused()
    {
        var runner = new RepairActionRunner();

        Assert.Throws<ArgumentException>(() => runner.GetAction("format-system-drive"));
        await Assert.ThrowsAsync<ArgumentException>(() => runner.RunAsync("format-system-drive", null));
    }

    [Fact]
    public void EveryCataloguedActionMapsToACommand()
    {
        var runner = new RepairActionRunner();
        foreach (var action in RepairActionCatalog.All)
        {
            Assert.Same(action, runner.GetAction(action.Id));
            Assert.NotEmpty(RepairActionRunner.BuildCommands(action.Id, @"D:\Drivers"));
        }
    }

    [Theory]
    [InlineData("dism-restorehealth", "dism.exe", "/Online /Cleanup-Image /RestoreHealth")]
    [InlineData("sfc-verifyonly", "sfc.exe", "/verifyonly")]
    [InlineData("driver-export-all", "pnputil.exe", "/export-driver * \"D:\\Drivers\"")]
    [InlineData("wmi-salvage", "winmgmt.exe", "/salvagerepository")]
    [InlineData("restore-point-create", "powershell.exe", "Checkpoint-Computer")]
    public void ActionRunsTheToolItNames(string actionId, string fileName, string arguments)
    {
        var command = RepairActionRunner.BuildCommands(actionId, @"D:\Drivers\")[0];

        Assert.Equal(fileName, command.FileName);
        Assert.Contains(arguments, command.Display);
    }
}
