using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NetworkDiagnostics;

public class NetworkFirewallActions
{
    public Task<NetworkFirewallActionResult> SetProfileEnabledAsync(NetworkFirewallProfile profile, bool enabled)
    {
        string action = (enabled ? "Enable " : "Disable ") + profile + " firewall profile";
        string? netshProfile = profile switch
        {
            NetworkFirewallProfile.Domain => "domainprofile",
            NetworkFirewallProfile.Private => "privateprofile",
            NetworkFirewallProfile.Public => "publicprofile",
            _ => null
        };

        if (netshProfile == null)
        {
            return Task.FromResult(NetworkFirewallActionResult.Failed(action, "Unknown firewall profile: " + profile));
        }

        string description = enabled
            ? "Turns on Windows Defender Firewall for the " + profile + " profile."
            : "Turns off Windows Defender Firewall for the " + profile + " profile. Host protection is reduced until it is enabled again.";

        return Run(action, description, $"advfirewall set {netshProfile} state {(enabled ? "on" : "off")}");
    }

    private static Task<NetworkFirewallActionResult> Run(string operation, string description, string arguments)
    {
        return NetworkRepairActions.RunNetsh(arguments, (command, startedAt) => new NetworkFirewallActionResult(
            command.ExitCode == 0, operation, description, false, startedAt, DateTime.Now, new List<NetworkCommandResult> { command }, string.Empty));
    }
}
