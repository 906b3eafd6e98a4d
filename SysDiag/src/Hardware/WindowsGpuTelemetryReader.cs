using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Vortice.DXGI;

namespace Hardware;

/// <summary>
/// Reads the GPU load and memory use that Windows itself counts (the Task Manager GPU counters),
/// matched to the display adapters by their LUID.
/// </summary>
public static class WindowsGpuTelemetryReader
{
    public static IEnumerable<GpuTemperatureReading> Read()
    {
        var readings = new List<GpuTemperatureReading>();
        try
        {
            var engineLoads = ReadEngineLoads();
            var memoryUse = ReadAdapterMemory();

            using var factory = DXGI.CreateDXGIFactory1<IDXGIFactory1>();
            for (uint index = 0; factory.EnumAdapters1(index, out var adapter).Success; index++)
            {
                using (adapter)
                {
                    var description = adapter.Description1;
                    if ((description.Flags & AdapterFlags.Software) != 0)
                    {
                        continue;
                    }

                    var luid = $"luid_0x{description.Luid.HighPart:X8}_0x{description.Luid.LowPart:X8}";
                    var loadSensors = engineLoads.TryGetValue(luid, out var loads)
                        ? loads.Select(load => new SensorReading("D3D " + load.Key, load.Value)).ToList()
                        : new List<SensorReading>();
                    memoryUse.TryGetValue(luid, out var memory);

                    readings.Add(new GpuTemperatureReading(
                        description.Description,
                        null,
                        null,
                        "No temperature sensor",
                        null,
                        null,
                        null,
                        loadSensors.Count == 0 ? null : loadSensors.Max(sensor => sensor.Value),
                        FormatVendor(description.VendorId),
                        Array.Empty<SensorReading>(),
                        Array.Empty<SensorReading>(),
                        loadSensors,
                        null,
                        memory?.Dedicated,
                        memory?.Shared));
                }
            }
        }
        catch
        {
        }

        return readings;
    }

    // Instance names look like "pid_1234_luid_0x00000000_0x0000D4C8_phys_0_eng_3_engtype_3D".
    // Like Task Manager, the load of an engine type is the sum over processes, capped at 100%.
    private static Dictionary<string, Dictionary<string, float>> ReadEngineLoads()
    {
        var loads = new Dictionary<string, Dictionary<string, float>>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var searcher = new ManagementObjectSearcher(
                @"root\CIMV2",
                "SELECT Name, UtilizationPercentage FROM Win32_PerfFormattedData_GPUPerformanceCounters_GPUEngine");
            foreach (ManagementObject item in searcher.Get())
            {
                var name = item["Name"]?.ToString() ?? "";
                var luid = ExtractLuid(name);
                var typeIndex = name.IndexOf("_engtype_", StringComparison.OrdinalIgnoreCase);
                if (luid.Length == 0 || typeIndex < 0)
                {
                    continue;
                }

                var engineType = name[(typeIndex + "_engtype_".Length)..];
                var utilization = Convert.ToSingle(item["UtilizationPercentage"] ?? 0);
                if (!loads.TryGetValue(luid, out var adapterLoads))
                {
                    adapterLoads = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
                    loads[luid] = adapterLoads;
                }

                adapterLoads[engineType] = Math.Min(100f, adapterLoads.GetValueOrDefault(engineType) + utilization);
            }
        }
        catch
        {
        }

        return loads;
    }

    private static Dictionary<string, AdapterMemoryUse> ReadAdapterMemory()
    {
        var memory = new Dictionary<string, AdapterMemoryUse>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var searcher = new ManagementObjectSearcher(
                @"root\CIMV2",
                "SELECT Name, DedicatedUsage, SharedUsage FROM Win32_PerfFormattedData_GPUPerformanceCounters_GPUAdapterMemory");
            foreach (ManagementObject item in searcher.Get())
            {
                var luid = ExtractLuid(item["Name"]?.ToString() ?? "");
                if (luid.Length == 0)
                {
                    continue;
                }

                var dedicated = Convert.ToUInt64(item["DedicatedUsage"] ?? 0);
                var shared = Convert.ToUInt64(item["SharedUsage"] ?? 0);
                memory[luid] = memory.TryGetValue(luid, out var existing)
                    ? new AdapterMemoryUse(existing.Dedicated + dedicated, existing.Shared + shared)
                    : new AdapterMemoryUse(dedicated, shared);
            }
        }
        catch
        {
        }

        return memory;
    }

    private static string ExtractLuid(string instanceName)
    {
        var start = instanceName.IndexOf("luid_", StringComparison.OrdinalIgnoreCase);
        var end = start < 0 ? -1 : instanceName.IndexOf("_phys", start, StringComparison.OrdinalIgnoreCase);
        return end < 0 ? "" : instanceName[start..end];
    }

    private static string FormatVendor(uint vendorId) => vendorId switch
    {
        0x10DE => "NVIDIA",
        0x1002 => "AMD",
        0x8086 => "Intel",
        _ => "Unknown"
    };

    private sealed record AdapterMemoryUse(ulong Dedicated, ulong Shared);
}
