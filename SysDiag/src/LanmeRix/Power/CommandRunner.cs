using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

namespace LanmeRix.Power
{
    public sealed record CommandRunResult(int ExitCode, string Output, string Error, string Command)
    {
        public bool Success => ExitCode == 0;
    }

    /// <summary>
    /// Runs a Windows console tool (powercfg.exe, wpr.exe, pnputil.exe) without a window and captures its output.
    /// </summary>
    internal static class CommandRunner
    {
        public static CommandRunResult Run(string fileName, IEnumerable<string> arguments, CancellationToken cancellationToken = default)
        {
            var argumentList = arguments.ToList();
            var command = fileName + " " + string.Join(" ", argumentList.Select(Quote));
            try
            {
                using var process = new Process();
                process.StartInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                foreach (var argument in argumentList)
                    process.StartInfo.ArgumentList.Add(argument);

                var output = new StringBuilder();
                var error = new StringBuilder();
                process.OutputDataReceived += (_, eventArgs) =>
                {
                    if (eventArgs.Data is not null) output.AppendLine(eventArgs.Data);
                };
                process.ErrorDataReceived += (_, eventArgs) =>
                {
                    if (eventArgs.Data is not null) error.AppendLine(eventArgs.Data);
                };

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                using (cancellationToken.Register(() => TryKill(process)))
                {
                    process.WaitForExit();
                }

                cancellationToken.ThrowIfCancellationRequested();
                return new CommandRunResult(process.ExitCode, output.ToString().Trim(), error.ToString().Trim(), command);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                return new CommandRunResult(-1, "", ex.Message, command);
            }
        }

        private static void TryKill(Process process)
        {
            try
            {
                if (!process.HasExited)
                    process.Kill(entireProcessTree: true);
            }
            catch
            {
            }
        }

        internal static string Quote(string argument) =>
            argument.Contains(' ', StringComparison.Ordinal) ? "\"" + argument + "\"" : argument;
    }
}
