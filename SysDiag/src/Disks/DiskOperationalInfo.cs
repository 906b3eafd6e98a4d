/*
 * Maps a disk's Windows status and its four nullable flags into display text. Each flag shows
 * "Yes", "No" or "Unknown" when null.
 */
namespace Disks;

public sealed class DiskOperationalInfo
{
    public string WindowsStatus { get; init; } = "Unknown";
    public string BootDisk { get; init; } = "Unknown";
    public string SystemDisk { get; init; } = "Unknown";
    public string ReadOnly { get; init; } = "Unknown";
    public string Offline { get; init; } = "Unknown";

    internal static DiskOperationalInfo FromContext(DiskDiagnosticContext context) =>
        new()
        {
            WindowsStatus = context.WindowsStatus,
            BootDisk = DiskText.FormatBoolean(context.IsBoot),
            SystemDisk = DiskText.FormatBoolean(context.IsSystem),
            ReadOnly = DiskText.FormatBoolean(context.IsReadOnly),
            Offline = DiskText.FormatBoolean(context.IsOffline)
        };
}
