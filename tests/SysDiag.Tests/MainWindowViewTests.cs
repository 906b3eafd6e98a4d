using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Selmeren.SysDiag;

namespace SysDiag.Tests;

public class MainWindowViewTests
{
    private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

    [Fact]
    public void ViewConnectionIdsAndNamesMatchTheGeneratedConnect()
    {
        string folder = Path.Combine(FindRepositoryRoot(), "SysDiag", "src", "Selmeren", "SysDiag");
        string connect = File.ReadAllText(Path.Combine(folder, "MainWindow.g.cs"));
        var expected = Regex.Matches(connect, @"case (\d+):\s*\{\s*(?:this\.(\w+)|global::[\w.]+ element\d+) = ")
            .ToDictionary(match => match.Groups[1].Value, match => match.Groups[2].Value);

        var view = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "MainWindow.xaml"));
        var actual = view.Descendants()
            .Where(element => element.Attribute(Xaml + "ConnectionId") is not null)
            .ToDictionary(element => element.Attribute(Xaml + "ConnectionId")!.Value, element => element.Attribute(Xaml + "Name")?.Value ?? "");

        Assert.Equal(813, expected.Count);
        Assert.Equal(expected.OrderBy(pair => int.Parse(pair.Key)), actual.OrderBy(pair => int.Parse(pair.Key)));
    }

    [Fact]
    public void LiveRowTemplatesBindToThePropertiesThatUpdateFromAnnounces()
    {
        var telemetry = new MainWindow.LiveTelemetryRow("a", "a", "a", "a", "a", null!);
        var telemetryUpdate = new MainWindow.LiveTelemetryRow("b", "b", "b", "b", "b", null!);
        telemetryUpdate.UpdateGpuDetails("b", "b", "b", "b", "b", "b", "b", "b", "b");
        var core = new MainWindow.CpuCoreFrequencyRow("a", "a", "a", null!);
        var disk = new MainWindow.DiskRow("k", "a", "a", "a", "a", "a", "a", "a", "a", "a", "a", "a", "a", null!, null!, null!);
        var telemetryAnnounced = Announced(telemetry, () => telemetry.UpdateFrom(telemetryUpdate));
        var announcedByList = new Dictionary<string, HashSet<string>>
        {
            ["LiveGpuTelemetryList"] = telemetryAnnounced,
            ["LiveCpuTelemetryList"] = telemetryAnnounced,
            ["GpuLiveTelemetryList"] = telemetryAnnounced,
            ["CpuCoreFrequencyList"] = Announced(core, () => core.UpdateFrom(new MainWindow.CpuCoreFrequencyRow("b", "b", "b", null!))),
            ["DiskList"] = Announced(disk, () => disk.UpdateFrom(new MainWindow.DiskRow("k", "b", "b", "b", "b", "b", "b", "b", "b", "b", "b", "b", "b", null!, null!, null!))),
        };

        var view = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "MainWindow.xaml"));
        foreach (var (list, announced) in announcedByList)
        {
            var paths = view.Descendants().Single(element => element.Attribute(Xaml + "Name")?.Value == list).Descendants()
                .SelectMany(element => element.Attributes())
                .Select(attribute => Regex.Match(attribute.Value, @"^\{Binding ?(\w*)\}$"))
                .Where(match => match.Success)
                .Select(match => match.Groups[1].Value)
                .ToList();

            Assert.NotEmpty(paths);
            Assert.All(paths, path => Assert.Contains(path, announced));
        }
    }

    private static HashSet<string> Announced(INotifyPropertyChanged row, Action update)
    {
        var names = new HashSet<string>();
        row.PropertyChanged += (_, e) => names.Add(e.PropertyName!);
        update();
        return names;
    }

    private static string FindRepositoryRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (directory is not null && !File.Exists(Path.Combine(directory.FullName, "SysDiag.sln")))
        {
            directory = directory.Parent;
        }

        return directory?.FullName ?? throw new DirectoryNotFoundException("SysDiag.sln was not found above " + AppContext.BaseDirectory);
    }
}
