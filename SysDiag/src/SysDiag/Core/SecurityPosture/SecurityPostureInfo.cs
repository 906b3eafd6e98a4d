/*
 * Gathers a snapshot of Windows security settings from the registry, WMI and a Windows Update
 * reader, grades each area as a finding with a severity, and rolls the findings up into an issue
 * count and an overall verdict. Building a SecurityPostureInfo does all of this work. It seeds
 * placeholder values, runs each reader through TryCollect so a failing source becomes a warning
 * string instead of an exception, and then builds findings from whatever was read. The Defender,
 * firewall and UAC classes at the end hold the values that were read and derive summary text and
 * enabled checks from them.
 */
using Hardware;
using SecurityPosture;
using WinUpdates;
using Microsoft.Win32;
using System.Management;

namespace SysDiag.Core.SecurityPosture;

/// <summary>
/// Every value is read once, inside the constructor, so each instance is a fixed snapshot. Setters
/// are private and nothing reads the sources again.
/// </summary>
public class SecurityPostureInfo
{
    /// <summary>
    /// Stays "Unknown" only when the Secure Boot read throws, because ReadSecureBoot itself always
    /// returns one of three other strings.
    /// </summary>
    public string SecureBoot { get; private set; } = "Unknown";
    public TpmInfo Tpm { get; private set; }
    public SecurityDefenderInfo Defender { get; private set; }
    public SecurityFirewallInfo Firewall { get; private set; }
    public SecurityUacInfo Uac { get; private set; }
    /// <summary>
    /// Replaced as a whole by ReadBitLockerVolumes. If that read throws, the list stays empty and
    /// BuildFindings reports that no volumes were reported.
    /// </summary>
    public List<BitLockerVolumeInfo> BitLockerVolumes { get; private set; } = new List<BitLockerVolumeInfo>();
    public DeviceGuardInfo DeviceGuard { get; private set; }
    /// <summary>
    /// Stays false when the update reader throws, so a failed read adds no pending-reboot finding
    /// and only adds a collection warning.
    /// </summary>
    public bool UpdateRebootRequired { get; private set; }
    public List<SecurityPostureFinding> Findings { get; private set; } = new List<SecurityPostureFinding>();
    public List<string> Warnings { get; private set; } = new List<string>();

    /// <summary>
    /// Counts findings graded Warning or Critical. Healthy findings are not counted, and each
    /// collection warning adds one to the count.
    /// </summary>
    public int IssueCount => Findings.Count(finding => finding.Severity == "Warning" || finding.Severity == "Critical");

    public string OverallStatus
    {
        get
        {
            // Critical is checked first, so a single Critical finding wins even when Warnings are
            // also present.
            if (Findings.Any(finding => finding.Severity == "Critical"))
            {
                return "Attention required";
            }

            if (Findings.Any(finding => finding.Severity == "Warning"))
            {
                return "Review recommended";
            }

            return "Looks good";
        }
    }

    public SecurityPostureInfo()
    {
        // Placeholders are set before collection so that a reader that throws still leaves a
        // non-null object. BuildFindings dereferences each of these objects.
        Tpm = new TpmInfo();
        Defender = SecurityDefenderInfo.Unknown("Defender status has not been read.");
        Firewall = new SecurityFirewallInfo("Unknown", "Unknown", "Unknown");
        Uac = new SecurityUacInfo(false, 0, false);
        DeviceGuard = DeviceGuardInfo.Unknown("Device Guard status has not been read.");

        // Collection must run before BuildFindings, because findings read the collected values and
        // turn each entry already in Warnings into its own finding.
        Collect();
        BuildFindings();
    }

    private void Collect()
    {
        TryCollect("Secure Boot", () => SecureBoot = ReadSecureBoot());
        TryCollect("Defender", () => Defender = ReadDefender());
        TryCollect("Firewall", () => Firewall = ReadFirewall());
        TryCollect("UAC", () => Uac = ReadUac());
        TryCollect("BitLocker", () => BitLockerVolumes = ReadBitLockerVolumes());
        TryCollect("Device Guard", () => DeviceGuard = ReadDeviceGuard());
        // Only RebootRequired is kept from the update reader's result.
        TryCollect("Windows Update reboot state", () =>
        {
            var updateReader = new UpdateSystemStatusReader();
            UpdateRebootRequired = updateReader.Read().RebootRequired;
        });
    }

