/*
 * Builds a snapshot of storage health on Windows from WMI storage classes (physical disks with
 * their reliability counters, volumes, SMART failure predictions) and from storage-related records
 * in the System event log, then turns that data into findings tagged with a severity. The public
 * constructor runs collection and then finding-building, while the internal constructor takes
 * prebuilt lists and only builds findings. Each of the four collection sections is wrapped
 * separately, so a failure records a warning string instead of aborting, and those strings later
 * become findings too. The summary counts and OverallStatus are recomputed on each read from the
 * current lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;
using System.Management;

namespace LanmeRix.Storage
{
    public class DeepStorageHealthInfo
    {
        /// <summary>
        /// Caps how many level 1–3 System log records are scanned, newest first, whatever their
        /// provider. If only a few of the 700 come from storage providers, fewer than
        /// MaximumStorageEvents are returned.
        /// </summary>
        private const int MaximumSystemEventsToRead = 700;
        /// <summary>
        /// Scanning stops once this many storage events are kept, even if fewer than
        /// MaximumSystemEventsToRead records were read.
        /// </summary>
        private const int MaximumStorageEvents = 90;

        /// <summary>
        /// Matched case-insensitively against each record's ProviderName. Records from other
        /// providers are skipped and do not count toward MaximumStorageEvents, but they still use
        /// up the scan limit.
        /// </summary>
        private static readonly HashSet<string> StorageProviders = new(StringComparer.OrdinalIgnoreCase)
        {
            "disk",
            "partmgr",
            "Ntfs",
            "Microsoft-Windows-Ntfs",
            "storahci",
            "stornvme",
            "iaStorAC",
            "iaStorAVC",
            "volmgr",
            "volsnap",
            "spaceport",
            "Microsoft-Windows-Partition",
            "Microsoft-Windows-StorageSpaces-Driver",
            "Microsoft-Windows-DiskDiagnostic"
        };

        /// <summary>
        /// Set in local time when the object is constructed, before collection starts.
        /// </summary>
        public DateTime CollectedAt { get; private set; } = DateTime.Now;

        public List<DeepStorageDiskInfo> Disks { get; private set; } = [];

        public List<DeepStorageVolumeInfo> Volumes { get; private set; } = [];

        public List<SmartPredictionInfo> SmartPredictions { get; private set; } = [];

        public List<StorageEventInfo> Events { get; private set; } = [];

        public List<StorageHealthFinding> Findings { get; private set; } = [];

        public List<string> Warnings { get; private set; } = [];

        /// <summary>
        /// Compares the severity string exactly and case-sensitively. The "Healthy" placeholder
        /// finding counts here and in WarningCount in neither.
        /// </summary>
        public int CriticalCount => Findings.Count(finding => finding.Severity == "Critical");

        public int WarningCount => Findings.Count(finding => finding.Severity == "Warning");

        /// <summary>
        /// Uses the same rule as the free-space findings. Zero-size volumes are excluded because
        /// ReadVolumes gives them 0% free, which would otherwise count as low.
        /// </summary>
        public int LowSpaceVolumeCount => Volumes.Count(volume => volume.SizeBytes > 0 && volume.FreePercent < 10);

        /// <summary>
        /// Disks without reliability counters have a null temperature and are not counted. The
        /// threshold of 55 matches the lower temperature band in AddDiskHealthFindings.
        /// </summary>
        public int HotDiskCount => Disks.Count(disk => disk.TemperatureC.HasValue && disk.TemperatureC.Value >= 55);

        public int EventCount => Events.Count;

        /// <summary>
        /// Critical outranks warning. A collection failure alone gives "Review recommended",
        /// because every Warnings entry becomes a Warning finding.
        /// </summary>
        public string OverallStatus
        {
            get
            {
                if (CriticalCount > 0)
                    return "Storage risk detected";

                if (WarningCount > 0)
                    return "Review recommended";

                return "Storage looks healthy";
            }
        }

        /// <summary>
        /// Order matters: BuildFindings reads the lists and Warnings that Collect fills. Run first,
        /// it would see empty lists and add only the healthy placeholder.
        /// </summary>
        public DeepStorageHealthInfo()
        {
            Collect();
            BuildFindings();
        }

        /// <summary>
        /// Evaluates prebuilt data without touching WMI or the event log, so Warnings stays empty.
        /// The lists are assigned by reference, so later caller changes show up in the properties.
        /// A null list makes BuildFindings throw.
        /// </summary>
        internal DeepStorageHealthInfo(
            List<DeepStorageDiskInfo> disks,
            List<DeepStorageVolumeInfo> volumes,
            List<SmartPredictionInfo> smartPredictions,
            List<StorageEventInfo> events)
        {
            Disks = disks;
            Volumes = volumes;
            SmartPredictions = smartPredictions;
            Events = events;
            BuildFindings();
        }

        /// <summary>
        /// Each section runs on its own. When one throws, its property keeps its initial empty list
        /// and the following sections still run.
        /// </summary>
        private void Collect()
        {
            TryCollect("Physical disks and reliability counters", () => Disks = ReadPhysicalDisks());
            TryCollect("Volumes", () => Volumes = ReadVolumes());
            TryCollect("SMART prediction status", () => SmartPredictions = ReadSmartPredictions());
            TryCollect("Storage event log", () => Events = ReadStorageEvents());
        }

        /// <summary>
        /// The exception is swallowed and recorded as "section: TypeName - message". Callers only
        /// see it through Warnings and the collection-warning findings built from it.
        /// </summary>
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

        /// <summary>
        /// Appends findings in a fixed order: per-disk checks, SMART, low-space volumes, the
        /// event-log summary, collection warnings, and last a placeholder only if nothing else was
        /// added. Findings is not cleared first, and each constructor calls this once.
        /// </summary>
        private void BuildFindings()
        {
            foreach (DeepStorageDiskInfo disk in Disks)
            {
                AddDiskHealthFindings(disk);
            }

            // Only PredictFailure is consulted; a prediction's Active flag does not affect whether
            // a finding is raised.
            foreach (SmartPredictionInfo smart in SmartPredictions.Where(smart => smart.PredictFailure))
            {
                Findings.Add(new StorageHealthFinding(
                    "Critical",
                    "SMART prediction",
                    "SMART predicts failure",
                    smart.InstanceName,
                    "Back up important data immediately and replace the disk if the prediction remains true.",
                    "MSStorageDriver_FailurePredictStatus"));
            }

            // A volume below 10% free raises a finding, and below 5% it is Critical. Example: 3.2%
            // gives Critical, 7.5% gives Warning, 10.0% gives nothing. Sorting ascending lists the
            // fullest volume first.
            foreach (DeepStorageVolumeInfo volume in Volumes.Where(volume => volume.SizeBytes > 0 && volume.FreePercent < 10).OrderBy(volume => volume.FreePercent))
            {
                string severity = volume.FreePercent < 5 ? "Critical" : "Warning";
                Findings.Add(new StorageHealthFinding(
                    severity,
                    "Free space",
                    $"{volume.DisplayName} has {volume.FreePercent.ToString("0.#", CultureInfo.InvariantCulture)}% free.",
                    "Low free space can break updates, shadow copies, paging, temp files, and crash dump writing.",
                    $"Free space on {volume.DisplayName} should stay above 10%.",
                    "MSFT_Volume"));
            }

            // Counts events per severity label. The labels come only from FormatEventSeverity, so
            // they match the literal keys looked up below.
            Dictionary<string, int> eventCounts = Events
                .GroupBy(item => item.Severity)
                .ToDictionary(group => group.Key, group => group.Count(), StringComparer.OrdinalIgnoreCase);

            int criticalEvents = eventCounts.TryGetValue("Critical", out int criticalValue) ? criticalValue : 0;
            int errorEvents = eventCounts.TryGetValue("Error", out int errorValue) ? errorValue : 0;
            int warningEvents = eventCounts.TryGetValue("Warning", out int warningValue) ? warningValue : 0;

            // Critical and error events take precedence. Warning-level events are reported only
            // when there are none, so at most one event-log finding is added.
            if (criticalEvents + errorEvents > 0)
            {
                // Picks the newest serious event. Records without a timestamp carry
                // DateTime.MinValue and sort last.
                StorageEventInfo latest = Events
                    .Where(item => item.Severity == "Critical" || item.Severity == "Error")
                    .OrderByDescending(item => item.TimeCreated)
                    .FirstOrDefault();

                // The singular or plural word follows errorEvents only. Example: 0 critical and 1
                // error gives "0 critical and 1 error storage event were found."
                Findings.Add(new StorageHealthFinding(
                    "Critical",
                    "Storage event log",
                    $"{criticalEvents} critical and {errorEvents} error storage {(errorEvents == 1 ? "event" : "events")} were found.",
                    latest is null ? "Open the Events tab to inspect recent disk, NTFS, controller, and shadow copy records." : $"Latest: {latest.Provider} event {latest.Id} at {latest.TimeCreated:g}",
                    "Review the storage events before running disk repair or changing partitions.",
                    "System event log"));
            }
            else if (warningEvents > 0)
            {
                // FormatCount adds the plural. Example: 3 gives "3 warning storage events found."
                Findings.Add(new StorageHealthFinding(
                    "Warning",
                    "Storage event log",
                    $"{FormatCount(warningEvents, "warning storage event")} found.",
                    "Warnings can reveal duplicate disk IDs, controller resets, volume snapshot issues, or file-system warnings.",
                    "Open Recent events and check whether the same event repeats.",
                    "System event log"));
            }

            // Each failed collection section becomes its own Warning finding. That raises
            // WarningCount and also stops the healthy placeholder from being added.
            foreach (string warning in Warnings)
            {
                Findings.Add(new StorageHealthFinding(
                    "Warning",
                    "Collection warning",
                    warning,
                    "SysDiag could not read one of the storage data sources.",
                    "The app should keep working, but this section may be incomplete on this machine.",
                    "Collector"));
            }

            // The placeholder's "Healthy" severity is counted by neither CriticalCount nor
            // WarningCount, so OverallStatus reads as healthy.
            if (Findings.Count == 0)
            {
                Findings.Add(new StorageHealthFinding(
                    "Healthy",
                    "Deep storage health",
                    "No storage health findings were detected.",
                    "Disks report healthy status, no low-space volumes were found, and recent storage events do not show errors.",
                    "Keep backups anyway; health counters reduce uncertainty but cannot guarantee a disk will not fail.",
                    "Storage health collector"));
            }
        }

        /// <summary>
        /// Runs seven independent check groups: health, operational status, temperature, peak
        /// temperature, wear, uncorrected errors and latency. Each group adds at most one finding,
        /// so a disk can yield up to seven.
        /// </summary>
        private void AddDiskHealthFindings(DeepStorageDiskInfo disk)
        {
            // Any value other than Healthy raises a finding, including "Warning", "Unknown" or
            // "Code n" from FormatHealthStatus. Only "Unhealthy" makes it Critical.
            if (!disk.HealthStatus.Equals("Healthy", StringComparison.OrdinalIgnoreCase))
            {
                bool unhealthy = disk.HealthStatus.Equals("Unhealthy", StringComparison.OrdinalIgnoreCase);
                Findings.Add(new StorageHealthFinding(
                    unhealthy ? "Critical" : "Warning",
                    "Disk health",
                    $"{disk.DisplayName} reports {disk.HealthStatus}.",
                    "Windows Storage health is not Healthy for this physical disk.",
                    "Back up important data before repair actions. Check manufacturer diagnostics for this exact disk.",
                    "MSFT_PhysicalDisk.HealthStatus"));
            }

            // Case-insensitive substring match on the comma-joined text from
            // FormatOperationalStatus, so one serious code among several is enough. "Error" also
            // matches "Supporting Entity in Error". The critical list is tested first, so
            // "Degraded, Error" yields only the Critical finding.
            if (ContainsAny(disk.OperationalStatus, "Predictive Failure", "Non-Recoverable Error", "Failed", "Error"))
            {
                Findings.Add(new StorageHealthFinding(
                    "Critical",
                    "Disk operational status",
                    $"{disk.DisplayName} reports {disk.OperationalStatus}.",
                    "The storage stack is reporting a serious operational status.",
                    "Back up data and avoid destructive disk actions until the cause is understood.",
                    "MSFT_PhysicalDisk.OperationalStatus"));
            }
            else if (ContainsAny(disk.OperationalStatus, "Degraded", "Stressed", "Lost Communication", "No Contact"))
            {
                Findings.Add(new StorageHealthFinding(
                    "Warning",
                    "Disk operational status",
                    $"{disk.DisplayName} reports {disk.OperationalStatus}.",
                    "The disk is online but the status deserves review.",
                    "Check cabling, controller drivers, firmware, and recent storage events.",
                    "MSFT_PhysicalDisk.OperationalStatus"));
            }

            // Comparisons on a nullable value are false for null, so disks without counters skip
            // both bands. 70 C and above is Critical; 55–69 C is Warning.
            if (disk.TemperatureC >= 70)
            {
                Findings.Add(new StorageHealthFinding(
                    "Critical",
                    "Disk temperature",
                    $"{disk.DisplayName} is at {disk.TemperatureC} C.",
                    "Very high storage temperatures can cause throttling, data errors, or sudden disconnects.",
                    "Improve airflow and check whether the disk sits near a GPU or hot chipset area.",
                    "MSFT_StorageReliabilityCounter.Temperature"));
            }
            else if (disk.TemperatureC >= 55)
            {
                Findings.Add(new StorageHealthFinding(
                    "Warning",
                    "Disk temperature",
                    $"{disk.DisplayName} is at {disk.TemperatureC} C.",
                    "The disk is warm enough to watch, especially under sustained load.",
                    "Check airflow and compare with the manufacturer operating temperature range.",
                    "MSFT_StorageReliabilityCounter.Temperature"));
            }

            // Independent of the current temperature. A disk now at 40 C with a recorded maximum
            // of 85 C still gets this warning.
            if (disk.TemperatureMaxC >= 80)
            {
                Findings.Add(new StorageHealthFinding(
                    "Warning",
                    "Peak disk temperature",
                    $"{disk.DisplayName} has reported a maximum of {disk.TemperatureMaxC} C.",
                    "A high recorded maximum means the disk has previously run hot even if it is cooler now.",
                    "Watch temperatures during gaming, rendering, copying, or update installs.",
                    "MSFT_StorageReliabilityCounter.TemperatureMax"));
            }

            // 90% wear and above is Critical, 70–89% is Warning, and a null value skips both.
            if (disk.WearPercent >= 90)
            {
                Findings.Add(new StorageHealthFinding(
                    "Critical",
                    "Disk wear",
                    $"{disk.DisplayName} reports {disk.WearPercent}% wear.",
                    "The drive is near the end of its reported endurance range.",
                    "Back up and plan replacement.",
                    "MSFT_StorageReliabilityCounter.Wear"));
            }
            else if (disk.WearPercent >= 70)
            {
                Findings.Add(new StorageHealthFinding(
                    "Warning",
                    "Disk wear",
                    $"{disk.DisplayName} reports {disk.WearPercent}% wear.",
                    "The drive still works, but endurance is becoming a planning item.",
                    "Keep backups current and watch for growth over time.",
                    "MSFT_StorageReliabilityCounter.Wear"));
            }

            // Missing counters count as zero. A single uncorrected read or write error makes this
            // Critical; corrected and total counts are not used.
            if ((disk.ReadErrorsUncorrected ?? 0) > 0 || (disk.WriteErrorsUncorrected ?? 0) > 0)
            {
                Findings.Add(new StorageHealthFinding(
                    "Critical",
                    "Uncorrected storage errors",
                    $"{disk.DisplayName} reports read/write uncorrected errors.",
                    "Uncorrected errors mean the drive or storage path returned data errors the stack could not fix.",
                    "Back up immediately, then check manufacturer diagnostics, cables, firmware, and controller drivers.",
                    "MSFT_StorageReliabilityCounter"));
            }

            // Takes the worst of read, write and flush maximum latency, with nulls as 0. Example:
            // read 120, write 300, flush null gives 300, a Warning; 1000 ms or more is Critical.
            ulong maxLatencyMs = Math.Max(Math.Max(disk.ReadLatencyMaxMs ?? 0, disk.WriteLatencyMaxMs ?? 0), disk.FlushLatencyMaxMs ?? 0);
            if (maxLatencyMs >= 1000)
            {
                Findings.Add(new StorageHealthFinding(
                    "Critical",
                    "Storage latency",
                    $"{disk.DisplayName} has reported max latency of {maxLatencyMs} ms.",
                    "Long storage stalls can freeze apps, cause game stutter, delay paging, or trigger timeout-like symptoms.",
                    "Compare with Performance diagnostics and recent disk/controller events.",
                    "MSFT_StorageReliabilityCounter latency"));
            }
            else if (maxLatencyMs >= 250)
            {
                Findings.Add(new StorageHealthFinding(
                    "Warning",
                    "Storage latency",
                    $"{disk.DisplayName} has reported max latency of {maxLatencyMs} ms.",
                    "A spike by itself is not always failure, but repeated spikes explain slowdowns.",
                    "Check workload, firmware, controller driver, and background maintenance.",
                    "MSFT_StorageReliabilityCounter latency"));
            }
        }

        /// <summary>
        /// Adds "s" for every count except exactly 1, zero included. Example: FormatCount(0,
        /// "event") gives "0 events".
        /// </summary>
        private static string FormatCount(int count, string singular)
        {
            return $"{count.ToString(CultureInfo.InvariantCulture)} {singular}" + (count == 1 ? "" : "s");
        }

        /// <summary>
        /// Lists MSFT_PhysicalDisk entries from the Storage namespace, each paired with its
        /// reliability counter. The counter-based fields stay null when no counter is found.
        /// </summary>
        private static List<DeepStorageDiskInfo> ReadPhysicalDisks()
        {
            List<DeepStorageDiskInfo> disks = [];

            var searcher = new ManagementObjectSearcher(@"Root\Microsoft\Windows\Storage", "SELECT * FROM MSFT_PhysicalDisk");
            foreach (ManagementObject disk in searcher.Get())
            {
                // The disk and its counter object are disposed once their values have been copied
                // into the DeepStorageDiskInfo.
                using (disk)
                using (ManagementObject? reliability = ReadReliabilityCounter(disk))
                {
                    // FriendlyName falls back to Model and then to a fixed label. Absent numeric
                    // properties become 0 through ToUInt16, so a missing HealthStatus maps to
                    // "Healthy" and a missing BusType to "Unknown".
                    disks.Add(new DeepStorageDiskInfo(
                        deviceId: disk["DeviceId"]?.ToString() ?? "",
                        friendlyName: disk["FriendlyName"]?.ToString() ?? disk["Model"]?.ToString() ?? "Unknown disk",
                        model: disk["Model"]?.ToString() ?? "",
                        serialNumber: disk["SerialNumber"]?.ToString() ?? "",
                        uniqueId: disk["UniqueId"]?.ToString() ?? "",
                        firmwareVersion: disk["FirmwareVersion"]?.ToString() ?? "",
                        healthStatus: FormatHealthStatus(ToUInt16(disk["HealthStatus"])),
                        operationalStatus: FormatOperationalStatus(disk["OperationalStatus"]),
                        busType: FormatBusType(ToUInt16(disk["BusType"])),
                        mediaType: FormatMediaType(ToUInt16(disk["MediaType"])),
                        sizeBytes: ToUInt64(disk["Size"]),
                        spindleSpeedRpm: ToNullableUInt32(disk["SpindleSpeed"]),
                        logicalSectorSize: ToNullableUInt32(disk["LogicalSectorSize"]),
                        physicalSectorSize: ToNullableUInt32(disk["PhysicalSectorSize"]),
                        physicalLocation: disk["PhysicalLocation"]?.ToString() ?? "",
                        reliabilityCounterAvailable: reliability is not null,
                        temperatureC: ToNullableUInt16(reliability?["Temperature"]),
                        temperatureMaxC: ToNullableUInt16(reliability?["TemperatureMax"]),
                        wearPercent: ToNullableUInt16(reliability?["Wear"]),
                        powerOnHours: ToNullableUInt32(reliability?["PowerOnHours"]),
                        readErrorsCorrected: ToNullableUInt64(reliability?["ReadErrorsCorrected"]),
                        readErrorsTotal: ToNullableUInt64(reliability?["ReadErrorsTotal"]),
                        readErrorsUncorrected: ToNullableUInt64(reliability?["ReadErrorsUncorrected"]),
                        writeErrorsCorrected: ToNullableUInt64(reliability?["WriteErrorsCorrected"]),
                        writeErrorsTotal: ToNullableUInt64(reliability?["WriteErrorsTotal"]),
                        writeErrorsUncorrected: ToNullableUInt64(reliability?["WriteErrorsUncorrected"]),
                        readLatencyMaxMs: ToNullableUInt64(reliability?["ReadLatencyMax"]),
                        writeLatencyMaxMs: ToNullableUInt64(reliability?["WriteLatencyMax"]),
                        flushLatencyMaxMs: ToNullableUInt64(reliability?["FlushLatencyMax"])));
                }
            }

            // Sorts by numeric DeviceId, so "10" follows "2" instead of preceding it as in string
            // order. Non-numeric IDs sort last, then by DisplayName.
            return disks
                .OrderBy(disk => ParseDeviceId(disk.DeviceId))
                .ThenBy(disk => disk.DisplayName)
                .ToList();
        }

        /// <summary>
        /// Returns the first object reached through the association class. An exception or no
        /// related object gives null, so the disk is still listed, only without counter data.
        /// </summary>
        private static ManagementObject? ReadReliabilityCounter(ManagementObject disk)
        {
            try
            {
                foreach (ManagementBaseObject related in disk.GetRelated("MSFT_StorageReliabilityCounter", "MSFT_PhysicalDiskToStorageReliabilityCounter", null, null, null, null, false, null))
                {
                    return related as ManagementObject;
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Reads MSFT_Volume from the same Storage namespace and computes free space from Size and
        /// SizeRemaining.
        /// </summary>
        private static List<DeepStorageVolumeInfo> ReadVolumes()
        {
            List<DeepStorageVolumeInfo> volumes = [];

            var searcher = new ManagementObjectSearcher(@"Root\Microsoft\Windows\Storage", "SELECT * FROM MSFT_Volume");
            foreach (ManagementObject volume in searcher.Get())
            {
                using (volume)
                {
                    ulong sizeBytes = ToUInt64(volume["Size"]);
                    ulong freeBytes = ToUInt64(volume["SizeRemaining"]);
                    // A size of 0 gives 0% instead of dividing by zero. Example: 50 GB free of 500
                    // GB is exactly 10.0, which does not count as low because the test is below
                    // 10.
                    double freePercent = sizeBytes == 0 ? 0 : freeBytes * 100.0 / sizeBytes;

                    volumes.Add(new DeepStorageVolumeInfo(
                        driveLetter: FormatDriveLetter(volume["DriveLetter"]),
                        label: volume["FileSystemLabel"]?.ToString() ?? "",
                        fileSystem: volume["FileSystem"]?.ToString() ?? "Unknown",
                        healthStatus: FormatHealthStatus(ToUInt16(volume["HealthStatus"])),
                        operationalStatus: FormatOperationalStatus(volume["OperationalStatus"]),
                        driveType: FormatDriveType(ToUInt16(volume["DriveType"])),
                        sizeBytes: sizeBytes,
                        freeBytes: freeBytes,
                        freePercent: freePercent));
                }
            }

            // OrderByDescending on a bool puts true first, so volumes without a drive letter come
            // before lettered ones. Lettered volumes then sort by letter, and ties by label.
            return volumes
                .OrderByDescending(volume => string.IsNullOrWhiteSpace(volume.DriveLetter))
                .ThenBy(volume => volume.DriveLetter)
                .ThenBy(volume => volume.Label)
                .ToList();
        }

        /// <summary>
        /// Reads SMART failure predictions from Root\WMI in enumeration order. The Reason code is
        /// stored raw without interpretation.
        /// </summary>
        private static List<SmartPredictionInfo> ReadSmartPredictions()
        {
            List<SmartPredictionInfo> predictions = [];

            var searcher = new ManagementObjectSearcher(@"Root\WMI", "SELECT * FROM MSStorageDriver_FailurePredictStatus");
            foreach (ManagementObject item in searcher.Get())
            {
                using (item)
                {
                    predictions.Add(new SmartPredictionInfo(
                        instanceName: item["InstanceName"]?.ToString() ?? "Unknown instance",
                        active: ToBool(item["Active"]),
                        predictFailure: ToBool(item["PredictFailure"]),
                        reason: ToUInt32(item["Reason"])));
                }
            }

            return predictions;
        }

        /// <summary>
        /// XPath keeps only Critical, Error and Warning levels, and ReverseDirection reads the
        /// System log newest first.
        /// </summary>
        private static List<StorageEventInfo> ReadStorageEvents()
        {
            List<StorageEventInfo> events = [];
            EventLogQuery query = new("System", PathType.LogName, "*[System[(Level=1 or Level=2 or Level=3)]]")
            {
                ReverseDirection = true
            };

            using EventLogReader reader = new(query);
            // Stops at whichever comes first: MaximumSystemEventsToRead records scanned,
            // MaximumStorageEvents kept, or the end of the log, where ReadEvent returns null.
            for (int scanned = 0; scanned < MaximumSystemEventsToRead && events.Count < MaximumStorageEvents; scanned++)
            {
                using EventRecord? record = reader.ReadEvent();
                if (record is null)
                    break;

                // A missing provider becomes "Unknown", which is not in StorageProviders, so the
                // record is skipped.
                string provider = record.ProviderName ?? "Unknown";
                if (!StorageProviders.Contains(provider))
                    continue;

                // A missing timestamp becomes DateTime.MinValue, so BuildFindings sorts such
                // records as the oldest.
                events.Add(new StorageEventInfo(
                    timeCreated: record.TimeCreated ?? DateTime.MinValue,
                    severity: FormatEventSeverity(record.Level),
                    provider: provider,
                    id: record.Id,
                    description: ReadEventDescription(record)));
            }

            return events;
        }

        /// <summary>
        /// A null description or an EventLogException both give the placeholder text. Any other
        /// exception reaches TryCollect and abandons the whole event section.
        /// </summary>
        private static string ReadEventDescription(EventRecord record)
        {
            try
            {
                return record.FormatDescription() ?? "No description available";
            }
            catch (EventLogException)
            {
                return "No description available";
            }
        }

        /// <summary>
        /// True if any needle occurs as a case-insensitive substring; with no needles it returns
        /// false.
        /// </summary>
        private static bool ContainsAny(string value, params string[] needles)
        {
            return needles.Any(needle => value.Contains(needle, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Empty or non-numeric IDs return int.MaxValue, so those disks sort after every numbered
        /// one.
        /// </summary>
        private static int ParseDeviceId(string deviceId)
        {
            if (!int.TryParse(deviceId, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                return int.MaxValue;

            return value;
        }

        /// <summary>
        /// Levels outside 1–3, including null, map to "Info". The event query only requests levels
        /// 1–3.
        /// </summary>
        private static string FormatEventSeverity(byte? level)
        {
            return level switch
            {
                1 => "Critical",
                2 => "Error",
                3 => "Warning",
                _ => "Info"
            };
        }

        /// <summary>
        /// Unlisted codes keep their number, for example 3 gives "Code 3". Such text is not
        /// "Healthy", so AddDiskHealthFindings reports it as a Warning.
        /// </summary>
        private static string FormatHealthStatus(ushort status)
        {
            return status switch
            {
                0 => "Healthy",
                1 => "Warning",
                2 => "Unhealthy",
                5 => "Unknown",
                _ => $"Code {status}"
            };
        }

        /// <summary>
        /// Accepts either a WMI array or a single value and maps each code before joining with ",
        /// ". Example: [2, 3] gives "OK, Degraded". A null value becomes a single 0, which reads
        /// "Unknown".
        /// </summary>
        private static string FormatOperationalStatus(object? status)
        {
            ushort[] values = status is Array array
                ? array.Cast<object>().Select(ToUInt16).ToArray()
                : [ToUInt16(status)];

            return string.Join(", ", values.Select(code => code switch
            {
                0 => "Unknown",
                1 => "Other",
                2 => "OK",
                3 => "Degraded",
                4 => "Stressed",
                5 => "Predictive Failure",
                6 => "Error",
                7 => "Non-Recoverable Error",
                8 => "Starting",
                9 => "Stopping",
                10 => "Stopped",
                11 => "In Service",
                12 => "No Contact",
                13 => "Lost Communication",
                14 => "Aborted",
                15 => "Dormant",
                16 => "Supporting Entity in Error",
                17 => "Completed",
                18 => "Power Mode",
                19 => "Relocating",
                _ => $"Code {code}"
            }));
        }

        /// <summary>
        /// 14 has no entry and shows as "Code 14".
        /// </summary>
        private static string FormatBusType(ushort busType)
        {
            return busType switch
            {
                0 => "Unknown",
                1 => "SCSI",
                2 => "ATAPI",
                3 => "ATA",
                4 => "IEEE 1394",
                5 => "SSA",
                6 => "Fibre Channel",
                7 => "USB",
                8 => "RAID",
                9 => "iSCSI",
                10 => "SAS",
                11 => "SATA",
                12 => "SD",
                13 => "MMC",
                15 => "File-backed virtual",
                16 => "Storage Spaces",
                17 => "NVMe",
                18 => "Microsoft reserved",
                _ => $"Code {busType}"
            };
        }

        /// <summary>
        /// Only 0, 3, 4 and 5 are named; any other value shows as "Code n".
        /// </summary>
        private static string FormatMediaType(ushort mediaType)
        {
            return mediaType switch
            {
                0 => "Unspecified",
                3 => "HDD",
                4 => "SSD",
                5 => "SCM",
                _ => $"Code {mediaType}"
            };
        }

        /// <summary>
        /// Unlisted values keep their number as "Code n", like the other formatters.
        /// </summary>
        private static string FormatDriveType(ushort driveType)
        {
            return driveType switch
            {
                0 => "Unknown",
                1 => "No root directory",
                2 => "Removable",
                3 => "Fixed",
                4 => "Network",
                5 => "CD-ROM",
                6 => "RAM disk",
                _ => $"Code {driveType}"
            };
        }

        /// <summary>
        /// Strips NUL characters and surrounding whitespace, then uppercases a lone letter. An
        /// empty result stays empty, which makes ReadVolumes sort that volume first.
        /// </summary>
        private static string FormatDriveLetter(object? value)
        {
            string text = value?.ToString() ?? "";
            text = text.Replace("\0", "").Trim();
            return text.Length == 1 ? text.ToUpperInvariant() : text;
        }

        /// <summary>
        /// Null gives 0. Otherwise Convert throws for values that are out of range or cannot be
        /// converted, and TryCollect then records the whole section as a warning.
        /// </summary>
        private static ushort ToUInt16(object? value)
        {
            return value is null ? (ushort)0 : Convert.ToUInt16(value);
        }

        private static uint ToUInt32(object? value)
        {
            return value is null ? 0U : Convert.ToUInt32(value);
        }

        private static ulong ToUInt64(object? value)
        {
            return value is null ? 0UL : Convert.ToUInt64(value);
        }

        /// <summary>
        /// Keeps null, so a missing counter stays distinct from a real zero in the findings checks.
        /// </summary>
        private static uint? ToNullableUInt32(object? value)
        {
            return value is null ? null : Convert.ToUInt32(value);
        }

        private static ushort? ToNullableUInt16(object? value)
        {
            return value is null ? null : Convert.ToUInt16(value);
        }

        private static ulong? ToNullableUInt64(object? value)
        {
            return value is null ? null : Convert.ToUInt64(value);
        }

        /// <summary>
        /// Null gives false; any other value goes through Convert.ToBoolean.
        /// </summary>
        private static bool ToBool(object? value)
        {
            return value is not null && Convert.ToBoolean(value);
        }
    }
}
