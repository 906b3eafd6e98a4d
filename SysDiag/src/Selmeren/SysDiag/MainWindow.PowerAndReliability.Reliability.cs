using System;
using System.Linq;
using System.Text;
using Microsoft.UI.Xaml;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private void ApplyReliability(LanmeRix.Reliability.ReliabilityHistoryInfo info)
    {
        if (isWindowClosing)
        {
            return;
        }

        ReliabilityStatusText.Text = info.Status + " | " + info.Risk + " risk";
        ReliabilityCrashText.Text = info.CrashCount == 0
            ? "No crash reports"
            : info.CrashCount + " crash report(s)";
        ReliabilityDumpText.Text = info.DumpFiles.Count == 0
            ? "No crash dump files"
            : info.DumpFiles.Count + " crash dump file(s)";
        ReliabilityCrashText.Text = info.StatusMessage;
        ReliabilityDumpText.Text = info.RecentEvents.Count + " event row(s) loaded";
        ReliabilityReportText.Text = string.IsNullOrWhiteSpace(info.WindowsReportHistoryPath) ? "Windows/LiveKernelReports not found" : info.WindowsReportHistoryPath!;
        ReliabilityDriverText.Text = info.SuspiciousDrivers.Count == 0 ? "No flagged recent drivers" : info.SuspiciousDrivers.Count + " suspicious/unusual driver(s)";
        ReliabilityStatus.Text = info.Risk.Contains("HIGH", StringComparison.OrdinalIgnoreCase) ? "High risk" : info.Risk;

        ReliabilityEventsText.Text = BuildReliabilityEventsText(info);
        ReliabilityWarningText.Text = info.RiskReasons.Count == 0
            ? "No strong Reliability Monitor alert found. This page focuses on crash-style evidence, not normal updates."
            : string.Join(Environment.NewLine, info.RiskReasons.Select(reason => "- " + reason));

        ReliabilityDump.Text = info.DumpFiles.Count == 0
            ? "No crash dump files found in the standard WER MiniDump folder."
            : string.Join(Environment.NewLine + Environment.NewLine, info.DumpFiles.Take(25).Select(dump => dump.Summary));
    }

    private static string BuildReliabilityEventsText(LanmeRix.Reliability.ReliabilityHistoryInfo info)
    {
        var sb = new StringBuilder();
        sb.AppendLine("Windows Reliability Monitor");
        sb.AppendLine("Source: event log, Windows Update history, Windows Error Reporting, and crash dump folders");
        sb.AppendLine("Crash-like Reliability event count: " + info.CrashCount);
        sb.AppendLine();

        if (info.RecentEvents.Count == 0)
        {
            sb.AppendLine("No crash-like Kernel-Power/BugCheck/WER events found.");
        }
        else
        {
            foreach (var row in info.RecentEvents.Take(30))
            {
                sb.AppendLine(row.Timestamp + " | " + row.IconText + " " + row.Category);
                sb.AppendLine($"Status: {row.Status} | Source: {row.Source} | Event ID: {row.EventId} | Level: {row.Level}");
                sb.AppendLine(row.Description);
                sb.AppendLine();
            }
        }

        sb.AppendLine("SUSPICIOUS / UNUSUAL RECENT DRIVERS");
        sb.AppendLine("------------------------------------------------------------");

        if (info.SuspiciousDrivers.Count == 0)
        {
            sb.AppendLine("No recent third-party, unsigned, or usually-not-installed drivers flagged.");
        }
        else
        {
            foreach (var driver in info.SuspiciousDrivers.Take(30))
            {
                sb.AppendLine($"{driver.RiskIcon} {driver.RiskLevel} | {driver.InstallDateText}");
                sb.AppendLine("Reason: " + driver.Reason);
                sb.AppendLine($"Device: {driver.DeviceName}");
                sb.AppendLine($"Provider: {driver.Provider} | Driver: {driver.DriverFileName} v{driver.DriverVersion}");

                if (!string.IsNullOrWhiteSpace(driver.Recommendation))
                {
                    sb.AppendLine("Recommendation: " + driver.Recommendation);
                }

                sb.AppendLine();
            }
        }

        return sb.ToString();
    }
}
