/*
 * Builds one diagnostic record per disk on a Windows machine by merging several independent
 * sources: the DiskInfoToolkit device list, the MSFT_Disk, MSFT_PhysicalDisk, MSFT_Partition and
 * MSFT_StorageReliabilityCounter classes in the Storage WMI namespace, Win32_DiskDrive, and recent
 * storage-related event log entries. Each loader swallows its own failures and returns an empty or
 * partial collection, so a missing source only leaves fields at "Unknown" instead of aborting the
 * scan. MSFT_Disk rows drive the merge: each is joined to Win32 data and partitions by disk
 * number, and to physical disks, toolkit devices and reliability counters by normalized serial,
 * model or identifier keys. When MSFT_Disk returns nothing, records are built from toolkit devices
 * alone.
 */
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.Text.RegularExpressions;
using DiskInfoToolkit;

namespace Disks;

internal static class DiskDiagnosticsSource
{
    /// <summary>
    /// Full scan that also reads and attaches event log entries.
    /// </summary>
    public static IReadOnlyList<DiskDiagnosticContext> Load()
    {
        return Load(true);
    }

    /// <summary>
    /// Same merge as Load but skips reading the event logs entirely, so every record gets an empty
    /// event list; useful for repeated refreshes where log reading would add cost.
    /// </summary>
    public static IReadOnlyList<DiskDiagnosticContext> LoadLive()
    {
        return Load(false);
    }

    /// <summary>
    /// All sources are loaded up front, before any matching, so each list is queried once per call
    /// and then searched per disk.
    /// </summary>
    private static IReadOnlyList<DiskDiagnosticContext> Load(bool includeEvents)
    {
        List<StorageDevice> toolkitStorages = LoadToolkitStorages();
        List<BaseDiskData> baseDisks = LoadBaseDisks();
        Dictionary<int, Win32DiskData> win32Disks = LoadWin32Disks();
        List<PhysicalDiskData> physicalDisks = LoadPhysicalDisks();
        Dictionary<int, List<DiskPartitionData>> partitionsByDisk = LoadPartitions();
        ReliabilityLoadResult reliability = LoadReliabilityCounters();
        List<DiskEventData> events = includeEvents
            ? LoadStorageEvents()
            : new List<DiskEventData>();

        // An empty MSFT_Disk result covers both a machine with no disks and a failed query, since
        // LoadBaseDisks returns an empty list on any exception; either way the toolkit becomes the
        // only source of disk identity.
        if (baseDisks.Count == 0)
        {
            return BuildToolkitOnlyContexts(toolkitStorages, events);
        }

        List<DiskDiagnosticContext> contexts = new();
        foreach (BaseDiskData disk in baseDisks)
        {
            // A missing Win32 row leaves win32 null; every later use goes through ?. so absent
            // Win32 data just drops those fallbacks.
            win32Disks.TryGetValue(disk.DiskNumber, out Win32DiskData? win32);
            // The physical disk is resolved first because its serial number becomes an extra match
            // key for both the toolkit and the reliability lookups below.
            PhysicalDiskData? physical = FindPhysicalDisk(physicalDisks, disk, win32);
            StorageDevice? toolkitStorage = FindToolkitStorage(toolkitStorages, disk, win32, physical);
            DiskReliabilityCounterData? diskReliability = FindReliabilityCounter(
                reliability,
                disk,
                win32,
                physical);

            // Disks with no MSFT_Partition rows get an empty list, so partition sums and
            // drive-letter event matching simply find nothing.
            List<DiskPartitionData> partitions = partitionsByDisk.TryGetValue(disk.DiskNumber, out List<DiskPartitionData>? found)
                ? found
                : new List<DiskPartitionData>();
            ulong? totalMountedFreeBytes = CalculateMountedFreeBytes(partitions);

            string vendor = DiskText.InferVendor(win32?.Manufacturer, disk.Model);
            string displayName = DiskText.OrUnknown(disk.DisplayName, disk.Model ?? "Unknown");
            // Serial precedence is toolkit, then MSFT_Disk, then Win32; FirstNonEmpty trims the
            // winner and yields "Unknown" when all three are blank.
            string serial = FirstNonEmpty(
                toolkitStorage?.SerialNumber,
                disk.SerialNumber,
                win32?.SerialNumber);
            string firmware = FirstNonEmpty(
                toolkitStorage?.ProductRevision,
                disk.FirmwareRevision,
                win32?.FirmwareRevision);
            // Once a physical disk matched, its mapped bus type wins even when it mapped to
            // "Unknown", because MapBusType never returns null; the toolkit and WMI fallbacks
            // apply only when no physical disk was found.
            string busType = physical?.BusType
                ?? DiskText.OrUnknown(
                    FirstNonEmpty(
                        ToolkitBusType(toolkitStorage),
                        disk.BusType,
                        win32?.InterfaceType),
                    "Unknown");
            // As with bus type, a matched physical disk always supplies the media type; inference
            // from bus type, toolkit text and Win32 media text runs only without one.
            string mediaType = physical?.MediaType
                ?? InferMediaType(busType, toolkitStorage, win32);
            // Health comes from the physical disk first; ToolkitHealthStatus returns "Unknown"
            // rather than null for any non-null device, so the final "Unknown" literal is reached
            // only when neither a physical disk nor a toolkit device matched.
            string healthStatus = physical?.HealthStatus
                ?? ToolkitHealthStatus(toolkitStorage)
                ?? "Unknown";
            // The toolkit's flag wins; otherwise a Win32 row counts as removable when its media
            // text lacks "Fixed", e.g. "Fixed hard disk media" gives false and "Removable Media"
            // gives true, and no Win32 row leaves the value null.
            bool? toolkitRemovable = toolkitStorage?.IsRemovable
                ?? (win32 == null ? null : !DiskText.OrUnknown(win32.MediaType, "Unknown").Contains("Fixed", StringComparison.OrdinalIgnoreCase));

            // Total size prefers the MSFT_Disk value and falls back to the Win32 size; events are
            // filtered per disk, with the overall disk count passed in so the single-disk
            // fallbacks in FilterEvents can apply.
            DiskDiagnosticContext context = new()
            {
                DiskNumber = disk.DiskNumber,
                DisplayName = displayName,
                Model = DiskText.OrUnknown(disk.Model, displayName),
                Vendor = vendor,
                Manufacturer = DiskText.OrUnknown(win32?.Manufacturer, "Unknown"),
                SerialNumber = DiskText.OrUnknown(serial, "Unknown"),
                FirmwareRevision = DiskText.OrUnknown(firmware, "Unknown"),
                InterfaceType = DiskText.OrUnknown(win32?.InterfaceType, "Unknown"),
                BusType = DiskText.OrUnknown(busType, "Unknown"),
                MediaType = DiskText.OrUnknown(mediaType, "Unknown"),
                HealthStatus = DiskText.OrUnknown(healthStatus, "Unknown"),
                WindowsStatus = DiskText.OrUnknown(win32?.Status, "Unknown"),
                PartitionStyle = DiskText.OrUnknown(disk.PartitionStyle, "Unknown"),
                Location = DiskText.OrUnknown(disk.Location, "Unknown"),
                DevicePath = DiskText.OrUnknown(disk.DevicePath, "Unknown"),
                PnpDeviceId = DiskText.OrUnknown(win32?.PnpDeviceId, "Unknown"),
                TotalSizeBytes = disk.TotalSizeBytes ?? win32?.SizeBytes,
                LargestFreeExtentBytes = disk.LargestFreeExtentBytes,
                TotalMountedFreeBytes = totalMountedFreeBytes,
                NumberOfPartitions = disk.NumberOfPartitions,
                IsBoot = disk.IsBoot,
                IsSystem = disk.IsSystem,
                IsReadOnly = disk.IsReadOnly,
                IsOffline = disk.IsOffline,
                IsRemovable = toolkitRemovable,
                ToolkitStorage = toolkitStorage,
                Reliability = diskReliability,
                Partitions = partitions,
                EventRecords = FilterEvents(events, disk, displayName, serial, partitions, baseDisks.Count, busType)
            };

            contexts.Add(context);
        }

        return contexts;
    }

