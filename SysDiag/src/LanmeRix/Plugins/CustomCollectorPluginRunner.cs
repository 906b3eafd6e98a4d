using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LanmeRix.Plugins;

/// <summary>
/// Runs a custom check's command from its definition folder, captures its output and stops it when it runs past its timeout.
/// </summary>
public class CustomCollectorPluginRunner
{
    public async Task<CustomCollectorPluginResult> RunAsync(CustomCollectorPlugin plugin)
    {
        var stopwatch = Stopwatch.StartNew();
        using var process = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = ResolveCommand(plugin),
                Arguments = plugin.Arguments,
                WorkingDirectory = plugin.FolderPath,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            }
        };

        try
        {
            process.Start();
        }
        catch (Exception exception) when (exception is Win32Exception or InvalidOperationException)
        {
            return new CustomCollectorPluginResult(false, -1, stopwatch.Elapsed, "", $"{plugin.Command} could not be started: {exception.Message}");
        }

        Task<string> output = process.StandardOutput.ReadToEndAsync();
        Task<string> error = process.StandardError.ReadToEndAsync();
        bool timedOut = false;
        using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(plugin.TimeoutSeconds)))
        {
            try
            {
                await process.WaitForExitAsync(timeout.Token);
            }
            catch (OperationCanceledException)
            {
                timedOut = true;
                process.Kill(entireProcessTree: true);
                await process.WaitForExitAsync();
            }
        }

        string standardError = await error;
        if (timedOut)
        {
            standardError += $"{Environment.NewLine}The custom check was stopped after {plugin.TimeoutSeconds} seconds.";
        }

        return new CustomCollectorPluginResult(!timedOut && process.ExitCode == 0, process.ExitCode, stopwatch.Elapsed, await output, standardError);
    }

    private static string ResolveCommand(CustomCollectorPlugin plugin)
    {
        string besideDefinition = Path.Combine(plugin.FolderPath, plugin.Command);
        return !Path.IsPathRooted(plugin.Command) && File.Exists(besideDefinition) ? besideDefinition : plugin.Command;
    }
}

public class CustomCollectorPluginResult
{
    public bool Success { get; private set; }
    public int ExitCode { get; private set; }
    public TimeSpan Duration { get; private set; }
    public string StandardOutput { get; private set; }
    public string StandardError { get; private set; }

    public CustomCollectorPluginResult(bool success, int exitCode, TimeSpan duration, string standardOutput, string standardError)
    {
        Success = success;
        ExitCode = exitCode;
        Duration = duration;
        StandardOutput = standardOutput;
        StandardError = standardError;
    }
}
