/*
 * Explains graphics port error symbols found in evidence text. A case-insensitive symbol-to-code
 * map, built on first use from the graphics port result table, decides which ERROR_GRAPHICS_
 * tokens belong here. Each new code is claimed in the shared seen set before a guidance record is
 * built and turned into one explanation. State lives only in the lazy map and in the caller's seen
 * set and explanation list.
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
    /// Reading GraphicsPortSdkSymbolCodes forces the build; later reads reuse the same dictionary.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> GraphicsPortSdkSymbolCodesLazy = new(BuildGraphicsPortSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> GraphicsPortSdkSymbolCodes
    {
        get
        {
            return GraphicsPortSdkSymbolCodesLazy.Value;
        }
    }

    /// <summary>
    /// Duplicates collapse: a symbol found under two codes maps to whichever code was enumerated
    /// last.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildGraphicsPortSdkSymbolCodes()
    {
        var values = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in GraphicsPortSdkResults)
        {
            values[entry.Value.Symbol] = entry.Key;
        }

        return values;
    }

    private static void AppendGraphicsPortSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        // Blank evidence exits before the regex runs, leaving the caller's collections as they
        // were.
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])ERROR_GRAPHICS_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            // A code claimed here also blocks every later appender that shares seen, even one
            // whose table gives the same code a different symbol.
            if (!GraphicsPortSdkSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)) ||
                !TryCreateGraphicsPortSdkInfo(code, out var info))
            {
                continue;
            }

            // Built from the record's plain meaning and its root-cause hint reframed by
            // AsEvidenceGuidance. It also gets two strings headed 'Correlation clues:' and 'Next
            // checks:', whose items are joined with spaces.
            explanations.Add(new DiagnosticExplanation(
                symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Returns false with info null for codes not in the port table. Otherwise it returns a new
    /// record whose fixed hints centre on adapter child devices, linked-adapter chains, and PnP and
    /// power state. The hints also caution against treating a first deferred or child-status result
    /// as a fault.
    /// </summary>
    private static bool TryCreateGraphicsPortSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (GraphicsPortSdkResults.TryGetValue(code, out var result))
        {
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                "Graphics port result " + result.Symbol,
                "Windows reported the official graphics port result " + result.Symbol + ": " + result.Message,
                "Use this with the display adapter child device, linked adapter chain, POSTed display adapter, Plug and Play state, power state, polling, or adapter quiescent-state context named near the error. The code alone does not prove that the GPU, monitor, dock, cable, or driver is faulty.",
                new[]
                {
                    "display adapter child device, linked adapter, lead link, chain link, POSTed adapter, or external device evidence at the same timestamp",
                    "PnP, power transition, sleep/resume, hotplug, dock, cable, multi-GPU, driver start, or adapter polling events",
                    "the adapter instance, child device, connector, monitor, driver file, or chain member named near the result",
                },
                new[]
                {
                    "Identify the adapter, child device, linked-adapter chain, or external device referenced by the result.",
                    "Compare the timestamp with Event logs, Reliability, GPU, Device Manager, display-driver, PnP, power, monitor hotplug, dock, and mode-change events.",
                    "For deferred or child-status results, look for repeated patterns before treating the first event as a fault.",
                });
            return true;
        }

        info = null;
        return false;
    }
}
