/*
 * Judges whether installed RAM runs at a firmware profile or tuned speed, using the StickInfo
 * speeds and type code. It takes the lowest positive configured speed across modules. It flags a
 * profile if any module's configured speed exceeds its reported speed, or if that speed is absent
 * from the JEDEC list for the first module's type. Otherwise it reports no profile at low
 * confidence. Each early return leaves the properties it does not set at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hardware
{
	/// <summary>
	/// Explains what Windows can prove about firmware memory profiles, without presenting indirect clues as definitive.
	/// </summary>
	public class MemoryProfileInfo
	{
		/// <summary>
		/// Keys are SMBIOS memory type codes as mapped in RamInfo (24 DDR3, 26 DDR4, 34 DDR5);
		/// values are standard data rates in MT/s.
		/// </summary>
		private static readonly Dictionary<int, HashSet<int>> JedecDataRates = new()
		{
			[24] = [800, 1066, 1333, 1600, 1866, 2133],
			[26] = [1600, 1866, 2133, 2400, 2666, 2933, 3200],
			[34] = [3200, 3600, 4000, 4400, 4800, 5200, 5600, 6000, 6400]
		};

		public bool ProfileLikelyActive { get; private set; }
		public int ConfiguredSpeed { get; private set; }
		public string Status { get; private set; } = "Cannot determine from Windows";
		public string Evidence { get; private set; } = "Windows did not report enough memory-speed data.";
		public string Confidence { get; private set; } = "Low confidence";
		public string MemoryType { get; private set; } = "Unknown";

		public MemoryProfileInfo(IEnumerable<StickInfo> modules)
		{
			ArgumentNullException.ThrowIfNull(modules);
			var installedModules = modules.ToList();

			if (installedModules.Count == 0)
			{
				Evidence = "No installed memory modules were reported.";
				return;
			}

			// Type and type code come from the first module only, so mixed kits are judged as that
			// type.
			var first = installedModules.First();
			MemoryType = first.TypeName;
			// Speeds of 3200, 3600 and 0 give 3200; if every module reports 0, DefaultIfEmpty
			// yields 0 and the next check exits.
			ConfiguredSpeed = installedModules.Select(module => module.ConfiguredSpeed).Where(speed => speed > 0).DefaultIfEmpty(0).Min();

			if (ConfiguredSpeed == 0)
			{
				Evidence = "The firmware did not report a configured memory data rate.";
				return;
			}

			// A module reporting 2133 while configured at 3200 makes this true; modules with no
			// reported speed are skipped.
			bool overclockedFromSmbios = installedModules.Any(module => module.ReportedSpeed > 0 && module.ConfiguredSpeed > module.ReportedSpeed);
			// A type code with no table counts as standard, so it can never trigger the non-JEDEC
			// path by itself.
			bool standardForGeneration = !JedecDataRates.TryGetValue(first.MemoryTypeCode, out var standardRates)
				|| standardRates.Contains(ConfiguredSpeed);

			if (overclockedFromSmbios || !standardForGeneration)
			{
				ProfileLikelyActive = true;
				Status = "Profile or tuning evidence found";
				// Only the SMBIOS clue gives "Medium confidence". A non-JEDEC rate, such as DDR4
				// at 3000, gives "High confidence".
				Confidence = standardForGeneration ? "Medium confidence" : "High confidence";
				Evidence = !standardForGeneration
					? $"{MemoryType} is configured at {ConfiguredSpeed} MT/s, which is not " +
					  "a standard JEDEC data rate for this memory generation. This is evidence for XMP, EXPO, DOCP, or manual tuning."
					: "The configured data rate exceeds the module speed reported through SMBIOS.";
				return;
			}

			Status = "No profile detected from Windows data";
			Confidence = "Low confidence";
			// Reaching here with a known type means the rate was in the table; an unknown type
			// gets the no-table wording instead.
			Evidence = (JedecDataRates.ContainsKey(first.MemoryTypeCode)
				? $"{MemoryType} is configured at {ConfiguredSpeed} MT/s, a standard JEDEC data rate. "
				: $"{MemoryType} is configured at {ConfiguredSpeed} MT/s; no JEDEC rate table is available for this memory type. ") +
				"A firmware profile can still be active with different timings or voltage, because Windows does not expose a reliable XMP, EXPO, or DOCP enabled flag on every system.";
		}
	}
}