    /// <summary>
    /// Collects candidate storage events from three logs and keeps the 50 newest overall; records
    /// with no timestamp sort as DateTime.MinValue and so are the first dropped.
    /// </summary>
    private static List<DiskEventData> LoadStorageEvents()
    {
        List<DiskEventData> events = new();

        // The System log gets a larger read budget because ReadLog discards its non-storage
        // providers, while both dedicated logs keep every record read.
        ReadLog(events, "System", reverseDirection: true, maxToRead: 100);
        ReadLog(events, "Microsoft-Windows-DiskDiagnostic/Operational", reverseDirection: true, maxToRead: 50);
        ReadLog(events, "Microsoft-Windows-Storage-NvmeDisk/Operational", reverseDirection: true, maxToRead: 50);

        return events
            .OrderByDescending(eventRecord => eventRecord.TimeCreated ?? DateTime.MinValue)
            .Take(50)
            .ToList();
    }

    /// <summary>
    /// Reads at most maxToRead records from one log, newest first when reverseDirection is set,
    /// appending matches to the shared list.
    /// </summary>
    private static void ReadLog(List<DiskEventData> events, string logName, bool reverseDirection, int maxToRead)
    {
        try
        {
            EventLogQuery query = new(logName, PathType.LogName)
            {
                ReverseDirection = reverseDirection
            };

            using EventLogReader reader = new(query);
            // The counter is bumped for every record read, including System records skipped by the
            // provider filter, so maxToRead bounds scan length rather than the number of events
            // kept.
            int count = 0;
            EventRecord? record = reader.ReadEvent();

            while (record != null && count < maxToRead)
            {
                count++;
                string providerName = record.ProviderName ?? "Unknown";
                // Only the System log is filtered by provider; the dedicated storage logs are
                // assumed relevant as a whole.
                if (logName.Equals("System", StringComparison.OrdinalIgnoreCase) && !IsStorageProvider(providerName))
                {
                    // Each EventRecord is disposed before the next read on both the skip path and
                    // the keep path.
                    record.Dispose();
                    record = reader.ReadEvent();
                    continue;
                }

                string message = TryGetMessage(record);
                // SearchText holds normalized provider and message text for key matching in
                // FilterEvents, while Message keeps the cleaned text for drive-letter matching and
                // display.
                events.Add(new DiskEventData
                {
                    TimeCreated = record.TimeCreated,
                    LogName = logName,
                    ProviderName = providerName,
                    EventId = record.Id,
                    Level = record.LevelDisplayName ?? "Unknown",
                    Message = message,
                    SearchText = BuildSearchText(providerName, message),
                    IsDedicatedStorageLog = !logName.Equals("System", StringComparison.OrdinalIgnoreCase)
                });
                record.Dispose();
                record = reader.ReadEvent();
            }
        }
        catch
        {
            // Event logs are optional data for a disk health overview.
        }
    }

