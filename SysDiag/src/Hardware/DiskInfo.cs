/*
 * Collects a Windows storage inventory in three passes that the constructor runs in order:
 * physical disks, volumes, and a disk-manager view. Physical disks come from a disk library, with
 * WMI's MSFT_PhysicalDisk as the fallback. Volumes come from MSFT_Volume. The disk-manager view is
 * built from MSFT_Disk and MSFT_Partition, and it links each partition to a volume through letter
 * and GUID lookups built from the volume list, so volumes must be read first. Small switch helpers
 * turn raw numeric codes into display text, with "Code N" for values they do not list. Each pass
 * catches its own failure and leaves an empty list, so one failing query does not blank the
 * others.
 */
using System.Globalization;
using System.Management;
using System.Text.RegularExpressions;

namespace Hardware
{
    public class DiskInfo
    {
        /// <summary>
        /// Physical drives with name, health, size in GiB, bus and media type. If reading throws,
        /// the constructor empties this list, so callers get every entry or none rather than a
        /// partial list.
        /// </summary>
        public List<Disks> StorageDevice { get; private set; } = new List<Disks>();
        /// <summary>
        /// One entry per MSFT_Disk, ordered by disk number, each carrying its partitions and the
        /// free gaps between them.
        /// </summary>
        public List<DiskManagerDisk> DiskManagerDevices { get; private set; } = new List<DiskManagerDisk>();
        /// <summary>
        /// Volumes with lettered ones first. This list is also the source of the volume lookups
        /// used for DiskManagerDevices, so it has to be filled before that step.
        /// </summary>
        public List<DiskVolumeInfo> Volumes { get; private set; } = new List<DiskVolumeInfo>();

        public DiskInfo()
        {
            try
            {
                ReadPhysicalDisks();
            }
            catch
            {
                // ReadPhysicalDisks can throw from its WMI loop after some entries were already
                // added, so the list is cleared to avoid keeping a partial result.
                StorageDevice.Clear();
            }

            // Volumes are read before the disk-manager devices because that step matches
            // partitions against this list. If this read fails the list stays empty, and
            // partitions then simply get no volume.
            try
            {
                Volumes = ReadVolumes();
            }
            catch
            {
                Volumes = new List<DiskVolumeInfo>();
            }

            try
            {
                DiskManagerDevices = ReadDiskManagerDevices(Volumes);
            }
            catch
            {
                // If we somehow fail on the lower-level disk management bits (It shouldn't
                // ever really happen, but just in case), we'll just show a blank list.
                DiskManagerDevices = new List<DiskManagerDisk>();
            }
        }