    /// <summary>
    /// Catches any exception from one reader so the remaining sections still run. The section label
    /// is recorded together with the exception's type name and message.
    /// </summary>
    private void TryCollect(string section, Action collect)
    {
        try
        {
            collect();
        }
        catch (Exception ex)
        {
            // For example, a failed UAC read that throws InvalidOperationException records "UAC:
            // InvalidOperationException - " followed by the exception message.
            Warnings.Add($"{section}: {ex.GetType().Name} - {ex.Message}");
        }
    }

    private void BuildFindings()
    {
        // "Enabled" is graded Healthy and "Unsupported/Unknown" is graded Warning. "Disabled" is
        // graded Critical, and so is the placeholder "Unknown", because it does not contain
        // "Unsupported".
        AddFinding(
            "Secure Boot",
            SecureBoot,
            SecureBoot.Equals("Enabled", StringComparison.OrdinalIgnoreCase) ? "Healthy" : SecureBoot.Contains("Unsupported", StringComparison.OrdinalIgnoreCase) ? "Warning" : "Critical",
            SecureBoot.Equals("Enabled", StringComparison.OrdinalIgnoreCase) ? "Boot integrity protection is enabled." : "Secure Boot is disabled or unavailable.",
            "Enable Secure Boot in firmware when the machine and OS install support it.");

        // The TPM status and details come straight from TpmInfo. A TPM that is not ready is graded
        // Warning, never Critical.
        AddFinding(
            "TPM",
            Tpm.SpecificationSummary,
            Tpm.IsReady ? "Healthy" : "Warning",
            Tpm.ReadinessDetails,
            "For Windows 11 and modern credential protection, TPM 2.0 should be present and ready.");

        // Both antivirus and real-time protection must be on to be graded Healthy. The placeholder
        // status "Unknown" is graded Warning, and "Protection incomplete" is graded Critical.
        AddFinding(
            "Microsoft Defender",
            Defender.Status,
            Defender.AntivirusEnabled && Defender.RealTimeProtectionEnabled ? "Healthy" : Defender.Status.Contains("Unknown", StringComparison.OrdinalIgnoreCase) ? "Warning" : "Critical",
            Defender.Details,
            "Make sure antivirus and real-time protection are enabled unless another trusted security product is active.");

        // A profile that reads "Unknown" also fails AllEnabled, so an unreadable profile is graded
        // Warning just like a disabled one.
        AddFinding(
            "Firewall",
            Firewall.Summary,
            Firewall.AllEnabled ? "Healthy" : "Warning",
            "Domain, Private, and Public firewall profile states.",
            "Keep all Windows Firewall profiles enabled unless another managed firewall enforces policy.");

        // Only EnableLua decides the grade here. The prompt-behavior setting does not affect it.
        AddFinding(
            "User Account Control",
            Uac.Summary,
            Uac.EnableLua ? "Healthy" : "Critical",
            "UAC limits silent elevation and helps separate administrator actions from normal app execution.",
            "Keep UAC enabled. Lowering prompts reduces protection.");

        // An empty list covers two cases: no volumes were returned, or the WMI read failed.
        if (BitLockerVolumes.Count == 0)
        {
            AddFinding(
                "BitLocker",
                "No BitLocker volumes reported",
                "Warning",
                "Windows did not report BitLocker volume status.",
                "Check whether BitLocker is supported and enabled for system drives.");
        }
        else
        {
            // The grade looks only at the volume flagged as the system drive. Protection on other
            // volumes does not count, and only "On" matches among the formatted protection states.
            var systemProtected = BitLockerVolumes.Any(volume => volume.IsSystemDrive && volume.ProtectionStatus.Contains("On", StringComparison.OrdinalIgnoreCase));
            AddFinding(
                "BitLocker",
                systemProtected ? "System volume protected" : "System volume not protected",
                systemProtected ? "Healthy" : "Warning",
                "BitLocker protects data if the device is lost or removed.",
                "Enable BitLocker on the operating system volume where supported.");
        }

        // IsRunning is true when VBS is running or when any running-service code is nonzero.
        AddFinding(
            "Virtualization-based security",
            DeviceGuard.Summary,
            DeviceGuard.IsRunning ? "Healthy" : "Warning",
            DeviceGuard.Details,
            "VBS and related services improve isolation for credential and kernel protections on supported hardware.");

        if (UpdateRebootRequired)
        {
            AddFinding("Pending reboot", "Restart required", "Warning", "Windows Update reports that a reboot is pending.", "Restart when possible so security fixes finish applying.");
        }

        // Runs last, so each collection warning appears after the area findings, one "Partial
        // data" finding per warning.
        foreach (var warning in Warnings)
        {
            AddFinding("Collection warning", "Partial data", "Warning", warning, "Some Windows security providers may require administrator rights or may be unavailable on this edition.");
        }
    }

