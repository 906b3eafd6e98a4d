/*
 * Holds the switches that choose which identifying details a support bundle redacts and which
 * diagnostic sections it keeps.
 */
namespace SupportBundle;

public sealed class SupportBundlePrivacyOptions
{
    public bool RedactUserName { get; set; }
    public bool RedactMachineName { get; set; }
    public bool RedactSerialNumbers { get; set; }
    public bool RedactIpAddresses { get; set; }
    public bool RedactFilePaths { get; set; }
    public bool IncludeCrashDumpSummaries { get; set; } = true;
    public bool IncludeRawLogs { get; set; } = true;

    /// <summary>
    /// Each read of Default or SharingSafe builds a new instance, so changing one caller's copy
    /// never alters the preset for anyone else.
    /// </summary>
    public static SupportBundlePrivacyOptions Default => new();

    public static SupportBundlePrivacyOptions SharingSafe => new()
    {
        RedactUserName = true,
        RedactMachineName = true,
        RedactSerialNumbers = true,
        RedactIpAddresses = true,
        RedactFilePaths = true,
        IncludeCrashDumpSummaries = true,
        IncludeRawLogs = false
    };
}
