/*
 * Picks one text to show for a disk's link speed, trying sources in a fixed order of priority.
 * First comes the toolkit's negotiated link rate, then the toolkit's bus or transport type. Next,
 * NVMe disks get their own message, and every other disk gets "Not Reported". Source records which
 * of these branches produced Mode.
 */
namespace Disks;

public sealed class DiskLinkSpeedInfo
{
    public string Mode { get; init; } = "Not Reported";
    public string Source { get; init; } = "Unavailable";

    internal static DiskLinkSpeedInfo FromContext(DiskDiagnosticContext context)
    {
        if (context.ToolkitStorage is not null)
        {
            // The empty fallback turns a null or blank rate name into "", which the check below
            // rejects. The check also rejects the placeholder names "Unknown" and "Unavailable",
            // in any letter case.
            string linkSpeed = DiskText.OrUnknown(context.ToolkitStorage.Csmi?.NegotiatedLinkRateName, string.Empty);
            if (!string.IsNullOrWhiteSpace(linkSpeed) &&
                !linkSpeed.Equals("Unknown", System.StringComparison.OrdinalIgnoreCase) &&
                !linkSpeed.Equals("Unavailable", System.StringComparison.OrdinalIgnoreCase))
            {
                return new DiskLinkSpeedInfo
                {
                    Mode = linkSpeed,
                    Source = "Negotiated link rate"
                };
            }

            // Uses the bus-type text from ToolkitBusType when it is not blank, and otherwise the
            // TransportKind text. The only result that skips this branch is "Not Reported", in any
            // letter case.
            string transportMode = DiskText.OrUnknown(DiskDiagnosticsSource.ToolkitBusType(context.ToolkitStorage), context.ToolkitStorage.TransportKind.ToString() ?? "Not Reported");
            if (!transportMode.Equals("Not Reported", System.StringComparison.OrdinalIgnoreCase))
            {
                return new DiskLinkSpeedInfo
                {
                    Mode = transportMode,
                    Source = "Reported by device"
                };
            }
        }

        // Reached when there is no toolkit data or neither toolkit value could be used. BusType is
        // compared in any letter case.
        if (context.BusType.Equals("NVMe", System.StringComparison.OrdinalIgnoreCase))
        {
            return new DiskLinkSpeedInfo
            {
                Mode = "Not reported for NVMe by current probes",
                Source = "Unavailable"
            };
        }

        return new DiskLinkSpeedInfo
        {
            Mode = "Not Reported",
            Source = "Unavailable"
        };
    }
}
