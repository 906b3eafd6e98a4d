/*
 * Builds the text and visibility values shown for two kinds of diagnostic rows in the main window:
 * device rows and crash dump rows. For device rows, CopyableDetails puts together a report in
 * sections. It adds the PCIe link section only for PCI devices and the Elara section only when
 * ElaraProblemMeaning is non-blank. ConnectionSummary walks a fallback chain from link details to
 * service to presence. Every step uses IsUseful to skip blank or placeholder values. Each record's
 * ToString gives a one-line summary joined with periods.
 */
using System;
using System.Text;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    public sealed partial record PcieRow
    {
        public string CopyableDetails
        {
            get
            {
                var details = new StringBuilder();
                details.AppendLine("Device Manager device");
                details.AppendLine("=====================");
                details.AppendLine($"Name: {Name}");
                details.AppendLine($"Instance ID: {DeviceId}");
                details.AppendLine($"Manufacturer: {Manufacturer}");
                details.AppendLine($"Class: {PnpClass}");
                details.AppendLine($"Service: {Service}");
                details.AppendLine($"Status: {Status}");
                details.AppendLine($"Present: {Present}");
                details.AppendLine($"Device Manager code: {ConfigCode}");
                details.AppendLine($"Code meaning: {StatusSummary}");
                details.AppendLine($"Recommended action: {RecommendedAction}");
                details.AppendLine($"Driver INF: {InfName}");
                details.AppendLine($"Driver provider: {DriverProvider}");
                details.AppendLine($"Driver version: {DriverVersion}");
                details.AppendLine($"Driver install date: {InstallDate}");

                // Non-PCI devices get only the general section, so link fields stay out of their
                // report.
                if (IsPci)
                {
                    details.AppendLine();
                    details.AppendLine("PCIe link");
                    details.AppendLine("---------");
                    details.AppendLine($"Current link: {CurrentLink}");
                    details.AppendLine($"Maximum link: {MaximumLink}");
                    details.AppendLine($"Link status: {LinkStatus}");
                    details.AppendLine($"Payload / read request: {PayloadInfo}");
                    details.AppendLine($"Express spec: {ExpressSpecVersion}");
                    details.AppendLine($"Advanced error reporting: {AerCapability}");
                }

                // This reads ElaraProblemMeaning, which is empty for a zero ConfigCode, so devices
                // without a problem code get no Elara section.
                if (!string.IsNullOrWhiteSpace(ElaraProblemMeaning))
                {
                    details.AppendLine();
                    details.AppendLine("Elara translation");
                    details.AppendLine("-----------------");
                    details.AppendLine(ElaraProblemMeaning);
                }

                // TrimEnd drops the line break left by the last AppendLine, so the copied text
                // ends on the last value.
                return details.ToString().TrimEnd();
            }
        }

        public string ElaraProblemMeaning
        {
            get
            {
                // A zero ConfigCode skips the knowledge base lookup and returns an empty string,
                // which also collapses ElaraProblemVisibility.
                if (ConfigCode == 0)
                {
                    return string.Empty;
                }

                var explanation = LanmeRix.Assistant
                    .DiagnosticKnowledgeBase
                    .ExplainDeviceProblemCode(ConfigCode, Name, PnpClass);

                // Each explanation part is trimmed before joining, so exactly one space separates
                // the meaning from the reason it matters.
                return $"{explanation.PlainMeaning.Trim()} {explanation.WhyItMatters.Trim()}";
            }
        }

        /// <summary>
        /// This getter reads ElaraProblemMeaning again, so the knowledge base lookup runs on every
        /// access rather than being cached.
        /// </summary>
        public Visibility ElaraProblemVisibility => string.IsNullOrWhiteSpace(ElaraProblemMeaning)
            ? Visibility.Collapsed
            : Visibility.Visible;

        public string ConnectionSummary => IsPci
            ? GetPciConnectionSummary()
            : GetStandardDeviceSummary();

        private string GetHealthyStatusSummary()
        {
            return IsUseful(Status) && !Status.Equals("OK", StringComparison.OrdinalIgnoreCase)
                ? Status
                : "Working normally";
        }

        /// <summary>
        /// Example: CurrentLink "Gen3 x4" and MaximumLink "Gen4 x4" give "PCIe Gen3 x4 / max Gen4
        /// x4". A maximum link without a current link is never shown on its own; the chain moves on
        /// to LinkStatus and then to the standard summary.
        /// </summary>
        private string GetPciConnectionSummary()
        {
            var hasCurrentLink = IsUseful(CurrentLink);
            var hasMaximumLink = IsUseful(MaximumLink);

            if (hasCurrentLink && hasMaximumLink)
            {
                return $"PCIe {CurrentLink} / max {MaximumLink}";
            }

            if (hasCurrentLink)
            {
                return $"PCIe {CurrentLink}";
            }

            if (IsUseful(LinkStatus))
            {
                return LinkStatus;
            }

            return GetStandardDeviceSummary();
        }

        /// <summary>
        /// The service name wins when it is useful. Otherwise Present is compared
        /// case-insensitively with "True" and "False", and any other text gives the fallback
        /// message.
        /// </summary>
        private string GetStandardDeviceSummary()
        {
            if (IsUseful(Service))
            {
                return Service;
            }

            if (Present.Equals("True", StringComparison.OrdinalIgnoreCase))
            {
                return "Present";
            }

            if (Present.Equals("False", StringComparison.OrdinalIgnoreCase))
            {
                return "Not present";
            }

            return "Status details not reported";
        }

        /// <summary>
        /// Null, whitespace, "Unknown" and "Not exposed" in any letter case all count as missing,
        /// so summaries never show these placeholders.
        /// </summary>
        private static bool IsUseful(string value)
        {
            return !string.IsNullOrWhiteSpace(value)
                && !value.Equals("Unknown", StringComparison.OrdinalIgnoreCase)
                && !value.Equals("Not exposed", StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            // Joins severity, name, status summary and connection summary with periods, for
            // example "Warning. Disk. Stopped. Present".
            return $"{Severity}. {Name}. {StatusSummary}. {ConnectionSummary}";
        }
    }

    public sealed partial record DumpRow(
        string FilePath,
        string DirectoryPath,
        string FileName,
        string DumpFormat,
        string Size,
        string LastWriteTime,
        string DumpTime,
        string CrashCode,
        string CrashLocation,
        string CrashOffsetSummary,
        string CrashOffsetCopyValue,
        bool HasCrashOffset,
        Visibility CrashOffsetVisibility,
        string OperatingSystem,
        string Processor,
        string ParserStatus,
        string Modules,
        string Parameters,
        string ParameterCopyValue,
        bool HasParameters,
        string ElaraTitle,
        string ElaraMeaning,
        string ElaraWhyItMatters,
        string ElaraCorrelations,
        string ElaraNextChecks,
        string AnalysisSummary,
        string BugCheckName,
        string AnalysisLead,
        string FaultingModule,
        bool HasFaultingModule,
        string FaultingProcess,
        string FailureBucketId,
        bool HasFailureBucketId,
        string SuggestedAction,
        string Confidence,
        string AnalysisSource,
        string AnalyzerKeyValues,
        string RelatedEvents)
    {
        /// <summary>
        /// Joins file name, crash code, analysis lead and confidence with periods into one line.
        /// </summary>
        public override string ToString()
        {
            return $"{FileName}. {CrashCode}. {AnalysisLead}. {Confidence}";
        }
    }
}
