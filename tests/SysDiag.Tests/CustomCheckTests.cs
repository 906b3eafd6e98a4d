using LanmeRix.Plugins;

namespace SysDiag.Tests;

public class CustomCheckTests
{
    [Fact]
    public async Task CustomCheckInASearchFolderIsFoundValidatedAndRun()
    {
        string folder = MakeCheck("echo", """{ "id": "echo", "name": "Echo check", "risk": "Safe", "requiresAdmin": false, COMMAND }""",
            "echo disk ok\necho one warning 1>&2\nexit 0\n");

        CustomCollectorPlugin plugin = new CustomCollectorPluginCatalog().Plugins.Single(found => found.Id == "echo");
        Assert.Equal(("Echo check", "Safe", false, folder), (plugin.Name, plugin.Risk, plugin.RequiresAdmin, plugin.FolderPath));
        Assert.False(CustomCollectorPluginValidation.HasBlockingIssue(plugin));

        CustomCollectorPluginResult result = await new CustomCollectorPluginRunner().RunAsync(plugin);

        Assert.Equal((true, 0), (result.Success, result.ExitCode));
        Assert.Equal("disk ok", result.StandardOutput.Trim());
        Assert.Equal("one warning", result.StandardError.Trim());
    }

    [Fact]
    public async Task CustomCheckPastItsTimeoutIsStopped()
    {
        MakeCheck("slow", """{ "id": "slow", "name": "Slow check", "risk": "Safe", "timeoutSeconds": 1, COMMAND }""", "sleep 30\n");
        CustomCollectorPlugin plugin = new CustomCollectorPluginCatalog().Plugins.Single(found => found.Id == "slow");

        CustomCollectorPluginResult result = await new CustomCollectorPluginRunner().RunAsync(plugin);

        Assert.False(result.Success);
        Assert.InRange(result.Duration.TotalSeconds, 1, 20);
        Assert.Contains("stopped after 1 seconds", result.StandardError);
    }

    [Theory]
    [InlineData("disabled", """{ "id": "disabled", "name": "Off", "enabled": false, "command": "true" }""", "disabled")]
    [InlineData("unnamed", """{ "id": "unnamed", "command": "true" }""", "missing name")]
    [InlineData("no-action", """{ "id": "no-action", "name": "Nothing to run" }""", "missing run action")]
    [InlineData("twin", """{ "id": "twin", "name": "Twin", "command": "true" }""", "duplicate check ID twin")]
    [InlineData("broken", """{ "id": "broken", "name": """, "unreadable definition")]
    public void CustomCheckWithASetupIssueIsBlocked(string id, string definition, string issue)
    {
        string folder = Path.Combine(CustomCollectorPluginCatalog.GetSearchFolders()[1], "blocked-" + id);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "check.json"), definition);
        if (id == "twin")
        {
            File.WriteAllText(Path.Combine(folder, "copy.json"), definition);
        }

        CustomCollectorPlugin plugin = new CustomCollectorPluginCatalog().Plugins.First(found => found.FolderPath == folder);

        Assert.True(CustomCollectorPluginValidation.HasBlockingIssue(plugin));
        Assert.StartsWith(issue, Assert.Single(CustomCollectorPluginValidation.BlockingIssues(plugin)));
    }

    // A check folder with its definition and a shell (or cmd) script the definition runs.
    private static string MakeCheck(string name, string definition, string script)
    {
        string folder = Path.Combine(CustomCollectorPluginCatalog.GetSearchFolders()[1], name);
        Directory.CreateDirectory(folder);
        string command = OperatingSystem.IsWindows()
            ? "\"command\": \"cmd.exe\", \"arguments\": \"/c check.cmd\""
            : "\"command\": \"/bin/sh\", \"arguments\": \"check.sh\"";
        File.WriteAllText(Path.Combine(folder, OperatingSystem.IsWindows() ? "check.cmd" : "check.sh"),
            OperatingSystem.IsWindows() ? script.Replace("sleep 30", "ping -n 30 127.0.0.1 >nul").Replace("exit 0", "exit /b 0").Replace("\n", "\r\n") : script);
        File.WriteAllText(Path.Combine(folder, "check.json"), definition.Replace("COMMAND", command));
        return folder;
    }
}
