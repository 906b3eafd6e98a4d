/*
 * Runs Windows network repair commands through ipconfig and netsh as hidden child processes and
 * gathers their exit codes and output into NetworkRepairResult records. Execute maps an operation
 * name to one of six repair methods. Each of these builds a fixed command list and passes it to
 * RunSequence, which runs the commands one after another through RunCommand and times the whole
 * sequence. RunNetsh offers the same single-command path to code in the assembly, with a result
 * factory supplied by the caller. Command failures are not thrown: RunCommand turns errors into
 * results.
 */
using System.Diagnostics;
using System.Text;

namespace NetworkDiagnostics;

public class NetworkRepairActions
{
    public Task<NetworkRepairResult> Execute(string operation)
    {
        // Names are matched through nameof, so renaming a method changes the string that callers
        // must pass. The match is case-sensitive, and an unknown or null name throws
        // ArgumentException.
        return operation switch
        {
            nameof(FlushDns) => FlushDns(),
            nameof(RegisterDns) => RegisterDns(),
            nameof(ReleaseRenewDhcp) => ReleaseRenewDhcp(),
            nameof(ResetWinHttpProxy) => ResetWinHttpProxy(),
            nameof(ResetWinsock) => ResetWinsock(),
            nameof(ResetTcpIp) => ResetTcpIp(),
            _ => throw new ArgumentException("Unknown network repair operation: " + operation, nameof(operation))
        };
    }

    public Task<NetworkRepairResult> FlushDns()
    {
        return RunSequence(
            "Flush DNS cache",
            "Clears the local DNS resolver cache.",
            new NetworkCommand("ipconfig.exe", "/flushdns"));
    }

    public Task<NetworkRepairResult> RegisterDns()
    {
        return RunSequence(
            "Register DNS records",
            "Asks Windows to refresh dynamic DNS registration.",
            new NetworkCommand("ipconfig.exe", "/registerdns"));
    }

    /// <summary>
    /// The renew step starts only after the release step has finished, because RunSequence awaits
    /// each command in turn. Renew still runs if release failed.
    /// </summary>
    public Task<NetworkRepairResult> ReleaseRenewDhcp()
    {
        return RunSequence(
            "Release and renew DHCP lease",
            "Drops and renews DHCP leases for network adapters. Connectivity may briefly disconnect.",
            new NetworkCommand("ipconfig.exe", "/release"),
            new NetworkCommand("ipconfig.exe", "/renew"));
    }

    public Task<NetworkRepairResult> ResetWinHttpProxy()
    {
        return RunSequence(
            "Reset WinHTTP proxy",
            "Clears the machine WinHTTP proxy used by services and some system components.",
            new NetworkCommand("netsh.exe", "winhttp reset proxy"));
    }

    public Task<NetworkRepairResult> ResetWinsock()
    {
        return RunSequence(
            "Reset Winsock catalog",
            "Resets Winsock providers. A restart may be required.",
            new NetworkCommand("netsh.exe", "winsock reset"));
    }

    public Task<NetworkRepairResult> ResetTcpIp()
    {
        return RunSequence(
            "Reset TCP/IP stack",
            "Rewrites TCP/IP stack configuration. A restart may be required.",
            new NetworkCommand("netsh.exe", "int ip reset"));
    }

    private static async Task<NetworkRepairResult> RunSequence(string operation, string description, params NetworkCommand[] commands)
    {
        // The local clock is read before the first command and after the last, so the two times
        // cover the whole sequence, including every command's wait.
        var startedAt = DateTime.Now;
        var results = new List<NetworkCommandResult>();

        foreach (var command in commands)
        {
            results.Add(await RunCommand(command));
        }

        var completedAt = DateTime.Now;
        // Success requires every exit code to be zero. For example, if release exits with 0 and
        // renew exits with 1, the result is false.
        var success = results.TrueForAll(result => result.ExitCode == 0);
        // Reboot advice is taken from the title text, so only the Winsock and TCP/IP reset titles
        // set it. Renaming those titles changes this flag.
        var rebootRecommended =
            operation.Contains("Winsock", StringComparison.OrdinalIgnoreCase) ||
            operation.Contains("TCP/IP", StringComparison.OrdinalIgnoreCase);

        return new NetworkRepairResult(success, operation, description, rebootRecommended, startedAt, completedAt, results);
    }

    /// <summary>
    /// The start time is read before the command runs and handed to the factory along with the
    /// command result, so the caller can build its own result type that includes timing.
    /// </summary>
    internal static async Task<T> RunNetsh<T>(string arguments, Func<NetworkCommandResult, DateTime, T> createResult)
    {
        var startedAt = DateTime.Now;
        return createResult(await RunCommand(new NetworkCommand("netsh.exe", arguments)), startedAt);
    }

    private static async Task<NetworkCommandResult> RunCommand(NetworkCommand command)
    {
        try
        {
            using var process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = command.FileName,
                Arguments = command.Arguments,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            // Each non-null line is appended as it arrives. A null Data value marks the end of the
            // stream and is skipped, so no empty line is added at the end.
            var output = new StringBuilder();
            var error = new StringBuilder();
            process.OutputDataReceived += (_, eventArgs) =>
            {
                if (eventArgs.Data != null) output.AppendLine(eventArgs.Data);
            };
            process.ErrorDataReceived += (_, eventArgs) =>
            {
                if (eventArgs.Data != null) error.AppendLine(eventArgs.Data);
            };

            process.Start();
            // Both streams are read asynchronously right after Start, so a full pipe buffer cannot
            // stall the child while the code waits for it to exit.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            await process.WaitForExitAsync();

            // Output and error text are trimmed, so a command that writes only blank lines leaves
            // empty strings.
            return new NetworkCommandResult(command.FileName, command.Arguments, process.ExitCode, output.ToString().Trim(), error.ToString().Trim());
        }
        catch (Exception ex)
        {
            // Exit code -1 marks a command that failed inside this method, for example because the
            // executable could not be started. The exception message takes the place of the error
            // output, and RunSequence reports the sequence as failed.
            return new NetworkCommandResult(command.FileName, command.Arguments, -1, "", ex.Message);
        }
    }

    private sealed record NetworkCommand(string FileName, string Arguments);
}
