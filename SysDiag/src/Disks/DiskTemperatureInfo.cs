/*
 * Builds the temperature section. Current comes from the toolkit first and then from the
 * reliability counters. Warning and Critical come only from the toolkit, and Maximum comes only
 * from the reliability counters. Any missing value shows the shared reason from
 * GetUnavailableReason.
 */
namespace Disks;

public sealed class DiskTemperatureInfo
{
    public string Current { get; init; } = "Unavailable";
    public string Warning { get; init; } = "Unavailable";
    public string Critical { get; init; } = "Unavailable";
    public string Maximum { get; init; } = "Unavailable";

    internal static DiskTemperatureInfo FromContext(DiskDiagnosticContext context)
    {
        // The cast to object? lets the two sources join through ?? as one type. The toolkit
        // reading wins whenever it is not null.
        object? currentValue = (object?)context.ToolkitStorage?.Temperature ?? context.Reliability?.Temperature;
        string unavailableReason = GetUnavailableReason(context);

        return new DiskTemperatureInfo
        {
            Current = currentValue is null ? unavailableReason : DiskText.FormatTemperature(currentValue),
            Warning = context.ToolkitStorage?.TemperatureWarning is null ? unavailableReason : DiskText.FormatTemperature(context.ToolkitStorage.TemperatureWarning),
            Critical = context.ToolkitStorage?.TemperatureCritical is null ? unavailableReason : DiskText.FormatTemperature(context.ToolkitStorage.TemperatureCritical),
            Maximum = context.Reliability?.TemperatureMax is null ? unavailableReason : DiskText.FormatTemperature(context.Reliability.TemperatureMax)
        };
    }

    /// <summary>
    /// Returns the reliability access note when it has text, and otherwise "Unavailable", so all
    /// four fields give the same reason.
    /// </summary>
    private static string GetUnavailableReason(DiskDiagnosticContext context) =>
        string.IsNullOrWhiteSpace(context.Reliability?.AccessNote)
            ? "Unavailable"
            : context.Reliability!.AccessNote!;
}
