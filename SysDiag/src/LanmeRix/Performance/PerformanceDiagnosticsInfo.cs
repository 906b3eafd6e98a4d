using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using Hardware;
using NetworkDiagnostics;

namespace LanmeRix.Performance
{
    /// <summary>
    /// One live performance sample: CPU and top processes, memory pressure, disk latency, network throughput,
    /// packet loss and GPU counters, with the findings the Performance page and overlay show.
    /// </summary>
    public class PerformanceDiagnosticsInfo
    {
        private static readonly TimeSpan SampleInterval = TimeSpan.FromSeconds(1);
        private const int TopProcessCount = 12;

        public DateTime CollectedAt { get; private set; } = DateTime.Now;

        public double? CpuUsagePercent { get; private set; }

        public int LogicalProcessorCount { get; private set; } = Environment.ProcessorCount;

        public int ProcessCount { get; private set; }

        public ulong TotalMemoryBytes { get; private set; }

        public ulong AvailableMemoryBytes { get; private set; }

        public ulong CommittedBytes { get; private set; }

        public ulong CommitLimitBytes { get; private set; }

        public List<PerformanceDiskInfo> Disks { get; private set; } = [];

        public List<PerformanceNetworkInfo> NetworkAdapters { get; private set; } = [];

        public NetworkPingSummary? Ping { get; private set; }

        public List<GpuTemperatureReading> Gpus { get; private set; } = [];

        public List<PerformanceProcessInfo> TopProcesses { get; private set; } = [];

        public List<PerformanceFinding> Findings { get; private set; } = [];

        public List<string> Warnings { get; private set; } = [];

        public double? MemoryUsedPercent =>
            TotalMemoryBytes == 0 ? null : (TotalMemoryBytes - Math.Min(AvailableMemoryBytes, TotalMemoryBytes)) * 100.0 / TotalMemoryBytes;

        public double? CommitPercent =>
            CommitLimitBytes == 0 ? null : CommittedBytes * 100.0 / CommitLimitBytes;

        public double? PacketLossPercent =>
            Ping is null || Ping.Sent == 0 ? null : Ping.Lost * 100.0 / Ping.Sent;

        public int CriticalCount => Findings.Count(finding => finding.Severity == "Critical");

        public int WarningCount => Findings.Count(finding => finding.Severity == "Warning");

        public string OverallStatus
        {
            get
            {
                if (CriticalCount > 0)
                    return "Under heavy pressure";

                if (WarningCount > 0)
                    return "Review recommended";

                return "Responsive";
            }
        }

        public PerformanceDiagnosticsInfo()
        {
            Collect();
            BuildFindings();
        }

        internal PerformanceDiagnosticsInfo(
            double? cpuUsagePercent,
            ulong totalMemoryBytes,
            ulong availableMemoryBytes,
            ulong committedBytes,
            ulong commitLimitBytes,
            List<PerformanceDiskInfo> disks,
            List<PerformanceNetworkInfo> networkAdapters,
            NetworkPingSummary? ping,
            List<GpuTemperatureReading> gpus,
            List<PerformanceProcessInfo> topProcesses)
        {
            CpuUsagePercent = cpuUsagePercent;
            TotalMemoryBytes = totalMemoryBytes;
            AvailableMemoryBytes = availableMemoryBytes;
            CommittedBytes = committedBytes;
            CommitLimitBytes = commitLimitBytes;
            Disks = disks;
            NetworkAdapters = networkAdapters;
            Ping = ping;
            Gpus = gpus;
            TopProcesses = topProcesses;
            BuildFindings();
        }

        private void Collect()
        {
            var stopwatch = Stopwatch.StartNew();
            var processesBefore = TryRead("Top processes", SampleProcesses);
            var processesBeforeAt = stopwatch.Elapsed;
            var networkBefore = TryRead("Network throughput", SampleNetwork);
            var networkBeforeAt = stopwatch.Elapsed;
            var cpuBefore = TryRead("CPU", SampleCpu);
            var disksBefore = TryRead("Disks", SampleDisks);

            TryCollect("Memory", ReadMemory);
            TryCollect("GPU", () => Gpus = WindowsGpuTelemetryReader.Read().ToList());
            TryCollect("Packet loss", () => Ping = NetworkDiagnosticsInfo.ReadPing());

            var remaining = SampleInterval - stopwatch.Elapsed;
            if (remaining > TimeSpan.Zero)
                Thread.Sleep(remaining);

            if (processesBefore is not null)
            {
                TryCollect("Top processes", () =>
                {
                    var processesAfter = SampleProcesses();
                    ProcessCount = processesAfter.Count;
                    TopProcesses = BuildTopProcesses(processesBefore, processesAfter, stopwatch.Elapsed - processesBeforeAt, LogicalProcessorCount);
                });
            }

            if (networkBefore is not null)
                TryCollect("Network throughput", () => NetworkAdapters = BuildNetworkRates(networkBefore, SampleNetwork(), stopwatch.Elapsed - networkBeforeAt));

            if (cpuBefore is not null)
                TryCollect("CPU", () => CpuUsagePercent = CpuPercentFromSamples(cpuBefore.Value, SampleCpu()));

            if (disksBefore is not null)
                TryCollect("Disks", () => Disks = BuildDiskRates(disksBefore, SampleDisks()));
        }

