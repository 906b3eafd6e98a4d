/*
 * Defines the row types that MainWindow shows in its timeline, correlation and Windows Update
 * views. Most of them are immutable records that hold display text plus a severity or state brush,
 * and their ToString overrides build a one-line summary of the row. UpdateRow is a class because
 * its selection state can change after construction, and it reports that change through
 * INotifyPropertyChanged. All its other values are fixed in the constructor. UpdateHistoryRow
 * works out its display and copy text from a raw HResult. When that code is nonzero, it asks
 * DiagnosticKnowledgeBase for a plain-language explanation.
 */
using DiskInfoToolkit;
using iTin.Hardware.Specification;
using LibreHardwareMonitor.Hardware;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using LanmeRix;
using LanmeRix.Assistant;
using Microsoft.Win32;
using System;
using System.Buffers;
using System.IO.Compression;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Runtime.InteropServices;
using OpenHardwareMonitor.Hardware;
using Control = Microsoft.UI.Xaml.Controls.Control;

namespace Selmeren.SysDiag
{
    public sealed partial class MainWindow : Window
    {
        public sealed partial record TimelineInvestigationPointRow
        {
        }

        /// <summary>
        /// ToString returns only the label, so anything that turns this row into text shows the
        /// label alone, without the severity.
        /// </summary>
        public sealed record TimelineSignalTrailRow(
            string Label,
            Microsoft.UI.Xaml.Media.SolidColorBrush SeverityBrush)
        {
            public override string ToString() => Label;
        }

        public sealed record CorrelationInsightStepRow(
            string Role,
            string TimeText,
            string Category,
            string Severity,
            string Title,
            string Source,
            string Evidence,
            Microsoft.UI.Xaml.Media.SolidColorBrush SeverityBrush)
        {
            /// <summary>
            /// The summary joins time, severity, title and evidence with ". " between them. Role,
            /// Category and Source are left out of it.
            /// </summary>
            public override string ToString() => $"{TimeText}. {Severity}. {Title}. {Evidence}";
        }

        /// <summary>
        /// Keeps the update list, the state and the error values together as one immutable value.
        /// </summary>
        sealed record UpdateSnapshot(
            WinUpdates.GetUpdates Updates,
            WinUpdates.State State,
            WinUpdates.UpdateErrors Errors);

        public sealed class UpdateRow : INotifyPropertyChanged
        {
            /// <summary>
            /// Backing field for IsSelected and the only mutable state on the row.
            /// </summary>
            bool isSelected;

            public UpdateRow(
                string identity,
                string title,
                string description,
                string summary,
                string updateType,
                ulong maximumDownloadSize,
                bool isDownloaded,
                bool isOptional,
                bool isHidden,
                bool isInstalled,
                bool isUninstallable,
                string rebootBehavior,
                string supportUrl,
                Microsoft.UI.Xaml.Media.SolidColorBrush statusBrush)
            {
                Identity = identity;
                Title = title;
                Description = description;
                Summary = summary;
                UpdateType = updateType;
                MaximumDownloadSize = maximumDownloadSize;
                IsDownloaded = isDownloaded;
                IsOptional = isOptional;
                IsHidden = isHidden;
                IsInstalled = isInstalled;
                IsUninstallable = isUninstallable;
                RebootBehavior = rebootBehavior;
                SupportUrl = supportUrl;
                StatusBrush = statusBrush;
            }

            public bool IsSelected
            {
                get => isSelected;
                set
                {
                    // Returning early when the value is unchanged means that setting the same
                    // value again raises no PropertyChanged, so bindings are not refreshed for
                    // nothing.
                    if (isSelected == value)
                    {
                        return;
                    }

                    isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }

            public string Identity { get; }
            public string Title { get; }
            public string Description { get; }
            public string Summary { get; }
            public string UpdateType { get; }
            public ulong MaximumDownloadSize { get; }
            public bool IsDownloaded { get; }
            public bool IsOptional { get; }
            public bool IsHidden { get; }
            public bool IsInstalled { get; }
            public bool IsUninstallable { get; }
            public string RebootBehavior { get; }
            public string SupportUrl { get; }
            public Microsoft.UI.Xaml.Media.SolidColorBrush StatusBrush { get; }
            /// <summary>
            /// Recomputed on every read from MaximumDownloadSize, not stored.
            /// </summary>
            public string SizeText => FormatBytes(MaximumDownloadSize);
            /// <summary>
            /// Installed takes priority over hidden, and hidden over downloaded. For example, an
            /// update that is both hidden and downloaded shows "Hidden", and one that is installed
            /// and hidden shows "Installed".
            /// </summary>
            public string DownloadStatus => IsInstalled ? "Installed" : IsHidden ? "Hidden" : IsDownloaded ? "Downloaded" : "Not downloaded";
            public string CopyableDetails
            {
                get
                {
                    var builder = new StringBuilder();
                    builder.AppendLine("Windows Update");
                    builder.AppendLine("==============");
                    builder.AppendLine("Title: " + Title);
                    builder.AppendLine("Identity: " + Identity);
                    builder.AppendLine("Classification: " + Summary);
                    builder.AppendLine("Type: " + UpdateType);
                    builder.AppendLine("Maximum download: " + SizeText);
                    builder.AppendLine("State: " + DownloadStatus);
                    builder.AppendLine("Restart behavior: " + RebootBehavior);
                    builder.AppendLine("Optional: " + FormatBoolean(IsOptional));
                    builder.AppendLine("Hidden: " + FormatBoolean(IsHidden));
                    builder.AppendLine("Installed: " + FormatBoolean(IsInstalled));
                    builder.AppendLine("Uninstallable: " + FormatBoolean(IsUninstallable));

                    // The support URL and description lines are left out when they are blank or
                    // only whitespace. The description goes in its own headed block after an empty
                    // line.
                    if (!string.IsNullOrWhiteSpace(SupportUrl))
                    {
                        builder.AppendLine("Support URL: " + SupportUrl);
                    }

                    if (!string.IsNullOrWhiteSpace(Description))
                    {
                        builder.AppendLine();
                        builder.AppendLine("Description");
                        builder.AppendLine("-----------");
                        builder.AppendLine(Description);
                    }

                    // TrimEnd removes the line break added by the last AppendLine, so the copied
                    // text ends at the last value.
                    return builder.ToString().TrimEnd();
                }
            }
            public override string ToString() => $"{Title}. {DownloadStatus}. {SizeText}";

            public event PropertyChangedEventHandler? PropertyChanged;
        }

