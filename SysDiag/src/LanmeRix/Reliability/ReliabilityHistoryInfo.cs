/*
 * Reads Windows Reliability Monitor data through two WMI queries, one for reliability records and
 * one for stability metrics. Each record gets a category and a severity, and the counts plus the
 * newest stability index become a list of findings and an overall status string. The public
 * constructor collects first and then builds findings. The internal constructor takes prepared
 * lists and only builds findings. A failure in one collection section is caught and stored in
 * Warnings, which BuildFindings turns into findings, so collection must finish before findings are
 * built.
 */
using System.Globalization;
using System.Management;

namespace LanmeRix.Reliability;

public class ReliabilityHistoryInfo
{
    /// <summary>
    /// Records are sorted newest first before this cap is applied, so only the 300 most recent
    /// survive and older ones are dropped.
    /// </summary>
    private const int MaximumRecords = 300;
    /// <summary>
    /// Applied the same way as the record cap: the 240 newest samples by TimeGenerated are kept.
    /// </summary>
    private const int MaximumStabilitySamples = 240;

    /// <summary>
    /// The initializer runs for both constructors, so this is the construction time even when the
    /// data was passed in rather than collected.
    /// </summary>
    public DateTime CollectedAt { get; private set; } = DateTime.Now;

    public List<ReliabilityRecordInfo> Records { get; private set; } = [];

    public List<ReliabilityStabilitySample> StabilitySamples { get; private set; } = [];

    public List<ReliabilityFinding> Findings { get; private set; } = [];

    public List<string> Warnings { get; private set; } = [];

    /// <summary>
    /// Picks the sample with the greatest TimeGenerated instead of trusting list order, and yields
    /// null when there are no samples. Samples whose date could not be read carry DateTime.MinValue
    /// and so never win unless they are the only samples.
    /// </summary>
    public double? LatestStabilityIndex =>
        StabilitySamples.OrderByDescending(sample => sample.TimeGenerated).FirstOrDefault()?.SystemStabilityIndex;

    public double? AverageStabilityIndex
    {
        get
        {
            // Average throws on an empty sequence, hence the count check. Samples whose index
            // could not be read hold 0 and pull the average down.
            return StabilitySamples.Count == 0 ? null : StabilitySamples.Average(sample => sample.SystemStabilityIndex);
        }
    }

    /// <summary>
    /// These counts match the exact strings produced by ClassifyRecord and SeverityForCategory, so
    /// renaming a category or severity there silently zeroes the matching count here.
    /// </summary>
    public int CriticalCount => Records.Count(record => record.Severity == "Critical");

    public int WarningCount => Records.Count(record => record.Severity == "Warning");

    public int AppFailureCount => Records.Count(record => record.Category == "Application failure");

    public int WindowsFailureCount => Records.Count(record => record.Category == "Windows failure");

    public int UpdateOrInstallCount => Records.Count(record =>
        record.Category == "Windows Update" ||
        record.Category == "Install / uninstall");

    public string OverallStatus
    {
        get
        {
            // A null index fails the `is < 5` pattern, so missing stability data alone never
            // raises the status. Example: latest index 6.2 with no Critical or Warning records
            // gives "Review recommended".
            if (CriticalCount > 0 || LatestStabilityIndex is < 5)
            {
                return "Reliability issues found";
            }

            if (WarningCount > 0 || LatestStabilityIndex is < 7)
            {
                return "Review recommended";
            }

            return "Reliability looks stable";
        }
    }

    public ReliabilityHistoryInfo()
    {
        // Collect fills Warnings, and BuildFindings reads it, so this order is required.
        Collect();
        BuildFindings();
    }

    /// <summary>
    /// The passed lists are stored by reference, not copied. Warnings stays empty because nothing
    /// is collected.
    /// </summary>
    internal ReliabilityHistoryInfo(List<ReliabilityRecordInfo> records, List<ReliabilityStabilitySample> stabilitySamples)
    {
        Records = records;
        StabilitySamples = stabilitySamples;
        BuildFindings();
    }

