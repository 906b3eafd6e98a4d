using System;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;
using Hardware;
using LanmeRix.Reliability;
using LanmeRix.Storage;
using WinUpdates;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    private void AddEventLogItems(string logName, int maximumRecords, string xpath)
    {
        var query = new EventLogQuery(logName, PathType.LogName, xpath)
        {
            ReverseDirection = true
        };

        using var reader = new EventLogReader(query);
        for (var read = 0; read < maximumRecords; read++)
        {
            using var record = reader.ReadEvent();
            if (record is null)
            {
                break;
            }

            var provider = record.ProviderName ?? "Unknown provider";
            var eventId = record.Id;
            var message = ReadEventDescription(record);
            var category = ClassifyEvent(logName, provider, eventId, message);
            if (category is null)
            {
                continue;
            }

            AddItem(new CorrelationTimelineItem(
                record.TimeCreated ?? CollectedAt,
                category,
                record.Level switch
                {
                    1 => "Critical",
                    2 => "Error",
                    3 => "Warning",
                    _ => "Info"
                },
                BuildEventTitle(category, provider, eventId, message),
                BuildEventDetail(category, provider, eventId, message),
                logName,
                $"{provider} event {eventId.ToString(CultureInfo.InvariantCulture)}",
                record.RecordId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty));
        }
    }

    private void AddReliabilityItems()
    {
        var reliability = new ReliabilityHistoryInfo();
        Warnings.AddRange(reliability.Warnings.Select(warning => "Reliability Monitor: " + warning));

        foreach (var record in reliability.Records.OrderByDescending(record => record.TimeGenerated).Take(MaximumReliabilityItems))
        {
            var eventId = (int)record.EventId;
            var category = record.Category switch
            {
                "Application failure" => "Application crash",
                "Windows failure" => "Crash / unexpected shutdown",
                _ => ClassifyEvent(record.LogFile, record.SourceName, eventId, record.Message)
                    ?? (record.Category == "Driver / device" ? "Device / driver" : null)
            };
            if (category is null)
            {
                continue;
            }

            AddItem(new CorrelationTimelineItem(
                record.TimeGenerated,
                category,
                record.Severity,
                BuildEventTitle(category, record.SourceName, eventId, record.Message),
                BuildEventDetail(category, record.SourceName, eventId, record.Message),
                "Reliability Monitor",
                $"{record.SourceName} event {record.EventId.ToString(CultureInfo.InvariantCulture)} ({record.ProductName})",
                record.LogFile));
        }
    }

    private void AddUpdateHistoryItems()
    {
        foreach (var entry in new UpdateHistoryReader().GetRecent())
        {
            var failed = entry.Result is "Failed" or "Aborted";
            var partial = entry.Result == "SucceededWithErrors";
            var resultCode = entry.HResult == 0 ? string.Empty : " (0x" + entry.HResult.ToString("X8", CultureInfo.InvariantCulture) + ")";
            var title = failed
                ? "Windows Update failed: " + entry.Title
                : partial
                    ? "Windows Update completed with errors: " + entry.Title
                    : "Windows Update: " + entry.Title;

            AddItem(new CorrelationTimelineItem(
                entry.Date,
                "Windows Update",
                failed ? "Error" : partial ? "Warning" : "Info",
                Trim(title, 220),
                $"{entry.Operation} result: {entry.Result}{resultCode}. {Trim(entry.Description, 300)}".Trim(),
                "Windows Update history",
                $"Windows Update history: {entry.Operation} {entry.Result}{resultCode}",
                entry.SupportUrl));
        }
    }

    private void AddCurrentStorageStateItems()
    {
        var storage = new DeepStorageHealthInfo();
        Warnings.AddRange(storage.Warnings.Select(warning => "Current storage health: " + warning));

        foreach (var finding in storage.Findings.Where(finding => finding.Severity is "Critical" or "Warning" && finding.Area != "Collection warning"))
        {
            AddItem(new CorrelationTimelineItem(
                storage.CollectedAt,
                "Storage",
                finding.Severity,
                "Current storage issue: " + finding.Title,
                finding.Detail + " " + finding.Recommendation,
                "Storage health",
                $"Observed during scan: {finding.Area} ({finding.Source})",
                finding.Source));
        }
    }

    private void AddPcieDeviceIssueItems()
    {
        foreach (var device in new PnpDeviceInventory().Devices.Where(device => device.Severity == "Error"))
        {
            AddItem(new CorrelationTimelineItem(
                CollectedAt,
                "Device Manager",
                "Error",
                $"Current device issue: {device.DeviceName} (Code {device.ConfigCode.ToString(CultureInfo.InvariantCulture)})",
                $"{device.Code} {device.PnpClass} device, service {device.Service}, driver {device.DriverProvider} {device.DriverVersion} ({device.InfName}). {PnpProblemCode.GetRecommendedAction(device.ConfigCode)}",
                "Device Manager",
                $"Observed during scan: problem code {device.ConfigCode.ToString(CultureInfo.InvariantCulture)}, status {device.Status}" + (device.IsPci ? $", PCIe link {device.LinkInfo.CurrentLink} of {device.LinkInfo.MaximumLink}" : string.Empty),
                device.DeviceId));
        }
    }
}
