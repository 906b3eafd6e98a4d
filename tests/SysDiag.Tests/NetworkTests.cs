using System.Text;
using NetworkDiagnostics;

namespace SysDiag.Tests;

public class NetworkTests
{
    // An adapter name no machine has, and only harmless operations, so a run on Windows changes nothing.
    private const string Adapter = "SysDiag test \"adapter\"";
    private const string QuotedAdapter = "\"SysDiag test \\\"adapter\\\"\"";

    public static TheoryData<string, string[]> ActionCommands => new()
    {
        { "RenewDhcp", new[] { "ipconfig.exe /renew " + QuotedAdapter, "ipconfig.exe /renew6 " + QuotedAdapter } },
        { "DisableAdapter", new[] { "netsh.exe interface set interface name=" + QuotedAdapter + " admin=DISABLED" } },
        {
            "ManualDns", new[]
            {
                "netsh.exe interface ipv4 set dnsservers name=" + QuotedAdapter + " static 1.1.1.1 primary validate=no",
                "netsh.exe interface ipv4 add dnsservers name=" + QuotedAdapter + " address=1.0.0.1 index=2 validate=no"
            }
        },
        { "StaticIpv4", new[] { "netsh.exe interface ipv4 set address name=" + QuotedAdapter + " source=static address=192.168.1.20 mask=255.255.255.0 gateway=none" } },
        { "Firewall", new[] { "netsh.exe advfirewall set publicprofile state on" } },
        { "Repair", new[] { "ipconfig.exe /flushdns" } },
    };

    [Theory]
    [MemberData(nameof(ActionCommands))]
    public async Task EachActionRecordsTheCommandsItRan(string action, string[] expected)
    {
        NetworkActionResult result = await Run(action, valid: true);

        Assert.Equal(expected, result.Commands.Select(command => command.FileName + " " + command.Arguments));
    }

    [Theory]
    [InlineData("ManualDns")]
    [InlineData("StaticIpv4")]
    public async Task MalformedAddressIsRefusedBeforeAnythingRuns(string action)
    {
        NetworkActionResult result = await Run(action, valid: false);

        Assert.False(result.Success);
        Assert.Empty(result.Commands);
        Assert.Contains("IPv", result.Message);
    }

    [Fact]
    public void ProxySaveRefusesABlankServer()
    {
        NetworkProxyActionResult result = NetworkProxyActions.SaveManualProxy("  ");

        Assert.False(result.Success);
        Assert.Contains("proxy server", result.Message);
    }

    [Fact]
    public async Task RepairRefusesAnUnknownOperation()
    {
        await Assert.ThrowsAsync<ArgumentException>(() => new NetworkRepairActions().Execute("FormatDisk"));
    }

    [Theory]
    [InlineData("fe80::1c2b:3d4e%12", "Link-local")]
    [InlineData("fd12:3456::1", "Unique local")]
    [InlineData("2001:0:4136:e378::1", "Teredo tunnel")]
    [InlineData("2002:c000:0204::1", "6to4 tunnel")]
    [InlineData("2a02:8108:1:2::5", "Global")]
    [InlineData("::1", "Loopback")]
    [InlineData("192.168.1.20", "Not IPv6")]
    public void IPv6AddressesAreClassified(string address, string expected)
    {
        Assert.Equal(expected, NetworkDiagnosticsInfo.ClassifyIPv6Address(address));
    }

    [Theory]
    [InlineData("0.0.0.0/0", "192.168.1.1", "Default gateway", "0.0.0.0", "192.168.1.1")]
    [InlineData("192.168.1.0/24", "0.0.0.0", "Network route", "255.255.255.0", "")]
    [InlineData("192.168.1.20/32", "0.0.0.0", "Host route", "255.255.255.255", "")]
    [InlineData("ff00::/8", "::", "Multicast", "", "")]
    public void RoutesAreClassified(string prefix, string nextHop, string kind, string mask, string gateway)
    {
        NetworkRouteInfo route = NetworkDiagnosticsInfo.BuildRoute(prefix, nextHop, "Ethernet", 25, false);

        Assert.Equal((kind, mask, gateway), (route.Kind, route.Mask, route.Gateway));
    }

    [Fact]
    public void ArpTableListsDevicesPerInterfaceWithoutBroadcastOrMulticast()
    {
        const string output = "\r\nInterface: 192.168.1.20 --- 0x5\r\n" +
            "  Internet Address      Physical Address      Type\r\n" +
            "  192.168.1.1           aa-bb-cc-dd-ee-01     dynamic\r\n" +
            "  192.168.1.255         ff-ff-ff-ff-ff-ff     static\r\n" +
            "  224.0.0.22            01-00-5e-00-00-16     static\r\n" +
            "\r\nInterface: 10.0.0.5 --- 0x9\r\n" +
            "  10.0.0.7              aa-bb-cc-dd-ee-02     static\r\n";

        var devices = NetworkDiagnosticsInfo.ParseArpTable(output);

        Assert.Equal(
            new[] { "192.168.1.1 aa-bb-cc-dd-ee-01 dynamic 192.168.1.20", "10.0.0.7 aa-bb-cc-dd-ee-02 static 10.0.0.5" },
            devices.Select(device => $"{device.IpAddress} {device.MacAddress} {device.Type} {device.Interface}"));
    }

    [Fact]
    public void WinHttpProxyIsReadFromTheStoredSettings()
    {
        var proxy = Encoding.ASCII.GetBytes("proxy:8080");
        var bypass = Encoding.ASCII.GetBytes("<local>");
        var settings = new List<byte>();
        foreach (var value in new[] { 0x18, 0, 3, proxy.Length })
            settings.AddRange(BitConverter.GetBytes(value));
        settings.AddRange(proxy);
        settings.AddRange(BitConverter.GetBytes(bypass.Length));
        settings.AddRange(bypass);

        Assert.Equal("proxy:8080 (bypass: <local>)", NetworkDiagnosticsInfo.DescribeWinHttpSettings(settings.ToArray()));
        Assert.Equal("Direct access (no proxy server)", NetworkDiagnosticsInfo.DescribeWinHttpSettings(null));
    }

    private static async Task<NetworkActionResult> Run(string action, bool valid)
    {
        return action switch
        {
            "RenewDhcp" => await new NetworkAdapterActions().RenewDhcp(Adapter),
            "DisableAdapter" => await new NetworkAdapterActions().SetAdapterEnabled(Adapter, false),
            "ManualDns" => await new NetworkDnsActions().SetManualDns(Adapter, valid ? "1.1.1.1" : "1.1.1.300", valid ? "1.0.0.1" : ""),
            "StaticIpv4" => await new NetworkIpActions().SetStaticIpv4(Adapter, valid ? "192.168.1.20" : "192.168.1.300", "255.255.255.0", ""),
            "Firewall" => await new NetworkFirewallActions().SetProfileEnabledAsync(NetworkFirewallProfile.Public, true),
            "Repair" => await new NetworkRepairActions().Execute("FlushDns"),
            _ => throw new ArgumentException(action)
        };
    }
}
