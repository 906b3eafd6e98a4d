using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.Win32;
using Windows.Storage;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private readonly Storyboard rootPageRevealStoryboard;
    private readonly ScaleTransform rootPageRevealScale;
    private bool rootPageRevealPaused;
}
