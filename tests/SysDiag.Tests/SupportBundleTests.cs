using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using LanmeRix.Plugins;
using LanmeRix.Remote;
using Selmeren.SysDiag;
using SupportBundle;

namespace SysDiag.Tests;

[Collection("Licence")]
public class SupportBundleTests
{
    private static readonly string[] ExpectedSections =
    [
        "README.txt", "summary/system-summary.txt", "hardware/storage.csv", "hardware/deep-storage-health-summary.txt",
        "network/network-diagnostics.txt", "performance/performance-summary.txt", "timeline/correlation-insights.txt", "reliability/reliability-summary.txt", "system/event-log.csv",
        "custom-checks/custom-checks.csv", "custom-checks/search-folders.txt", "crash-dumps/crash-dump-summary.txt", "collection-warnings.txt"
    ];

    [Fact]
    public void BundleHoldsEverySectionOrAWarningForIt()
    {
        string checkFolder = Path.Combine(CustomCollectorPluginCatalog.GetSearchFolders()[1], "bundle-listed");
        Directory.CreateDirectory(checkFolder);
        File.WriteAllText(Path.Combine(checkFolder, "check.json"), """{ "id": "bundle-listed", "name": "Listed in the bundle", "risk": "Safe", "command": "true" }""");

        SupportBundleResult result = Export("default.zip", SupportBundlePrivacyOptions.Default);

        using var zip = ZipFile.OpenRead(result.FilePath);
        var names = zip.Entries.Select(entry => entry.FullName).ToList();
        Assert.Equal(names, result.Entries.Select(entry => entry.Name));
        var failed = result.Warnings.Select(warning => warning.Section).ToList();
        Assert.All(ExpectedSections, section => Assert.True(names.Contains(section) != failed.Contains(section), section));
        if (!OperatingSystem.IsWindows())
        {
            Assert.Equal(["system/event-log.csv"], failed);
            Assert.StartsWith("system/event-log.csv: PlatformNotSupportedException - ", Read(zip, "collection-warnings.txt"));
        }

        Assert.Contains("\"bundle-listed\",\"Listed in the bundle\",\"Safe\"", Read(zip, "custom-checks/custom-checks.csv"));
        RemoteSupportBundleInspection inspection = new RemoteDiagnosticsPackage().InspectSupportBundle(result.FilePath);
        Assert.Equal(failed, inspection.MissingEntries);
        Assert.StartsWith("SysDiag system summary", inspection.SystemSummary);
    }

    [Fact]
    public void SharingSafeBundleHoldsNoMachineNameUserNameOrIpAddress()
    {
        SupportBundleResult plainBundle = Export("plain.zip", SupportBundlePrivacyOptions.Default);
        string plain = AllText(plainBundle);
        string ipAddress = Regex.Matches(NetworkSection(plainBundle), @"\b\d{1,3}(\.\d{1,3}){3}\b").First(match => IPAddress.TryParse(match.Value, out _)).Value;
        string[] identities = [Environment.MachineName, Environment.UserName, ipAddress];
        Assert.All(identities, identity => Assert.Matches(Word(identity), plain));

        string safe = AllText(Export("safe.zip", SupportBundlePrivacyOptions.SharingSafe));

        Assert.All(identities, identity => Assert.DoesNotMatch(Word(identity), safe));
        Assert.Contains("Computer: [redacted computer]", safe);
    }

    private static SupportBundleResult Export(string fileName, SupportBundlePrivacyOptions options)
    {
        Assert.True(LicenseAcceptanceStore.TryLoadCurrentLicense(out _, out string fingerprint, out _));
        Assert.True(LicenseAcceptanceStore.TrySaveAcceptance(fingerprint, out _));
        Assert.True(LicenseAcceptanceStore.IsCurrentLicenseAccepted(out _));
        return new SupportBundleExporter().Create(Path.Combine(TestEnvironment.LocalData, "bundles", fileName), options);
    }

    private static string AllText(SupportBundleResult result)
    {
        using var zip = ZipFile.OpenRead(result.FilePath);
        return string.Join(Environment.NewLine, zip.Entries.Select(entry => entry.FullName + Environment.NewLine + Read(zip, entry.FullName)));
    }

    private static string NetworkSection(SupportBundleResult result)
    {
        using var zip = ZipFile.OpenRead(result.FilePath);
        return Read(zip, "network/network-diagnostics.txt");
    }

    private static string Read(ZipArchive zip, string entryName)
    {
        using var reader = new StreamReader(zip.GetEntry(entryName)!.Open());
        return reader.ReadToEnd();
    }

    private static string Word(string value) => @"(?<!\w)" + Regex.Escape(value) + @"(?!\w)";
}
