/*
 * Reads CPU clock figures as MHz display strings from the CPU sensors of LibreHardwareMonitor
 * first and OpenHardwareMonitor second, and uses the CPUID library as a last resort for bus speed
 * only. Each public getter walks the same chain: it tries both monitors, and if both come back
 * empty, ResetComputers discards and recreates both monitor objects before both are tried again.
 * The two monitor objects are opened lazily on first use and stay open between calls. The boolean
 * flags record whether each Open succeeded, so Close and the reset logic only close what was
 * opened. Every failure along the way collapses to an empty result, and the public getters turn a
 * fully empty chain into the text "No Sensor Found".
 */
using iTin.Core.Hardware.Common;
using iTin.Hardware.Specification.Cpuid;
using LibreHardwareMonitor.Hardware;

namespace Cpu
{
    public class CpuFrequency : IDisposable
    {
        /// <summary>
        /// True only after computer.Open succeeded; Open skips reopening while it is set, and Close
        /// and ResetLibreComputer use it to decide whether Close must be called.
        /// </summary>
        private bool _isLibreOpen;
        /// <summary>
        /// Plays the same role as _isLibreOpen, but for openComputer.
        /// </summary>
        private bool _isOpenHardwareOpen;
        /// <summary>
        /// LibreHardwareMonitor instance limited to CPU hardware; ResetLibreComputer replaces it
        /// with a fresh instance, so no other object should hold on to the old reference.
        /// </summary>
        private Computer computer = new Computer { IsCpuEnabled = true };
        private OpenHardwareMonitor.Hardware.Computer openComputer = new OpenHardwareMonitor.Hardware.Computer { IsCpuEnabled = true };
        /// <summary>
        /// Shared CPUID reader used only by the CPUID fallbacks; it is never reset or closed here.
        /// </summary>
        private iTin.Hardware.Specification.CPUID _cpu = iTin.Hardware.Specification.CPUID.Instance;

        /// <summary>
        /// These properties cache nothing: each read runs the full sensor query, including device
        /// updates and a possible reset, so reading all three makes three separate passes over the
        /// hardware.
        /// </summary>
        public string AverageFrequency => GetCpuFrequency();
        public string BusSpeed => GetCpuBusSpeed();
        public List<string> CoreFrequencies => GetCpuFrequencies();

        /// <summary>
        /// Averages the per-core clock readings rather than trusting a single average sensor: the
        /// core values come through the retry chain, are summed and are divided by their count. For
        /// example, readings of 3600, 3800, 4000 and 4200 sum to 15600, divide to 3900 and format
        /// as "3900 MHz". Only when no core reading is found at all does it fall back to a sensor
        /// named as an average clock, and these average-sensor lookups are not retried after a
        /// reset.
        /// </summary>
        public string GetCpuFrequency()
        {
            var coreFrequencyValues = GetLibreCoreFrequencyValues();

            if (coreFrequencyValues.Count == 0)
            {
                coreFrequencyValues = GetOpenHardwareCoreFrequencyValues();
            }

            if (coreFrequencyValues.Count == 0)
            {
                // Both monitors came back empty, so both are torn down and recreated before one
                // more round; this also gives a monitor whose earlier Open failed a fresh object
                // to open.
                ResetComputers();
                coreFrequencyValues = GetLibreCoreFrequencyValues();
            }

            if (coreFrequencyValues.Count == 0)
            {
                coreFrequencyValues = GetOpenHardwareCoreFrequencyValues();
            }

            if (coreFrequencyValues.Count > 0)
            {
                var totalFrequency = 0f;

                foreach (var frequency in coreFrequencyValues)
                {
                    totalFrequency += frequency;
                }

                return FormatFrequency(totalFrequency / coreFrequencyValues.Count);
            }

            var averageFrequency = GetLibreAverageFrequency();
            if (!string.IsNullOrWhiteSpace(averageFrequency)) return averageFrequency;

            averageFrequency = GetOpenHardwareAverageFrequency();
            if (!string.IsNullOrWhiteSpace(averageFrequency)) return averageFrequency;

            return "No Sensor Found";
        }


