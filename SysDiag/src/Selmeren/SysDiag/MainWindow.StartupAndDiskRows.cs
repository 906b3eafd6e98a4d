/*
 * Defines the rows that the main window shows for startup entries and disks. StartupEntryRow and
 * DiskManagerRow are immutable records that hold display text, flags and optional brushes.
 * StorageLiveDiskPerformance holds one live throughput sample. DiskRow is mutable and notifies per
 * property, so an existing row can be refreshed in place from a newly built DiskRow through
 * UpdateFrom instead of being replaced. The ToString overrides join the main text fields with ". "
 * separators.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Media;
using LanmeRix.Startup;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    public sealed partial record StartupEntryRow(
        StartupEntryInfo Entry,
        string Source,
        string Name,
        string State,
        string Impact,
        string Publisher,
        string Location,
        string Detail,
        string Command,
        string ExecutablePath,
        bool CanToggle,
        bool CanOpenFile,
        string ActionHint,
        SolidColorBrush? StateBrush,
        SolidColorBrush? ImpactBrush,
        SolidColorBrush? ActionBrush);

    /// <summary>
    /// DiskNumber is nullable, so a sample can exist without a disk number.
    /// </summary>
    private sealed record StorageLiveDiskPerformance(
        int? DiskNumber,
        string Name,
        ulong ReadBytesPerSecond,
        ulong WriteBytesPerSecond,
        double ActiveTimePercent,
        double AverageLatencyMilliseconds)
    {
        /// <summary>
        /// Computed on each read from the two rates, for example 3,000,000 read plus 1,000,000
        /// write gives 4,000,000 bytes per second.
        /// </summary>
        public ulong TotalBytesPerSecond => ReadBytesPerSecond + WriteBytesPerSecond;
    }

    /// <summary>
    /// Every setter is private, so after construction the values change only through UpdateFrom,
    /// and each real change raises PropertyChanged for that one property.
    /// </summary>
    public sealed class DiskRow : INotifyPropertyChanged
    {
        private string name;
        private string detail;
        private string health;
        private string size;
        private string busType;
        private string mediaType;
        private string temperature;
        private string temperatureMeta;
        private string liveSpeed;
        private string liveSpeedMeta;
        private string linkSpeed;
        private string linkMeta;
        private SolidColorBrush healthBrush;
        private SolidColorBrush temperatureBrush;
        private SolidColorBrush liveSpeedBrush;

        public DiskRow(
            string key,
            string name,
            string detail,
            string health,
            string size,
            string busType,
            string mediaType,
            string temperature,
            string temperatureMeta,
            string liveSpeed,
            string liveSpeedMeta,
            string linkSpeed,
            string linkMeta,
            SolidColorBrush healthBrush,
            SolidColorBrush temperatureBrush,
            SolidColorBrush liveSpeedBrush)
        {
            // Key has no setter and UpdateFrom does not copy it, so it stays fixed for the row's
            // lifetime.
            Key = key;
            // The constructor writes the backing fields directly rather than the properties, so
            // building a row raises no PropertyChanged events.
            this.name = name;
            this.detail = detail;
            this.health = health;
            this.size = size;
            this.busType = busType;
            this.mediaType = mediaType;
            this.temperature = temperature;
            this.temperatureMeta = temperatureMeta;
            this.liveSpeed = liveSpeed;
            this.liveSpeedMeta = liveSpeedMeta;
            this.linkSpeed = linkSpeed;
            this.linkMeta = linkMeta;
            this.healthBrush = healthBrush;
            this.temperatureBrush = temperatureBrush;
            this.liveSpeedBrush = liveSpeedBrush;
        }

        /// <summary>
        /// Raised only from SetField, and only when the new value differs from the stored one.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        public string Key { get; }
        public string Name { get => name; private set => SetField(ref name, value); }
        public string Detail { get => detail; private set => SetField(ref detail, value); }
        public string Health { get => health; private set => SetField(ref health, value); }
        public string Size { get => size; private set => SetField(ref size, value); }
        public string BusType { get => busType; private set => SetField(ref busType, value); }
        public string MediaType { get => mediaType; private set => SetField(ref mediaType, value); }
        public string Temperature { get => temperature; private set => SetField(ref temperature, value); }
        public string TemperatureMeta { get => temperatureMeta; private set => SetField(ref temperatureMeta, value); }
        public string LiveSpeed { get => liveSpeed; private set => SetField(ref liveSpeed, value); }
        public string LiveSpeedMeta { get => liveSpeedMeta; private set => SetField(ref liveSpeedMeta, value); }
        public string LinkSpeed { get => linkSpeed; private set => SetField(ref linkSpeed, value); }
        public string LinkMeta { get => linkMeta; private set => SetField(ref linkMeta, value); }
        public SolidColorBrush HealthBrush { get => healthBrush; private set => SetField(ref healthBrush, value); }
        public SolidColorBrush TemperatureBrush { get => temperatureBrush; private set => SetField(ref temperatureBrush, value); }
        public SolidColorBrush LiveSpeedBrush { get => liveSpeedBrush; private set => SetField(ref liveSpeedBrush, value); }

        /// <summary>
        /// Copies every property except Key. Each assignment goes through SetField, so only the
        /// properties that differ notify. For example, if only LiveSpeed changed since the last
        /// refresh, exactly one event named "LiveSpeed" is raised.
        /// </summary>
        public void UpdateFrom(DiskRow source)
        {
            Name = source.Name;
            Detail = source.Detail;
            Health = source.Health;
            Size = source.Size;
            BusType = source.BusType;
            MediaType = source.MediaType;
            Temperature = source.Temperature;
            TemperatureMeta = source.TemperatureMeta;
            LiveSpeed = source.LiveSpeed;
            LiveSpeedMeta = source.LiveSpeedMeta;
            LinkSpeed = source.LinkSpeed;
            LinkMeta = source.LinkMeta;
            HealthBrush = source.HealthBrush;
            TemperatureBrush = source.TemperatureBrush;
            LiveSpeedBrush = source.LiveSpeedBrush;
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            // The default comparer compares strings by content, so rebuilding identical text
            // raises nothing. Brushes use their type's default equality.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            // CallerMemberName fills propertyName with the name of the calling setter, such as
            // "Health", so each setter needs no explicit name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Empty fields still keep their separator. For example, an empty Temperature gives "Disk
        /// 0. Healthy. . 12 MB/s..." with a doubled period.
        /// </summary>
        public override string ToString() =>
            $"{Name}. {Health}. {Temperature}. {LiveSpeed}. {Size}. {BusType}. {MediaType}";
    }

    public sealed partial record DiskManagerRow(
        uint DiskNumber,
        string Number,
        string Name,
        string SerialNumber,
        string UniqueId,
        string Path,
        string Detail,
        string PartitionStyle,
        string OperationalStatus,
        string Health,
        string Size,
        string Allocated,
        string Flags,
        SolidColorBrush? StatusBrush,
        string PartitionCount,
        uint NumberOfPartitions,
        bool IsBoot,
        bool IsSystem,
        bool IsOffline,
        bool IsReadOnly,
        ulong SizeBytes,
        IReadOnlyList<PartitionRow> Partitions)
    {
        /// <summary>
        /// Uses the display strings, not the raw DiskNumber or SizeBytes, so the text matches what
        /// the row shows.
        /// </summary>
        public override string ToString() =>
            $"{Number}. {Name}. {Health}. {Size}. {PartitionStyle}. {OperationalStatus}";
    }
}