    private void Collect()
    {
        // Each section is wrapped separately, so a failing records query still lets the stability
        // query run. On failure the property keeps its initial empty list.
        TryCollect("Reliability records", () => { Records = ReadReliabilityRecords(); });
        TryCollect("Reliability stability metrics", () => { StabilitySamples = ReadStabilitySamples(); });
    }

    private void TryCollect(string section, Action collect)
    {
        try
        {
            collect();
        }
        catch (Exception exception)
        {
            // Produces text such as "Reliability records: ManagementException - " followed by the
            // exception's message. BuildFindings later shows this as a finding detail.
            Warnings.Add($"{section}: {exception.GetType().Name} - {exception.Message}");
        }
    }

    private void BuildFindings()
    {
        // Null here means no stability samples were returned or the query failed.
        if (LatestStabilityIndex is null)
        {
            Findings.Add(new ReliabilityFinding(
                "Warning",
                "No stability index",
                "Windows did not return stability index samples.",
                "The RAC/diagnostic history service may not have data yet, or Reliability Monitor data may be unavailable.",
                "Win32_ReliabilityStabilityMetrics"));
        }
        else
        {
            var index = LatestStabilityIndex.Value;
            // Uses the same thresholds as OverallStatus. For example, 4.9 gives Critical, 6.5
            // gives Warning, and exactly 7 gives Healthy.
            var severity = index < 5 ? "Critical" : index < 7 ? "Warning" : "Healthy";
            Findings.Add(new ReliabilityFinding(
                severity,
                "Stability index",
                $"Latest score is {index.ToString("0.##", CultureInfo.InvariantCulture)} out of 10.",
                "A low score means Windows recently saw crashes, failed installs, or other reliability events.",
                "Reliability Monitor stability metrics"));
        }

        if (CriticalCount > 0)
        {
            Findings.Add(new ReliabilityFinding(
                "Critical",
                "Recent critical reliability events",
                $"{CriticalCount} critical reliability record(s) were found.",
                "Use the Records list below to review the most severe entries and compare nearby changes.",
                "Application failures, Windows failures, and update failures are treated as critical."));
        }

        if (AppFailureCount > 0)
        {
            // The newest application failure supplies the detail text. The "g" format in the
            // interpolation uses the current culture.
            var latest = Records
                .Where(record => record.Category == "Application failure")
                .OrderByDescending(record => record.TimeGenerated)
                .FirstOrDefault();
            Findings.Add(new ReliabilityFinding(
                "Warning",
                "Application crashes or hangs",
                $"{AppFailureCount} application reliability record(s) were found.",
                "If the same app appears repeatedly, compare its first failure with driver, update, and install events.",
                latest is null ? "Application failure records" : $"Latest: {latest.ProductName} at {latest.TimeGenerated:g}"));
        }

        if (WindowsFailureCount > 0)
        {
            Findings.Add(new ReliabilityFinding(
                "Critical",
                "Windows reliability failures",
                $"{WindowsFailureCount} Windows failure record(s) were found.",
                "Check crash dumps, Kernel-Power, WHEA, disk, display, and driver events around the same timestamps.",
                "Windows failure reliability records"));
        }

        if (UpdateOrInstallCount > 0)
        {
            Findings.Add(new ReliabilityFinding(
                "Info",
                "Update or installer activity",
                $"{UpdateOrInstallCount} update/install reliability record(s) were found.",
                "Use this as change history. Failures shortly after installs are strong correlation clues.",
                "Windows Update and installer reliability records"));
        }

        // Entries here come only from TryCollect, one per failed section.
        foreach (var warning in Warnings)
        {
            Findings.Add(new ReliabilityFinding(
                "Warning",
                "Partial reliability data",
                warning,
                "Reliability Monitor data can be unavailable on fresh installs, disabled diagnostics, or restricted systems.",
                "Collection warning"));
        }

        if (Findings.Count == 0)
        {
            Findings.Add(new ReliabilityFinding(
                "Healthy",
                "No reliability issues found",
                "Windows did not return notable reliability records.",
                "Keep checking this page after crashes, failed installs, or update problems.",
                "Win32_ReliabilityRecords"));
        }
    }

