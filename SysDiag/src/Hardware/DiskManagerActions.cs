/*
 * Performs storage actions on Windows disks, partitions and volumes through WMI in the
 * Root\Microsoft\Windows\Storage namespace, and turns each outcome into a result record with a
 * success flag, a numeric code, a readable message and status fields. Each public method first
 * checks arguments that need no WMI, then looks up the target object and runs a guard that may
 * refuse the action. If nothing refuses, it calls the provider method and re-reads the object so
 * the reported status is current. Disk, partition and volume actions share three invoke helpers,
 * whose callbacks return either a string refusal or the method's output object. CreateSimpleVolume
 * is the only multi-step flow: it checks that the range is still free, creates a partition, polls
 * until the partition and then its volume appear, and quick-formats that volume.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;

namespace Hardware;

/// <summary>
/// Holds no state: every method builds its own searchers, so calls can come in any order. Guard
/// refusals carry code 40001, argument errors code 5 and missing objects code 404, each with its
/// own message in place of the code table text.
/// </summary>
public class DiskManagerActions
{
	/// <summary>
	/// Every searcher in this class queries this namespace, reading MSFT_Disk, MSFT_Partition and
	/// MSFT_Volume from it.
	/// </summary>
	private const string StorageNamespace = @"Root\Microsoft\Windows\Storage";
	/// <summary>
	/// Passed as GptType when a new partition is created on a disk whose PartitionStyle is 2.
	/// </summary>
	private const string BasicDataGptType = "{ebd0a0a2-b9e5-4433-87c0-68b6b72699c7}";
	/// <summary>
	/// 16 * 1024 * 1024 = 16,777,216 bytes; CreateSimpleVolume rejects smaller sizes before any WMI
	/// call.
	/// </summary>
	private const ulong MinimumSimpleVolumeSizeBytes = 16ul * 1024 * 1024;
	/// <summary>
	/// 32 GiB = 34,359,738,368 bytes; FAT32 requests above this are refused both when creating and
	/// when formatting a volume.
	/// </summary>
	private const ulong Fat32WindowsFormatLimitBytes = 32ul * 1024 * 1024 * 1024;
	/// <summary>
	/// Membership is case-insensitive, but the label limit and the MBR type byte still depend on
	/// NormalizeFileSystem giving the canonical spelling.
	/// </summary>
	private static readonly HashSet<string> SupportedFileSystems = new(StringComparer.OrdinalIgnoreCase)
	{
		"NTFS", "exFAT", "FAT32", "ReFS"
	};

	public DiskManagerActionResult Online(uint diskNumber)
	{
		// No guard here: the provider's Online method is called on whatever disk matches the
		// number.
		return InvokeDiskMethod(diskNumber, "Online");
	}

	public DiskManagerActionResult Offline(uint diskNumber)
	{
		// The lambda returns string, so the guard overload is chosen; returning null lets the
		// Offline call go ahead.
		return InvokeDiskMethod(diskNumber, "Offline", disk =>
		{
			if (IsProtectedDisk(disk))
				return "Boot/system disks cannot be taken offline from SysDiag.";

			return null;
		});
	}

	public DiskManagerActionResult Refresh(uint diskNumber)
	{
		// Like Online, Refresh has no guard and takes no input parameters.
		return InvokeDiskMethod(diskNumber, "Refresh");
	}

	public DiskManagerActionResult SetReadOnly(uint diskNumber, bool readOnly)
	{
		// Only setting read-only is refused on boot or system disks; clearing it is allowed on any
		// disk. Both directions call SetAttributes with IsReadOnly.
		return InvokeDiskMethod(diskNumber, readOnly ? "Set read-only" : "Clear read-only", disk =>
		{
			if (readOnly && IsProtectedDisk(disk))
				return "Boot/system disks cannot be set read-only from SysDiag.";

			using var parameters = disk.GetMethodParameters("SetAttributes");
			parameters["IsReadOnly"] = readOnly;
			// The (object) cast makes the lambda return object, so the overload that takes the
			// method output is used; a null output becomes "", which that overload reports like
			// any string result, with code 40001.
			return (object)InvokeWithParameters(disk, "SetAttributes", parameters) ?? "";
		});
	}

	public DiskManagerActionResult InitializeDisk(uint diskNumber, ushort partitionStyle)
	{
		// The style is checked before the disk is looked up, so a value such as 0 or 3 returns
		// code 5 without any WMI query.
		if (!IsSupportedPartitionStyle(partitionStyle))
			return CreateInvalidDiskResult(diskNumber, "Initialize disk", "Partition style must be MBR or GPT.");

		// The operation name carries the style, e.g. "Initialize disk as GPT" for 2.
		return InvokeDiskMethod(diskNumber, $"Initialize disk as {FormatPartitionStyleName(partitionStyle)}", disk =>
		{
			// Initialize runs only on a RAW disk (style 0) with no partitions that has media, is
			// online and writable, and is neither boot nor system.
			var blockReason = GetInitializeDiskBlockReason(disk);
			if (blockReason != null)
				return blockReason;

			using var parameters = disk.GetMethodParameters("Initialize");
			parameters["PartitionStyle"] = partitionStyle;
			return (object)InvokeWithParameters(disk, "Initialize", parameters) ?? "";
		});
	}

	public DiskManagerActionResult ConvertPartitionStyle(uint diskNumber, ushort partitionStyle)
	{
		if (!IsSupportedPartitionStyle(partitionStyle))
			return CreateInvalidDiskResult(diskNumber, "Convert partition style", "Partition style must be MBR or GPT.");

		// The operation name reads e.g. "Convert to MBR" for 1.
		return InvokeDiskMethod(diskNumber, $"Convert to {FormatPartitionStyleName(partitionStyle)}", disk =>
		{
			// Conversion needs an available, non-boot, non-system disk that is already
			// initialized, is not in the target style and is fully empty.
			var blockReason = GetConvertDiskBlockReason(disk, partitionStyle);
			if (blockReason != null)
				return blockReason;

			using var parameters = disk.GetMethodParameters("ConvertStyle");
			// ConvertStyle takes the same ushort style values as Initialize.
			parameters["PartitionStyle"] = partitionStyle;
			return (object)InvokeWithParameters(disk, "ConvertStyle", parameters) ?? "";
		});
	}

	public PartitionManagerActionResult AssignNextDriveLetter(uint diskNumber, uint partitionNumber)
	{
		// AssignDriveLetter=true leaves the choice of letter to the provider, so no letter is
		// checked here and the result's access path stays empty.
		return InvokePartitionMethod(diskNumber, partitionNumber, "Assign next drive letter", partition =>
		{
			var blockReason = GetPartitionProtectionReason(partition);
			if (blockReason != null)
				return blockReason;

			using var parameters = partition.GetMethodParameters("AddAccessPath");
			parameters["AssignDriveLetter"] = true;
			return (object)InvokeWithParameters(partition, "AddAccessPath", parameters) ?? "";
		});
	}

	public PartitionManagerActionResult AssignDriveLetter(uint diskNumber, uint partitionNumber, string driveLetter)
	{
		var accessPath = NormalizeDriveAccessPath(driveLetter);
		if (accessPath == null)
			return CreateInvalidPartitionResult(diskNumber, partitionNumber, "Assign drive letter", "Drive letter must be A through Z.");

		// The in-use check runs over every partition before the target is looked up. It compares
		// only the letter, e.g. "E" taken from "E:\".
		if (IsDriveLetterInUse(accessPath[0].ToString()))
			return CreateInvalidPartitionResult(diskNumber, partitionNumber, "Assign drive letter", $"{accessPath} is already assigned to another volume.");

		return InvokePartitionMethod(diskNumber, partitionNumber, "Assign drive letter", partition =>
		{
			var blockReason = GetPartitionProtectionReason(partition);
			if (blockReason != null)
				return blockReason;

			using var parameters = partition.GetMethodParameters("AddAccessPath");
			// The full access path such as E:\ is passed, with AssignDriveLetter false, so the
			// provider uses this path instead of picking one.
			parameters["AccessPath"] = accessPath;
			parameters["AssignDriveLetter"] = false;
			return (object)InvokeWithParameters(partition, "AddAccessPath", parameters) ?? "";
		}, accessPath);
	}

	public PartitionManagerActionResult RemoveDriveLetter(uint diskNumber, uint partitionNumber, string driveLetter)
	{
		var accessPath = NormalizeDriveAccessPath(driveLetter);
		// A value that does not normalize to one letter, such as an empty string or "-", is read
		// as the partition having no letter to remove.
		if (accessPath == null)
			return CreateInvalidPartitionResult(diskNumber, partitionNumber, "Remove drive letter", "This partition does not currently have a drive letter.");

		return InvokePartitionMethod(diskNumber, partitionNumber, "Remove drive letter", partition =>
		{
			var blockReason = GetPartitionProtectionReason(partition);
			if (blockReason != null)
				return blockReason;

			using var parameters = partition.GetMethodParameters("RemoveAccessPath");
			parameters["AccessPath"] = accessPath;
			return (object)InvokeWithParameters(partition, "RemoveAccessPath", parameters) ?? "";
		}, accessPath);
	}

	public PartitionManagerActionResult ResizePartition(uint diskNumber, uint partitionNumber, ulong targetSizeBytes)
	{
		if (targetSizeBytes == 0)
			return CreateInvalidPartitionResult(diskNumber, partitionNumber, "Resize partition", "Target size must be greater than zero.");

		return InvokePartitionMethod(diskNumber, partitionNumber, "Resize partition", partition =>
		{
			// Checks run in this order: offline or read-only state, a range reported by the
			// provider, the target inside that range, and a size that would change nothing.
			var resizeBlockReason = GetPartitionResizeProtectionReason(partition);
			if (resizeBlockReason != null)
				return resizeBlockReason;

			// If GetSupportedSize fails or throws, both bounds are null and its status text
			// becomes the refusal message.
			var supportedSize = ReadSupportedPartitionSize(partition);
			if (!supportedSize.SizeMinBytes.HasValue || !supportedSize.SizeMaxBytes.HasValue)
				return $"Windows did not report a supported resize range: {supportedSize.Status}";

			// Bounds are inclusive: with SizeMin 1 GiB and SizeMax 10 GiB, a target of exactly 10
			// GiB passes and 10 GiB plus one byte is refused.
			if (targetSizeBytes < supportedSize.SizeMinBytes.Value || targetSizeBytes > supportedSize.SizeMaxBytes.Value)
				return $"Target size must be between {FormatBytes(supportedSize.SizeMinBytes.Value)} and {FormatBytes(supportedSize.SizeMaxBytes.Value)}.";

			// Compared after the range check, so a target equal to the current size returns this
			// refusal instead of calling Resize.
			var currentSize = ToUInt64(partition["Size"]);
			if (targetSizeBytes == currentSize)
				return "Target size is already the current partition size.";

			using var parameters = partition.GetMethodParameters("Resize");
			parameters["Size"] = targetSizeBytes;
			return (object)InvokeWithParameters(partition, "Resize", parameters) ?? "";
		}, $"Target size: {FormatBytes(targetSizeBytes)}");
	}

	public PartitionManagerActionResult DeletePartition(uint diskNumber, uint partitionNumber)
	{
		// Looks up the partition directly instead of using InvokePartitionMethod, so size, drive
		// letter and status are read before the partition stops existing. The result reports these
		// pre-delete values, and the object is not re-read afterwards.
		using var searcher = new ManagementObjectSearcher(StorageNamespace, $"SELECT * FROM MSFT_Partition WHERE DiskNumber = {diskNumber} AND PartitionNumber = {partitionNumber}");
		using var managementObjects = searcher.Get();
		foreach (ManagementObject partition in managementObjects)
		{
			using (partition)
			{
				var operationalStatus = FormatPartitionOperationalStatus(partition["OperationalStatus"]);
				var isOffline = ToBool(partition["IsOffline"]);
				var isReadOnly = ToBool(partition["IsReadOnly"]);
				// Built before deletion, e.g. "Deleted size: 500 MiB; Drive letter: F:", because
				// the partition cannot be read afterwards.
				var detail = $"Deleted size: {FormatBytes(ToUInt64(partition["Size"]))}; Drive letter: {FormatPartitionDriveLetter(partition["DriveLetter"])}";
				var blockReason = GetPartitionDeleteProtectionReason(partition);
				if (blockReason != null)
				{
					// A guard refusal uses code 40001 with the guard message, matching the invoke
					// helpers.
					return new PartitionManagerActionResult(
						false,
						diskNumber,
						partitionNumber,
						"Delete partition",
						40001,
						blockReason,
						operationalStatus,
						isOffline,
						isReadOnly,
						detail,
						"");
				}

				// DeleteObject is called with no input parameters; its ReturnValue decides success
				// and picks the message from GetReturnCodeMessage.
				using var result = partition.InvokeMethod("DeleteObject", null, null);
				var returnCode = ToUInt32(result?["ReturnValue"]);
				var extendedStatus = FormatExtendedStatus(result?["ExtendedStatus"]);
				return new PartitionManagerActionResult(
					returnCode == 0,
					diskNumber,
					partitionNumber,
					"Delete partition",
					returnCode,
					GetReturnCodeMessage(returnCode),
					operationalStatus,
					isOffline,
					isReadOnly,
					detail,
					extendedStatus);
			}
		}

		// Reached only when the query matched no partition; 404 has no entry in the provider code
		// table.
		return new PartitionManagerActionResult(false, diskNumber, partitionNumber, "Delete partition", 404, "Partition was not found.", "Unknown", null, null, "", "");
	}

	/// <summary>
	/// The label and drive letter are trimmed and the file system is normalized before the checks,
	/// so " ntfs " is accepted as NTFS. Checks that need only the arguments run first, and each
	/// returns code 5 with its own message.
	/// </summary>
	public SimpleVolumeManagerActionResult CreateSimpleVolume(uint diskNumber, ulong offsetBytes, ulong sizeBytes, string fileSystem, string label, string driveLetter)
	{
		var cleanFileSystem = NormalizeFileSystem(fileSystem);
		var cleanLabel = (label ?? "").Trim();
		var cleanDriveLetter = (driveLetter ?? "").Trim();

		// Order decides the message: size is checked before the file system, so a 1 MiB request
		// with an unknown file system reports the size rule.
		if (sizeBytes < MinimumSimpleVolumeSizeBytes)
			return CreateInvalidSimpleVolumeResult(diskNumber, offsetBytes, sizeBytes, cleanFileSystem, cleanLabel, $"Simple volumes must be at least {FormatBytes(MinimumSimpleVolumeSizeBytes)}.");
		if (string.IsNullOrWhiteSpace(cleanFileSystem) || !SupportedFileSystems.Contains(cleanFileSystem))
			return CreateInvalidSimpleVolumeResult(diskNumber, offsetBytes, sizeBytes, cleanFileSystem, cleanLabel, "File system must be NTFS, exFAT, FAT32, or ReFS.");
		// FAT32 at 40 GiB is refused; exactly 32 GiB passes because the test is strictly greater.
		if (cleanFileSystem.Equals("FAT32", StringComparison.OrdinalIgnoreCase) && sizeBytes > Fat32WindowsFormatLimitBytes)
			return CreateInvalidSimpleVolumeResult(diskNumber, offsetBytes, sizeBytes, cleanFileSystem, cleanLabel, "Windows Disk Management does not format FAT32 volumes larger than 32 GiB.");
		// FAT32 and exFAT allow 11 characters and the others 32; this relies on cleanFileSystem
		// having the canonical spelling.
		var maxLabelLength = MaxVolumeLabelLength(cleanFileSystem);
		if (cleanLabel.Length > maxLabelLength)
			return CreateInvalidSimpleVolumeResult(diskNumber, offsetBytes, sizeBytes, cleanFileSystem, cleanLabel, $"Volume label cannot be longer than {maxLabelLength} characters.");

		string assignedAccessPath = null;
		// An empty or blank drive letter means the provider assigns the next free one.
		if (!string.IsNullOrWhiteSpace(cleanDriveLetter))
		{
			assignedAccessPath = NormalizeDriveAccessPath(cleanDriveLetter);
			if (assignedAccessPath == null)
				return CreateInvalidSimpleVolumeResult(diskNumber, offsetBytes, sizeBytes, cleanFileSystem, cleanLabel, "Drive letter must be A through Z.");
			// Checked before the disk lookup, against the letters of every partition on every
			// disk.
			if (IsDriveLetterInUse(assignedAccessPath[0].ToString()))
				return CreateInvalidSimpleVolumeResult(diskNumber, offsetBytes, sizeBytes, cleanFileSystem, cleanLabel, $"{assignedAccessPath} is already assigned to another volume.");
		}

		// Only the first disk matching the number is used; the loop body always returns.
		using var searcher = new ManagementObjectSearcher(StorageNamespace, $"SELECT * FROM MSFT_Disk WHERE Number = {diskNumber}");
		using var managementObjects = searcher.Get();
		foreach (ManagementObject disk in managementObjects)
		{
			using (disk)
			{
				// Re-reads the disk and its partitions now, so a range that was free when the
				// caller listed it but has since been used is refused.
				var blockReason = GetCreateVolumeBlockReason(disk, offsetBytes, sizeBytes);
				if (blockReason != null)
					return CreateInvalidSimpleVolumeResult(diskNumber, offsetBytes, sizeBytes, cleanFileSystem, cleanLabel, blockReason);

				using var parameters = disk.GetMethodParameters("CreatePartition");
				parameters["Size"] = sizeBytes;
				parameters["UseMaximumSize"] = false;
				parameters["Offset"] = offsetBytes;

				// Exactly one of AssignDriveLetter or DriveLetter is set. assignedAccessPath[0] is
				// the upper-case letter from NormalizeDriveAccessPath, passed as a single char.
				if (assignedAccessPath == null)
				{
					parameters["AssignDriveLetter"] = true;
				}
				else
				{
					parameters["DriveLetter"] = assignedAccessPath[0];
				}

				// Style 2 gets the basic data type GUID. Style 1 gets one type byte for FAT32 and
				// another for every other file system. GetCreateVolumeBlockReason has already
				// refused any other style.
				var partitionStyle = ToUInt16(disk["PartitionStyle"]);
				if (partitionStyle == 2)
				{
					parameters["GptType"] = BasicDataGptType;
				}
				else if (partitionStyle == 1)
				{
					parameters["MbrType"] = cleanFileSystem.Equals("FAT32", StringComparison.OrdinalIgnoreCase)
						? (ushort)0x0C
						: (ushort)0x07;
				}

				// The output is disposed when the method ends; its ReturnValue is the creation
				// code.
				using var createResult = InvokeWithParameters(disk, "CreatePartition", parameters);
				var createReturn = ToUInt32(createResult?["ReturnValue"]);
				var createExtended = FormatExtendedStatus(createResult?["ExtendedStatus"]);
				// A failed CreatePartition stops here, with no partition number and no format
				// code.
				if (createReturn != 0)
				{
					return new SimpleVolumeManagerActionResult(
						false,
						diskNumber,
						null,
						"Create simple volume",
						createReturn,
						null,
						GetReturnCodeMessage(createReturn),
						assignedAccessPath ?? "Next available",
						cleanLabel,
						cleanFileSystem,
						offsetBytes,
						sizeBytes,
						"Create partition failed.",
						createExtended);
				}

				// Polls up to 20 times, 250 ms apart (about 5 s of waiting), for a partition whose
				// Offset and Size both equal the request exactly. A partition reported with other
				// values is not matched.
				using var createdPartition = FindPartitionByRange(diskNumber, offsetBytes, sizeBytes);
				if (createdPartition == null)
				{
					return new SimpleVolumeManagerActionResult(
						false,
						diskNumber,
						null,
						"Create simple volume",
						createReturn,
						null,
						"Partition was created, but Windows did not report it back yet.",
						assignedAccessPath ?? "Next available",
						cleanLabel,
						cleanFileSystem,
						offsetBytes,
						sizeBytes,
						"Refresh the storage layout before trying another disk operation.",
						createExtended);
				}

				// The volume is polled for separately. From here on the partition number is known
				// and appears in every result.
				using var volume = FindAssociatedVolume(createdPartition);
				if (volume == null)
				{
					return new SimpleVolumeManagerActionResult(
						false,
						diskNumber,
						ToUInt32(createdPartition["PartitionNumber"]),
						"Create simple volume",
						createReturn,
						null,
						"Partition was created, but Windows did not expose the volume yet.",
						FormatCreatedDriveLetter(createdPartition, assignedAccessPath),
						cleanLabel,
						cleanFileSystem,
						offsetBytes,
						sizeBytes,
						"Refresh the storage layout before formatting manually.",
						createExtended);
				}

				// Quick format (Full=false) with Force set and RunAsJob false; only the
				// ReturnValue and ExtendedStatus of the output are read.
				using var formatParameters = volume.GetMethodParameters("Format");
				formatParameters["FileSystem"] = cleanFileSystem;
				formatParameters["FileSystemLabel"] = cleanLabel;
				formatParameters["Full"] = false;
				formatParameters["Force"] = true;
				formatParameters["RunAsJob"] = false;

				using var formatResult = InvokeWithParameters(volume, "Format", formatParameters);
				var formatReturn = ToUInt32(formatResult?["ReturnValue"]);
				var formatExtended = FormatExtendedStatus(formatResult?["ExtendedStatus"]);
				// Re-reads the volume; a failure is ignored, and the result below takes nothing
				// from the volume object.
				try { volume.Get(); } catch { }

				// Overall success depends on the format alone, because creation already returned 0
				// to reach this point. The extended status text merges both calls.
				var formatOk = formatReturn == 0;
				return new SimpleVolumeManagerActionResult(
					formatOk,
					diskNumber,
					ToUInt32(createdPartition["PartitionNumber"]),
					"Create simple volume",
					createReturn,
					formatReturn,
					formatOk ? "Success" : $"Partition was created, but format failed: {GetReturnCodeMessage(formatReturn)}",
					FormatCreatedDriveLetter(createdPartition, assignedAccessPath),
					cleanLabel,
					cleanFileSystem,
					offsetBytes,
					sizeBytes,
					formatOk ? "Partition created and formatted." : "The partition exists and may need manual formatting.",
					JoinExtendedStatus(createExtended, formatExtended));
			}
		}

		// Reached only when no MSFT_Disk had the given number; reported with code 5, like argument
		// errors.
		return CreateInvalidSimpleVolumeResult(diskNumber, offsetBytes, sizeBytes, cleanFileSystem, cleanLabel, "Disk was not found.");
	}

	public VolumeManagerActionResult SetVolumeLabel(string volumePath, string label)
	{
		// volumePath is the MSFT_Volume Path string that InvokeVolumeMethod matches
		// case-insensitively.
		if (string.IsNullOrWhiteSpace(volumePath))
			return CreateInvalidVolumeResult(volumePath, "Set volume label", "Volume path was not reported by Windows.");

		var cleanLabel = (label ?? "").Trim();
		// The 32-character limit applies here whatever the file system is. An empty label is
		// allowed and is sent as an empty string.
		if (cleanLabel.Length > 32)
			return CreateInvalidVolumeResult(volumePath, "Set volume label", "Volume label cannot be longer than 32 characters.");

		return InvokeVolumeMethod(volumePath, "Set volume label", volume =>
		{
			using var parameters = volume.GetMethodParameters("SetFileSystemLabel");
			parameters["FileSystemLabel"] = cleanLabel;
			return (object)InvokeWithParameters(volume, "SetFileSystemLabel", parameters) ?? "";
		}, string.IsNullOrWhiteSpace(cleanLabel) ? "New label: <empty>" : $"New label: {cleanLabel}");
	}

	public VolumeManagerActionResult FormatVolume(string volumePath, string fileSystem, string label, bool quickFormat)
	{
		if (string.IsNullOrWhiteSpace(volumePath))
			return CreateInvalidVolumeResult(volumePath, "Format volume", "Volume path was not reported by Windows.");

		// The file system and label length are checked before the lookup. The FAT32 size check
		// waits for the callback because it needs the volume's own Size.
		var cleanFileSystem = NormalizeFileSystem(fileSystem);
		if (string.IsNullOrWhiteSpace(cleanFileSystem) || !SupportedFileSystems.Contains(cleanFileSystem))
			return CreateInvalidVolumeResult(volumePath, "Format volume", "File system must be NTFS, exFAT, FAT32, or ReFS.");

		var cleanLabel = (label ?? "").Trim();
		var maxLabelLength = MaxVolumeLabelLength(cleanFileSystem);
		if (cleanLabel.Length > maxLabelLength)
			return CreateInvalidVolumeResult(volumePath, "Format volume", $"Volume label cannot be longer than {maxLabelLength} characters.");

		return InvokeVolumeMethod(volumePath, "Format volume", volume =>
		{
			// Refuses if any partition behind the volume is boot, system, offline or read-only.
			var blockReason = GetVolumeFormatProtectionReason(volume);
			if (blockReason != null)
				return blockReason;

			// FAT32 on a 64 GiB volume is refused here, before Format is called.
			if (cleanFileSystem.Equals("FAT32", StringComparison.OrdinalIgnoreCase) && ToUInt64(volume["Size"]) > Fat32WindowsFormatLimitBytes)
				return "Windows Disk Management does not format FAT32 volumes larger than 32 GiB.";

			using var parameters = volume.GetMethodParameters("Format");
			parameters["FileSystem"] = cleanFileSystem;
			parameters["FileSystemLabel"] = cleanLabel;
			// quickFormat true sends Full=false, so passing false asks for a full format.
			parameters["Full"] = !quickFormat;
			parameters["Force"] = true;
			parameters["RunAsJob"] = false;
			return (object)InvokeWithParameters(volume, "Format", parameters) ?? "";
		}, $"File system: {cleanFileSystem}; Label: {(string.IsNullOrWhiteSpace(cleanLabel) ? "<empty>" : cleanLabel)}; Quick format: {(quickFormat ? "Yes" : "No")}");
	}

	/// <summary>
	/// Prefers the letter the partition actually reports, e.g. 'g' gives "G:". Otherwise it falls
	/// back to the requested path, or to "Next available" when none was requested.
	/// </summary>
	private static string FormatCreatedDriveLetter(ManagementObject partition, string requestedAccessPath)
	{
		var partitionDriveLetter = (partition["DriveLetter"]?.ToString() ?? "").Replace("\0", "").Trim();
		if (!string.IsNullOrWhiteSpace(partitionDriveLetter))
			return partitionDriveLetter.ToUpperInvariant() + ":";

		return requestedAccessPath ?? "Next available";
	}

	/// <summary>
	/// Accepts forms like "d", "d:" or "D:\" by trimming NULs, spaces, colons and slashes from the
	/// end. It returns the upper-case letter followed by ":\", or null when what remains is not one
	/// character that char.IsLetter accepts; "CD" and "1" both give null.
	/// </summary>
	private static string NormalizeDriveAccessPath(string driveLetter)
	{
		var cleanLetter = (driveLetter ?? "").Replace("\0", "").Trim().TrimEnd(':', '\\', '/');
		if (cleanLetter.Length != 1 || !char.IsLetter(cleanLetter[0]))
			return null;

		return char.ToUpperInvariant(cleanLetter[0]) + @":\";
	}

	/// <summary>
	/// Shows a missing or blank letter as "-" and otherwise appends a colon, e.g. 'f' becomes "F:".
	/// </summary>
	private static string FormatPartitionDriveLetter(object value)
	{
		var text = (value?.ToString() ?? "").Replace("\0", "").Trim();
		return string.IsNullOrWhiteSpace(text) ? "-" : text.ToUpperInvariant() + ":";
	}

	/// <summary>
	/// Maps any casing of the four supported names to their canonical spelling, e.g. "exfat" to
	/// "exFAT". Other text is returned trimmed so the caller can reject it.
	/// </summary>
	private static string NormalizeFileSystem(string fileSystem)
	{
		var text = (fileSystem ?? "").Trim();
		return text.ToUpperInvariant() switch
		{
			"NTFS" => "NTFS",
			"EXFAT" => "exFAT",
			"FAT32" => "FAT32",
			"REFS" => "ReFS",
			_ => text
		};
	}

	/// <summary>
	/// The match is exact and case-sensitive, so callers pass the output of NormalizeFileSystem.
	/// </summary>
	private static int MaxVolumeLabelLength(string fileSystem)
	{
		return fileSystem is "FAT32" or "exFAT" ? 11 : 32;
	}

	/// <summary>
	/// 1 and 2 are the styles FormatPartitionStyleName names MBR and GPT. 0 is the RAW style, which
	/// the initialize and convert guards check separately.
	/// </summary>
	private static bool IsSupportedPartitionStyle(ushort partitionStyle)
	{
		return partitionStyle is 1 or 2;
	}

	private static string FormatPartitionStyleName(ushort partitionStyle)
	{
		return partitionStyle switch
		{
			1 => "MBR",
			2 => "GPT",
			_ => $"Unknown ({partitionStyle})"
		};
	}

	/// <summary>
	/// Saturating addition for range ends. With offset ulong.MaxValue - 10 and size 20 the sum
	/// would wrap, so ulong.MaxValue is returned and overlap checks treat the range as running to
	/// the end.
	/// </summary>
	private static ulong AddAndClamp(ulong offset, ulong size)
	{
		return size > ulong.MaxValue - offset ? ulong.MaxValue : offset + size;
	}

	/// <summary>
	/// Returns the non-blank side alone when the other is blank; otherwise both, separated by a
	/// newline.
	/// </summary>
	private static string JoinExtendedStatus(string first, string second)
	{
		if (string.IsNullOrWhiteSpace(first))
			return second;

		if (string.IsNullOrWhiteSpace(second))
			return first;

		return first + Environment.NewLine + second;
	}

	/// <summary>
	/// ExtendedStatus arrives as an embedded object. Its non-null properties become "Name=Value"
	/// pairs joined by "; ", and any other input gives an empty string.
	/// </summary>
	private static string FormatExtendedStatus(object extendedStatus)
	{
		if (extendedStatus is not ManagementBaseObject status)
			return "";

		var parts = new List<string>();
		foreach (var property in status.Properties)
		{
			if (property.Value == null)
				continue;

			parts.Add($"{property.Name}={FormatValue(property.Value)}");
		}

		return string.Join("; ", parts);
	}

	/// <summary>
	/// Divides by 1024 until the value is below 1024 or the unit is TiB, then prints up to two
	/// decimals: 1536 gives "1.5 KiB" and 16,777,216 gives "16 MiB".
	/// </summary>
	private static string FormatBytes(ulong bytes)
	{
		string[] units = ["B", "KiB", "MiB", "GiB", "TiB"];
		double value = bytes;
		var unitIndex = 0;
		while (value >= 1024 && unitIndex < units.Length - 1)
		{
			value /= 1024;
			unitIndex++;
		}

		return $"{value:0.##} {units[unitIndex]}";
	}

	/// <summary>
	/// Arrays are flattened to comma-separated items, so an array property does not print as its
	/// type name.
	/// </summary>
	private static string FormatValue(object value)
	{
		if (value is Array values && value is not string)
			return string.Join(", ", values.Cast<object>());

		return value.ToString() ?? "";
	}

	/// <summary>
	/// Maps storage method return codes to text. Codes not listed produce "Storage method returned
	/// code N", so the number stays visible.
	/// </summary>
	private static string GetReturnCodeMessage(uint code)
	{
		return code switch
		{
			0 => "Success",
			1 => "Not supported",
			2 => "Unspecified error",
			3 => "Timeout",
			4 => "Failed",
			5 => "Invalid parameter",
			6 => "Disk is in use",
			4097 => "Size not supported",
			40000 => "Not enough free space",
			40001 => "Access denied",
			40002 => "Not enough resources",
			40003 => "Storage provider cache is out of date",
			40004 => "Storage provider failure",
			40005 => "Invalid size parameters",
			41000 => "Disk is not initialized",
			41002 => "Disk is read-only",
			41003 => "Disk is offline",
			41004 => "Disk partition limit reached",
			41005 => "Invalid partition alignment",
			41006 => "Invalid parameter for this partition type",
			41010 => "Invalid partition type",
			41011 => "Only the first 2 TiB are usable on MBR disks",
			41012 => "Invalid offset",
			41015 => "No media in the device",
			41016 => "Invalid offset",
			41017 => "Invalid partition layout",
			41018 => "Disk is managed by failover clustering",
			42002 => "Access path is already in use",
			42004 => "Cannot assign access paths to hidden partitions",
			42007 => "Access path is not valid",
			_ => $"Storage method returned code {code}"
		};
	}

	/// <summary>
	/// Numbers outside 0 to 2 are shown as "Unknown (n)".
	/// </summary>
	private static string FormatHealthStatus(ushort status)
	{
		return status switch
		{
			0 => "Healthy",
			1 => "Warning",
			2 => "Unhealthy",
			_ => $"Unknown ({status})"
		};
	}

	/// <summary>
	/// OperationalStatus may arrive as an array of codes or as one value. An array like {2, 0xD010}
	/// becomes "OK, Online", and a null becomes "Unknown" through code 0.
	/// </summary>
	private static string FormatDiskOperationalStatus(object value)
	{
		if (value is ushort[] values)
			return string.Join(", ", values.Select(FormatCommonOperationalStatus));

		return FormatCommonOperationalStatus(ToUInt16(value));
	}

	/// <summary>
	/// Same mapping as for disks, applied to a partition's OperationalStatus.
	/// </summary>
	private static string FormatPartitionOperationalStatus(object value)
	{
		if (value is ushort[] values)
			return string.Join(", ", values.Select(FormatCommonOperationalStatus));

		return FormatCommonOperationalStatus(ToUInt16(value));
	}

	/// <summary>
	/// Same mapping again, for a volume's OperationalStatus.
	/// </summary>
	private static string FormatVolumeOperationalStatus(object value)
	{
		if (value is ushort[] values)
			return string.Join(", ", values.Select(FormatCommonOperationalStatus));

		return FormatCommonOperationalStatus(ToUInt16(value));
	}

	/// <summary>
	/// Shared code table for disk, partition and volume status; unlisted values keep their number
	/// in "Unknown (n)".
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
			0xD010 => "Online",
			0xD013 => "Offline",
			_ => $"Unknown ({status})"
		};
	}

	/// <summary>
	/// Null becomes 0. Other values go through Convert, which throws if the value cannot be
	/// converted or is out of range.
	/// </summary>
	private static ushort ToUInt16(object value)
	{
		return value == null ? (ushort)0 : Convert.ToUInt16(value);
	}

	private static uint ToUInt32(object value)
	{
		return value == null ? 0 : Convert.ToUInt32(value);
	}

	private static ulong ToUInt64(object value)
	{
		return value == null ? 0 : Convert.ToUInt64(value);
	}

	/// <summary>
	/// Keeps null distinct from 0, so ReadSupportedPartitionSize can tell a missing bound from a
	/// zero one.
	/// </summary>
	private static ulong? ToNullableUInt64(object value)
	{
		return value == null ? null : Convert.ToUInt64(value);
	}

	/// <summary>
	/// Returns null for a missing property, which the == true checks throughout treat as not set.
	/// </summary>
	private static bool? ToBool(object value)
	{
		return value == null ? null : Convert.ToBoolean(value);
	}

	/// <summary>
	/// A disk counts as protected when IsBoot or IsSystem is true; a null flag does not protect.
	/// </summary>
	private static bool IsProtectedDisk(ManagementObject disk)
	{
		return ToBool(disk["IsBoot"]) == true || ToBool(disk["IsSystem"]) == true;
	}

	/// <summary>
	/// The common availability checks run first, so a RAW disk that is offline reports the offline
	/// reason.
	/// </summary>
	private static string GetInitializeDiskBlockReason(ManagementObject disk)
	{
		var unavailableReason = GetDiskUnavailableForLayoutChangeReason(disk);
		if (unavailableReason != null)
			return unavailableReason;

		var partitionStyle = ToUInt16(disk["PartitionStyle"]);
		// 0 is the RAW style. An MBR or GPT disk is refused here even if empty, because that case
		// is handled by ConvertPartitionStyle.
		if (partitionStyle != 0)
			return "Only RAW/uninitialized disks can be initialized.";

		var numberOfPartitions = ToUInt32(disk["NumberOfPartitions"]);
		if (numberOfPartitions != 0)
			return "Disks with existing partitions cannot be initialized.";

		return null;
	}

	private static string GetConvertDiskBlockReason(ManagementObject disk, ushort targetPartitionStyle)
	{
		var unavailableReason = GetDiskUnavailableForLayoutChangeReason(disk);
		if (unavailableReason != null)
			return unavailableReason;

		var partitionStyle = ToUInt16(disk["PartitionStyle"]);
		if (partitionStyle == 0)
			return "RAW/uninitialized disks must be initialized, not converted.";

		if (partitionStyle == targetPartitionStyle)
			return $"Disk is already {FormatPartitionStyleName(targetPartitionStyle)}.";

		var numberOfPartitions = ToUInt32(disk["NumberOfPartitions"]);
		var allocatedSize = ToUInt64(disk["AllocatedSize"]);
		// Both the partition count and the allocated size must be zero; allocated space without
		// any partition still blocks conversion.
		if (numberOfPartitions != 0 || allocatedSize != 0)
			return "Only empty disks can be converted between MBR and GPT.";

		return null;
	}

	/// <summary>
	/// Used by both initialize and convert. The checks run in order: media present (size above 0),
	/// not boot or system, online, writable. The first failing check gives the message.
	/// </summary>
	private static string GetDiskUnavailableForLayoutChangeReason(ManagementObject disk)
	{
		var size = ToUInt64(disk["Size"]);
		// The formatted status text is searched for "No Media", so this check depends on the
		// wording FormatCommonOperationalStatus produces.
		var operationalStatus = FormatDiskOperationalStatus(disk["OperationalStatus"]);
		if (size == 0 || operationalStatus.Contains("No Media", StringComparison.OrdinalIgnoreCase))
			return "No media is available in this disk device.";

		if (IsProtectedDisk(disk))
			return "Boot/system disks cannot have their partition style changed from SysDiag.";

		if (ToBool(disk["IsOffline"]) == true)
			return "Offline disks must be online before changing the partition layout.";

		if (ToBool(disk["IsReadOnly"]) == true)
			return "Read-only disks cannot change partition layout.";

		return null;
	}

	/// <summary>
	/// Guard for drive-letter changes only; offline partitions are not refused here.
	/// </summary>
	private static string GetPartitionProtectionReason(ManagementObject partition)
	{
		if (ToBool(partition["IsBoot"]) == true || ToBool(partition["IsSystem"]) == true)
			return "Boot/system partitions cannot have drive letters changed from SysDiag.";

		if (ToBool(partition["IsReadOnly"]) == true)
			return "Read-only partitions cannot have drive letters changed.";

		return null;
	}

	/// <summary>
	/// Resize allows boot and system partitions; only offline or read-only state blocks it.
	/// </summary>
	private static string GetPartitionResizeProtectionReason(ManagementObject partition)
	{
		if (ToBool(partition["IsOffline"]) == true)
			return "Offline partitions cannot be resized.";

		if (ToBool(partition["IsReadOnly"]) == true)
			return "Read-only partitions cannot be resized.";

		return null;
	}

	private static string GetPartitionDeleteProtectionReason(ManagementObject partition)
	{
		if (ToBool(partition["IsBoot"]) == true || ToBool(partition["IsSystem"]) == true)
			return "Boot/system partitions cannot be deleted from SysDiag.";

		if (ToBool(partition["IsOffline"]) == true)
			return "Offline partitions cannot be deleted.";

		if (ToBool(partition["IsReadOnly"]) == true)
			return "Read-only partitions cannot be deleted.";

		return null;
	}

	/// <summary>
	/// Each partition from FindVolumePartitions is disposed as it is checked, and the first flagged
	/// partition decides the message.
	/// </summary>
	private static string GetVolumeFormatProtectionReason(ManagementObject volume)
	{
		foreach (ManagementObject partition in FindVolumePartitions(volume))
		{
			using (partition)
			{
				if (ToBool(partition["IsBoot"]) == true || ToBool(partition["IsSystem"]) == true)
					return "Boot/system volumes cannot be formatted from SysDiag.";

				if (ToBool(partition["IsOffline"]) == true)
					return "Offline volumes cannot be formatted.";

				if (ToBool(partition["IsReadOnly"]) == true)
					return "Read-only volumes cannot be formatted.";
			}
		}

		return null;
	}

	/// <summary>
	/// Checked in order: online, writable, MBR or GPT style, range inside the disk, and range still
	/// unallocated.
	/// </summary>
	private static string GetCreateVolumeBlockReason(ManagementObject disk, ulong offsetBytes, ulong sizeBytes)
	{
		if (ToBool(disk["IsOffline"]) == true)
			return "Offline disks cannot create new volumes.";

		if (ToBool(disk["IsReadOnly"]) == true)
			return "Read-only disks cannot create new volumes.";

		var partitionStyle = ToUInt16(disk["PartitionStyle"]);
		if (partitionStyle != 1 && partitionStyle != 2)
			return "Disk must be initialized as MBR or GPT before creating a volume.";

		var diskSize = ToUInt64(disk["Size"]);
		// Written without adding offset and size, so it cannot overflow. With a 1000-byte disk,
		// offset 900 and size 200, 200 > 1000 - 900 is true, so the request is refused.
		if (offsetBytes >= diskSize || sizeBytes > diskSize - offsetBytes)
			return "Requested volume range is outside the disk size.";

		// Uses the disk's own Number property for the partition query.
		if (!IsRangeUnallocated(ToUInt32(disk["Number"]), offsetBytes, sizeBytes))
			return "The selected range is no longer unallocated. Refresh the storage layout.";

		return null;
	}

	/// <summary>
	/// Adapts a method that takes no parameters, plus an optional guard, to the general overload. A
	/// non-null guard string becomes the refusal; otherwise the method named by methodName is
	/// invoked without input, and the same name serves as the operation name in the result.
	/// </summary>
	private static DiskManagerActionResult InvokeDiskMethod(uint diskNumber, string methodName, Func<ManagementObject, string> guard = null)
	{
		return InvokeDiskMethod(diskNumber, methodName, disk =>
		{
			var guardResult = guard?.Invoke(disk);
			if (guardResult != null)
				return guardResult;

			return (object)InvokeWithParameters(disk, methodName, null) ?? "";
		});
	}

	/// <summary>
	/// Runs the callback on the first disk matching the number. A string result, even an empty one,
	/// is reported as a refusal with code 40001 and that string as the message. Any other result is
	/// read as a method output whose ReturnValue decides success.
	/// </summary>
	private static DiskManagerActionResult InvokeDiskMethod(uint diskNumber, string operationName, Func<ManagementObject, object> invoke)
	{
		using var searcher = new ManagementObjectSearcher(StorageNamespace, $"SELECT * FROM MSFT_Disk WHERE Number = {diskNumber}");
		using var managementObjects = searcher.Get();
		foreach (ManagementObject disk in managementObjects)
		{
			using (disk)
			{
				var invokeResult = invoke(disk);
				if (invokeResult is string guardMessage)
					return CreateResult(diskNumber, operationName, 40001, guardMessage, disk, "");

				// The callback's output is owned here and disposed when the block ends.
				using var result = invokeResult as ManagementBaseObject;
				var returnCode = ToUInt32(result?["ReturnValue"]);
				var extendedStatus = FormatExtendedStatus(result?["ExtendedStatus"]);
				// Re-reads the disk so CreateResult reports the status after the change; if the
				// refresh throws, the values read by the query are reported instead.
				try { disk.Get(); } catch { }

				return CreateResult(diskNumber, operationName, returnCode, GetReturnCodeMessage(returnCode), disk, extendedStatus);
			}
		}

		// No disk matched, so the status fields are "Unknown" and the flags are null.
		return new DiskManagerActionResult(false, diskNumber, operationName, 404, "Disk was not found.", "Unknown", "Unknown", null, null, "");
	}

	/// <summary>
	/// Same flow as the disk helper, for one partition picked by disk and partition number.
	/// accessPath is carried into the result unchanged, on refusal and success alike.
	/// </summary>
	private static PartitionManagerActionResult InvokePartitionMethod(uint diskNumber, uint partitionNumber, string operationName, Func<ManagementObject, object> invoke, string accessPath = "")
	{
		using var searcher = new ManagementObjectSearcher(StorageNamespace, $"SELECT * FROM MSFT_Partition WHERE DiskNumber = {diskNumber} AND PartitionNumber = {partitionNumber}");
		using var managementObjects = searcher.Get();
		foreach (ManagementObject partition in managementObjects)
		{
			using (partition)
			{
				var invokeResult = invoke(partition);
				if (invokeResult is string guardMessage)
					return CreatePartitionResult(diskNumber, partitionNumber, operationName, 40001, guardMessage, partition, accessPath, "");

				using var result = invokeResult as ManagementBaseObject;
				var returnCode = ToUInt32(result?["ReturnValue"]);
				var extendedStatus = FormatExtendedStatus(result?["ExtendedStatus"]);
				// Refreshes the partition before its status is reported; failures leave the
				// queried values in place.
				try { partition.Get(); } catch { }

				return CreatePartitionResult(diskNumber, partitionNumber, operationName, returnCode, GetReturnCodeMessage(returnCode), partition, accessPath, extendedStatus);
			}
		}

		return new PartitionManagerActionResult(false, diskNumber, partitionNumber, operationName, 404, "Partition was not found.", "Unknown", null, null, accessPath, "");
	}

	/// <summary>
	/// Lists every MSFT_Volume and compares Path in code, case-insensitively, so the path text is
	/// never placed inside the WQL query. The first match is used.
	/// </summary>
	private static VolumeManagerActionResult InvokeVolumeMethod(string volumePath, string operationName, Func<ManagementObject, object> invoke, string detail = "")
	{
		using var searcher = new ManagementObjectSearcher(StorageNamespace, "SELECT * FROM MSFT_Volume");
		using var managementObjects = searcher.Get();
		foreach (ManagementObject volume in managementObjects)
		{
			using (volume)
			{
				var path = volume["Path"]?.ToString() ?? "";
				if (!string.Equals(path, volumePath, StringComparison.OrdinalIgnoreCase))
					continue;

				var invokeResult = invoke(volume);
				if (invokeResult is string guardMessage)
					return CreateVolumeResult(volumePath, operationName, 40001, guardMessage, volume, detail, "");

				using var result = invokeResult as ManagementBaseObject;
				var returnCode = ToUInt32(result?["ReturnValue"]);
				var extendedStatus = FormatExtendedStatus(result?["ExtendedStatus"]);
				// Re-reads the volume so the label, file system and status in the result reflect
				// the change; failures are ignored.
				try { volume.Get(); } catch { }

				return CreateVolumeResult(volumePath, operationName, returnCode, GetReturnCodeMessage(returnCode), volume, detail, extendedStatus);
			}
		}

		return new VolumeManagerActionResult(false, volumePath, operationName, 404, "Volume was not found.", "Unknown", "", "Unknown", "Unknown", detail, "");
	}

	/// <summary>
	/// Null parameters call a method that takes no input. The caller owns the returned output
	/// object.
	/// </summary>
	private static ManagementBaseObject InvokeWithParameters(ManagementObject target, string methodName, ManagementBaseObject parameters)
	{
		return target.InvokeMethod(methodName, parameters, null);
	}

	/// <summary>
	/// Success is exactly returnCode == 0, and the status fields come from the disk object as last
	/// read.
	/// </summary>
	private static DiskManagerActionResult CreateResult(uint diskNumber, string operationName, uint returnCode, string message, ManagementObject disk, string extendedStatus)
	{
		return new DiskManagerActionResult(
			returnCode == 0,
			diskNumber,
			operationName,
			returnCode,
			message,
			FormatDiskOperationalStatus(disk["OperationalStatus"]),
			FormatHealthStatus(ToUInt16(disk["HealthStatus"])),
			ToBool(disk["IsOffline"]),
			ToBool(disk["IsReadOnly"]),
			extendedStatus);
	}

	/// <summary>
	/// Code 5 is the "Invalid parameter" entry of GetReturnCodeMessage; here it marks argument
	/// errors found without WMI.
	/// </summary>
	private static DiskManagerActionResult CreateInvalidDiskResult(uint diskNumber, string operationName, string message)
	{
		return new DiskManagerActionResult(false, diskNumber, operationName, 5, message, "Unknown", "Unknown", null, null, "");
	}

	private static PartitionManagerActionResult CreatePartitionResult(uint diskNumber, uint partitionNumber, string operationName, uint returnCode, string message, ManagementObject partition, string accessPath, string extendedStatus)
	{
		return new PartitionManagerActionResult(
			returnCode == 0,
			diskNumber,
			partitionNumber,
			operationName,
			returnCode,
			message,
			FormatPartitionOperationalStatus(partition["OperationalStatus"]),
			ToBool(partition["IsOffline"]),
			ToBool(partition["IsReadOnly"]),
			accessPath,
			extendedStatus);
	}

	private static PartitionManagerActionResult CreateInvalidPartitionResult(uint diskNumber, uint partitionNumber, string operationName, string message)
	{
		return new PartitionManagerActionResult(false, diskNumber, partitionNumber, operationName, 5, message, "Unknown", null, null, "", "");
	}

	/// <summary>
	/// The drive letter is shown as "-" when blank, otherwise as the upper-case letter with a
	/// colon.
	/// </summary>
	private static VolumeManagerActionResult CreateVolumeResult(string volumePath, string operationName, uint returnCode, string message, ManagementObject volume, string detail, string extendedStatus)
	{
		var driveLetter = (volume["DriveLetter"]?.ToString() ?? "").Replace("\0", "").Trim();
		return new VolumeManagerActionResult(
			returnCode == 0,
			volumePath,
			operationName,
			returnCode,
			message,
			string.IsNullOrWhiteSpace(driveLetter) ? "-" : driveLetter.ToUpperInvariant() + ":",
			volume["FileSystemLabel"]?.ToString() ?? "",
			volume["FileSystem"]?.ToString() ?? "Unknown",
			FormatVolumeOperationalStatus(volume["OperationalStatus"]),
			detail,
			extendedStatus);
	}

	private static VolumeManagerActionResult CreateInvalidVolumeResult(string volumePath, string operationName, string message)
	{
		return new VolumeManagerActionResult(false, volumePath, operationName, 5, message, "Unknown", "", "Unknown", "Unknown", "", "");
	}

	/// <summary>
	/// The partition number and format code stay null because nothing was created.
	/// </summary>
	private static SimpleVolumeManagerActionResult CreateInvalidSimpleVolumeResult(uint diskNumber, ulong offsetBytes, ulong sizeBytes, string fileSystem, string label, string message)
	{
		return new SimpleVolumeManagerActionResult(false, diskNumber, null, "Create simple volume", 5, null, message, "Unknown", label, fileSystem, offsetBytes, sizeBytes, "", "");
	}

	/// <summary>
	/// Asks the provider for the partition's resize range. A nonzero code or an exception yields
	/// null bounds with the reason as Status. A successful call reports "Available" even if a bound
	/// is missing.
	/// </summary>
	private static SupportedPartitionSize ReadSupportedPartitionSize(ManagementObject partition)
	{
		try
		{
			using var result = partition.InvokeMethod("GetSupportedSize", null, null);
			var returnCode = ToUInt32(result?["ReturnValue"]);
			if (returnCode != 0)
				return new SupportedPartitionSize(null, null, $"Storage provider returned code {returnCode}");

			return new SupportedPartitionSize(
				ToNullableUInt64(result?["SizeMin"]),
				ToNullableUInt64(result?["SizeMax"]),
				"Available");
		}
		catch (Exception ex)
		{
			return new SupportedPartitionSize(null, null, ex.Message);
		}
	}

	/// <summary>
	/// Scans the DriveLetter of every partition on every disk. The argument is a bare letter such
	/// as "E", compared case-insensitively after NUL characters are removed.
	/// </summary>
	private static bool IsDriveLetterInUse(string driveLetter)
	{
		using var searcher = new ManagementObjectSearcher(StorageNamespace, "SELECT DriveLetter FROM MSFT_Partition");
		using var managementObjects = searcher.Get();
		foreach (ManagementObject partition in managementObjects)
		{
			using (partition)
			{
				var partitionDriveLetter = (partition["DriveLetter"]?.ToString() ?? "").Replace("\0", "").Trim();
				if (string.Equals(partitionDriveLetter, driveLetter, StringComparison.OrdinalIgnoreCase))
					return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Half-open overlap test: ranges [a, b) and [c, d) clash when a &lt; d and b &gt; c. A request
	/// at 200 of size 100 next to a partition at 100 of size 100 does not clash, because 200 &lt;
	/// 200 is false.
	/// </summary>
	private static bool IsRangeUnallocated(uint diskNumber, ulong offsetBytes, ulong sizeBytes)
	{
		var requestedEnd = AddAndClamp(offsetBytes, sizeBytes);
		using var searcher = new ManagementObjectSearcher(StorageNamespace, $"SELECT Offset, Size FROM MSFT_Partition WHERE DiskNumber = {diskNumber}");
		using var managementObjects = searcher.Get();
		foreach (ManagementObject partition in managementObjects)
		{
			using (partition)
			{
				var partitionStart = ToUInt64(partition["Offset"]);
				var partitionEnd = AddAndClamp(partitionStart, ToUInt64(partition["Size"]));
				if (offsetBytes < partitionEnd && requestedEnd > partitionStart)
					return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Runs a fresh query on each attempt. Non-matching objects are disposed, and the matching one
	/// is returned undisposed for the caller to own. Returns null after 20 attempts.
	/// </summary>
	private static ManagementObject FindPartitionByRange(uint diskNumber, ulong offsetBytes, ulong sizeBytes)
	{
		for (var attempt = 0; attempt < 20; attempt++)
		{
			using var searcher = new ManagementObjectSearcher(StorageNamespace, $"SELECT * FROM MSFT_Partition WHERE DiskNumber = {diskNumber}");
			using var managementObjects = searcher.Get();
			foreach (ManagementObject partition in managementObjects)
			{
				if (ToUInt64(partition["Offset"]) == offsetBytes &&
					ToUInt64(partition["Size"]) == sizeBytes)
				{
					return partition;
				}

				partition.Dispose();
			}

			// Also sleeps after the last attempt, before null is returned.
			Thread.Sleep(250);
		}

		return null;
	}

	private static ManagementObject FindAssociatedVolume(ManagementObject partition)
	{
		for (var attempt = 0; attempt < 20; attempt++)
		{
			// Doubled braces are literal, so the query reads ASSOCIATORS OF {relative path} over
			// the partition-to-volume association.
			var query = $"ASSOCIATORS OF {{{partition.Path.RelativePath}}} WHERE AssocClass=MSFT_PartitionToVolume ResultClass=MSFT_Volume";
			using var searcher = new ManagementObjectSearcher(StorageNamespace, query);
			using var managementObjects = searcher.Get();
			// Returns the first associated volume at once, leaving its disposal to the caller.
			foreach (ManagementObject volume in managementObjects)
				return volume;

			// Refreshes the partition before the next attempt; failures are ignored and polling
			// continues.
			try { partition.Get(); } catch { }
			Thread.Sleep(250);
		}

		return null;
	}

	/// <summary>
	/// Returns every partition associated with the volume; the caller must dispose each item.
	/// </summary>
	private static List<ManagementObject> FindVolumePartitions(ManagementObject volume)
	{
		var query = $"ASSOCIATORS OF {{{volume.Path.RelativePath}}} WHERE AssocClass=MSFT_PartitionToVolume ResultClass=MSFT_Partition";
		using var searcher = new ManagementObjectSearcher(StorageNamespace, query);
		using var managementObjects = searcher.Get();
		var partitions = new List<ManagementObject>();
		foreach (ManagementObject partition in managementObjects)
			partitions.Add(partition);

		return partitions;
	}

	/// <summary>
	/// Resize range from GetSupportedSize. Null bounds mean the range is unknown, and Status says
	/// why.
	/// </summary>
	private sealed record SupportedPartitionSize(ulong? SizeMinBytes, ulong? SizeMaxBytes, string Status);
}
