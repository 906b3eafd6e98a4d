/*
 * Hold the results of a security posture check: the state of a BitLocker volume, the Device Guard
 * state, and individual findings with severity and recommendation. Each class is a plain data
 * holder. Its values are set in the constructor and have private setters, so code outside the
 * class cannot change them after construction.
 */
namespace SecurityPosture;

public class BitLockerVolumeInfo
{
    public string Volume { get; private set; }
    public string ProtectionStatus { get; private set; }
    public string ConversionStatus { get; private set; }
    public string EncryptionMethod { get; private set; }
    public bool IsSystemDrive { get; private set; }

    public BitLockerVolumeInfo(
        string volume,
        string protectionStatus,
        string conversionStatus,
        string encryptionMethod,
        bool isSystemDrive)
    {
        // A null or blank volume name is stored as "Unknown volume". All other strings are stored
        // exactly as passed, including null.
        Volume = string.IsNullOrWhiteSpace(volume) ? "Unknown volume" : volume;
        ProtectionStatus = protectionStatus;
        ConversionStatus = conversionStatus;
        EncryptionMethod = encryptionMethod;
        IsSystemDrive = isSystemDrive;
    }
}

public class DeviceGuardInfo
{
    public string Summary { get; private set; }
    public bool IsRunning { get; private set; }
    public string ConfiguredServices { get; private set; }
    public string RunningServices { get; private set; }
    public string Details { get; private set; }

    public DeviceGuardInfo(
        string summary,
        bool isRunning,
        string configuredServices,
        string runningServices,
        string details)
    {
        Summary = summary;
        IsRunning = isRunning;
        ConfiguredServices = configuredServices;
        RunningServices = runningServices;
        Details = details;
    }

    /// <summary>
    /// Used when the Device Guard state cannot be read. Every field is set to "Unknown" or false,
    /// and only the details text changes.
    /// </summary>
    public static DeviceGuardInfo Unknown(string details)
    {
        return new DeviceGuardInfo("Unknown", false, "Unknown", "Unknown", details);
    }
}

public class SecurityPostureFinding
{
    public string Category { get; private set; }
    public string Status { get; private set; }
    public string Severity { get; private set; }
    public string Detail { get; private set; }
    public string Recommendation { get; private set; }

    /// <summary>
    /// All five values are free text and are stored without checks. Severity and Status are not
    /// limited to any fixed set of values.
    /// </summary>
    public SecurityPostureFinding(
        string category,
        string status,
        string severity,
        string detail,
        string recommendation)
    {
        Category = category;
        Status = status;
        Severity = severity;
        Detail = detail;
        Recommendation = recommendation;
    }
}