        private T? TryRead<T>(string section, Func<T> read) where T : class
        {
            try
            {
                return read();
            }
            catch (Exception ex)
            {
                Warnings.Add($"{section}: {ex.GetType().Name} - {ex.Message}");
                return null;
            }
        }

        private (ulong Idle, ulong Timestamp)? TryRead(string section, Func<(ulong Idle, ulong Timestamp)> read)
        {
            try
            {
                return read();
            }
            catch (Exception ex)
            {
                Warnings.Add($"{section}: {ex.GetType().Name} - {ex.Message}");
                return null;
            }
        }

        private void TryCollect(string section, Action collect)
        {
            try
            {
                collect();
            }
            catch (Exception ex)
            {
                Warnings.Add($"{section}: {ex.GetType().Name} - {ex.Message}");
            }
        }

        internal sealed record ProcessSample(string Name, TimeSpan TotalProcessorTime, long WorkingSetBytes);

        private static Dictionary<int, ProcessSample?> SampleProcesses()
        {
            var samples = new Dictionary<int, ProcessSample?>();
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    try
                    {
                        samples[process.Id] = new ProcessSample(process.ProcessName, process.TotalProcessorTime, process.WorkingSet64);
                    }
                    catch
                    {
                        // Protected or already exited processes have no readable times; they still count.
                        samples[process.Id] = null;
                    }
                }
            }

