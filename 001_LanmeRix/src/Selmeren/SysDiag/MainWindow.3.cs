using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading.Channels;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using LibreHardwareMonitor.Hardware;
using OpenHardwareMonitor.Hardware;
using NetworkDiagnostics;
using WinRT.Interop;
using WinUpdates;
using Windows.Graphics;
using Windows.Media.Capture;
using Vortice.Direct3D;
using Vortice.DXGI;
using SysIO = System.IO;
using Windows.Foundation;
using Windows.UI;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    private NetworkDiagnostics.NetworkStackRepairResult lastNetworkRepairResult;

    private static string FormatNetworkProxyRepairResult(NetworkDiagnostics.NetworkProxyRepairResult result)
    {
        if (result is null)
        {
            return "No proxy repair result is available.";
        }

        var lines = new List<string>
        {
            DateTimeOffset.Now.ToString("u"),
            result.Operation,
            result.Message,
            "",
            $"Success: {(result.Success ? "Yes" : "No")}",
            ""
        };

        foreach (var action in result.Actions ?? new List<NetworkDiagnostics.NetworkProxyRepairAction>())
        {
            lines.Add($"{action.Name}:");
            lines.Add($"  Success: {(action.Success ? "Yes" : "No")}");
            lines.Add($"  Command/API: {action.Command}");
            lines.Add($"  Exit code: {action.ExitCode}");
            if (!string.IsNullOrWhiteSpace(action.Output))
            {
                lines.Add("  Output:");
                lines.AddRange(action.Output.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            lines.Add("");
        }

        return string.Join(Environment.NewLine, lines).TrimEnd();
    }

    private static string BuildDnsRepairDiagnostics(NetworkDiagnosticsResult networkDiagnostics)
    {
        var report = networkDiagnostics?.ProcessEvidence?.DnsDiagnostics?.FocusedProcessOwnershipReport
                     ?? string.Empty;
        if (string.IsNullOrWhiteSpace(report))
        {
            return string.Empty;
        }

        var normalized = report.Trim();
        if (normalized.Length <= 1800)
        {
            return normalized;
        }

        return normalized.Substring(0, 1797) + "...";
    }

    private static string FormatNetworkDnsActionResult(NetworkDiagnostics.NetworkDnsActionResult result, NetworkDiagnosticsResult networkDiagnostics = null)
    {
        if (result is null)
        {
            return "No DNS action result is available.";
        }

        var lines = new List<string>
        {
            DateTimeOffset.Now.ToString("u"),
            result.Operation,
            result.Message,
            "",
            $"Success: {(result.Success ? "Yes" : "No")}",
            ""
        };

        foreach (var action in result.Actions ?? new List<NetworkDiagnostics.NetworkDnsAction>())
        {
            lines.Add($"{action.Name}:");
            lines.Add($"  Success: {(action.Success ? "Yes" : "No")}");
            lines.Add($"  Command/API: {action.Command}");
            lines.Add($"  Exit code: {action.ExitCode}");
            if (!string.IsNullOrWhiteSpace(action.Output))
            {
                lines.Add("  Output:");
                lines.AddRange(action.Output.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            lines.Add("");
        }
        var dnsDiagnostics = BuildDnsRepairDiagnostics(networkDiagnostics);
        if (!string.IsNullOrWhiteSpace(dnsDiagnostics))
        {
            lines.Add(dnsDiagnostics);
        }

        return string.Join(Environment.NewLine, lines).TrimEnd();
    }

    private static string FormatNetworkIpRepairResult(NetworkDiagnostics.NetworkIpRepairResult result)
    {
        if (result is null)
        {
            return "No IP repair result is available.";
        }

        var lines = new List<string>
        {
            DateTimeOffset.Now.ToString("u"),
            result.Operation,
            result.Message,
            "",
            $"Success: {(result.Success ? "Yes" : "No")}",
            ""
        };

        foreach (var action in result.Actions ?? new List<NetworkDiagnostics.NetworkIpAction>())
        {
            lines.Add($"{action.Name}:");
            lines.Add($"  Success: {(action.Success ? "Yes" : "No")}");
            lines.Add($"  Command/API: {action.Command}");
            lines.Add($"  Exit code: {action.ExitCode}");
            if (!string.IsNullOrWhiteSpace(action.Output))
            {
                lines.Add("  Output:");
                lines.AddRange(action.Output.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            lines.Add("");
        }

        return string.Join(Environment.NewLine, lines).TrimEnd();
    }

    private static string FormatNetworkAdapterActionResult(NetworkDiagnostics.NetworkAdapterActionResult result)
    {
        if (result is null)
        {
            return "No adapter action result is available.";
        }

        var lines = new List<string>
        {
            DateTimeOffset.Now.ToString("u"),
            result.Operation,
            result.Message,
            "",
            $"Success: {(result.Success ? "Yes" : "No")}",
            ""
        };

        foreach (var action in result.Actions ?? new List<NetworkDiagnostics.NetworkAdapterAction>())
        {
            lines.Add($"{action.Name}:");
            lines.Add($"  Success: {(action.Success ? "Yes" : "No")}");
            lines.Add($"  Command/API: {action.Command}");
            lines.Add($"  Exit code: {action.ExitCode}");
            if (!string.IsNullOrWhiteSpace(action.Output))
            {
                lines.Add("  Output:");
                lines.AddRange(action.Output.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            lines.Add("");
        }

        return string.Join(Environment.NewLine, lines).TrimEnd();
    }

    private static string FormatNetworkFirewallActionResults(List<NetworkDiagnostics.NetworkFirewallActionResult> results)
    {
        var safeResults = results ?? new List<NetworkDiagnostics.NetworkFirewallActionResult>();
        var lines = new List<string>
        {
            DateTimeOffset.Now.ToString("u"),
            "Firewall profile action",
            safeResults.Count == 0
                ? "No firewall profile action result is available."
                : safeResults.All(result => result.Success)
                    ? "Firewall profile state transition completed."
                    : "NetSecurity stopped enforcing one or more firewall profiles or failed to restore a profile.",
            ""
        };

        foreach (var result in safeResults)
        {
            lines.Add($"{result.Profile} profile:");
            lines.Add($"  Success: {(result.Success ? "Yes" : "No")}");
            lines.Add($"  Note: {result.Message}");
            lines.Add("");

            foreach (var action in result.Actions ?? new List<NetworkDiagnostics.NetworkFirewallAction>())
            {
                lines.Add($"  {action.Name}:");
                lines.Add($"    Success: {(action.Success ? "Yes" : "No")}");
                lines.Add($"    Command/API: {action.Command}");
                lines.Add($"    Exit code: {action.ExitCode}");
                if (!string.IsNullOrWhiteSpace(action.Output))
                {
                    lines.Add("    Output:");
                    lines.AddRange(action.Output.Split('\n').Select(line => $"      {line.TrimEnd()}"));
                }
                lines.Add("");
            }
        }

        return string.Join(Environment.NewLine, lines).TrimEnd();
    }

    private static string FormatNetworkRepairResult(NetworkDiagnostics.NetworkStackRepairResult result)
    {
        if (result is null)
        {
            return "No repair result is available.";
        }

        var lines = new List<string>
        {
            DateTimeOffset.Now.ToString("u"),
            result.Operation,
            result.Message,
            "",
            $"Success: {(result.Success ? "Yes" : "No")}",
            ""
        };

        foreach (var action in result.Actions ?? new List<NetworkDiagnostics.NetworkStackRepairAction>())
        {
            lines.Add($"{action.Name}:");
            lines.Add($"  Success: {(action.Success ? "Yes" : "No")}");
            lines.Add($"  Command: {action.Command}");
            lines.Add($"  Exit code: {action.ExitCode}");
            if (!string.IsNullOrWhiteSpace(action.Output))
            {
                lines.Add("  Output:");
                lines.AddRange(action.Output.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            lines.Add("");
        }

        return string.Join(Environment.NewLine, lines).TrimEnd();
    }

    private static string FormatTcpCacheCleanupResult(NetworkDiagnostics.TcpCacheCleanupResult result)
    {
        if (result is null)
        {
            return "No repair result is available.";
        }

        var lines = new List<string>
        {
            DateTimeOffset.Now.ToString("u"),
            result.Operation,
            result.Summary,
            "",
            $"Success: {(result.Success ? "Yes" : "No")}",
            $"Attempted: {result.AttemptedCount}; succeeded: {result.SucceededCount}; not found: {result.NotFoundCount}; errors: {result.ErrorCount}",
            $"Detail: {result.Detail}",
            ""
        };

        foreach (var action in result.Actions ?? new List<NetworkDiagnostics.TcpCacheCleanupAction>())
        {
            lines.Add($"{action.Name}:");
            lines.Add($"  Success: {(action.Success ? "Yes" : "No")}");
            lines.Add($"  Not found: {(action.NotFound ? "Yes" : "No")}");
            lines.Add($"  Command/API: {action.Command}");
            lines.Add($"  Exit code: {action.ExitCode}");
            if (!string.IsNullOrWhiteSpace(action.Target))
            {
                lines.Add($"  Target: {action.Target}");
            }
            if (!string.IsNullOrWhiteSpace(action.Detail))
            {
                lines.Add($"  Detail: {action.Detail}");
            }
            if (!string.IsNullOrWhiteSpace(action.Output))
            {
                lines.Add("  Output:");
                lines.AddRange(action.Output.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            lines.Add("");
        }

        return string.Join(Environment.NewLine, lines).TrimEnd();
    }
}
