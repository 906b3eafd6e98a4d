using System;

namespace LanmeRix.Storage
{
    public class DeepStorageDiskInfo
    {
        public string DeviceId { get; private set; }
        public string FriendlyName { get; private set; }
        public string Model { get; private set; }
        public string SerialNumber { get; private set; }
        public string UniqueId { get; private set; }
        public string FirmwareVersion { get; private set; }
        public string HealthStatus { get; private set; }
        public string OperationalStatus { get; private set; }
        public string BusType { get; private set; }
        public string MediaType { get; private set; }
        public ulong SizeBytes { get; private set; }
        public uint? SpindleSpeedRpm { get; private set; }
        public uint? LogicalSectorSize { get; private set; }
        public uint? PhysicalSectorSize { get; private set; }
        public string PhysicalLocation { get; private set; }
        public bool ReliabilityCounterAvailable { get; private set; }
        public ushort? TemperatureC { get; private set; }
        public ushort? TemperatureMaxC { get; private set; }
        public ushort? WearPercent { get; private set; }
        public uint? PowerOnHours { get; private set; }
        public ulong? ReadErrorsCorrected { get; private set; }
        public ulong? ReadErrorsTotal { get; private set; }
        public ulong? ReadErrorsUncorrected { get; private set; }
        public ulong? WriteErrorsCorrected { get; private set; }
        public ulong? WriteErrorsTotal { get; private set; }
        public ulong? WriteErrorsUncorrected { get; private set; }
        public ulong? ReadLatencyMaxMs { get; private set; }
        public ulong? WriteLatencyMaxMs { get; private set; }
        public ulong? FlushLatencyMaxMs { get; private set; }

        public string DisplayName => string.IsNullOrWhiteSpace(DeviceId) ? FriendlyName : $"Disk {DeviceId} ({FriendlyName})";

        public DeepStorageDiskInfo(
            string deviceId,
            string friendlyName,
            string model,
            string serialNumber,
            string uniqueId,
            string firmwareVersion,
            string healthStatus,
            string operationalStatus,
            string busType,
            string mediaType,
            ulong sizeBytes,
            uint? spindleSpeedRpm,
            uint? logicalSectorSize,
            uint? physicalSectorSize,
            string physicalLocation,
            bool reliabilityCounterAvailable,
            ushort? temperatureC,
            ushort? temperatureMaxC,
            ushort? wearPercent,
            uint? powerOnHours,
            ulong? readErrorsCorrected,
            ulong? readErrorsTotal,
            ulong? readErrorsUncorrected,
            ulong? writeErrorsCorrected,
            ulong? writeErrorsTotal,
            ulong? writeErrorsUncorrected,
            ulong? readLatencyMaxMs,
            ulong? writeLatencyMaxMs,
            ulong? flushLatencyMaxMs)
        {
            DeviceId = deviceId;
            FriendlyName = friendlyName;
            Model = model;
            SerialNumber = serialNumber;
            UniqueId = uniqueId;
            FirmwareVersion = firmwareVersion;
            HealthStatus = healthStatus;
            OperationalStatus = operationalStatus;
            BusType = busType;
            MediaType = mediaType;
            SizeBytes = sizeBytes;
            SpindleSpeedRpm = spindleSpeedRpm;
            LogicalSectorSize = logicalSectorSize;
            PhysicalSectorSize = physicalSectorSize;
            PhysicalLocation = physicalLocation;
            ReliabilityCounterAvailable = reliabilityCounterAvailable;
            TemperatureC = temperatureC;
            TemperatureMaxC = temperatureMaxC;
            WearPercent = wearPercent;
            PowerOnHours = powerOnHours;
            ReadErrorsCorrected = readErrorsCorrected;
            ReadErrorsTotal = readErrorsTotal;
            ReadErrorsUncorrected = readErrorsUncorrected;
            WriteErrorsCorrected = writeErrorsCorrected;
            WriteErrorsTotal = writeErrorsTotal;
            WriteErrorsUncorrected = writeErrorsUncorrected;
            ReadLatencyMaxMs = readLatencyMaxMs;
            WriteLatencyMaxMs = writeLatencyMaxMs;
            FlushLatencyMaxMs = flushLatencyMaxMs;
        }
    }

    public class DeepStorageVolumeInfo
    {
        public string DriveLetter { get; private set; }
        public string Label { get; private set; }
        public string FileSystem { get; private set; }
        public string HealthStatus { get; private set; }
        public string OperationalStatus { get; private set; }
        public string DriveType { get; private set; }
        public ulong SizeBytes { get; private set; }
        public ulong FreeBytes { get; private set; }
        public double FreePercent { get; private set; }

        public string DisplayName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(DriveLetter))
                    return string.IsNullOrWhiteSpace(Label) ? "Volume without drive letter" : Label;

                return string.IsNullOrWhiteSpace(Label) ? $"{DriveLetter}:" : $"{DriveLetter}: ({Label})";
            }
        }

        public DeepStorageVolumeInfo(
            string driveLetter,
            string label,
            string fileSystem,
            string healthStatus,
            string operationalStatus,
            string driveType,
            ulong sizeBytes,
            ulong freeBytes,
            double freePercent)
        {
            DriveLetter = driveLetter;
            Label = label;
            FileSystem = fileSystem;
            HealthStatus = healthStatus;
            OperationalStatus = operationalStatus;
            DriveType = driveType;
            SizeBytes = sizeBytes;
            FreeBytes = freeBytes;
            FreePercent = freePercent;
        }
    }

    public class SmartPredictionInfo
    {
        public string InstanceName { get; private set; }
        public bool Active { get; private set; }
        public bool PredictFailure { get; private set; }
        public uint Reason { get; private set; }

        public SmartPredictionInfo(string instanceName, bool active, bool predictFailure, uint reason)
        {
            InstanceName = instanceName;
            Active = active;
            PredictFailure = predictFailure;
            Reason = reason;
        }
    }

    public class StorageEventInfo
    {
        public DateTime TimeCreated { get; private set; }
        public string Severity { get; private set; }
        public string Provider { get; private set; }
        public int Id { get; private set; }
        public string Description { get; private set; }

        public StorageEventInfo(DateTime timeCreated, string severity, string provider, int id, string description)
        {
            TimeCreated = timeCreated;
            Severity = severity;
            Provider = provider;
            Id = id;
            Description = description;
        }
    }

    public class StorageHealthFinding
    {
        public string Severity { get; private set; }
        public string Area { get; private set; }
        public string Title { get; private set; }
        public string Detail { get; private set; }
        public string Recommendation { get; private set; }
        public string Source { get; private set; }

        public StorageHealthFinding(string severity, string area, string title, string detail, string recommendation, string source)
        {
            Severity = severity;
            Area = area;
            Title = title;
            Detail = detail;
            Recommendation = recommendation;
            Source = source;
        }
    }
}
