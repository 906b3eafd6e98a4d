/*
 * Runs Windows command-line tools to enable or disable a network adapter, or to renew its IPv4 and
 * IPv6 DHCP leases, and reports how each call went. The public methods check the adapter name,
 * escape it, and build command lines that go to RunSequence. RunSequence runs the commands one at
 * a time through RunCommand, which captures exit code, standard output and standard error. Errors
 * are returned inside the result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace NetworkDiagnostics;

public class NetworkAdapterActions
{
    public Task<NetworkAdapterActionResult> SetAdapterEnabled(string interfaceName, bool enabled)
    {
        // A blank or whitespace-only name returns a failed result at once and never starts a
        // process.
        if (string.IsNullOrWhiteSpace(interfaceName))
        {
            return Task.FromResult(NetworkAdapterActionResult.Failed(
                enabled ? "Enable adapter" : "Disable adapter",
                "Choose a network adapter first."));
        }

        string action = enabled ? "Enable adapter" : "Disable adapter";
        string adminState = enabled ? "ENABLED" : "DISABLED";
        string description = enabled
            ? "Enables the selected network interface."
            : "Disables the selected network interface. Connectivity can drop immediately.";

        // The name is escaped before it is wrapped in quotes, so a quote inside the name cannot
        // end the name argument early.
        return RunSequence(action, description, new NetworkAdapterCommand(
            "netsh.exe",
            $"interface set interface name=\"{EscapeNetshName(interfaceName)}\" admin={adminState}"));
    }

    public Task<NetworkAdapterActionResult> RenewDhcp(string interfaceName)
    {
        if (string.IsNullOrWhiteSpace(interfaceName))
        {
            return Task.FromResult(NetworkAdapterActionResult.Failed(
                "Renew adapter DHCP",
                "Choose a network adapter first."));
        }

        // The same escaped name is used for both renew commands.
        string escapedName = EscapeCommandArgument(interfaceName);
        return RunSequence(
            "Renew adapter DHCP",
            "Renews IPv4 and IPv6 DHCP leases for the selected adapter.",
            new NetworkAdapterCommand("ipconfig.exe", $"/renew \"{escapedName}\""),
            new NetworkAdapterCommand("ipconfig.exe", $"/renew6 \"{escapedName}\""));
    }

    /// <summary>
    /// Each command is awaited before the next one starts, and every command runs even if an
    /// earlier one fails. Success needs every exit code to be 0. With no commands, TrueForAll
    /// returns true, so the result counts as a success.
    /// </summary>
    private static async Task<NetworkAdapterActionResult> RunSequence(
        string operation, string description, params NetworkAdapterCommand[] commands)
    {
        DateTime startedAt = DateTime.Now;
        List<NetworkAdapterCommandResult> results = new();
        foreach (NetworkAdapterCommand command in commands)
        {
            results.Add(await RunCommand(command));
        }

        DateTime endedAt = DateTime.Now;
        bool success = results.TrueForAll(result => result.ExitCode == 0);
        return new NetworkAdapterActionResult(
            success,
            operation,
            description,
            false,
            startedAt,
            endedAt,
            results,
            string.Empty);
    }

    /// <summary>
    /// Standard output and standard error are read through events rather than synchronous reads.
    /// This stops a child process from blocking when one pipe buffer fills while the other is being
    /// read.
    /// </summary>
    private static async Task<NetworkAdapterCommandResult> RunCommand(NetworkAdapterCommand command)
    {
        try
        {
            using Process process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = command.FileName,
                Arguments = command.Arguments,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            StringBuilder output = new();
            StringBuilder error = new();
            process.OutputDataReceived += (_, eventArgs) =>
            {
                // A null Data value marks the end of the stream and is skipped, so no empty
                // trailing line is added.
                if (eventArgs.Data != null)
                {
                    output.AppendLine(eventArgs.Data);
                }
            };
            process.ErrorDataReceived += (_, eventArgs) =>
            {
                if (eventArgs.Data != null)
                {
                    error.AppendLine(eventArgs.Data);
                }
            };

            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            await process.WaitForExitAsync();

            return new NetworkAdapterCommandResult(
                command.FileName,
                command.Arguments,
                process.ExitCode,
                output.ToString().Trim(),
                error.ToString().Trim());
        }
        catch (Exception ex)
        {
            // A failure such as a missing executable becomes exit code -1, with the exception
            // message as the error text, so RunSequence counts it as a failure.
            return new NetworkAdapterCommandResult(command.FileName, command.Arguments, -1, string.Empty, ex.Message);
        }
    }

    internal static string EscapeNetshName(string value)
    {
        return EscapeQuotedArgument(value);
    }

    private static string EscapeCommandArgument(string value)
    {
        return EscapeQuotedArgument(value);
    }

    /// <summary>
    /// Escapes text for use inside double quotes under the usual Windows argument rules, where
    /// backslashes are literal unless a quote follows them. Backslashes are counted and only
    /// written once the next character is known.
    /// </summary>
    private static string EscapeQuotedArgument(string value)
    {
        StringBuilder escaped = new();
        int backslashes = 0;
        foreach (char character in value)
        {
            if (character == '\\')
            {
                backslashes++;
                continue;
            }

            // Before a quote, n backslashes become 2n+1. For example, a\"b becomes a\\\"b: one
            // backslash gives three, then the quote follows. Before any other character, the
            // backslashes are kept as they are.
            escaped.Append('\\', character == '"' ? backslashes * 2 + 1 : backslashes);
            escaped.Append(character);
            backslashes = 0;
        }

        // Trailing backslashes are doubled, so C:\ becomes C:\\. This stops the closing quote
        // added by the caller from being read as escaped.
        escaped.Append('\\', backslashes * 2);
        return escaped.ToString();
    }

    private sealed record NetworkAdapterCommand(string FileName, string Arguments);
}