    private static List<ReliabilityRecordInfo> ReadReliabilityRecords()
    {
        var records = new List<ReliabilityRecordInfo>();
        // Queries every reliability record in root\CIMV2. The searcher is disposed when the method
        // returns.
        using var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ReliabilityRecords");

        foreach (ManagementObject item in searcher.Get())
        {
            // Each WMI object is disposed as soon as its properties have been copied into plain
            // values.
            using (item)
            {
                var timeGenerated = ReadDate(item["TimeGenerated"]);
                var sourceName = ReadString(item, "SourceName", "Unknown source");
                var eventId = ReadUInt32(item, "EventIdentifier");
                var productName = ReadString(item, "ProductName", "Unknown product");
                var message = ReadString(item, "Message");
                var logFile = ReadString(item, "Logfile");
                var user = ReadString(item, "User");
                var computer = ReadString(item, "ComputerName");
                // Category is decided first because SeverityForCategory depends on it.
                var category = ClassifyRecord(sourceName, eventId, productName, message);
                var severity = SeverityForCategory(category, sourceName, eventId, message);

                records.Add(new ReliabilityRecordInfo(
                    timeGenerated,
                    category,
                    severity,
                    productName,
                    sourceName,
                    eventId,
                    logFile,
                    Trim(message, 900),
                    user,
                    computer));
            }
        }

        // Sorting before Take is what makes the cap keep the newest records rather than whichever
        // WMI returned first.
        return records.OrderByDescending(record => record.TimeGenerated).Take(MaximumRecords).ToList();
    }

    private static List<ReliabilityStabilitySample> ReadStabilitySamples()
    {
        var samples = new List<ReliabilityStabilitySample>();
        using var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ReliabilityStabilityMetrics");

        foreach (ManagementObject item in searcher.Get())
        {
            using (item)
            {
                samples.Add(new ReliabilityStabilitySample(
                    ReadDate(item["TimeGenerated"]),
                    ReadDate(item["StartMeasurementDate"]),
                    ReadDate(item["EndMeasurementDate"]),
                    ReadDouble(item["SystemStabilityIndex"])));
            }
        }

        return samples.OrderByDescending(sample => sample.TimeGenerated).Take(MaximumStabilitySamples).ToList();
    }

