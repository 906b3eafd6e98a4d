/*
 * Enumerates Win32_PhysicalMemory rows into StickInfo entries and sums total capacity. Each entry
 * holds labelled display strings plus the raw type code and speeds that MemoryProfileInfo reads.
 * Any exception during enumeration discards every module collected so far and marks the total as
 * unknown.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Hardware
{
	/// <summary>
	/// Represents a <see cref="RamInfo"/> class which provide information ram memory of the computer.
	/// </summary>
	public class RamInfo
	{
		public List<StickInfo> RamModules { get; private set; } = new List<StickInfo>();
		public string Capacity { get; private set; } = "TotalCapacity: 0 GB";

		public RamInfo()
		{
			try
			{
				using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory");
				// Counts rows so Module numbers run 1, 2, 3… in WMI enumeration order, not by
				// physical slot.
				int ramCounter = 0;
				double totalMemoryCapacity = 0;

				foreach (ManagementObject obj in searcher.Get())
				{
					ramCounter++;
					var stick = new StickInfo();
					// A missing type becomes 0, which the switch names "Unknown".
					int memoryType = Convert.ToInt32(obj["SMBIOSMemoryType"] ?? 0);

					stick.Manufacturer = "Manufacturer: " + GetWmiText(obj["Manufacturer"]);
					stick.MemoryTypeCode = memoryType;
					stick.TypeName = memoryType switch
					{
						0 => "Unknown",
						1 => "Other",
						2 => "Unknown",
						3 => "DRAM",
						4 => "EDRAM",
						5 => "VRAM",
						6 => "SRAM",
						7 => "RAM",
						8 => "ROM",
						9 => "Flash",
						10 => "EEPROM",
						11 => "FEPROM",
						12 => "EPROM",
						13 => "CDRAM",
						14 => "3DRAM",
						15 => "SDRAM",
						16 => "SGRAM",
						17 => "RDRAM",
						18 => "DDR",
						19 => "DDR2",
						20 => "DDR2 FB-DIMM",
						21 => "Reserved",
						22 => "Reserved",
						23 => "Reserved",
						24 => "DDR3",
						25 => "FBD2",
						26 => "DDR4",
						27 => "LPDDR",
						28 => "LPDDR2",
						29 => "LPDDR3",
						30 => "LPDDR4",
						31 => "Logical non-volatile",
						32 => "HBM",
						33 => "HBM2",
						34 => "DDR5",
						35 => "LPDDR5",
						36 => "HBM3",
						37 => "MRDIMM",
						_ => $"Unknown ({memoryType})"
					};
					stick.Type = "Type: " + stick.TypeName;
					// Integer division truncates to whole GB: 8589934592 bytes gives 8, while a
					// 512 MiB module shows 0 GB.
					stick.Capacity = "Capacity: " + (Convert.ToInt64(obj["Capacity"]) / 1024 / 1024 / 1024) + " GB";
					stick.ReportedSpeed = Convert.ToInt32(obj["Speed"] ?? 0);
					// If ConfiguredClockSpeed is null the reported Speed is used, then 0. With no
					// configured value, both speeds match and MemoryProfileInfo sees no SMBIOS
					// overclock.
					stick.ConfiguredSpeed = Convert.ToInt32(obj["ConfiguredClockSpeed"] ?? obj["Speed"] ?? 0);
					stick.Speed = "Speed: " + stick.ConfiguredSpeed + " MT/s";
					stick.PartNumber = "Part Number: " + GetWmiText(obj["PartNumber"]);
					stick.serialnumber = "Serial Number: " + GetWmiText(obj["SerialNumber"]);
					stick.Module = "Module: " + ramCounter;
					stick.Slot = "Slot: " + GetWmiText(obj["DeviceLocator"]);

					RamModules.Add(stick);
					// Raw bytes are summed as a double so the total keeps fractions the per-stick
					// label drops.
					totalMemoryCapacity += Convert.ToInt64(obj["Capacity"]);
				}

				// An 8 GiB plus a 512 MiB module gives 8.5 GB here, printed with the current
				// culture's decimal separator.
				Capacity = "TotalCapacity: " + (totalMemoryCapacity / 1024 / 1024 / 1024) + " GB";
			}
			catch
			{
				// Clearing keeps a partly read set from reaching MemoryProfileInfo.
				RamModules.Clear();
				Capacity = "TotalCapacity: Unknown";
			}
		}

		private static string GetWmiText(object? value)
		{
			string? text = value?.ToString();
			return string.IsNullOrWhiteSpace(text) ? "Unknown" : text.Trim();
		}
	}

	/// <summary>
	/// Represents a <see cref="StickInfo"/> class which provide information about the each stick of memory ram of the computer.
	/// </summary>
	public class StickInfo
	{
		public string Module { get; set; } = "Module: Unknown";
		public string Slot { get; set; } = "Slot: Unknown";
		public string Manufacturer { get; set; } = "Manufacturer: Unknown";
		public string Type { get; set; } = "Type: Unknown";
		public string Capacity { get; set; } = "Capacity: Unknown";
		public string Speed { get; set; } = "Speed: Unknown";
		public string PartNumber { get; set; } = "Part Number: Unknown";
		public string serialnumber { get; set; } = "Serial Number: Unknown";
		/// <summary>
		/// Raw SMBIOS memory type code, used as the key into MemoryProfileInfo's JEDEC table.
		/// </summary>
		public int MemoryTypeCode { get; set; }
		/// <summary>
		/// Rated speed from WMI Speed, or 0 when unreported; MemoryProfileInfo ignores 0 values.
		/// </summary>
		public int ReportedSpeed { get; set; }
		/// <summary>
		/// Configured data rate in MT/s; MemoryProfileInfo takes the minimum positive value across
		/// modules.
		/// </summary>
		public int ConfiguredSpeed { get; set; }
		public string TypeName { get; set; } = "Unknown";
	}
}
