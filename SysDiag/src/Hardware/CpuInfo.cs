/*
 * Fills CPU identity, cache, SMT and virtualization properties from the Cpu library's general
 * information. If that read throws, it falls back to the WMI Win32_Processor query. It then reads
 * temperature and clock figures from the Cpu sensor classes. Any property whose source fails keeps
 * its "Unknown" or "No Sensor Found" default, or an empty frequency list.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Hardware
{
	/// <summary>
	/// Represents the <see cref="CpuInfo"/> class which provides information about the computer's CPU.
	/// </summary>
	public sealed class CpuInfo
	{
		#region CONSTRUCTOR/S

		/// <summary>
		/// Initializes a new instance of the <see cref="CpuInfo"/> class.
		/// </summary>
		public CpuInfo()
		{
			// Static details are read before live sensor values, and the two reads are
			// independent. A failing sensor read never undoes what the first call stored.
			ReadV2CpuInformation();
			ReadV2LiveInformation();
		}

		#endregion

		#region FIELDS/CONSTANTS

		public string Name { get; private set; } = "Unknown";
		public string Manufacturer { get; private set; } = "Unknown";
		public string Cores { get; private set; } = "Unknown";
		public string LogicalProcessors { get; private set; } = "Unknown";
		public string SMT { get; private set; } = "Unknown";
		public string Architecture { get; private set; } = "Unknown";
		public string Virtualization { get; private set; } = "Unknown";
		public string PartNumber { get; private set; } = "Unknown";
		public string L1Cache { get; private set; } = "Unknown";
		public string L2Cache { get; private set; } = "Unknown";
		public string L3Cache { get; private set; } = "Unknown";
		public string Temperature { get; private set; } = "No Sensor Found";
		public string AverageFrequency { get; private set; } = "No Sensor Found";
		public string BusSpeed { get; private set; } = "No Sensor Found";
		public IReadOnlyList<string> CoreFrequencies { get; private set; } = Array.Empty<string>();

		#endregion

		#region METHODS

		/// <summary>
		/// Read CPU information from iTin.Hardware.Specification
		/// </summary>
		private void ReadV2CpuInformation()
		{
			// Any exception falls through to the WMI path. Properties already assigned before the
			// throw stay set unless WMI overwrites them. WMI never assigns PartNumber or the cache
			// sizes, so those keep their pre-exception value or "Unknown".
			try
			{
				var general = new global::Cpu.CpuGeneralInformation();

				Name = general.Name;
				Manufacturer = general.Manufacturer;
				Cores = general.Cores;
				LogicalProcessors = general.NumberOfThreads;
				Architecture = general.Architecture;
				PartNumber = general.PartNumber;
				L1Cache = general.L1Cache;
				L2Cache = general.L2Cache;
				L3Cache = general.L3Cache;
				// SMT is derived from the two strings just read; for example, Cores "8" and
				// threads "16" give "Enabled".
				SMT = ResolveSmt(Cores, LogicalProcessors);
				// Virtualization still comes from WMI on this path, because the
				// general-information object is not asked for it.
				Virtualization = ReadVirtualizationFallback();
			}
			catch
			{
				ReadWmiCpuInformation();
			}
		}

		/// <summary>
		/// Read live CPU temperature and clocks from the Cpu sensor classes (the ones SysDiagSensorWorker reports)
		/// </summary>
		private void ReadV2LiveInformation()
		{
			// The empty catch leaves any value assigned before a failure in place. For example, if
			// the temperature is read and the frequency object then throws, Temperature stays set
			// while the clocks keep "No Sensor Found".
			try
			{
				// The temperature sensor is opened before GetCpuTemp is called and is disposed
				// when the try block ends.
				using var temperature = new global::Cpu.CpuTemperature();
				temperature.Open();
				Temperature = temperature.GetCpuTemp();

				using var frequency = new global::Cpu.CpuFrequency();
				AverageFrequency = frequency.AverageFrequency;
				BusSpeed = frequency.BusSpeed;
				CoreFrequencies = frequency.CoreFrequencies;
			}
			catch
			{
			}
		}

		private void ReadWmiCpuInformation()
		{
			try
			{
				using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
				// Only the first processor row is used because of the break; any further sockets
				// are ignored.
				foreach (ManagementObject obj in searcher.Get())
				{
					Name = obj["Name"]?.ToString() ?? "Unknown";
					Manufacturer = obj["Manufacturer"]?.ToString() ?? "Unknown";
					// Convert.ToInt32 turns a missing (null) value into 0, so an absent core count
					// becomes "0" and ResolveSmt then reports "Disabled".
					Cores = Convert.ToInt32(obj["NumberOfCores"]).ToString();
					LogicalProcessors = Convert.ToInt32(obj["NumberOfLogicalProcessors"]).ToString();
					Architecture = FormatArchitecture(Convert.ToInt32(obj["Architecture"]));
					Virtualization = Convert.ToBoolean(obj["VirtualizationFirmwareEnabled"]) ? "Enabled" : "Disabled";
					SMT = ResolveSmt(Cores, LogicalProcessors);
					break;
				}
			}
			catch
			{
				// Only Name is reset here; other properties keep whatever was assigned before the
				// exception.
				Name = "Unknown";
			}
		}

		/// <summary>
		/// Returns the flag from the first row. It gives "Unknown" when the query yields no rows or
		/// throws.
		/// </summary>
		private static string ReadVirtualizationFallback()
		{
			try
			{
				using var virtualizationSearcher = new ManagementObjectSearcher("SELECT VirtualizationFirmwareEnabled FROM Win32_Processor");
				foreach (var item in virtualizationSearcher.Get())
				{
					return Convert.ToBoolean(item["VirtualizationFirmwareEnabled"]) ? "Enabled" : "Disabled";
				}
			}
			catch
			{
				return "Unknown";
			}

			return "Unknown";
		}

		/// <summary>
		/// "4" and "8" give "Enabled", and "8" and "8" give "Disabled". Any non-numeric input such
		/// as "Unknown" also gives "Disabled", not an unknown state.
		/// </summary>
		private static string ResolveSmt(string cores, string logicalProcessors)
		{
			if (!int.TryParse(cores, out var coreCount) || !int.TryParse(logicalProcessors, out var threadCount))
				return "Disabled";

			return coreCount < threadCount ? "Enabled" : "Disabled";
		}

		/// <summary>
		/// Codes missing from the table, such as 4 or 12, map to "Unknown".
		/// </summary>
		private static string FormatArchitecture(int architecture) =>
			architecture switch
			{
				0 => "x86",
				1 => "MIPS",
				2 => "Alpha",
				3 => "PowerPC",
				5 => "ARM",
				6 => "Itanium-based systems",
				9 => "x64",
				_ => "Unknown"
			};

		#endregion
	}
}