    /// <summary>
    /// Any exception while enumerating stops the loop but keeps devices already added, so a partial
    /// toolkit list is possible.
    /// </summary>
    private static List<StorageDevice> LoadToolkitStorages()
    {
        List<StorageDevice> storages = new();

        try
        {
            foreach (StorageDevice storage in Storage.GetDisks())
            {
                // Each device is refreshed before use so SMART, health and volatile values are
                // populated for later matching and display.
                RefreshToolkitStorage(storage);
                storages.Add(storage);
            }
        }
        catch
        {
            // WMI/CIM fallback remains active if the disk toolkit cannot query this machine.
        }

        return storages;
    }

    /// <summary>
    /// Sums free space over partitions that report it and returns null when none do, so "no data"
    /// stays distinct from zero; e.g. 10 GB, null and 5 GB give 15 GB, while an all-null list gives
    /// null.
    /// </summary>
    private static ulong? CalculateMountedFreeBytes(IReadOnlyList<DiskPartitionData> partitions)
    {
        ulong total = 0;
        bool foundAnyFree = false;

        foreach (DiskPartitionData partition in partitions)
        {
            if (!partition.FreeBytes.HasValue)
            {
                continue;
            }

            total += partition.FreeBytes.Value;
            foundAnyFree = true;
        }

        return foundAnyFree ? total : null;
    }