        /// <summary>
        /// Follows the same four-step chain as GetCpuFrequency but returns labelled strings such as
        /// "Core #1 3600 MHz", one per matching sensor across all CPU devices. The list is never
        /// empty: when nothing is found it holds the single entry "No Sensor Found", so callers
        /// cannot detect a missing sensor by count alone.
        /// </summary>
        public List<string> GetCpuFrequencies()
        {
            var coreFrequencies = GetLibreCoreFrequencies();

            if (coreFrequencies.Count == 0)
            {
                coreFrequencies = GetOpenHardwareCoreFrequencies();
            }

            if (coreFrequencies.Count == 0)
            {
                ResetComputers();
                coreFrequencies = GetLibreCoreFrequencies();
            }

            if (coreFrequencies.Count == 0)
            {
                coreFrequencies = GetOpenHardwareCoreFrequencies();
            }

            if (coreFrequencies.Count == 0)
            {
                coreFrequencies.Add("No Sensor Found");
            }

            return coreFrequencies;
        }

        /// <summary>
        /// Bus speed comes from the first sensor whose name contains "Bus". If both monitors fail
        /// before and after a reset, the CPUID bus reference frequency is the last source before
        /// "No Sensor Found".
        /// </summary>
        public string GetCpuBusSpeed()
        {
            var busSpeed = GetLibreBusSpeed();
            if (!string.IsNullOrWhiteSpace(busSpeed)) return busSpeed;

            busSpeed = GetOpenHardwareBusSpeed();
            if (!string.IsNullOrWhiteSpace(busSpeed)) return busSpeed;

            ResetComputers();

            busSpeed = GetLibreBusSpeed();
            if (!string.IsNullOrWhiteSpace(busSpeed)) return busSpeed;

            busSpeed = GetOpenHardwareBusSpeed();
            if (!string.IsNullOrWhiteSpace(busSpeed)) return busSpeed;

            busSpeed = GetCpuidBusSpeed();
            if (!string.IsNullOrWhiteSpace(busSpeed)) return busSpeed;

            return "No Sensor Found";
        }

