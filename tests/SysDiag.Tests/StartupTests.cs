using LanmeRix.Startup;
using Selmeren.SysDiag;

namespace SysDiag.Tests;

public class StartupTests
{
    [Theory]
    [InlineData("Registry", true)]
    [InlineData("Folder", true)]
    [InlineData("Task", true)]
    [InlineData("Service", false)]
    [InlineData("Boot driver", false)]
    public void OnlyRunKeyFolderAndTaskEntriesCanBeToggled(string category, bool expected)
    {
        Assert.Equal(expected, StartupEntryController.CanSetEnabled(new StartupEntryInfo(category, "Item", "Somewhere", "item.exe", true)));
    }

    [Theory]
    [InlineData("Service", "Services", "Services page")]
    [InlineData("Registry", @"HKU\.DEFAULT\Software\Microsoft\Windows\CurrentVersion\Run", "could not be mapped")]
    public void SetEnabledRefusesEntriesItCannotChange(string category, string location, string reason)
    {
        var result = StartupEntryController.SetEnabled(new StartupEntryInfo(category, "Item", location, "item.exe", true), false);

        Assert.False(result.Success);
        Assert.Equal("Disable", result.Operation);
        Assert.Contains(reason, result.Message);
    }

    [Fact]
    public void OnlyACommandFileThatIsNotFoundCountsAsMissing()
    {
        string folder = Directory.CreateTempSubdirectory("sysdiag-path-").FullName;
        File.WriteAllText(Path.Combine(folder, "sysdiag-tool.exe"), "");
        string? path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
        try
        {
            Assert.False(IsMissing(""));
            Assert.False(IsMissing("sysdiag-tool.exe /background"));
            Assert.False(IsMissing("\"sysdiag-tool.exe\" /background"));
            Assert.False(IsMissing("sysdiag-tool /background"));
            Assert.True(IsMissing(Path.Combine(folder, "removed.exe") + " /background"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }

        static bool IsMissing(string command) => MainWindow.IsStartupFileMissing(MainWindow.ResolveStartupExecutablePath(command));
    }
}
