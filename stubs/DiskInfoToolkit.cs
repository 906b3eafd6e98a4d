// Stand-in for the DiskInfoToolkit package (namespace DiskInfoToolkit), which no package registry here
// serves. It holds only the members SysDiag calls and reports no disks: reading SMART and NVMe data
// needs the package's raw device queries, so the project's own WMI paths and "Unavailable" texts apply.
namespace DiskInfoToolkit;

public enum StorageBusType
{
    Unknown
}

public enum StorageTransportKind
{
    Unknown
}

public enum StorageHealthStatus
{
    Unknown
}

public sealed class CsmiInfo
{
    public string? NegotiatedLinkRateName { get; init; }
}

public sealed class StorageDevice
{
    public string? SerialNumber { get; init; }
    public string? ProductRevision { get; init; }
    public string? ProductName { get; init; }
    public string? DisplayName { get; init; }
    public string? DeviceDescription { get; init; }
    public string? DeviceTypeLabel { get; init; }
    public string? VendorName { get; init; }
    public string? SdProtocolName { get; init; }
    public string? HealthStatusReason { get; init; }
    public StorageBusType BusType { get; init; }
    public StorageTransportKind TransportKind { get; init; }
    public bool IsRemovable { get; init; }
    public uint? StorageDeviceNumber { get; init; }
    public ulong? DiskSizeBytes { get; init; }
    public ulong? TotalPartitionFreeSpaceBytes { get; init; }
    public IReadOnlyList<object>? Partitions { get; init; }
    public object? Nvme { get; init; }
    public CsmiInfo? Csmi { get; init; }
    public StorageHealthStatus? HealthStatus { get; init; }
    public int? Health { get; init; }
    public int? Temperature { get; init; }
    public int? TemperatureWarning { get; init; }
    public int? TemperatureCritical { get; init; }
    public int? WearLevelingCount { get; init; }
    public ulong? HostReads { get; init; }
    public ulong? HostWrites { get; init; }
    public ulong? NandWrites { get; init; }
    public ulong? PowerOnCount { get; init; }
    public ulong? PowerOnHours { get; init; }
}

public static class Storage
{
    public static IReadOnlyList<StorageDevice> GetDisks() => [];

    public static void Refresh(StorageDevice? device)
    {
    }

    public static void RefreshVolatileData(StorageDevice? device)
    {
    }
}