        /// <summary>
        /// Opens the monitor if needed, refreshes each CPU device and returns the first clock
        /// sensor whose name marks it as an average. A device whose Update throws is skipped
        /// without ending the search, and an empty string signals that nothing qualified.
        /// </summary>
        private string GetLibreAverageFrequency()
        {
            Open();

            if (computer.Hardware == null)
            {
                return string.Empty;
            }

            foreach (var device in computer.Hardware)
            {
                if (device == null || device.HardwareType != HardwareType.Cpu) continue;

                try
                {
                    device.Update();
                }
                catch
                {
                    continue;
                }

                if (device.Sensors == null) continue;

                foreach (var sensor in device.Sensors)
                {
                    if (sensor == null) continue;
                    if (sensor.SensorType != SensorType.Clock) continue;
                    if (!IsAverageClock(sensor.Name)) continue;
                    if (!IsValidFrequency(sensor.Value)) continue;

                    return FormatFrequency(sensor.Value ?? 0f);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// OpenHardwareMonitor counterpart of GetLibreAverageFrequency, with the same filtering and
        /// the same empty-string result when nothing matches.
        /// </summary>
        private string GetOpenHardwareAverageFrequency()
        {
            OpenOpenHardware();

            if (openComputer.Hardware == null)
            {
                return string.Empty;
            }

            foreach (var device in openComputer.Hardware)
            {
                if (device == null || device.HardwareType != OpenHardwareMonitor.Hardware.HardwareType.Cpu) continue;

                try
                {
                    device.Update();
                }
                catch
                {
                    continue;
                }

                if (device.Sensors == null) continue;

                foreach (var sensor in device.Sensors)
                {
                    if (sensor == null) continue;
                    if (sensor.SensorType != OpenHardwareMonitor.Hardware.SensorType.Clock) continue;
                    if (!IsAverageClock(sensor.Name)) continue;
                    if (!IsValidFrequency(sensor.Value)) continue;

                    return FormatFrequency(sensor.Value ?? 0f);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Unlike the average and bus lookups, this keeps collecting across every CPU device and
        /// sensor instead of stopping at the first match, so several CPU devices all contribute
        /// entries, in enumeration order.
        /// </summary>
        private List<string> GetLibreCoreFrequencies()
        {
            var frequencies = new List<string>();
            Open();

            if (computer.Hardware == null)
            {
                return frequencies;
            }

            foreach (var device in computer.Hardware)
            {
                if (device == null || device.HardwareType != HardwareType.Cpu) continue;

                try
                {
                    device.Update();
                }
                catch
                {
                    continue;
                }

                if (device.Sensors == null) continue;

                foreach (var sensor in device.Sensors)
                {
                    if (sensor == null) continue;
                    if (sensor.SensorType != SensorType.Clock) continue;
                    if (!IsCoreClock(sensor.Name)) continue;
                    if (!IsValidFrequency(sensor.Value)) continue;

                    // sensor.Value is non-null and positive here because IsValidFrequency passed,
                    // so the 0f fallback is not reached.
                    frequencies.Add(sensor.Name + " " + FormatFrequency(sensor.Value ?? 0f));
                }
            }

            return frequencies;
        }

        /// <summary>
        /// Mirror of GetLibreCoreFrequencies that reads from openComputer.
        /// </summary>
        private List<string> GetOpenHardwareCoreFrequencies()
        {
            var frequencies = new List<string>();
            OpenOpenHardware();

            if (openComputer.Hardware == null)
            {
                return frequencies;
            }

            foreach (var device in openComputer.Hardware)
            {
                if (device == null || device.HardwareType != OpenHardwareMonitor.Hardware.HardwareType.Cpu) continue;

                try
                {
                    device.Update();
                }
                catch
                {
                    continue;
                }

                if (device.Sensors == null) continue;

                foreach (var sensor in device.Sensors)
                {
                    if (sensor == null) continue;
                    if (sensor.SensorType != OpenHardwareMonitor.Hardware.SensorType.Clock) continue;
                    if (!IsCoreClock(sensor.Name)) continue;
                    if (!IsValidFrequency(sensor.Value)) continue;

                    frequencies.Add(sensor.Name + " " + FormatFrequency(sensor.Value ?? 0f));
                }
            }

            return frequencies;
        }

        /// <summary>
        /// Uses the same selection as GetLibreCoreFrequencies but keeps the raw MHz values so
        /// GetCpuFrequency can average them.
        /// </summary>
        private List<float> GetLibreCoreFrequencyValues()
        {
            var frequencies = new List<float>();
            Open();

            if (computer.Hardware == null)
            {
                return frequencies;
            }

            foreach (var device in computer.Hardware)
            {
                if (device == null || device.HardwareType != HardwareType.Cpu) continue;

                try
                {
                    device.Update();
                }
                catch
                {
                    continue;
                }

                if (device.Sensors == null) continue;

                foreach (var sensor in device.Sensors)
                {
                    if (sensor == null) continue;
                    if (sensor.SensorType != SensorType.Clock) continue;
                    if (!IsCoreClock(sensor.Name)) continue;
                    if (!IsValidFrequency(sensor.Value)) continue;

                    frequencies.Add(sensor.Value ?? 0f);
                }
            }

            return frequencies;
        }

        /// <summary>
        /// Raw-value mirror of GetLibreCoreFrequencyValues that reads from openComputer.
        /// </summary>
        private List<float> GetOpenHardwareCoreFrequencyValues()
        {
            var frequencies = new List<float>();
            OpenOpenHardware();

            if (openComputer.Hardware == null)
            {
                return frequencies;
            }

            foreach (var device in openComputer.Hardware)
            {
                if (device == null || device.HardwareType != OpenHardwareMonitor.Hardware.HardwareType.Cpu) continue;

                try
                {
                    device.Update();
                }
                catch
                {
                    continue;
                }

                if (device.Sensors == null) continue;

                foreach (var sensor in device.Sensors)
                {
                    if (sensor == null) continue;
                    if (sensor.SensorType != OpenHardwareMonitor.Hardware.SensorType.Clock) continue;
                    if (!IsCoreClock(sensor.Name)) continue;
                    if (!IsValidFrequency(sensor.Value)) continue;

                    frequencies.Add(sensor.Value ?? 0f);
                }
            }

            return frequencies;
        }

        /// <summary>
        /// Returns the first bus-named clock sensor with a positive value from any CPU device, or
        /// an empty string.
        /// </summary>
        private string GetLibreBusSpeed()
        {
            Open();

            if (computer.Hardware == null)
            {
                return string.Empty;
            }

            foreach (var device in computer.Hardware)
            {
                if (device == null || device.HardwareType != HardwareType.Cpu) continue;

                try
                {
                    device.Update();
                }
                catch
                {
                    continue;
                }

                if (device.Sensors == null) continue;

                foreach (var sensor in device.Sensors)
                {
                    if (sensor == null) continue;
                    if (sensor.SensorType != SensorType.Clock) continue;
                    if (!IsBusClock(sensor.Name)) continue;
                    if (!IsValidFrequency(sensor.Value)) continue;

                    return FormatFrequency(sensor.Value ?? 0f);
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

            foreach (var device in openComputer.Hardware)
            {
                if (device == null || device.HardwareType != OpenHardwareMonitor.Hardware.HardwareType.Cpu) continue;

                try
                {
                    device.Update();
                }
                catch
                {
                    continue;
                }

                if (device.Sensors == null) continue;

                foreach (var sensor in device.Sensors)
                {
                    if (sensor == null) continue;
                    if (sensor.SensorType != OpenHardwareMonitor.Hardware.SensorType.Clock) continue;
                    if (!IsBusClock(sensor.Name)) continue;
                    if (!IsValidFrequency(sensor.Value)) continue;

                    return FormatFrequency(sensor.Value ?? 0f);
                }
            }

            return string.Empty;
        }

        private string GetCpuidBaseFrequency()
        {
            try
            {
                var value = _cpu.Leafs.GetProperty(LeafProperty.ProcessorFrequencyInformation.ProcessorBaseFrequency)?.Result?.Value;

                if (value != null && float.TryParse(value.ToString(), out var frequency) && frequency > 0f)
                {
                    return FormatFrequency(frequency);
                }
            }
            catch
            {
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the bus reference frequency from CPUID. The value is turned into text and parsed
        /// back as a float, so a value that does not parse or is not above zero yields an empty
        /// string, as does any exception from the lookup.
        /// </summary>
        private string GetCpuidBusSpeed()
        {
            try
            {
                var value = _cpu.Leafs.GetProperty(LeafProperty.ProcessorFrequencyInformation.BusReferenceFrequency)?.Result?.Value;

                if (value != null && float.TryParse(value.ToString(), out var frequency) && frequency > 0f)
                {
                    return FormatFrequency(frequency);
                }
            }
            catch
            {
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Accepts names containing "Average" but not "Effective", both matched without regard to
        /// case; "Cores (Average)" passes while "Cores (Average Effective)" is rejected.
        /// </summary>
        private bool IsAverageClock(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return false;

            return name.Contains("Average", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Effective", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A name must contain "Core" and none of the excluded words. The "Uncore" exclusion is
        /// needed because "Uncore" itself contains "Core"; likewise "Core Average" or "Core Bus"
        /// would otherwise count as per-core clocks. So "Core #2" passes and "Uncore" does not.
        /// </summary>
        private bool IsCoreClock(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return false;

            return name.Contains("Core", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Average", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Effective", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Uncore", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Bus", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Fabric", StringComparison.OrdinalIgnoreCase) &&
                   !name.Contains("Memory", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Any name containing "Bus" matches, regardless of case or position.
        /// </summary>
        private bool IsBusClock(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return false;

            return name.Contains("Bus", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null readings and readings of zero or below count as absent, so a sensor reporting 0 MHz
        /// never ends the fallback chain.
        /// </summary>
        private bool IsValidFrequency(float? frequency)
        {
            return frequency != null && frequency.Value > 0f;
        }

        /// <summary>
        /// The "0" format rounds to a whole number, so 3591.6 becomes "3592 MHz".
        /// </summary>
        private string FormatFrequency(float frequency)
        {
            return frequency.ToString("0") + " MHz";
        }

        private void ResetComputers()
        {
            ResetLibreComputer();
            ResetOpenHardwareComputer();
        }

        /// <summary>
        /// Close is attempted only if the old instance was opened, and any exception from it is
        /// swallowed so the replacement always happens. The new instance starts unopened and is
        /// opened lazily by the next Open call.
        /// </summary>
        private void ResetLibreComputer()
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

            computer = new Computer { IsCpuEnabled = true };
            _isLibreOpen = false;
        }

        /// <summary>
        /// Same steps as ResetLibreComputer, applied to openComputer and its flag.
        /// </summary>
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

            openComputer = new OpenHardwareMonitor.Hardware.Computer { IsCpuEnabled = true };
            _isOpenHardwareOpen = false;
        }

        /// <summary>
        /// Does nothing while already open. A failed Open is swallowed and leaves the flag false,
        /// so the next query tries again.
        /// </summary>
        public void Open()
        {
            if (_isLibreOpen) return;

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

        private void OpenOpenHardware()
        {
            if (_isOpenHardwareOpen) return;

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

        /// <summary>
        /// Each monitor is closed in its own try, so an exception from one does not stop the other
        /// from closing. The finally blocks clear the flags even when Close throws, so a later
        /// query calls Open on the same instances again.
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
        /// Dispose only closes the monitors and keeps the instances, so a query made afterwards
        /// would call Open on them again.
        /// </summary>
        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }
    }
}
