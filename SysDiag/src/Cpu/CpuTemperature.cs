/*
 * Reads a CPU temperature and returns it as text such as "Cpu Temp 45.50", or a fixed "No ..."
 * message when no usable reading exists. GetCpuTemp first walks the LibreHardwareMonitor Computer
 * held by the instance, which Open and Close or Dispose manage. Only when that walk returns one of
 * its two failure strings does it load OpenHardwareMonitorLib by reflection and search that
 * library's hardware tree with its own Computer, created, opened and closed on each call. Failure
 * is detected by exact string comparison, so changing a message text also changes when the
 * fallback runs.
 */
using LibreHardwareMonitor.Hardware;
using System;
using System.IO;
using System.Reflection;

namespace Cpu
{
    // This class reads thermal sensors exposed by the CPU
    // hardware using the LibreHardwareMonitor library.
    public class CpuTemperature : IDisposable
    {
        /// <summary>
        /// Only CPU hardware is enabled in this shared instance, which GetLibreCpuTemp reads.
        /// </summary>
        private Computer computer = new Computer
        {
            IsCpuEnabled = true
        };

        // Tries OpenHardwareMonitor if LibreHardwareMonitor finds no usable temperature
        public string GetCpuTemp()
        {
            // The two strings checked below are exactly the failure results of GetLibreCpuTemp;
            // any other value is already a formatted reading.
            string libreTemp = GetLibreCpuTemp();

            // If LibreHardwareMonitor returned a valid temperature, use it
            if (libreTemp != "No Sensor Found" && libreTemp != "No CPU hardware found")
            {
                return libreTemp;
            }

            // Fallback to OpenHardwareMonitor if LibreHardwareMonitor failed
            return GetOpenHardwareCpuTemp();
        }

