// Stand-in for the LibreHardwareMonitorLib package (namespace LibreHardwareMonitor.Hardware), which no
// package registry here serves. It holds only the members SysDiag calls. The CPU it reports reads this
// machine's per-core clocks from /proc/cpuinfo and a CPU temperature from /sys/class/hwmon or
// /sys/class/thermal; where those are absent (Windows included) it reports no hardware, and SMBios
// reports no processors or caches.
using System.Globalization;

namespace LibreHardwareMonitor.Hardware;

public enum HardwareType
{
    Cpu,
    GpuNvidia,
    GpuAmd,
    GpuIntel
}

public enum SensorType
{
    Clock,
    Temperature,
    Load
}

public interface ISensor
{
    SensorType SensorType { get; }
    string Name { get; }
    float? Value { get; }
}

public interface IHardware
{
    HardwareType HardwareType { get; }
    string Name { get; }
    ISensor[] Sensors { get; }
    IHardware[] SubHardware { get; }
    void Update();
}

public class Computer
{
    private readonly List<IHardware> hardware = new();

    public bool IsCpuEnabled { get; set; }
    public bool IsGpuEnabled { get; set; }
    public bool IsMotherboardEnabled { get; set; }
    public bool IsMemoryEnabled { get; set; }
    public bool IsStorageEnabled { get; set; }
    public bool IsNetworkEnabled { get; set; }
    public bool IsControllerEnabled { get; set; }
    public bool IsBatteryEnabled { get; set; }
    public bool IsPsuEnabled { get; set; }

    public IList<IHardware> Hardware => hardware;

    public void Open()
    {
        if (hardware.Count > 0 || !IsCpuEnabled || !File.Exists(LinuxCpu.CpuInfoPath))
        {
            return;
        }

        var cpu = new LinuxCpu();
        cpu.Update();
        if (cpu.Sensors.Length > 0)
        {
            hardware.Add(cpu);
        }
    }

    public void Close()
    {
        hardware.Clear();
    }
}

public class ProcessorInformation
{
    public ushort CoreCount { get; init; }
    public ushort ThreadCount { get; init; }
    public ushort L1CacheHandle { get; init; }
    public ushort L2CacheHandle { get; init; }
    public ushort L3CacheHandle { get; init; }
}

public class CacheInformation
{
    public ushort Handle { get; init; }
    public ulong Size { get; init; }
}

public class SMBios
{
    public ProcessorInformation[] Processors { get; } = [];
    public CacheInformation[] ProcessorCaches { get; } = [];
}

internal sealed class Sensor(SensorType sensorType, string name, float? value) : ISensor
{
    public SensorType SensorType { get; } = sensorType;
    public string Name { get; } = name;
    public float? Value { get; } = value;
}

internal sealed class LinuxCpu : IHardware
{
    internal const string CpuInfoPath = "/proc/cpuinfo";
    private static readonly string[] CpuHwmonNames = ["coretemp", "k10temp", "zenpower", "cpu_thermal"];
    private static readonly string[] CpuThermalZoneTypes = ["x86_pkg_temp", "cpu-thermal", "cpu_thermal"];

    public HardwareType HardwareType => HardwareType.Cpu;
    public string Name { get; private set; } = "CPU";
    public ISensor[] Sensors { get; private set; } = [];
    public IHardware[] SubHardware { get; } = [];

    public void Update()
    {
        var sensors = new List<ISensor>();
        var cores = new HashSet<string>();
        string physicalId = "0";
        string? coreId = null;
        float? clock = null;

        foreach (var line in File.ReadLines(CpuInfoPath).Append(""))
        {
            var separator = line.IndexOf(':');
            if (separator < 0)
            {
                // A blank line ends one logical processor; its core is counted once.
                if (clock.HasValue && cores.Add(physicalId + "/" + (coreId ?? cores.Count.ToString(CultureInfo.InvariantCulture))))
                {
                    sensors.Add(new Sensor(SensorType.Clock, "Core #" + cores.Count, clock));
                }

                physicalId = "0";
                coreId = null;
                clock = null;
                continue;
            }

            var key = line[..separator].Trim();
            var value = line[(separator + 1)..].Trim();
            switch (key)
            {
                case "model name":
                    Name = value;
                    break;
                case "physical id":
                    physicalId = value;
                    break;
                case "core id":
                    coreId = value;
                    break;
                case "cpu MHz" when float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var mhz):
                    clock = mhz;
                    break;
            }
        }

        var temperature = ReadTemperature();
        if (temperature.HasValue)
        {
            sensors.Add(new Sensor(SensorType.Temperature, "CPU Package", temperature));
        }

        Sensors = sensors.ToArray();
    }

    private static float? ReadTemperature()
    {
        foreach (var folder in Folders("/sys/class/hwmon"))
        {
            if (CpuHwmonNames.Contains(ReadText(Path.Combine(folder, "name"))))
            {
                var value = ReadMilliCelsius(Path.Combine(folder, "temp1_input"));
                if (value.HasValue) return value;
            }
        }

        foreach (var folder in Folders("/sys/class/thermal"))
        {
            if (CpuThermalZoneTypes.Contains(ReadText(Path.Combine(folder, "type"))))
            {
                var value = ReadMilliCelsius(Path.Combine(folder, "temp"));
                if (value.HasValue) return value;
            }
        }

        return null;
    }

    private static IEnumerable<string> Folders(string path) =>
        Directory.Exists(path) ? Directory.GetDirectories(path).Order() : [];

    private static string? ReadText(string path)
    {
        try
        {
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
        catch (IOException)
        {
            return null;
        }
    }

    private static float? ReadMilliCelsius(string path) =>
        float.TryParse(ReadText(path), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value / 1000f : null;
}
