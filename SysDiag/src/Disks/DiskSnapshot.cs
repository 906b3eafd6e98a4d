/*
 * Groups all display sections for one disk. Each section defaults to a fresh instance, so none is
 * ever null, even on a snapshot that is not built by DiskInventory. An unset section just shows
 * its own "Unknown" or "Unavailable" defaults.
 */
namespace Disks;

public sealed class DiskSnapshot
{
    public DiskIdentityInfo Identity { get; init; } = new();
    public DiskBusInfo Bus { get; init; } = new();
    public DiskOperationalInfo Operational { get; init; } = new();
    public DiskStorageInfo Storage { get; init; } = new();
    public DiskLinkSpeedInfo LinkSpeed { get; init; } = new();
    public DiskHealthInfo Health { get; init; } = new();
    public DiskTemperatureInfo Temperature { get; init; } = new();
    public DiskPowerOnInfo PowerOn { get; init; } = new();
    public DiskUsageInfo Usage { get; init; } = new();
    public DiskReliabilityInfo Reliability { get; init; } = new();
    public DiskEventLogInfo EventLog { get; init; } = new();
}