    private void AddFinding(string category, string status, string severity, string detail, string recommendation)
    {
        Findings.Add(new SecurityPostureFinding(category, status, severity, detail, recommendation));
    }

    private static string ReadSecureBoot()
    {
        const string keyPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\SecureBoot\State";
        // Registry.GetValue returns null when the key is missing, and it returns the default when
        // only the value is missing.
        var value = Registry.GetValue(keyPath, "UEFISecureBootEnabled", null);
        // A DWORD arrives as an int. The value 1 reads as Enabled, any other int as Disabled, and
        // a missing or non-int value as "Unsupported/Unknown".
        return value as int? == 1 ? "Enabled" : value is int ? "Disabled" : "Unsupported/Unknown";
    }

    private static SecurityDefenderInfo ReadDefender()
    {
        using var searcher = new ManagementObjectSearcher(
            new ManagementScope(@"\\.\root\Microsoft\Windows\Defender"),
            new ObjectQuery("SELECT * FROM MSFT_MpComputerStatus"));
        using var results = searcher.Get();
        // Only the first status instance is used, and a query that returns nothing yields the
        // Unknown placeholder.
        var statusObject = results.Cast<ManagementObject>().FirstOrDefault();

        if (statusObject is null)
        {
            return SecurityDefenderInfo.Unknown("Microsoft Defender did not return a status object.");
        }

        // Disposes the chosen status object once all of its properties have been read.
        using var status = statusObject;
        var antivirusEnabled = ReadBool(status, "AntivirusEnabled");
        var realTimeProtectionEnabled = ReadBool(status, "RealTimeProtectionEnabled");
        var antispywareEnabled = ReadBool(status, "AntispywareEnabled");
        var behaviorMonitorEnabled = ReadBool(status, "BehaviorMonitorEnabled");

        return new SecurityDefenderInfo(
            antivirusEnabled,
            realTimeProtectionEnabled,
            antispywareEnabled,
            behaviorMonitorEnabled,
            ReadString(status, "AntivirusSignatureVersion"),
            ReadDate(status, "AntivirusSignatureLastUpdated"),
            ReadDate(status, "QuickScanEndTime"),
            ReadDate(status, "FullScanEndTime"),
            antivirusEnabled && realTimeProtectionEnabled ? "Protected" : "Protection incomplete",
            BuildDefenderProtectionSummary(antivirusEnabled, realTimeProtectionEnabled, antispywareEnabled, behaviorMonitorEnabled));
    }

    private static SecurityFirewallInfo ReadFirewall()
    {
        // The registry key named StandardProfile supplies the Private profile value.
        return new SecurityFirewallInfo(
            ReadFirewallProfile("DomainProfile"),
            ReadFirewallProfile("StandardProfile"),
            ReadFirewallProfile("PublicProfile"));
    }

    private static string ReadFirewallProfile(string profile)
    {
        const string basePath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy";
        var value = Registry.GetValue($@"{basePath}\{profile}", "EnableFirewall", null);
        // Uses the same three-way mapping as Secure Boot, except that a missing value maps to
        // "Unknown".
        return value as int? == 1 ? "Enabled" : value is int ? "Disabled" : "Unknown";
    }

    private static SecurityUacInfo ReadUac()
    {
        const string path = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
        // ReadRegistryInt turns a missing value into 0. A missing EnableLUA therefore counts as
        // UAC disabled, and a missing ConsentPromptBehaviorAdmin shows as "Elevate without
        // prompting".
        var enableLua = ReadRegistryInt(path, "EnableLUA");
        var consentPromptBehaviorAdmin = ReadRegistryInt(path, "ConsentPromptBehaviorAdmin");
        var promptOnSecureDesktop = ReadRegistryInt(path, "PromptOnSecureDesktop");

        return new SecurityUacInfo(enableLua == 1, consentPromptBehaviorAdmin, promptOnSecureDesktop == 1);
    }

