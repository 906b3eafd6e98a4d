/*
 * Fills the reliability section from the optional reliability counter data, with one field per
 * counter. Access shows the counter access note, or a fixed phrase when the note is blank. Unlike
 * the other sections, a missing counter here always shows "Unavailable" rather than the access
 * note. If Reliability is null, every counter field comes out as "Unavailable".
 */
namespace Disks;

public sealed class DiskReliabilityInfo
{
    public string Access { get; init; } = "Unavailable";
    public string ManufactureDate { get; init; } = "Unavailable";
    public string ReadErrorsCorrected { get; init; } = "Unavailable";
    public string ReadErrorsTotal { get; init; } = "Unavailable";
    public string ReadErrorsUncorrected { get; init; } = "Unavailable";
    public string WriteErrorsCorrected { get; init; } = "Unavailable";
    public string WriteErrorsTotal { get; init; } = "Unavailable";
    public string WriteErrorsUncorrected { get; init; } = "Unavailable";
    public string ReadLatencyMax { get; init; } = "Unavailable";
    public string WriteLatencyMax { get; init; } = "Unavailable";
    public string LoadUnloadCycles { get; init; } = "Unavailable";
    public string LoadUnloadCycleLimit { get; init; } = "Unavailable";
    public string StartStopCycles { get; init; } = "Unavailable";
    public string StartStopCycleLimit { get; init; } = "Unavailable";

    internal static DiskReliabilityInfo FromContext(DiskDiagnosticContext context)
    {
        // data may be null, which is why every read below goes through ?.
        DiskReliabilityCounterData? data = context.Reliability;
        // A null or whitespace-only note, or null data, selects the fixed phrase. Otherwise the
        // note is shown word for word.
        string unavailableReason = string.IsNullOrWhiteSpace(data?.AccessNote)
            ? "Available or unsupported fields"
            : data.AccessNote;

        return new DiskReliabilityInfo
        {
            Access = unavailableReason,
            ManufactureDate = DiskText.OrUnknown(data?.ManufactureDate, "Unavailable"),
            ReadErrorsCorrected = DiskText.OrUnavailable(data?.ReadErrorsCorrected),
            ReadErrorsTotal = DiskText.OrUnavailable(data?.ReadErrorsTotal),
            ReadErrorsUncorrected = DiskText.OrUnavailable(data?.ReadErrorsUncorrected),
            WriteErrorsCorrected = DiskText.OrUnavailable(data?.WriteErrorsCorrected),
            WriteErrorsTotal = DiskText.OrUnavailable(data?.WriteErrorsTotal),
            WriteErrorsUncorrected = DiskText.OrUnavailable(data?.WriteErrorsUncorrected),
            ReadLatencyMax = DiskText.OrUnavailable(data?.ReadLatencyMax),
            WriteLatencyMax = DiskText.OrUnavailable(data?.WriteLatencyMax),
            LoadUnloadCycles = DiskText.OrUnavailable(data?.LoadUnloadCycleCount),
            LoadUnloadCycleLimit = DiskText.OrUnavailable(data?.LoadUnloadCycleCountMax),
            StartStopCycles = DiskText.OrUnavailable(data?.StartStopCycleCount),
            StartStopCycleLimit = DiskText.OrUnavailable(data?.StartStopCycleCountMax)
        };
    }
}