        /// <summary>
        /// Maps the HealthStatus code used for disks, physical disks and volumes. Codes 3, 4 and
        /// anything above 5 fall through to the "Code N" text.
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
        /// An unlisted value such as 19 comes back as "Code 19" rather than throwing, so bus types
        /// not in the table still display.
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
                10 => "Serial Attached SCSI (SAS)",
                11 => "Serial ATA (SATA)",
                12 => "Secure Digital (SD)",
                13 => "Multimedia Card (MMC)",
                14 => "MAX, Reserved For System",
                15 => "File-Backed Virtual",
                16 => "Storage Spaces",
                17 => "NVMe",
                18 => "Microsoft Reserved",
                _ => $"Code {busType}"
            };
        }

        /// <summary>
        /// Only four codes are named here, so 1 and 2 print as "Code 1" and "Code 2".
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

        private static string FormatPartitionStyle(ushort partitionStyle)
        {
            return partitionStyle switch
            {
                0 => "RAW",
                1 => "MBR",
                2 => "GPT",
                _ => $"Code {partitionStyle}"
            };
        }

        /// <summary>
        /// A disk status may be an array. The disk-specific 0xD010 codes are checked first and then
        /// the shared table, so an array of 2 and 0xD010 renders as "OK, Online".
        /// </summary>
        private static string FormatDiskOperationalStatus(object? status)
        {
            return FormatStatusCodes(status, code => code switch
            {
                0xD010 => "Online",
                0xD011 => "Not Ready",
                0xD012 => "No Media",
                0xD013 => "Offline",
                0xD014 => "Failed",
                _ => FormatCommonOperationalStatus(code)
            });
        }

        /// <summary>
        /// For partitions, codes 1 to 3 have partition-specific meanings that override the shared
        /// table. So 2 reads "No Media" here but "OK" for a volume.
        /// </summary>
        private static string FormatPartitionOperationalStatus(object? status)
        {
            return FormatStatusCodes(status, code => code switch
            {
                1 => "Online",
                2 => "No Media",
                3 => "Offline",
                _ => FormatCommonOperationalStatus(code)
            });
        }

        private static string FormatVolumeOperationalStatus(object? status)
        {
            return FormatStatusCodes(status, FormatCommonOperationalStatus);
        }

        /// <summary>
        /// Shared fallback table. A null status reaches this table as 0 through ToUInt16 and prints
        /// "Unknown".
        /// </summary>
        private static string FormatCommonOperationalStatus(ushort status)
        {
            return status switch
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
                _ => $"Code {status}"
            };
        }

        /// <summary>
        /// Accepts either a single value or an array, as WMI may return either. Each element is
        /// converted and the labels are joined with ", " in their original order; an empty array
        /// yields an empty string.
        /// </summary>
        private static string FormatStatusCodes(object? status, Func<ushort, string> formatter)
        {
            ushort[] codes = status is Array values
                ? values.Cast<object>().Select(ToUInt16).ToArray()
                : [ToUInt16(status)];

            return string.Join(", ", codes.Select(formatter));
        }

        /// <summary>
        /// A GPT type wins when present: known GUIDs get a name, and any other GUID is returned
        /// normalized. The MBR byte is used only when there is no GPT type. A null MbrType gives
        /// "Unknown" rather than the label for 0.
        /// </summary>
        private static string FormatPartitionType(string? gptType, ushort? mbrType)
        {
            // Normalizing lets braced or upper-case GUID strings match the lower-case literals
            // below.
            string normalizedGuid = NormalizeGuid(gptType ?? "");
            if (!string.IsNullOrWhiteSpace(normalizedGuid))
            {
                return normalizedGuid switch
                {
                    "c12a7328-f81f-11d2-ba4b-00a0c93ec93b" => "EFI System",
                    "e3c9e316-0b5c-4db8-817d-f92df00215ae" => "Microsoft Reserved",
                    "ebd0a0a2-b9e5-4433-87c0-68b6b72699c7" => "Basic Data",
                    "de94bba4-06d1-4d40-a16a-bfd50179d6ac" => "Windows Recovery",
                    _ => normalizedGuid
                };
            }

            if (mbrType == null)
            {
                return "Unknown";
            }

            // Unlisted MBR bytes print as two hex digits, so 131 becomes "MBR type 0x83".
            return mbrType.Value switch
            {
                0 => "Unused",
                1 => "FAT12",
                4 => "FAT16",
                5 => "Extended",
                6 => "FAT16B",
                7 => "IFS / NTFS / exFAT",
                11 => "FAT32",
                12 => "FAT32 LBA",
                15 => "Extended LBA",
                39 => "Windows Recovery",
                66 => "Dynamic Disk",
                238 => "GPT Protective",
                _ => $"MBR type 0x{mbrType.Value:X2}"
            };
        }

        private static string FormatDriveType(ushort driveType)
        {
            return driveType switch
            {
                0 => "Unknown",
                1 => "No Root Directory",
                2 => "Removable",
                3 => "Fixed",
                4 => "Network",
                5 => "CD-ROM",
                6 => "RAM Disk",
                _ => $"Code {driveType}"
            };
        }

        private static string FormatDedupMode(ushort dedupMode)
        {
            return dedupMode switch
            {
                0 => "Unknown",
                1 => "Disabled",
                2 => "General Purpose",
                3 => "Hyper-V",
                4 => "Not Available",
                5 => "Backup",
                _ => $"Code {dedupMode}"
            };
        }

        /// <summary>
        /// The letter may arrive as a character, including a NUL when there is none. Stripping it
        /// leaves "", which later code treats as "no letter". A single letter is upper-cased, so
        /// 'c' gives "C" and letter keys compare consistently.
        /// </summary>
        private static string FormatDriveLetter(object? value)
        {
            string driveLetter = value?.ToString() ?? "";
            driveLetter = driveLetter.Replace("\0", "").Trim();
            return driveLetter.Length == 1 ? driveLetter.ToUpperInvariant() : driveLetter;
        }

        /// <summary>
        /// Pulls the GUID out of a volume path of the form Volume{...} and normalizes it. It
        /// returns "" when the path has no such part, which keeps that volume out of GUID matching.
        /// </summary>
        private static string ExtractVolumeGuid(string path)
        {
            Match match = Regex.Match(path, @"Volume\{(?<guid>[0-9a-fA-F-]+)\}");
            return match.Success ? NormalizeGuid(match.Groups["guid"].Value) : "";
        }

        /// <summary>
        /// Trims whitespace and braces and lower-cases the text, so "{ABC-1}" and "abc-1" produce
        /// the same key.
        /// </summary>
        private static string NormalizeGuid(string value)
        {
            return value.Trim().Trim('{', '}').ToLowerInvariant();
        }

        /// <summary>
        /// A missing property becomes 0, so it formats as whatever each table lists for 0.
        /// Convert.ToUInt16 throws for negative values or values above 65535, and the constructor's
        /// catch for that pass handles it.
        /// </summary>
        private static ushort ToUInt16(object? value)
        {
            return value == null ? (ushort)0 : Convert.ToUInt16(value);
        }

        /// <summary>
        /// Keeps null distinct from 0 for fields where absence changes the label, such as MbrType.
        /// </summary>
        private static ushort? ToNullableUInt16(object? value)
        {
            return value == null ? null : Convert.ToUInt16(value);
        }

        private static uint ToUInt32(object? value)
        {
            return value == null ? 0u : Convert.ToUInt32(value);
        }

        /// <summary>
        /// Null here means the bound is not known; it is used for the resize bounds.
        /// </summary>
        private static ulong? ToNullableUInt64(object? value)
        {
            return value == null ? null : Convert.ToUInt64(value);
        }

        private static ulong ToUInt64(object? value)
        {
            return value == null ? 0ul : Convert.ToUInt64(value);
        }

        /// <summary>
        /// Returns null for a missing flag. Disk entries collapse it to false with ??, while
        /// partition entries keep the null.
        /// </summary>
        private static bool? ToBool(object? value)
        {
            return value == null ? null : Convert.ToBoolean(value);
        }

        /// <summary>
        /// Builds the disk-manager view in this order: volume lookups by letter and by GUID, then
        /// partitions grouped per disk, then one entry per MSFT_Disk with its partitions and
        /// unallocated gaps.
        /// </summary>
        private static List<DiskManagerDisk> ReadDiskManagerDevices(List<DiskVolumeInfo> volumes)
        {
            // GroupBy followed by First keeps ToDictionary from throwing on duplicate keys, and
            // the first volume in ReadVolumes' order wins. Volumes without a letter are left out
            // of this lookup.
            Dictionary<string, DiskVolumeInfo> volumesByLetter = volumes
                .Where(volume => !string.IsNullOrWhiteSpace(volume.DriveLetter))
                .GroupBy(volume => volume.DriveLetter, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

            Dictionary<string, DiskVolumeInfo> volumesByGuid = volumes
                .Where(volume => !string.IsNullOrWhiteSpace(volume.VolumeGuid))
                .GroupBy(volume => volume.VolumeGuid, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

            // Partitions are read before the disk loop so that each disk can take its list by
            // number.
            Dictionary<uint, List<DiskPartitionInfo>> partitionsByDisk = ReadPartitions(volumesByLetter, volumesByGuid);

            List<DiskManagerDisk> diskManagerDevices = [];
            var diskSearcher = new ManagementObjectSearcher("Root\\Microsoft\\Windows\\Storage", "SELECT * FROM MSFT_Disk");
            foreach (ManagementObject disk in diskSearcher.Get())
            {
                uint number = ToUInt32(disk["Number"]);
                // A disk with no partitions gets an empty list. BuildUnallocatedRanges then
                // reports the whole disk as one gap, as long as its size is not 0.
                partitionsByDisk.TryGetValue(number, out List<DiskPartitionInfo>? partitions);
                partitions ??= [];
                // The same size feeds both the entry and the gap calculation. A size of 0 yields
                // no gaps.
                ulong diskSize = ToUInt64(disk["Size"]);

                diskManagerDevices.Add(new DiskManagerDisk(
                    number,
                    disk["FriendlyName"]?.ToString() ?? "Unknown",
                    disk["SerialNumber"]?.ToString() ?? "Unknown",
                    disk["UniqueId"]?.ToString() ?? "Unknown",
                    disk["Path"]?.ToString() ?? "Unknown",
                    FormatHealthStatus(ToUInt16(disk["HealthStatus"])),
                    FormatDiskOperationalStatus(disk["OperationalStatus"]),
                    FormatBusType(ToUInt16(disk["BusType"])),
                    FormatPartitionStyle(ToUInt16(disk["PartitionStyle"])),
                    ToBool(disk["IsBoot"]) ?? false,
                    ToBool(disk["IsSystem"]) ?? false,
                    ToBool(disk["IsOffline"]) ?? false,
                    ToBool(disk["IsReadOnly"]) ?? false,
                    diskSize,
                    ToUInt64(disk["AllocatedSize"]),
                    ToUInt32(disk["NumberOfPartitions"]),
                    partitions,
                    BuildUnallocatedRanges(number, diskSize, partitions)));
            }

            // Disks are sorted by number rather than kept in enumeration order.
            return diskManagerDevices.OrderBy(disk => disk.Number).ToList();
        }

        /// <summary>
        /// Reads every MSFT_Partition, links it to a volume and to its resize bounds, and groups
        /// the results by disk number.
        /// </summary>
        private static Dictionary<uint, List<DiskPartitionInfo>> ReadPartitions(
            Dictionary<string, DiskVolumeInfo> volumesByLetter,
            Dictionary<string, DiskVolumeInfo> volumesByGuid)
        {
            var partitionsByDisk = new Dictionary<uint, List<DiskPartitionInfo>>();

            var partitionSearcher = new ManagementObjectSearcher("Root\\Microsoft\\Windows\\Storage", "SELECT * FROM MSFT_Partition");
            foreach (ManagementObject partition in partitionSearcher.Get())
            {
                uint diskNumber = ToUInt32(partition["DiskNumber"]);
                string driveLetter = FormatDriveLetter(partition["DriveLetter"]);
                string partitionGuid = partition["Guid"]?.ToString() ?? "";
                DiskVolumeInfo? volume = MatchVolume(driveLetter, partitionGuid, volumesByLetter, volumesByGuid);
                // One provider call per partition. Failures are captured as a status string, so
                // one partition cannot abort the whole read.
                PartitionResizeInfo resizeInfo = ReadSupportedPartitionSize(partition);

                var diskPartition = new DiskPartitionInfo(
                    diskNumber,
                    ToUInt32(partition["PartitionNumber"]),
                    driveLetter,
                    partitionGuid,
                    FormatPartitionType(partition["GptType"]?.ToString(), ToNullableUInt16(partition["MbrType"])),
                    ToBool(partition["IsActive"]),
                    ToBool(partition["IsBoot"]),
                    ToBool(partition["IsSystem"]),
                    ToBool(partition["IsHidden"]),
                    ToBool(partition["IsOffline"]),
                    ToBool(partition["IsReadOnly"]),
                    ToBool(partition["IsShadowCopy"]),
                    ToBool(partition["NoDefaultDriveLetter"]),
                    ToUInt64(partition["Size"]),
                    ToUInt64(partition["Offset"]),
                    resizeInfo.SizeMinBytes,
                    resizeInfo.SizeMaxBytes,
                    resizeInfo.Status,
                    FormatPartitionOperationalStatus(partition["OperationalStatus"]),
                    volume);

                // Creates the per-disk list the first time a disk number appears.
                if (!partitionsByDisk.TryGetValue(diskNumber, out List<DiskPartitionInfo>? partitions))
                {
                    partitions = [];
                    partitionsByDisk[diskNumber] = partitions;
                }

                partitions.Add(diskPartition);
            }

            foreach (List<DiskPartitionInfo> partitions in partitionsByDisk.Values)
            {
                // Sorted by partition number for display. Offset order is applied separately when
                // gaps are computed.
                partitions.Sort((left, right) => left.PartitionNumber.CompareTo(right.PartitionNumber));
            }

            return partitionsByDisk;
        }

        /// <summary>
        /// Walks the partitions by offset with a cursor that marks the end of used space. It emits
        /// a gap whenever a partition starts past the cursor, and a final gap up to the disk size.
        /// Example: for a 1000-byte disk with partitions at 100 (size 200) and 500 (size 100), the
        /// gaps are (0,100), (300,200) and (600,400).
        /// </summary>
        private static List<DiskUnallocatedRangeInfo> BuildUnallocatedRanges(
            uint diskNumber,
            ulong diskSize,
            List<DiskPartitionInfo> partitions)
        {
            List<DiskUnallocatedRangeInfo> ranges = [];
            if (diskSize == 0)
            {
                return ranges;
            }

            ulong cursor = 0;
            foreach (DiskPartitionInfo partition in partitions.OrderBy(partition => partition.OffsetBytes))
            {
                if (partition.OffsetBytes > cursor)
                {
                    ranges.Add(new DiskUnallocatedRangeInfo(diskNumber, cursor, partition.OffsetBytes - cursor));
                }

                // The end is clamped to the disk size, so a partition reported past the end, or
                // with a huge size, cannot overflow or push the cursor beyond the disk.
                ulong partitionEnd = AddAndClamp(partition.OffsetBytes, partition.SizeBytes, diskSize);
                // The cursor only moves forward, so a partition nested inside or overlapping an
                // earlier one creates no gap and no negative length.
                if (partitionEnd > cursor)
                {
                    cursor = partitionEnd;
                }
            }

            // Trailing free space after the last partition, or the whole disk when there are no
            // partitions.
            if (cursor < diskSize)
            {
                ranges.Add(new DiskUnallocatedRangeInfo(diskNumber, cursor, diskSize - cursor));
            }

            return ranges;
        }

        /// <summary>
        /// Returns the smaller of offset + size and max, without adding when the sum could
        /// overflow. Offset 900, size 200, max 1000 gives 1000 because 200 &gt; 100; offset 1200
        /// returns 1000 directly.
        /// </summary>
        private static ulong AddAndClamp(ulong offset, ulong size, ulong max)
        {
            if (offset >= max)
            {
                return max;
            }

            return size > max - offset ? max : offset + size;
        }

        /// <summary>
        /// Prefers the disk library. An exception there falls through to the WMI reader.
        /// </summary>
        private void ReadPhysicalDisks()
        {
            try
            {
                var inventory = new global::Disks.DiskInventory();
                foreach (global::Disks.DiskSnapshot snapshot in inventory.GetDisks())
                {
                    StorageDevice.Add(new Disks(
                        ResolvePhysicalDiskName(snapshot),
                        snapshot.Health.Status,
                        ParseStorageSizeInGiB(snapshot.Storage.TotalSize),
                        snapshot.Bus.BusType,
                        ResolvePhysicalDiskMediaType(snapshot)));
                }

                // Only a non-empty library result skips WMI; a result of zero disks is handled
                // like a failure.
                if (StorageDevice.Count > 0)
                {
                    return;
                }
            }
            catch
            {
                // Fall back to WMI when the disk library is not accessible.
            }

            ReadPhysicalDisksFromWmi();
        }

        /// <summary>
        /// Reads MSFT_PhysicalDisk directly and formats its codes with the same helpers the other
        /// passes use.
        /// </summary>
        private void ReadPhysicalDisksFromWmi()
        {
            var searcher = new ManagementObjectSearcher("Root\\Microsoft\\Windows\\Storage", "SELECT * FROM MSFT_PhysicalDisk");

            foreach (ManagementBaseObject device in searcher.Get())
            {
                // Integer division truncates the size to whole GiB, so 500,107,862,016 bytes gives
                // 465. The library path keeps the fraction.
                var disk = new Disks(
                    device["FriendlyName"]?.ToString() ?? "Unknown",
                    FormatHealthStatus(ToUInt16(device["HealthStatus"])),
                    ToUInt64(device["Size"]) / (1024ul * 1024ul * 1024ul),
                    FormatBusType(ToUInt16(device["BusType"])),
                    FormatMediaType(ToUInt16(device["MediaType"]))
                );

                StorageDevice.Add(disk);
            }
        }

        /// <summary>
        /// Uses the display name, else the model, skipping placeholder values.
        /// </summary>
        private static string ResolvePhysicalDiskName(global::Disks.DiskSnapshot snapshot)
        {
            return FirstKnown(snapshot.Identity.DisplayName, snapshot.Identity.Model, "Unknown");
        }

        /// <summary>
        /// Media type is the drive type, else the interface type.
        /// </summary>
        private static string ResolvePhysicalDiskMediaType(global::Disks.DiskSnapshot snapshot)
        {
            return FirstKnown(snapshot.Bus.DriveType, snapshot.Bus.InterfaceType, "Unknown");
        }

        /// <summary>
        /// Returns the first value that is non-blank and not one of the placeholder words, trimmed.
        /// The comparison ignores case, so "unknown" is skipped as well. The trailing "Unknown"
        /// that callers pass is itself skipped, and the final return supplies it.
        /// </summary>
        private static string FirstKnown(params string?[] values)
        {
            foreach (string? value in values)
            {
                if (!string.IsNullOrWhiteSpace(value) &&
                    !value.Equals("Unknown", StringComparison.OrdinalIgnoreCase) &&
                    !value.Equals("Unavailable", StringComparison.OrdinalIgnoreCase) &&
                    !value.Equals("Not Reported", StringComparison.OrdinalIgnoreCase))
                {
                    return value.Trim();
                }
            }

            return "Unknown";
        }

        /// <summary>
        /// Parses text such as "931.5 GB" into GiB using steps of 1024: "1.5 TB" gives 1536 and
        /// "512 MB" gives 0.5. A missing unit is taken as GB, and an unrecognized unit returns the
        /// number unchanged. Blank text, "Unavailable" or unparsable text gives 0.
        /// </summary>
        private static double ParseStorageSizeInGiB(string? value)
        {
            if (string.IsNullOrWhiteSpace(value) || value.Equals("Unavailable", StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }

            string[] parts = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Invariant culture requires '.' as the decimal separator, so "931,5" fails to parse
            // and returns 0.
            if (parts.Length == 0 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double amount))
            {
                return 0;
            }

            string unit = parts.Length > 1 ? parts[1] : "GB";
            return unit.ToUpperInvariant() switch
            {
                "B" => amount / 1024.0 / 1024.0 / 1024.0,
                "KB" => amount / 1024.0 / 1024.0,
                "MB" => amount / 1024.0,
                "GB" => amount,
                "TB" => amount * 1024.0,
                _ => amount
            };
        }

        /// <summary>
        /// Calls the partition's GetSupportedSize method. A non-zero ReturnValue gives null bounds
        /// with the code in the status, and any exception gives null bounds with its message, so
        /// the caller always gets an object.
        /// </summary>
        private static PartitionResizeInfo ReadSupportedPartitionSize(ManagementObject partition)
        {
            try
            {
                using ManagementBaseObject? result = partition.InvokeMethod("GetSupportedSize", null, null);
                // A missing result or ReturnValue counts as 0. That takes the success path with
                // null bounds and the status "Available".
                uint returnValue = ToUInt32(result?["ReturnValue"]);
                if (returnValue != 0)
                {
                    return new PartitionResizeInfo(null, null, "Storage provider returned code " + returnValue);
                }

                return new PartitionResizeInfo(
                    ToNullableUInt64(result?["SizeMin"]),
                    ToNullableUInt64(result?["SizeMax"]),
                    "Available");
            }
            catch (Exception exception)
            {
                return new PartitionResizeInfo(null, null, exception.Message);
            }
        }

        /// <summary>
        /// Carries the resize bounds and a status text together out of ReadSupportedPartitionSize.
        /// </summary>
        private sealed record PartitionResizeInfo(ulong? SizeMinBytes, ulong? SizeMaxBytes, string Status);

        /// <summary>
        /// Reads every MSFT_Volume and derives the GUID from its path, so partitions can match
        /// volumes that have no letter.
        /// </summary>
        private static List<DiskVolumeInfo> ReadVolumes()
        {
            List<DiskVolumeInfo> volumes = [];

            var volumeSearcher = new ManagementObjectSearcher("Root\\Microsoft\\Windows\\Storage", "SELECT * FROM MSFT_Volume");
            foreach (ManagementObject volume in volumeSearcher.Get())
            {
                string path = volume["Path"]?.ToString() ?? "";
                volumes.Add(new DiskVolumeInfo(
                    FormatDriveLetter(volume["DriveLetter"]),
                    path,
                    ExtractVolumeGuid(path),
                    volume["FileSystemLabel"]?.ToString() ?? "",
                    volume["FileSystem"]?.ToString() ?? "Unknown",
                    FormatHealthStatus(ToUInt16(volume["HealthStatus"])),
                    FormatVolumeOperationalStatus(volume["OperationalStatus"]),
                    ToUInt64(volume["Size"]),
                    ToUInt64(volume["SizeRemaining"]),
                    FormatDriveType(ToUInt16(volume["DriveType"])),
                    FormatDedupMode(ToUInt16(volume["DedupMode"]))));
            }

            // false sorts before true, so lettered volumes come first, then they are ordered by
            // letter, then by path. This order decides which volume wins duplicate keys in the
            // lookups.
            return volumes
                .OrderBy(volume => volume.DriveLetter.Length == 0)
                .ThenBy(volume => volume.DriveLetter)
                .ThenBy(volume => volume.Path)
                .ToList();
        }

        /// <summary>
        /// The drive letter is tried first, then the partition GUID normalized to the same form
        /// ExtractVolumeGuid produces. Returns null when neither finds a volume.
        /// </summary>
        private static DiskVolumeInfo? MatchVolume(
            string driveLetter,
            string partitionGuid,
            Dictionary<string, DiskVolumeInfo> volumesByLetter,
            Dictionary<string, DiskVolumeInfo> volumesByGuid)
        {
            if (!string.IsNullOrWhiteSpace(driveLetter) && volumesByLetter.TryGetValue(driveLetter, out DiskVolumeInfo? letterMatch))
            {
                return letterMatch;
            }

            string normalizedGuid = NormalizeGuid(partitionGuid);
            if (!string.IsNullOrWhiteSpace(normalizedGuid) && volumesByGuid.TryGetValue(normalizedGuid, out DiskVolumeInfo? guidMatch))
            {
                return guidMatch;
            }

            return null;
        }
    }
}
