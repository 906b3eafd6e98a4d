/*
 * Builds the health section of a disk from the overall status and the optional toolkit readings,
 * using "Unavailable" when toolkit data is absent.
 */
namespace Disks;

public sealed class DiskHealthInfo
{
    public string Status { get; init; } = "Unknown";
    public string SmartStatus { get; init; } = "Unavailable";
    public string Life { get; init; } = "Unavailable";

    /// <summary>
    /// Life and SmartStatus both come from ToolkitStorage, so a disk without toolkit data shows
    /// "Unavailable" for both.
    /// </summary>
    internal static DiskHealthInfo FromContext(DiskDiagnosticContext context) =>
        new()
        {
            Status = context.HealthStatus,
            SmartStatus = DiskText.OrUnknown(context.ToolkitStorage?.HealthStatus?.ToString(), "Unavailable"),
            Life = DiskText.FormatPercentage(context.ToolkitStorage?.Health)
        };
}
