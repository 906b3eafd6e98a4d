using LanmeRix.Performance;
using Microsoft.UI.Xaml;
using Windows.Graphics;

namespace Selmeren.SysDiag;

/// <summary>
/// Small always-on-top window that keeps the current bottleneck visible over a game or full-screen app.
/// </summary>
public sealed partial class PerformanceOverlayWindow : Window
{
    public PerformanceOverlayWindow()
    {
        InitializeComponent();
        TemperatureOverlayWindow.KeepOnTop(this, new SizeInt32(340, 260));
    }

    public void ApplyPerformance(PerformanceDiagnosticsInfo info)
    {
        OverallText.Text = info.OverallStatus;
        CpuText.Text = MainWindow.DescribePerformanceCpu(info);
        MemoryText.Text = MainWindow.DescribePerformanceMemory(info);
        DiskText.Text = MainWindow.DescribePerformanceDisk(info);
        NetworkText.Text = MainWindow.DescribePerformanceNetwork(info);
        PacketLossText.Text = info.PacketLossPercent is null
            ? "Packet loss not measured"
            : $"{info.PacketLossPercent:0.#}% packet loss, {info.Ping!.AverageRoundtripMilliseconds} ms";
        GpuText.Text = MainWindow.DescribePerformanceGpu(info);
        UpdatedText.Text = $"Updated {info.CollectedAt:HH:mm:ss}";
    }
}
