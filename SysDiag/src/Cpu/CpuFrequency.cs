/*
 * Reads CPU clock speeds from two hardware-monitoring libraries, LibreHardwareMonitor first and
 * OpenHardwareMonitor second, and formats them as whole-MHz strings. Each public getter follows
 * the same ladder: query Libre, then OpenHardware, then close and rebuild both monitor objects and
 * query each once more. Only after that does it use a last resort: an average-clock sensor for the
 * mean, a CPUID leaf for bus speed, or a "No Sensor Found" placeholder. Every Libre and
 * OpenHardware scanner lazily opens its monitor, refreshes each CPU device and filters Clock
 * sensors by name. Two flags track whether each monitor is open, and Open, the reset helpers and
 * Close keep them in step with the monitor objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hardware;
using System.Management;
using WindowsPower;
using HardwareType = LibreHardwareMonitor.Hardware.HardwareType;
using IHardware = LibreHardwareMonitor.Hardware.IHardware;
using ISensor = LibreHardwareMonitor.Hardware.ISensor;
using SensorType = LibreHardwareMonitor.Hardware.SensorType;

namespace Cpu
{
    /// <summary>
    /// Keeps both monitors open between reads so repeated queries reuse them; Dispose or Close
    /// releases them, and a later query simply reopens whatever is closed.
    /// </summary>
    public class CpuFrequency : System.IDisposable
    {
        // Open hardware monitors
        LibreHardwareMonitor.Hardware.Computer computer = new LibreHardwareMonitor.Hardware.Computer() { IsCpuEnabled = true };
        /// <summary>
        /// Opened lazily the first time a Libre query comes back empty; ResetOpenHardwareComputer
        /// replaces this instance with a fresh one.
        /// </summary>
        OpenHardwareMonitor.Hardware.Computer openComputer = new OpenHardwareMonitor.Hardware.Computer() { IsCpuEnabled = true };
        /// <summary>
        /// Each flag is true only after the matching Open call returned without throwing; the open
        /// helpers use it to avoid reopening, and Close and the reset helpers use it to decide
        /// whether Close must be called.
        /// </summary>
        private bool _isLibreOpen;
        private bool _isOpenHardwareOpen;

        // CPU ID 
        iTin.Hardware.Specification.CPUID _cpu = iTin.Hardware.Specification.CPUID.Instance;
        // Properties
        public string AverageFrequency { get { return GetCpuFrequency(); } }
        /// <summary>
        /// Every property read reruns its whole lookup ladder, which can include a monitor reset,
        /// so read a property once and keep the string when it is needed several times.
        /// </summary>
        public string BusSpeed { get { return GetCpuBusSpeed(); } }
        /// <summary>
        /// Returns a new list on each read, never an empty one: when nothing is found it holds the
        /// single entry "No Sensor Found".
        /// </summary>
        public List<string> CoreFrequencies { get { return GetCpuFrequencies(); } }

        // Methods
        public string GetCpuFrequency()
        {
            // Per-core readings are averaged before rounding, so the mean is not skewed by
            // rounding each core first.
            var coreFrequencyValues = GetLibreCoreFrequencyValues();
            if (coreFrequencyValues.Count == 0)
            {
                // Libre returned no core clocks, so the same question goes to OpenHardwareMonitor.
                coreFrequencyValues = GetOpenHardwareCoreFrequencyValues();
            }

            if (coreFrequencyValues.Count == 0)
            {
                // Both sources came back empty with their current monitor objects, so both are
                // closed, replaced with new instances and queried once more; the next query
                // reopens them.
                ResetComputers();
                coreFrequencyValues = GetLibreCoreFrequencyValues();
            }

            if (coreFrequencyValues.Count == 0)
            {
                coreFrequencyValues = GetOpenHardwareCoreFrequencyValues();
            }

            if (coreFrequencyValues.Count > 0)
            {
                // Sum then divide by the count: readings 3600, 3800 and 4000 sum to 11400 and give
                // 3800, returned as "3800 MHz". Values are already filtered to positive numbers,
                // and the Count check above keeps the division from being by zero.
                float cpuFrequency = 0f;

                foreach (float coreFrequency in coreFrequencyValues)
                {
                    cpuFrequency += coreFrequency;
                }

                return FormatFrequency(cpuFrequency / coreFrequencyValues.Count);
            }

            // Last fallback for systems that only expose a package/average clock.
            string cpuFrequencyString = GetLibreAverageFrequency();
            // Reached only when no per-core sensor was found even after the reset; an empty string
            // from either average lookup means "not found" and moves on to the next source.
            if (!string.IsNullOrWhiteSpace(cpuFrequencyString))
            {
                return cpuFrequencyString;
            }

            cpuFrequencyString = GetOpenHardwareAverageFrequency();
            if (!string.IsNullOrWhiteSpace(cpuFrequencyString))
            {
                return cpuFrequencyString;
            }

            // The other getters use the same placeholder text when every source fails.
            return "No Sensor Found";
        }

        public List<string> GetCpuFrequencies()
        {
            // Each entry is the sensor name, a space and its formatted value, so a sensor named
            // "Core #1" reading 4200.4 gives "Core #1 4200 MHz". Entries follow the library's
            // sensor order, CPU device by CPU device.
            var cpuFrequencies = GetLibreCoreFrequencies();
            if (cpuFrequencies.Count == 0)
            {
                cpuFrequencies = GetOpenHardwareCoreFrequencies();
            }

            if (cpuFrequencies.Count == 0)
            {
                ResetComputers();
                cpuFrequencies = GetLibreCoreFrequencies();
            }

            if (cpuFrequencies.Count == 0)
            {
                cpuFrequencies = GetOpenHardwareCoreFrequencies();
            }

            if (cpuFrequencies.Count == 0)
            {
                // Guarantees a non-empty result, so callers can always read the first element.
                cpuFrequencies.Add("No Sensor Found");
            }

            return cpuFrequencies;
        }

        public string GetCpuBusSpeed()
        {
            // Bus speed uses the same Libre, OpenHardware, reset and retry ladder, then adds a
            // CPUID step; the first non-blank result wins.
            string busSpeed = GetLibreBusSpeed();
            if (!string.IsNullOrWhiteSpace(busSpeed))
            {
                return busSpeed;
            }

            busSpeed = GetOpenHardwareBusSpeed();
            if (!string.IsNullOrWhiteSpace(busSpeed))
            {
                return busSpeed;
            }

            // Same rebuild-and-retry step as in the frequency getters.
            ResetComputers();
            busSpeed = GetLibreBusSpeed();
            if (!string.IsNullOrWhiteSpace(busSpeed))
            {
                return busSpeed;
            }

            busSpeed = GetOpenHardwareBusSpeed();
            if (!string.IsNullOrWhiteSpace(busSpeed))
            {
                return busSpeed;
            }

            // The CPUID leaf needs neither monitor object, so it is the last source tried before
            // the placeholder.
            busSpeed = GetCpuidBusSpeed();
            if (!string.IsNullOrWhiteSpace(busSpeed))
            {
                return busSpeed;
            }

            return "No Sensor Found";
        }

        /// <summary>
        /// Returns the first CPU Clock sensor that IsAverageClock accepts and that has a positive
        /// value, formatted. Returns string.Empty when there is no hardware list or no such sensor.
        /// </summary>
        private string GetLibreAverageFrequency()
        {
            // Open swallows its own failures, so this method carries on whether or not opening
            // worked; the null check and the loop then yield string.Empty when nothing usable is
            // there.
            Open();
            if (computer.Hardware == null)
            {
                return string.Empty;
            }

            foreach (IHardware hardware in computer.Hardware)
            {
                if (hardware is null || hardware.HardwareType != HardwareType.Cpu)
                {
                    continue;
                }

                try
                {
                    // Update refreshes the sensor values read below. A device whose update throws
                    // is skipped so the other devices can still be scanned.
                    hardware.Update();
                }
                catch
                {
                    // Keep scanning other hardware when one exposes incomplete sensor data.
                    continue;
                }

                if (hardware.Sensors is null)
                {
                    continue;
                }

                foreach (ISensor sensor in hardware.Sensors)
                {
                    if (sensor is not null &&
                        sensor.SensorType == SensorType.Clock &&
                        IsAverageClock(sensor.Name) &&
                        IsValidFrequency(sensor.Value))
                    {
                        // Value is non-null here because IsValidFrequency checked HasValue; the ??
                        // only satisfies the nullable type.
                        return FormatFrequency(sensor.Value ?? 0f);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same logic as GetLibreAverageFrequency, but against the OpenHardwareMonitor object and
        /// its own type names (HardwareType.CPU rather than Cpu). Keep the two filters in step when
        /// changing either.
        /// </summary>
        private string GetOpenHardwareAverageFrequency()
        {
            OpenOpenHardware();
            if (openComputer.Hardware == null)
            {
                return string.Empty;
            }

            foreach (OpenHardwareMonitor.Hardware.IHardware hardware in openComputer.Hardware)
            {
                if (hardware is null || hardware.HardwareType != OpenHardwareMonitor.Hardware.HardwareType.CPU)
                {
                    continue;
                }

                try
                {
                    hardware.Update();
                }
                catch
                {
                    // Keep scanning other hardware when one exposes incomplete sensor data.
                    continue;
                }

                if (hardware.Sensors is null)
                {
                    continue;
                }

                foreach (OpenHardwareMonitor.Hardware.ISensor sensor in hardware.Sensors)
                {
                    if (sensor is not null &&
                        sensor.SensorType == OpenHardwareMonitor.Hardware.SensorType.Clock &&
                        IsAverageClock(sensor.Name) &&
                        IsValidFrequency(sensor.Value))
                    {
                        return FormatFrequency(sensor.Value ?? 0f);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Collects every matching core clock across all CPU devices, so a machine with several CPU
        /// devices contributes entries from each. Names are not de-duplicated.
        /// </summary>
        private List<string> GetLibreCoreFrequencies()
        {
            var cpuFrequencies = new List<string>();

            Open();
            if (computer.Hardware == null)
            {
                return cpuFrequencies;
            }

            foreach (IHardware hardware in computer.Hardware)
            {
                if (hardware is null || hardware.HardwareType != HardwareType.Cpu)
                {
                    continue;
                }

                try
                {
                    hardware.Update();
                }
                catch
                {
                    // Keep scanning other hardware when one exposes incomplete sensor data.
                    continue;
                }

                if (hardware.Sensors is null)
                {
                    continue;
                }

                foreach (ISensor sensor in hardware.Sensors)
                {
                    // A sensor is kept only if it is a Clock, passes IsCoreClock's name filter and
                    // reports a positive value; any other sensor is skipped silently.
                    if (sensor is not null &&
                        sensor.SensorType == SensorType.Clock &&
                        IsCoreClock(sensor.Name) &&
                        IsValidFrequency(sensor.Value))
                    {
                        cpuFrequencies.Add(sensor.Name + " " + FormatFrequency(sensor.Value ?? 0f));
                    }
                }
            }

            return cpuFrequencies;
        }

        /// <summary>
        /// OpenHardwareMonitor counterpart of GetLibreCoreFrequencies with the identical filter.
        /// </summary>
        private List<string> GetOpenHardwareCoreFrequencies()
        {
            var cpuFrequencies = new List<string>();

            OpenOpenHardware();
            if (openComputer.Hardware == null)
            {
                return cpuFrequencies;
            }

            foreach (OpenHardwareMonitor.Hardware.IHardware hardware in openComputer.Hardware)
            {
                if (hardware is null || hardware.HardwareType != OpenHardwareMonitor.Hardware.HardwareType.CPU)
                {
                    continue;
                }

                try
                {
                    hardware.Update();
                }
                catch
                {
                    // Keep scanning other hardware when one exposes incomplete sensor data.
                    continue;
                }

                if (hardware.Sensors is null)
                {
                    continue;
                }

                foreach (OpenHardwareMonitor.Hardware.ISensor sensor in hardware.Sensors)
                {
                    if (sensor is not null &&
                        sensor.SensorType == OpenHardwareMonitor.Hardware.SensorType.Clock &&
                        IsCoreClock(sensor.Name) &&
                        IsValidFrequency(sensor.Value))
                    {
                        cpuFrequencies.Add(sensor.Name + " " + FormatFrequency(sensor.Value ?? 0f));
                    }
                }
            }

            return cpuFrequencies;
        }

        /// <summary>
        /// Uses the same filter as GetLibreCoreFrequencies but returns raw floats so
        /// GetCpuFrequency can average them before rounding. Keep both filters identical, or the
        /// average and the per-core list will describe different sensors.
        /// </summary>
        private List<float> GetLibreCoreFrequencyValues()
        {
            var cpuFrequencies = new List<float>();

            Open();
            if (computer.Hardware == null)
            {
                return cpuFrequencies;
            }

            foreach (IHardware hardware in computer.Hardware)
            {
                if (hardware is null || hardware.HardwareType != HardwareType.Cpu)
                {
                    continue;
                }

                try
                {
                    hardware.Update();
                }
                catch
                {
                    // Keep scanning other hardware when one exposes incomplete sensor data.
                    continue;
                }

                if (hardware.Sensors is null)
                {
                    continue;
                }

                foreach (ISensor sensor in hardware.Sensors)
                {
                    if (sensor is not null &&
                        sensor.SensorType == SensorType.Clock &&
                        IsCoreClock(sensor.Name) &&
                        IsValidFrequency(sensor.Value))
                    {
                        cpuFrequencies.Add(sensor.Value ?? 0f);
                    }
                }
            }

            return cpuFrequencies;
        }

        /// <summary>
        /// OpenHardwareMonitor counterpart of GetLibreCoreFrequencyValues.
        /// </summary>
        private List<float> GetOpenHardwareCoreFrequencyValues()
        {
            var cpuFrequencies = new List<float>();

            OpenOpenHardware();
            if (openComputer.Hardware == null)
            {
                return cpuFrequencies;
            }

            foreach (OpenHardwareMonitor.Hardware.IHardware hardware in openComputer.Hardware)
            {
                if (hardware is null || hardware.HardwareType != OpenHardwareMonitor.Hardware.HardwareType.CPU)
                {
                    continue;
                }

                try
                {
                    hardware.Update();
                }
                catch
                {
                    // Keep scanning other hardware when one exposes incomplete sensor data.
                    continue;
                }

                if (hardware.Sensors is null)
                {
                    continue;
                }

                foreach (OpenHardwareMonitor.Hardware.ISensor sensor in hardware.Sensors)
                {
                    if (sensor is not null &&
                        sensor.SensorType == OpenHardwareMonitor.Hardware.SensorType.Clock &&
                        IsCoreClock(sensor.Name) &&
                        IsValidFrequency(sensor.Value))
                    {
                        cpuFrequencies.Add(sensor.Value ?? 0f);
                    }
                }
            }

            return cpuFrequencies;
        }

        /// <summary>
        /// Returns the first CPU Clock sensor whose name contains "Bus". IsCoreClock rejects any
        /// name containing "Bus", so such a sensor can only show up here.
        /// </summary>
        private string GetLibreBusSpeed()
        {
            Open();
            if (computer.Hardware == null)
            {
                return string.Empty;
            }

            foreach (IHardware hardware in computer.Hardware)
            {
                if (hardware is null || hardware.HardwareType != HardwareType.Cpu)
                {
                    continue;
                }

                try
                {
                    hardware.Update();
                }
                catch
                {
                    // Keep scanning other hardware when one exposes incomplete sensor data.
                    continue;
                }

                if (hardware.Sensors is null)
                {
                    continue;
                }

                foreach (ISensor sensor in hardware.Sensors)
                {
                    if (sensor is not null &&
                        sensor.SensorType == SensorType.Clock &&
                        IsBusClock(sensor.Name) &&
                        IsValidFrequency(sensor.Value))
                    {
                        return FormatFrequency(sensor.Value ?? 0f);
                    }
                }
            }

            return string.Empty;
        }

        private string GetOpenHardwareBusSpeed()
        {
            OpenOpenHardware();
            if (openComputer.Hardware == null)
            {
                return string.Empty;
            }

            foreach (OpenHardwareMonitor.Hardware.IHardware hardware in openComputer.Hardware)
            {
                if (hardware is null || hardware.HardwareType != OpenHardwareMonitor.Hardware.HardwareType.CPU)
                {
                    continue;
                }

                try
                {
                    hardware.Update();
                }
                catch
                {
                    // Keep scanning other hardware when one exposes incomplete sensor data.
                    continue;
                }

                if (hardware.Sensors is null)
                {
                    continue;
                }

                foreach (OpenHardwareMonitor.Hardware.ISensor sensor in hardware.Sensors)
                {
                    if (sensor is not null &&
                        sensor.SensorType == OpenHardwareMonitor.Hardware.SensorType.Clock &&
                        IsBusClock(sensor.Name) &&
                        IsValidFrequency(sensor.Value))
                    {
                        return FormatFrequency(sensor.Value ?? 0f);
                    }
                }
            }

            return string.Empty;
        }

        private string GetCpuidBaseFrequency()
        {
            try
            {
                object? value = _cpu.Leafs
                    .GetProperty(iTin.Hardware.Specification.Cpuid.LeafProperty.ProcessorFrequencyInformation.ProcessorBaseFrequency)
                    ?.Result
                    ?.Value;

                if (value is not null && float.TryParse(value.ToString(), out float frequency) && frequency > 0f)
                {
                    return FormatFrequency(frequency);
                }
            }
            catch
            {
                // CPUID base frequency may be unavailable on older or limited systems.
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the CPUID bus reference frequency property and formats it. The value arrives as an
        /// object, so it is turned into text and parsed; a missing leaf, non-numeric text, zero or
        /// a negative value, or any exception yields string.Empty.
        /// </summary>
        private string GetCpuidBusSpeed()
        {
            try
            {
                object? value = _cpu.Leafs
                    .GetProperty(iTin.Hardware.Specification.Cpuid.LeafProperty.ProcessorFrequencyInformation.BusReferenceFrequency)
                    ?.Result
                    ?.Value;

                // float.TryParse with no culture argument uses the current culture, so the value's
                // text form must parse under it.
                if (value is not null && float.TryParse(value.ToString(), out float frequency) && frequency > 0f)
                {
                    return FormatFrequency(frequency);
                }
            }
            catch
            {
                // CPUID bus frequency may be unavailable on older or limited systems.
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Matches names case-insensitively: "CPU Average" passes, while "Average Effective" fails
        /// because it also contains "Effective". Blank names never match.
        /// </summary>
        private bool IsAverageClock(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            return name.Contains("Average", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Effective", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Accepts names containing "Core" unless they also contain an excluded word. "Core #2"
        /// passes, but "Core Average" and "Uncore" fail. Without the "Uncore" test, "Uncore" would
        /// match because it contains "Core".
        /// </summary>
        private bool IsCoreClock(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            return name.Contains("Core", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Average", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Effective", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Uncore", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Bus", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Fabric", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Memory", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Any name containing "Bus", in any case, matches, so in the bus-speed lookups the first
        /// such sensor in enumeration order wins.
        /// </summary>
        private bool IsBusClock(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            return name.Contains("Bus", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null and non-positive readings count as missing, so a sensor reporting 0 never produces
        /// "0 MHz".
        /// </summary>
        private bool IsValidFrequency(float? frequency)
        {
            return frequency.HasValue && frequency.Value > 0f;
        }

        /// <summary>
        /// Rounds to whole units with the "0" format, so 3599.6 becomes "3600 MHz". The unit text
        /// is always MHz, whatever the input is.
        /// </summary>
        private string FormatFrequency(float frequency)
        {
            return frequency.ToString("0") + " MHz";
        }

        /// <summary>
        /// After this both flags are false, so the next query reopens the new monitors lazily.
        /// </summary>
        private void ResetComputers()
        {
            ResetLibreComputer();
            ResetOpenHardwareComputer();
        }

        private void ResetLibreComputer()
        {
            try
            {
                // Close is attempted only on a monitor that opened. Errors during close are
                // ignored because the object is replaced right after.
                if (_isLibreOpen)
                {
                    computer.Close();
                }
            }
            catch
            {
            }

            // The new instance enables only the CPU, like the field initializer, and is replaced
            // even if Close threw.
            computer = new LibreHardwareMonitor.Hardware.Computer() { IsCpuEnabled = true };
            _isLibreOpen = false;
        }

        private void ResetOpenHardwareComputer()
        {
            try
            {
                if (_isOpenHardwareOpen)
                {
                    openComputer.Close();
                }
            }
            catch
            {
            }

            openComputer = new OpenHardwareMonitor.Hardware.Computer() { IsCpuEnabled = true };
            _isOpenHardwareOpen = false;
        }

        /// <summary>
        /// Public so callers can open the Libre monitor before the first query. Repeated calls do
        /// nothing once it is open, and a failed open leaves the flag false so the next query tries
        /// again.
        /// </summary>
        public void Open()
        {
            if (!_isLibreOpen)
            {
                try
                {
                    computer.Open();
                    _isLibreOpen = true;
                }
                catch
                {
                    _isLibreOpen = false;
                }
            }
        }

        private void OpenOpenHardware()
        {
            if (!_isOpenHardwareOpen)
            {
                try
                {
                    openComputer.Open(false);
                    _isOpenHardwareOpen = true;
                }
                catch
                {
                    _isOpenHardwareOpen = false;
                }
            }
        }

        /// <summary>
        /// Each monitor is closed in its own try, so a failure on the first still lets the second
        /// close. The finally blocks clear the flags even when Close throws, so a later query calls
        /// Open again.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_isLibreOpen)
                {
                    computer.Close();
                }
            }
            catch
            {
            }
            finally
            {
                _isLibreOpen = false;
            }

            try
            {
                if (_isOpenHardwareOpen)
                {
                    openComputer.Close();
                }
            }
            catch
            {
            }
            finally
            {
                _isOpenHardwareOpen = false;
            }
        }

        /// <summary>
        /// Delegates to Close; because the flags are cleared, any query made after Dispose reopens
        /// the monitors.
        /// </summary>
        public void Dispose()
        {
            Close();
            System.GC.SuppressFinalize(this);
        }
    }
}
