/*
 * Collects CPU and GPU readings into a TemperatureSnapshot each time Read is called, drawing on
 * several sources and filling each gap from the next. Sensors come first from a
 * LibreHardwareMonitor Computer that the constructor opens and warms up; any hardware whose update
 * throws is disabled by key and skipped after that. CPU values are then topped up from a
 * long-running helper process that answers one JSON line per request, and from WMI processor and
 * performance-counter queries. GPU values are topped up from two separate fallback readers. Apart
 * from the constructor, state is only touched under one lock by Read and Dispose, and Dispose
 * stops the helper before it closes the Computer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using LibreHardwareMonitor.Hardware;

namespace Hardware;

/// <summary>
/// Must be disposed to stop the helper process and close the Computer; after Dispose, Read throws
/// ObjectDisposedException.
/// </summary>
public sealed class TemperatureMonitor : IDisposable
{
    /// <summary>
    /// Single lock taken by Read and Dispose, so a snapshot is never built while the helper process
    /// or the Computer is being torn down.
    /// </summary>
    private readonly object sync = new();
    private readonly Computer computer;
    /// <summary>
    /// Keys of the form type|name for hardware whose update threw, compared case-insensitively;
    /// keys are only ever added, so a disabled node stays disabled for the life of the monitor.
    /// </summary>
    private readonly HashSet<string> disabledHardwareUpdateKeys = new(StringComparer.OrdinalIgnoreCase);
    private TemperatureSnapshot lastSnapshot;
    /// <summary>
    /// The helper process and its redirected streams are set together in EnsureSensorWorker and
    /// cleared together in CloseSensorWorker; a null in any of them makes the next request start
    /// over.
    /// </summary>
    private Process? sensorWorkerProcess;
    private StreamWriter? sensorWorkerInput;
    private StreamReader? sensorWorkerOutput;
    /// <summary>
    /// Last helper reading that had at least one value; it is served whenever the helper does not
    /// answer, so CPU values from this source can be stale until a later request succeeds.
    /// </summary>
    private CpuLiveReading? lastV2CpuWorkerReading;
    /// <summary>
    /// MinValue means no block; a failed start or request sets it two seconds ahead, and
    /// EnsureSensorWorker refuses to start a new helper until then.
    /// </summary>
    private DateTime sensorWorkerRestartBlockedUntilUtc = DateTime.MinValue;
    /// <summary>
    /// Set inside the lock only after the helper and the Computer are closed.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Enables only the CPU, GPU and motherboard sensor groups. If opening or warming up throws,
    /// Dispose closes the Computer before the exception is rethrown to the caller.
    /// </summary>
    public TemperatureMonitor()
    {
        computer = new Computer
        {
            IsCpuEnabled = true,
            IsGpuEnabled = true,
            IsMotherboardEnabled = true,
            IsMemoryEnabled = false,
            IsStorageEnabled = false,
            IsNetworkEnabled = false,
            IsControllerEnabled = false,
            IsBatteryEnabled = false,
            IsPsuEnabled = false
        };

        try
        {
            computer.Open();
            WarmUpSensors();
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public TemperatureSnapshot Read()
    {
        // Same as the overload below, with a token that never cancels.
        return Read(CancellationToken.None);
    }

    /// <summary>
    /// Updates every enabled hardware node, then reads CPU and GPU telemetry into a fresh snapshot.
    /// Cancellation is only checked between steps, so a step already running is not interrupted,
    /// for example a WMI query or the wait of up to 1500 ms on the helper.
    /// </summary>
    public TemperatureSnapshot Read(CancellationToken cancellationToken)
    {
        // Checked before taking the lock and again after it, since waiting for a concurrent Read
        // can take some time.
        cancellationToken.ThrowIfCancellationRequested();
        lock (sync)
        {
            ObjectDisposedException.ThrowIf(disposed, this);
            cancellationToken.ThrowIfCancellationRequested();

            foreach (var hardware in computer.Hardware)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A failure here disables that hardware key; ReadCpuTelemetry then leaves such
                // CPUs out entirely.
                TryUpdateHardware(hardware);
            }

            cancellationToken.ThrowIfCancellationRequested();
            var cpuTelemetry = ReadCpuTelemetry();
            cancellationToken.ThrowIfCancellationRequested();
            var gpuReadings = ReadGpuTelemetry();
            cancellationToken.ThrowIfCancellationRequested();

            lastSnapshot = new TemperatureSnapshot(cpuTelemetry, gpuReadings, DateTime.Now);
            return lastSnapshot;
        }
    }

    /// <summary>
    /// Calling it twice does no harm: the second call sees the flag and returns at once, and from
    /// then on Read throws ObjectDisposedException.
    /// </summary>
    public void Dispose()
    {
        lock (sync)
        {
            if (disposed)
            {
                return;
            }

            CloseSensorWorker();
            CloseHardwareComputer();
            disposed = true;
        }

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Clears the three fields before shutting down, so whatever fails below, the monitor already
    /// sees no helper and EnsureSensorWorker starts over. Sends an exit line, waits 500 ms and then
    /// kills the whole process tree. Every error is swallowed, and the two streams and the process
    /// object are each disposed in their own try, so one failing Dispose does not skip the others.
    /// </summary>
    private void CloseSensorWorker()
    {
        var process = sensorWorkerProcess;
        var input = sensorWorkerInput;
        var output = sensorWorkerOutput;
        sensorWorkerProcess = null;
        sensorWorkerInput = null;
        sensorWorkerOutput = null;

        try
        {
            if (process is not null && !process.HasExited)
            {
                try
                {
                    input?.WriteLine("exit");
                    input?.Flush();
                }
                catch
                {
                }

                if (!process.WaitForExit(500))
                {
                    process.Kill(true);
                }
            }
        }
        catch
        {
        }
        finally
        {
            try { input?.Dispose(); } catch { }
            try { output?.Dispose(); } catch { }
            try { process?.Dispose(); } catch { }
        }
    }

    /// <summary>
    /// Close errors are ignored so that Dispose always goes on to set the disposed flag.
    /// </summary>
    private void CloseHardwareComputer()
    {
        try
        {
            computer.Close();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Builds one entry per CPU in three layers. LibreHardwareMonitor CPUs that are not disabled
    /// supply clocks, load and temperature. The helper process then fills only values that are
    /// still null or empty. WMI fills clocks and load last but never temperature. WMI is queried
    /// first so that its processor names are ready when the helper merge has to name an entry for a
    /// list that is still empty.
    /// </summary>
    private List<CpuTelemetryReading> ReadCpuTelemetry()
    {
        var readings = new List<CpuTelemetryReading>();
        var windowsCpuFallbacks = ReadWindowsCpuFallbacks();
        var cpuSensorHardware = computer.Hardware
            .Where(hardware => hardware.HardwareType == HardwareType.Cpu && !IsHardwareUpdateDisabled(hardware))
            .ToList();

        foreach (var hardware in cpuSensorHardware)
        {
            var liveReading = ReadCpuLiveReading(hardware);
            var loadSensors = GetSensors(hardware, SensorType.Load)
                .Where(sensor => IsValidPercent(sensor.Value))
                .ToList();
            // The first listed name that is present wins, else the highest load; for example,
            // unnamed loads of 12, 40 and 7 give 40.
            var loadSensor = FindPreferredSensor(loadSensors, "CPU Total", "CPU Package", "Total")
                ?? loadSensors.OrderByDescending(sensor => sensor.Value).FirstOrDefault();

            // A CPU node with no valid clock, temperature or load is dropped here, so it neither
            // shows up as an empty entry nor takes up a WMI fallback slot.
            if (!liveReading.HasReadings && loadSensor is null && loadSensors.Count == 0)
            {
                continue;
            }

            // Only the one chosen temperature is kept as a sensor list, under a generic name, not
            // every temperature sensor of the CPU.
            var temperatureReadings = CreateCpuTemperatureReadings(liveReading);
            readings.Add(new CpuTelemetryReading(
                hardware.Name,
                liveReading.AverageClockMhz,
                liveReading.MaxClockMhz,
                liveReading.BusClockMhz,
                loadSensor?.Value,
                liveReading.TemperatureCelsius,
                liveReading.ClockSensors,
                ToSensorReadings(loadSensors),
                temperatureReadings));
        }

        // The helper is asked on every Read, even when LibreHardwareMonitor already gave every
        // value; a failed request yields the last good helper reading.
        var v2Cpu = ReadV2CpuLiveReading();
        if (v2Cpu.HasReadings)
        {
            MergeV2CpuTelemetry(readings, v2Cpu, windowsCpuFallbacks);
        }

        return MergeCpuLoadTelemetry(readings, windowsCpuFallbacks);
    }

    /// <summary>
    /// When there are no CPU entries yet, creates one named after the first WMI processor (or CPU),
    /// holding the helper's clocks and temperature and no load. Otherwise the single helper reading
    /// fills the gaps of every entry alike, so each socket lacking a value gets the same helper
    /// value. Values already present are never replaced.
    /// </summary>
    private static void MergeV2CpuTelemetry(
        List<CpuTelemetryReading> readings,
        CpuLiveReading v2Cpu,
        IReadOnlyList<CpuTelemetryReading> windowsFallbacks)
    {
        if (readings.Count == 0)
        {
            readings.Add(new CpuTelemetryReading(
                windowsFallbacks.FirstOrDefault()?.Name ?? "CPU",
                v2Cpu.AverageClockMhz,
                v2Cpu.MaxClockMhz,
                v2Cpu.BusClockMhz,
                null,
                v2Cpu.TemperatureCelsius,
                v2Cpu.ClockSensors,
                Array.Empty<SensorReading>(),
                CreateCpuTemperatureReadings(v2Cpu)));
            return;
        }

        for (var index = 0; index < readings.Count; index++)
        {
            var reading = readings[index];
            readings[index] = reading with
            {
                AverageClockMhz = reading.AverageClockMhz ?? v2Cpu.AverageClockMhz,
                MaxClockMhz = reading.MaxClockMhz ?? v2Cpu.MaxClockMhz,
                BusClockMhz = reading.BusClockMhz ?? v2Cpu.BusClockMhz,
                TemperatureCelsius = reading.TemperatureCelsius ?? v2Cpu.TemperatureCelsius,
                ClockSensors = reading.ClockSensors.Count == 0 ? v2Cpu.ClockSensors : reading.ClockSensors,
                TemperatureSensors = reading.TemperatureSensors.Count == 0
                    ? CreateCpuTemperatureReadings(v2Cpu)
                    : reading.TemperatureSensors
            };
        }
    }

    /// <summary>
    /// Reduces one CPU node, sub-hardware included, to a CpuLiveReading. Clocks outside (0, 100000)
    /// MHz are dropped. The bus clock is the first clock whose name contains Bus or BCLK. The core
    /// clocks are the rest, minus memory, fabric and uncore names, and they give the average and
    /// maximum. Temperature is the first preferred name present, in listed order, else the hottest
    /// valid sensor; for example, Core #1 at 61 and Core #2 at 66 with no preferred name give 66.
    /// </summary>
    private static CpuLiveReading ReadCpuLiveReading(IHardware hardware)
    {
        var clockSensors = GetSensors(hardware, SensorType.Clock)
            .Where(sensor => IsValidClock(sensor.Value))
            .ToList();
        var coreClockSensors = clockSensors
            .Where(sensor => IsCpuCoreClockSensor(sensor.Name))
            .ToList();
        var busSensor = clockSensors.FirstOrDefault(sensor => IsCpuBusClockSensor(sensor.Name));

        var temperatureSensors = GetSensors(hardware, SensorType.Temperature)
            .Where(sensor => IsValidTemperature(sensor.Value))
            .ToList();
        var temperatureSensor = FindPreferredSensor(
            temperatureSensors,
            "CPU Package",
            "CPU CCD #1",
            "Core Max",
            "CPU Core",
            "Tctl/Tdie")
            ?? temperatureSensors.OrderByDescending(sensor => sensor.Value).FirstOrDefault();

        return new CpuLiveReading(
            AverageValue(coreClockSensors),
            MaxValue(coreClockSensors),
            busSensor?.Value,
            temperatureSensor?.Value,
            ToSensorReadings(coreClockSensors));
    }

    private static List<CpuTelemetryReading> MergeCpuFallbackTelemetry(List<CpuTelemetryReading> readings)
    {
        return MergeCpuFallbackTelemetry(readings, ReadWindowsCpuFallbacks());
    }

    /// <summary>
    /// Merges WMI processor entries into the CPU list. With no live entries, the WMI entries are
    /// returned with clocks and temperatures cleared, so only their load values and load sensors
    /// remain. Otherwise each live entry is paired with one WMI entry through FindCpuFallback, and
    /// only null or empty clock and load fields are filled. Temperatures are left alone, and WMI
    /// entries left unpaired are not added.
    /// </summary>
    private static List<CpuTelemetryReading> MergeCpuLoadTelemetry(
        List<CpuTelemetryReading> readings,
        IReadOnlyList<CpuTelemetryReading> fallbacks)
    {
        if (fallbacks.Count == 0)
        {
            return readings;
        }

        if (readings.Count == 0)
        {
            return fallbacks.Select(fallback => fallback with
            {
                AverageClockMhz = null,
                MaxClockMhz = null,
                BusClockMhz = null,
                TemperatureCelsius = null,
                ClockSensors = Array.Empty<SensorReading>(),
                TemperatureSensors = Array.Empty<SensorReading>()
            }).ToList();
        }

        // One flag per WMI entry, so that no WMI entry is paired with two live CPUs.
        var usedFallbacks = new bool[fallbacks.Count];
        for (var index = 0; index < readings.Count; index++)
        {
            var fallback = FindCpuFallback(readings[index], fallbacks, usedFallbacks, index);
            if (fallback is null)
            {
                continue;
            }

            var reading = readings[index];
            readings[index] = reading with
            {
                AverageClockMhz = reading.AverageClockMhz ?? fallback.AverageClockMhz,
                MaxClockMhz = reading.MaxClockMhz ?? fallback.MaxClockMhz,
                BusClockMhz = reading.BusClockMhz ?? fallback.BusClockMhz,
                LoadPercent = reading.LoadPercent ?? fallback.LoadPercent,
                ClockSensors = reading.ClockSensors.Count == 0 ? fallback.ClockSensors : reading.ClockSensors,
                LoadSensors = reading.LoadSensors.Count == 0 ? fallback.LoadSensors : reading.LoadSensors
            };
        }

        return readings;
    }

    private static List<CpuTelemetryReading> MergeCpuFallbackTelemetry(
        List<CpuTelemetryReading> readings,
        IReadOnlyList<CpuTelemetryReading> fallbacks)
    {
        if (fallbacks.Count == 0)
        {
            return readings;
        }

        var usedFallbacks = new bool[fallbacks.Count];
        for (var index = 0; index < readings.Count; index++)
        {
            var fallback = FindCpuFallback(readings[index], fallbacks, usedFallbacks, index);
            if (fallback is null)
            {
                continue;
            }

            var reading = readings[index];
            readings[index] = reading with
            {
                AverageClockMhz = reading.AverageClockMhz ?? fallback.AverageClockMhz,
                MaxClockMhz = reading.MaxClockMhz ?? fallback.MaxClockMhz,
                LoadPercent = reading.LoadPercent ?? fallback.LoadPercent,
                TemperatureCelsius = reading.TemperatureCelsius ?? fallback.TemperatureCelsius,
                ClockSensors = reading.ClockSensors.Count == 0 ? fallback.ClockSensors : reading.ClockSensors,
                LoadSensors = reading.LoadSensors.Count == 0 ? fallback.LoadSensors : reading.LoadSensors,
                TemperatureSensors = reading.TemperatureSensors.Count == 0 ? fallback.TemperatureSensors : reading.TemperatureSensors
            };
        }

        for (var index = 0; index < fallbacks.Count; index++)
        {
            if (!usedFallbacks[index] && HasLiveCpuTelemetry(fallbacks[index]))
            {
                readings.Add(fallbacks[index]);
            }
        }

        return readings;
    }

    /// <summary>
    /// Picks an unused WMI entry for one live CPU. It tries, in order, the first entry whose
    /// normalized name contains or is contained in the live name, then the entry at the same list
    /// position, then the first unused one. The chosen index is marked used. Returns null only when
    /// every entry is taken; for example, two live CPUs and one WMI entry leave the second CPU with
    /// no fallback.
    /// </summary>
    private static CpuTelemetryReading? FindCpuFallback(
        CpuTelemetryReading reading,
        IReadOnlyList<CpuTelemetryReading> fallbacks,
        bool[] usedFallbacks,
        int preferredIndex)
    {
        var matchIndex = -1;
        for (var index = 0; index < fallbacks.Count; index++)
        {
            if (usedFallbacks[index])
            {
                continue;
            }

            var readingName = NormalizeCpuName(reading.Name);
            var fallbackName = NormalizeCpuName(fallbacks[index].Name);
            // Empty normalized names are excluded because an empty string is contained in every
            // string and would match anything.
            if (readingName.Length > 0 &&
                fallbackName.Length > 0 &&
                (readingName.Contains(fallbackName, StringComparison.OrdinalIgnoreCase) ||
                    fallbackName.Contains(readingName, StringComparison.OrdinalIgnoreCase)))
            {
                matchIndex = index;
                break;
            }
        }

        if (matchIndex < 0 && preferredIndex < fallbacks.Count && !usedFallbacks[preferredIndex])
        {
            matchIndex = preferredIndex;
        }

        if (matchIndex < 0)
        {
            matchIndex = Array.FindIndex(usedFallbacks, used => !used);
        }

        if (matchIndex < 0)
        {
            return null;
        }

        usedFallbacks[matchIndex] = true;
        return fallbacks[matchIndex];
    }

    /// <summary>
    /// Removes trademark marks and the words CPU and Processor, case-insensitively, so names from
    /// the two sources can still contain one another; for example, 'Foo(TM) 8-Core Processor'
    /// becomes 'Foo 8-Core'.
    /// </summary>
    private static string NormalizeCpuName(string name)
    {
        return name
            .Replace("(R)", "", StringComparison.OrdinalIgnoreCase)
            .Replace("(TM)", "", StringComparison.OrdinalIgnoreCase)
            .Replace("CPU", "", StringComparison.OrdinalIgnoreCase)
            .Replace("Processor", "", StringComparison.OrdinalIgnoreCase)
            .Trim();
    }

    private static bool HasLiveCpuTelemetry(CpuTelemetryReading reading)
    {
        return reading.DisplayClockMhz.HasValue ||
            reading.LoadPercent.HasValue ||
            reading.TemperatureCelsius.HasValue ||
            reading.ClockSensors.Count > 0 ||
            reading.LoadSensors.Count > 0 ||
            reading.TemperatureSensors.Count > 0;
    }

    /// <summary>
    /// Returns the helper's current CPU reading. When the helper is unavailable, times out or
    /// answers with Ok false, it returns the last reading that had values, and before any good
    /// answer it returns an all-empty reading. A good answer with no usable values is returned but
    /// does not replace the cached one.
    /// </summary>
    private CpuLiveReading ReadV2CpuLiveReading()
    {
        var workerReading = ReadSensorWorkerCpuLiveResult();
        if (workerReading is not { Ok: true })
        {
            return lastV2CpuWorkerReading ?? CreateEmptyCpuLiveReading();
        }

        var reading = BuildCpuLiveReading(workerReading);
        if (reading.HasReadings)
        {
            lastV2CpuWorkerReading = reading;
        }

        return reading;
    }

    private static CpuLiveReading CreateEmptyCpuLiveReading() =>
        new(null, null, null, null, Array.Empty<SensorReading>());

    /// <summary>
    /// Sends one cpu-live request line and waits up to 1500 ms for one response line, which is
    /// deserialized as JSON. A timeout, a blank line or any exception restarts the helper behind a
    /// two-second block and returns null. Because the old process and its streams are thrown away,
    /// a late answer cannot be read as the reply to the next request.
    /// </summary>
    private SensorWorkerCpuLiveResult? ReadSensorWorkerCpuLiveResult()
    {
        if (!EnsureSensorWorker())
        {
            return null;
        }

        try
        {
            sensorWorkerInput!.WriteLine("cpu-live");
            sensorWorkerInput.Flush();

            // Pairing ReadLineAsync with Task.Delay bounds the wait; a plain ReadLine would hold
            // the lock for as long as the helper stays silent.
            var response = sensorWorkerOutput!.ReadLineAsync();
            var completed = Task.WhenAny(response, Task.Delay(TimeSpan.FromMilliseconds(1500))).GetAwaiter().GetResult();
            if (!ReferenceEquals(completed, response))
            {
                RestartSensorWorkerAfterFailure();
                return null;
            }

            var line = response.GetAwaiter().GetResult();
            if (string.IsNullOrWhiteSpace(line))
            {
                RestartSensorWorkerAfterFailure();
                return null;
            }

            // Under default System.Text.Json options, JSON keys must match the record's property
            // names exactly. A line holding the JSON literal null gives null, which the caller
            // treats like a failure.
            return JsonSerializer.Deserialize<SensorWorkerCpuLiveResult>(line);
        }
        catch
        {
            RestartSensorWorkerAfterFailure();
            return null;
        }
    }

    /// <summary>
    /// Reuses the running helper when all three handles are set and the process has not exited.
    /// Otherwise it clears what is left and, unless a restart block is in effect, starts the helper
    /// executable from the app's base directory with the --server argument, redirected stdin and
    /// stdout and no window. A missing executable returns false without setting a block, so the
    /// file check repeats on every Read; a failed start sets a two-second block.
    /// </summary>
    private bool EnsureSensorWorker()
    {
        if (sensorWorkerProcess is not null &&
            !sensorWorkerProcess.HasExited &&
            sensorWorkerInput is not null &&
            sensorWorkerOutput is not null)
        {
            return true;
        }

        CloseSensorWorker();
        if (DateTime.UtcNow < sensorWorkerRestartBlockedUntilUtc)
        {
            return false;
        }

        var executablePath = Path.Combine(AppContext.BaseDirectory, "SysDiagSensorWorker.exe");
        if (!File.Exists(executablePath))
        {
            return false;
        }

        try
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = executablePath,
                    Arguments = "--server",
                    WorkingDirectory = AppContext.BaseDirectory,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };

            process.Start();
            sensorWorkerProcess = process;
            sensorWorkerInput = process.StandardInput;
            sensorWorkerOutput = process.StandardOutput;
            return true;
        }
        catch
        {
            CloseSensorWorker();
            sensorWorkerRestartBlockedUntilUtc = DateTime.UtcNow.AddSeconds(2);
            return false;
        }
    }

    /// <summary>
    /// The block is set before closing so that EnsureSensorWorker starts no new helper during the
    /// next two seconds; meanwhile ReadV2CpuLiveReading serves the cached reading.
    /// </summary>
    private void RestartSensorWorkerAfterFailure()
    {
        sensorWorkerRestartBlockedUntilUtc = DateTime.UtcNow.AddSeconds(2);
        CloseSensorWorker();
    }

    /// <summary>
    /// Turns the helper's text fields into numbers. Each per-core string that yields a valid MHz
    /// value becomes a named clock sensor, and their maximum and mean become the clock values; for
    /// example, 4200 and 3800 MHz give a maximum of 4200 and an average of 4000. Only when no core
    /// string parses is the average-frequency string used, for both average and maximum.
    /// Temperature is the first number in its string, kept only if it lies in (0, 150).
    /// </summary>
    private static CpuLiveReading BuildCpuLiveReading(SensorWorkerCpuLiveResult result)
    {
        var clockSensors = new List<SensorReading>();
        float? averageClock = null;
        float? maxClock = null;
        float? busClock = null;
        float? temperature = null;

        foreach (var frequency in result.CoreFrequencies)
        {
            if (TryExtractFrequencyMhz(frequency, out var clock))
            {
                clockSensors.Add(new SensorReading(ExtractFrequencyName(frequency), clock));
            }
        }

        if (clockSensors.Count > 0)
        {
            maxClock = clockSensors.Max(sensor => sensor.Value);
            averageClock = clockSensors.Average(sensor => sensor.Value);
        }
        else if (TryExtractFrequencyMhz(result.AverageFrequency, out var averageFallback))
        {
            averageClock = averageFallback;
            maxClock = averageFallback;
        }

        if (TryExtractFrequencyMhz(result.BusSpeed, out var bus))
        {
            busClock = bus;
        }

        if (TryExtractFirstNumber(result.CpuTemperature, out var cpuTemperature) &&
            IsValidTemperature(cpuTemperature))
        {
            temperature = cpuTemperature;
        }

        return new CpuLiveReading(averageClock, maxClock, busClock, temperature, clockSensors);
    }

    private static IReadOnlyList<SensorReading> CreateCpuTemperatureReadings(CpuLiveReading reading)
    {
        if (!reading.TemperatureCelsius.HasValue)
        {
            return Array.Empty<SensorReading>();
        }

        return new List<SensorReading> { new("CPU temperature", reading.TemperatureCelsius.Value) };
    }

    /// <summary>
    /// Reads a number with an optional MHz or GHz unit, MHz winning when both appear, and returns
    /// it in MHz if it lies in (0, 100000). The number just before the unit is used; with no unit,
    /// or a unit at index 0, the first number in the string is taken as MHz. For example, in 'Core
    /// 1: 4.2 GHz' the unit is found at index 12, 4.2 is read backwards from there, and 4.2 × 1000
    /// gives 4200.
    /// </summary>
    private static bool TryExtractFrequencyMhz(string? value, out float mhz)
    {
        mhz = 0;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var unitIndex = value.LastIndexOf("MHz", StringComparison.OrdinalIgnoreCase);
        var isGhz = false;
        if (unitIndex < 0)
        {
            unitIndex = value.LastIndexOf("GHz", StringComparison.OrdinalIgnoreCase);
            isGhz = unitIndex >= 0;
        }

        var found = unitIndex > 0
            ? TryExtractNumberBefore(value, unitIndex, out mhz)
            : TryExtractFirstNumber(value, out mhz);

        if (!found)
        {
            return false;
        }

        if (isGhz)
        {
            mhz *= 1000f;
        }

        return IsValidClock(mhz);
    }

    /// <summary>
    /// Skips whitespace leftwards from just before endExclusive, then gathers digits, dots and
    /// commas while walking further left, and parses that run in invariant culture with commas read
    /// as dots. Returns false when the run holds no digit, as in '. MHz'.
    /// </summary>
    private static bool TryExtractNumberBefore(string value, int endExclusive, out float number)
    {
        number = 0;
        var end = endExclusive - 1;
        while (end >= 0 && char.IsWhiteSpace(value[end]))
        {
            end--;
        }

        var start = end;
        var hasNumber = false;
        while (start >= 0 && (char.IsDigit(value[start]) || value[start] == '.' || value[start] == ','))
        {
            hasNumber |= char.IsDigit(value[start]);
            start--;
        }

        if (!hasNumber)
        {
            return false;
        }

        var raw = value[(start + 1)..(end + 1)].Replace(',', '.');
        return float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
    }

    /// <summary>
    /// Returns the text before the number that comes before the unit, with spaces and a trailing
    /// colon, dash or bar removed; for example, 'Core 1: 4.2 GHz' gives 'Core 1'. With no unit the
    /// whole string is returned, and an empty label, as in '4200 MHz', becomes CPU core.
    /// </summary>
    private static string ExtractFrequencyName(string value)
    {
        var unitIndex = value.LastIndexOf("MHz", StringComparison.OrdinalIgnoreCase);
        if (unitIndex < 0)
        {
            unitIndex = value.LastIndexOf("GHz", StringComparison.OrdinalIgnoreCase);
        }

        if (unitIndex < 0)
        {
            return value;
        }

        var end = unitIndex - 1;
        while (end >= 0 && char.IsWhiteSpace(value[end]))
        {
            end--;
        }

        var start = end;
        while (start >= 0 && (char.IsDigit(value[start]) || value[start] == '.' || value[start] == ','))
        {
            start--;
        }

        var label = value[..(start + 1)].Trim().TrimEnd(':', '-', '|').Trim();
        return string.IsNullOrWhiteSpace(label) ? "CPU core" : label;
    }

    /// <summary>
    /// Gathers the first run of digits, dots and commas, with commas turned into dots, and stops at
    /// the first other character once the run has started; for example, 'Package 65.5 C' gives
    /// 65.5. A run without digits, or one that fails invariant parsing such as '1.2.3', returns
    /// false.
    /// </summary>
    private static bool TryExtractFirstNumber(string? value, out float number)
    {
        number = 0;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var normalized = string.Empty;
        var started = false;
        var hasDigit = false;
        foreach (var character in value)
        {
            if (char.IsDigit(character) || character == '.' || character == ',')
            {
                normalized += character == ',' ? '.' : character;
                started = true;
                hasDigit |= char.IsDigit(character);
            }
            else if (started)
            {
                break;
            }
        }

        return hasDigit && float.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
    }

    /// <summary>
    /// Any clock not named as bus, memory, fabric or uncore counts as a core clock.
    /// </summary>
    private static bool IsCpuCoreClockSensor(string name)
    {
        return !IsCpuBusClockSensor(name) &&
            !name.Contains("Memory", StringComparison.OrdinalIgnoreCase) &&
            !name.Contains("Fabric", StringComparison.OrdinalIgnoreCase) &&
            !name.Contains("Uncore", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsCpuBusClockSensor(string name)
    {
        return name.Contains("Bus", StringComparison.OrdinalIgnoreCase) ||
            name.Contains("BCLK", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Sensors without a value are ignored; the result is null when none has a value.
    /// </summary>
    private static float? AverageValue(IEnumerable<ISensor> sensors)
    {
        var values = sensors
            .Where(sensor => sensor.Value.HasValue)
            .Select(sensor => sensor.Value!.Value)
            .ToList();

        return values.Count > 0 ? values.Average() : null;
    }

    /// <summary>
    /// Same filtering as AverageValue, but returns the largest value.
    /// </summary>
    private static float? MaxValue(IEnumerable<ISensor> sensors)
    {
        var values = sensors
            .Where(sensor => sensor.Value.HasValue)
            .Select(sensor => sensor.Value!.Value)
            .ToList();

        return values.Count > 0 ? values.Max() : null;
    }

    /// <summary>
    /// Builds one entry per Win32_Processor row. Performance-counter clocks and loads per logical
    /// processor are preferred; the row's CurrentClockSpeed and LoadPercentage are used only when
    /// its counter group gives none. MaxClockSpeed is added as a clock sensor whenever it is
    /// present, but it is not counted in the current average or maximum. Load is the mean of all
    /// load sensors kept. Query errors are swallowed, so rows read before an error are still
    /// returned.
    /// </summary>
    private static List<CpuTelemetryReading> ReadWindowsCpuFallbacks()
    {
        var readings = new List<CpuTelemetryReading>();
        var allClockSensors = new List<SensorReading>();
        var allLoadSensors = new List<SensorReading>();
        var processorCounters = ReadWindowsProcessorCounterGroups();
        try
        {
            using var searcher = new ManagementObjectSearcher(
                @"root\CIMV2",
                "SELECT DeviceID, Name, SocketDesignation, CurrentClockSpeed, MaxClockSpeed, LoadPercentage FROM Win32_Processor");
            var processorIndex = 0;
            foreach (ManagementObject item in searcher.Get())
            {
                // processorIndex is 1-based in the default name but 0-based in the default device
                // ID and in the counter-group lookup.
                processorIndex++;
                var name = item["Name"]?.ToString() ?? $"CPU {processorIndex}";
                var deviceId = item["DeviceID"]?.ToString() ?? $"CPU{processorIndex - 1}";
                var socket = item["SocketDesignation"]?.ToString() ?? deviceId;
                var counterGroup = FindWindowsProcessorCounterGroup(processorCounters, processorIndex - 1);
                var clockSensors = new List<SensorReading>();
                var loadSensors = new List<SensorReading>();
                var currentClockSensors = new List<SensorReading>();

                if (counterGroup is not null)
                {
                    clockSensors.AddRange(counterGroup.Clocks);
                    loadSensors.AddRange(counterGroup.Loads);
                    currentClockSensors.AddRange(counterGroup.Clocks);
                }

                if (currentClockSensors.Count == 0 &&
                    TryReadFloat(item["CurrentClockSpeed"], out var clock))
                {
                    var sensor = new SensorReading($"{socket} current clock", clock);
                    clockSensors.Add(sensor);
                    currentClockSensors.Add(sensor);
                }

                if (TryReadFloat(item["MaxClockSpeed"], out var maxClock))
                {
                    clockSensors.Add(new SensorReading($"{socket} max clock", maxClock));
                }

                if (loadSensors.Count == 0 &&
                    TryReadFloat(item["LoadPercentage"], out var load) &&
                    IsValidPercent(load))
                {
                    loadSensors.Add(new SensorReading($"{socket} load", load));
                }

                allClockSensors.AddRange(clockSensors);
                allLoadSensors.AddRange(loadSensors);

                readings.Add(new CpuTelemetryReading(
                    name,
                    currentClockSensors.Count == 0 ? null : currentClockSensors.Average(sensor => sensor.Value),
                    currentClockSensors.Count == 0 ? null : currentClockSensors.Max(sensor => sensor.Value),
                    null,
                    loadSensors.Count == 0 ? null : loadSensors.Average(sensor => sensor.Value),
                    null,
                    clockSensors,
                    loadSensors,
                    Array.Empty<SensorReading>()));
            }
        }
        catch
        {
        }

        // Reached when the query fails before any row or returns none. The aggregate lists are
        // only filled together with a row, so this entry then carries its name and no values.
        if (readings.Count == 0)
        {
            readings.Add(new CpuTelemetryReading(
                "Windows CPU fallback",
                allClockSensors.Count == 0 ? null : allClockSensors.Average(sensor => sensor.Value),
                allClockSensors.Count == 0 ? null : allClockSensors.Max(sensor => sensor.Value),
                null,
                allLoadSensors.Count == 0 ? null : allLoadSensors.Average(sensor => sensor.Value),
                null,
                allClockSensors,
                allLoadSensors,
                Array.Empty<SensorReading>()));
        }

        return readings;
    }

    /// <summary>
    /// Groups performance counters for each logical processor by the processor group number taken
    /// from the instance name; for example, '1,5' goes to group 1. Total instances are skipped.
    /// Each instance adds at most one clock, ActualFrequency before ProcessorFrequency, and at most
    /// one load, PercentProcessorTime before PercentProcessorUtility, each only if in range. An
    /// error ends the scan and returns what was gathered so far.
    /// </summary>
    private static Dictionary<int, WindowsProcessorCounterGroup> ReadWindowsProcessorCounterGroups()
    {
        var groups = new Dictionary<int, WindowsProcessorCounterGroup>();
        try
        {
            using var searcher = new ManagementObjectSearcher(
                @"root\CIMV2",
                "SELECT * FROM Win32_PerfFormattedData_Counters_ProcessorInformation");
            foreach (ManagementObject item in searcher.Get())
            {
                var name = TryReadStringProperty(item, "Name") ?? "";
                if (name.Length == 0 ||
                    name.Equals("_Total", StringComparison.OrdinalIgnoreCase) ||
                    name.EndsWith(",_Total", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var groupIndex = ParseProcessorGroupIndex(name);
                if (!groups.TryGetValue(groupIndex, out var group))
                {
                    group = new WindowsProcessorCounterGroup();
                    groups[groupIndex] = group;
                }

                if (TryReadFloatProperty(item, "ActualFrequency", out var actualFrequency) && IsValidClock(actualFrequency))
                {
                    group.Clocks.Add(new SensorReading($"{name} actual clock", actualFrequency));
                }
                else if (TryReadFloatProperty(item, "ProcessorFrequency", out var frequency) && IsValidClock(frequency))
                {
                    group.Clocks.Add(new SensorReading($"{name} processor clock", frequency));
                }

                if (TryReadFloatProperty(item, "PercentProcessorTime", out var processorTime) && IsValidPercent(processorTime))
                {
                    group.Loads.Add(new SensorReading($"{name} processor time", processorTime));
                }
                else if (TryReadFloatProperty(item, "PercentProcessorUtility", out var processorUtility) && IsValidPercent(processorUtility))
                {
                    group.Loads.Add(new SensorReading($"{name} processor utility", processorUtility));
                }
            }
        }
        catch
        {
        }

        return groups;
    }

    /// <summary>
    /// Maps a Win32_Processor position to the group with the same number. When there is no such
    /// group but exactly one group exists, that group is used for every processor row.
    /// </summary>
    private static WindowsProcessorCounterGroup? FindWindowsProcessorCounterGroup(
        IReadOnlyDictionary<int, WindowsProcessorCounterGroup> groups,
        int index)
    {
        if (groups.TryGetValue(index, out var exactGroup))
        {
            return exactGroup;
        }

        return groups.Count == 1 ? groups.Values.First() : null;
    }

    /// <summary>
    /// Reads the digits before the first comma. No comma, a comma at position 0, or non-numeric
    /// text all give group 0.
    /// </summary>
    private static int ParseProcessorGroupIndex(string name)
    {
        var commaIndex = name.IndexOf(',');
        if (commaIndex <= 0)
        {
            return 0;
        }

        return int.TryParse(name[..commaIndex], out var groupIndex) ? groupIndex : 0;
    }

    /// <summary>
    /// Any exception from the property indexer, such as for a property the class lacks, becomes
    /// false with a result of 0.
    /// </summary>
    private static bool TryReadFloatProperty(ManagementBaseObject source, string name, out float result)
    {
        try
        {
            return TryReadFloat(source[name], out result);
        }
        catch
        {
            result = 0;
            return false;
        }
    }

    /// <summary>
    /// Same guard as TryReadFloatProperty, returning null on any exception.
    /// </summary>
    private static string? TryReadStringProperty(ManagementBaseObject source, string name)
    {
        try
        {
            return source[name]?.ToString();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Builds one entry per GPU node from LibreHardwareMonitor, then merges in two fallback
    /// readers. Core temperature is the first preferred name, else the first valid temperature.
    /// Memory temperature tries exact names first, then names containing memory terms. Load is the
    /// first preferred name, else the highest. Memory usage fields stay null here and can only come
    /// from the fallbacks.
    /// </summary>
    private List<GpuTemperatureReading> ReadGpuTelemetry()
    {
        var readings = new List<GpuTemperatureReading>();
        foreach (var hardware in computer.Hardware.Where(IsGpu))
        {
            var temperatureSensors = GetSensors(hardware, SensorType.Temperature)
                .Where(sensor => IsValidTemperature(sensor.Value))
                .ToList();

            var temperatureSensor = FindPreferredSensor(temperatureSensors, "GPU Core", "GPU Temperature", "Core")
                ?? temperatureSensors.FirstOrDefault();
            var hotSpotSensor = FindPreferredSensor(temperatureSensors, "GPU Hot Spot", "Hot Spot", "GPU Junction");
            var memoryTemperatureSensor = FindPreferredSensor(temperatureSensors,
                "GPU Memory Junction",
                "Memory Junction",
                "GPU Memory",
                "Memory",
                "GPU VRAM",
                "VRAM")
                ?? FindSensorContaining(temperatureSensors, "Memory Junction", "Memory", "VRAM");

            var clockSensors = GetSensors(hardware, SensorType.Clock)
                .Where(sensor => IsValidClock(sensor.Value))
                .ToList();

            var coreClockSensor = FindPreferredSensor(clockSensors, "GPU Core", "GPU Graphics", "Graphics", "Core")
                ?? clockSensors.FirstOrDefault();
            var memoryClockSensor = FindPreferredSensor(clockSensors, "GPU Memory", "Memory");
            var shaderClockSensor = FindPreferredSensor(clockSensors, "GPU Shader", "Shader");

            var loadSensors = GetSensors(hardware, SensorType.Load)
                .Where(sensor => IsValidPercent(sensor.Value))
                .ToList();

            var loadSensor = FindPreferredSensor(loadSensors, "GPU Core", "GPU Total", "D3D 3D", "3D")
                ?? loadSensors.OrderByDescending(sensor => sensor.Value).FirstOrDefault();

            readings.Add(new GpuTemperatureReading(
                hardware.Name,
                temperatureSensor?.Value,
                hotSpotSensor?.Value,
                temperatureSensor?.Name ?? "No temperature sensor",
                coreClockSensor?.Value,
                memoryClockSensor?.Value,
                shaderClockSensor?.Value,
                loadSensor?.Value,
                HardwareVendor(hardware),
                ToSensorReadings(temperatureSensors),
                ToSensorReadings(clockSensors),
                ToSensorReadings(loadSensors),
                memoryTemperatureSensor?.Value,
                null,
                null));
        }

        // The order matters: the first reader's values replace live ones wherever it has them,
        // then the second only fills what is still missing, and it can also match entries the
        // first one appended.
        MergeNvidiaFallback(readings, NvidiaTemperatureReader.Read());
        MergeGpuFallback(readings, WindowsGpuTelemetryReader.Read());

        return readings;
    }

    private static void MergeNvidiaFallback(
        List<GpuTemperatureReading> result,
        IEnumerable<GpuTemperatureReading> fallback)
    {
        MergeGpuFallback(result, fallback, preferFallbackLiveValues: true);
    }

    /// <summary>
    /// Matches each fallback entry to a result by normalized name, and appends unmatched entries
    /// whole. For a match, each value goes through MergeValue and each sensor list through
    /// MergeSensorReadings with the same preference flag. Vendor comes from the fallback only when
    /// the existing one is Unknown. The sensor name comes from the fallback when its core
    /// temperature is preferred, or when the existing entry has no core temperature.
    /// </summary>
    private static void MergeGpuFallback(
        List<GpuTemperatureReading> result,
        IEnumerable<GpuTemperatureReading> fallback,
        bool preferFallbackLiveValues = false)
    {
        foreach (var reading in fallback)
        {
            // FindIndex returns the first match, so fallback entries whose names normalize alike
            // all merge into the same existing entry.
            var existingIndex = result.FindIndex(existing => IsSameGpu(existing.Name, reading.Name));
            if (existingIndex < 0)
            {
                result.Add(reading);
                continue;
            }

            var existing = result[existingIndex];
            result[existingIndex] = existing with
            {
                SensorName = preferFallbackLiveValues && reading.CoreCelsius.HasValue
                    ? reading.SensorName
                    : existing.CoreCelsius is null ? reading.SensorName : existing.SensorName,
                CoreCelsius = MergeValue(existing.CoreCelsius, reading.CoreCelsius, preferFallbackLiveValues),
                HotSpotCelsius = MergeValue(existing.HotSpotCelsius, reading.HotSpotCelsius, preferFallbackLiveValues),
                CoreClockMhz = MergeValue(existing.CoreClockMhz, reading.CoreClockMhz, preferFallbackLiveValues),
                MemoryClockMhz = MergeValue(existing.MemoryClockMhz, reading.MemoryClockMhz, preferFallbackLiveValues),
                ShaderClockMhz = MergeValue(existing.ShaderClockMhz, reading.ShaderClockMhz, preferFallbackLiveValues),
                LoadPercent = MergeValue(existing.LoadPercent, reading.LoadPercent, preferFallbackLiveValues),
                Vendor = existing.Vendor == "Unknown" ? reading.Vendor : existing.Vendor,
                TemperatureSensors = MergeSensorReadings(existing.TemperatureSensors, reading.TemperatureSensors, preferFallbackLiveValues),
                ClockSensors = MergeSensorReadings(existing.ClockSensors, reading.ClockSensors, preferFallbackLiveValues),
                LoadSensors = MergeSensorReadings(existing.LoadSensors, reading.LoadSensors, preferFallbackLiveValues),
                MemoryCelsius = MergeValue(existing.MemoryCelsius, reading.MemoryCelsius, preferFallbackLiveValues),
                DedicatedMemoryUsedBytes = MergeValue(existing.DedicatedMemoryUsedBytes, reading.DedicatedMemoryUsedBytes, preferFallbackLiveValues),
                SharedMemoryUsedBytes = MergeValue(existing.SharedMemoryUsedBytes, reading.SharedMemoryUsedBytes, preferFallbackLiveValues)
            };
        }
    }

    /// <summary>
    /// Without preference, keeps the existing list unless it is null or empty. With preference,
    /// adds fallback sensors first and then existing ones, dropping any whose normalized name was
    /// already seen, so a fallback sensor shadows a live one of the same name; for example,
    /// fallback Hot Spot at 80 and existing Hot Spot at 78 keep only 80. When both lists are empty,
    /// it returns existing, or fallback if existing is null, without building a new list.
    /// </summary>
    private static IReadOnlyList<SensorReading>? MergeSensorReadings(
        IReadOnlyList<SensorReading>? existing,
        IReadOnlyList<SensorReading>? fallback,
        bool preferFallback)
    {
        if (!preferFallback)
        {
            return existing is not null && existing.Count > 0 ? existing : fallback;
        }

        if ((existing is null || existing.Count == 0) &&
            (fallback is null || fallback.Count == 0))
        {
            return existing ?? fallback;
        }

        var merged = new List<SensorReading>();
        var seenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        AddSensorReadings(merged, seenNames, fallback);
        AddSensorReadings(merged, seenNames, existing);
        return merged;
    }

    private static void AddSensorReadings(
        List<SensorReading> target,
        HashSet<string> seenNames,
        IReadOnlyList<SensorReading>? source)
    {
        if (source is null)
        {
            return;
        }

        foreach (var sensor in source)
        {
            // Names are compared after trimming and removing one vendor prefix, ignoring case.
            var key = NormalizeSensorName(sensor.Name);
            if (seenNames.Add(key))
            {
                target.Add(sensor);
            }
        }
    }

    private static string NormalizeSensorName(string name)
    {
        return name
            .Trim()
            .Replace("NVIDIA ", "", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// With preferFallback, fallback 70 and existing 65 give 70, and a null fallback gives 65;
    /// without it the roles are reversed.
    /// </summary>
    private static T? MergeValue<T>(T? existing, T? fallback, bool preferFallback) where T : struct
    {
        return preferFallback ? fallback ?? existing : existing ?? fallback;
    }

    private static bool IsSameGpu(string first, string second)
    {
        return NormalizeGpuName(first).Equals(NormalizeGpuName(second), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Removes vendor prefixes, each only when followed by a space, so differently prefixed names
    /// of one card compare equal.
    /// </summary>
    private static string NormalizeGpuName(string name)
    {
        return name
            .Replace("NVIDIA ", "", StringComparison.OrdinalIgnoreCase)
            .Replace("AMD ", "", StringComparison.OrdinalIgnoreCase)
            .Replace("Intel ", "", StringComparison.OrdinalIgnoreCase)
            .Trim();
    }

    /// <summary>
    /// Recurses into sub-hardware. The result is lazy, and every caller turns it into a list with
    /// ToList before searching it more than once.
    /// </summary>
    private static IEnumerable<ISensor> GetSensors(IHardware hardware, SensorType sensorType)
    {
        return hardware.Sensors
            .Where(sensor => sensor.SensorType == sensorType)
            .Concat(hardware.SubHardware.SelectMany(child => GetSensors(child, sensorType)));
    }

    /// <summary>
    /// Types other than the three GPU kinds fall back to the enum name; ReadGpuTelemetry only
    /// passes GPU nodes.
    /// </summary>
    private static string HardwareVendor(IHardware hardware)
    {
        return hardware.HardwareType switch
        {
            HardwareType.GpuNvidia => "NVIDIA",
            HardwareType.GpuAmd => "AMD",
            HardwareType.GpuIntel => "Intel",
            _ => hardware.HardwareType.ToString()
        };
    }

    /// <summary>
    /// Preference follows the order of the names, not the order of the sensors: the first listed
    /// name that is present wins, matched whole and ignoring case.
    /// </summary>
    private static ISensor? FindPreferredSensor(IEnumerable<ISensor> sensors, params string[] preferredNames)
    {
        foreach (var name in preferredNames)
        {
            var sensor = sensors.FirstOrDefault(candidate =>
                candidate.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

            if (sensor is not null)
            {
                return sensor;
            }
        }

        return null;
    }

    /// <summary>
    /// Like FindPreferredSensor, but matches on a substring of the sensor name.
    /// </summary>
    private static ISensor? FindSensorContaining(IEnumerable<ISensor> sensors, params string[] nameParts)
    {
        foreach (var namePart in nameParts)
        {
            var sensor = sensors.FirstOrDefault(candidate =>
                candidate.Name.Contains(namePart, StringComparison.OrdinalIgnoreCase));

            if (sensor is not null)
            {
                return sensor;
            }
        }

        return null;
    }

    private static bool IsGpu(IHardware hardware)
    {
        return hardware.HardwareType is HardwareType.GpuNvidia
            or HardwareType.GpuAmd
            or HardwareType.GpuIntel;
    }

    /// <summary>
    /// Open range (0, 150) °C, so a zero or negative temperature counts as no reading; null fails
    /// this check and the two below.
    /// </summary>
    private static bool IsValidTemperature(float? value) => value is > 0 and < 150;

    /// <summary>
    /// Open range (0, 100000) MHz.
    /// </summary>
    private static bool IsValidClock(float? value) => value is > 0 and < 100_000;

    /// <summary>
    /// Closed range [0, 100].
    /// </summary>
    private static bool IsValidPercent(float? value) => value is >= 0 and <= 100;

    /// <summary>
    /// Null, or anything Convert.ToSingle cannot convert, gives false and a result of 0.
    /// </summary>
    private static bool TryReadFloat(object? value, out float result)
    {
        try
        {
            if (value is null)
            {
                result = 0;
                return false;
            }

            result = Convert.ToSingle(value);
            return true;
        }
        catch
        {
            result = 0;
            return false;
        }
    }

    /// <summary>
    /// Keeps the name and value of every sensor that currently has a value.
    /// </summary>
    private static IReadOnlyList<SensorReading> ToSensorReadings(IEnumerable<ISensor> sensors)
    {
        return sensors
            .Where(sensor => sensor.Value.HasValue)
            .Select(sensor => new SensorReading(sensor.Name, sensor.Value!.Value))
            .ToList();
    }

    /// <summary>
    /// Runs two update passes 75 ms apart before the first Read, through TryUpdateHardware, so
    /// hardware that throws is already disabled at construction.
    /// </summary>
    private void WarmUpSensors()
    {
        for (var pass = 0; pass < 2; pass++)
        {
            foreach (var hardware in computer.Hardware)
            {
                TryUpdateHardware(hardware);
            }

            Thread.Sleep(75);
        }
    }

    /// <summary>
    /// Updates a node before its sub-hardware, depth first; an exception anywhere in the branch
    /// reaches the top-level call.
    /// </summary>
    private static void UpdateHardware(IHardware hardware)
    {
        hardware.Update();
        foreach (var subHardware in hardware.SubHardware)
        {
            UpdateHardware(subHardware);
        }
    }

    /// <summary>
    /// Returns false without touching hardware whose key is disabled. Because the key is type plus
    /// name, a failure also disables every other node with the same type and name.
    /// </summary>
    private bool TryUpdateHardware(IHardware hardware)
    {
        var key = GetHardwareUpdateKey(hardware);
        if (disabledHardwareUpdateKeys.Contains(key))
        {
            return false;
        }

        try
        {
            UpdateHardware(hardware);
            return true;
        }
        catch (Exception ex)
        {
            // Some LibreHardwareMonitor helpers can fault on specific vendor/sensor
            // combinations. Disable only that hardware branch and keep polling the rest.
            disabledHardwareUpdateKeys.Add(key);
            LogHardwareUpdateFailure(hardware, ex);
            return false;
        }
    }

    private bool IsHardwareUpdateDisabled(IHardware hardware)
    {
        return disabledHardwareUpdateKeys.Contains(GetHardwareUpdateKey(hardware));
    }

    /// <summary>
    /// For example, a CPU node named X gives 'Cpu|X'.
    /// </summary>
    private static string GetHardwareUpdateKey(IHardware hardware)
    {
        return hardware.HardwareType + "|" + hardware.Name;
    }

    /// <summary>
    /// Errors from the logger are swallowed so they cannot escape TryUpdateHardware and abort a
    /// Read.
    /// </summary>
    private static void LogHardwareUpdateFailure(IHardware hardware, Exception exception)
    {
        try
        {
            Selmeren.SysDiag.App.LogException("TemperatureMonitor." + hardware.HardwareType + ".UpdateDisabled", exception);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Clock and load sensors gathered from the performance-counter instances of one processor
    /// group.
    /// </summary>
    private sealed class WindowsProcessorCounterGroup
    {
        public List<SensorReading> Clocks { get; } = new();

        public List<SensorReading> Loads { get; } = new();
    }

    /// <summary>
    /// HasReadings is true when any value or clock sensor is present, so a reading with only a
    /// temperature still counts.
    /// </summary>
    private sealed record CpuLiveReading(
        float? AverageClockMhz,
        float? MaxClockMhz,
        float? BusClockMhz,
        float? TemperatureCelsius,
        IReadOnlyList<SensorReading> ClockSensors)
    {
        public bool HasReadings => AverageClockMhz.HasValue ||
            MaxClockMhz.HasValue ||
            BusClockMhz.HasValue ||
            TemperatureCelsius.HasValue ||
            ClockSensors.Count > 0;
    }

    /// <summary>
    /// Shape of the helper's JSON reply; the values are free text, such as frequencies with units,
    /// which BuildCpuLiveReading parses.
    /// </summary>
    private sealed record SensorWorkerCpuLiveResult(
        bool Ok,
        string? AverageFrequency,
        string? BusSpeed,
        IReadOnlyList<string> CoreFrequencies,
        string? CpuTemperature,
        string? Error);
}