        public sealed record UpdateHistoryRow(
            DateTime Date,
            string Title,
            string Operation,
            string Result,
            int HResult,
            string ClientApplicationId,
            Microsoft.UI.Xaml.Media.SolidColorBrush ResultBrush)
        {
            /// <summary>
            /// Uses a two-digit day, the abbreviated month name from the current culture and a
            /// 24-hour clock.
            /// </summary>
            public string DateText => Date.ToString("dd MMM yyyy HH:mm");
            /// <summary>
            /// X8 prints the int as eight uppercase hex digits using its two's-complement bits, so
            /// a negative code such as -2147024891 appears as 0x80070005.
            /// </summary>
            public string ResultCodeText => HResult == 0
                ? "No error"
                : $"Result code 0x{HResult:X8}";
            /// <summary>
            /// The copy value is the bare hex code, and it is empty on success, matching
            /// HasResultCode being false.
            /// </summary>
            public string ResultCodeCopyValue => HResult == 0
                ? string.Empty
                : $"0x{HResult:X8}";
            public bool HasResultCode => HResult != 0;

            public string CopyableDetails
            {
                get
                {
                    var builder = new StringBuilder();
                    builder.AppendLine("Windows Update history");
                    builder.AppendLine("======================");
                    builder.AppendLine("Date: " + DateText);
                    builder.AppendLine("Title: " + Title);
                    builder.AppendLine("Operation: " + Operation);
                    builder.AppendLine("Result: " + Result);
                    builder.AppendLine("Result code: " + ResultCodeText);
                    builder.AppendLine("Client: " + ClientApplicationId);
                    // Each read of ElaraResultMeaning runs the knowledge-base lookup again, so
                    // building these details runs it twice. ElaraResultVisibility runs it once
                    // more on its own.
                    if (!string.IsNullOrWhiteSpace(ElaraResultMeaning))
                    {
                        builder.AppendLine("Elara translation: " + ElaraResultMeaning);
                    }
                    // Returned without trimming, so unlike UpdateRow's details this text ends with
                    // a line break.
                    return builder.ToString();
                }
            }
            public string ElaraResultMeaning
            {
                get
                {
                    // A zero HResult returns early with no lookup, so successful entries never get
                    // an explanation.
                    if (HResult == 0)
                    {
                        return string.Empty;
                    }

                    // The search text joins the hex code, title, operation, result and client id.
                    // A match can therefore come from any of these fields, not only the code.
                    var source = ResultCodeText + " " + Title + " " + Operation + " " + Result + " " + ClientApplicationId;
                    var matches = DiagnosticKnowledgeBase.ExplainText(source);
                    if (matches.Count == 0)
                    {
                        return string.Empty;
                    }

                    // Only the first match is used. Its plain meaning and its reason for mattering
                    // are each trimmed and then joined with a single space.
                    return matches[0].PlainMeaning.Trim() + " " + matches[0].WhyItMatters.Trim();
                }
            }
            /// <summary>
            /// Collapsed whenever no explanation comes back, which includes every entry whose
            /// HResult is zero.
            /// </summary>
            public Visibility ElaraResultVisibility => string.IsNullOrWhiteSpace(ElaraResultMeaning)
                ? Visibility.Collapsed
                : Visibility.Visible;

            public override string ToString() => $"{DateText}. {Title}. {Operation}. {Result}";
        }

        public sealed record UpdateSourceRow(
            string Name,
            string RegistrationText,
            Microsoft.UI.Xaml.Media.SolidColorBrush StateBrush)
        {
            /// <summary>
            /// Produces "Name. RegistrationText", for example a source name followed by its
            /// registration state.
            /// </summary>
            public override string ToString() => Name + ". " + RegistrationText;
        }
    }
}
