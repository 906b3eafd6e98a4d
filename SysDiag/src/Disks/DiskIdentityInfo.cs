/*
 * Copies a disk's identity fields from the diagnostic context into display strings. The disk
 * number is the only value that is checked or converted.
 */
namespace Disks;

public sealed class DiskIdentityInfo
{
    public string DiskNumber { get; init; } = "Unknown";
    public string DisplayName { get; init; } = "Unknown";
    public string Model { get; init; } = "Unknown";
    public string Vendor { get; init; } = "Unknown";
    public string Manufacturer { get; init; } = "Unknown";
    public string SerialNumber { get; init; } = "Unknown";
    public string FirmwareRevision { get; init; } = "Unknown";
    public string DevicePath { get; init; } = "Unknown";
    public string PnpDeviceId { get; init; } = "Unknown";

    /// <summary>
    /// A negative DiskNumber, such as -1, is treated as "not known" and shown as "Unknown". Zero
    /// and higher are printed as digits, e.g. 0 → "0". The string fields are copied as they are, so
    /// any fallback text comes from the context.
    /// </summary>
    internal static DiskIdentityInfo FromContext(DiskDiagnosticContext context) =>
        new()
        {
            DiskNumber = context.DiskNumber < 0 ? "Unknown" : context.DiskNumber.ToString(),
            DisplayName = context.DisplayName,
            Model = context.Model,
            Vendor = context.Vendor,
            Manufacturer = context.Manufacturer,
            SerialNumber = context.SerialNumber,
            FirmwareRevision = context.FirmwareRevision,
            DevicePath = context.DevicePath,
            PnpDeviceId = context.PnpDeviceId
        };
}
