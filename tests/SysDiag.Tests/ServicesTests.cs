using Services;

namespace SysDiag.Tests;

public class ServicesTests
{
    [Fact]
    public void DisplayNameAndLogOnChangesBecomeWin32ServiceChangeArguments()
    {
        Assert.Equal(
            new Dictionary<string, object?> { ["DisplayName"] = "Print Spooler (lab)" },
            ServiceGeneralConfiguration.DisplayNameArguments("Print Spooler (lab)"));
        Assert.Equal(
            new Dictionary<string, object?> { ["StartName"] = "LocalSystem", ["StartPassword"] = "", ["DesktopInteract"] = true },
            ServiceLogonConfiguration.ChangeArguments(new ServiceLogonSettings("Spooler", true, "", "", true, true)));
        Assert.Equal(
            new Dictionary<string, object?> { ["StartPassword"] = "pw", ["DesktopInteract"] = false, ["StartName"] = @".\svc-print" },
            ServiceLogonConfiguration.ChangeArguments(new ServiceLogonSettings("Spooler", false, @" .\svc-print ", "pw", false, true)));
        Assert.False(ServiceLogonConfiguration.ChangeArguments(new ServiceLogonSettings("Spooler", false, @".\svc-print", "new", false, false)).ContainsKey("StartName"));
    }

    [Theory]
    [InlineData("Description", @"\\PC01 description Spooler Queues print jobs")]
    [InlineData("Automatic (Delayed Start)", "config Spooler start= delayed-auto")]
    [InlineData("Manual", "config Spooler start= demand")]
    [InlineData("Recovery", @"failure Spooler reset= 86400 actions= restart/120000/run/0//0 command= C:\Tools\fix.cmd")]
    public void DescriptionStartupAndRecoveryChangesBecomeScCommandLines(string change, string expected)
    {
        IReadOnlyList<string>? command = change switch
        {
            "Description" => ServiceGeneralConfiguration.DescriptionCommand(new ServiceTarget(@"\\PC01"), "Spooler", " Queues print jobs "),
            "Recovery" => ServiceRecoveryConfiguration.FailureCommand(ServiceTarget.Local, new ServiceRecoverySettings(
                "Spooler", ServiceRecoveryAction.RestartService, ServiceRecoveryAction.RunProgram, ServiceRecoveryAction.TakeNoAction, 1, 2, @"C:\Tools\fix.cmd")),
            _ => ServiceStartupConfiguration.StartModeCommand(ServiceTarget.Local, "Spooler", change)
        };

        Assert.Equal(expected, string.Join(" ", command!));
    }

    [Theory]
    [InlineData("DisplayName", "The display name cannot be empty.")]
    [InlineData("StartupType", "Startup type must be Automatic (Delayed Start), Automatic, Manual or Disabled.")]
    [InlineData("AccountMissing", "Enter the account that should run the service.")]
    [InlineData("DesktopWithAccount", "Only the Local System account can interact with the desktop.")]
    [InlineData("RunWithoutProgram", "Choose the program to run when a recovery action is Run a program.")]
    public void InvalidChangesAreRefusedBeforeWindowsIsAsked(string change, string expectedMessage)
    {
        var target = ServiceTarget.Local;
        var result = change switch
        {
            "DisplayName" => new ServiceGeneralConfiguration(target).ChangeDisplayName("Spooler", "  "),
            "StartupType" => new ServiceStartupConfiguration(target).ChangeStartMode("Spooler", "Sometimes"),
            "AccountMissing" => new ServiceLogonConfiguration(target).Apply(new ServiceLogonSettings("Spooler", false, " ", "", false, true)),
            "DesktopWithAccount" => new ServiceLogonConfiguration(target).Apply(new ServiceLogonSettings("Spooler", false, @".\svc-print", "pw", true, true)),
            _ => new ServiceRecoveryConfiguration(target).Apply(new ServiceRecoverySettings(
                "Spooler", ServiceRecoveryAction.RunProgram, ServiceRecoveryAction.TakeNoAction, ServiceRecoveryAction.TakeNoAction, 1, 1, ""))
        };

        Assert.False(result.Success);
        Assert.Equal(21u, result.ReturnCode);
        Assert.Equal(expectedMessage, result.Message);
    }
}
