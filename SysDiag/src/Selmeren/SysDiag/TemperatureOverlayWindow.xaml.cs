/*
 * Shows a small window that stays on top and displays the latest temperature snapshot. The
 * constructor sizes it to 320 by 220 through KeepOnTop, and each ApplyTemperatures call rewrites
 * the CPU lines and rebuilds the GPU list from the given snapshot.
 */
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
        KeepOnTop(this, new SizeInt32(320, 220));
    }

    // Overlays stay above games and full-screen apps.
    internal static void KeepOnTop(Window window, SizeInt32 size)
    {
        window.AppWindow.Resize(size);
        // Only an OverlappedPresenter offers IsAlwaysOnTop, so a window with any other presenter
        // is resized but not pinned.
        if (window.AppWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.IsAlwaysOnTop = true;
        }
    }

    public void ApplyTemperatures(TemperatureSnapshot snapshot)
    {
        // Only the first CPU entry is shown; with no entries, cpu is null and each formatter
        // receives null.
        var cpu = snapshot.CpuTelemetry.FirstOrDefault();
        CpuTemperatureText.Text = "CPU " + MainWindow.FormatLiveTemperature(cpu?.TemperatureCelsius);
        CpuClockText.Text = "Clock " + MainWindow.FormatLiveClock(cpu?.DisplayClockMhz) + " | Load " + MainWindow.FormatLivePercent(cpu?.LoadPercent);

        // The panel is cleared first so that repeated updates replace the GPU lines instead of
        // adding more.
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
