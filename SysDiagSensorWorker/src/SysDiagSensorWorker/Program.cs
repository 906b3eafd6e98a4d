/*
 * Runs a command-line worker that prints CPU readings as one JSON object per line on standard
 * output. With no arguments or "cpu-live", it takes a single reading and exits. With "--server",
 * it keeps one SensorSession open and answers each "cpu-live" line read from standard input until
 * "exit" or end of input. Each failure that reaches this class is reported in the same JSON shape,
 * with Ok false and the message in Error.
 */
#nullable enable

using Cpu;
using System.Text.Json;

namespace SysDiagSensorWorker;

internal static class Program
{
    private static int Main(string[] args)
    {
        try
        {
            if (args.Length > 0 && args[0].Equals("--server", StringComparison.OrdinalIgnoreCase))
            {
                RunServer();
                return 0;
            }

            var command = args.Length == 0 ? "cpu-live" : args[0];

            // Any command other than "cpu-live" yields an error object and exit code 1; the
            // returned value becomes the process exit code.
            return
                command.Equals("cpu-live", StringComparison.OrdinalIgnoreCase) ? WriteCpuLive() :
                WriteError("Unknown command.");
        }
        catch (Exception ex)
        {
            return WriteError(ex.Message);
        }
    }

    private static void RunServer()
    {
        using var session = new SensorSession();

        // The loop ends at end of input, when ReadLine returns null, as well as on "exit", and the
        // using declaration disposes the session either way. Unknown lines produce an error object
        // but keep the server running.
        while (Console.In.ReadLine() is { } commandLine)
        {
            if (commandLine.Equals("exit", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (!commandLine.Equals("cpu-live", StringComparison.OrdinalIgnoreCase))
            {
                WriteError("Unknown command.");
                continue;
            }

            WriteCpuLive(session);
        }
    }

    private static int WriteCpuLive()
    {
        using var session = new SensorSession();
        WriteCpuLive(session);
        return 0;
    }

    /// <summary>
    /// Errors are printed as JSON instead of thrown, so in server mode one failed reading does not
    /// end the loop. Flushing after each line lets a reader at the other end of a pipe see each
    /// result at once.
    /// </summary>
    private static void WriteCpuLive(SensorSession session)
    {
        try
        {
            var result = session.ReadCpuLive();
            Console.Out.WriteLine(JsonSerializer.Serialize(result));
            Console.Out.Flush();
        }
        catch (Exception ex)
        {
            WriteError(ex.Message);
        }
    }

    /// <summary>
    /// Always returns 1 and leaves every reading field empty; default JsonSerializer settings are
    /// used, so property names appear exactly as declared on the record.
    /// </summary>
    private static int WriteError(string message)
    {
        var result = new SensorWorkerCpuLiveResult(
            false,
            string.Empty,
            string.Empty,
            Array.Empty<string>(),
            string.Empty,
            message);

        Console.Out.WriteLine(JsonSerializer.Serialize(result));
        Console.Out.Flush();
        return 1;
    }

    /// <summary>
    /// Holds the sensor objects for the whole run, so repeated reads in server mode reuse the
    /// opened monitors; temperatureOpen tracks whether CpuTemperature.Open has succeeded.
    /// </summary>
    private sealed class SensorSession : IDisposable
    {
        private readonly CpuFrequency frequency = new();
        private readonly CpuTemperature temperature = new();
        private bool temperatureOpen;

        public SensorWorkerCpuLiveResult ReadCpuLive()
        {
            var cpuTemperature = string.Empty;

            // A temperature failure does not fail the whole reading: its message goes into the
            // temperature field, Ok stays true, and the monitor is closed so the next call reopens
            // it.
            try
            {
                if (!temperatureOpen)
                {
                    temperature.Open();
                    temperatureOpen = true;
                }

                cpuTemperature = temperature.GetCpuTemp();
            }
            catch (Exception ex)
            {
                cpuTemperature = ex.Message;
                CloseTemperature();
            }

            // The frequency properties are evaluated here, each running its own hardware query,
            // and any exception from them escapes to WriteCpuLive.
            return new SensorWorkerCpuLiveResult(
                true,
                frequency.AverageFrequency,
                frequency.BusSpeed,
                frequency.CoreFrequencies,
                cpuTemperature,
                null);
        }

        public void Dispose()
        {
            try
            {
                frequency.Dispose();
            }
            catch
            {
            }

            CloseTemperature();
        }

        private void CloseTemperature()
        {
            try
            {
                temperature.Close();
            }
            catch
            {
            }
            finally
            {
                temperatureOpen = false;
            }
        }
    }

    private sealed record SensorWorkerCpuLiveResult(
        bool Ok,
        string AverageFrequency,
        string BusSpeed,
        IReadOnlyList<string> CoreFrequencies,
        string CpuTemperature,
        string? Error);
}
