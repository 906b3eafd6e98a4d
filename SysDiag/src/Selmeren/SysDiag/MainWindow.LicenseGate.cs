/*
 * Blocks the app behind a license dialog until the current agreement text has been accepted. It
 * returns true either when the store already holds an acceptance or when the user accepts and the
 * store saves it. It returns false when loading fails, when the user declines, or when saving
 * fails. The acceptance is saved with the content hash returned together with the license text.
 * The dialog's accept button stays disabled until the agreement checkbox is ticked, and a link
 * beside it tries to open the third-party notice file.
 */
using System;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    private async Task<bool> EnsureLicenseAcceptedAsync()
    {
        if (LicenseAcceptanceStore.IsCurrentLicenseAccepted(out _))
        {
            return true;
        }

        // The hash is captured here, together with the text the user will actually see. It is
        // passed unchanged to TrySaveAcceptance later.
        if (!LicenseAcceptanceStore.TryLoadCurrentLicense(out var licenseText, out var contentHash, out var loadError))
        {
            await this.ShowLicenseGateErrorAsync(loadError);
            return false;
        }

        var noticeStatus = new TextBlock
        {
            FontSize = 12,
            Foreground = new SolidColorBrush(Colors.LightGray),
            TextWrapping = TextWrapping.Wrap
        };

        var privacyLink = new HyperlinkButton
        {
            Content = "Open third-party licenses and notices",
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(0, 4, 0, 4)
        };
        // Status text is updated inside the dialog rather than in a separate popup. Opening a
        // second ContentDialog while this one is shown would not work.
        privacyLink.Click += (_, _) =>
        {
            noticeStatus.Text = "Opening notice file...";

            // The missing-file message is shown both when the notice is unavailable and when
            // opening it fails.
            if (ThirdPartyNoticeStore.IsCurrentNoticeAvailable
                && ThirdPartyNoticeStore.TryOpenCurrentNotice(out _))
            {
                noticeStatus.Text = "THIRD_PARTY_NOTICES.txt is open.";
                return;
            }

            noticeStatus.Text = "THIRD_PARTY_NOTICES.txt is missing from this build.";
        };

        var checkbox = new CheckBox
        {
            Content = new TextBlock
            {
                Text = "I have read this agreement and agree to be bound by it, including the incorporated third-party terms.",
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 650
            },
            Margin = new Thickness(0, 10, 0, 0)
        };

        var content = new StackPanel { Spacing = 8 };
        content.Children.Add(new TextBlock
        {
            Text = "You must accept the current agreement before SysDiag starts diagnostics or repair features.",
            TextWrapping = TextWrapping.Wrap
        });

        content.Children.Add(new ScrollViewer
        {
            MaxHeight = 410,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new TextBlock
            {
                Text = licenseText,
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = true,
                FontFamily = new FontFamily("Consolas"),
                FontSize = 12.5
            }
        });

        content.Children.Add(privacyLink);
        content.Children.Add(noticeStatus);
        content.Children.Add(checkbox);

        var dialog = new ContentDialog
        {
            XamlRoot = this.RootGrid.XamlRoot,
            Title = "Selmeren SysDiag end-user license",
            Content = content,
            PrimaryButtonText = "Accept and continue",
            CloseButtonText = "Decline and exit",
            DefaultButton = ContentDialogButton.None,
            IsPrimaryButtonEnabled = false
        };

        // These resource overrides must be set before ShowAsync. The default dialog width would
        // otherwise squeeze the 650-pixel checkbox text and the license view.
        dialog.Resources["ContentDialogMinWidth"] = 720.0;
        dialog.Resources["ContentDialogMaxWidth"] = 760.0;

        // Unticking the checkbox disables acceptance again, so Primary can only be returned while
        // the box is ticked.
        checkbox.Checked += (_, _) => dialog.IsPrimaryButtonEnabled = true;
        checkbox.Unchecked += (_, _) => dialog.IsPrimaryButtonEnabled = false;

        var result = await dialog.ShowAsync();
        if (result != ContentDialogResult.Primary)
        {
            return false;
        }

        if (!LicenseAcceptanceStore.TrySaveAcceptance(contentHash, out var saveError))
        {
            await this.ShowLicenseGateErrorAsync(saveError);
            return false;
        }

        return true;
    }
}
