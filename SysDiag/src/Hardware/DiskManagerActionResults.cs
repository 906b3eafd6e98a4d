namespace Hardware;

public sealed class DiskManagerActionResult
{
	public bool Success { get; private set; }
	public uint DiskNumber { get; private set; }
	public string Operation { get; private set; }
	public uint ReturnCode { get; private set; }
	public string Message { get; private set; }
	public string OperationalStatus { get; private set; }
	public string Health { get; private set; }
	public bool? IsOffline { get; private set; }
	public bool? IsReadOnly { get; private set; }
	public string ExtendedStatus { get; private set; }

	public DiskManagerActionResult(
		bool success,
		uint diskNumber,
		string operation,
		uint returnCode,
		string message,
		string operationalStatus,
		string health,
		bool? isOffline,
		bool? isReadOnly,
		string extendedStatus)
	{
		Success = success;
		DiskNumber = diskNumber;
		Operation = operation;
		ReturnCode = returnCode;
		Message = message;
		OperationalStatus = operationalStatus;
		Health = health;
		IsOffline = isOffline;
		IsReadOnly = isReadOnly;
		ExtendedStatus = extendedStatus;
	}
}

public sealed class PartitionManagerActionResult
{
	public bool Success { get; init; }
	public uint DiskNumber { get; private set; }
	public uint PartitionNumber { get; private set; }
	public string Operation { get; private set; } = "";
	public uint ReturnCode { get; private set; }
	public string Message { get; init; } = "";
	public string OperationalStatus { get; private set; } = "Unknown";
	public bool? IsOffline { get; private set; }
	public bool? IsReadOnly { get; private set; }
	public string AccessPath { get; private set; } = "";
	public string ExtendedStatus { get; private set; } = "";

	public PartitionManagerActionResult()
	{
	}

	public PartitionManagerActionResult(
		bool success,
		uint diskNumber,
		uint partitionNumber,
		string operation,
		uint returnCode,
		string message,
		string operationalStatus,
		bool? isOffline,
		bool? isReadOnly,
		string accessPath,
		string extendedStatus)
	{
		Success = success;
		DiskNumber = diskNumber;
		PartitionNumber = partitionNumber;
		Operation = operation;
		ReturnCode = returnCode;
		Message = message;
		OperationalStatus = operationalStatus;
		IsOffline = isOffline;
		IsReadOnly = isReadOnly;
		AccessPath = accessPath;
		ExtendedStatus = extendedStatus;
	}
}

public sealed class SimpleVolumeManagerActionResult
{
	public bool Success { get; private set; }
	public uint DiskNumber { get; private set; }
	public uint? PartitionNumber { get; private set; }
	public string Operation { get; private set; }
	public uint CreateReturnCode { get; private set; }
	public uint? FormatReturnCode { get; private set; }
	public string Message { get; private set; }
	public string DriveLetter { get; private set; }
	public string Label { get; private set; }
	public string FileSystem { get; private set; }
	public ulong OffsetBytes { get; private set; }
	public ulong SizeBytes { get; private set; }
	public string Detail { get; private set; }
	public string ExtendedStatus { get; private set; }

	public SimpleVolumeManagerActionResult(
		bool success,
		uint diskNumber,
		uint? partitionNumber,
		string operation,
		uint createReturnCode,
		uint? formatReturnCode,
		string message,
		string driveLetter,
		string label,
		string fileSystem,
		ulong offsetBytes,
		ulong sizeBytes,
		string detail,
		string extendedStatus)
	{
		Success = success;
		DiskNumber = diskNumber;
		PartitionNumber = partitionNumber;
		Operation = operation;
		CreateReturnCode = createReturnCode;
		FormatReturnCode = formatReturnCode;
		Message = message;
		DriveLetter = driveLetter;
		Label = label;
		FileSystem = fileSystem;
		OffsetBytes = offsetBytes;
		SizeBytes = sizeBytes;
		Detail = detail;
		ExtendedStatus = extendedStatus;
	}
}

public sealed class VolumeManagerActionResult
{
	public bool Success { get; private set; }
	public string VolumePath { get; private set; }
	public string Operation { get; private set; }
	public uint ReturnCode { get; private set; }
	public string Message { get; private set; }
	public string DriveLetter { get; private set; }
	public string Label { get; private set; }
	public string FileSystem { get; private set; }
	public string OperationalStatus { get; private set; }
	public string Detail { get; private set; }
	public string ExtendedStatus { get; private set; }

	public VolumeManagerActionResult(
		bool success,
		string volumePath,
		string operation,
		uint returnCode,
		string message,
		string driveLetter,
		string label,
		string fileSystem,
		string operationalStatus,
		string detail,
		string extendedStatus)
	{
		Success = success;
		VolumePath = volumePath;
		Operation = operation;
		ReturnCode = returnCode;
		Message = message;
		DriveLetter = driveLetter;
		Label = label;
		FileSystem = fileSystem;
		OperationalStatus = operationalStatus;
		Detail = detail;
		ExtendedStatus = extendedStatus;
	}
}