    /// <summary>
    /// Rules are checked in order and the first match wins, so their order decides overlapping
    /// cases. Example: source "Windows Error Reporting" with event 1001 is excluded from the
    /// application rule and falls to "Windows failure". The "update" and "installed" checks are
    /// broad substrings over source, product and message. Dutch phrases sit alongside the English
    /// ones for localized messages.
    /// </summary>
    internal static string ClassifyRecord(string source, uint eventId, string product, string message)
    {
        var text = $"{source} {product} {message}";

        // Event ids 1000–1002 count as application failures only when the source is not Windows
        // Error Reporting and no text mentions BugCheck. Those records are left for the Windows
        // failure rule.
        if (source.Contains("Application Error", StringComparison.OrdinalIgnoreCase) ||
            source.Contains("Application Hang", StringComparison.OrdinalIgnoreCase) ||
            (eventId is 1000 or 1001 or 1002 &&
             !source.Contains("Windows Error Reporting", StringComparison.OrdinalIgnoreCase) &&
             !text.Contains("BugCheck", StringComparison.OrdinalIgnoreCase)) ||
            text.Contains("faulting application", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("toepassingsnaam met fout", StringComparison.OrdinalIgnoreCase))
        {
            return "Application failure";
        }

        if (source.Contains("Windows Error Reporting", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("BlueScreen", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("BugCheck", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("LiveKernelEvent", StringComparison.OrdinalIgnoreCase))
        {
            return "Windows failure";
        }

        // "KB" is a case-insensitive substring of the product name, so any product containing
        // those letters lands here.
        if (source.Contains("WindowsUpdate", StringComparison.OrdinalIgnoreCase) ||
            source.Contains("Windows Update", StringComparison.OrdinalIgnoreCase) ||
            product.Contains("KB", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("update", StringComparison.OrdinalIgnoreCase))
        {
            return "Windows Update";
        }

        // Reached only when no update rule matched, so a message containing both "update" and
        // "installed" is classed as Windows Update.
        if (source.Contains("MsiInstaller", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("installed", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("geïnstalleerd", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("uninstalled", StringComparison.OrdinalIgnoreCase))
        {
            return "Install / uninstall";
        }

        if (text.Contains("driver", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("device", StringComparison.OrdinalIgnoreCase))
        {
            return "Driver / device";
        }

        return "System event";
    }

    /// <summary>
    /// Application and Windows failures are always Critical. Update records become Critical when
    /// the message contains "fail" or its Dutch counterpart, or when the event id is 20, 25 or 31.
    /// For records built by ReadReliabilityRecords, only "Driver / device" yields "Warning", so
    /// WarningCount counts exactly those.
    /// </summary>
    internal static string SeverityForCategory(string category, string source, uint eventId, string message)
    {
        if (category is "Application failure" or "Windows failure")
        {
            return "Critical";
        }

        if (category == "Windows Update" &&
            (message.Contains("fail", StringComparison.OrdinalIgnoreCase) ||
             message.Contains("mislukt", StringComparison.OrdinalIgnoreCase) ||
             eventId is 20 or 25 or 31))
        {
            return "Critical";
        }

        if (category == "Driver / device")
        {
            return "Warning";
        }

        return "Info";
    }

    /// <summary>
    /// WMI normally returns dates as DMTF strings, which ManagementDateTimeConverter parses. If
    /// that throws, the text is parsed in the current culture as local time. Empty or unparseable
    /// input gives DateTime.MinValue, which sorts as the oldest entry.
    /// </summary>
    private static DateTime ReadDate(object? value)
    {
        switch (value)
        {
            case DateTime dateTime:
                return dateTime;
            default:
            {
                var text = value?.ToString() ?? "";
                if (string.IsNullOrWhiteSpace(text))
                {
                    return DateTime.MinValue;
                }

                try
                {
                    return ManagementDateTimeConverter.ToDateTime(text);
                }
                catch
                {
                    return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out var parsed) ? parsed : DateTime.MinValue;
                }
            }
        }
    }

    private static string ReadString(ManagementBaseObject item, string name, string fallback = "")
    {
        // Missing, null and whitespace-only values all fall back, and real values are trimmed.
        var text = item[name]?.ToString();
        return string.IsNullOrWhiteSpace(text) ? fallback : text.Trim();
    }

    private static uint ReadUInt32(ManagementBaseObject item, string name)
    {
        // A value that is already a uint is used directly. Otherwise its text is parsed with the
        // invariant culture, and anything else, including null, gives 0.
        return item[name] switch
        {
            uint value => value,
            var value when uint.TryParse(value?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) => number,
            _ => 0
        };
    }

    private static double ReadDouble(object? value)
    {
        // A float is widened to double, and other values are parsed as text in the current
        // culture. Unreadable values become 0, which BuildFindings reports as a Critical stability
        // score.
        return value switch
        {
            double number => number,
            float number => number,
            var number when double.TryParse(number?.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out var parsed) => parsed,
            _ => 0
        };
    }

    /// <summary>
    /// Whitespace-only input becomes empty. Otherwise line breaks and tabs are collapsed, and
    /// over-long text is cut.
    /// </summary>
    private static string Trim(string value, int maximumLength)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "";
        }

        // Splitting on CR, LF and tab with empty entries removed turns "a\r\n\tb" into "a b". Runs
        // of ordinary spaces are left as they are.
        var normalized = string.Join(" ", value.Split(['\r', '\n', '\t'], StringSplitOptions.RemoveEmptyEntries)).Trim();
        // Example with maximumLength 900: a 1000-character text keeps its first 899 characters
        // plus "...", which is 902 characters in total.
        return normalized.Length <= maximumLength ? normalized : normalized[..(maximumLength - 1)] + "...";
    }
}
