/*
 * Builds the storage section: sizes in readable units, the partition style and count, and one
 * summary line per partition. Sizes go through DiskText.FormatStorageSize, so any value that is
 * missing or cannot be converted shows "Unavailable".
 */
using System.Collections.Generic;

namespace Disks;

public sealed class DiskStorageInfo
{
    public string TotalSize { get; init; } = "Unavailable";
    public string FreeSize { get; init; } = "Unavailable";
    public string LargestFreeExtent { get; init; } = "Unavailable";
    public string PartitionStyle { get; init; } = "Unknown";
    public string NumberOfPartitions { get; init; } = "Unknown";
    public IReadOnlyList<string> Partitions { get; init; } = [];

    /// <summary>
    /// Partition lines keep the order of context.Partitions, and no partitions gives an empty list.
    /// </summary>
    internal static DiskStorageInfo FromContext(DiskDiagnosticContext context)
    {
        List<string> partitions = [];
        foreach (DiskPartitionData partition in context.Partitions)
            partitions.Add(BuildPartitionLabel(partition));

        return new DiskStorageInfo
        {
            TotalSize = DiskText.FormatStorageSize(context.TotalSizeBytes),
            FreeSize = DiskText.FormatStorageSize(context.TotalMountedFreeBytes),
            LargestFreeExtent = DiskText.FormatStorageSize(context.LargestFreeExtentBytes),
            PartitionStyle = context.PartitionStyle,
            NumberOfPartitions = context.NumberOfPartitions?.ToString() ?? "Unknown",
            Partitions = partitions
        };
    }

    /// <summary>
    /// Builds one line with fields split by " | ". For example, drive "C", partition 2, 1073741824
    /// bytes in size and 536870912 bytes free, boot, not system and not hidden gives "C: | Part 2 |
    /// Size 1 GB | Free 512 MB | Boot Yes | System No | Hidden No".
    /// </summary>
    private static string BuildPartitionLabel(DiskPartitionData partition)
    {
        // A blank letter becomes "No letter". Any other letter gets a colon added, with no
        // trimming.
        string driveLetter = string.IsNullOrWhiteSpace(partition.DriveLetter)
            ? "No letter"
            : partition.DriveLetter + ":";

        return $"{driveLetter} | " +
               $"Part {partition.PartitionNumber} | " +
               $"Size {DiskText.FormatStorageSize(partition.SizeBytes)} | " +
               $"Free {DiskText.FormatStorageSize(partition.FreeBytes)} | " +
               $"Boot {DiskText.FormatBoolean(partition.IsBoot)} | " +
               $"System {DiskText.FormatBoolean(partition.IsSystem)} | " +
               $"Hidden {DiskText.FormatBoolean(partition.IsHidden)}";
    }
}
