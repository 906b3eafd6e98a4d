/*
 * Builds the power-on section. Hours come from the toolkit first and then from the reliability
 * counters. Count comes only from the toolkit. A missing value shows the reliability access note,
 * or "Unavailable" when there is no note.
 */
namespace Disks;

public sealed class DiskPowerOnInfo
{
    public string Hours { get; init; } = "Unavailable";
    public string Count { get; init; } = "Unavailable";

    internal static DiskPowerOnInfo FromContext(DiskDiagnosticContext context)
    {
        // The ?? takes the toolkit value whenever it is not null, even if the reliability counter
        // also has one.
        object? hoursValue = context.ToolkitStorage?.PowerOnHours ?? context.Reliability?.PowerOnHours;
        string unavailableReason = string.IsNullOrWhiteSpace(context.Reliability?.AccessNote)
            ? "Unavailable"
            : context.Reliability!.AccessNote;

        return new DiskPowerOnInfo
        {
            Hours = hoursValue is null ? unavailableReason : DiskText.FormatHours(hoursValue),
            Count = context.ToolkitStorage?.PowerOnCount is null
                ? unavailableReason
                : DiskText.OrUnavailable(context.ToolkitStorage.PowerOnCount)
        };
    }
}
