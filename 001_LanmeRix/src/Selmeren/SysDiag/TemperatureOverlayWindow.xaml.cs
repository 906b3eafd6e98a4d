using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
namespace Selmeren.SysDiag;
using SysDiag.WinUI.Resources;
using WinRT;
using WinRT.Interop;
using Windows.Graphics;
using SysDiag;

public sealed partial class TemperatureOverlayWindow : Window
{
}
