using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using NetworkDiagnostics;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private readonly ObservableCollection<NetworkAdapterRow> networkAdapterRows = new();
    private readonly ObservableCollection<NetworkTraceRow> networkTraceRows = new();
    private readonly ObservableCollection<NetworkPortRow> networkPortRows = new();
    private readonly ObservableCollection<NetworkLocalDeviceRow> networkLocalDeviceRows = new();
    private readonly ObservableCollection<NetworkRouteRow> networkRouteRows = new();

    private static SolidColorBrush HealthNetworkBrush => HealthyBrush;
    private static SolidColorBrush HealthWarningBrush => WarningBrush;

    private bool IsNetworkActionRunning =>
        isLoadingNetwork || isRunningNetworkRepair || isRunningNetworkProxyAction || isRunningNetworkFirewallAction || isRunningNetworkDnsAction || isRunningNetworkIpAction || isRunningNetworkAdapterAction;

    private async void RefreshNetworkButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadNetworkDiagnosticsAsync();
    }

    private void NetworkAdapterList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (NetworkAdapterList.SelectedItem is NetworkAdapterRow row)
        {
            NetworkSelectedAdapterText.Text = row.Name + " | " + row.Status + " | " + row.Description;
            var dnsServers = row.RawDnsServers.Where(IsIpv4Literal).ToList();
            NetworkPrimaryDnsBox.Text = dnsServers.ElementAtOrDefault(0) ?? "";
            NetworkSecondaryDnsBox.Text = dnsServers.ElementAtOrDefault(1) ?? "";
            var hasIpv4 = TryGetFirstIpv4Address(row.RawIpAddresses, out var address, out var prefixLength);
            NetworkIpv4AddressBox.Text = address;
            NetworkIpv4SubnetMaskBox.Text = hasIpv4 ? PrefixLengthToSubnetMask(prefixLength) : "";
            NetworkIpv4GatewayBox.Text = row.RawGateways.FirstOrDefault(IsIpv4Literal) ?? "";
        }
        else
        {
            NetworkSelectedAdapterText.Text = "Select a network adapter.";
        }

        UpdateNetworkDnsActionButtons();
        UpdateNetworkIpActionButtons();
        UpdateNetworkAdapterActionButtons();
    }

    private async void NetworkRepairButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string operation })
            await RunNetworkRepairAsync(operation);
    }

    private async void SetManualDnsButton_Click(object sender, RoutedEventArgs e)
    {
        if (NetworkAdapterList.SelectedItem is not NetworkAdapterRow row)
            return;

        await RunNetworkDnsActionGuardedAsync(
            "Set manual DNS for " + row.Name + "?",
            "SysDiag will replace the DNS servers of this adapter with the addresses entered here.",
            "Set DNS",
            "Setting manual DNS...",
            "Applying DNS servers for the selected adapter, then refreshing Network diagnostics.",
            () => new NetworkDnsActions().SetManualDns(row.InterfaceName, NetworkPrimaryDnsBox.Text, NetworkSecondaryDnsBox.Text));
    }

    private async void SetDnsDhcpButton_Click(object sender, RoutedEventArgs e)
    {
        if (NetworkAdapterList.SelectedItem is not NetworkAdapterRow row)
            return;

        await RunNetworkDnsActionGuardedAsync(
            "Use automatic DNS for " + row.Name + "?",
            "SysDiag will set the IPv4 and IPv6 DNS servers of this adapter back to automatic (DHCP).",
            "Use DHCP",
            "Switching DNS to DHCP...",
            "Returning DNS server settings to automatic mode, then refreshing Network diagnostics.",
            () => new NetworkDnsActions().SetDnsToDhcp(row.InterfaceName));
    }

    private async void ToggleFirewallProfileButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string profileName })
            return;

        var profile = ParseNetworkFirewallProfile(profileName);
        await ToggleNetworkFirewallProfileAction(profile, GetNetworkFirewallProfileState(profile) != true);
    }

    private async void EnableAllFirewallProfilesButton_Click(object sender, RoutedEventArgs e)
    {
        await ToggleNetworkFirewallProfileAction(NetworkFirewallProfile.Domain, true, NetworkFirewallProfile.Private, NetworkFirewallProfile.Public);
    }

    private async void SaveManualProxyButton_Click(object sender, RoutedEventArgs e)
    {
        var proxyServer = NetworkProxyServerBox.Text;
        await ExecuteNetworkProxyActionAsync(
            "Save manual proxy?",
            "SysDiag will save \"" + proxyServer.Trim() + "\" as the current user's proxy server and turn the manual proxy on.",
            "Save proxy",
            "Saving manual proxy...",
            "Writing the current user proxy settings, then refreshing Network diagnostics.",
            () => NetworkProxyActions.SaveManualProxy(proxyServer));
    }

    private async void DisableManualProxyButton_Click(object sender, RoutedEventArgs e)
    {
        await ExecuteNetworkProxyActionAsync(
            "Disable manual proxy?",
            "SysDiag will turn off the current user's manual proxy. The saved server value is kept.",
            "Disable proxy",
            "Disabling manual proxy...",
            "Writing the current user proxy settings, then refreshing Network diagnostics.",
            NetworkProxyActions.DisableManualProxy);
    }

    private async void ToggleProxyAutoDetectButton_Click(object sender, RoutedEventArgs e)
    {
        var enable = !networkProxyAutoDetect;
        await ExecuteNetworkProxyActionAsync(
            enable ? "Turn on proxy auto-detect?" : "Turn off proxy auto-detect?",
            enable
                ? "Windows will look for a proxy automatically (WPAD) for the current user."
                : "Windows will stop looking for a proxy automatically (WPAD) for the current user.",
            enable ? "Turn on" : "Turn off",
            enable ? "Turning on proxy auto-detect..." : "Turning off proxy auto-detect...",
            "Writing the current user proxy settings, then refreshing Network diagnostics.",
            () => NetworkProxyActions.SetAutoDetect(enable));
    }

    private async void ClearUserProxyButton_Click(object sender, RoutedEventArgs e)
    {
        await ExecuteNetworkProxyActionAsync(
            "Clear user proxy settings?",
            "SysDiag will clear the manual proxy, the PAC script address, and automatic proxy discovery for the current user.",
            "Clear",
            "Clearing user proxy settings...",
            "Writing the current user proxy settings, then refreshing Network diagnostics.",
            NetworkProxyActions.ClearUserProxySettings);
    }

    private void UpdateNetworkProxyActionButtons()
    {
        var idle = !IsNetworkActionRunning;
        SaveManualProxyButton.IsEnabled = idle;
        DisableManualProxyButton.IsEnabled = idle && networkProxyEnabled;
        ToggleProxyAutoDetectButton.IsEnabled = idle;
        ToggleProxyAutoDetectButtonText.Text = networkProxyAutoDetect ? "Turn off auto-detect" : "Turn on auto-detect";
        ClearUserProxyButton.IsEnabled = idle && networkProxyHasSettings;
    }

    private void UpdateNetworkFirewallActionButtons()
    {
        var idle = !IsNetworkActionRunning;
        ToggleDomainFirewallButtonText.Text = BuildFirewallButtonText("Domain", networkDomainFirewallEnabled);
        TogglePrivateFirewallButtonText.Text = BuildFirewallButtonText("Private", networkPrivateFirewallEnabled);
        TogglePublicFirewallButtonText.Text = BuildFirewallButtonText("Public", networkPublicFirewallEnabled);
        ToggleDomainFirewallButton.IsEnabled = idle && networkDomainFirewallEnabled.HasValue;
        TogglePrivateFirewallButton.IsEnabled = idle && networkPrivateFirewallEnabled.HasValue;
        TogglePublicFirewallButton.IsEnabled = idle && networkPublicFirewallEnabled.HasValue;
        EnableAllFirewallProfilesButton.IsEnabled = idle &&
            (networkDomainFirewallEnabled != true || networkPrivateFirewallEnabled != true || networkPublicFirewallEnabled != true);
    }

    private void UpdateNetworkDnsActionButtons()
    {
        var enabled = !IsNetworkActionRunning && NetworkAdapterList.SelectedItem is NetworkAdapterRow;
        SetManualDnsButton.IsEnabled = enabled;
        SetDnsDhcpButton.IsEnabled = enabled;
    }

    private void UpdateNetworkIpActionButtons()
    {
        var enabled = !IsNetworkActionRunning && NetworkAdapterList.SelectedItem is NetworkAdapterRow;
        SetStaticIpv4Button.IsEnabled = enabled;
        SetIpv4DhcpButton.IsEnabled = enabled;
    }

    private void UpdateNetworkAdapterActionButtons()
    {
        var row = NetworkAdapterList.SelectedItem as NetworkAdapterRow;
        var enabled = !IsNetworkActionRunning && row is not null;
        RenewAdapterDhcpButton.IsEnabled = enabled;
        ToggleNetworkAdapterButton.IsEnabled = enabled;
        ToggleNetworkAdapterButtonText.Text = row is { IsUp: false } ? "Enable adapter" : "Disable adapter";
    }

    private void BindNetworkLists()
    {
        NetworkAdapterList.ItemsSource = networkAdapterRows;
        NetworkTraceList.ItemsSource = networkTraceRows;
        NetworkPortList.ItemsSource = networkPortRows;
        NetworkLocalDeviceList.ItemsSource = networkLocalDeviceRows;
        NetworkRouteList.ItemsSource = networkRouteRows;
    }

    private void ApplyNetworkIpv6Info(NetworkDiagnosticsInfo network)
    {
        if (RootGrid.FindName("NetworkIpv6StatusText") is TextBlock statusText)
        {
            var (label, color) = BuildIpv6SimpleStatus(network);
            statusText.Text = label;
            statusText.Foreground = color;
        }

        if (RootGrid.FindName("NetworkIpv6DetailsText") is TextBlock detailsText)
            detailsText.Text = BuildIpv6StateText(network) + Environment.NewLine + BuildIpv6AdapterText(network);
    }

    private async Task<bool> ShowConfirmDialogAsync(string title, string message, string primaryButtonText)
    {
        return await ShowSimpleDialogAsync(title, message, primaryButtonText) == ContentDialogResult.Primary;
    }

    private static string FormatOnOff(bool value)
    {
        return value ? "On" : "Off";
    }

    private static string FormatNetworkActionResultCode(int exitCode)
    {
        return exitCode == 0 ? "Exit code: 0 (success)" : "Exit code: " + exitCode + " (failed)";
    }
}
