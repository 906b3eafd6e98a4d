using Hardware;
using LibreHardwareMonitor.Hardware;

namespace SysDiag.Tests;

// TemperatureMonitor reads the LibreHardwareMonitor stand-in (this machine's /proc/cpuinfo clocks)
// and SysDiagSensorWorker.exe beside the app, which a small script plays here.
public sealed class TemperatureMonitorTests
{
    private static readonly string WorkerPath = Path.Combine(AppContext.BaseDirectory, "SysDiagSensorWorker.exe");

    [Fact]
    public void ReadBuildsTheSnapshotFromTheSensors()
    {
        var computer = new Computer { IsCpuEnabled = true };
        computer.Open();
        var cpu = computer.Hardware.Single(hardware => hardware.HardwareType == HardwareType.Cpu);

        using var monitor = new TemperatureMonitor();
        var snapshot = monitor.Read();

        var reading = Assert.Single(snapshot.CpuTelemetry);
        Assert.Equal(cpu.Name, reading.Name);
        Assert.Equal(
            cpu.Sensors.Where(sensor => sensor.SensorType == SensorType.Clock).Select(sensor => sensor.Name),
            reading.ClockSensors.Select(sensor => sensor.Name));
        Assert.Equal(reading.ClockSensors.Average(sensor => sensor.Value), reading.AverageClockMhz);
        Assert.Equal(reading.ClockSensors.Max(sensor => sensor.Value), reading.MaxClockMhz);
        Assert.Null(reading.BusClockMhz);
    }

    [Fact]
    public void ReadKeepsTheLastGoodWorkerReadingWhenTheWorkerFails()
    {
        File.WriteAllText(WorkerPath, """
            #!/bin/sh
            read command
            echo '{"Ok":true,"AverageFrequency":"3600 MHz","BusSpeed":"100 MHz","CoreFrequencies":["Core #1 3600 MHz"],"CpuTemperature":"Cpu Temp 45.00","Error":null}'
            read command
            echo 'not a reading'
            read command
            """);
        File.SetUnixFileMode(WorkerPath, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        try
        {
            using var monitor = new TemperatureMonitor();

            var good = monitor.Read();
            var afterFailure = monitor.Read();

            Assert.Equal(100f, Assert.Single(good.CpuTelemetry).BusClockMhz);
            Assert.Equal(100f, Assert.Single(afterFailure.CpuTelemetry).BusClockMhz);
        }
        finally
        {
            File.Delete(WorkerPath);
        }
    }
}
