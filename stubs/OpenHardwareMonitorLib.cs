// Stand-in for the OpenHardwareMonitorLib package (namespace OpenHardwareMonitor.Hardware), which no
// package registry here serves. It holds only the members SysDiag calls, and reports no hardware: the
// CPU readings this machine offers come through the LibreHardwareMonitor stand-in.
namespace OpenHardwareMonitor.Hardware;

public enum HardwareType
{
    Cpu
}

public enum SensorType
{
    Clock
}

public interface ISensor
{
    SensorType SensorType { get; }
    string Name { get; }
    float? Value { get; }
}

public interface IHardware
{
    HardwareType HardwareType { get; }
    ISensor[] Sensors { get; }
    void Update();
}

public class Computer
{
    public bool IsCpuEnabled { get; set; }

    public IHardware[] Hardware { get; } = [];

    public void Open(bool allowRing0)
    {
    }

    public void Close()
    {
    }
}
