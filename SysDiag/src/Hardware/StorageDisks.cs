/*
 * Defines read-only data records that describe storage: a flat summary of a disk, and a more
 * detailed tree of disk, partitions, unallocated gaps and volumes. Every property has a private
 * setter, and only the constructor assigns it, copying each argument as given with no checks or
 * conversion. A DiskManagerDisk holds lists of DiskPartitionInfo and DiskUnallocatedRangeInfo, and
 * each DiskPartitionInfo holds one DiskVolumeInfo. Nothing in these classes fills them in, so
 * their consistency depends on whoever builds them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using DiskInfoToolkit;
using LibreHardwareMonitor.Hardware;

namespace Hardware
{
    /// <summary>
    /// A flat, five-value summary of one disk, separate from the DiskManagerDisk tree below;
    /// nothing links the two.
    /// </summary>
    public class Disks
    {
        public string? Name { get; private set; }
        public string? Health { get; private set; }
        /// <summary>
        /// Stored as a double, unlike the ulong byte counts in the other classes, so it can hold a
        /// fractional value and no unit is fixed by this class.
        /// </summary>
        public double Size { get; private set; }
        public string? BusType { get; private set; }
        public string? MediaType { get; private set; }

        /// <summary>
        /// Assigns the arguments unchanged; a null string can still reach the nullable properties
        /// even though the parameters are not annotated as nullable.
        /// </summary>
        public Disks(string name, string health, double size, string bustype, string mediatype)
        {
            Name = name;
            Health = health;
            Size = size;
            BusType = bustype;
            MediaType = mediatype;
        }
    }

    /// <summary>
    /// Root of the detailed tree. One instance owns the partition and unallocated-range lists for
    /// one disk number.
    /// </summary>
    public sealed class DiskManagerDisk
    {
        public uint Number { get; private set; }
        public string FriendlyName { get; private set; }
        public string SerialNumber { get; private set; }
        public string UniqueId { get; private set; }
        public string Path { get; private set; }
        public string HealthStatus { get; private set; }
        public string OperationalStatus { get; private set; }
        public string BusType { get; private set; }
        public string PartitionStyle { get; private set; }
        public bool IsBoot { get; private set; }
        public bool IsSystem { get; private set; }
        public bool IsOffline { get; private set; }
        public bool IsReadOnly { get; private set; }
        public ulong SizeBytes { get; private set; }
        public ulong AllocatedSizeBytes { get; private set; }
        /// <summary>
        /// Kept separately from Partitions.Count, and the constructor does not compare them. A
        /// caller that needs the real list size should read Partitions.Count rather than this
        /// value.
        /// </summary>
        public uint NumberOfPartitions { get; private set; }
        /// <summary>
        /// Stores the list reference that was passed in, not a copy. Later Add or Remove calls by
        /// the creator or by any reader change what this disk reports, even though the property
        /// setter is private.
        /// </summary>
        public List<DiskPartitionInfo> Partitions { get; private set; }
        /// <summary>
        /// Same sharing as Partitions: the stored reference is the caller's list.
        /// </summary>
        public List<DiskUnallocatedRangeInfo> UnallocatedRanges { get; private set; }

        /// <summary>
        /// Any list argument may be null; no check runs here, so code that enumerates Partitions or
        /// UnallocatedRanges must allow for that.
        /// </summary>
        public DiskManagerDisk(
            uint number,
            string friendlyName,
            string serialNumber,
            string uniqueId,
            string path,
            string healthStatus,
            string operationalStatus,
            string busType,
            string partitionStyle,
            bool isBoot,
            bool isSystem,
            bool isOffline,
            bool isReadOnly,
            ulong sizeBytes,
            ulong allocatedSizeBytes,
            uint numberOfPartitions,
            List<DiskPartitionInfo> partitions,
            List<DiskUnallocatedRangeInfo> unallocatedRanges)
        {
            Number = number;
            FriendlyName = friendlyName;
            SerialNumber = serialNumber;
            UniqueId = uniqueId;
            Path = path;
            HealthStatus = healthStatus;
            OperationalStatus = operationalStatus;
            BusType = busType;
            PartitionStyle = partitionStyle;
            IsBoot = isBoot;
            IsSystem = isSystem;
            IsOffline = isOffline;
            IsReadOnly = isReadOnly;
            SizeBytes = sizeBytes;
            AllocatedSizeBytes = allocatedSizeBytes;
            NumberOfPartitions = numberOfPartitions;
            Partitions = partitions;
            UnallocatedRanges = unallocatedRanges;
        }
    }

    /// <summary>
    /// One gap of free space on a disk. The gap covers OffsetBytes up to, but not including,
    /// OffsetBytes + SizeBytes. For example, offset 1048576 and size 2097152 end at 3145728.
    /// </summary>
    public sealed class DiskUnallocatedRangeInfo
    {
        /// <summary>
        /// Matches a DiskManagerDisk.Number only by value; no reference or check ties the two
        /// together.
        /// </summary>
        public uint DiskNumber { get; private set; }
        /// <summary>
        /// Byte position from the start of the disk, on the same scale as
        /// DiskPartitionInfo.OffsetBytes, so gaps and partitions can be sorted together by offset.
        /// </summary>
        public ulong OffsetBytes { get; private set; }
        public ulong SizeBytes { get; private set; }

        public DiskUnallocatedRangeInfo(uint diskNumber, ulong offsetBytes, ulong sizeBytes)
        {
            DiskNumber = diskNumber;
            OffsetBytes = offsetBytes;
            SizeBytes = sizeBytes;
        }
    }

    /// <summary>
    /// One partition on a disk, with its byte range given by OffsetBytes and SizeBytes and an
    /// optional Volume.
    /// </summary>
    public sealed class DiskPartitionInfo
    {
        public uint DiskNumber { get; private set; }
        public uint PartitionNumber { get; private set; }
        public string DriveLetter { get; private set; }
        public string Guid { get; private set; }
        public string Type { get; private set; }
        /// <summary>
        /// These flags are nullable, so there are three states: true, false, and null for a value
        /// that was not supplied. A null must not be read as false.
        /// </summary>
        public bool? IsActive { get; private set; }
        public bool? IsBoot { get; private set; }
        public bool? IsSystem { get; private set; }
        public bool? IsHidden { get; private set; }
        public bool? IsOffline { get; private set; }
        public bool? IsReadOnly { get; private set; }
        public bool? IsShadowCopy { get; private set; }
        public bool? NoDefaultDriveLetter { get; private set; }
        public ulong SizeBytes { get; private set; }
        public ulong OffsetBytes { get; private set; }
        /// <summary>
        /// The supported resize bounds are nullable and may be absent on their own. Nothing checks
        /// that min ≤ SizeBytes ≤ max.
        /// </summary>
        public ulong? SupportedSizeMinBytes { get; private set; }
        public ulong? SupportedSizeMaxBytes { get; private set; }
        public string SupportedSizeStatus { get; private set; }
        public string OperationalStatus { get; private set; }
        /// <summary>
        /// Not marked nullable, yet the constructor does not check it, so a partition with no
        /// volume can still carry null here.
        /// </summary>
        public DiskVolumeInfo Volume { get; private set; }

        public DiskPartitionInfo(
            uint diskNumber,
            uint partitionNumber,
            string driveLetter,
            string guid,
            string type,
            bool? isActive,
            bool? isBoot,
            bool? isSystem,
            bool? isHidden,
            bool? isOffline,
            bool? isReadOnly,
            bool? isShadowCopy,
            bool? noDefaultDriveLetter,
            ulong sizeBytes,
            ulong offsetBytes,
            ulong? supportedSizeMinBytes,
            ulong? supportedSizeMaxBytes,
            string supportedSizeStatus,
            string operationalStatus,
            DiskVolumeInfo volume)
        {
            DiskNumber = diskNumber;
            PartitionNumber = partitionNumber;
            DriveLetter = driveLetter;
            Guid = guid;
            Type = type;
            IsActive = isActive;
            IsBoot = isBoot;
            IsSystem = isSystem;
            IsHidden = isHidden;
            IsOffline = isOffline;
            IsReadOnly = isReadOnly;
            IsShadowCopy = isShadowCopy;
            NoDefaultDriveLetter = noDefaultDriveLetter;
            SizeBytes = sizeBytes;
            OffsetBytes = offsetBytes;
            SupportedSizeMinBytes = supportedSizeMinBytes;
            SupportedSizeMaxBytes = supportedSizeMaxBytes;
            SupportedSizeStatus = supportedSizeStatus;
            OperationalStatus = operationalStatus;
            Volume = volume;
        }
    }

    /// <summary>
    /// The file-system view of a partition: path, label, format, and its capacity and free space.
    /// </summary>
    public sealed class DiskVolumeInfo
    {
        /// <summary>
        /// Declared nullable, while the other strings are not, so readers should expect partitions
        /// without a letter.
        /// </summary>
        public string? DriveLetter { get; private set; }
        public string Path { get; private set; }
        public string VolumeGuid { get; private set; }
        public string Label { get; private set; }
        public string FileSystem { get; private set; }
        public string HealthStatus { get; private set; }
        public string OperationalStatus { get; private set; }
        public ulong SizeBytes { get; private set; }
        /// <summary>
        /// Used space is SizeBytes − FreeBytes. For example, 500000000000 − 120000000000 =
        /// 380000000000. Nothing guarantees FreeBytes ≤ SizeBytes, so an unchecked subtraction
        /// could wrap around in ulong.
        /// </summary>
        public ulong FreeBytes { get; private set; }
        public string DriveType { get; private set; }
        public string DedupMode { get; private set; }

        public DiskVolumeInfo(
            string driveLetter,
            string path,
            string volumeGuid,
            string label,
            string fileSystem,
            string healthStatus,
            string operationalStatus,
            ulong sizeBytes,
            ulong freeBytes,
            string driveType,
            string dedupMode)
        {
            DriveLetter = driveLetter;
            Path = path;
            VolumeGuid = volumeGuid;
            Label = label;
            FileSystem = fileSystem;
            HealthStatus = healthStatus;
            OperationalStatus = operationalStatus;
            SizeBytes = sizeBytes;
            FreeBytes = freeBytes;
            DriveType = driveType;
            DedupMode = dedupMode;
        }
    }
}
