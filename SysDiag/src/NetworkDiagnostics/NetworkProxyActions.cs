/*
 * Edits the current user's proxy values under the Internet Settings registry key and reports each
 * change as a NetworkProxyActionResult with a success flag, a title and a message. Every public
 * action follows the same path: it opens the key through OpenInternetSettingsForWrite, writes or
 * deletes values, and then calls NotifySettingsChanged. The registry writes must come before that
 * call, so that the notification announces values that are already stored.
 */
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace NetworkDiagnostics;

public static class NetworkProxyActions
{
    /// <summary>
    /// Relative to HKEY_CURRENT_USER, so these actions change only the signed-in user's settings
    /// and leave machine-wide proxy settings alone.
    /// </summary>
    private const string InternetSettingsPath = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
    private const int InternetOptionRefresh = 37;
    private const int InternetOptionSettingsChanged = 39;

    /// <summary>
    /// Called with a null handle and no buffer, so the option names a global WinINet notification
    /// and carries no data.
    /// </summary>
    [DllImport("wininet.dll", SetLastError = true)]
    private static extern bool InternetSetOption(IntPtr internet, int option, IntPtr buffer, int bufferLength);

    public static NetworkProxyActionResult SaveManualProxy(string proxyServer)
    {
        // Blank or whitespace-only input returns a failure result before the registry is opened.
        // There is no format check, so any other non-blank text is stored as given.
        if (string.IsNullOrWhiteSpace(proxyServer))
        {
            return new NetworkProxyActionResult(
                false,
                "Save manual proxy",
                "Enter a proxy server first. Example: proxy.example.com:8080 or http=proxy:8080;https=proxy:8080");
        }

        using var key = OpenInternetSettingsForWrite();
        // The value is trimmed before it is stored, so " proxy:8080 " is saved as "proxy:8080".
        key.SetValue("ProxyServer", proxyServer.Trim(), RegistryValueKind.String);
        key.SetValue("ProxyEnable", 1, RegistryValueKind.DWord);
        NotifySettingsChanged();

        return new NetworkProxyActionResult(
            true,
            "Manual proxy enabled",
            "The current user proxy was saved and enabled.");
    }

    public static NetworkProxyActionResult DisableManualProxy()
    {
        using var key = OpenInternetSettingsForWrite();
        key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
        NotifySettingsChanged();

        return new NetworkProxyActionResult(
            true,
            "Manual proxy disabled",
            "The current user manual proxy was disabled. The saved server value was kept so it can be enabled again later.");
    }

    public static NetworkProxyActionResult SetAutoDetect(bool enabled)
    {
        using var key = OpenInternetSettingsForWrite();
        key.SetValue("AutoDetect", enabled ? 1 : 0, RegistryValueKind.DWord);
        NotifySettingsChanged();

        return new NetworkProxyActionResult(
            true,
            enabled ? "Proxy auto-detect enabled" : "Proxy auto-detect disabled",
            enabled
                ? "Windows will try automatic proxy discovery for the current user."
                : "Windows automatic proxy discovery was disabled for the current user.");
    }

    public static NetworkProxyActionResult ClearUserProxySettings()
    {
        using var key = OpenInternetSettingsForWrite();
        // AutoConfigURL, the PAC address, is deleted further down rather than switched off by a
        // flag, so it cannot be turned back on without being entered again.
        key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
        key.SetValue("AutoDetect", 0, RegistryValueKind.DWord);
        // With throwOnMissingValue set to false, an absent value is skipped, so clearing settings
        // that are already cleared does not throw.
        key.DeleteValue("ProxyServer", false);
        key.DeleteValue("AutoConfigURL", false);
        NotifySettingsChanged();

        return new NetworkProxyActionResult(
            true,
            "User proxy settings cleared",
            "Manual proxy, PAC URL, and automatic proxy discovery were cleared for the current user.");
    }

    private static RegistryKey OpenInternetSettingsForWrite()
    {
        // CreateSubKey opens the key if it exists and creates it if not. A null result becomes an
        // InvalidOperationException, which the public actions do not catch, so callers get an
        // exception rather than a failure result.
        return Registry.CurrentUser.CreateSubKey(InternetSettingsPath, writable: true)
            ?? throw new InvalidOperationException("Could not open the current user Internet Settings registry key.");
    }

    /// <summary>
    /// This is public, so other code can broadcast after its own edits. The settings-changed notice
    /// is sent before the refresh.
    /// </summary>
    public static void NotifySettingsChanged()
    {
        InternetSetOption(IntPtr.Zero, InternetOptionSettingsChanged, IntPtr.Zero, 0);
        InternetSetOption(IntPtr.Zero, InternetOptionRefresh, IntPtr.Zero, 0);
    }
}
