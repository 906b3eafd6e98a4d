using System;

namespace LanmeRix.Performance
{
    public class PerformanceDiskInfo
    {
        public string Name { get; private set; }
        public double ActivePercent { get; private set; }
        public double AverageResponseMilliseconds { get; private set; }
        public double ReadBytesPerSecond { get; private set; }
        public double WriteBytesPerSecond { get; private set; }
        public uint QueueLength { get; private set; }

        public PerformanceDiskInfo(
            string name,
            double activePercent,
            double averageResponseMilliseconds,
            double readBytesPerSecond,
            double writeBytesPerSecond,
            uint queueLength)
        {
            Name = name;
            ActivePercent = activePercent;
            AverageResponseMilliseconds = averageResponseMilliseconds;
            ReadBytesPerSecond = readBytesPerSecond;
            WriteBytesPerSecond = writeBytesPerSecond;
            QueueLength = queueLength;
        }
    }

    /// <summary>
    /// One raw reading of the PhysicalDisk counters (Win32_PerfRawData_PerfDisk_PhysicalDisk); two of them give the rates.
    /// </summary>
    public sealed record PerformanceDiskCounterSample(
        string Name,
        ulong PercentIdleTime,
        ulong PercentIdleTimeBase,
        ulong AverageSecondsPerTransfer,
        ulong AverageSecondsPerTransferBase,
        ulong ReadBytes,
        ulong WriteBytes,
        ulong TimestampPerfTime,
        ulong FrequencyPerfTime,
        uint QueueLength);

    public class PerformanceNetworkInfo
    {
        public string Name { get; private set; }
        public double ReceivedBytesPerSecond { get; private set; }
        public double SentBytesPerSecond { get; private set; }
        public long LinkSpeedBitsPerSecond { get; private set; }

        public double? UtilizationPercent =>
            LinkSpeedBitsPerSecond > 0
                ? Math.Min(100, Math.Max(ReceivedBytesPerSecond, SentBytesPerSecond) * 8 * 100 / LinkSpeedBitsPerSecond)
                : null;

        public PerformanceNetworkInfo(string name, double receivedBytesPerSecond, double sentBytesPerSecond, long linkSpeedBitsPerSecond)
        {
            Name = name;
            ReceivedBytesPerSecond = receivedBytesPerSecond;
            SentBytesPerSecond = sentBytesPerSecond;
            LinkSpeedBitsPerSecond = linkSpeedBitsPerSecond;
        }
    }

    public class PerformanceProcessInfo
    {
        public string Name { get; private set; }
        public int Id { get; private set; }
        public double CpuPercent { get; private set; }
        public long WorkingSetBytes { get; private set; }

        public PerformanceProcessInfo(string name, int id, double cpuPercent, long workingSetBytes)
        {
            Name = name;
            Id = id;
            CpuPercent = cpuPercent;
            WorkingSetBytes = workingSetBytes;
        }
    }

    public class PerformanceFinding
    {
        public string Severity { get; private set; }
        public string Area { get; private set; }
        public string Title { get; private set; }
        public string Detail { get; private set; }
        public string Recommendation { get; private set; }

        public PerformanceFinding(string severity, string area, string title, string detail, string recommendation)
        {
            Severity = severity;
            Area = area;
            Title = title;
            Detail = detail;
            Recommendation = recommendation;
        }
    }
}
