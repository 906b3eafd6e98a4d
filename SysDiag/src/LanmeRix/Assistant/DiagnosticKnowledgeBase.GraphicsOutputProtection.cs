/*
 * Turns graphics output-protection error symbols found in evidence text into explanations. The
 * symbol-to-code map is built lazily by inverting the output-protection result table. The appender
 * filters ERROR_GRAPHICS_ tokens down to those in that table. The record builder then supplies the
 * code's message plus fixed protected-output guidance. Codes are claimed in a seen set shared with
 * the other appenders, so repeats within the text, and codes already handled elsewhere, produce no
 * second explanation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> GraphicsOutputProtectionSdkSymbolCodesLazy = new(BuildGraphicsOutputProtectionSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> GraphicsOutputProtectionSdkSymbolCodes
    {
        get
        {
            return GraphicsOutputProtectionSdkSymbolCodesLazy.Value;
        }
    }

    /// <summary>
    /// Inverting lets a lookup go from the name found in text back to the numeric code. The entry
    /// enumerated last wins when a symbol repeats.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildGraphicsOutputProtectionSdkSymbolCodes()
    {
        var values = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in GraphicsOutputProtectionSdkResults)
        {
            values[entry.Value.Symbol] = entry.Key;
        }

        return values;
    }

    private static void AppendGraphicsOutputProtectionSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Scanning uses the shared graphics prefix, so this loop may also see symbols from the
        // other graphics families. Only the table lookup below keeps it to output protection.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])ERROR_GRAPHICS_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            // Upper-casing only normalises the displayed title; the lookup itself ignores case.
            var symbol = match.Value.ToUpperInvariant();
            // For example, the text 'error_graphics_x … ERROR_GRAPHICS_X', with X in this table,
            // yields one explanation, since both tokens map to the same code key.
            if (!GraphicsOutputProtectionSdkSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)) ||
                !TryCreateGraphicsOutputProtectionSdkInfo(code, out var info))
            {
                continue;
            }

            // The title shows the upper-cased symbol with its code as 0x and eight hex digits.
            explanations.Add(new DiagnosticExplanation(
                symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// On a hit the record carries the code, a title and the table message, and its fixed clues
    /// point at protected-output pieces such as HDCP and OPM. On a miss info is null and false is
    /// returned.
    /// </summary>
    private static bool TryCreateGraphicsOutputProtectionSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (GraphicsOutputProtectionSdkResults.TryGetValue(code, out var result))
        {
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                "Graphics output-protection result " + result.Symbol,
                "Windows reported the official graphics output-protection result " + result.Symbol + ": " + result.Message,
                "Use this with the protected video path, OPM, COPP, UAB, PVP, HDCP, ACP, CGMS-A, video output, session, desktop, monitor, driver, or encrypted-parameter context named near the error. The code alone does not prove that the GPU, cable, display, media app, or driver is faulty.",
                new[]
                {
                    "OPM, COPP, UAB, PVP, HDCP, ACP, CGMS-A, SRM, video output, session type, desktop, or protected-content events at the same timestamp",
                    "monitor hotplug, inactive desktop, non-console session, remote/disconnected session, spanning/theater mode, resolution, driver, or output-protection clues",
                    "the media app, display adapter, physical output, monitor PDO, OPM handle, sequence number, OMAC value, or certificate buffer named near the result",
                },
                new[]
                {
                    "Identify the protected-output operation, video output, display adapter, monitor, session type, and media app involved.",
                    "Compare the timestamp with Event logs, Reliability, GPU, Device Manager, display-driver, DWM, monitor hotplug, session, and app/media logs.",
                    "Check HDCP/output support, resolution, active desktop/session, monitor connection, driver state, and repeated output-protection evidence before treating this as a hardware failure.",
                });
            return true;
        }

        info = null;
        return false;
    }
}
