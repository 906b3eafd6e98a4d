using System.Diagnostics;
using System.Text.Json;

namespace SysDiag.Tests;

// SysDiagSensorWorker is copied beside the tests through the app's reference to it.
public sealed class SensorWorkerTests
{
    private static readonly string WorkerPath = Path.Combine(AppContext.BaseDirectory, "SysDiagSensorWorker.dll");

    [Fact]
    public void ServerAnswersEachCpuLiveLineAndEndsOnExit()
    {
        using var worker = StartWorker("--server");

        var first = SendCommand(worker, "cpu-live");
        var second = SendCommand(worker, "cpu-live");
        worker.StandardInput.WriteLine("exit");

        Assert.True(first.Ok);
        Assert.Null(first.Error);
        Assert.NotEmpty(first.CoreFrequencies);
        Assert.EndsWith("MHz", first.AverageFrequency);
        Assert.True(second.Ok);
        Assert.True(worker.WaitForExit(10_000));
        Assert.Equal(0, worker.ExitCode);
    }

    [Fact]
    public void ServerAnswersUnknownCommandWithErrorLineAndKeepsReading()
    {
        using var worker = StartWorker("--server");

        var unknown = SendCommand(worker, "cpu-dead");
        var next = SendCommand(worker, "cpu-live");
        worker.StandardInput.Close();

        Assert.False(unknown.Ok);
        Assert.Equal("Unknown command.", unknown.Error);
        Assert.Empty(unknown.CoreFrequencies);
        Assert.True(next.Ok);
        Assert.True(worker.WaitForExit(10_000));
        Assert.Equal(0, worker.ExitCode);
    }

    [Theory]
    [InlineData("cpu-live", 0, true)]
    [InlineData("--bogus", 1, false)]
    public void SingleCommandPrintsOneLineAndExits(string argument, int exitCode, bool ok)
    {
        using var worker = StartWorker(argument);

        var lines = worker.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.True(worker.WaitForExit(10_000));

        var result = Assert.Single(lines);
        Assert.Equal(ok, Parse(result).Ok);
        Assert.Equal(exitCode, worker.ExitCode);
    }

    private static Process StartWorker(string argument)
    {
        var startInfo = new ProcessStartInfo("dotnet")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        startInfo.ArgumentList.Add(WorkerPath);
        startInfo.ArgumentList.Add(argument);
        return Process.Start(startInfo)!;
    }

    private static WorkerResult SendCommand(Process worker, string command)
    {
        worker.StandardInput.WriteLine(command);
        worker.StandardInput.Flush();
        var line = worker.StandardOutput.ReadLineAsync();
        Assert.True(line.Wait(TimeSpan.FromSeconds(20)), "The worker did not answer " + command);
        return Parse(line.Result!);
    }

    private static WorkerResult Parse(string line) => JsonSerializer.Deserialize<WorkerResult>(line)!;

    // The shape TemperatureMonitor reads the worker's lines into.
    private sealed record WorkerResult(
        bool Ok,
        string? AverageFrequency,
        string? BusSpeed,
        IReadOnlyList<string> CoreFrequencies,
        string? CpuTemperature,
        string? Error);
}
