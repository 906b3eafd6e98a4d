using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
namespace Selmeren.SysDiag;
using Hardware;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Controls;
using WinRT;
using WinRT.Interop;
using Windows.Graphics;
using SysDiag;

public sealed partial class TemperatureOverlayWindow : Window
{
    public TemperatureOverlayWindow()
    {
        InitializeComponent();
        AppWindow.Resize(new SizeInt32(320, 220));
        if (AppWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.IsAlwaysOnTop = true;
        }
    }

    public void ApplyTemperatures(TemperatureSnapshot snapshot)
    {
        var cpu = snapshot.CpuTelemetry.FirstOrDefault();
        CpuTemperatureText.Text = "CPU " + MainWindow.FormatLiveTemperature(cpu?.TemperatureCelsius);
        CpuClockText.Text = "Clock " + MainWindow.FormatLiveClock(cpu?.DisplayClockMhz) + " | Load " + MainWindow.FormatLivePercent(cpu?.LoadPercent);

        GpuItemsPanel.Children.Clear();
        foreach (var gpu in snapshot.GpuReadings)
        {
            GpuItemsPanel.Children.Add(new TextBlock
            {
                Text = $"{gpu.Name}: {MainWindow.FormatLiveTemperature(gpu.CoreCelsius)} | Hotspot {MainWindow.FormatLiveTemperature(gpu.HotSpotCelsius)} | Load {MainWindow.FormatLivePercent(gpu.LoadPercent)}",
                TextWrapping = TextWrapping.Wrap
            });
        }

        UpdatedText.Text = $"Updated {snapshot.Timestamp:HH:mm:ss}";
    }
}
