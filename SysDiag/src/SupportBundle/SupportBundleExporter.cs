using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using DumpLogs;
using LanmeRix;
using LanmeRix.Correlation;
using LanmeRix.Performance;
using LanmeRix.Plugins;
using LanmeRix.Reliability;
using LanmeRix.Storage;
using NetworkDiagnostics;

namespace SupportBundle;

/// <summary>
/// Writes the support bundle ZIP: one text or CSV entry per diagnostic section, with the privacy options applied.
/// A section whose collector fails is left out and recorded in collection-warnings.txt.
/// </summary>
public class SupportBundleExporter
{
    private const int MaximumRawLogBytes = 4 * 1024 * 1024;
    private const int MaximumReliabilityRecords = 100;
    private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);
    private static readonly Regex WindowsPathPattern = new(@"(?:[A-Za-z]:\\|\\\\[\w.$-]+\\)(?:[^\\\r\n""'|,;<>*?:]+\\)*[^\\\s""'|,;<>*?:]*", RegexOptions.Compiled);
    private static readonly Regex IPv4Pattern = new(@"(?<![\w.])\d{1,3}(?:\.\d{1,3}){3}(?!\.?\d)", RegexOptions.Compiled);
    private static readonly Regex IPv6Pattern = new(@"(?<![\w:])(?:[0-9A-Fa-f]{0,4}:){2,7}[0-9A-Fa-f]{0,4}(?:%\w+)?(?![\w:])", RegexOptions.Compiled);

    public SupportBundleResult Create(string outputPath, SupportBundlePrivacyOptions options)
    {
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            throw new ArgumentException("Choose where the support bundle should be saved.", nameof(outputPath));
        }

        var createdAt = DateTime.Now;
        var entries = new List<SupportBundleEntry>();
        var warnings = new List<SupportBundleWarning>();
        var outputDirectory = Path.GetDirectoryName(Path.GetFullPath(outputPath));
        if (!string.IsNullOrWhiteSpace(outputDirectory))
        {
            Directory.CreateDirectory(outputDirectory);
        }

        if (File.Exists(outputPath))
        {
            File.Delete(outputPath);
        }

        using (var output = new FileStream(outputPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
        using (var archive = new ZipArchive(output, ZipArchiveMode.Create))
        {
            var bundle = new BundleArchive(archive, entries, warnings, options);
            var customChecks = new Lazy<CustomCollectorPluginCatalog>(() => new CustomCollectorPluginCatalog());

            bundle.AddText("README.txt", BuildReadMe(createdAt, options));
            bundle.AddSection("summary/system-summary.txt", () => BuildSystemSummary(createdAt, options));
            bundle.AddSection("hardware/storage.csv", () => BuildStorageCsv(options));
            bundle.AddSection("hardware/deep-storage-health-summary.txt", () => BuildDeepStorageSummary(new DeepStorageHealthInfo(), options));
            bundle.AddSection("network/network-diagnostics.txt", () => BuildNetworkSummary(new NetworkDiagnosticsInfo()));
            bundle.AddSection("performance/performance-summary.txt", () => BuildPerformanceSummary(new PerformanceDiagnosticsInfo()));
            bundle.AddSection("timeline/correlation-insights.txt", () => BuildCorrelationInsights(new ProblemCorrelationTimeline()));
            bundle.AddSection("reliability/reliability-summary.txt", () => BuildReliabilitySummary(new ReliabilityHistoryInfo()));
            bundle.AddSection("system/event-log.csv", () => EventLogs.ToCsv(new EventLogs().Events));
            bundle.AddSection("custom-checks/custom-checks.csv", () => BuildCustomChecksCsv(customChecks.Value));
            bundle.AddSection("custom-checks/search-folders.txt", () => BuildSearchFolders(customChecks.Value));

            if (options.IncludeCrashDumpSummaries)
            {
                bundle.AddSection("crash-dumps/crash-dump-summary.txt", () => CrashDumpReportExporter.BuildReport(CrashDumpReader.ReadAll().Select(CrashDumpAnalyzer.Analyze).ToList(), useBundledAnalyzer: true));
            }

            if (options.IncludeRawLogs)
            {
                foreach (var (entryName, path) in GetRawLogFiles().Where(log => File.Exists(log.Path)))
                {
                    bundle.AddSection(entryName, () => ReadLogTail(path));
                }
            }

            bundle.AddText("collection-warnings.txt", BuildWarnings(warnings));
        }

        return new SupportBundleResult(outputPath, createdAt, entries, warnings);
    }

    private static string Redact(string text, SupportBundlePrivacyOptions options)
    {
        if (options.RedactFilePaths)
        {
            text = WindowsPathPattern.Replace(text, "[redacted path]");
        }

        if (options.RedactUserName)
        {
            text = ReplaceName(text, Environment.UserName, "[redacted user]");
        }

        if (options.RedactMachineName)
        {
            text = ReplaceName(text, Environment.MachineName, "[redacted computer]");
        }

        if (options.RedactIpAddresses)
        {
            text = IPv4Pattern.Replace(text, match => IPAddress.TryParse(match.Value, out _) ? "[redacted IP]" : match.Value);
            text = IPv6Pattern.Replace(text, match => IPAddress.TryParse(match.Value, out var address) && address.AddressFamily == AddressFamily.InterNetworkV6 ? "[redacted IP]" : match.Value);
        }

        return text;
    }

    private static string ReplaceName(string text, string name, string replacement)
    {
        return string.IsNullOrWhiteSpace(name)
            ? text
            : Regex.Replace(text, @"(?<!\w)" + Regex.Escape(name) + @"(?!\w)", replacement, RegexOptions.IgnoreCase);
    }

    private static string BuildReadMe(DateTime createdAt, SupportBundlePrivacyOptions options)
    {
        var text = new StringBuilder();
        text.AppendLine("SysDiag support bundle");
        text.AppendLine("======================");
        text.AppendLine($"Created: {createdAt:yyyy-MM-dd HH:mm:ss}");
        text.AppendLine();
        text.AppendLine("This ZIP was created locally by SysDiag. It does not upload anything by itself.");
        text.AppendLine("Sections that could not be collected are missing from the ZIP and are listed in collection-warnings.txt.");
        text.AppendLine();
        text.AppendLine("Privacy options");
        text.AppendLine("  User name redacted: " + YesNo(options.RedactUserName));
        text.AppendLine("  Machine name redacted: " + YesNo(options.RedactMachineName));
        text.AppendLine("  Serial numbers redacted: " + YesNo(options.RedactSerialNumbers));
        text.AppendLine("  IP addresses redacted: " + YesNo(options.RedactIpAddresses));
        text.AppendLine("  File paths redacted: " + YesNo(options.RedactFilePaths));
        text.AppendLine("  Crash dump summaries included: " + YesNo(options.IncludeCrashDumpSummaries));
        text.AppendLine("  Raw logs included: " + YesNo(options.IncludeRawLogs));
        text.AppendLine();
        text.AppendLine("Sections");
        text.AppendLine("  summary/system-summary.txt: computer, Windows, processor, memory, motherboard and BIOS");
        text.AppendLine("  hardware/storage.csv: physical disks, health, partitions and counters");
        text.AppendLine("  hardware/deep-storage-health-summary.txt: storage findings, volumes, SMART prediction and storage events");
        text.AppendLine("  network/network-diagnostics.txt: adapters, ping, DNS, routes, firewall, proxy and listening ports");
        text.AppendLine("  performance/performance-summary.txt: CPU, memory, disk and network load, GPUs, top processes and findings");
        text.AppendLine("  timeline/correlation-insights.txt: problem leads connecting crashes, updates, storage, devices and events");
        text.AppendLine("  reliability/reliability-summary.txt: Reliability Monitor findings and records");
        text.AppendLine("  system/event-log.csv: recent critical, error and warning events of the System and Application logs");
        text.AppendLine("  custom-checks/: the custom checks found and the folders searched");
        text.AppendLine("  crash-dumps/crash-dump-summary.txt: crash dump facts and analysis (no dump files), when included");
        text.AppendLine("  logs/: the SysDiag log and the Windows servicing logs (CBS, DISM), when raw logs are included");
        text.AppendLine("  collection-warnings.txt: sections that could not be collected");
        return text.ToString();
    }

    private static string BuildSystemSummary(DateTime createdAt, SupportBundlePrivacyOptions options)
    {
        var cpu = new Hardware.CpuInfo();
        var board = new Hardware.MotherboardInfo();
        var ram = new Hardware.RamInfo();

        var text = new StringBuilder();
        text.AppendLine("SysDiag system summary");
        text.AppendLine($"Created: {createdAt:yyyy-MM-dd HH:mm:ss}");
        text.AppendLine("Computer: " + Environment.MachineName);
        text.AppendLine("User: " + Environment.UserName);
        text.AppendLine($"Operating system: {RuntimeInformation.OSDescription} ({RuntimeInformation.OSArchitecture})");
        text.AppendLine($"Uptime: {TimeSpan.FromMilliseconds(Environment.TickCount64):d\\.hh\\:mm} (days.hours:minutes)");
        text.AppendLine($"Processor: {cpu.Name} | {cpu.Cores} cores | {cpu.LogicalProcessors} logical processors | {cpu.Architecture}");
        text.AppendLine("Memory: " + ram.Capacity);
        text.AppendLine($"Motherboard: {board.Manufacturer} | {board.Model} | {board.Version} | {(options.RedactSerialNumbers ? "Serial Number: [redacted serial]" : board.SerialNumber)}");
        text.AppendLine($"BIOS: {board.BiosVersion} | {board.BiosReleaseDate}");
        text.AppendLine("Secure Boot: " + board.SecureBoot);
        text.AppendLine("Virtualization: " + cpu.Virtualization);
        text.AppendLine($"Processor caches: {cpu.L1Cache} | {cpu.L2Cache} | {cpu.L3Cache}");
        text.AppendLine();
        text.AppendLine("Memory modules");
        foreach (var stick in ram.RamModules)
        {
            text.AppendLine($"  {stick.Slot} | {stick.Manufacturer} | {stick.Capacity} | {stick.Speed} | {stick.Type} | {stick.PartNumber} | {(options.RedactSerialNumbers ? "Serial Number: [redacted serial]" : stick.serialnumber)}");
        }

        return text.ToString();
    }

    private static string BuildStorageCsv(SupportBundlePrivacyOptions options)
    {
        var csv = new StringBuilder();
        csv.AppendLine("DiskNumber,Name,Model,Vendor,SerialNumber,Firmware,BusType,DriveType,TotalSize,FreeSize,PartitionStyle,Partitions,WindowsStatus,HealthStatus,SmartStatus,Life,Temperature,PowerOnHours,ReadErrorsUncorrected,WriteErrorsUncorrected");
        foreach (var disk in new Disks.DiskInventory().GetDisks())
        {
            csv.AppendLine(string.Join(",", new[]
            {
                disk.Identity.DiskNumber,
                disk.Identity.DisplayName,
                disk.Identity.Model,
                disk.Identity.Vendor,
                options.RedactSerialNumbers ? "[redacted serial]" : disk.Identity.SerialNumber,
                disk.Identity.FirmwareRevision,
                disk.Bus.BusType,
                disk.Bus.DriveType,
                disk.Storage.TotalSize,
                disk.Storage.FreeSize,
                disk.Storage.PartitionStyle,
                string.Join(" / ", disk.Storage.Partitions),
                disk.Operational.WindowsStatus,
                disk.Health.Status,
                disk.Health.SmartStatus,
                disk.Health.Life,
                disk.Temperature.Current,
                disk.PowerOn.Hours,
                disk.Reliability.ReadErrorsUncorrected,
                disk.Reliability.WriteErrorsUncorrected
            }.Select(CsvField)));
        }

        return csv.ToString();
    }

    private static string BuildDeepStorageSummary(DeepStorageHealthInfo info, SupportBundlePrivacyOptions options)
    {
        var text = new StringBuilder();
        text.AppendLine("Deep storage health");
        text.AppendLine("===================");
        text.AppendLine("Status: " + info.OverallStatus);
        text.AppendLine($"Collected: {info.CollectedAt:yyyy-MM-dd HH:mm:ss}");
        text.AppendLine($"Findings: {info.CriticalCount} critical, {info.WarningCount} warning | Low-space volumes: {info.LowSpaceVolumeCount} | Hot disks: {info.HotDiskCount} | Storage events: {info.EventCount}");
        AppendList(text, "Findings", info.Findings.Select(finding => $"[{finding.Severity}] {finding.Area}: {finding.Title} - {finding.Detail} ({finding.Recommendation})"));
        AppendList(text, "Disks", info.Disks.Select(disk =>
            $"{disk.DisplayName} | {disk.Model} | Serial {(options.RedactSerialNumbers ? "[redacted serial]" : disk.SerialNumber)} | Health {disk.HealthStatus} | {disk.OperationalStatus} | {disk.BusType} {disk.MediaType} | {Disks.DiskText.FormatStorageSize(disk.SizeBytes)}"
            + $" | Temperature {Disks.DiskText.OrUnavailable(disk.TemperatureC)} C | Wear {Disks.DiskText.OrUnavailable(disk.WearPercent)} % | Power-on hours {Disks.DiskText.OrUnavailable(disk.PowerOnHours)}"
            + $" | Uncorrected read/write errors {Disks.DiskText.OrUnavailable(disk.ReadErrorsUncorrected)}/{Disks.DiskText.OrUnavailable(disk.WriteErrorsUncorrected)}"));
        AppendList(text, "Volumes", info.Volumes.Select(volume => $"{volume.DisplayName} | {volume.FileSystem} | Health {volume.HealthStatus} | {Disks.DiskText.FormatStorageSize(volume.SizeBytes)} | Free {Disks.DiskText.FormatStorageSize(volume.FreeBytes)} ({volume.FreePercent:0.#} %)"));
        AppendList(text, "SMART failure prediction", info.SmartPredictions.Select(prediction => $"{prediction.InstanceName} | Predicts failure: {YesNo(prediction.PredictFailure)} | Reason {prediction.Reason}"));
        AppendList(text, "Storage events", info.Events.Select(storageEvent => $"{storageEvent.TimeCreated:yyyy-MM-dd HH:mm:ss} | {storageEvent.Severity} | {storageEvent.Provider} | Event {storageEvent.Id} | {OneLine(storageEvent.Description)}"));
        AppendList(text, "Warnings", info.Warnings);
        return text.ToString();
    }

    private static string BuildNetworkSummary(NetworkDiagnosticsInfo info)
    {
        var text = new StringBuilder();
        text.AppendLine("Network diagnostics");
        text.AppendLine("===================");
        text.AppendLine($"Ping: {info.PingSummary.Target} | sent {info.PingSummary.Sent}, received {info.PingSummary.Received}, lost {info.PingSummary.Lost} | average {info.PingSummary.AverageRoundtripMilliseconds} ms | {info.PingSummary.PacketLossText}");
        text.AppendLine($"DNS test: {info.DnsTest.HostName} | {(info.DnsTest.Succeeded ? "resolved" : "failed")} | {info.DnsTest.Addresses} | {info.DnsTest.ElapsedMilliseconds} ms | {info.DnsTest.Status}");
        text.AppendLine("Public IP: " + (string.IsNullOrWhiteSpace(info.PublicIp) ? "Not reported" : info.PublicIp));
        text.AppendLine("VPN detected: " + YesNo(info.VpnDetected));
        text.AppendLine($"IPv6: enabled {YesNo(info.IPv6Enabled)} | internet connectivity {YesNo(info.IPv6InternetConnectivity)} | {string.Join(", ", info.IPv6Addresses)}");
        text.AppendLine($"Firewall: Domain {info.Firewall.DomainProfile} | Private {info.Firewall.PrivateProfile} | Public {info.Firewall.PublicProfile}");
        text.AppendLine($"Proxy: enabled {YesNo(info.Proxy.ProxyEnabled)} | server {info.Proxy.ProxyServer} | auto-detect {YesNo(info.Proxy.AutoDetect)} | PAC {info.Proxy.AutoConfigUrl} | WinHTTP {info.Proxy.WinHttpProxy} | {info.Proxy.Status}");
        AppendList(text, "Adapters", info.Adapters.Select(adapter =>
            $"{adapter.Name} | {adapter.Description} | {adapter.Type} | {adapter.Status} | {adapter.Speed} | MAC {adapter.MacAddress} | DHCP {YesNo(adapter.DhcpEnabled)}"
            + $" | IP {string.Join(", ", adapter.IpAddresses)} | Gateways {string.Join(", ", adapter.Gateways)} | DNS {string.Join(", ", adapter.DnsServers)} | DHCP servers {string.Join(", ", adapter.DhcpServers)}"
            + (adapter.IsPossibleVpn ? " | Possible VPN" : "")));
        AppendList(text, "Routes", info.Routes.Select(route => $"{route.Family} | {route.Destination}/{route.Mask} via {route.Gateway} | {route.Interface} | metric {route.Metric} | {route.Kind}"));
        AppendList(text, "Traceroute", info.TraceRoute.Select(hop => $"{hop.Hop} | {hop.Address} | {hop.Status} | {hop.RoundtripMilliseconds} ms"));
        AppendList(text, "Listening ports", info.ListeningPorts.Select(endpoint => $"{endpoint.Protocol} {endpoint.Address}:{endpoint.Port}"));
        AppendList(text, "Local devices", info.LocalDevices.Select(device => $"{device.IpAddress} | {device.MacAddress} | {device.Type} | {device.Interface}"));
        AppendList(text, "Warnings", info.Warnings);
        return text.ToString();
    }

    private static string BuildPerformanceSummary(PerformanceDiagnosticsInfo info)
    {
        var text = new StringBuilder();
        text.AppendLine("Performance summary");
        text.AppendLine("===================");
        text.AppendLine("Status: " + info.OverallStatus);
        text.AppendLine($"Collected: {info.CollectedAt:yyyy-MM-dd HH:mm:ss}");
        text.AppendLine($"CPU: {FormatPercent(info.CpuUsagePercent)} | {info.LogicalProcessorCount} logical processors | {info.ProcessCount} processes");
        text.AppendLine($"Memory: {FormatPercent(info.MemoryUsedPercent)} used | {Disks.DiskText.FormatStorageSize(info.AvailableMemoryBytes)} available of {Disks.DiskText.FormatStorageSize(info.TotalMemoryBytes)}");
        text.AppendLine($"Commit: {FormatPercent(info.CommitPercent)} | {Disks.DiskText.FormatStorageSize(info.CommittedBytes)} of {Disks.DiskText.FormatStorageSize(info.CommitLimitBytes)}");
        text.AppendLine("Packet loss: " + (info.Ping is null ? "not measured" : $"{FormatPercent(info.PacketLossPercent)} to {info.Ping.Target} ({info.Ping.Received}/{info.Ping.Sent} replies)"));
        AppendList(text, "Findings", info.Findings.Select(finding => $"[{finding.Severity}] {finding.Area}: {finding.Title} - {finding.Detail} ({finding.Recommendation})"));
        AppendList(text, "Disks", info.Disks.Select(disk => $"{disk.Name} | active {disk.ActivePercent:0.#} % | response {disk.AverageResponseMilliseconds:0.#} ms | read {Disks.DiskText.FormatStorageSize((ulong)disk.ReadBytesPerSecond)}/s | write {Disks.DiskText.FormatStorageSize((ulong)disk.WriteBytesPerSecond)}/s | queue {disk.QueueLength}"));
        AppendList(text, "Network adapters", info.NetworkAdapters.Select(adapter => $"{adapter.Name} | received {Disks.DiskText.FormatStorageSize((ulong)adapter.ReceivedBytesPerSecond)}/s | sent {Disks.DiskText.FormatStorageSize((ulong)adapter.SentBytesPerSecond)}/s | utilization {FormatPercent(adapter.UtilizationPercent)}"));
        AppendList(text, "GPUs", info.Gpus.Select(gpu => $"{gpu.Name} | load {FormatPercent(gpu.LoadPercent)} | core {Disks.DiskText.OrUnavailable(gpu.CoreCelsius)} C | dedicated memory used {Disks.DiskText.FormatStorageSize(gpu.DedicatedMemoryUsedBytes)}"));
        AppendList(text, "Top processes", info.TopProcesses.Select(process => $"{process.Name} (PID {process.Id}) | CPU {process.CpuPercent:0.#} % | working set {Disks.DiskText.FormatStorageSize((ulong)Math.Max(0, process.WorkingSetBytes))}"));
        AppendList(text, "Warnings", info.Warnings);
        return text.ToString();
    }

    private static string BuildCorrelationInsights(ProblemCorrelationTimeline timeline)
    {
        var text = new StringBuilder();
        text.AppendLine("Problem correlation insights");
        text.AppendLine("============================");
        text.AppendLine($"Collected: {timeline.CollectedAt:yyyy-MM-dd HH:mm:ss}");
        text.AppendLine();
        text.AppendLine($"Insights ({timeline.Insights.Count})");
        foreach (var insight in timeline.Insights)
        {
            text.AppendLine($"  [{insight.Severity} | {insight.Confidence} | score {insight.Score}] {insight.Title}");
            text.AppendLine("    " + OneLine(insight.Detail));
            text.AppendLine("    Lead reason: " + OneLine(insight.LeadReason));
            text.AppendLine("    Recommendation: " + OneLine(insight.Recommendation));
            text.AppendLine("    Evidence: " + OneLine(insight.Evidence));
            foreach (var step in insight.EvidenceSteps)
            {
                text.AppendLine($"      {step.Time:yyyy-MM-dd HH:mm:ss} | {step.Role} | {step.Category} | {step.Severity} | {step.Title} | {step.Source}");
            }
        }

        AppendList(text, "Timeline", timeline.Items.Select(item => $"{item.Time:yyyy-MM-dd HH:mm:ss} | {item.Severity} | {item.Category} | {item.Title} | {OneLine(item.Detail)} | {item.Source}"));
        AppendList(text, "Warnings", timeline.Warnings);
        return text.ToString();
    }

    private static string BuildReliabilitySummary(ReliabilityHistoryInfo info)
    {
        var text = new StringBuilder();
        text.AppendLine("Reliability summary");
        text.AppendLine("===================");
        text.AppendLine("Status: " + info.OverallStatus);
        text.AppendLine($"Collected: {info.CollectedAt:yyyy-MM-dd HH:mm:ss}");
        text.AppendLine($"Stability index: latest {FormatIndex(info.LatestStabilityIndex)} | average {FormatIndex(info.AverageStabilityIndex)}");
        text.AppendLine($"Records: {info.Records.Count} | critical {info.CriticalCount} | warning {info.WarningCount} | application failures {info.AppFailureCount} | Windows failures {info.WindowsFailureCount} | updates and installs {info.UpdateOrInstallCount}");
        AppendList(text, "Findings", info.Findings.Select(finding => $"[{finding.Severity}] {finding.Title}: {finding.Detail} ({finding.Source})"));
        AppendList(text, $"Newest records (up to {MaximumReliabilityRecords})", info.Records
            .OrderByDescending(record => record.TimeGenerated)
            .Take(MaximumReliabilityRecords)
            .Select(record => $"{record.TimeGenerated:yyyy-MM-dd HH:mm:ss} | {record.Severity} | {record.Category} | {record.ProductName} | {record.SourceName} | Event {record.EventId} | {OneLine(record.Message)}"));
        AppendList(text, "Warnings", info.Warnings);
        return text.ToString();
    }

    private static string BuildCustomChecksCsv(CustomCollectorPluginCatalog catalog)
    {
        var csv = new StringBuilder();
        csv.AppendLine("Id,Name,Risk,RequiresAdmin,Enabled,Command,Arguments,Definition,SetupIssues");
        foreach (var plugin in catalog.Plugins)
        {
            csv.AppendLine(string.Join(",", new[]
            {
                plugin.Id,
                plugin.Name,
                plugin.Risk,
                YesNo(plugin.RequiresAdmin),
                YesNo(plugin.Enabled),
                plugin.Command,
                plugin.Arguments,
                plugin.DefinitionPath,
                string.Join("; ", CustomCollectorPluginValidation.BlockingIssues(plugin))
            }.Select(CsvField)));
        }

        return csv.ToString();
    }

    private static string BuildSearchFolders(CustomCollectorPluginCatalog catalog)
    {
        var text = new StringBuilder();
        text.AppendLine("Custom check search folders");
        foreach (var folder in catalog.SearchFolders)
        {
            int count = catalog.Plugins.Count(plugin => plugin.DefinitionPath.StartsWith(folder, StringComparison.OrdinalIgnoreCase));
            text.AppendLine(folder + " | " + (Directory.Exists(folder) ? $"{count} custom check(s)" : "not present"));
        }

        return text.ToString();
    }

    private static List<(string EntryName, string Path)> GetRawLogFiles()
    {
        var logs = new List<(string EntryName, string Path)>
        {
            ("logs/sysdiag-v2.log", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SysDiag", "sysdiag-v2.log"))
        };

        string windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        if (!string.IsNullOrEmpty(windowsFolder))
        {
            logs.Add(("logs/CBS.log", Path.Combine(windowsFolder, "Logs", "CBS", "CBS.log")));
            logs.Add(("logs/dism.log", Path.Combine(windowsFolder, "Logs", "DISM", "dism.log")));
        }

        return logs;
    }

    private static string ReadLogTail(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        if (stream.Length > MaximumRawLogBytes)
        {
            stream.Seek(-MaximumRawLogBytes, SeekOrigin.End);
        }

        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        return reader.ReadToEnd();
    }

    private static string BuildWarnings(List<SupportBundleWarning> warnings)
    {
        return warnings.Count == 0
            ? "No collection warnings." + Environment.NewLine
            : string.Join(Environment.NewLine, warnings.Select(warning => $"{warning.Section}: {warning.ErrorType} - {warning.Message}")) + Environment.NewLine;
    }

    private static void AppendList(StringBuilder text, string title, IEnumerable<string> lines)
    {
        var items = lines.ToList();
        text.AppendLine();
        text.AppendLine($"{title} ({items.Count})");
        foreach (var line in items)
        {
            text.AppendLine("  " + line);
        }
    }

    private static string CsvField(string value)
    {
        return "\"" + OneLine(value).Replace("\"", "\"\"") + "\"";
    }

    private static string OneLine(string value)
    {
        return (value ?? "").ReplaceLineEndings(" ").Trim();
    }

    private static string FormatPercent(double? value)
    {
        return value.HasValue ? value.Value.ToString("0.#", CultureInfo.InvariantCulture) + " %" : "not reported";
    }

    private static string FormatIndex(double? value)
    {
        return value.HasValue ? value.Value.ToString("0.##", CultureInfo.InvariantCulture) : "not reported";
    }

    private static string YesNo(bool value)
    {
        return value ? "Yes" : "No";
    }

    private sealed class BundleArchive(ZipArchive archive, List<SupportBundleEntry> entries, List<SupportBundleWarning> warnings, SupportBundlePrivacyOptions options)
    {
        public void AddSection(string entryName, Func<string> build)
        {
            string text;
            try
            {
                text = build();
            }
            catch (Exception exception)
            {
                warnings.Add(new SupportBundleWarning(entryName, exception.GetType().Name, exception.Message));
                return;
            }

            AddText(entryName, text);
        }

        public void AddText(string entryName, string text)
        {
            var bytes = Utf8NoBom.GetBytes(Redact(text, options));
            var entry = archive.CreateEntry(entryName, CompressionLevel.Optimal);
            using (var stream = entry.Open())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            entries.Add(new SupportBundleEntry(entryName, bytes.Length));
        }
    }
}