        /// <summary>
        /// Returns the first nonzero temperature on the first CPU entry. Sensors are scanned in
        /// order, and each time a temperature sensor is empty or reads zero, the sub-hardware is
        /// searched before moving to the next sensor. For example, sensors [Load 30, Temp 0, Temp
        /// 52.3] with no sub-hardware reading yield "Cpu Temp 52.30".
        /// </summary>
        private string GetLibreCpuTemp()
        {
            foreach (var hardware in computer.Hardware)
            {
                if (hardware.HardwareType == HardwareType.Cpu)
                {
                    hardware.Update();
                    foreach (var sensor in hardware.Sensors)
                    {
                        if (sensor.SensorType != SensorType.Temperature) continue;

                        // Check if the sensor value is zero or invalid
                        if (!sensor.Value.HasValue || sensor.Value.Value == 0)
                        {
                            // Try to find another temperature sensor within the same hardware
                            foreach (var subHardware in hardware.SubHardware)
                            {
                                subHardware.Update();
                                foreach (var subSensor in subHardware.Sensors)
                                {
                                    if (subSensor.SensorType == SensorType.Temperature)
                                    {
                                        if (subSensor.Value.HasValue && subSensor.Value.Value != 0)
                                        {
                                            return FormatCpuTemp(subSensor.Value.Value);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            return FormatCpuTemp(sensor.Value.Value);
                        }
                    }
                    // Reached when the first CPU entry has no nonzero temperature, sub-hardware
                    // included; this return means later CPU entries are not examined.
                    return "No Sensor Found"; // LibreHardwareMonitor didn't find any valid sensor
                }
            }
            return "No CPU hardware found";
        }

        /// <summary>
        /// Every library member is reached by name through reflection, and a missing member is
        /// skipped by the ?. calls rather than failing. Returns the first reading found among CPU
        /// entries in Hardware order.
        /// </summary>
        private string GetOpenHardwareCpuTemp()
        {
            var computerType = GetOpenHardwareComputerType();

            if (computerType == null)
            {
                return "No Sensor Found"; // OpenHardwareMonitorLib is missing, so no CPU temp
            }

            // This local Computer shadows the field of the same name, so the LibreHardwareMonitor
            // instance is untouched.
            var computer = Activator.CreateInstance(computerType);
            if (computer == null)
            {
                return "No Sensor Found"; // OpenHardwareMonitorLib is missing, so no CPU temp
            }

            // The finally block closes the library Computer on every exit from this block: reading
            // returned, nothing found, or exception caught.
            try
            {
                // Set IsCpuEnabled = true (OpenHardwareMonitor's Computer class has this)
                computerType.GetProperty("IsCpuEnabled")?.SetValue(computer, true);

                // Open the computer
                computerType.GetMethod("Open", new[] { typeof(bool) })?.Invoke(computer, new object[] { false });

                var hardwareList = computerType.GetProperty("Hardware")?.GetValue(computer) as System.Collections.IEnumerable;
                if (hardwareList != null)
                {
                    foreach (var hardware in hardwareList)
                    {
                        // The HardwareType enum is compared by its printed name; a missing
                        // property gives null and the entry is skipped.
                        if (hardware.GetType().GetProperty("HardwareType")?.GetValue(hardware)?.ToString() != "Cpu")
                            continue;

                        var temperature = GetOpenHardwareCpuTempFromHardware(hardware);
                        if (temperature != "No Sensor Found")
                        {
                            return temperature;
                        }
                    }
                }
            }
            catch
            {
                // Any exception from the reflective calls, including one thrown inside the invoked
                // library code, is reported as no sensor.
                return "No Sensor Found";
            }
            finally
            {
                // Try to close the computer if it has a Close method
                computerType.GetMethod("Close")?.Invoke(computer, null);
            }

            return "No Sensor Found";
        }

        private Type? GetOpenHardwareComputerType()
        {
            var type = Type.GetType("OpenHardwareMonitor.Hardware.Computer, OpenHardwareMonitorLib");
            if (type != null)
            {
                return type;
            }

            // Probe order: beside the executable, then Libs\OpenHardwareMonitorLib, then Libs
            // itself.
            var candidatePaths = new[]
            {
                Path.Combine(AppContext.BaseDirectory, "OpenHardwareMonitorLib.dll"),
                Path.Combine(AppContext.BaseDirectory, "Libs", "OpenHardwareMonitorLib", "OpenHardwareMonitorLib.dll"),
                Path.Combine(AppContext.BaseDirectory, "Libs", "OpenHardwareMonitorLib.dll")
            };

            foreach (var candidatePath in candidatePaths)
            {
                if (!File.Exists(candidatePath))
                {
                    continue;
                }

                // Only the first existing file is loaded; the type lookup by name is repeated and
                // its result, null or not, is returned without trying the remaining paths.
                Assembly.LoadFrom(candidatePath);
                return Type.GetType("OpenHardwareMonitor.Hardware.Computer, OpenHardwareMonitorLib");
            }

            return null;
        }

        /// <summary>
        /// Depth-first: this hardware's own temperature sensors come first, then each sub-hardware
        /// in turn by recursion. A CPU whose own sensors read 0, with a first sub-hardware lacking
        /// readings and a second reading 48, returns "Cpu Temp 48.00".
        /// </summary>
        private string GetOpenHardwareCpuTempFromHardware(object openHardware)
        {
            // Update sensor values
            openHardware.GetType().GetMethod("Update")?.Invoke(openHardware, null);

            var sensors = openHardware.GetType().GetProperty("Sensors")?.GetValue(openHardware) as System.Collections.IEnumerable;
            if (sensors != null)
            {
                foreach (var sensor in sensors)
                {
                    if (sensor.GetType().GetProperty("SensorType")?.GetValue(sensor)?.ToString() != "Temperature")
                        continue;

                    var value = sensor.GetType().GetProperty("Value")?.GetValue(sensor);
                    // A float? with a value boxes as a plain float, so this matches both kinds; a
                    // null or other type is skipped like a zero.
                    if (value is float floatVal)
                    {
                        if (floatVal != 0)
                        {
                            return FormatCpuTemp(floatVal);
                        }
                    }
                }
            }

            // Check sub-hardware
            var subHardware = openHardware.GetType().GetProperty("SubHardware")?.GetValue(openHardware) as System.Collections.IEnumerable;
            if (subHardware != null)
            {
                foreach (var subHw in subHardware)
                {
                    var result = GetOpenHardwareCpuTempFromHardware(subHw);
                    if (result != "No Sensor Found")
                    {
                        return result;
                    }
                }
            }

            return "No Sensor Found";
        }

        private string FormatCpuTemp(float temperature)
        {
            // Two decimals in the current culture: 45.5 becomes "Cpu Temp 45.50".
            return $"Cpu Temp {temperature:0.00}";
        }

        // Initialize the LibreHardwareMonitor driver.
        public void Open()
        {
            computer.Open();
        }

        // Shut down the LibreHardwareMonitor driver.
        public void Close()
        {
            try
            {
                // Exceptions from the library's Close are swallowed, so Close, and Dispose through
                // it, return normally even when shutdown fails.
                computer.Close();
            }
            catch { }
        }

        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }
    }
}
