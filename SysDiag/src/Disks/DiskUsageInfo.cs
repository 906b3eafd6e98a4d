/*
 * Builds the usage and wear section, mostly from toolkit counters. Each missing value shows the
 * reliability access note, or "Unavailable" when there is no note. Wear is the only field with a
 * second source.
 */
namespace Disks;

public sealed class DiskUsageInfo
{
    public string HostReads { get; init; } = "Unavailable";
    public string HostWrites { get; init; } = "Unavailable";
    public string NandWrites { get; init; } = "Unavailable";
    public string WearLevelingCount { get; init; } = "Unavailable";
    public string Wear { get; init; } = "Unavailable";

    internal static DiskUsageInfo FromContext(DiskDiagnosticContext context)
    {
        string unavailableReason = string.IsNullOrWhiteSpace(context.Reliability?.AccessNote)
            ? "Unavailable"
            : context.Reliability!.AccessNote;

        return new DiskUsageInfo
        {
            HostReads = FormatGigabytes(context.ToolkitStorage?.HostReads, unavailableReason),
            HostWrites = FormatGigabytes(context.ToolkitStorage?.HostWrites, unavailableReason),
            NandWrites = FormatGigabytes(context.ToolkitStorage?.NandWrites, unavailableReason),
            WearLevelingCount = context.ToolkitStorage?.WearLevelingCount is null
                ? unavailableReason
                : DiskText.OrUnavailable(context.ToolkitStorage.WearLevelingCount),
            Wear = context.ToolkitStorage?.Health is null && context.Reliability?.Wear is null
                ? unavailableReason
                : DiskText.FormatPercentage((object?)context.ToolkitStorage?.Health ?? context.Reliability?.Wear)
        };
    }

    /// <summary>
    /// Appends " GB" without scaling, so the value is shown as given: 1234 → "1234 GB".
    /// </summary>
    private static string FormatGigabytes(object? value, string unavailableReason) =>
        value is null ? unavailableReason : $"{DiskText.OrUnavailable(value)} GB";
}