            return samples;
        }

        internal static List<PerformanceProcessInfo> BuildTopProcesses(
            IReadOnlyDictionary<int, ProcessSample?> before,
            IReadOnlyDictionary<int, ProcessSample?> after,
            TimeSpan elapsed,
            int logicalProcessors)
        {
            var capacity = elapsed.TotalMilliseconds * Math.Max(1, logicalProcessors);
            return after
                .Where(pair => pair.Value is not null)
                .Select(pair =>
                {
                    var sample = pair.Value!;
                    var used = before.TryGetValue(pair.Key, out var previous) && previous is not null && previous.Name == sample.Name
                        ? sample.TotalProcessorTime - previous.TotalProcessorTime
                        : TimeSpan.Zero;
                    var cpuPercent = capacity <= 0 ? 0 : Math.Clamp(used.TotalMilliseconds * 100 / capacity, 0, 100);
                    return new PerformanceProcessInfo(sample.Name, pair.Key, cpuPercent, sample.WorkingSetBytes);
                })
                .OrderByDescending(process => process.CpuPercent)
                .ThenByDescending(process => process.WorkingSetBytes)
                .Take(TopProcessCount)
                .ToList();
        }

        private static Dictionary<string, (string Name, long Received, long Sent, long Speed)> SampleNetwork()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.OperationalStatus == OperationalStatus.Up
                    && adapter.NetworkInterfaceType is not (NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel))
                .ToDictionary(
                    adapter => adapter.Id,
                    adapter =>
                    {
                        var statistics = adapter.GetIPStatistics();
                        return (adapter.Name, statistics.BytesReceived, statistics.BytesSent, adapter.Speed);
                    });
        }

        internal static List<PerformanceNetworkInfo> BuildNetworkRates(
            IReadOnlyDictionary<string, (string Name, long Received, long Sent, long Speed)> before,
            IReadOnlyDictionary<string, (string Name, long Received, long Sent, long Speed)> after,
            TimeSpan elapsed)
        {
            var seconds = Math.Max(elapsed.TotalSeconds, 0.001);
            return after
                .Where(pair => before.ContainsKey(pair.Key))
                .Select(pair => new PerformanceNetworkInfo(
                    pair.Value.Name,
                    Math.Max(0, pair.Value.Received - before[pair.Key].Received) / seconds,
                    Math.Max(0, pair.Value.Sent - before[pair.Key].Sent) / seconds,
                    pair.Value.Speed))
                .OrderByDescending(adapter => adapter.ReceivedBytesPerSecond + adapter.SentBytesPerSecond)
                .ToList();
        }

        // "% Processor Time" is an inverse 100 ns timer: the idle time counted against Timestamp_Sys100NS.
        private static (ulong Idle, ulong Timestamp) SampleCpu()
        {
            using var searcher = new ManagementObjectSearcher(
                @"root\CIMV2",
                "SELECT PercentProcessorTime, Timestamp_Sys100NS FROM Win32_PerfRawData_PerfOS_Processor WHERE Name='_Total'");
            foreach (ManagementObject item in searcher.Get())
            {
                using (item)
                {
                    return (ToUInt64(item["PercentProcessorTime"]), ToUInt64(item["Timestamp_Sys100NS"]));
                }
            }

            throw new InvalidOperationException("Windows did not report the _Total processor counter.");
        }

        internal static double CpuPercentFromSamples((ulong Idle, ulong Timestamp) before, (ulong Idle, ulong Timestamp) after)
        {
            if (after.Timestamp <= before.Timestamp)
                return 0;

            var idle = (after.Idle - before.Idle) / (double)(after.Timestamp - before.Timestamp);
            return Math.Clamp((1 - idle) * 100, 0, 100);
        }

        private static List<PerformanceDiskCounterSample> SampleDisks()
        {
            var samples = new List<PerformanceDiskCounterSample>();
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PerfRawData_PerfDisk_PhysicalDisk");
            foreach (ManagementObject item in searcher.Get())
            {
                using (item)
                {
                    var name = item["Name"]?.ToString() ?? "";
                    if (name == "_Total")
                        continue;

                    samples.Add(new PerformanceDiskCounterSample(
                        name,
                        ToUInt64(item["PercentIdleTime"]),
                        ToUInt64(item["PercentIdleTime_Base"]),
                        ToUInt64(item["AvgDisksecPerTransfer"]),
                        ToUInt64(item["AvgDisksecPerTransfer_Base"]),
                        ToUInt64(item["DiskReadBytesPersec"]),
                        ToUInt64(item["DiskWriteBytesPersec"]),
                        ToUInt64(item["Timestamp_PerfTime"]),
                        ToUInt64(item["Frequency_PerfTime"]),
                        (uint)ToUInt64(item["CurrentDiskQueueLength"])));
                }
            }

            return samples;
        }

        internal static List<PerformanceDiskInfo> BuildDiskRates(
            IReadOnlyList<PerformanceDiskCounterSample> before,
            IReadOnlyList<PerformanceDiskCounterSample> after)
        {
            var disks = new List<PerformanceDiskInfo>();
            foreach (var second in after)
            {
                var first = before.FirstOrDefault(sample => sample.Name == second.Name);
                if (first is null)
                    continue;

                var idleBase = second.PercentIdleTimeBase - first.PercentIdleTimeBase;
                var idlePercent = idleBase == 0 ? 100 : (second.PercentIdleTime - first.PercentIdleTime) * 100.0 / idleBase;
                var transfers = second.AverageSecondsPerTransferBase - first.AverageSecondsPerTransferBase;
                var frequency = Math.Max(1, second.FrequencyPerfTime);
                var responseMilliseconds = transfers == 0
                    ? 0
                    : (second.AverageSecondsPerTransfer - first.AverageSecondsPerTransfer) / (double)frequency / transfers * 1000;
                var seconds = second.TimestampPerfTime <= first.TimestampPerfTime
                    ? 0
                    : (second.TimestampPerfTime - first.TimestampPerfTime) / (double)frequency;

                disks.Add(new PerformanceDiskInfo(
                    second.Name,
                    Math.Clamp(100 - idlePercent, 0, 100),
                    responseMilliseconds,
                    seconds == 0 ? 0 : (second.ReadBytes - first.ReadBytes) / seconds,
                    seconds == 0 ? 0 : (second.WriteBytes - first.WriteBytes) / seconds,
                    second.QueueLength));
            }

            return disks;
        }

        private void ReadMemory()
        {
            using var searcher = new ManagementObjectSearcher(
                @"root\CIMV2",
                "SELECT TotalVisibleMemorySize, FreePhysicalMemory, TotalVirtualMemorySize, FreeVirtualMemory FROM Win32_OperatingSystem");
            foreach (ManagementObject item in searcher.Get())
            {
                using (item)
                {
                    // Win32_OperatingSystem reports kilobytes; the virtual memory pair is the commit limit and the free commit.
                    TotalMemoryBytes = ToUInt64(item["TotalVisibleMemorySize"]) * 1024;
                    AvailableMemoryBytes = ToUInt64(item["FreePhysicalMemory"]) * 1024;
                    CommitLimitBytes = ToUInt64(item["TotalVirtualMemorySize"]) * 1024;
                    CommittedBytes = CommitLimitBytes - Math.Min(CommitLimitBytes, ToUInt64(item["FreeVirtualMemory"]) * 1024);
                }
            }
        }

        private void BuildFindings()
        {
            var topProcess = TopProcesses.FirstOrDefault();
            if (CpuUsagePercent >= 75)
            {
                Findings.Add(new PerformanceFinding(
                    CpuUsagePercent >= 90 ? "Critical" : "Warning",
                    "CPU",
                    $"CPU is {(CpuUsagePercent >= 90 ? "saturated" : "busy")} at {FormatPercent(CpuUsagePercent.Value)}.",
                    topProcess is null ? "No process could be named." : $"Top process: {topProcess.Name} ({FormatPercent(topProcess.CpuPercent)}).",
                    "Open the process list and close or wait for the process that uses the CPU."));
            }

            if (MemoryUsedPercent >= 80)
            {
                Findings.Add(new PerformanceFinding(
                    MemoryUsedPercent >= 90 ? "Critical" : "Warning",
                    "Memory",
                    $"{FormatPercent(MemoryUsedPercent.Value)} of physical memory is in use.",
                    "When memory runs short Windows pages to disk, which makes every app slower.",
                    "Close memory-heavy apps or browser tabs; check the process list for the largest working sets."));
            }

            if (CommitPercent >= 90)
            {
                Findings.Add(new PerformanceFinding(
                    "Warning",
                    "Memory",
                    $"Commit charge is at {FormatPercent(CommitPercent.Value)} of the limit.",
                    "Near the commit limit, apps can fail to allocate memory or Windows grows the page file.",
                    "Check the page file size and the processes that hold the most memory."));
            }

            foreach (var disk in Disks)
            {
                if (disk.AverageResponseMilliseconds >= 25)
                {
                    Findings.Add(new PerformanceFinding(
                        disk.AverageResponseMilliseconds >= 100 ? "Critical" : "Warning",
                        "Disk",
                        $"Disk {disk.Name} answers in {disk.AverageResponseMilliseconds.ToString("0", CultureInfo.InvariantCulture)} ms on average.",
                        "High disk latency makes apps freeze while they wait for reads and writes.",
                        "Compare with the Storage page health and the disk's recent events."));
                }
                else if (disk.ActivePercent >= 90)
                {
                    Findings.Add(new PerformanceFinding(
                        "Warning",
                        "Disk",
                        $"Disk {disk.Name} is busy {FormatPercent(disk.ActivePercent)} of the time.",
                        "A disk that is always busy queues every other read and write.",
                        "Look for updates, indexing, antivirus scans or copies running in the background."));
                }
            }

            foreach (var adapter in NetworkAdapters.Where(adapter => adapter.UtilizationPercent >= 80))
            {
                Findings.Add(new PerformanceFinding(
                    "Warning",
                    "Network",
                    $"{adapter.Name} runs at {FormatPercent(adapter.UtilizationPercent!.Value)} of its link speed.",
                    "A saturated link raises latency for games, calls and browsing.",
                    "Pause large downloads, uploads or cloud sync while testing."));
            }

            if (PacketLossPercent > 0)
            {
                Findings.Add(new PerformanceFinding(
                    PacketLossPercent >= 10 ? "Critical" : "Warning",
                    "Network",
                    $"{FormatPercent(PacketLossPercent.Value)} packet loss to {Ping!.Target}.",
                    "Lost packets cause stutter, rubber-banding and dropped calls.",
                    "Open the Network page and compare wired and wireless connections."));
            }
            else if (Ping is { Received: > 0, AverageRoundtripMilliseconds: >= 100 })
            {
                Findings.Add(new PerformanceFinding(
                    "Warning",
                    "Network",
                    $"Ping to {Ping.Target} is {Ping.AverageRoundtripMilliseconds} ms.",
                    "High latency makes online games and calls feel delayed.",
                    "Check for saturated links, Wi-Fi signal and VPN routing."));
            }

            foreach (var gpu in Gpus.Where(gpu => gpu.LoadPercent >= 95))
            {
                Findings.Add(new PerformanceFinding(
                    "Warning",
                    "GPU",
                    $"{gpu.Name} is at {FormatPercent(gpu.LoadPercent!.Value)} load.",
                    "A fully loaded GPU limits frame rate; in games this is often expected.",
                    "Lower graphics settings or compare with GPU temperatures on the GPU page."));
            }

            foreach (string warning in Warnings)
            {
                Findings.Add(new PerformanceFinding(
                    "Warning",
                    "Collection warning",
                    warning,
                    "SysDiag could not read one of the performance counters.",
                    "The page keeps working, but this resource may show no value."));
            }

            if (Findings.Count == 0)
            {
                Findings.Add(new PerformanceFinding(
                    "Healthy",
                    "Performance",
                    "No resource is under pressure.",
                    "CPU, memory, disks, network and GPU are within normal ranges in this sample.",
                    "Sample again while the slowdown happens."));
            }
        }

        private static string FormatPercent(double value) => value.ToString("0.#", CultureInfo.InvariantCulture) + "%";

        private static ulong ToUInt64(object? value) => value is null ? 0 : Convert.ToUInt64(value, CultureInfo.InvariantCulture);
    }
}
