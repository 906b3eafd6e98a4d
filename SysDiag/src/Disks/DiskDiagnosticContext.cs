using System;
using System.Collections.Generic;
using DiskInfoToolkit;

namespace Disks;

internal sealed class DiskDiagnosticContext
{
    public int DiskNumber { get; init; }
    public string DisplayName { get; init; } = "Unknown";
    public string Model { get; init; } = "Unknown";
    public string Vendor { get; init; } = "Unknown";
    public string Manufacturer { get; init; } = "Unknown";
    public string SerialNumber { get; init; } = "Unknown";
    public string FirmwareRevision { get; init; } = "Unknown";
    public string InterfaceType { get; init; } = "Unknown";
    public string BusType { get; init; } = "Unknown";
    public string MediaType { get; init; } = "Unknown";
    public string HealthStatus { get; init; } = "Unknown";
    public string WindowsStatus { get; init; } = "Unknown";
    public string PartitionStyle { get; init; } = "Unknown";
    public string Location { get; init; } = "Unknown";
    public string DevicePath { get; init; } = "Unknown";
    public string PnpDeviceId { get; init; } = "Unknown";
    public ulong? TotalSizeBytes { get; init; }
    public ulong? LargestFreeExtentBytes { get; init; }
    public ulong? TotalMountedFreeBytes { get; init; }
    public int? NumberOfPartitions { get; init; }
    public bool? IsBoot { get; init; }
    public bool? IsSystem { get; init; }
    public bool? IsReadOnly { get; init; }
    public bool? IsOffline { get; init; }
    public bool? IsRemovable { get; init; }
    public StorageDevice? ToolkitStorage { get; init; }
    public DiskReliabilityCounterData? Reliability { get; init; }
    public IReadOnlyList<DiskPartitionData> Partitions { get; init; } = [];
    public IReadOnlyList<DiskEventData> EventRecords { get; init; } = [];
}

internal sealed class DiskEventData
{
    public DateTime? TimeCreated { get; init; }
    public string LogName { get; init; } = "Unknown";
    public string ProviderName { get; init; } = "Unknown";
    public int EventId { get; init; }
    public string Level { get; init; } = "Unknown";
    public string Message { get; init; } = "No message";
    public string SearchText { get; init; } = string.Empty;
    public bool IsDedicatedStorageLog { get; init; }
}

internal sealed class DiskPartitionData
{
    public int PartitionNumber { get; init; }
    public string? DriveLetter { get; init; }
    public ulong? SizeBytes { get; init; }
    public ulong? FreeBytes { get; init; }
    public ulong? OffsetBytes { get; init; }
    public bool? IsBoot { get; init; }
    public bool? IsSystem { get; init; }
    public bool? IsHidden { get; init; }
    public bool? IsReadOnly { get; init; }
}

internal sealed class DiskReliabilityCounterData
{
    public ulong? PowerOnHours { get; init; }
    public ulong? Temperature { get; init; }
    public ulong? TemperatureMax { get; init; }
    public ulong? Wear { get; init; }
    public ulong? ReadErrorsCorrected { get; init; }
    public ulong? ReadErrorsTotal { get; init; }
    public ulong? ReadErrorsUncorrected { get; init; }
    public ulong? ReadLatencyMax { get; init; }
    public ulong? WriteErrorsCorrected { get; init; }
    public ulong? WriteErrorsTotal { get; init; }
    public ulong? WriteErrorsUncorrected { get; init; }
    public ulong? WriteLatencyMax { get; init; }
    public ulong? LoadUnloadCycleCount { get; init; }
    public ulong? LoadUnloadCycleCountMax { get; init; }
    public ulong? StartStopCycleCount { get; init; }
    public ulong? StartStopCycleCountMax { get; init; }
    public string ManufactureDate { get; init; } = "Unavailable";
    public IReadOnlyList<string> MatchKeys { get; init; } = [];
    public string? AccessNote { get; init; }
}
