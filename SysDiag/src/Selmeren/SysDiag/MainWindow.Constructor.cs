using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using LanmeRix;
using Vortice.DXGI;
using Windows.ApplicationModel.DataTransfer;
using Windows.Security.Cryptography;
using Windows.Security.Credentials.UI;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.System.RemoteSystems;
using Windows.UI.Core;
using WinRT.Interop;
using Windows.Graphics;

namespace Selmeren.SysDiag;

/// <summary>
/// Main SysDiag desktop window.
/// </summary>
public sealed partial class MainWindow : Window
{
    public MainWindow()
    {
        WindowsDisplayAffinityNative.TryExcludeVictorMonitorFromCapture(this);
        DiagnosticsCommandBar.SetDataSource(new DiagnosticsToolbarDataSource());
        InitializeComponent();
        gpuLoadTracker.ResetWithCeiling(GpuPerformanceSnapshot.LoadCeilingPercent);
        ApplyAssistantLaunchArgument();
        ConfigureWindow();
        VisualCaptureProtection.Reapply(this);
    }
}