    private static List<BitLockerVolumeInfo> ReadBitLockerVolumes()
    {
        var volumes = new List<BitLockerVolumeInfo>();
        using var searcher = new ManagementObjectSearcher(
            new ManagementScope(@"\\.\root\CIMV2\Security\MicrosoftVolumeEncryption"),
            new ObjectQuery("SELECT * FROM Win32_EncryptableVolume"));

        foreach (ManagementObject volume in searcher.Get())
        {
            // Disposes each volume object at the end of its loop pass.
            using var encryptableVolume = volume;
            var drive = ReadString(encryptableVolume, "DriveLetter");
            volumes.Add(new BitLockerVolumeInfo(
                string.IsNullOrWhiteSpace(drive) ? ReadString(encryptableVolume, "PersistentVolumeID") : drive,
                FormatProtectionStatus(ReadUInt(encryptableVolume, "ProtectionStatus")),
                FormatConversionStatus(ReadUInt(encryptableVolume, "ConversionStatus")),
                FormatEncryptionMethod(ReadUInt(encryptableVolume, "EncryptionMethod")),
                drive.Equals(Environment.GetEnvironmentVariable("SystemDrive"), StringComparison.OrdinalIgnoreCase)));
        }

        // Sorted by identifier so the output order does not depend on WMI enumeration order.
        return volumes.OrderBy(volume => volume.Volume).ToList();
    }

    private static DeviceGuardInfo ReadDeviceGuard()
    {
        using var searcher = new ManagementObjectSearcher(
            new ManagementScope(@"\\.\root\Microsoft\Windows\DeviceGuard"),
            new ObjectQuery("SELECT * FROM Win32_DeviceGuard"));
        using var results = searcher.Get();
        var statusObject = results.Cast<ManagementObject>().FirstOrDefault();

        if (statusObject is null)
        {
            return DeviceGuardInfo.Unknown("Device Guard did not return a status object.");
        }

        using var status = statusObject;
        // ReadUInt turns a missing status into 0, which formats as "Not enabled".
        var virtualizationStatus = ReadUInt(status, "VirtualizationBasedSecurityStatus");
        var configuredServices = ReadUIntArray(status, "SecurityServicesConfigured");
        var runningServices = ReadUIntArray(status, "SecurityServicesRunning");

        var summary = FormatVbsStatus(virtualizationStatus);
        return new DeviceGuardInfo(
            summary,
            virtualizationStatus == 2 || runningServices.Any(service => service != 0),
            FormatSecurityServices(configuredServices),
            FormatSecurityServices(runningServices),
            $"Configured protections: {FormatSecurityServices(configuredServices)}. Running protections: {FormatSecurityServices(runningServices)}.");
    }

    private static int ReadRegistryInt(string key, string valueName)
    {
        // Registry.GetValue returns null for a missing key and 0 for a missing value. Both cases,
        // and any non-int type, end up as 0.
        var value = Registry.GetValue(key, valueName, 0);
        return value is int intValue ? intValue : 0;
    }

    private static bool ReadBool(ManagementObject obj, string propertyName)
    {
        // A missing property reads as false. A value that cannot be converted throws, and
        // TryCollect catches it.
        return Convert.ToBoolean(obj[propertyName] ?? false, System.Globalization.CultureInfo.InvariantCulture);
    }

    private static uint ReadUInt(ManagementObject obj, string propertyName)
    {
        // A missing property reads as 0. A negative value or one that cannot be converted throws,
        // and the exception surfaces through TryCollect.
        return Convert.ToUInt32(obj[propertyName] ?? 0, System.Globalization.CultureInfo.InvariantCulture);
    }

    private static uint[] ReadUIntArray(ManagementObject obj, string propertyName)
    {
        // Anything that is not a uint array, including null, becomes an empty array, which
        // FormatSecurityServices reports as "None reported".
        return obj[propertyName] as uint[] ?? Array.Empty<uint>();
    }

