using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SysDiag.Tests;

public class MainWindowViewTests
{
    private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

    [Fact]
    public void ViewConnectionIdsAndNamesMatchTheGeneratedConnect()
    {
        string folder = Path.Combine(FindRepositoryRoot(), "001_LanmeRix", "src", "Selmeren", "SysDiag");
        string connect = File.ReadAllText(Path.Combine(folder, "MainWindow.4.xaml.cs"));
        var expected = Regex.Matches(connect, @"case (\d+):\s*\{\s*(?:this\.(\w+)|global::[\w.]+ element\d+) = ")
            .ToDictionary(match => match.Groups[1].Value, match => match.Groups[2].Value);

        var view = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "MainWindow.xaml"));
        var actual = view.Descendants()
            .Where(element => element.Attribute(Xaml + "ConnectionId") is not null)
            .ToDictionary(element => element.Attribute(Xaml + "ConnectionId")!.Value, element => element.Attribute(Xaml + "Name")?.Value ?? "");

        Assert.Equal(813, expected.Count);
        Assert.Equal(expected.OrderBy(pair => int.Parse(pair.Key)), actual.OrderBy(pair => int.Parse(pair.Key)));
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
