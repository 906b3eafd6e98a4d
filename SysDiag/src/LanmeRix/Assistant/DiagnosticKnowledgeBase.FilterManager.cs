/*
 * Explains Filter Manager error symbols found in free evidence text, and separately labels Windows
 * Filtering Platform symbols with a broad family by keyword. A symbol-to-code map is built once,
 * on first use, by inverting the code-keyed result table. The appender scans for ERROR_FLT_ tokens
 * and maps each to its code. It then claims the code in a shared seen set, builds the guidance
 * record and adds one explanation. The seen set is keyed by code, so a code already explained by
 * any appender that shares the set is skipped.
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
    /// Checks run in order and the first keyword hit wins. A symbol containing both LAYER and
    /// FILTER gets the provider/layer label, and one containing FILTER and AUTH gets the filter
    /// label rather than the IPsec one. Matching is a case-insensitive substring test and needs a
    /// non-null symbol. A symbol with no keyword hit falls through to the generic label.
    /// </summary>
    private static string BuildFilteringPlatformSdkFamily(string symbol)
    {
        if (symbol.Contains("CALLOUT", StringComparison.OrdinalIgnoreCase))
        {
            return "WFP callout result range";
        }

        if (symbol.Contains("PROVIDER", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("SUBLAYER", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("LAYER", StringComparison.OrdinalIgnoreCase))
        {
            return "WFP provider, layer, and sublayer result range";
        }

        if (symbol.Contains("FILTER", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("CONDITION", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("MATCH", StringComparison.OrdinalIgnoreCase))
        {
            return "WFP filter and condition result range";
        }

        if (symbol.Contains("TXN", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("SESSION", StringComparison.OrdinalIgnoreCase))
        {
            return "WFP transaction and session result range";
        }

        if (symbol.Contains("IPSEC", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("IKEEXT", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("AUTH", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("CIPHER", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("TRANSFORM", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("TUNNEL", StringComparison.OrdinalIgnoreCase))
        {
            return "WFP IPsec and authentication result range";
        }

        if (symbol.Contains("DNS", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("CONNECTION", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("L2_", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("NET_", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("DROP", StringComparison.OrdinalIgnoreCase))
        {
            return "WFP network event and connection result range";
        }

        return "Windows Filtering Platform result range";
    }

    /// <summary>
    /// Lazy defers building the map until the property below is first read. In its default mode it
    /// builds the map only once, even when the first reads happen concurrently.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> FilterManagerSdkSymbolCodesLazy = new(BuildFilterManagerSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> FilterManagerSdkSymbolCodes
    {
        get
        {
            return FilterManagerSdkSymbolCodesLazy.Value;
        }
    }

    /// <summary>
    /// Keys are case-insensitive. If two codes share a symbol, the one enumerated last overwrites
    /// the other, and only that code can be found by name.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildFilterManagerSdkSymbolCodes()
    {
        var values = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in FilterManagerSdkResults)
        {
            values[entry.Value.Symbol] = entry.Key;
        }

        return values;
    }

    private static void AppendFilterManagerSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // The lookbehind keeps a match from starting inside a longer identifier such as
        // MYERROR_FLT_X. IgnoreCase also lets lowercase text match.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])ERROR_FLT_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            // Short-circuit order matters. An unknown symbol is skipped before seen.Add runs, so
            // it claims nothing. A code already in seen is skipped whatever casing the text used;
            // its key is code: plus eight hex digits, so 0x1F gives code:0000001F.
            if (!FilterManagerSdkSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)) ||
                !TryCreateFilterManagerSdkInfo(code, out var info))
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
    /// The symbol and message come from the table, while the hint, clues and checks are fixed text
    /// for the whole family. Codes reached from the appender always hit, since its map is built
    /// from this same table.
    /// </summary>
    private static bool TryCreateFilterManagerSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (FilterManagerSdkResults.TryGetValue(code, out var result))
        {
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                "Filter Manager result " + result.Symbol,
                "Windows reported the official Filter Manager result " + result.Symbol + ": " + result.Message,
                "Use this with the file-system minifilter, volume, instance, altitude, name lookup, callback data queue, transaction context, or filter registration context named near the error. The code alone does not prove which filter driver or volume is responsible.",
                new[]
                {
                    "file-system filter driver, minifilter instance, volume, altitude, filter name, or registration event named nearby",
                    "System events from FilterManager, Ntfs, disk, storage, antivirus, backup, encryption, sync, or security software at the same timestamp",
                    "attach/detach, name-cache, context-registration, callback-queue, transaction, or fast-I/O clues",
                },
                new[]
                {
                    "Identify the filter driver, minifilter instance, volume, and operation that returned the code.",
                    "Compare the timestamp with System event log, Storage, Device Manager, antivirus/security, backup, encryption, and sync activity.",
                    "Avoid blaming the disk or file system from this code alone; confirm with nearby storage, NTFS, driver, and filter-specific evidence.",
                });
            return true;
        }

        info = null;
        return false;
    }
}
