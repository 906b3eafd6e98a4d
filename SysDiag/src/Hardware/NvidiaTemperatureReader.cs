using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Hardware;

/// <summary>
/// Reads NVIDIA GPUs through the NVIDIA driver's management library (nvml.dll).
/// Returns nothing when no NVIDIA driver is installed.
/// </summary>
public static class NvidiaTemperatureReader
{
    private const string NvmlLibrary = "nvml.dll";
    private const int NvmlSuccess = 0;
    private const int NvmlTemperatureGpu = 0;
    private const int NvmlClockGraphics = 0;
    private const int NvmlClockShader = 1;
    private const int NvmlClockMemory = 2;

    private static readonly Lazy<bool> Initialized = new(Initialize);

    public static IEnumerable<GpuTemperatureReading> Read()
    {
        var readings = new List<GpuTemperatureReading>();
        if (!Initialized.Value)
        {
            return readings;
        }

        try
        {
            if (nvmlDeviceGetCount_v2(out var count) != NvmlSuccess)
            {
                return readings;
            }

            for (uint index = 0; index < count; index++)
            {
                if (nvmlDeviceGetHandleByIndex_v2(index, out var device) == NvmlSuccess)
                {
                    readings.Add(ReadDevice(device, index));
                }
            }
        }
        catch
        {
        }

        return readings;
    }

    private static GpuTemperatureReading ReadDevice(IntPtr device, uint index)
    {
        var name = new StringBuilder(96);
        var deviceName = nvmlDeviceGetName(device, name, (uint)name.Capacity) == NvmlSuccess
            ? name.ToString()
            : $"NVIDIA GPU {index}";

        float? temperature = nvmlDeviceGetTemperature(device, NvmlTemperatureGpu, out var celsius) == NvmlSuccess ? celsius : null;
        float? coreClock = ReadClock(device, NvmlClockGraphics);
        float? memoryClock = ReadClock(device, NvmlClockMemory);
        float? shaderClock = ReadClock(device, NvmlClockShader);
        float? load = nvmlDeviceGetUtilizationRates(device, out var utilization) == NvmlSuccess ? utilization.Gpu : null;
        ulong? memoryUsed = nvmlDeviceGetMemoryInfo(device, out var memory) == NvmlSuccess ? memory.Used : null;

        return new GpuTemperatureReading(
            deviceName,
            temperature,
            null,
            temperature.HasValue ? "GPU Core" : "No temperature sensor",
            coreClock,
            memoryClock,
            shaderClock,
            load,
            "NVIDIA",
            ToSensorReadings(("GPU Core", temperature)),
            ToSensorReadings(("GPU Core", coreClock), ("GPU Memory", memoryClock), ("GPU Shader", shaderClock)),
            ToSensorReadings(("GPU Core", load)),
            null,
            memoryUsed,
            null);
    }

    private static float? ReadClock(IntPtr device, int clockType) =>
        nvmlDeviceGetClockInfo(device, clockType, out var mhz) == NvmlSuccess && mhz > 0 ? mhz : null;

    private static IReadOnlyList<SensorReading> ToSensorReadings(params (string Name, float? Value)[] values)
    {
        var sensors = new List<SensorReading>();
        foreach (var (name, value) in values)
        {
            if (value.HasValue)
            {
                sensors.Add(new SensorReading(name, value.Value));
            }
        }

        return sensors;
    }

    private static bool Initialize()
    {
        try
        {
            return nvmlInit_v2() == NvmlSuccess;
        }
        catch
        {
            return false;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct NvmlUtilization
    {
        public uint Gpu;
        public uint Memory;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct NvmlMemory
    {
        public ulong Total;
        public ulong Free;
        public ulong Used;
    }

    [DllImport(NvmlLibrary)]
    private static extern int nvmlInit_v2();

    [DllImport(NvmlLibrary)]
    private static extern int nvmlDeviceGetCount_v2(out uint count);

    [DllImport(NvmlLibrary)]
    private static extern int nvmlDeviceGetHandleByIndex_v2(uint index, out IntPtr device);

    [DllImport(NvmlLibrary, CharSet = CharSet.Ansi)]
    private static extern int nvmlDeviceGetName(IntPtr device, StringBuilder name, uint length);

    [DllImport(NvmlLibrary)]
    private static extern int nvmlDeviceGetTemperature(IntPtr device, int sensorType, out uint temperature);

    [DllImport(NvmlLibrary)]
    private static extern int nvmlDeviceGetClockInfo(IntPtr device, int clockType, out uint clockMhz);

    [DllImport(NvmlLibrary)]
    private static extern int nvmlDeviceGetUtilizationRates(IntPtr device, out NvmlUtilization utilization);

    [DllImport(NvmlLibrary)]
    private static extern int nvmlDeviceGetMemoryInfo(IntPtr device, out NvmlMemory memory);
}
