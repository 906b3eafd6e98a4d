using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace NetworkDiagnostics;

public class NetworkIpActions
{
    public Task<NetworkIpActionResult> SetStaticIpv4(string interfaceName, string address, string subnetMask, string gateway)
    {
        if (string.IsNullOrWhiteSpace(interfaceName))
        {
            return Task.FromResult(NetworkIpActionResult.Failed("Set static IPv4", "Choose a network adapter first."));
        }

        if (!TryParseIpv4(address, "IPv4 address", out string parsedAddress, out string error) ||
            !TryParseIpv4(subnetMask, "Subnet mask", out string parsedMask, out error))
        {
            return Task.FromResult(NetworkIpActionResult.Failed("Set static IPv4", error));
        }

        string parsedGateway = "none";
        if (!string.IsNullOrWhiteSpace(gateway) && !TryParseIpv4(gateway, "Default gateway", out parsedGateway, out error))
        {
            return Task.FromResult(NetworkIpActionResult.Failed("Set static IPv4", error));
        }

        return Run(
            "Set static IPv4",
            "Replaces the adapter IPv4 address, subnet mask, and default gateway with fixed values.",
            $"interface ipv4 set address name=\"{NetworkAdapterActions.EscapeNetshName(interfaceName)}\" source=static address={parsedAddress} mask={parsedMask} gateway={parsedGateway}");
    }

    public Task<NetworkIpActionResult> SetIpv4ToDhcp(string interfaceName)
    {
        if (string.IsNullOrWhiteSpace(interfaceName))
        {
            return Task.FromResult(NetworkIpActionResult.Failed("Set IPv4 to DHCP", "Choose a network adapter first."));
        }

        return Run(
            "Set IPv4 to DHCP",
            "Configures the adapter to receive its IPv4 address and gateway automatically from DHCP.",
            $"interface ipv4 set address name=\"{NetworkAdapterActions.EscapeNetshName(interfaceName)}\" source=dhcp");
    }

    private static Task<NetworkIpActionResult> Run(string operation, string description, string arguments)
    {
        return NetworkRepairActions.RunNetsh(arguments, (command, startedAt) => new NetworkIpActionResult(
            command.ExitCode == 0, operation, description, false, startedAt, DateTime.Now, new List<NetworkCommandResult> { command }, string.Empty));
    }

    private static bool TryParseIpv4(string? value, string label, out string address, out string error)
    {
        address = string.Empty;
        error = string.Empty;
        if (string.IsNullOrWhiteSpace(value))
        {
            error = "Enter the " + label.ToLowerInvariant() + " first.";
            return false;
        }

        if (!IPAddress.TryParse(value.Trim(), out IPAddress? parsed) || parsed.AddressFamily != AddressFamily.InterNetwork)
        {
            error = label + " must be an IPv4 address such as 192.168.1.20.";
            return false;
        }

        address = parsed.ToString();
        return true;
    }
}
