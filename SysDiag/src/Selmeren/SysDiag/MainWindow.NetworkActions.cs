/*
 * Network tab actions and display code for the main window: button handlers and a firewall helper
 * build confirmation text and pass a delegate for the actual work to shared runner methods, which
 * the handlers await. Static formatters turn action results into plain-text reports. Small parsers
 * and converters handle firewall states, routes, IPv4 prefixes and DHCP leases. ApplyNetworkInfo
 * copies one diagnostics snapshot into the text blocks, the cached proxy and firewall state fields
 * and the bound row collections, then refreshes the action buttons, which read that cached state.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using NetworkDiagnostics;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    /// <summary>
    /// Builds the confirmation wording for one or more firewall profiles and passes it to the other
    /// RunNetworkFirewallActionAsync overload, together with a delegate that does the work. For
    /// example, Domain plus an extra Private gives the list "Domain and Private" and the word
    /// "profiles".
    /// </summary>
    private async Task RunNetworkFirewallActionAsync(
        NetworkFirewallProfile profile,
        bool enabled,
        params NetworkFirewallProfile[] additionalProfiles)
    {
        // The given profile always comes first, followed by any extra profiles in the order
        // passed. A null or empty params array leaves a one-item array.
        var actionProfiles = additionalProfiles is { Length: > 0 }
            ? [profile, .. additionalProfiles]
            : new NetworkFirewallProfile[] { profile };
        var profileNames = actionProfiles.Select(GetNetworkFirewallProfileDisplayName);
        var profileList = string.Join(" and ", profileNames);
        // The singular wording is used only when exactly one profile is affected.
        var pluralSuffix = actionProfiles.Length == 1 ? "profile" : "profiles";

        await RunNetworkFirewallActionAsync(
            enabled ? $"Enable firewall {pluralSuffix}?" : $"Disable firewall {pluralSuffix}?",
            enabled
                ? "SysDiag will turn on Windows Defender Firewall for the selected profile: " + profileList
                : "SysDiag will turn off Windows Defender Firewall for the selected profiles: " + profileList + ". This reduces host protection until it is enabled again.",
            enabled ? "Enable firewall" : "Disable firewall",
            enabled ? $"Enabling {pluralSuffix}..." : $"Disabling {pluralSuffix}...",
            $"Updating the selected firewall {pluralSuffix} with current-user netsh access and refreshing Network diagnostics.",
            async () =>
            {
                // Profiles are changed one at a time, and each call is awaited before the next
                // starts. Each profile gets its own NetworkFirewallActions instance, and the
                // results list keeps the same order as actionProfiles.
                var results = new List<NetworkFirewallActionResult>();
                foreach (var actionProfile in actionProfiles)
                    results.Add(await new NetworkFirewallActions().SetProfileEnabledAsync(actionProfile, enabled));

                return results;
            });
    }

    /// <summary>
    /// Asks to replace the selected adapter's IPv4 address, mask and gateway. The three text box
    /// values are read when the delegate runs and are passed on as typed, with no checks in this
    /// method.
    /// </summary>
    private async void SetStaticIpv4Button_Click(object sender, RoutedEventArgs e)
    {
        // With no adapter row selected, the click does nothing: no dialog and no message.
        if (NetworkAdapterList.SelectedItem is not NetworkAdapterRow row)
            return;

        await ExecuteNetworkIpActionAsync(
            "Set static IPv4 for " + row.Name + "?",
            "SysDiag will replace the adapter IPv4 address, subnet mask, and default gateway with the values entered here.",
            "Set static",
            "Setting static IPv4...",
            "Applying IPv4 settings for the selected adapter, then refreshing Network diagnostics.",
            () => new NetworkIpActions().SetStaticIpv4(
                row.InterfaceName,
                NetworkIpv4AddressBox.Text,
                NetworkIpv4SubnetMaskBox.Text,
                NetworkIpv4GatewayBox.Text));
    }

    /// <summary>
    /// Switches the selected adapter's IPv4 configuration back to DHCP. The adapter is identified
    /// by its InterfaceName, not by the display Name shown in the prompt.
    /// </summary>
    private async void SetIpv4DhcpButton_Click(object sender, RoutedEventArgs e)
    {
        if (NetworkAdapterList.SelectedItem is not NetworkAdapterRow row)
            return;

        await ExecuteNetworkIpActionAsync(
            "Use automatic IPv4 for " + row.Name + "?",
            "SysDiag will configure the selected adapter to receive IPv4 address and gateway settings automatically from DHCP.",
            "Use DHCP",
            "Switching IPv4 to DHCP...",
            "Returning IPv4 address settings to automatic mode, then refreshing Network diagnostics.",
            () => new NetworkIpActions().SetIpv4ToDhcp(row.InterfaceName));
    }

    /// <summary>
    /// Renews the DHCP lease for the selected adapter only. It goes through the adapter runner, not
    /// the IP runner that the static and DHCP buttons use.
    /// </summary>
    private async void RenewAdapterDhcpButton_Click(object sender, RoutedEventArgs e)
    {
        if (NetworkAdapterList.SelectedItem is not NetworkAdapterRow row)
            return;

        await RunNetworkAdapterActionAsync(
            "Renew DHCP for " + row.Name + "?",
            "SysDiag will renew IPv4 and IPv6 DHCP leases for only this selected adapter.",
            "Renew",
            "Renewing adapter DHCP...",
            "Requesting fresh DHCP leases for the selected adapter, then refreshing Network diagnostics.",
            () => new NetworkAdapterActions().RenewDhcp(row.InterfaceName));
    }

    /// <summary>
    /// One button both enables and disables an adapter, depending on the selected row's current
    /// IsUp value.
    /// </summary>
    private async void ToggleNetworkAdapterButton_Click(object sender, RoutedEventArgs e)
    {
        if (NetworkAdapterList.SelectedItem is not NetworkAdapterRow row)
            return;

        // The direction is fixed at click time and captured by the delegate below. A refresh
        // during the confirmation does not change which action runs.
        var enable = !row.IsUp;
        await RunNetworkAdapterActionAsync(
            enable ? "Enable adapter " + row.Name + "?" : "Disable adapter " + row.Name + "?",
            enable
                ? "SysDiag will enable this network adapter."
                : "SysDiag will disable this network adapter. If this is your active connection, internet or remote access can drop immediately.",
            enable ? "Enable" : "Disable",
            enable ? "Enabling adapter..." : "Disabling adapter...",
            "Applying the adapter state change, then refreshing Network diagnostics.",
            () => new NetworkAdapterActions().SetAdapterEnabled(row.InterfaceName, enable));
    }

    /// <summary>
    /// Unlike the other result formatters, this one always prints the Message line and has no
    /// per-command sections or duration. Instead it reports whether a restart is recommended.
    /// </summary>
    private static string FormatNetworkProxyActionResult(NetworkProxyActionResult result)
    {
        var builder = new System.Text.StringBuilder();
        builder.AppendLine(result.Operation);
        builder.AppendLine(result.Success ? "Result: Success" : "Result: Failed");
        builder.AppendLine("Message: " + result.Message);
        builder.AppendLine("Restart recommended: " + FormatYesNo(result.RestartRecommended));
        // Trim removes the trailing newline left by the last AppendLine.
        return builder.ToString().Trim();
    }

    /// <summary>
    /// Joins several firewall results into one report. Each result lists its operation, outcome,
    /// description and duration, then one block per command with its exit code and any non-blank
    /// output or error text.
    /// </summary>
    private static string FormatNetworkFirewallActionResults(IReadOnlyList<NetworkFirewallActionResult> results)
    {
        var builder = new System.Text.StringBuilder();
        foreach (var result in results)
        {
            // From the second result onward, two empty lines are added. Since the previous result
            // already ends with a newline, results are separated by two blank lines.
            if (builder.Length > 0)
            {
                builder.AppendLine();
                builder.AppendLine();
            }

            builder.AppendLine(result.Operation);
            builder.AppendLine(result.Success ? "Result: Success" : "Result: Failed");
            builder.AppendLine("Description: " + result.Description);
            builder.AppendLine("Duration: " + FormatNetworkFirewallDuration(result));

            // Each command starts after a blank line. Empty or whitespace-only Output and Error
            // are skipped entirely, headings included.
            foreach (var command in result.Commands)
            {
                builder.AppendLine();
                builder.AppendLine(FormatNetworkActionResultCode(command.ExitCode));
                if (!string.IsNullOrWhiteSpace(command.Output))
                {
                    builder.AppendLine();
                    builder.AppendLine("Details");
                    builder.AppendLine("-------");
                    builder.AppendLine(command.Output);
                }

                if (!string.IsNullOrWhiteSpace(command.Error))
                {
                    builder.AppendLine();
                    builder.AppendLine("Messages");
                    builder.AppendLine("--------");
                    builder.AppendLine(command.Error);
                }
            }
        }

        // The final Trim drops trailing newlines, so the report never ends in blank lines.
        return builder.ToString().Trim();
    }

    /// <summary>
    /// Same layout as the adapter and IP formatters, except for the duration helper. Message is
    /// printed only when it has visible text, and command sections follow in the order the result
    /// lists them.
    /// </summary>
    private static string FormatNetworkDnsActionResult(NetworkDnsActionResult result)
    {
        var builder = new System.Text.StringBuilder();
        builder.AppendLine(result.Operation);
        builder.AppendLine(result.Success ? "Result: Success" : "Result: Failed");
        builder.AppendLine("Description: " + result.Description);
        builder.AppendLine("Duration: " + FormatNetworkDnsDuration(result));
        if (!string.IsNullOrWhiteSpace(result.Message))
            builder.AppendLine("Message: " + result.Message);

        foreach (var command in result.Commands)
        {
            builder.AppendLine();
            builder.AppendLine(FormatNetworkActionResultCode(command.ExitCode));
            if (!string.IsNullOrWhiteSpace(command.Output))
            {
                builder.AppendLine();
                builder.AppendLine("Details");
                builder.AppendLine("-------");
                builder.AppendLine(command.Output);
            }

            if (!string.IsNullOrWhiteSpace(command.Error))
            {
                builder.AppendLine();
                builder.AppendLine("Messages");
                builder.AppendLine("--------");
                builder.AppendLine(command.Error);
            }
        }

        return builder.ToString().Trim();
    }

    /// <summary>
    /// Formats the result of a static IPv4 or DHCP switch. Blank Message, Output and Error values
    /// are left out, so a run with no command output shows only the header lines and exit codes.
    /// </summary>
    private static string FormatNetworkIpActionResult(NetworkIpActionResult result)
    {
        var builder = new System.Text.StringBuilder();
        builder.AppendLine(result.Operation);
        builder.AppendLine(result.Success ? "Result: Success" : "Result: Failed");
        builder.AppendLine("Description: " + result.Description);
        builder.AppendLine("Duration: " + FormatNetworkIpDuration(result));
        if (!string.IsNullOrWhiteSpace(result.Message))
            builder.AppendLine("Message: " + result.Message);

        foreach (var command in result.Commands)
        {
            builder.AppendLine();
            builder.AppendLine(FormatNetworkActionResultCode(command.ExitCode));
            if (!string.IsNullOrWhiteSpace(command.Output))
            {
                builder.AppendLine();
                builder.AppendLine("Details");
                builder.AppendLine("-------");
                builder.AppendLine(command.Output);
            }

            if (!string.IsNullOrWhiteSpace(command.Error))
            {
                builder.AppendLine();
                builder.AppendLine("Messages");
                builder.AppendLine("--------");
                builder.AppendLine(command.Error);
            }
        }

        return builder.ToString().Trim();
    }

    /// <summary>
    /// Formats an adapter enable, disable or DHCP renew result with the same section rules as the
    /// DNS and IP formatters.
    /// </summary>
    private static string FormatNetworkAdapterActionResult(NetworkAdapterActionResult result)
    {
        var builder = new System.Text.StringBuilder();
        builder.AppendLine(result.Operation);
        builder.AppendLine(result.Success ? "Result: Success" : "Result: Failed");
        builder.AppendLine("Description: " + result.Description);
        builder.AppendLine("Duration: " + FormatNetworkAdapterDuration(result));
        if (!string.IsNullOrWhiteSpace(result.Message))
            builder.AppendLine("Message: " + result.Message);

        foreach (var command in result.Commands)
        {
            builder.AppendLine();
            builder.AppendLine(FormatNetworkActionResultCode(command.ExitCode));
            if (!string.IsNullOrWhiteSpace(command.Output))
            {
                builder.AppendLine();
                builder.AppendLine("Details");
                builder.AppendLine("-------");
                builder.AppendLine(command.Output);
            }

            if (!string.IsNullOrWhiteSpace(command.Error))
            {
                builder.AppendLine();
                builder.AppendLine("Messages");
                builder.AppendLine("--------");
                builder.AppendLine(command.Error);
            }
        }

        return builder.ToString().Trim();
    }

    /// <summary>
    /// Elapsed time is FinishedAt minus StartedAt. Anything under one second shows as "&lt;1 sec",
    /// and longer times get one decimal, so 0.95 s gives "&lt;1 sec" and 2.34 s gives "2.3 sec".
    /// </summary>
    private static string FormatNetworkAdapterDuration(NetworkAdapterActionResult result)
    {
        var duration = result.FinishedAt - result.StartedAt;
        if (duration.TotalSeconds < 1)
            return "<1 sec";

        // The "0.0" format rounds instead of cutting off, so 2.36 s is shown as "2.4 sec".
        return duration.TotalSeconds.ToString("0.0") + " sec";
    }

    /// <summary>
    /// Same rule as the adapter duration: under one second is "&lt;1 sec", otherwise seconds with
    /// one decimal.
    /// </summary>
    private static string FormatNetworkDnsDuration(NetworkDnsActionResult result)
    {
        var duration = result.FinishedAt - result.StartedAt;
        if (duration.TotalSeconds < 1)
            return "<1 sec";

        return duration.TotalSeconds.ToString("0.0") + " sec";
    }

    /// <summary>
    /// Same rule as the other duration helpers, applied to IP action results.
    /// </summary>
    private static string FormatNetworkIpDuration(NetworkIpActionResult result)
    {
        var duration = result.FinishedAt - result.StartedAt;
        if (duration.TotalSeconds < 1)
            return "<1 sec";

        return duration.TotalSeconds.ToString("0.0") + " sec";
    }

    /// <summary>
    /// Same rule as the other duration helpers, applied to one firewall result.
    /// FormatNetworkFirewallActionResults calls it once per result.
    /// </summary>
    private static string FormatNetworkFirewallDuration(NetworkFirewallActionResult result)
    {
        var duration = result.FinishedAt - result.StartedAt;
        if (duration.TotalSeconds < 1)
            return "<1 sec";

        return duration.TotalSeconds.ToString("0.0") + " sec";
    }

    /// <summary>
    /// The label offers the opposite of the current state: an enabled profile gets "Disable
    /// Domain", for example. An unknown (null) state gets a label such as "Public unknown" instead
    /// of an action.
    /// </summary>
    private static string BuildFirewallButtonText(string profileName, bool? enabled)
    {
        return enabled switch
        {
            true => "Disable " + profileName,
            false => "Enable " + profileName,
            _ => profileName + " unknown"
        };
    }

    /// <summary>
    /// Turns the firewall profile state text into a nullable flag. Only "Enabled" and "Disabled"
    /// are recognised, in any letter case, and any other text gives null, meaning the state is
    /// unknown.
    /// </summary>
    private static bool? ParseFirewallProfileEnabled(string value)
    {
        if (value.Equals("Enabled", StringComparison.OrdinalIgnoreCase))
            return true;

        if (value.Equals("Disabled", StringComparison.OrdinalIgnoreCase))
            return false;

        return null;
    }

    /// <summary>
    /// Unlike the state parser, this match is exact and case-sensitive, and any other name throws.
    /// Callers must pass exactly "Domain", "Private" or "Public".
    /// </summary>
    private static NetworkFirewallProfile ParseNetworkFirewallProfile(string value)
    {
        return value switch
        {
            "Domain" => NetworkFirewallProfile.Domain,
            "Private" => NetworkFirewallProfile.Private,
            "Public" => NetworkFirewallProfile.Public,
            _ => throw new InvalidOperationException("Unknown firewall profile: " + value)
        };
    }

    /// <summary>
    /// Returns the profile state cached by the last ApplyNetworkInfo call. It is null when that
    /// scan's state text was not recognised, or when the enum holds a value outside the three
    /// profiles.
    /// </summary>
    private bool? GetNetworkFirewallProfileState(NetworkFirewallProfile profile)
    {
        return profile switch
        {
            NetworkFirewallProfile.Domain => networkDomainFirewallEnabled,
            NetworkFirewallProfile.Private => networkPrivateFirewallEnabled,
            NetworkFirewallProfile.Public => networkPublicFirewallEnabled,
            _ => null
        };
    }

    /// <summary>
    /// Gives fixed display names for the three known profiles, and falls back to the enum's own
    /// name for any other value. The firewall confirmation text and its profile list are built from
    /// these names.
    /// </summary>
    private static string GetNetworkFirewallProfileDisplayName(NetworkFirewallProfile profile)
    {
        return profile switch
        {
            NetworkFirewallProfile.Domain => "Domain",
            NetworkFirewallProfile.Private => "Private",
            NetworkFirewallProfile.Public => "Public",
            _ => profile.ToString()
        };
    }

    private static string BuildNetworkRouteDestination(NetworkRouteInfo route)
    {
        if (route.Family.Equals("IPv4", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(route.Mask))
            return route.Destination + " / " + route.Mask;

        return route.Destination;
    }

    /// <summary>
    /// Default gateway routes use the accent colour, network routes the healthy colour, and all
    /// other kinds the muted colour. Kind matching ignores letter case.
    /// </summary>
    private static SolidColorBrush GetNetworkRouteBrush(string kind)
    {
        if (kind.Equals("Default gateway", StringComparison.OrdinalIgnoreCase))
            return AccentBrush;

        if (kind.Equals("Network route", StringComparison.OrdinalIgnoreCase))
            return HealthyBrush;

        return MutedBrush;
    }

    private static bool TryGetFirstIpv4Address(IReadOnlyList<string> values, out string address, out int prefixLength)
    {
        // The out values are set before the loop so the caller gets an empty address and prefix 24
        // when no IPv4 entry is found.
        address = "";
        prefixLength = 24;

        foreach (var value in values)
        {
            var parts = value.Split('/', 2);
            if (!System.Net.IPAddress.TryParse(parts[0], out var parsedAddress))
                continue;

            if (parsedAddress.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                continue;

            // The address is stored as re-printed by IPAddress, not as the raw input text.
            address = parsedAddress.ToString();
            // A missing, non-numeric or out-of-range prefix (outside 0 to 32) leaves the default
            // 24, but the address is still accepted.
            if (parts.Length == 2 && int.TryParse(parts[1], out var parsedPrefixLength) && parsedPrefixLength is >= 0 and <= 32)
                prefixLength = parsedPrefixLength;

            return true;
        }

        return false;
    }

    private static string PrefixLengthToSubnetMask(int prefixLength)
    {
        if (prefixLength is < 0 or > 32)
            prefixLength = 24;

        // Prefix 0 is handled on its own because a C# uint shift uses only the low five bits of
        // the count: a shift by 32 would leave all ones instead of zero. Prefix 20 gives
        // 0xFFFFFFFF << 12 = 0xFFFFF000.
        var mask = prefixLength == 0
            ? 0u
            : unchecked(uint.MaxValue << (32 - prefixLength));

        Span<byte> octets = stackalloc byte[4];
        octets[0] = (byte)((mask >> 24) & 0xff);
        octets[1] = (byte)((mask >> 16) & 0xff);
        octets[2] = (byte)((mask >> 8) & 0xff);
        octets[3] = (byte)(mask & 0xff);

        return string.Join(".", octets.ToArray());
    }

    /// <summary>
    /// True only when the text parses as an IPv4 address. IPv6 text, and text that does not parse
    /// at all, gives false.
    /// </summary>
    private static bool IsIpv4Literal(string value)
    {
        return System.Net.IPAddress.TryParse(value, out var address) &&
               address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork;
    }

    /// <summary>
    /// Builds a one-line lease summary from whichever of the server list, obtained time and expiry
    /// time are present, joined by " | ". With none present it returns "-".
    /// </summary>
    private static string BuildDhcpLeaseText(NetworkAdapterInfo adapter)
    {
        var parts = new List<string>();
        // If the list holds only blank entries, JoinOrDash inside turns it into "Server: -".
        if (adapter.DhcpServers.Count > 0)
            parts.Add("Server: " + JoinOrDash(adapter.DhcpServers));

        // Times are shown as day, short month name and 24-hour time, with no year. The month name
        // follows the current culture.
        if (adapter.DhcpLeaseObtained.HasValue)
            parts.Add("Obtained: " + adapter.DhcpLeaseObtained.Value.ToString("dd MMM HH:mm"));

        if (adapter.DhcpLeaseExpires.HasValue)
            parts.Add("Expires: " + adapter.DhcpLeaseExpires.Value.ToString("dd MMM HH:mm"));

        return parts.Count == 0 ? "-" : string.Join(" | ", parts);
    }

    /// <summary>
    /// Blank and whitespace-only entries are dropped before joining with "; ". If nothing is left,
    /// the result is "-".
    /// </summary>
    private static string JoinOrDash(IEnumerable<string> values)
    {
        var cleaned = values
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .ToList();

        return cleaned.Count == 0 ? "-" : string.Join("; ", cleaned);
    }

    /// <summary>
    /// Pushes a whole diagnostics snapshot into the Network tab. The order matters: the cached
    /// proxy and firewall fields and the row collections are filled before the
    /// Update...ActionButtons calls at the end, which read them.
    /// </summary>
    private void ApplyNetworkInfo(NetworkDiagnosticsInfo network)
    {
        BindNetworkLists();
        // Only adapters whose Status is "Up" in any letter case are counted. The adapter count
        // next to it includes every adapter.
        NetworkUpCountText.Text = network.Adapters.Count(adapter => string.Equals(adapter.Status, "Up", StringComparison.OrdinalIgnoreCase)).ToString();
        NetworkAdapterCountText.Text = $"{network.Adapters.Count} adapters";
        NetworkPacketLossText.Text = network.PingSummary.PacketLossText;
        // Any lost ping reply at all shows the packet loss in the warning colour.
        NetworkPacketLossText.Foreground = network.PingSummary.Lost == 0
            ? HealthyBrush
            : WarningBrush;
        NetworkPingText.Text = $"{network.PingSummary.Received}/{network.PingSummary.Sent} replies, avg {network.PingSummary.AverageRoundtripMilliseconds} ms";
        NetworkPublicIpText.Text = string.IsNullOrWhiteSpace(network.PublicIp) ? "Unknown" : network.PublicIp;
        NetworkDnsStatusText.Text = network.DnsTest.Status + " in " + network.DnsTest.ElapsedMilliseconds + " ms";
        NetworkVpnText.Text = network.VpnDetected ? "VPN signal found" : "No VPN signal";
        NetworkProxyText.Text = network.Proxy.Status;
        networkProxyEnabled = network.Proxy.ProxyEnabled;
        networkProxyAutoDetect = network.Proxy.AutoDetect;
        // The proxy counts as having settings if manual proxy or auto-detect is on, or if a proxy
        // server or PAC URL is set, even when both flags are off.
        networkProxyHasSettings = network.Proxy.ProxyEnabled || network.Proxy.AutoDetect || !string.IsNullOrWhiteSpace(network.Proxy.ProxyServer) || !string.IsNullOrWhiteSpace(network.Proxy.AutoConfigUrl);
        NetworkProxyServerBox.Text = network.Proxy.ProxyServer;
        NetworkProxyDetailsText.Text =
            "Manual: " + (network.Proxy.ProxyEnabled ? "Enabled" : "Disabled") + Environment.NewLine +
            "Auto-detect: " + FormatOnOff(network.Proxy.AutoDetect) + Environment.NewLine +
            "PAC: " + (string.IsNullOrWhiteSpace(network.Proxy.AutoConfigUrl) ? "None" : network.Proxy.AutoConfigUrl) + Environment.NewLine +
            "WinHTTP: " + network.Proxy.WinHttpProxy;
        NetworkFirewallText.Text =
            "Domain: " + network.Firewall.DomainProfile + Environment.NewLine +
            "Private: " + network.Firewall.PrivateProfile + Environment.NewLine +
            "Public: " + network.Firewall.PublicProfile;
        // The raw state text is shown as is above, and these parsed flags are cached for
        // GetNetworkFirewallProfileState.
        networkDomainFirewallEnabled = ParseFirewallProfileEnabled(network.Firewall.DomainProfile);
        networkPrivateFirewallEnabled = ParseFirewallProfileEnabled(network.Firewall.PrivateProfile);
        networkPublicFirewallEnabled = ParseFirewallProfileEnabled(network.Firewall.PublicProfile);
        NetworkFirewallDetailsText.Text =
            "Domain: " + network.Firewall.DomainProfile + Environment.NewLine +
            "Private: " + network.Firewall.PrivateProfile + Environment.NewLine +
            "Public: " + network.Firewall.PublicProfile + Environment.NewLine +
            "These are Windows Defender Firewall profile states. Domain is for joined/managed networks, Private is trusted local networks, and Public is untrusted networks.";
        // At most three warnings are listed in full. For example, five warnings give "5 collection
        // warnings: a; b; c", with the count still showing all five.
        NetworkWarningText.Text = network.Warnings.Count == 0
            ? "Scan complete. No collection warnings."
            : (network.Warnings.Count == 1 ? "1 collection warning: " : network.Warnings.Count + " collection warnings: ") + string.Join("; ", network.Warnings.Take(3));

        // The selected interface is saved before the rows are rebuilt, because clearing the
        // collection drops the list's selection.
        var selectedInterface = (NetworkAdapterList.SelectedItem as NetworkAdapterRow)?.InterfaceName;
        networkAdapterRows.Clear();
        foreach (var adapter in network.Adapters)
        {
            networkAdapterRows.Add(new NetworkAdapterRow(
                adapter.Name,
                adapter.Status + " | " + adapter.Type + " | " + adapter.Speed + " | " + adapter.Description,
                JoinOrDash(adapter.IpAddresses),
                JoinOrDash(adapter.Gateways),
                "DNS: " + JoinOrDash(adapter.DnsServers),
                adapter.DhcpEnabled ? "Enabled" : "Disabled",
                BuildDhcpLeaseText(adapter),
                adapter.Status.Equals("Up", StringComparison.OrdinalIgnoreCase) ? HealthyBrush : MutedBrush,
                adapter.Name,
                adapter.Description,
                adapter.DnsServers,
                adapter.Status,
                adapter.IpAddresses,
                adapter.Gateways,
                adapter.DhcpEnabled));
        }

        // The previous adapter is re-selected by interface name, ignoring letter case. If it is
        // gone, the first row is selected, and an empty list leaves no selection.
        var selectedAdapter = networkAdapterRows.FirstOrDefault(row => row.InterfaceName.Equals(selectedInterface, StringComparison.OrdinalIgnoreCase))
            ?? networkAdapterRows.FirstOrDefault();
        NetworkAdapterList.SelectedItem = selectedAdapter;

        networkTraceRows.Clear();
        foreach (var row in network.TraceRoute)
        {
            // A round-trip time of exactly 0 ms is shown as "-" instead of "0 ms".
            networkTraceRows.Add(new NetworkTraceRow(
                row.Hop.ToString(),
                row.Address,
                row.Status,
                row.RoundtripMilliseconds == 0 ? "-" : row.RoundtripMilliseconds + " ms"));
        }

        networkPortRows.Clear();
        foreach (var row in network.ListeningPorts)
            networkPortRows.Add(new NetworkPortRow(row.Protocol, row.Port.ToString(), row.Address));

        networkLocalDeviceRows.Clear();
        foreach (var device in network.LocalDevices)
            networkLocalDeviceRows.Add(new NetworkLocalDeviceRow(device.IpAddress, device.MacAddress, device.Type, device.Interface));

        networkRouteRows.Clear();
        foreach (var route in network.Routes)
        {
            // Blank gateway and interface values show as "-". Unpublished routes show "-", not an
            // empty cell.
            networkRouteRows.Add(new NetworkRouteRow(
                route.Family,
                BuildNetworkRouteDestination(route),
                string.IsNullOrWhiteSpace(route.Gateway) ? "-" : route.Gateway,
                string.IsNullOrWhiteSpace(route.Interface) ? "-" : route.Interface,
                route.Metric.ToString(),
                route.Kind,
                route.Published ? "Published" : "-",
                GetNetworkRouteBrush(route.Kind)));
        }

        // IPv6 details and every action button group are refreshed only after all rows and cached
        // fields above are in place.
        ApplyNetworkIpv6Info(network);
        UpdateNetworkProxyActionButtons();
        UpdateNetworkFirewallActionButtons();
        UpdateNetworkDnsActionButtons();
        UpdateNetworkIpActionButtons();
        UpdateNetworkAdapterActionButtons();
    }

    /// <summary>
    /// Maps a repair operation key to its confirmation title, explanation and caution text. Keys
    /// are matched exactly and case-sensitively, and any unrecognised key gets the generic wording
    /// at the end.
    /// </summary>
    private static NetworkRepairDescriptor GetNetworkRepairDescriptor(string operation)
    {
        return operation switch
        {
            "FlushDns" => new NetworkRepairDescriptor(
                "Flush DNS cache?",
                "This clears cached DNS answers on this machine. It can fix stale or poisoned name lookups without changing adapter settings.",
                "Open connections are not reset."),
            "RegisterDns" => new NetworkRepairDescriptor(
                "Register DNS records?",
                "This asks Windows to refresh dynamic DNS registration for the machine.",
                "This mainly matters on domain, VPN, or managed networks."),
            "ReleaseRenewDhcp" => new NetworkRepairDescriptor(
                "Release and renew DHCP lease?",
                "This releases current DHCP leases and asks DHCP servers for fresh IP configuration.",
                "Network connectivity can briefly drop while the lease is renewed."),
            "ResetWinHttpProxy" => new NetworkRepairDescriptor(
                "Reset WinHTTP proxy?",
                "This clears the machine-level WinHTTP proxy used by Windows services and some system components.",
                "Browser proxy settings are separate and are not reset by this action."),
            "ResetWinsock" => new NetworkRepairDescriptor(
                "Reset Winsock catalog?",
                "This resets Winsock providers. It can help after stale or damaged VPN, firewall, proxy, or security software hooks.",
                "A Windows restart may be required before the reset fully takes effect."),
            "ResetTcpIp" => new NetworkRepairDescriptor(
                "Reset TCP/IP stack?",
                "This resets Windows TCP/IP stack configuration.",
                "A Windows restart may be required. Custom network configuration may need to be checked afterward."),
            _ => new NetworkRepairDescriptor(
                "Run network repair?",
                "SysDiag will run the selected network repair action.",
                "Review the result after it finishes.")
        };
    }
}
