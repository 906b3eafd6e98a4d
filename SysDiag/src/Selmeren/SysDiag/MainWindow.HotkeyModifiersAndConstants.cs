/*
 * Declares the bit-flag modifier set used for global hotkeys, together with a few window-wide
 * constants.
 */
using System;
using System.Buffers.Binary;
using System.Diagnostics.Eventing.Reader;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Windowing;
using Microsoft.Win32;
using NetworkDiagnostics;
using LanmeRix;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel.Background;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Ocr;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Each member is a separate bit, so modifiers combine with bitwise OR. For example, Control |
    /// Shift gives 0x0006, and HasFlag tests for one key.
    /// </summary>
    [Flags]
    private enum GlobalHotkeyModifiers : uint
    {
        Alt = 0x0001,
        Control = 0x0002,
        Shift = 0x0004,
        Win = 0x0008
    }

    private const uint wmHotkey = 0x0312;
    /// <summary>
    /// As a const, this value is fixed at compile time, so any branch on it always takes the same
    /// path.
    /// </summary>
    private const bool enableExplainerPopups = true;
    private const string USN_PRIVILEGE_ERROR_TAG = "USN_PRIVILEGE_ERROR";
}
