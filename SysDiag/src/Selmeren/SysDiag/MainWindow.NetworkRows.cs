/*
 * Immutable row records for the window's network lists: adapters, trace hops, ports, local devices
 * and routes. Fields are preformatted display strings, and each ToString joins some of them into
 * one line. Adapter rows also keep raw address lists and the DHCP flag beside their text, and
 * adapter and route rows carry a colour brush.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Media;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    public sealed record NetworkAdapterRow(
        string Name,
        string Detail,
        string Addresses,
        string Gateways,
        string DnsServers,
        string Dhcp,
        string Lease,
        SolidColorBrush StatusBrush,
        string InterfaceName,
        string Description,
        IReadOnlyList<string> RawDnsServers,
        string Status,
        IReadOnlyList<string> RawIpAddresses,
        IReadOnlyList<string> RawGateways,
        bool DhcpEnabled)
    {
        /// <summary>
        /// Matches "Up" in any letter case, so "UP" is true and any other text, including empty, is
        /// false; a null Status throws.
        /// </summary>
        public bool IsUp => Status.Equals("Up", StringComparison.OrdinalIgnoreCase);

        public override string ToString() => $"{Name}. {Status}. {Detail}. Addresses {Addresses}";
    }

    public sealed record NetworkTraceRow(string Hop, string Address, string Status, string Roundtrip)
    {
        public override string ToString() => $"{Hop}. {Address}. {Status}. {Roundtrip}";
    }

    public sealed record NetworkPortRow(string Protocol, string Port, string Address)
    {
        public override string ToString() => $"{Protocol} port {Port}. {Address}";
    }

    public sealed record NetworkLocalDeviceRow(string IpAddress, string MacAddress, string Type, string Interface)
    {
        /// <summary>
        /// MacAddress is left out of the spoken line.
        /// </summary>
        public override string ToString() => $"{IpAddress}. {Type}. {Interface}";
    }

    public sealed partial record NetworkRouteRow(
        string Family,
        string Destination,
        string Gateway,
        string Interface,
        string Metric,
        string Kind,
        string Published,
        SolidColorBrush KindBrush)
    {
        /// <summary>
        /// Interface, Published and KindBrush are left out of this line.
        /// </summary>
        public override string ToString() => $"{Family}. {Destination}. Gateway {Gateway}. Metric {Metric}. {Kind}";
    }
}
