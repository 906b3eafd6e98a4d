namespace Disks;

public sealed class DiskBusInfo
{
    public string BusType { get; init; } = "Unknown";
    public string InterfaceType { get; init; } = "Unknown";
    public string DriveType { get; init; } = "Unknown";

    internal static DiskBusInfo FromContext(DiskDiagnosticContext context) =>
        new()
        {
            BusType = context.BusType,
            InterfaceType = context.InterfaceType,
            DriveType = context.MediaType
        };
}
