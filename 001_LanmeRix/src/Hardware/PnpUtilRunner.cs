using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Hardware;

public sealed record PnpUtilResult(bool Success, int ExitCode, string Output, string Error, string Command);

public static class PnpUtilRunner
{
    private const string PnpUtilFileName = "pnputil.exe";
    private const int SuccessRebootRequired = 3010;

    public static async Task<PnpUtilResult> RunAsync(params string[] arguments)
    {
        var command = PnpUtilFileName + " " + string.Join(" ", arguments.Select(QuoteArgument));
        try
        {
            using var process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = PnpUtilFileName,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var argument in arguments)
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
            await process.WaitForExitAsync();

            return new PnpUtilResult(
                process.ExitCode is 0 or SuccessRebootRequired,
                process.ExitCode,
                output.ToString().Trim(),
                error.ToString().Trim(),
                command);
        }
        catch (Exception ex)
        {
            return new PnpUtilResult(false, -1, "", ex.Message, command);
        }
    }

    private static string QuoteArgument(string argument) =>
        argument.Contains(' ', StringComparison.Ordinal) ? "\"" + argument + "\"" : argument;
}
