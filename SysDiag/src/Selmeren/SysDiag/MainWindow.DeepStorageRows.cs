/*
 * Defines immutable row records, nested in MainWindow, that hold ready-made text plus a brush for
 * storage findings, disks, volumes and events. Each record overrides ToString to join some of its
 * string fields with ". " so a row reads as one sentence; brushes never enter that text.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    public sealed partial record DiskManagerRow;

    public sealed record DeepStorageFindingRow(
        string Severity,
        string Area,
        string Title,
        string Detail,
        string Recommendation,
        string Source,
        SolidColorBrush SeverityBrush)
    {
        /// <summary>
        /// Leaves out Recommendation and Source, so text built from this row omits them.
        /// </summary>
        public override string ToString() => $"{Severity}. {Area}. {Title}. {Detail}";
    }

    public sealed record DeepStorageDiskRow(
        string Name,
        string Detail,
        string Health,
        string OperationalStatus,
        string Temperature,
        string PeakTemperature,
        string Wear,
        string Latency,
        string Errors,
        string Firmware,
        string CounterStatus,
        SolidColorBrush HealthBrush)
    {
        /// <summary>
        /// Only five of the twelve fields appear; latency, firmware and counter status are dropped.
        /// </summary>
        public override string ToString() => $"{Name}. {Health}. {Temperature}. {Wear}. {Errors}";
    }

    public sealed record DeepStorageVolumeRow(
        string Volume,
        string Label,
        string FileSystem,
        string DriveType,
        string Health,
        string OperationalStatus,
        string Size,
        string Free,
        string FreePercent,
        SolidColorBrush FreeBrush)
    {
        /// <summary>
        /// The literal " free" follows FreePercent, so that value should already carry its unit.
        /// </summary>
        public override string ToString() => $"{Volume}. {Label}. {Health}. {FreePercent} free. {Size}";
    }

    public sealed partial record DeepStorageEventRow(
        string TimeText,
        string Severity,
        string Provider,
        string EventId,
        string Message,
        SolidColorBrush SeverityBrush)
    {
        /// <summary>
        /// Uses all five string fields in declaration order; only the brush is skipped.
        /// </summary>
        public override string ToString() => $"{TimeText}. {Severity}. {Provider}. {EventId}. {Message}";
    }
}