    private static string ReadString(ManagementObject obj, string propertyName)
    {
        // Null becomes "", so callers can call string methods such as Equals on the result without
        // a null check.
        return obj[propertyName]?.ToString() ?? "";
    }

    /// <summary>
    /// Tries in this order: null, an existing DateTime, blank text, WMI DMTF datetime text, and
    /// finally the current culture's format. Text that parses in none of these returns null.
    /// </summary>
    private static DateTime? ReadDate(ManagementObject obj, string propertyName)
    {
        var raw = obj[propertyName];
        if (raw is null)
        {
            return null;
        }

        if (raw is DateTime dateTime)
        {
            return dateTime;
        }

        var text = raw.ToString() ?? "";
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        try
        {
            // WMI normally returns datetime properties as DMTF strings, which this converter
            // parses.
            return ManagementDateTimeConverter.ToDateTime(text);
        }
        catch
        {
            // Fallback for text that is not in DMTF form. It is read in the current culture and
            // assumed to be local time.
            return DateTime.TryParse(text, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AssumeLocal, out var parsed)
                ? parsed
                : null;
        }
    }

    /// <summary>
    /// Codes without a label keep their raw number, so 7 formats as "Unknown (7)".
    /// </summary>
    private static string FormatProtectionStatus(uint value)
    {
        return value switch
        {
            0 => "Off",
            1 => "On",
            2 => "Unknown",
            _ => $"Unknown ({value})"
        };
    }

    private static string FormatConversionStatus(uint value)
    {
        return value switch
        {
            0 => "Fully decrypted",
            1 => "Fully encrypted",
            2 => "Encryption in progress",
            3 => "Decryption in progress",
            4 => "Encryption paused",
            5 => "Decryption paused",
            _ => $"Unknown ({value})"
        };
    }

    /// <summary>
    /// The code 5 has no label here and formats as "Unknown (5)".
    /// </summary>
    private static string FormatEncryptionMethod(uint value)
    {
        return value switch
        {
            0 => "None",
            1 => "AES 128 with diffuser",
            2 => "AES 256 with diffuser",
            3 => "AES 128",
            4 => "AES 256",
            6 => "XTS-AES 128",
            7 => "XTS-AES 256",
            _ => $"Unknown ({value})"
        };
    }

    private static string FormatVbsStatus(uint value)
    {
        return value switch
        {
            0 => "Not enabled",
            1 => "Enabled but not running",
            2 => "Running",
            _ => $"Unknown ({value})"
        };
    }

    /// <summary>
    /// Each code is labeled separately and joined with commas. For example, [1, 2] gives
    /// "Credential Guard, Hypervisor Code Integrity", and any other code, including 0, gives the
    /// generic label.
    /// </summary>
    private static string FormatSecurityServices(uint[] values)
    {
        if (values.Length == 0)
        {
            return "None reported";
        }

        return string.Join(", ", values.Select(value => value switch
        {
            1 => "Credential Guard",
            2 => "Hypervisor Code Integrity",
            3 => "Secure Launch",
            4 => "SMM Firmware Measurement",
            _ => "Additional virtualization security service"
        }));
    }

    /// <summary>
    /// Produces the Defender details text, such as "Antivirus enabled, real-time protection
    /// disabled, antispyware enabled, behavior monitoring enabled."
    /// </summary>
    private static string BuildDefenderProtectionSummary(bool antivirusEnabled, bool realtimeEnabled, bool antispywareEnabled, bool behaviorMonitorEnabled)
    {
        return $"Antivirus {FormatEnabledLower(antivirusEnabled)}, real-time protection {FormatEnabledLower(realtimeEnabled)}, antispyware {FormatEnabledLower(antispywareEnabled)}, behavior monitoring {FormatEnabledLower(behaviorMonitorEnabled)}.";
    }

    private static string FormatEnabledLower(bool value)
    {
        return value ? "enabled" : "disabled";
    }

    private static string FormatBool(bool value)
    {
        return value ? "Enabled" : "Disabled";
    }
}

