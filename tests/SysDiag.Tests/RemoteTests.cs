using System.IO.Compression;
using LanmeRix.Remote;

namespace SysDiag.Tests;

public class RemoteTests
{
    [Fact]
    public void CollectorPackageHoldsReadMeScriptsAndAppFiles()
    {
        string root = Path.Combine(TestEnvironment.LocalData, "remote-" + Guid.NewGuid().ToString("N"));
        string app = Path.Combine(root, "app");
        Directory.CreateDirectory(Path.Combine(app, "runtimes"));
        File.WriteAllText(Path.Combine(app, "SysDiag.exe"), "exe");
        File.WriteAllText(Path.Combine(app, "runtimes", "native.dll"), "dll");

        var result = new RemoteDiagnosticsPackage().CreateCollectorPackage(Path.Combine(root, "out", "package.zip"), app);

        using var archive = ZipFile.OpenRead(result.FilePath);
        Assert.Equal(
            ["Collect-SysDiag.cmd", "Collect-SysDiag.ps1", "README-remote-collection.txt", "SysDiag/SysDiag.exe", "SysDiag/runtimes/native.dll"],
            archive.Entries.Select(entry => entry.FullName).Order(StringComparer.Ordinal));
        Assert.Equal(5, result.Entries.Count);
        Assert.Equal(new FileInfo(result.FilePath).Length, result.SizeBytes);
        using var script = new StreamReader(archive.GetEntry("Collect-SysDiag.ps1")!.Open());
        Assert.Contains("--export-support-bundle", script.ReadToEnd());
    }

    [Fact]
    public void InspectionListsSectionsAndNamesMissingEntries()
    {
        string path = Path.Combine(TestEnvironment.LocalData, "bundle-" + Guid.NewGuid().ToString("N") + ".zip");
        using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            archive.CreateEntry("summary/");
            foreach (var (name, text) in new[] { ("README.txt", "readme"), ("summary/system-summary.txt", "Computer: TEST\nOS: Windows 11") })
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(text);
            }
        }

        var inspection = new RemoteDiagnosticsPackage().InspectSupportBundle(path);

        Assert.Equal(["README.txt", "summary/system-summary.txt"], inspection.Sections.Select(section => section.Name));
        Assert.Equal(2, inspection.SectionCount);
        Assert.Equal(9, inspection.MissingEntries.Count);
        Assert.Contains("hardware/storage.csv", inspection.MissingEntries);
        Assert.DoesNotContain("README.txt", inspection.MissingEntries);
        Assert.StartsWith("Computer: TEST", inspection.SystemSummary);
    }

    [Fact]
    public void FileThatIsNotAZipIsReportedNotThrown()
    {
        string path = Path.Combine(TestEnvironment.LocalData, "not-a-bundle-" + Guid.NewGuid().ToString("N") + ".zip");
        File.WriteAllText(path, "plain text");

        var inspection = new RemoteDiagnosticsPackage().InspectSupportBundle(path);

        Assert.Equal(0, inspection.SectionCount);
        Assert.Equal(11, inspection.MissingEntries.Count);
        Assert.Contains("not a readable ZIP", inspection.Warnings);
    }
}
