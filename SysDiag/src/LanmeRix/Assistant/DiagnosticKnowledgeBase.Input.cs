/*
 * Maps input error symbols found in evidence text to their codes and adds one explanation per new
 * code. The symbol-to-code map is built once, lazily, from the input result table. Codes are
 * deduplicated through the seen set shared with the other families.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> InputSdkSymbolCodesLazy = new(BuildInputSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> InputSdkSymbolCodes
    {
        get
        {
            return InputSdkSymbolCodesLazy.Value;
        }
    }

    /// <summary>
    /// Case-insensitive inverse of the input result table; a repeated symbol keeps the code
    /// enumerated last.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildInputSdkSymbolCodes()
    {
        var values = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in InputSdkResults)
        {
            values[entry.Value.Symbol] = entry.Key;
        }

        return values;
    }

    private static void AppendInputSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Only standalone INPUT_E_ tokens match, in any casing. The lookbehind rejects a token
        // preceded by a letter, digit or underscore.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])INPUT_E_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            // An unknown symbol is skipped before seen is touched. A known code already in seen is
            // skipped too.
            if (!InputSdkSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)) ||
                !TryCreateInputSdkInfo(code, out var info))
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
}
