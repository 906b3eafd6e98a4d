/*
 * Explains Video Present Network error symbols found in evidence text. A symbol-to-code map is
 * inverted once, lazily, from the VidPN result table. The appender picks out the ERROR_GRAPHICS_
 * tokens this table knows and claims each code in the seen set shared with the other appenders. It
 * then adds one explanation per new code from a guidance record. Token order in the text sets the
 * explanation order, and later repeats are dropped.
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
    /// Construction waits for the first read of the property. The default Lazy mode also keeps
    /// concurrent first reads from building the map twice.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> GraphicsVidPnSdkSymbolCodesLazy = new(BuildGraphicsVidPnSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> GraphicsVidPnSdkSymbolCodes
    {
        get
        {
            return GraphicsVidPnSdkSymbolCodesLazy.Value;
        }
    }

    /// <summary>
    /// Case-insensitive, so a symbol written in any casing still resolves. When a symbol repeats,
    /// the code enumerated last stays.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildGraphicsVidPnSdkSymbolCodes()
    {
        var values = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in GraphicsVidPnSdkResults)
        {
            values[entry.Value.Symbol] = entry.Key;
        }

        return values;
    }

    private static void AppendGraphicsVidPnSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        // This also guards against null, which Regex.Matches would reject with an exception.
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // The lookbehind rejects a token glued to a preceding letter, digit or underscore, as in
        // XERROR_GRAPHICS_Y.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])ERROR_GRAPHICS_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            // seen.Add sits between the lookup and the record build. A symbol outside this table
            // therefore leaves the code free for the family that does know it.
            if (!GraphicsVidPnSdkSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)) ||
                !TryCreateGraphicsVidPnSdkInfo(code, out var info))
            {
                continue;
            }

            explanations.Add(new DiagnosticExplanation(
                symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Builds a fresh record on each call. The text names VidPN topology, sources, targets and mode
    /// sets, and advises checking monitor capabilities and settings before suspecting hardware. A
    /// miss sets info to null and returns false.
    /// </summary>
    private static bool TryCreateGraphicsVidPnSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (GraphicsVidPnSdkResults.TryGetValue(code, out var result))
        {
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                "Graphics VidPN result " + result.Symbol,
                "Windows reported the official Video Present Network result " + result.Symbol + ": " + result.Message,
                "Use this with the VidPN topology, video present source, video present target, display path, mode set, pinned mode, monitor frequency range, adapter resource, or miniport context named near the error. The code alone does not prove that the monitor, cable, GPU, or driver is faulty.",
                new[]
                {
                    "Display, DxgKrnl, DWM, monitor, adapter, mode-change, resolution, refresh-rate, topology, source, target, or display-path evidence at the same timestamp",
                    "video present source/target IDs, pinned mode, mode set, frequency range, active/total region, or miniport recommendation clues",
                    "recent monitor hotplug, dock/cable change, driver update, sleep/resume, display mode change, HDR/color change, or multi-monitor layout change",
                },
                new[]
                {
                    "Identify the display adapter, monitor, source, target, topology, path, and mode set involved before changing drivers or hardware.",
                    "Compare the timestamp with Event logs, Reliability, GPU, Device Manager, DWM, display-driver, monitor hotplug, and mode-change events.",
                    "Verify monitor capabilities, cable/dock path, resolution, refresh rate, scaling/HDR/color settings, and repeated DxgKrnl/display-driver evidence before treating this as a hardware failure.",
                });
            return true;
        }

        info = null;
        return false;
    }
}
