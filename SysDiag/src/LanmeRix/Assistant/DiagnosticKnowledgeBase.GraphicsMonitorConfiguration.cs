/*
 * Explains monitor-configuration error symbols in evidence text in three steps: a symbol-to-code
 * map built once from the result table, a scan for ERROR_GRAPHICS_ tokens, and a guidance record
 * per code. A token counts as monitor-configuration only when this family's table contains it. The
 * seen set is shared with the other graphics appenders, so whichever appender runs first for a
 * code produces that code's only explanation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    /// <summary>
    /// The map is built on the first read of the property below, not when the type is initialised.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> GraphicsMonitorConfigurationSdkSymbolCodesLazy = new(BuildGraphicsMonitorConfigurationSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> GraphicsMonitorConfigurationSdkSymbolCodes
    {
        get
        {
            return GraphicsMonitorConfigurationSdkSymbolCodesLazy.Value;
        }
    }

    /// <summary>
    /// Case-insensitive keys let a lookup succeed whatever casing the evidence used. Duplicate
    /// symbols resolve to the code enumerated last.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildGraphicsMonitorConfigurationSdkSymbolCodes()
    {
        var values = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in GraphicsMonitorConfigurationSdkResults)
        {
            values[entry.Value.Symbol] = entry.Key;
        }

        return values;
    }

    private static void AppendGraphicsMonitorConfigurationSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        // Null or whitespace-only evidence returns early without touching explanations or seen.
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])ERROR_GRAPHICS_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            // Three gates apply in order. The symbol must be in this table, the code must be new
            // to seen (key code: plus eight uppercase hex digits), and the record must build. Any
            // failure moves on to the next match.
            if (!GraphicsMonitorConfigurationSdkSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)) ||
                !TryCreateGraphicsMonitorConfigurationSdkInfo(code, out var info))
            {
                continue;
            }

            // Each correlation clue is wrapped as its own 'Look for … .' sentence. The root-cause
            // hint passes through AsEvidenceGuidance before use.
            explanations.Add(new DiagnosticExplanation(
                symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Builds a fresh record on each call. The monitor-configuration hints stress that the code
    /// alone doesn't implicate the monitor, cable, GPU or driver. A miss returns false with info
    /// null.
    /// </summary>
    private static bool TryCreateGraphicsMonitorConfigurationSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (GraphicsMonitorConfigurationSdkResults.TryGetValue(code, out var result))
        {
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                "Graphics monitor-configuration result " + result.Symbol,
                "Windows reported the official graphics monitor-configuration result " + result.Symbol + ": " + result.Message,
                "Use this with the Monitor Configuration API, DDC/CI, MCCS, I2C, GDI display device, physical monitor handle, session, desktop, or Basic Display Driver context named near the error. The code alone does not prove that the monitor, cable, GPU, driver, or display path is faulty.",
                new[]
                {
                    "Monitor Configuration API, DDC/CI, MCCS, I2C, VCP, physical monitor handle, GDI display device, session, desktop, or Basic Display Driver evidence at the same timestamp",
                    "monitor hotplug, display-mode change, remote/disconnected session, mirror driver, inactive desktop, driver start, firmware, dock, cable, or EDID/DDC evidence",
                    "the display device name, monitor handle, VCP code, capability string, timing report, pointer parameter, array size, or frame-buffer path named near the result",
                },
                new[]
                {
                    "Identify the monitor, display adapter, GDI display device, session type, and DDC/CI or MCCS operation involved.",
                    "Compare the timestamp with Event logs, Reliability, GPU, Device Manager, display-driver, DWM, monitor hotplug, session, dock, and display-mode events.",
                    "Confirm repeated monitor-configuration evidence before treating the result as a hardware, cable, firmware, or driver fault.",
                });
            return true;
        }

        info = null;
        return false;
    }
}