    /// <summary>
    /// Queries free space through DriveInfo for a letter such as "C", building "C:"; drives that
    /// are not ready, and any lookup exception, yield null.
    /// </summary>
    private static ulong? GetDriveFreeBytes(string? driveLetter)
    {
        if (string.IsNullOrWhiteSpace(driveLetter))
        {
            return null;
        }

        try
        {
            DriveInfo drive = new(driveLetter + ":");
            // AvailableFreeSpace is the space available to the current user, returned as a long
            // and cast to ulong.
            return drive.IsReady ? (ulong)drive.AvailableFreeSpace : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Prefixes the namespace path with the local machine root and connects immediately, so
    /// connection failures throw inside the caller's try block instead of during enumeration.
    /// </summary>
    private static ManagementScope CreateScope(string path)
    {
        ManagementScope scope = new("\\\\.\\" + path);
        scope.Connect();
        return scope;
    }

    /// <summary>
    /// The ManagementBaseObject property indexer throws for a property the class does not define;
    /// that and any other failure come back as null so callers treat missing and absent properties
    /// alike.
    /// </summary>
    private static object? GetPropertyValue(ManagementBaseObject instance, string propertyName)
    {
        try
        {
            return instance.Properties[propertyName]?.Value;
        }
        catch
        {
            return null;
        }
    }

    private static string? GetString(ManagementBaseObject instance, string propertyName)
    {
        object? value = GetPropertyValue(instance, propertyName);
        return value == null ? null : Convert.ToString(value);
    }

    /// <summary>
    /// WMI can report the drive letter as a char, where '\0' means no letter, or as a string; both
    /// forms become null when empty or starting with '\0', otherwise a trimmed string.
    /// </summary>
    private static string? NormalizeDriveLetter(object? value)
    {
        if (value is char drive)
        {
            return drive == '\0' ? null : drive.ToString();
        }

        string? text = value == null ? null : Convert.ToString(value);
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        return text[0] == '\0' ? null : text.Trim();
    }

    /// <summary>
    /// Conversion failures such as non-numeric text or out-of-range values return null rather than
    /// throwing.
    /// </summary>
    private static int? GetInt32(ManagementBaseObject instance, string propertyName)
    {
        try
        {
            object? value = GetPropertyValue(instance, propertyName);
            return value == null ? null : Convert.ToInt32(value);
        }
        catch
        {
            return null;
        }
    }

    private static ulong? GetUInt64(ManagementBaseObject instance, string propertyName)
    {
        return DiskText.ToUInt64(GetPropertyValue(instance, propertyName));
    }

    private static bool? GetBoolean(ManagementBaseObject instance, string propertyName)
    {
        try
        {
            object? value = GetPropertyValue(instance, propertyName);
            return value == null ? null : Convert.ToBoolean(value);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Translates the numeric bus type reported by MSFT_Disk and MSFT_PhysicalDisk into a label;
    /// null and any unlisted value give "Unknown".
    /// </summary>
    private static string MapBusType(int? busType)
    {
        return busType switch
        {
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
            14 => "Virtual",
            15 => "File-backed Virtual",
            16 => "Storage Spaces",
            17 => "NVMe",
            18 => "SCM",
            19 => "UFS",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// Same scheme for partition style: unlisted or missing codes become "Unknown".
    /// </summary>
    private static string MapPartitionStyle(int? partitionStyle)
    {
        return partitionStyle switch
        {
            0 => "RAW",
            1 => "MBR",
            2 => "GPT",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// Only three media codes are named; every other value, including null, is "Unknown".
    /// </summary>
    private static string MapMediaType(int? mediaType)
    {
        return mediaType switch
        {
            3 => "HDD",
            4 => "SSD",
            5 => "SCM",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// Missing or unlisted health codes map to "Unknown" so no disk is reported healthy by default.
    /// </summary>
    private static string MapHealthStatus(int? healthStatus)
    {
        return healthStatus switch
        {
            0 => "Healthy",
            1 => "Warning",
            2 => "Unhealthy",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// Checks run in priority order: NVMe bus, toolkit SSD evidence, Win32 "solid state" text, then
    /// Win32 "fixed" text as HDD; e.g. bus "SATA" with Win32 "Fixed hard disk media" and no toolkit
    /// SSD text gives "HDD", and any other Win32 text passes through unchanged.
    /// </summary>
    private static string InferMediaType(string busType, StorageDevice? toolkit, Win32DiskData? win32)
    {
        if (busType.Equals("NVMe", StringComparison.OrdinalIgnoreCase))
        {
            return "NVMe";
        }

        if (IsToolkitSsd(toolkit))
        {
            return "SSD";
        }

        string mediaType = DiskText.OrUnknown(win32?.MediaType, "Unknown");
        if (mediaType.Contains("solid state", StringComparison.OrdinalIgnoreCase))
        {
            return "SSD";
        }

        return mediaType.Contains("fixed", StringComparison.OrdinalIgnoreCase) ? "HDD" : mediaType;
    }

    /// <summary>
    /// Fallback used when MSFT_Disk yields nothing: each toolkit device becomes a record with
    /// Windows status and partition style marked "Unavailable" and no per-partition data.
    /// </summary>
    private static IReadOnlyList<DiskDiagnosticContext> BuildToolkitOnlyContexts(
        IReadOnlyList<StorageDevice> toolkitStorages,
        IReadOnlyList<DiskEventData> events)
    {
        List<DiskDiagnosticContext> contexts = new();

        foreach (StorageDevice storage in toolkitStorages)
        {
            // Refreshes the device again before its values are read into the record.
            RefreshToolkitStorage(storage);

            // Devices without a usable device number get -1, and their model falls back to "Disk"
            // instead of e.g. "Disk 2".
            int diskNumber = ToolkitDiskNumber(storage) ?? -1;
            string model = DiskText.OrUnknown(ToolkitModel(storage), diskNumber >= 0 ? $"Disk {diskNumber}" : "Disk");
            string serial = DiskText.OrUnknown(storage.SerialNumber, "Unknown");
            bool isNvme = IsToolkitNvme(storage);
            // A device recognized as NVMe by any signal gets "NVMe" as the bus type fallback when
            // the toolkit bus type text is empty.
            string busType = DiskText.OrUnknown(ToolkitBusType(storage), isNvme ? "NVMe" : "Unknown");

            DiskDiagnosticContext context = new()
            {
                DiskNumber = diskNumber,
                DisplayName = model,
                Model = model,
                Vendor = DiskText.OrUnknown(storage.VendorName, "Unknown"),
                SerialNumber = serial,
                FirmwareRevision = DiskText.OrUnknown(storage.ProductRevision, "Unknown"),
                InterfaceType = DiskText.OrUnknown(storage.TransportKind.ToString(), "Unknown"),
                BusType = busType,
                MediaType = isNvme ? "NVMe" : IsToolkitSsd(storage) ? "SSD" : "Unknown",
                HealthStatus = ToolkitHealthStatus(storage) ?? "Unknown",
                WindowsStatus = "Unavailable",
                PartitionStyle = "Unavailable",
                DevicePath = DiskText.OrUnknown(storage.DeviceDescription, "Unknown"),
                TotalSizeBytes = storage.DiskSizeBytes,
                TotalMountedFreeBytes = storage.TotalPartitionFreeSpaceBytes,
                NumberOfPartitions = storage.Partitions?.Count,
                IsRemovable = storage.IsRemovable,
                ToolkitStorage = storage,
                EventRecords = FilterEvents(events, null, model, serial, Array.Empty<DiskPartitionData>(), 0, isNvme ? "NVMe" : string.Empty)
            };
            contexts.Add(context);
        }

        return contexts;
    }

    /// <summary>
    /// Matches in two passes so a serial match anywhere beats a model match: the first pass uses
    /// only the two serial keys, the second adds the model key; e.g. two identical models with
    /// different serials resolve by serial, and model matching applies only when no serial matches
    /// at all.
    /// </summary>
    private static PhysicalDiskData? FindPhysicalDisk(
        IReadOnlyList<PhysicalDiskData> physicalDisks,
        BaseDiskData disk,
        Win32DiskData? win32)
    {
        string[] keys =
        [
            DiskText.NormalizeKey(disk.SerialNumber),
            DiskText.NormalizeKey(win32?.SerialNumber),
            DiskText.NormalizeKey(disk.Model)
        ];

        // Empty keys are skipped so disks with missing serials cannot match physical disks that
        // also lack them.
        return physicalDisks.FirstOrDefault(physical => keys.Take(2).Any(key =>
            key.Length > 0 && physical.MatchKeys.Contains(key, StringComparer.Ordinal)))
            ?? physicalDisks.FirstOrDefault(physical => keys.Any(key =>
            key.Length > 0 && physical.MatchKeys.Contains(key, StringComparer.Ordinal)));
    }

    /// <summary>
    /// A toolkit device whose device number equals the disk number wins outright; otherwise the
    /// first device sharing any non-empty normalized serial or model key is chosen, in toolkit list
    /// order.
    /// </summary>
    private static StorageDevice? FindToolkitStorage(
        IReadOnlyList<StorageDevice> storages,
        BaseDiskData disk,
        Win32DiskData? win32,
        PhysicalDiskData? physical)
    {
        string[] keys =
        [
            DiskText.NormalizeKey(disk.SerialNumber),
            DiskText.NormalizeKey(win32?.SerialNumber),
            DiskText.NormalizeKey(physical?.SerialNumber),
            DiskText.NormalizeKey(disk.Model)
        ];

        StorageDevice? numbered = storages.FirstOrDefault(storage => ToolkitDiskNumber(storage) == disk.DiskNumber);
        if (numbered != null)
        {
            return numbered;
        }

        foreach (StorageDevice storage in storages)
        {
            string[] storageKeys =
            [
                DiskText.NormalizeKey(storage.SerialNumber),
                DiskText.NormalizeKey(ToolkitModel(storage))
            ];

            if (keys.Any(key => key.Length > 0 && storageKeys.Contains(key, StringComparer.Ordinal)))
            {
                return storage;
            }
        }

        return null;
    }

    /// <summary>
    /// Counters carry keys from their own identifiers, compared against the disk number, three
    /// serials and the model; empty disk-side keys cannot match because AddKey never stores an
    /// empty key on the counter side.
    /// </summary>
    private static DiskReliabilityCounterData? FindReliabilityCounter(
        ReliabilityLoadResult result,
        BaseDiskData disk,
        Win32DiskData? win32,
        PhysicalDiskData? physical)
    {
        string diskNumberKey = DiskText.NormalizeKey(disk.DiskNumber.ToString());
        string[] keys =
        [
            diskNumberKey,
            DiskText.NormalizeKey(disk.SerialNumber),
            DiskText.NormalizeKey(win32?.SerialNumber),
            DiskText.NormalizeKey(physical?.SerialNumber),
            DiskText.NormalizeKey(disk.Model)
        ];

        DiskReliabilityCounterData? counter = result.Counters.FirstOrDefault(item =>
            item.MatchKeys.Any(key => keys.Contains(key, StringComparer.Ordinal)));

        if (counter != null)
        {
            return counter;
        }

        // When nothing matched but the query failed, a placeholder counter carrying only the
        // access note is returned so the record can explain why values are missing; a successful
        // query with no match gives null.
        return string.IsNullOrWhiteSpace(result.AccessNote)
            ? null
            : new DiskReliabilityCounterData { AccessNote = result.AccessNote };
    }

    /// <summary>
    /// Selects up to ten events for one disk by three tests: dedicated storage-log events match any
    /// NVMe disk when at most one disk is present, normalized search text containing a disk key
    /// matches, and message text naming one of the disk's drive letters matches.
    /// </summary>
    private static IReadOnlyList<DiskEventData> FilterEvents(
        IReadOnlyList<DiskEventData> events,
        BaseDiskData? disk,
        string model,
        string serial,
        IReadOnlyList<DiskPartitionData> partitions,
        int diskCount,
        string busType)
    {
        List<string> keys = new();
        List<string> driveKeys = new();
        if (disk != null)
        {
            // These literal device-name keys are compared ordinally against normalized search
            // text, so they match only where that text carries exactly this form.
            keys.Add($"HARDDISK{disk.DiskNumber}");
            keys.Add($"PHYSICALDRIVE{disk.DiskNumber}");
        }

        AddKey(keys, model);
        AddKey(keys, serial);
        foreach (DiskPartitionData partition in partitions)
        {
            if (!string.IsNullOrWhiteSpace(partition.DriveLetter))
            {
                // Drive letters are kept separate from the other keys because they are matched
                // with a regex against the raw message instead of the normalized search text.
                driveKeys.Add(partition.DriveLetter);
            }
        }

        // The regex needs a word boundary before the letter and a colon after it, so for letter
        // "C" the text "C:\\Windows" matches while "ABC:" does not.
        List<DiskEventData> matched = events
            .Where(eventRecord =>
                (eventRecord.IsDedicatedStorageLog &&
                 busType.Equals("NVMe", StringComparison.OrdinalIgnoreCase) &&
                 diskCount <= 1) ||
                keys.Any(key => key.Length > 0 && eventRecord.SearchText.Contains(key, StringComparison.Ordinal)) ||
                driveKeys.Any(letter => Regex.IsMatch(eventRecord.Message, $@"\b{Regex.Escape(letter)}:", RegexOptions.IgnoreCase)))
            .Take(10)
            .ToList();

        // With exactly one disk and no match, the five newest events are attached anyway since
        // they can only concern that disk; the toolkit-only path passes a count of zero and never
        // gets this fallback.
        if (matched.Count == 0 && diskCount == 1)
        {
            return events.Take(5).ToList();
        }

        return matched;
    }

    /// <summary>
    /// Provider names must match one of these entries exactly, ignoring case; names that only
    /// contain an entry are not accepted.
    /// </summary>
    private static bool IsStorageProvider(string providerName)
    {
        string[] providers =
        [
            "disk",
            "volmgr",
            "partmgr",
            "Ntfs",
            "Microsoft-Windows-DiskDiagnostic",
            "Microsoft-Windows-Kernel-Disk",
            "Microsoft-Windows-NvmeDisk",
            "stornvme",
            "storahci"
        ];

        return providers.Any(provider => providerName.Equals(provider, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Message formatting can fail when the provider's message resources are unavailable; any
    /// failure yields "No message" so the event is still kept.
    /// </summary>
    private static string? TryGetMessage(EventRecord record)
    {
        try
        {
            return DiskText.CleanMessage(record.FormatDescription());
        }
        catch
        {
            return "No message";
        }
    }

    /// <summary>
    /// Provider and message are normalized with the same function as the disk keys so that ordinal
    /// Contains checks in FilterEvents compare like with like.
    /// </summary>
    private static string BuildSearchText(string providerName, string? message)
    {
        return DiskText.NormalizeKey(providerName) + " " + DiskText.NormalizeKey(message);
    }

    /// <summary>
    /// Adds the normalized value only when it is non-empty and not already present, keeping key
    /// lists free of blanks and duplicates.
    /// </summary>
    private static void AddKey(List<string> keys, string? value)
    {
        string key = DiskText.NormalizeKey(value);
        if (key.Length > 0 && !keys.Contains(key, StringComparer.Ordinal))
        {
            keys.Add(key);
        }
    }


    /// <summary>
    /// Returns the first non-blank value trimmed, or "Unknown" when every value is null or
    /// whitespace, so callers never receive null or an empty string.
    /// </summary>
    private static string FirstNonEmpty(params string?[] values)
    {
        foreach (string? value in values)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value.Trim();
            }
        }

        return "Unknown";
    }

    /// <summary>
    /// A DateTime becomes an ISO-style date such as "2021-03-05"; any other value goes through
    /// DiskText.OrUnknown with "Unavailable" as the fallback text.
    /// </summary>
    private static string FormatManufactureDate(object? value)
    {
        return value is DateTime date
            ? date.ToString("yyyy-MM-dd")
            : DiskText.OrUnknown(value, "Unavailable");
    }

    /// <summary>
    /// NVMe devices count as SSDs; otherwise the device's combined name, description and type label
    /// text must mention "SSD" or "solid state", ignoring case.
    /// </summary>
    internal static bool IsToolkitSsd(StorageDevice? storage)
    {
        if (storage == null)
        {
            return false;
        }

        string text = $"{storage.ProductName} {storage.DisplayName} {storage.DeviceDescription} {storage.DeviceTypeLabel}";
        return IsToolkitNvme(storage) ||
               text.Contains("SSD", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("solid state", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Any one signal is enough: NVMe data present, or "NVMe" appearing in the bus type, transport
    /// kind or SD protocol name text.
    /// </summary>
    internal static bool IsToolkitNvme(StorageDevice? storage)
    {
        if (storage == null)
        {
            return false;
        }

        return storage.Nvme != null ||
               DiskText.OrUnknown(storage.BusType, "Unknown").Contains("NVMe", StringComparison.OrdinalIgnoreCase) ||
               DiskText.OrUnknown(storage.TransportKind.ToString(), "Unknown").Contains("NVMe", StringComparison.OrdinalIgnoreCase) ||
               DiskText.OrUnknown(storage.SdProtocolName, "Unknown").Contains("NVMe", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The toolkit's own bus type is used unless it is blank or "Unknown"; otherwise the SD
    /// protocol name, then the transport kind, then "Unknown" via FirstNonEmpty.
    /// </summary>
    internal static string? ToolkitBusType(StorageDevice? storage)
    {
        if (storage == null)
        {
            return null;
        }

        string busType = DiskText.OrUnknown(storage.BusType, string.Empty);
        if (!string.IsNullOrWhiteSpace(busType) && !busType.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
        {
            return busType;
        }

        return FirstNonEmpty(storage.SdProtocolName, storage.TransportKind.ToString());
    }

    /// <summary>
    /// Returns null only for a missing device; for a present device the health value or its reason
    /// text, or "Unknown" when both are blank.
    /// </summary>
    private static string? ToolkitHealthStatus(StorageDevice? storage)
    {
        if (storage == null)
        {
            return null;
        }

        return FirstNonEmpty(storage.HealthStatus?.ToString(), storage.HealthStatusReason);
    }

    /// <summary>
    /// Falls back from product name to display name to device description, ending at "Unknown" when
    /// all are blank.
    /// </summary>
    private static string? ToolkitModel(StorageDevice storage)
    {
        return FirstNonEmpty(storage.ProductName, storage.DisplayName, storage.DeviceDescription);
    }

    /// <summary>
    /// The device number can be out of int range; conversion failure gives null so the device is
    /// treated as unnumbered instead of matched wrongly.
    /// </summary>
    private static int? ToolkitDiskNumber(StorageDevice storage)
    {
        if (!storage.StorageDeviceNumber.HasValue)
        {
            return null;
        }

        try
        {
            return Convert.ToInt32(storage.StorageDeviceNumber.Value);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The two refreshes are tried independently so a failed SMART refresh still lets volatile data
    /// load, and vice versa.
    /// </summary>
    private static void RefreshToolkitStorage(StorageDevice? storage)
    {
        try
        {
            Storage.Refresh(storage);
        }
        catch
        {
            // Some SMART queries require elevation or are unsupported by specific drivers.
        }

        try
        {
            Storage.RefreshVolatileData(storage);
        }
        catch
        {
            // Temperature and usage are optional; identity and health may still be valid.
        }
    }

    /// <summary>
    /// Reads MSFT_Disk rows; rows without a Number are skipped because the disk number is the join
    /// key to Win32 rows and partitions.
    /// </summary>
    private static List<BaseDiskData> LoadBaseDisks()
    {
        List<BaseDiskData> disks = new();

        try
        {
            using ManagementObjectSearcher searcher = new(
                CreateScope("root\\Microsoft\\Windows\\Storage"),
                new ObjectQuery("SELECT * FROM MSFT_Disk"));

            foreach (ManagementObject instance in searcher.Get())
            {
                int? number = GetInt32(instance, "Number");
                if (!number.HasValue)
                {
                    continue;
                }

                disks.Add(new BaseDiskData
                {
                    DiskNumber = number.Value,
                    DisplayName = GetString(instance, "FriendlyName"),
                    Model = GetString(instance, "Model"),
                    SerialNumber = GetString(instance, "SerialNumber"),
                    FirmwareRevision = GetString(instance, "FirmwareVersion"),
                    TotalSizeBytes = GetUInt64(instance, "Size"),
                    LargestFreeExtentBytes = GetUInt64(instance, "LargestFreeExtent"),
                    NumberOfPartitions = GetInt32(instance, "NumberOfPartitions"),
                    IsBoot = GetBoolean(instance, "IsBoot"),
                    IsSystem = GetBoolean(instance, "IsSystem"),
                    IsReadOnly = GetBoolean(instance, "IsReadOnly"),
                    IsOffline = GetBoolean(instance, "IsOffline"),
                    DevicePath = GetString(instance, "Path"),
                    Location = GetString(instance, "Location"),
                    PartitionStyle = MapPartitionStyle(GetInt32(instance, "PartitionStyle")),
                    BusType = MapBusType(GetInt32(instance, "BusType"))
                });
            }
        }
        catch
        {
            // Storage WMI data may be unavailable on older Windows editions.
        }

        return disks;
    }

    /// <summary>
    /// Win32_DiskDrive uses the searcher's default namespace; rows are keyed by Index, which Load
    /// looks up by disk number, and a repeated index keeps the last row.
    /// </summary>
    private static Dictionary<int, Win32DiskData> LoadWin32Disks()
    {
        Dictionary<int, Win32DiskData> disks = new();

        try
        {
            using ManagementObjectSearcher searcher = new(
                "SELECT Index, Model, Manufacturer, InterfaceType, MediaType, SerialNumber, Size, Status, PNPDeviceID, FirmwareRevision FROM Win32_DiskDrive");

            foreach (ManagementObject instance in searcher.Get())
            {
                int? index = GetInt32(instance, "Index");
                if (!index.HasValue)
                {
                    continue;
                }

                disks[index.Value] = new Win32DiskData
                {
                    DiskNumber = index.Value,
                    Manufacturer = GetString(instance, "Manufacturer"),
                    InterfaceType = GetString(instance, "InterfaceType"),
                    MediaType = GetString(instance, "MediaType"),
                    SerialNumber = GetString(instance, "SerialNumber"),
                    SizeBytes = GetUInt64(instance, "Size"),
                    Status = GetString(instance, "Status"),
                    PnpDeviceId = GetString(instance, "PNPDeviceID"),
                    FirmwareRevision = GetString(instance, "FirmwareRevision")
                };
            }
        }
        catch
        {
            // Win32_DiskDrive provides compatible fallback metadata.
        }

        return disks;
    }

    /// <summary>
    /// Physical disks carry no disk number, so they are matched to disks later only through their
    /// serial and model keys.
    /// </summary>
    private static List<PhysicalDiskData> LoadPhysicalDisks()
    {
        List<PhysicalDiskData> disks = new();

        try
        {
            using ManagementObjectSearcher searcher = new(
                CreateScope("root\\Microsoft\\Windows\\Storage"),
                new ObjectQuery("SELECT * FROM MSFT_PhysicalDisk"));

            foreach (ManagementObject instance in searcher.Get())
            {
                disks.Add(new PhysicalDiskData
                {
                    Model = GetString(instance, "Model"),
                    SerialNumber = GetString(instance, "SerialNumber"),
                    FirmwareRevision = GetString(instance, "FirmwareVersion"),
                    BusType = MapBusType(GetInt32(instance, "BusType")),
                    MediaType = MapMediaType(GetInt32(instance, "MediaType")),
                    HealthStatus = MapHealthStatus(GetInt32(instance, "HealthStatus"))
                });
            }
        }
        catch
        {
            // Physical disk metadata may be unavailable on this machine.
        }

        return disks;
    }

    /// <summary>
    /// Groups partitions by their disk number, creating each list on first sight; partitions
    /// without a disk number are dropped and a missing partition number becomes 0.
    /// </summary>
    private static Dictionary<int, List<DiskPartitionData>> LoadPartitions()
    {
        Dictionary<int, List<DiskPartitionData>> partitionsByDisk = new();

        try
        {
            using ManagementObjectSearcher searcher = new(
                CreateScope("root\\Microsoft\\Windows\\Storage"),
                new ObjectQuery("SELECT * FROM MSFT_Partition"));

            foreach (ManagementObject instance in searcher.Get())
            {
                int? diskNumber = GetInt32(instance, "DiskNumber");
                if (!diskNumber.HasValue)
                {
                    continue;
                }

                if (!partitionsByDisk.TryGetValue(diskNumber.Value, out List<DiskPartitionData>? partitions))
                {
                    partitions = new List<DiskPartitionData>();
                    partitionsByDisk[diskNumber.Value] = partitions;
                }

                // The drive letter is normalized once and reused both as the stored letter and to
                // query mounted free space, so unlettered partitions get null free bytes.
                string? driveLetter = NormalizeDriveLetter(GetPropertyValue(instance, "DriveLetter"));

                partitions.Add(new DiskPartitionData
                {
                    PartitionNumber = GetInt32(instance, "PartitionNumber") ?? 0,
                    DriveLetter = string.IsNullOrWhiteSpace(driveLetter) ? null : driveLetter,
                    SizeBytes = GetUInt64(instance, "Size"),
                    FreeBytes = GetDriveFreeBytes(driveLetter),
                    OffsetBytes = GetUInt64(instance, "Offset"),
                    IsBoot = GetBoolean(instance, "IsBoot"),
                    IsSystem = GetBoolean(instance, "IsSystem"),
                    IsHidden = GetBoolean(instance, "IsHidden"),
                    IsReadOnly = GetBoolean(instance, "IsReadOnly")
                });
            }
        }
        catch
        {
            // Storage WMI data may be unavailable on older Windows editions.
        }

        return partitionsByDisk;
    }

    /// <summary>
    /// An exception anywhere in the query sets the access note, but counters read before the
    /// failure stay in the list.
    /// </summary>
    private static ReliabilityLoadResult LoadReliabilityCounters()
    {
        ReliabilityLoadResult result = new();

        try
        {
            using ManagementObjectSearcher searcher = new(
                CreateScope("root\\Microsoft\\Windows\\Storage"),
                new ObjectQuery("SELECT * FROM MSFT_StorageReliabilityCounter"));

            foreach (ManagementObject instance in searcher.Get())
            {
                // Each counter's match keys come from its device, unique and object identifiers,
                // which FindReliabilityCounter compares with disk numbers, serials and models.
                List<string> keys = new();
                AddKey(keys, GetString(instance, "DeviceId"));
                AddKey(keys, GetString(instance, "UniqueId"));
                AddKey(keys, GetString(instance, "ObjectId"));

                result.Counters.Add(new DiskReliabilityCounterData
                {
                    PowerOnHours = GetUInt64(instance, "PowerOnHours"),
                    Temperature = GetUInt64(instance, "Temperature"),
                    TemperatureMax = GetUInt64(instance, "TemperatureMax"),
                    Wear = GetUInt64(instance, "Wear"),
                    ReadErrorsCorrected = GetUInt64(instance, "ReadErrorsCorrected"),
                    ReadErrorsTotal = GetUInt64(instance, "ReadErrorsTotal"),
                    ReadErrorsUncorrected = GetUInt64(instance, "ReadErrorsUncorrected"),
                    ReadLatencyMax = GetUInt64(instance, "ReadLatencyMax"),
                    WriteErrorsCorrected = GetUInt64(instance, "WriteErrorsCorrected"),
                    WriteErrorsTotal = GetUInt64(instance, "WriteErrorsTotal"),
                    WriteErrorsUncorrected = GetUInt64(instance, "WriteErrorsUncorrected"),
                    WriteLatencyMax = GetUInt64(instance, "WriteLatencyMax"),
                    LoadUnloadCycleCount = GetUInt64(instance, "LoadUnloadCycleCount"),
                    LoadUnloadCycleCountMax = GetUInt64(instance, "LoadUnloadCycleCountMax"),
                    StartStopCycleCount = GetUInt64(instance, "StartStopCycleCount"),
                    StartStopCycleCountMax = GetUInt64(instance, "StartStopCycleCountMax"),
                    ManufactureDate = FormatManufactureDate(GetPropertyValue(instance, "ManufactureDate")),
                    MatchKeys = keys
                });
            }
        }
        catch
        {
            result.AccessNote = "Requires administrator privileges or is unsupported on this device";
        }

        return result;
    }

    /// <summary>
    /// Raw MSFT_Disk row; bus type and partition style are already mapped to labels, other fields
    /// stay null when WMI omits them.
    /// </summary>
    private sealed class BaseDiskData
    {
        public int DiskNumber { get; init; }
        public string? DisplayName { get; init; }
        public string? Model { get; init; }
        public string? SerialNumber { get; init; }
        public string? FirmwareRevision { get; init; }
        public string? BusType { get; init; }
        public ulong? TotalSizeBytes { get; init; }
        public ulong? LargestFreeExtentBytes { get; init; }
        public int? NumberOfPartitions { get; init; }
        public bool? IsBoot { get; init; }
        public bool? IsSystem { get; init; }
        public bool? IsReadOnly { get; init; }
        public bool? IsOffline { get; init; }
        public string? DevicePath { get; init; }
        public string? Location { get; init; }
        public string? PartitionStyle { get; init; }
    }

    /// <summary>
    /// Raw Win32_DiskDrive row, used as a fallback for identity, size and interface fields and as
    /// the only source of manufacturer, Windows status and PnP ID.
    /// </summary>
    private sealed class Win32DiskData
    {
        public int DiskNumber { get; init; }
        public string? Manufacturer { get; init; }
        public string? InterfaceType { get; init; }
        public string? MediaType { get; init; }
        public string? SerialNumber { get; init; }
        public ulong? SizeBytes { get; init; }
        public string? Status { get; init; }
        public string? PnpDeviceId { get; init; }
        public string? FirmwareRevision { get; init; }
    }

    /// <summary>
    /// Raw MSFT_PhysicalDisk row; its mapped bus, media and health labels take precedence over the
    /// other sources in Load.
    /// </summary>
    private sealed class PhysicalDiskData
    {
        public string? Model { get; init; }
        public string? SerialNumber { get; init; }
        public string? FirmwareRevision { get; init; }
        public string? BusType { get; init; }
        public string? MediaType { get; init; }
        public string? HealthStatus { get; init; }

        /// <summary>
        /// Rebuilt on every access from the normalized serial and model, with blanks and duplicates
        /// removed.
        /// </summary>
        public IReadOnlyList<string> MatchKeys
        {
            get
            {
                List<string> keys = new();
                AddKey(keys, SerialNumber);
                AddKey(keys, Model);
                return keys;
            }
        }
    }

    /// <summary>
    /// Carries all counters read plus a note that is non-empty only when the reliability query
    /// failed.
    /// </summary>
    private sealed class ReliabilityLoadResult
    {
        public List<DiskReliabilityCounterData> Counters { get; } = new();
        public string AccessNote { get; set; } = string.Empty;
    }
}
