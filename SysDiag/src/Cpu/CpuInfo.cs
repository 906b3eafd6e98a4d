/*
 * Wraps a CpuTemperature reader: the reader is opened on construction, polled on each Temperature
 * read, and disposed by Dispose, which ignores any error it throws.
 */
using Hardware;
using HardwareType = LibreHardwareMonitor.Hardware.HardwareType;
using IHardware = LibreHardwareMonitor.Hardware.IHardware;
using ISensor = LibreHardwareMonitor.Hardware.ISensor;
using SensorType = LibreHardwareMonitor.Hardware.SensorType;

namespace Cpu
{
    public class CpuInfo : System.IDisposable
    {
        private readonly CpuTemperature cpuTemperature = new CpuTemperature();

        public CpuInfo()
        {
            cpuTemperature.Open();
        }

        /// <summary>
        /// Asks the reader again on every access; nothing is cached.
        /// </summary>
        public string Temperature => cpuTemperature.GetCpuTemp();

        public void Dispose()
        {
            try
            {
                cpuTemperature.Dispose();
            }
            catch
            {
            }

            System.GC.SuppressFinalize(this);
        }
    }
}
