/*
 * Row types the main window uses to show GPU, GPU memory, CPU core clock and live telemetry data.
 * The records are immutable sets of preformatted strings, and each ToString joins a few of those
 * fields into one sentence. The two classes are mutable and implement INotifyPropertyChanged.
 * UpdateFrom copies another instance's values into an existing row through private setters, so
 * only the properties whose values actually differ raise PropertyChanged. LiveTelemetryRow also
 * holds GPU detail lines, which show "not reported" texts until UpdateGpuDetails fills them, and
 * an expand/collapse flag paired with a chevron glyph.
 */
using System.Buffers;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics.Eventing.Reader;
using LibreHardwareMonitor.Hardware;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Composition;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;  
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using Windows.Storage;
using Windows.UI;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    public sealed partial record RamRow;

    /// <summary>
    /// Every field is an already formatted string. ToString uses Name, Vram, MemoryType and Driver,
    /// so DriverDate is carried but left out of the text.
    /// </summary>
    public sealed record GpuRow(string Name, string Vram, string Driver, string DriverDate, string MemoryType)
    {
        public override string ToString() =>
            $"{Name}. {Vram}. {MemoryType}. Driver {Driver}";
    }

    /// <summary>
    /// All ten values are display strings. ToString only uses Name, the dedicated and shared memory
    /// sizes and VramTechnology.
    /// </summary>
    public sealed record GpuMemoryRow(
        string Name,
        string DedicatedVideoMemory,
        string SharedSystemMemory,
        string DedicatedSystemMemory,
        string LocalBudgetUsage,
        string NonLocalBudgetUsage,
        string WindowsMemoryClass,
        string VramTechnology,
        string SourceDetail,
        string Explanation)
    {
        public override string ToString() =>
            $"{Name}. Dedicated memory {DedicatedVideoMemory}. Shared memory {SharedSystemMemory}. {VramTechnology}";
    }

    /// <summary>
    /// A per-core clock row whose setters are private, so outside code can change an existing
    /// instance only by calling UpdateFrom.
    /// </summary>
    public sealed class CpuCoreFrequencyRow : INotifyPropertyChanged
    {
        private string core;
        private string frequency;
        private string source;
        private SolidColorBrush frequencyBrush;

        /// <summary>
        /// The constructor writes the fields directly rather than through the setters, so building
        /// a row raises no PropertyChanged events.
        /// </summary>
        public CpuCoreFrequencyRow(string core, string frequency, string source, SolidColorBrush frequencyBrush)
        {
            this.core = core;
            this.frequency = frequency;
            this.source = source;
            this.frequencyBrush = frequencyBrush;
        }

        public string Core
        {
            get => core;
            private set => SetValue(ref core, value);
        }

        public string Frequency
        {
            get => frequency;
            private set => SetValue(ref frequency, value);
        }

        public string Source
        {
            get => source;
            private set => SetValue(ref source, value);
        }

        public SolidColorBrush FrequencyBrush
        {
            get => frequencyBrush;
            private set => SetValue(ref frequencyBrush, value);
        }

        /// <summary>
        /// Copies all four properties from another row through SetValue, so a bound instance is
        /// refreshed in place and only changed values notify. The source row is only read, and a
        /// null row throws NullReferenceException.
        /// </summary>
        public void UpdateFrom(CpuCoreFrequencyRow row)
        {
            Core = row.Core;
            Frequency = row.Frequency;
            Source = row.Source;
            FrequencyBrush = row.FrequencyBrush;
        }

        public override string ToString() => $"{Core}. {Frequency}";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the Frequency setter raises
        /// the event for "Frequency". When the value is equal under
        /// EqualityComparer&lt;T&gt;.Default, the field is not written and no event fires. The
        /// null-conditional invoke covers the case where no handler is attached.
        /// </summary>
        private void SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A telemetry row that adds GPU detail lines and an expand/collapse state to the basic name,
    /// temperature, clock and sensor fields.
    /// </summary>
    public sealed class LiveTelemetryRow : INotifyPropertyChanged
    {
        private string name;
        private string temperature;
        private string frequency;
        private string detail;
        private string sensorLine;
        /// <summary>
        /// These defaults are shown until UpdateGpuDetails runs. The constructor does not set them,
        /// and UpdateFrom copies them, so copying from a freshly constructed row puts these default
        /// texts back.
        /// </summary>
        private string primaryMetric = "Not reported";
        private string secondaryMetric = "";
        private string statusLine = "";
        private string loadLine = "Load not reported";
        private string hotspotLine = "Hotspot not reported";
        private string memoryTemperatureLine = "Memory temp not reported";
        private string memoryUsageLine = "Memory use not reported";
        private string temperatureSensorsLine = "Temperature sensors not reported";
        private string clockSensorsLine = "Clock sensors not reported";
        private bool isGpuDetailsExpanded;
        /// <summary>
        /// The starting glyph matches the value SetGpuDetailsExpanded assigns for the collapsed
        /// state.
        /// </summary>
        private string gpuDetailsChevronGlyph = "\uE70D";
        private SolidColorBrush temperatureBrush;

        public LiveTelemetryRow(
            string name,
            string temperature,
            string frequency,
            string detail,
            string sensorLine,
            SolidColorBrush temperatureBrush)
        {
            this.name = name;
            this.temperature = temperature;
            this.frequency = frequency;
            this.detail = detail;
            this.sensorLine = sensorLine;
            this.temperatureBrush = temperatureBrush;
        }

        public string Name
        {
            get => name;
            private set => SetValue(ref name, value);
        }

        public string Temperature
        {
            get => temperature;
            private set => SetValue(ref temperature, value);
        }

        public string Frequency
        {
            get => frequency;
            private set => SetValue(ref frequency, value);
        }

        public string Detail
        {
            get => detail;
            private set => SetValue(ref detail, value);
        }

        public string SensorLine
        {
            get => sensorLine;
            private set => SetValue(ref sensorLine, value);
        }

        public string PrimaryMetric
        {
            get => primaryMetric;
            private set => SetValue(ref primaryMetric, value);
        }

        public string SecondaryMetric
        {
            get => secondaryMetric;
            private set => SetValue(ref secondaryMetric, value);
        }

        public string StatusLine
        {
            get => statusLine;
            private set => SetValue(ref statusLine, value);
        }

        public string LoadLine
        {
            get => loadLine;
            private set => SetValue(ref loadLine, value);
        }

        public string HotspotLine
        {
            get => hotspotLine;
            private set => SetValue(ref hotspotLine, value);
        }

        public string MemoryTemperatureLine
        {
            get => memoryTemperatureLine;
            private set => SetValue(ref memoryTemperatureLine, value);
        }

        public string MemoryUsageLine
        {
            get => memoryUsageLine;
            private set => SetValue(ref memoryUsageLine, value);
        }

        public string TemperatureSensorsLine
        {
            get => temperatureSensorsLine;
            private set => SetValue(ref temperatureSensorsLine, value);
        }

        public string ClockSensorsLine
        {
            get => clockSensorsLine;
            private set => SetValue(ref clockSensorsLine, value);
        }

        public SolidColorBrush TemperatureBrush
        {
            get => temperatureBrush;
            private set => SetValue(ref temperatureBrush, value);
        }

        /// <summary>
        /// This property has no setter, so the flag changes only through SetGpuDetailsExpanded,
        /// which raises its event by hand.
        /// </summary>
        public bool IsGpuDetailsExpanded => isGpuDetailsExpanded;

        public string GpuDetailsChevronGlyph
        {
            get => gpuDetailsChevronGlyph;
            private set => SetValue(ref gpuDetailsChevronGlyph, value);
        }

        /// <summary>
        /// Copies the fifteen display properties but not the expansion flag or its glyph. As a
        /// result, a row the user has expanded stays expanded when its data is refreshed from a new
        /// row.
        /// </summary>
        public void UpdateFrom(LiveTelemetryRow row)
        {
            Name = row.Name;
            Temperature = row.Temperature;
            Frequency = row.Frequency;
            Detail = row.Detail;
            SensorLine = row.SensorLine;
            PrimaryMetric = row.PrimaryMetric;
            SecondaryMetric = row.SecondaryMetric;
            StatusLine = row.StatusLine;
            LoadLine = row.LoadLine;
            HotspotLine = row.HotspotLine;
            MemoryTemperatureLine = row.MemoryTemperatureLine;
            MemoryUsageLine = row.MemoryUsageLine;
            TemperatureSensorsLine = row.TemperatureSensorsLine;
            ClockSensorsLine = row.ClockSensorsLine;
            TemperatureBrush = row.TemperatureBrush;
        }

        /// <summary>
        /// The event for IsGpuDetailsExpanded fires only on a real change. The glyph is assigned on
        /// every call, but SetValue stops repeated assignments of the same glyph from notifying.
        /// </summary>
        public void SetGpuDetailsExpanded(bool isExpanded)
        {
            if (isGpuDetailsExpanded != isExpanded)
            {
                isGpuDetailsExpanded = isExpanded;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsGpuDetailsExpanded)));
            }

            GpuDetailsChevronGlyph = isExpanded ? "\uE70E" : "\uE70D";
        }

        /// <summary>
        /// Four inputs receive label prefixes: a loadLine of "42 %" is stored as "Load 42 %", and a
        /// temperatureSensorsLine of "CPU 50" becomes "Temps: CPU 50". The primary, secondary,
        /// status and memory usage texts are stored unchanged. A null input leaves only the prefix,
        /// for example "Load ". Name, Temperature, Frequency and the other basic fields are not
        /// touched.
        /// </summary>
        public void UpdateGpuDetails(
            string primaryMetric,
            string secondaryMetric,
            string statusLine,
            string loadLine,
            string hotspotLine,
            string memoryTemperatureLine,
            string memoryUsageLine,
            string temperatureSensorsLine,
            string clockSensorsLine)
        {
            PrimaryMetric = primaryMetric;
            SecondaryMetric = secondaryMetric;
            StatusLine = statusLine;
            LoadLine = "Load " + loadLine;
            HotspotLine = "Hotspot " + hotspotLine;
            MemoryTemperatureLine = "Memory temp " + memoryTemperatureLine;
            MemoryUsageLine = memoryUsageLine;
            TemperatureSensorsLine = "Temps: " + temperatureSensorsLine;
            ClockSensorsLine = "Clocks: " + clockSensorsLine;
        }

        /// <summary>
        /// Builds a row with fixed "not reported" texts and MutedBrush for the temperature. The GPU
        /// detail lines keep their field defaults.
        /// </summary>
        public static LiveTelemetryRow Placeholder(string name, string detail)
            => new(name, "Not reported", "Clock: not reported", detail, "No readings available", MutedBrush);

        /// <summary>
        /// Produces, for example, "GPU. 55 °C. 1500 MHz" from Name, Temperature and Frequency, in
        /// that order.
        /// </summary>
        public override string ToString() => Name + ". " + Temperature + ". " + Frequency;

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Three text values kept together as a record, so two instances with the same Title,
    /// Description and Warning compare equal.
    /// </summary>
    private sealed record NetworkRepairDescriptor(
        string Title,
        string Description,
        string Warning);
}
