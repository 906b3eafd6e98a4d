/*
 * Provides the shared UI plumbing the page loaders and action buttons rely on. Per-button timers
 * and saved captions, per-page loading cards and case-insensitive last-updated texts are kept in
 * dictionaries, so each button or page has at most one of each. Loaders show a loading card, run
 * work through RunShutdownTrackedAsync, record a last-updated text, and ask
 * ShouldShowLoadFailureDialog before raising an error dialog. Status brushes are static and
 * created on first use, and are then shared by every window instance.
 */
using System.Text.RegularExpressions;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.Win32;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.UI;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private readonly Storyboard rootPageRevealStoryboard;
    private readonly ScaleTransform rootPageRevealScale;
    private bool rootPageRevealPaused;

    /// <summary>
    /// Idle restores the saved caption and the style's border. Working, Success and Failed each set
    /// a border brush.
    /// </summary>
    private enum ActionButtonVisualState
    {
        Idle,
        Working,
        Success,
        Failed
    }

    /// <summary>
    /// Matches either "0x" followed by 4 to 16 hex digits, or a name made of letters, digits,
    /// underscores, dots or hyphens that ends in .dll, .sys or .exe. For example, "0x1234ABCD" and
    /// "foo.dll" match, but "0x1F" has too few digits.
    /// </summary>
    private static readonly Regex DiagnosticTokenPattern = new(
        @"\b0x[0-9A-Fa-f]{4,16}\b|\b[\w.-]+\.(?:dll|sys|exe)\b",
        RegexOptions.Compiled);

    private static SolidColorBrush? accentBrush;
    private static SolidColorBrush? healthyBrush;
    private static SolidColorBrush? warningBrush;
    private static SolidColorBrush? criticalBrush;
    private static SolidColorBrush? mutedBrush;

    /// <summary>
    /// Each brush is a fully opaque color, built on its first read and reused afterwards.
    /// </summary>
    private static SolidColorBrush AccentBrush => accentBrush ??= new SolidColorBrush(Color.FromArgb(255, 96, 165, 250));
    private static SolidColorBrush HealthyBrush => healthyBrush ??= new SolidColorBrush(Color.FromArgb(255, 52, 211, 153));
    private static SolidColorBrush WarningBrush => warningBrush ??= new SolidColorBrush(Color.FromArgb(255, 251, 191, 36));
    private static SolidColorBrush CriticalBrush => criticalBrush ??= new SolidColorBrush(Color.FromArgb(255, 248, 113, 113));
    private static SolidColorBrush MutedBrush => mutedBrush ??= new SolidColorBrush(Color.FromArgb(255, 156, 163, 175));

    /// <summary>
    /// Holds one reset timer per button; ArmActionButtonResetTimer replaces any earlier entry.
    /// </summary>
    private readonly Dictionary<Button, DispatcherTimer> actionButtonStateClearTimers = new();
    /// <summary>
    /// Holds the content a button had when SetActionButtonVisualState first saw it, which is used
    /// to restore Idle.
    /// </summary>
    private readonly Dictionary<Button, object> actionButtonIdleContent = new();
    /// <summary>
    /// Keys are compared ignoring case, so "performance" and "Performance" share one entry.
    /// </summary>
    private readonly Dictionary<string, string> lastUpdatedTextByPage = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<Grid, FrameworkElement> pageLoadingPanels = new();
    /// <summary>
    /// Read and written under a lock on itself, because entries are removed on thread-pool
    /// continuations.
    /// </summary>
    private readonly HashSet<Task> shutdownTrackedTasks = new();
    private readonly AppSettingsStore settingsStore = new(AppLocalDataFolderPath);
    private bool isSimpleMode;

    private static string AppLocalDataFolderPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        AppLocalDataFolderName);

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or reaches TiB. For example, 1610612736
    /// becomes 1572864 KiB, then 1536 MiB, then 1.5 GiB, giving "1.5 GiB". 1024 gives "1 KiB", and
    /// amounts past TiB stay in TiB. The number is formatted with the current culture.
    /// </summary>
    private static string FormatBytes(ulong bytes)
    {
        string[] units = ["B", "KiB", "MiB", "GiB", "TiB"];
        double value = bytes;
        var unitIndex = 0;
        while (value >= 1024 && unitIndex < units.Length - 1)
        {
            value /= 1024;
            unitIndex++;
        }

        return $"{value:0.##} {units[unitIndex]}";
    }

    private static string FormatYesNo(bool value)
    {
        return value ? "Yes" : "No";
    }

    private static string FormatBoolean(bool value)
    {
        return FormatYesNo(value);
    }

    /// <summary>
    /// Clearing removes the page's card and forgets it. Showing reuses the page's card or creates
    /// one, and rebuilds the card's content on every call so the title, detail and pose always
    /// match the latest call.
    /// </summary>
    private void SetPageLoading(Grid page, string pageName, bool isLoading, string title = "", string detail = "", string poseFile = AssistantPoseExplain)
    {
        if (!isLoading)
        {
            if (pageLoadingPanels.Remove(page, out var existing))
            {
                page.Children.Remove(existing);
            }

            return;
        }

        if (!pageLoadingPanels.TryGetValue(page, out var panel))
        {
            panel = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(24),
                Padding = new Thickness(16),
                MaxWidth = 420,
                CornerRadius = new CornerRadius(8),
                BorderThickness = new Thickness(1),
                BorderBrush = AccentBrush,
                Background = Application.Current.Resources.TryGetValue("SolidBackgroundFillColorBaseBrush", out var background) ? background as Brush : null
            };
            // Math.Max keeps the span at least 1 for grids without row or column definitions, so
            // the card covers the whole page.
            Grid.SetRowSpan(panel, Math.Max(1, page.RowDefinitions.Count));
            Grid.SetColumnSpan(panel, Math.Max(1, page.ColumnDefinitions.Count));
            pageLoadingPanels[page] = panel;
            page.Children.Add(panel);
        }

        var content = new StackPanel { Spacing = 6 };
        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        header.Children.Add(new Image { Source = AssistantPoseSource(poseFile), Width = 56, Height = 56 });
        header.Children.Add(new ProgressRing { IsActive = true, Width = 24, Height = 24, VerticalAlignment = VerticalAlignment.Center });
        header.Children.Add(new TextBlock { Text = pageName, VerticalAlignment = VerticalAlignment.Center, Foreground = MutedBrush });
        content.Children.Add(header);
        // A blank title falls back to "Loading...", and the detail line is added only when it is
        // not blank.
        content.Children.Add(new TextBlock { Text = string.IsNullOrWhiteSpace(title) ? "Loading..." : title, FontSize = 16, TextWrapping = TextWrapping.Wrap });
        if (!string.IsNullOrWhiteSpace(detail))
        {
            content.Children.Add(new TextBlock { Text = detail, TextWrapping = TextWrapping.Wrap, Foreground = MutedBrush });
        }

        ((Border)panel).Child = content;
    }

    /// <summary>
    /// Always stores the text for the page, but shows it only if that page is current. The stored
    /// text stays available for later display.
    /// </summary>
    private void SetLastUpdatedForPage(string text, string navigationTag)
    {
        lastUpdatedTextByPage[navigationTag] = text;
        if (GetCurrentNavigationTag().Equals(navigationTag, StringComparison.OrdinalIgnoreCase))
        {
            LastUpdatedText.Text = text;
        }
    }

    /// <summary>
    /// Allows an error dialog only while the window is open, no loading overlay is visible, and the
    /// failing page is the current page.
    /// </summary>
    private bool ShouldShowLoadFailureDialog(string navigationTag)
    {
        return !isWindowClosing
            && LoadingOverlay.Visibility != Visibility.Visible
            && GetCurrentNavigationTag().Equals(navigationTag, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The returned task is the original one, so the caller still sees its result or exception. The
    /// continuation is registered after the task is added, so removal always follows addition.
    /// Removal happens on success, fault or cancellation alike.
    /// </summary>
    private Task<T> RunShutdownTrackedAsync<T>(Func<T> work)
    {
        var task = Task.Run(work);
        lock (shutdownTrackedTasks)
        {
            shutdownTrackedTasks.Add(task);
        }

        task.ContinueWith(
            completed =>
            {
                lock (shutdownTrackedTasks)
                {
                    shutdownTrackedTasks.Remove(completed);
                }
            },
            TaskScheduler.Default);
        return task;
    }

    /// <summary>
    /// Splits text into plain runs and clickable links for each pattern match. For example, "module
    /// foo.dll code 0x1234ABCD" becomes the run "module ", a link "foo.dll", the run " code ", and
    /// a link "0x1234ABCD". Each link copies its own token, because token is a fresh variable on
    /// every iteration.
    /// </summary>
    private void SetCopyableDiagnosticText(TextBlock target, string text)
    {
        target.Inlines.Clear();
        target.IsTextSelectionEnabled = true;
        // A null text is treated as empty, which leaves the block with no inlines.
        text ??= string.Empty;

        var position = 0;
        foreach (Match match in DiagnosticTokenPattern.Matches(text))
        {
            if (match.Index > position)
            {
                target.Inlines.Add(new Run { Text = text[position..match.Index] });
            }

            var token = match.Value;
            var link = new Hyperlink();
            link.Inlines.Add(new Run { Text = token });
            link.Click += (_, _) => CopyTextToClipboard(token);
            ToolTipService.SetToolTip(link, "Copy " + token);
            target.Inlines.Add(link);
            position = match.Index + match.Length;
        }

        if (position < text.Length)
        {
            target.Inlines.Add(new Run { Text = text[position..] });
        }
    }

    private static void CopyTextToClipboard(string text)
    {
        var package = new DataPackage();
        package.SetText(text);
        Clipboard.SetContent(package);
    }

    /// <summary>
    /// Walks up the visual tree from the element. Any non-Visible element on the way, including the
    /// element itself, makes the result false. Closing also gives false.
    /// </summary>
    private bool IsPageElementVisible(FrameworkElement element)
    {
        if (isWindowClosing)
        {
            return false;
        }

        for (DependencyObject? current = element; current is not null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is UIElement uiElement && uiElement.Visibility != Visibility.Visible)
            {
                return false;
            }
        }

        return true;
    }

    private async Task ShowDiskManagerResultDialogAsync(string title, string message)
    {
        if (isWindowClosing)
        {
            return;
        }

        // The text sits in a ScrollViewer capped at 420 pixels high, so long output scrolls and
        // can be selected.
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = title,
            Content = new ScrollViewer
            {
                MaxHeight = 420,
                Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true }
            },
            CloseButtonText = "Close"
        };
        await dialog.ShowAsync();
    }

    /// <summary>
    /// Returns the chosen folder path, or null when the user cancels.
    /// </summary>
    private async Task<string?> PickDriverExportFolderAsync()
    {
        var picker = new Windows.Storage.Pickers.FolderPicker();
        picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;
        picker.FileTypeFilter.Add("*");
        // A desktop WinUI window must give the picker its window handle before the picker is
        // shown.
        WinRT.Interop.InitializeWithWindow.Initialize(
            picker,
            WinRT.Interop.WindowNative.GetWindowHandle(this));

        var folder = await picker.PickSingleFolderAsync();
        return folder?.Path;
    }

    /// <summary>
    /// The first call for a button saves its current content as the idle content, so later states
    /// can restore it. Idle clears the local border brush so the style's brush returns. Failed and
    /// any unlisted state use CriticalBrush.
    /// </summary>
    private void SetActionButtonVisualState(Button button, ActionButtonVisualState state, string? message = null)
    {
        if (!actionButtonIdleContent.ContainsKey(button))
        {
            actionButtonIdleContent[button] = button.Content;
        }

        if (state == ActionButtonVisualState.Idle)
        {
            button.Content = message ?? actionButtonIdleContent[button];
            button.ClearValue(Control.BorderBrushProperty);
            return;
        }

        button.Content = message ?? actionButtonIdleContent[button];
        button.BorderBrush = state switch
        {
            ActionButtonVisualState.Working => AccentBrush,
            ActionButtonVisualState.Success => HealthyBrush,
            _ => CriticalBrush
        };
    }
}