/// <summary>
/// Holds one reading of Defender status. BuildFindings grades it from the two enabled flags and the
/// Status text.
/// </summary>
public class SecurityDefenderInfo
{
    public bool AntivirusEnabled { get; private set; }
    public bool RealTimeProtectionEnabled { get; private set; }
    public bool AntispywareEnabled { get; private set; }
    public bool BehaviorMonitorEnabled { get; private set; }
    public string SignatureVersion { get; private set; }
    public DateTime? SignatureLastUpdated { get; private set; }
    public DateTime? QuickScanEndTime { get; private set; }
    public DateTime? FullScanEndTime { get; private set; }
    public string Status { get; private set; }
    public string Details { get; private set; }

    public SecurityDefenderInfo(
        bool antivirusEnabled,
        bool realTimeProtectionEnabled,
        bool antispywareEnabled,
        bool behaviorMonitorEnabled,
        string signatureVersion,
        DateTime? signatureLastUpdated,
        DateTime? quickScanEndTime,
        DateTime? fullScanEndTime,
        string status,
        string details)
    {
        AntivirusEnabled = antivirusEnabled;
        RealTimeProtectionEnabled = realTimeProtectionEnabled;
        AntispywareEnabled = antispywareEnabled;
        BehaviorMonitorEnabled = behaviorMonitorEnabled;
        // A blank version from WMI is stored as "Unknown", so the value is never empty.
        SignatureVersion = string.IsNullOrWhiteSpace(signatureVersion) ? "Unknown" : signatureVersion;
        SignatureLastUpdated = signatureLastUpdated;
        QuickScanEndTime = quickScanEndTime;
        FullScanEndTime = fullScanEndTime;
        Status = status;
        Details = details;
    }

    /// <summary>
    /// Its Status of "Unknown" is what BuildFindings looks for to grade an unreadable Defender as
    /// Warning instead of Critical.
    /// </summary>
    public static SecurityDefenderInfo Unknown(string details)
    {
        return new SecurityDefenderInfo(false, false, false, false, "Unknown", null, null, null, "Unknown", details);
    }
}

public class SecurityFirewallInfo
{
    public string DomainProfile { get; private set; }
    public string PrivateProfile { get; private set; }
    public string PublicProfile { get; private set; }
    /// <summary>
    /// All three profiles must read exactly "Enabled", ignoring case. "Disabled" or "Unknown" in
    /// any profile makes this false.
    /// </summary>
    public bool AllEnabled => IsEnabled(DomainProfile) && IsEnabled(PrivateProfile) && IsEnabled(PublicProfile);
    /// <summary>
    /// Example: "Domain Enabled, Private Disabled, Public Enabled".
    /// </summary>
    public string Summary => $"Domain {DomainProfile}, Private {PrivateProfile}, Public {PublicProfile}";

    public SecurityFirewallInfo(string domainProfile, string privateProfile, string publicProfile)
    {
        DomainProfile = domainProfile;
        PrivateProfile = privateProfile;
        PublicProfile = publicProfile;
    }

    private static bool IsEnabled(string value)
    {
        return value.Equals("Enabled", StringComparison.OrdinalIgnoreCase);
    }
}

public class SecurityUacInfo
{
    public bool EnableLua { get; private set; }
    public int ConsentPromptBehaviorAdmin { get; private set; }
    public bool PromptOnSecureDesktop { get; private set; }
    /// <summary>
    /// Reflects EnableLua only. The prompt behavior appears only in Details.
    /// </summary>
    public string Summary => EnableLua ? "Enabled" : "Disabled";
    public string Details => $"Admin prompts: {FormatAdminPromptBehavior(ConsentPromptBehaviorAdmin)}, secure desktop: {(PromptOnSecureDesktop ? "Enabled" : "Disabled")}";

    /// <summary>
    /// Values outside 0 to 5 are shown as "Custom policy".
    /// </summary>
    private static string FormatAdminPromptBehavior(int value)
    {
        return value switch
        {
            0 => "Elevate without prompting",
            1 => "Prompt for credentials on secure desktop",
            2 => "Always prompt on secure desktop",
            3 => "Prompt for credentials",
            4 => "Prompt for consent",
            5 => "Default consent prompt",
            _ => "Custom policy"
        };
    }

    public SecurityUacInfo(bool enableLua, int consentPromptBehaviorAdmin, bool promptOnSecureDesktop)
    {
        EnableLua = enableLua;
        ConsentPromptBehaviorAdmin = consentPromptBehaviorAdmin;
        PromptOnSecureDesktop = promptOnSecureDesktop;
    }
}
