/*
 * Turns proxy, IP and general repair results into plain multi-line text for the Network page's
 * result area. All three formatters build the same layout: a timestamp, the operation name and its
 * description or message, and an overall success line. After that comes one block per executed
 * command, with its exit code and any captured output and error. They differ only in the result
 * type they accept, in whether the header uses Description or Message, and in whether a command is
 * labelled "Command/API" or "Command".
 */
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
    private NetworkDiagnostics.NetworkRepairResult lastNetworkRepairResult;

    /// <summary>
    /// A null result yields a fixed placeholder sentence instead of an empty block.
    /// </summary>
    private static string FormatNetworkProxyRepairResult(NetworkDiagnostics.NetworkRepairResult result)
    {
        if (result is null)
        {
            return "No proxy repair result is available.";
        }

        // The "u" format gives a sortable timestamp in the pattern yyyy-MM-dd HH:mm:ssZ; for a
        // DateTimeOffset it is written in UTC, not local time.
        var lines = new List<string>
        {
            DateTimeOffset.Now.ToString("u"),
            result.Operation,
            result.Description,
            "",
            $"Success: {(result.Success ? "Yes" : "No")}",
            ""
        };

        foreach (var action in result.Commands)
        {
            lines.Add($"{action.FileName}:");
            // Per-command success comes only from a zero exit code and can disagree with the
            // overall Success line above it.
            lines.Add($"  Success: {(action.ExitCode == 0 ? "Yes" : "No")}");
            lines.Add($"  Command/API: {action.FileName} {action.Arguments}");
            lines.Add($"  Exit code: {action.ExitCode}");
            if (!string.IsNullOrWhiteSpace(action.Output))
            {
                lines.Add("  Output:");
                // Splitting on '\n' and trimming each line's end drops the '\r' of Windows line
                // endings; output "ok\r\ndone\r\n" adds "    ok", "    done" and one indented
                // blank line.
                lines.AddRange(action.Output.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            if (!string.IsNullOrWhiteSpace(action.Error))
            {
                lines.Add("  Error:");
                lines.AddRange(action.Error.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            lines.Add("");
        }

        // Trailing whitespace, including the blank line after the last command block, is removed
        // only from the end of the joined text.
        return string.Join(Environment.NewLine, lines).TrimEnd();
    }

    /// <summary>
    /// Uses the IP result's Message where the proxy and general formatters use Description.
    /// </summary>
    private static string FormatNetworkIpRepairResult(NetworkDiagnostics.NetworkIpActionResult result)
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

        foreach (var action in result.Commands)
        {
            lines.Add($"{action.FileName}:");
            lines.Add($"  Success: {(action.ExitCode == 0 ? "Yes" : "No")}");
            lines.Add($"  Command/API: {action.FileName} {action.Arguments}");
            lines.Add($"  Exit code: {action.ExitCode}");
            if (!string.IsNullOrWhiteSpace(action.Output))
            {
                lines.Add("  Output:");
                lines.AddRange(action.Output.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            if (!string.IsNullOrWhiteSpace(action.Error))
            {
                lines.Add("  Error:");
                lines.AddRange(action.Error.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            lines.Add("");
        }

        return string.Join(Environment.NewLine, lines).TrimEnd();
    }

    private static string FormatNetworkRepairResult(NetworkDiagnostics.NetworkRepairResult result)
    {
        if (result is null)
        {
            return "No repair result is available.";
        }

        var lines = new List<string>
        {
            DateTimeOffset.Now.ToString("u"),
            result.Operation,
            result.Description,
            "",
            $"Success: {(result.Success ? "Yes" : "No")}",
            ""
        };

        foreach (var action in result.Commands)
        {
            lines.Add($"{action.FileName}:");
            lines.Add($"  Success: {(action.ExitCode == 0 ? "Yes" : "No")}");
            lines.Add($"  Command: {action.FileName} {action.Arguments}");
            lines.Add($"  Exit code: {action.ExitCode}");
            if (!string.IsNullOrWhiteSpace(action.Output))
            {
                lines.Add("  Output:");
                lines.AddRange(action.Output.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            if (!string.IsNullOrWhiteSpace(action.Error))
            {
                lines.Add("  Error:");
                lines.AddRange(action.Error.Split('\n').Select(line => $"    {line.TrimEnd()}"));
            }
            lines.Add("");
        }

        return string.Join(Environment.NewLine, lines).TrimEnd();
    }
}
