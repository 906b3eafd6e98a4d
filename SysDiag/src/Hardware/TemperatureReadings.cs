using System;
using System.Collections.Generic;

namespace Hardware;

public sealed record SensorReading(string Name, float Value);

public sealed record CpuTelemetryReading(
    string Name,
    float? AverageClockMhz,
    float? MaxClockMhz,
    float? BusClockMhz,
    float? LoadPercent,
    float? TemperatureCelsius,
    IReadOnlyList<SensorReading> ClockSensors,
    IReadOnlyList<SensorReading> LoadSensors,
    IReadOnlyList<SensorReading> TemperatureSensors)
{
    public float? DisplayClockMhz => AverageClockMhz ?? MaxClockMhz;
}

public sealed record GpuTemperatureReading(
    string Name,
    float? CoreCelsius,
    float? HotSpotCelsius,
    string SensorName,
    float? CoreClockMhz,
    float? MemoryClockMhz,
    float? ShaderClockMhz,
    float? LoadPercent,
    string Vendor,
    IReadOnlyList<SensorReading>? TemperatureSensors,
    IReadOnlyList<SensorReading>? ClockSensors,
    IReadOnlyList<SensorReading>? LoadSensors,
    float? MemoryCelsius,
    ulong? DedicatedMemoryUsedBytes,
    ulong? SharedMemoryUsedBytes);

public sealed record TemperatureSnapshot(
    IReadOnlyList<CpuTelemetryReading> CpuTelemetry,
    IReadOnlyList<GpuTemperatureReading> GpuReadings,
    DateTime Timestamp);
