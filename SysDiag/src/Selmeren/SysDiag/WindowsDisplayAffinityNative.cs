using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace Selmeren.SysDiag;

/// <summary>
/// Keeps SysDiag windows out of screen captures and recordings (SetWindowDisplayAffinity).
/// </summary>
internal static class WindowsDisplayAffinityNative
{
    private const uint WdaExcludeFromCapture = 0x00000011;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetWindowDisplayAffinity(nint windowHandle, uint affinity);

    public static bool TryExcludeVictorMonitorFromCapture(Window window)
    {
        try
        {
            var windowHandle = WindowNative.GetWindowHandle(window);
            return windowHandle != 0 && SetWindowDisplayAffinity(windowHandle, WdaExcludeFromCapture);
        }
        catch (Exception ex)
        {
            App.LogException("WindowsDisplayAffinityNative.TryExcludeVictorMonitorFromCapture", ex);
            return false;
        }
    }
}

/// <summary>
/// Re-applies the capture exclusion once the window has been configured (resizing or re-creating the
/// native window can drop the display affinity).
/// </summary>
internal static class VisualCaptureProtection
{
    public static bool Reapply(Window window)
    {
        return WindowsDisplayAffinityNative.TryExcludeVictorMonitorFromCapture(window);
    }
}
