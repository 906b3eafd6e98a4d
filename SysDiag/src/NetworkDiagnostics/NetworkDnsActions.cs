using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace NetworkDiagnostics;

public class NetworkDnsActions
{
    private sealed record NetworkDnsCommand(string FileName, string Arguments);

    public Task<NetworkDnsActionResult> SetDnsToDhcp(string interfaceName)
    {
        if (string.IsNullOrWhiteSpace(interfaceName))
        {
            return Task.FromResult(NetworkDnsActionResult.Failed("Set DNS to DHCP", "Choose a network adapter first."));
        }

        // Both families are reset, and the action fails if either command fails.
        return RunSequence(
            "Set DNS to DHCP",
            "Configures the adapter to receive DNS servers automatically from DHCP.",
            new NetworkDnsCommand("netsh.exe", "interface ipv4 set dnsservers name=\"" + EscapeNetshName(interfaceName) + "\" source=dhcp"),
            new NetworkDnsCommand("netsh.exe", "interface ipv6 set dnsservers name=\"" + EscapeNetshName(interfaceName) + "\" source=dhcp"));
    }

    public Task<NetworkDnsActionResult> SetManualDns(string interfaceName, string primaryDns, string secondaryDns)
    {
        if (string.IsNullOrWhiteSpace(interfaceName))
        {
            return Task.FromResult(NetworkDnsActionResult.Failed("Set manual DNS", "Choose a network adapter first."));
        }

        if (!TryParseDnsAddress(primaryDns, out var primaryAddress, out var primaryError))
        {
            return Task.FromResult(NetworkDnsActionResult.Failed("Set manual DNS", primaryError));
        }

        var hasSecondary = !string.IsNullOrWhiteSpace(secondaryDns);
        IPAddress? secondaryAddress = null;
        // A blank secondary is optional and means only the primary is set, while a non-blank one
        // must parse.
        if (hasSecondary && !TryParseDnsAddress(secondaryDns, out secondaryAddress, out var secondaryError))
        {
            return Task.FromResult(NetworkDnsActionResult.Failed("Set manual DNS", secondaryError));
        }

        // Not null here, because the primary parse succeeded above.
        var family = primaryAddress!.AddressFamily;
        if (secondaryAddress is not null && secondaryAddress.AddressFamily != family)
        {
            return Task.FromResult(NetworkDnsActionResult.Failed("Set manual DNS", "Primary and secondary DNS servers must use the same IP family."));
        }

        // One netsh context serves both addresses, which the family check above makes possible.
        var family_word = family is AddressFamily.InterNetworkV6 ? "ipv6" : "ipv4";
        var commands = new List<NetworkDnsCommand>
        {
            new("netsh.exe", "interface " + family_word + " set dnsservers name=\"" + EscapeNetshName(interfaceName) + "\" static " + primaryAddress + " primary validate=no")
        };
        if (secondaryAddress is not null)
        {
            // Runs after the static command, which replaces the server list with just the primary,
            // so this appends the secondary at position two.
            commands.Add(new NetworkDnsCommand("netsh.exe", "interface " + family_word + " add dnsservers name=\"" + EscapeNetshName(interfaceName) + "\" address=" + secondaryAddress + " index=2 validate=no"));
        }

        return RunSequence(
            "Set manual DNS",
            "Configures manual DNS servers for the selected adapter.",
            commands.ToArray());
    }

    private static async Task<NetworkDnsActionResult> RunSequence(string operation, string description, params NetworkDnsCommand[] commands)
    {
        var startedAt = DateTime.Now;
        var results = new List<NetworkDnsCommandResult>();

        foreach (var command in commands)
        {
            // Commands run one at a time in the given order, and a failed command does not stop
            // the ones after it.
            results.Add(await RunCommand(command));
        }

        var finishedAt = DateTime.Now;
        // Success needs exit code 0 from every command; an empty command list would count as
        // success.
        var success = results.TrueForAll(result => result.ExitCode == 0);
        return new NetworkDnsActionResult(
            success,
            operation,
            description,
            false,
            startedAt,
            finishedAt,
            results,
            "");
    }

    private static async Task<NetworkDnsCommandResult> RunCommand(NetworkDnsCommand command)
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
            // Reading starts before the wait so both redirected pipes are drained while netsh
            // runs; a full pipe could otherwise stall the child.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            await process.WaitForExitAsync();
            return new NetworkDnsCommandResult(command.FileName, command.Arguments, process.ExitCode, output.ToString().Trim(), error.ToString().Trim());
        }
        catch (Exception ex)
        {
            // A start failure becomes exit code -1 with the exception message, so the sequence
            // keeps going and reports failure instead of throwing.
            return new NetworkDnsCommandResult(command.FileName, command.Arguments, -1, "", ex.Message);
        }
    }

    private static bool TryParseDnsAddress(string? value, out IPAddress? address, out string error)
    {
        address = null;
        error = "";
        if (string.IsNullOrWhiteSpace(value))
        {
            error = "Enter a DNS server IP address first.";
            return false;
        }

        if (!IPAddress.TryParse(value.Trim(), out address))
        {
            error = "DNS server must be an IPv4 or IPv6 address. Host names are not valid here.";
            return false;
        }

        return true;
    }

    private static string EscapeNetshName(string value)
    {
        // The name sits inside double quotes in the argument string, so embedded quotes get a
        // backslash.
        return value.Replace("\"", "\\\"");
    }
}
