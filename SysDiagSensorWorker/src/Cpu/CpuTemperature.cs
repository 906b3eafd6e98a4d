/*
 * Reports the CPU temperature as text, reading it from LibreHardwareMonitor and falling back to
 * OpenHardwareMonitor, which is located and driven entirely through reflection. Open must be
 * called on the LibreHardwareMonitor instance before GetCpuTemp, while the OpenHardwareMonitor
 * instance is created, opened and closed within each fallback call. Both paths share one
 * formatter, and the text results "No Sensor Found" and "No CPU hardware found" are compared by
 * value to decide whether to fall back.
 */
using LibreHardwareMonitor.Hardware;
using System.Collections;
using System.Reflection;

namespace Cpu
{
    public class CpuTemperature : IDisposable
    {
        private Computer computer = new Computer { IsCpuEnabled = true };

        /// <summary>
        /// Only those two exact strings trigger the fallback; any other text from the first path is
        /// returned as is.
        /// </summary>
        public string GetCpuTemp()
        {
            var libreTemperature = GetLibreCpuTemp();
            if (libreTemperature != "No Sensor Found" && libreTemperature != "No CPU hardware found")
            {
                return libreTemperature;
            }

            return GetOpenHardwareCpuTemp();
        }

        /// <summary>
        /// Looks at the first CPU device only and scans its temperature sensors in order, returning
        /// the first nonzero reading. A temperature sensor reading null or zero instead triggers a
        /// search of the sub-devices for a nonzero temperature; if none is found, the scan moves on
        /// to the next sensor. Reaching the end of that device's sensors yields "No Sensor Found"
        /// without looking at further CPU devices.
        /// </summary>
        private string GetLibreCpuTemp()
        {
            foreach (var device in computer.Hardware)
            {
                if (device.HardwareType == HardwareType.Cpu)
                {
                    device.Update();

                    foreach (var sensor in device.Sensors)
                    {
                        if (sensor.SensorType == SensorType.Temperature)
                        {
                            if (sensor.Value == null || sensor.Value == 0)
                            {
                                foreach (var subDevice in device.SubHardware)
                                {
                                    subDevice.Update();
                                    foreach (var subSensor in subDevice.Sensors)
                                        if (subSensor.SensorType == SensorType.Temperature)
                                            if (subSensor.Value != null && subSensor.Value != 0)
                                                return FormatCpuTemp(subSensor.Value.Value);
                                }
                            }
                            else
                            {
                                return FormatCpuTemp(sensor.Value.Value);
                            }
                        }
                    }

                    return "No Sensor Found";
                }
            }

            return "No CPU hardware found";
        }

        /// <summary>
        /// Each call builds a fresh OpenHardwareMonitor Computer, enables CPU reading, opens it and
        /// walks its CPU devices. The finally block closes it on every exit, including the early
        /// return from the catch. Device kinds are compared through their text "Cpu" because the
        /// enum type is reached only through reflection.
        /// </summary>
        private string GetOpenHardwareCpuTemp()
        {
            var computerType = GetOpenHardwareComputerType();
            if (computerType == null) return "No Sensor Found";

            var openComputer = Activator.CreateInstance(computerType);
            if (openComputer == null) return "No Sensor Found";

            try
            {
                computerType.GetProperty("IsCpuEnabled")?.SetValue(openComputer, true);
                computerType.GetMethod("Open", new[] { typeof(bool) })?.Invoke(openComputer, new object[] { false });

                if (computerType.GetProperty("Hardware")?.GetValue(openComputer) is IEnumerable hardware)
                {
                    foreach (var device in hardware)
                    {
                        var hardwareType = device.GetType().GetProperty("HardwareType")?.GetValue(device)?.ToString();
                        if (hardwareType != "Cpu") continue;

                        var temperature = GetOpenHardwareCpuTempFromHardware(device);
                        if (temperature != "No Sensor Found") return temperature;
                    }
                }
            }
            catch
            {
                return "No Sensor Found";
            }
            finally
            {
                computerType.GetMethod("Close")?.Invoke(openComputer, null);
            }

            return "No Sensor Found";
        }

        private Type? GetOpenHardwareComputerType()
        {
            // First asks for the type by assembly-qualified name, which covers an assembly that is
            // already loaded. Otherwise the first existing file among three candidate paths under
            // the application folder is loaded and the lookup repeated; only that first existing
            // file is tried.
            var loadedType = Type.GetType("OpenHardwareMonitor.Hardware.Computer, OpenHardwareMonitorLib");
            if (loadedType != null) return loadedType;

            var paths = new[]
            {
                Path.Combine(AppContext.BaseDirectory, "OpenHardwareMonitorLib.dll"),
                Path.Combine(AppContext.BaseDirectory, "Libs", "OpenHardwareMonitorLib", "OpenHardwareMonitorLib.dll"),
                Path.Combine(AppContext.BaseDirectory, "Libs", "OpenHardwareMonitorLib.dll")
            };

            foreach (var path in paths)
            {
                if (!File.Exists(path)) continue;

                Assembly.LoadFrom(path);
                return Type.GetType("OpenHardwareMonitor.Hardware.Computer, OpenHardwareMonitorLib");
            }

            return null;
        }

        /// <summary>
        /// Depth-first search: the device is updated and its own temperature sensors are checked
        /// for a nonzero float. Only then is each sub-device searched recursively, and the first
        /// formatted reading found is returned.
        /// </summary>
        private string GetOpenHardwareCpuTempFromHardware(object openHardware)
        {
            openHardware.GetType().GetMethod("Update")?.Invoke(openHardware, null);

            if (openHardware.GetType().GetProperty("Sensors")?.GetValue(openHardware) is IEnumerable sensors)
            {
                foreach (var sensor in sensors)
                {
                    var sensorType = sensor.GetType().GetProperty("SensorType")?.GetValue(sensor)?.ToString();
                    if (sensorType != "Temperature") continue;

                    var value = sensor.GetType().GetProperty("Value")?.GetValue(sensor);
                    if (value is float temperature && temperature != 0) return FormatCpuTemp(temperature);
                }
            }

            if (openHardware.GetType().GetProperty("SubHardware")?.GetValue(openHardware) is IEnumerable subHardware)
            {
                foreach (var device in subHardware)
                {
                    var temperature = GetOpenHardwareCpuTempFromHardware(device);
                    if (temperature != "No Sensor Found") return temperature;
                }
            }

            return "No Sensor Found";
        }

        /// <summary>
        /// Keeps two decimals using the current culture, so 45.678 becomes "Cpu Temp 45.68".
        /// </summary>
        private string FormatCpuTemp(float temperature)
        {
            return "Cpu Temp " + temperature.ToString("0.00");
        }

        /// <summary>
        /// Unlike CpuFrequency.Open, this lets exceptions reach the caller.
        /// </summary>
        public void Open()
        {
            computer.Open();
        }

        /// <summary>
        /// Exceptions from closing are swallowed, so Dispose always completes.
        /// </summary>
        public void Close()
        {
            try
            {
                computer.Close();
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }
    }
}
