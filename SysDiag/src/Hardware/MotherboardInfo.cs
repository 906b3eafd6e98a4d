/*
 * Collects baseboard identity, BIOS version and date, and Secure Boot state through WMI and the
 * registry. This happens in three independent steps called in order from the constructor. Each
 * step swallows its own failures, so a failing step leaves only its own properties at their
 * labelled defaults. Values are stored with display labels already prefixed.
 */
using System;
using System.Management;
using Microsoft.Win32;

namespace Hardware
{
	/// <summary>
	/// Provides common identity and firmware-status details reported by the local PC.
	/// </summary>
	public class MotherboardInfo
	{
		public string Manufacturer { get; private set; } = "Manufacturer: Unknown";
		public string Model { get; private set; } = "Model: Unknown";
		public string Version { get; private set; } = "Version: Unknown";
		public string SerialNumber { get; private set; } = "Serial Number: Unknown";
		public string BiosVersion { get; private set; } = "BIOS Version: Unknown";
		public string BiosReleaseDate { get; private set; } = "BIOS Release Date: Unknown";
		public string SecureBoot { get; private set; } = "Unsupported/Unknown";

		public MotherboardInfo()
		{
			ReadBaseBoard();
			ReadBios();
			ReadSecureBoot();
		}

		private void ReadBaseBoard()
		{
			try
			{
				using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
				// There is no break, so if WMI returns several rows the last one's values win.
				foreach (ManagementObject obj in searcher.Get())
				{
					Manufacturer = "Manufacturer: " + GetWmiText(obj["Manufacturer"]);
					Model = "Model: " + GetWmiText(obj["Product"]);
					Version = "Version: " + GetWmiText(obj["Version"]);
					SerialNumber = "Serial Number: " + GetWmiText(obj["SerialNumber"]);
				}
			}
			catch
			{
			}
		}

		private void ReadBios()
		{
			try
			{
				using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS");
				foreach (ManagementObject obj in searcher.Get())
				{
					BiosVersion = "BIOS Version: " + GetWmiText(obj["SMBIOSBIOSVersion"]);
					BiosReleaseDate = "BIOS Release Date: " + FormatWmiDate(obj["ReleaseDate"]);
				}
			}
			catch
			{
			}
		}

		private void ReadSecureBoot()
		{
			try
			{
				var value = Microsoft.Win32.Registry.GetValue(
					@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\SecureBoot\State",
					"UEFISecureBootEnabled",
					null);

				// A DWORD of 1 gives "Enabled" and any other integer gives "Disabled". A missing
				// key or value, or a non-integer type, gives "Unsupported/Unknown".
				SecureBoot = value is int enabled ? enabled == 1 ? "Enabled" : "Disabled" : "Unsupported/Unknown";
			}
			catch
			{
				SecureBoot = "Unsupported/Unknown";
			}
		}

		/// <summary>
		/// Null, empty or whitespace values become "Unknown"; anything else is trimmed.
		/// </summary>
		private static string GetWmiText(object? value)
		{
			string? text = value?.ToString();
			return string.IsNullOrWhiteSpace(text) ? "Unknown" : text.Trim();
		}

		/// <summary>
		/// Converts the WMI CIM datetime text and formats it with the current culture. Text that
		/// cannot be parsed, or is literally "Unknown", yields "Unknown".
		/// </summary>
		private static string FormatWmiDate(object? value)
		{
			string rawDate = GetWmiText(value);
			if (rawDate == "Unknown")
				return rawDate;

			try
			{
				return ManagementDateTimeConverter.ToDateTime(rawDate).ToString();
			}
			catch
			{
				return "Unknown";
			}
		}
	}
}
