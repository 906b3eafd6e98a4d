/*
 * Reads the machine's TPM state once, in the constructor, from the Win32_Tpm WMI class and stores
 * it in read-only properties for display. Identity fields come from WMI properties. The enabled,
 * activated and owned flags come from live WMI method calls, falling back to initial-value
 * properties. Readiness is read last because its fallback depends on those flags. The
 * specification text is split into generation, revision and level, and two derived properties turn
 * those fields into summary and detail text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Hardware
{
    public class TpmInfo
    {
        /// <summary>
        /// All flags start false and stay false when no TPM is found or the query fails.
        /// </summary>
        public bool IsPresent { get; private set; }
        public bool IsReady { get; private set; }
        public bool IsEnabled { get; private set; }
        public bool IsActivated { get; private set; }
        public bool IsOwned { get; private set; }
        public string Version { get; private set; } = "Unknown";
        public string RawSpecification { get; private set; } = "Unknown";
        public string ReportedRevision { get; private set; } = "Unknown";
        public string SpecificationLevel { get; private set; } = "Unknown";
        public string Manufacturer { get; private set; } = "Unknown";
        public string FirmwareVersion { get; private set; } = "Unknown";
        public string PhysicalPresenceInterfaceVersion { get; private set; } = "Unknown";
        /// <summary>
        /// Holds the last message written: the no-TPM, access-denied or query-failure text, or a
        /// readiness description.
        /// </summary>
        public string ReadinessDetails { get; private set; } = "TPM information is unavailable.";

        /// <summary>
        /// A blank or "Unknown" version gives "TPM present"; Version "2.0" gives "TPM 2.0".
        /// </summary>
        public string SpecificationSummary =>
            !IsPresent ? "No TPM detected" :
            IsUnknown(Version) ? "TPM present" :
            "TPM " + Version;

        public string SpecificationDetails
        {
            get
            {
                if (!IsPresent)
                {
                    return "Windows did not report a TPM device.";
                }

                var details = new List<string>();
                // RawSpecification and Version come from the same WMI value, so they are listed
                // together.
                if (!IsUnknown(RawSpecification))
                {
                    details.Add("Windows reported TPM versions: " + RawSpecification);
                    details.Add("Main TPM generation: " + Version);
                }

                if (!IsUnknown(ReportedRevision))
                {
                    details.Add("Reported revision field: " + ReportedRevision);
                }

                if (!IsUnknown(SpecificationLevel))
                {
                    details.Add("Specification level field: " + SpecificationLevel);
                }

                if (details.Count == 0)
                {
                    return "Windows reported a TPM, but not its specification version.";
                }

                details.Add("The first reported version is the TPM generation shown above.");
                return string.Join(System.Environment.NewLine, details);
            }
        }

        public TpmInfo()
        {
            try
            {
                // Win32_Tpm lives in its own WMI namespace rather than root\CIMV2. Denied access
                // surfaces as the UnauthorizedAccessException handled below.
                var scope = new ManagementScope(@"\\.\root\CIMV2\Security\MicrosoftTpm");
                using var searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT * FROM Win32_Tpm"));
                using var collection = searcher.Get();
                // Only the first reported instance is read.
                var tpm = collection.Cast<ManagementObject>().FirstOrDefault();

                if (tpm is null)
                {
                    ReadinessDetails = "No TPM was reported by Windows.";
                    return;
                }

                using (tpm)
                {
                    IsPresent = true;
                    ParseSpecification(tpm["SpecVersion"]?.ToString());
                    Manufacturer = tpm["ManufacturerIdTxt"]?.ToString() ?? "Unknown";
                    FirmwareVersion = tpm["ManufacturerVersion"]?.ToString() ?? "Unknown";
                    PhysicalPresenceInterfaceVersion = tpm["PhysicalPresenceVersionInfo"]?.ToString() ?? "Unknown";
                    // These must run before ReadReadiness, because its fallback computes IsReady
                    // from IsEnabled and IsActivated.
                    IsEnabled = ReadLiveState(tpm, "IsEnabled", "IsEnabled", "IsEnabled_InitialValue");
                    IsActivated = ReadLiveState(tpm, "IsActivated", "IsActivated", "IsActivated_InitialValue");
                    IsOwned = ReadLiveState(tpm, "IsOwned", "IsOwned", "IsOwned_InitialValue");
                    ReadReadiness(tpm);
                }
            }
            catch (UnauthorizedAccessException)
            {
                ReadinessDetails = "Administrator access is required to read TPM readiness.";
            }
            catch (ManagementException exception)
            {
                // Exceptions of other types are not caught here and leave the constructor.
                ReadinessDetails = "Windows could not query the TPM: " + exception.Message;
            }
        }

        /// <summary>
        /// Splits the comma-separated text, trimming and dropping empty pieces, so "2.0, 0, 1.38"
        /// gives Version "2.0", ReportedRevision "0" and SpecificationLevel "1.38". Missing pieces
        /// keep "Unknown".
        /// </summary>
        private void ParseSpecification(string? rawValue)
        {
            RawSpecification = string.IsNullOrWhiteSpace(rawValue) ? "Unknown" : rawValue.Trim();
            var parts = (rawValue ?? string.Empty)
                .Split(',', System.StringSplitOptions.TrimEntries | System.StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length > 0)
            {
                Version = parts[0];
            }

            if (parts.Length > 1)
            {
                ReportedRevision = parts[1];
            }

            if (parts.Length > 2)
            {
                SpecificationLevel = parts[2];
            }
        }

        private void ReadReadiness(ManagementObject tpm)
        {
            try
            {
                // The method returns a ready flag and an information bitmask; a null result or any
                // exception falls back to a guess from the flags.
                using var result = tpm.InvokeMethod("IsReadyInformation", null, null);
                if (result is null)
                {
                    SetFallbackReadiness();
                    return;
                }

                IsReady = System.Convert.ToBoolean(result["IsReady"]);
                uint information = System.Convert.ToUInt32(result["Information"]);
                ReadinessDetails = IsReady
                    ? "Fully provisioned and ready for Windows security features."
                    : DescribeReadinessInformation(information);
            }
            catch
            {
                SetFallbackReadiness();
            }
        }

        private void SetFallbackReadiness()
        {
            // Ready only when the TPM is present, enabled and activated.
            IsReady = IsPresent && IsEnabled && IsActivated;
            ReadinessDetails = IsReady
                ? "Enabled and activated. Windows did not return the full provisioning result."
                : "The TPM is present but is not fully enabled and activated.";
        }

        /// <summary>
        /// Prefers the live value from the named WMI method's output parameter. If the call throws
        /// or returns null, it reads the stored property instead, and a null value counts as false.
        /// </summary>
        private static bool ReadLiveState(ManagementObject tpm, string methodName, string outputName, string fallbackProperty)
        {
            try
            {
                using var result = tpm.InvokeMethod(methodName, null, null);
                if (result is not null)
                {
                    return System.Convert.ToBoolean(result[outputName]);
                }
            }
            catch
            {
            }

            return System.Convert.ToBoolean(tpm[fallbackProperty] ?? false);
        }

        private static string DescribeReadinessInformation(uint information)
        {
            // Zero means no action bits are set.
            if (information == 0)
            {
                return "Not fully provisioned. Windows did not report a specific required action.";
            }

            var actions = new List<string>();
            // Each set bit adds its description in this order, so 0x00000006 gives "a full
            // shutdown, a restart". If none of these bits is set, such as 0x00000001, the raw mask
            // is shown as "0x00000001".
            AddFlag(actions, information, 0x00000002, "a full shutdown");
            AddFlag(actions, information, 0x00000004, "a restart");
            AddFlag(actions, information, 0x00000008, "TPM ownership recovery or clearing");
            AddFlag(actions, information, 0x00000010, "firmware confirmation");
            AddFlag(actions, information, 0x00000020, "TPM activation");
            AddFlag(actions, information, 0x00000040, "TPM provisioning");
            AddFlag(actions, information, 0x00000080, "endorsement-key creation");

            return actions.Count > 0
                ? "Windows reports that the TPM requires " + string.Join(", ", actions) + "."
                : $"Not ready. Windows information mask: " + $"0x{information:X8}.";
        }

        private static void AddFlag(List<string> actions, uint value, uint flag, string description)
        {
            if ((value & flag) != 0)
            {
                actions.Add(description);
            }
        }

        /// <summary>
        /// Blank text or "Unknown" in any case counts as unknown, matching the value the properties
        /// start with.
        /// </summary>
        private static bool IsUnknown(string value)
        {
            return string.IsNullOrWhiteSpace(value) ||
                   string.Equals(value, "Unknown", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
