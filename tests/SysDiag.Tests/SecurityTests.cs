using LanmeRix.Repair;
using SecurityPosture;

namespace SysDiag.Tests;

public class SecurityTests
{
    [Theory]
    [InlineData("security-defender-signatures", "MpCmdRun.exe", "-SignatureUpdate", false)]
    [InlineData("security-firewall-enable-all", "netsh.exe", "advfirewall set allprofiles state on", false)]
    [InlineData("security-firewall-reset", "netsh.exe", "advfirewall reset", true)]
    public void SecurityActionRunsTheToolItNames(string actionId, string fileName, string arguments, bool highRisk)
    {
        var action = new SecurityActionRunner().GetAction(actionId);
        var command = Assert.Single(RepairActionRunner.BuildCommands(action.Id, null));

        Assert.EndsWith(fileName, command.FileName);
        Assert.Equal(arguments, command.Arguments);
        Assert.Equal(highRisk, action.HighRiskConfirmation);
    }

    [Theory]
    [InlineData("format-system-drive")]
    [InlineData("dism-restorehealth")]
    public async Task UnknownOrNonSecurityActionIsRefused(string actionId)
    {
        var runner = new SecurityActionRunner();

        Assert.Throws<ArgumentException>(() => runner.GetAction(actionId));
        await Assert.ThrowsAsync<ArgumentException>(() => runner.RunAsync(actionId));
    }
}
