/*
 * Turns Windows networking and WMI result codes found in log or event text into plain-language
 * diagnostic explanations. It covers raw WinHTTP and WinINet error numbers, their
 * HRESULT_FROM_WIN32 wrappers, WinINet HRESULT symbols, and WBEM/WBEMMOF symbols. The Append*
 * scanners pull symbol names out of evidence text with regexes, map each name back to its code
 * through a reverse dictionary, build a DiagnosticCodeInfo through a TryCreate* factory, and add a
 * DiagnosticExplanation. Every scanner shares the caller's seen set, keyed as "code:" plus eight
 * hex digits, so one code is explained at most once across scanners. When only a number is known,
 * the Resolve and HResult helpers use WinHTTP or WinINet words in nearby text to choose a
 * subsystem, and fall back to an ambiguous entry when a raw number exists in both tables.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    /// <summary>
    /// Finds ERROR_WINHTTP_ symbol names in the evidence text and adds one explanation per distinct
    /// raw code; it changes both the explanations collection and the shared seen set.
    /// </summary>
    private static void AppendWinHttpRawSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        // Null, empty or whitespace-only evidence adds nothing and leaves seen untouched.
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // The lookarounds act as word boundaries that also count underscore as part of a word, so
        // a symbol glued to a longer identifier is not matched; IgnoreCase lets lower-case
        // spellings through.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])ERROR_WINHTTP_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            // Upper-casing gives the explanation title one canonical spelling regardless of how
            // the log wrote the symbol.
            string symbol = match.Value.ToUpperInvariant();
            // Unknown symbol names, or codes the info factory cannot describe, are skipped
            // silently rather than producing a partial explanation.
            if (!WinHttpRawSdkSymbolCodes.TryGetValue(symbol, out uint rawCode) || !TryCreateWinHttpRawSdkInfo(rawCode, out DiagnosticCodeInfo info))
            {
                continue;
            }

            // Dedup keys use eight hex digits: a raw code of 12002 (0x2EE2) becomes
            // "code:00002EE2".
            string displayCode = "code:" + rawCode.ToString("X8", CultureInfo.InvariantCulture);
            // The second key stands for the wrapped form of the same code, so a raw code and its
            // HRESULT share one explanation slot.
            string hResultDisplayCode = "code:" + WinHttpRawSdkHResultCode(rawCode).ToString("X8", CultureInfo.InvariantCulture);
            // Order matters: if the HRESULT form was already explained, the raw key is not even
            // added; otherwise Add both records the raw key and reports whether it was new, so a
            // repeated symbol in the same text is skipped on its second match.
            if (seen.Contains(hResultDisplayCode) || !seen.Add(displayCode))
            {
                continue;
            }

            // Recording the HRESULT key only after a successful raw add keeps a later HRESULT-form
            // mention of this code from producing a second explanation.
            seen.Add(hResultDisplayCode);

            // The title is the symbol followed by its decimal raw code in parentheses, and each
            // correlation entry is wrapped as a "Look for ..." sentence.
            explanations.Add(new DiagnosticExplanation(
                symbol + " (" + rawCode.ToString(CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Builds the WinHTTP description for a raw code from WinHttpRawSdkSymbols; it returns false
    /// with a default info when the code has no entry there, which callers use to skip or fall
    /// through.
    /// </summary>
    private static bool TryCreateWinHttpRawSdkInfo(uint rawCode, out DiagnosticCodeInfo info)
    {
        if (WinHttpRawSdkSymbols.TryGetValue(rawCode, out string symbol))
        {
            // The wrapped value is only quoted in the meaning text; the display code stays the
            // decimal "WinHTTP error N" form.
            uint hResultCode = WinHttpRawSdkHResultCode(rawCode);
            // The family wording comes from keywords inside the symbol name, not from the numeric
            // value.
            string family = BuildWinHttpRawSdkFamily(symbol);
            info = new DiagnosticCodeInfo(
                "WinHTTP error " + rawCode.ToString(CultureInfo.InvariantCulture),
                symbol,
                "Windows reported the official WinHTTP raw error " + rawCode.ToString(CultureInfo.InvariantCulture) + ", " + symbol + ". Microsoft documents WinHTTP errors as GetLastError values and as the lower 16 bits of WinHttpRequest HRESULTs; the HRESULT_FROM_WIN32 wrapper for this raw code is 0x" + hResultCode.ToString("X8", CultureInfo.InvariantCulture) + ". This belongs to the " + family + ".",
                "This identifies the WinHTTP result symbol and HTTP-service area, not the root cause by itself. Use the event source, URL or host, WinHTTP proxy/PAC settings, certificate text, server response, or update component named near the code.",
                new[]
                {
                    "WinHTTP, WinHttpRequest, Windows Update, Store, service, proxy, PAC, URL, host, or server-response text near the code",
                    "DNS, proxy, VPN, firewall, TLS, certificate, redirect, or response-header evidence at the same timestamp",
                    "the owning service, app, installer, or Windows Update log that returned the WinHTTP value"
                },
                new[]
                {
                    "Confirm which component returned the WinHTTP code before applying a repair.",
                    "Compare the same timestamp in Network diagnostics, Windows Update, Event logs, and the owning app or installer log.",
                    "Check WinHTTP proxy/PAC, network reachability, TLS/certificate, redirect, or server-response details only when the nearby evidence points there."
                });
            return true;
        }

        // default! silences the nullable warning; callers must check the return value before
        // reading info.
        info = default!;
        return false;
    }

    /// <summary>
    /// Accepts a full HRESULT_FROM_WIN32 value, strips it to its low 16 bits, reuses the raw
    /// WinHTTP description, then replaces the display code and appends wrapper wording.
    /// </summary>
    private static bool TryCreateWinHttpRawSdkHResultInfo(uint code, out DiagnosticCodeInfo info)
    {
        // Only values from 0x80070000 through 0x8007FFFF qualify, the failure HRESULTs of the
        // Win32 facility; 0x80004005, for instance, lies below the range and is rejected.
        if (code is < 0x80070000u or > 0x8007FFFFu)
        {
            info = default!;
            return false;
        }

        // Example: 0x80072EE2 & 0xFFFF yields 0x2EE2, raw code 12002.
        uint rawCode = code & 0xFFFFu;
        if (!TryCreateWinHttpRawSdkInfo(rawCode, out DiagnosticCodeInfo rawInfo))
        {
            info = default!;
            return false;
        }

        // The with expression copies the raw info and overrides only three properties, so the
        // correlations and next checks stay those of the raw entry and the original meaning text
        // is kept in front of the appended sentence.
        info = rawInfo with
        {
            DisplayCode = "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            PlainMeaning = rawInfo.PlainMeaning + " Windows reported it here as the HRESULT_FROM_WIN32 wrapper 0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ".",
            RootCauseHint = rawInfo.RootCauseHint + " The wrapper changes representation only; it does not add a separate cause."
        };
        return true;
    }

    /// <summary>
    /// Decides how an HRESULT_FROM_WIN32 value whose low word may be a WinHTTP or WinINet raw code
    /// should be described, given flags saying which subsystem the surrounding text names. The
    /// checks run in a fixed order and the first that applies decides the result.
    /// </summary>
    private static bool TryCreateRawWinInetOrWinHttpHResultInfo(
        uint code,
        bool hasWinHttpContext,
        bool hasWinInetContext,
        out DiagnosticCodeInfo info)
    {
        // Same Win32-facility failure range check as the single-subsystem helper; anything outside
        // it is not treated as a wrapped raw network code.
        if (code is < 0x80070000u or > 0x8007FFFFu)
        {
            info = default!;
            return false;
        }

        uint rawCode = code & 0xFFFFu;
        // Both memberships are computed up front because the ambiguity check below needs them
        // together.
        bool isWinHttpRaw = IsWinHttpRawSdkCode(rawCode);
        bool isWinInetRaw = IsWinInetRawSdkCode(rawCode);
        // Text naming only WinHTTP settles the case, but only if the code is in the WinHTTP table;
        // otherwise evaluation continues.
        if (hasWinHttpContext && !hasWinInetContext && TryCreateWinHttpRawSdkHResultInfo(code, out DiagnosticCodeInfo winHttpInfo))
        {
            info = winHttpInfo;
            return true;
        }

        // Text naming only WinINet, with a code WinINet defines, makes this method decline by
        // returning false, so it never labels that value as WinHTTP or ambiguous.
        if (hasWinInetContext && !hasWinHttpContext && isWinInetRaw)
        {
            info = default!;
            return false;
        }

        // With no decisive context, a code present in both tables gets the ambiguous entry rather
        // than a guessed meaning; this also covers text that names both subsystems.
        if (isWinHttpRaw && isWinInetRaw)
        {
            DiagnosticCodeInfo ambiguous = CreateAmbiguousWinInetWinHttpRawInfo(rawCode);
            // The ambiguous text is prefixed with how the number was decoded; for 0x80072EE2 it
            // reads "HRESULT 0x80072EE2 contains raw network code 12002 in the lower 16 bits."
            // followed by both candidate names.
            info = ambiguous with
            {
                DisplayCode = "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                PlainMeaning = "HRESULT 0x" + code.ToString("X8", CultureInfo.InvariantCulture) + " contains raw network code " + rawCode.ToString(CultureInfo.InvariantCulture) + " in the lower 16 bits. " + ambiguous.PlainMeaning
            };
            return true;
        }

        // The last attempt is a WinHTTP-only code; a code that only WinINet defines ends with
        // false here.
        if (TryCreateWinHttpRawSdkHResultInfo(code, out DiagnosticCodeInfo rawWinHttpInfo))
        {
            info = rawWinHttpInfo;
            return true;
        }

        info = default!;
        return false;
    }

    /// <summary>
    /// Resolves a raw, unwrapped network code to one description, using context from both the exact
    /// match and the wider matched text, and returns null when neither table holds the code.
    /// </summary>
    private static DiagnosticCodeInfo ResolveRawWinInetOrWinHttpCodeInfo(uint code, string matchedText, string exactMatchText)
    {
        // A context word in either the exact match or the surrounding matched text is enough to
        // set the flag.
        bool hasWinHttpContext = LooksLikeWinHttpContext(exactMatchText) || LooksLikeWinHttpContext(matchedText);
        bool hasWinInetContext = LooksLikeWinInetContext(exactMatchText) || LooksLikeWinInetContext(matchedText);
        // These two flags only feed the ambiguity check below; the single-subsystem checks rely on
        // the factories' own table lookups.
        bool isWinHttpRaw = IsWinHttpRawSdkCode(code);
        bool isWinInetRaw = IsWinInetRawSdkCode(code);

        // Single-subsystem context is honored first, and each branch still requires the code to
        // exist in that subsystem's table.
        if (hasWinHttpContext && !hasWinInetContext && TryCreateWinHttpRawSdkInfo(code, out DiagnosticCodeInfo winHttpInfo))
        {
            return winHttpInfo;
        }

        if (hasWinInetContext && !hasWinHttpContext && TryCreateWinInetRawSdkInfo(code, out DiagnosticCodeInfo winInetInfo))
        {
            return winInetInfo;
        }

        // Without decisive context, either none or both subsystems named, a code shared by both
        // tables is reported as ambiguous.
        if (isWinHttpRaw && isWinInetRaw)
        {
            return CreateAmbiguousWinInetWinHttpRawInfo(code);
        }

        // At this point at most one table holds the code, so whichever factory succeeds gives the
        // only possible match.
        if (TryCreateWinInetRawSdkInfo(code, out DiagnosticCodeInfo rawWinInetInfo))
        {
            return rawWinInetInfo;
        }

        if (TryCreateWinHttpRawSdkInfo(code, out DiagnosticCodeInfo rawWinHttpInfo))
        {
            return rawWinHttpInfo;
        }

        // Callers receive null for a code found in neither table.
        return null;
    }

    /// <summary>
    /// Builds a neutral entry that names both candidate symbols for a raw code, with checks telling
    /// the reader to identify the subsystem before applying either meaning.
    /// </summary>
    private static DiagnosticCodeInfo CreateAmbiguousWinInetWinHttpRawInfo(uint code)
    {
        // A table lacking the code contributes the words "not defined" instead of a symbol, so the
        // sentence still reads whole.
        string winInetSymbol = WinInetRawSdkSymbols.TryGetValue(code, out string winInetValue)
            ? winInetValue
            : "not defined";
        string winHttpSymbol = WinHttpRawSdkSymbols.TryGetValue(code, out string winHttpValue)
            ? winHttpValue
            : "not defined";
        return new DiagnosticCodeInfo(
            "Network error " + code.ToString(CultureInfo.InvariantCulture),
            "Ambiguous WinINet or WinHTTP code",
            "Raw network code " + code.ToString(CultureInfo.InvariantCulture) + " appears in both Microsoft WinINet and WinHTTP ranges. WinINet names it " + winInetSymbol + "; WinHTTP names it " + winHttpSymbol + ".",
            "The raw decimal value alone is not enough to choose the factual subsystem. The event source, symbol name, process, API, or log must identify WinINet, WinHTTP, Windows Update, proxy/PAC, browser, Store, installer, or the owning service before applying a specific meaning.",
            new[]
            {
                "ERROR_INTERNET, ERROR_HTTP, ERROR_FTP, ERROR_GOPHER, or WININET_E text for WinINet",
                "ERROR_WINHTTP, WinHTTP, WinHttpRequest, or Windows HTTP Services text for WinHTTP",
                "the event provider, process, URL, proxy/PAC, server, or update component named near the code"
            },
            new[]
            {
                "Copy the full event or log line, not only the decimal number.",
                "Use WinINet wording only when the source names WinINet or ERROR_INTERNET/ERROR_HTTP style symbols.",
                "Use WinHTTP wording only when the source names WinHTTP, WinHttpRequest, or ERROR_WINHTTP style symbols."
            });
    }

    /// <summary>
    /// True when text mentions WinHTTP by name, WinHttpRequest, "Windows HTTP Services", a WINHTTP_
    /// or ERROR_WINHTTP_ constant, or any identifier starting with WinHttp, such as an API name;
    /// null or blank text is false.
    /// </summary>
    private static bool LooksLikeWinHttpContext(string text)
    {
        // With IgnoreCase the [A-Z0-9_] classes also accept lower-case letters, and \b needs a
        // non-word character or the string edge on each side.
        return !string.IsNullOrWhiteSpace(text)
            && Regex.IsMatch(text, @"\b(?:WinHTTP|WinHttpRequest|Windows\s+HTTP\s+Services|ERROR_WINHTTP_[A-Z0-9_]+|WINHTTP_[A-Z0-9_]+|WinHttp[A-Za-z0-9_]*)\b", RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// True when text names WinINet, a WININET_E_ or ERROR_INTERNET/HTTP/FTP/GOPHER constant, or
    /// one of the listed WinINet API names; null or blank text is false.
    /// </summary>
    private static bool LooksLikeWinInetContext(string text)
    {
        // WinHTTP names do not trip this check: ERROR_WINHTTP_ contains no ERROR_HTTP_ fragment,
        // and a name like WinHttpSendRequest has no word boundary before its HttpSendRequest part.
        return !string.IsNullOrWhiteSpace(text)
            && Regex.IsMatch(text, @"\b(?:WinINet|WININET_E_[A-Z0-9_]+|ERROR_INTERNET_[A-Z0-9_]+|ERROR_HTTP_[A-Z0-9_]+|ERROR_FTP_[A-Z0-9_]+|ERROR_GOPHER_[A-Z0-9_]+|InternetOpen|InternetConnect|InternetReadFile|HttpSendRequest|HttpQueryInfo|FtpOpenFile)\b", RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Picks a family label by testing the symbol for keywords in a fixed order; the first matching
    /// group wins, so a name containing both CERT and TIMEOUT lands in the certificate range.
    /// </summary>
    private static string BuildWinHttpRawSdkFamily(string symbol)
    {
        if (symbol.Contains("CERT", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("SECURE", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("CHANNEL", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinHTTP certificate, TLS, or secure-channel result range";
        }

        // AUTODETECTION and SCRIPT catch auto-proxy discovery and proxy-script names that do not
        // contain PROXY itself.
        if (symbol.Contains("PROXY", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("AUTODETECTION", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("SCRIPT", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinHTTP proxy and auto-proxy result range";
        }

        if (symbol.Contains("HEADER", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("SERVER_RESPONSE", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("CHUNKED", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("RESPONSE", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinHTTP response and header result range";
        }

        if (symbol.Contains("CONNECT", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("CONNECTION", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("TIMEOUT", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("NAME_NOT_RESOLVED", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinHTTP connectivity and name-resolution result range";
        }

        if (symbol.Contains("URL", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("SCHEME", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("OPTION", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("HANDLE", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("CALL_", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinHTTP request, URL, option, or handle-state result range";
        }

        // Authentication comes after the connectivity and request groups, so a name that also
        // contains CONNECT or URL takes that earlier label instead.
        if (symbol.Contains("LOGIN", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("AUTH", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinHTTP authentication result range";
        }

        // Names matching no keyword get the generic web-transfer label.
        return "WinHTTP web-transfer result range";
    }

    /// <summary>
    /// Reverse map from WinINet raw symbol name to code, built on first access; Lazy's default mode
    /// runs the builder only once even with concurrent callers.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> WinInetRawSdkSymbolCodesLazy = new(BuildWinInetRawSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> WinInetRawSdkSymbolCodes => WinInetRawSdkSymbolCodesLazy.Value;

    private static IReadOnlyDictionary<string, uint> BuildWinInetRawSdkSymbolCodes()
    {
        // The ordinal case-insensitive comparer lets lookups succeed whatever the casing of the
        // key.
        var symbolCodes = new Dictionary<string, uint>(System.StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, string> entry in WinInetRawSdkSymbols)
        {
            // Indexer assignment, not Add, so if two codes share one name the later entry in
            // enumeration order wins instead of throwing.
            symbolCodes[entry.Value] = entry.Key;
        }

        return symbolCodes;
    }

    /// <summary>
    /// Membership test the context resolvers use to detect codes WinINet defines.
    /// </summary>
    private static bool IsWinInetRawSdkCode(uint code)
    {
        return WinInetRawSdkSymbols.ContainsKey(code);
    }

    /// <summary>
    /// Wraps a raw code as HRESULT_FROM_WIN32 by OR-ing in the failure bit and facility 7; 12002
    /// (0x2EE2) becomes 0x80072EE2. It assumes the raw code fits in 16 bits, since higher bits
    /// would merge into the facility field.
    /// </summary>
    private static uint WinInetRawSdkHResultCode(uint rawCode)
    {
        return 0x80070000u | rawCode;
    }

    /// <summary>
    /// WinINet counterpart of the WinHTTP raw-symbol scanner, with the same two-key deduplication
    /// against the shared seen set.
    /// </summary>
    private static void AppendWinInetRawSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Accepts only the ERROR_INTERNET_, ERROR_HTTP_, ERROR_FTP_ and ERROR_GOPHER_ prefixes;
        // WININET_E_ names are handled by the HRESULT-symbol scanner below.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])ERROR_(?:INTERNET|HTTP|FTP|GOPHER)_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            string symbol = match.Value.ToUpperInvariant();
            if (!WinInetRawSdkSymbolCodes.TryGetValue(symbol, out uint rawCode) || !TryCreateWinInetRawSdkInfo(rawCode, out DiagnosticCodeInfo info))
            {
                continue;
            }

            string displayCode = "code:" + rawCode.ToString("X8", CultureInfo.InvariantCulture);
            string hResultDisplayCode = "code:" + WinInetRawSdkHResultCode(rawCode).ToString("X8", CultureInfo.InvariantCulture);
            // A repeated raw code or an already explained HRESULT form suppresses this match;
            // because keys are plain hex, a number already claimed by the WinHTTP scanner is also
            // suppressed here.
            if (seen.Contains(hResultDisplayCode) || !seen.Add(displayCode))
            {
                continue;
            }

            seen.Add(hResultDisplayCode);

            explanations.Add(new DiagnosticExplanation(
                symbol + " (" + rawCode.ToString(CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Raw WinINet description; it mirrors the WinHTTP factory, quoting the wrapped HRESULT and a
    /// family label from BuildWinInetSdkFamily.
    /// </summary>
    private static bool TryCreateWinInetRawSdkInfo(uint rawCode, out DiagnosticCodeInfo info)
    {
        if (WinInetRawSdkSymbols.TryGetValue(rawCode, out string symbol))
        {
            uint hResultCode = WinInetRawSdkHResultCode(rawCode);
            string family = BuildWinInetSdkFamily(symbol);
            info = new DiagnosticCodeInfo(
                "WinINet error " + rawCode.ToString(CultureInfo.InvariantCulture),
                symbol,
                "Windows reported the official WinINet raw error " + rawCode.ToString(CultureInfo.InvariantCulture) + ", " + symbol + ". The HRESULT_FROM_WIN32 representation for this raw code is 0x" + hResultCode.ToString("X8", CultureInfo.InvariantCulture) + ". This belongs to the " + family + ".",
                "This identifies the WinINet result symbol and web-transfer area, not the root cause by itself. Use the event source, URL or host, proxy/VPN/firewall state, certificate text, redirect text, response headers, or update component named near the code.",
                new[]
                {
                    "the event provider, process, URL, host, proxy, or update component named near the code",
                    "DNS, proxy, VPN, firewall, TLS, certificate, redirect, cache, cookie, or response-header evidence at the same timestamp",
                    "Windows Update, Store, browser, installer, or application logs that report the same WinINet raw value"
                },
                new[]
                {
                    "Confirm which component returned the WinINet code before applying a repair.",
                    "Compare the same timestamp in Network diagnostics, Windows Update, Event logs, and the owning app or installer log.",
                    "Check network, proxy, TLS/certificate, redirect, cache, or server-response details only when the nearby evidence points there."
                });
            return true;
        }

        info = default!;
        return false;
    }

    /// <summary>
    /// HRESULT-form counterpart for WinINet: range check, low-word mask, then a with copy that
    /// swaps the display code and appends wrapper wording.
    /// </summary>
    private static bool TryCreateWinInetRawSdkHResultInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (code is < 0x80070000u or > 0x8007FFFFu)
        {
            info = default!;
            return false;
        }

        uint rawCode = code & 0xFFFFu;
        if (!TryCreateWinInetRawSdkInfo(rawCode, out DiagnosticCodeInfo rawInfo))
        {
            info = default!;
            return false;
        }

        info = rawInfo with
        {
            DisplayCode = "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            PlainMeaning = rawInfo.PlainMeaning + " Windows reported it here as the HRESULT_FROM_WIN32 wrapper 0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ".",
            RootCauseHint = rawInfo.RootCauseHint + " The wrapper changes representation only; it does not add a separate cause."
        };
        return true;
    }

    /// <summary>
    /// Separate reverse map for WININET_E_ symbols, whose codes are full 32-bit HRESULT values
    /// rather than raw numbers.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> WinInetSdkSymbolCodesLazy = new(BuildWinInetSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> WinInetSdkSymbolCodes => WinInetSdkSymbolCodesLazy.Value;

    private static IReadOnlyDictionary<string, uint> BuildWinInetSdkSymbolCodes()
    {
        Dictionary<string, uint> symbolCodes = new(System.StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, string> entry in WinInetSdkSymbols)
        {
            symbolCodes[entry.Value] = entry.Key;
        }

        return symbolCodes;
    }

    /// <summary>
    /// Scans for WININET_E_ names; unlike the raw scanners it records a single dedup key, the
    /// HRESULT itself.
    /// </summary>
    private static void AppendWinInetSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])WININET_E_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            string symbol = match.Value.ToUpperInvariant();
            // The seen key is taken before the description is built, so a code whose info cannot
            // be created still blocks later matches of that code.
            if (!WinInetSdkSymbolCodes.TryGetValue(symbol, out uint code) || !seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)))
            {
                continue;
            }

            // The reverse map was built from WinInetSdkSymbols, so a code found there also has an
            // entry for this factory.
            if (TryCreateWinInetSdkInfo(code, out DiagnosticCodeInfo info))
            {
                explanations.Add(new DiagnosticExplanation(
                    symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }
    }

    private static bool TryCreateWinInetSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (WinInetSdkSymbols.TryGetValue(code, out string symbol))
        {
            string family = BuildWinInetSdkFamily(symbol);
            // The display code is the 0x-prefixed eight-digit HRESULT; no raw decimal form or
            // wrapper sentence is involved.
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                symbol,
                "Windows reported the official WinINet HRESULT " + symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + "). This belongs to the " + family + ".",
                "This identifies the WinINet result symbol and web-transfer area, not the root cause by itself. Use the event source, URL or host, proxy/VPN/firewall state, certificate text, redirect text, response headers, or update component named near the code.",
                new[]
                {
                    "the event provider, process, URL, host, proxy, or update component named near the code",
                    "DNS, proxy, VPN, firewall, TLS, certificate, redirect, cache, cookie, or response-header evidence at the same timestamp",
                    "Windows Update, Store, browser, installer, or application logs that report the same WinINet value"
                },
                new[]
                {
                    "Confirm which component returned the WinINet HRESULT before applying a repair.",
                    "Compare the same timestamp in Network diagnostics, Windows Update, Event logs, and the owning app or installer log.",
                    "Check network, proxy, TLS/certificate, redirect, cache, or server-response details only when the nearby evidence points there."
                });
            return true;
        }

        info = default!;
        return false;
    }

    /// <summary>
    /// Same first-match-wins keyword scheme as the WinHTTP version, shared by the raw WinINet and
    /// WININET_E_ factories; with more groups, order settles overlaps, so a name containing PROXY
    /// and CONNECT reads as proxy.
    /// </summary>
    private static string BuildWinInetSdkFamily(string symbol)
    {
        if (symbol.Contains("CERT", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("SEC_", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("SECURITY", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("HTTPS", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinINet certificate, TLS, or secure-transfer result range";
        }

        if (symbol.Contains("PROXY", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinINet proxy and auto-proxy result range";
        }

        if (symbol.Contains("REDIRECT", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("REDIR", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinINet redirect result range";
        }

        if (symbol.Contains("COOKIE", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinINet cookie result range";
        }

        if (symbol.Contains("HEADER", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("SERVER_RESPONSE", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("DOWNLEVEL_SERVER", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinINet HTTP response and header result range";
        }

        if (symbol.Contains("CONNECT", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("CONNECTION", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("SERVER_UNREACHABLE", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("NAME_NOT_RESOLVED", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("TCPIP", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("DISCONNECTED", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinINet connectivity and name-resolution result range";
        }

        // Authentication is tested after connectivity, so a name containing both CONNECT and AUTH
        // reads as connectivity.
        if (symbol.Contains("LOGIN", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("PASSWORD", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("USER_NAME", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("AUTH", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinINet authentication result range";
        }

        if (symbol.Contains("URL", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("SCHEME", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("PROTOCOL", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("FORMAT", System.StringComparison.OrdinalIgnoreCase) || symbol.Contains("OPTION", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinINet request, URL, scheme, or option result range";
        }

        // CACHE and DECODING are checked last, so they only label names that matched none of the
        // earlier groups.
        if (symbol.Contains("CACHE", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinINet cache result range";
        }

        if (symbol.Contains("DECODING", System.StringComparison.OrdinalIgnoreCase))
        {
            return "WinINet content-decoding result range";
        }

        return "WinINet web-transfer result range";
    }

    /// <summary>
    /// Case-insensitive map from WBEM status, WBEM error and WBEMMOF error symbol names to their
    /// codes, built once on first use.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> WmiSdkSymbolCodesLazy = new(BuildWmiSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> WmiSdkSymbolCodes => WmiSdkSymbolCodesLazy.Value;

    private static IReadOnlyDictionary<string, uint> BuildWmiSdkSymbolCodes()
    {
        // Starts as a copy of the status map, which is already keyed by name; the error and MOF
        // tables are then reversed into it, so on a name clash MOF overrides error, which
        // overrides status.
        Dictionary<string, uint> symbolCodes = new(WmiSdkStatusSymbolCodes, System.StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, string> entry in WmiSdkErrorSymbols)
        {
            symbolCodes[entry.Value] = entry.Key;
        }

        foreach (KeyValuePair<uint, string> entry in WmiMofErrorSymbols)
        {
            symbolCodes[entry.Value] = entry.Key;
        }

        return symbolCodes;
    }

    /// <summary>
    /// Scans for WBEM and WBEMMOF symbols and adds one explanation per distinct code, sharing the
    /// seen set with the network scanners.
    /// </summary>
    private static void AppendWmiSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // [ES] admits the WBEM_E_ and WBEM_S_ prefixes; with IgnoreCase lower-case letters also
        // pass.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])(?:WBEM_[ES]_[A-Z0-9_]+|WBEMMOF_E_[A-Z0-9_]+)(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            string symbol = match.Value.ToUpperInvariant();
            // As with WININET_E_, the dedup key is taken before the info is built, so an
            // unresolvable code still occupies its slot.
            if (!WmiSdkSymbolCodes.TryGetValue(symbol, out uint code) || !seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)))
            {
                continue;
            }

            DiagnosticCodeInfo info;
            // Status symbols are described from the name alone, without a table lookup, and are
            // framed as non-failures.
            if (symbol.StartsWith("WBEM_S_", System.StringComparison.OrdinalIgnoreCase))
            {
                info = CreateWmiSdkStatusInfo(symbol, code);
            }
            else if (!TryCreateWmiSdkErrorInfo(code, out info) && !TryCreateWmiMofErrorInfo(code, out info))
            {
                // Error symbols try the WBEM error table first, then the MOF table; a code found
                // in neither is skipped with no explanation.
                continue;
            }

            // The title shows the symbol with its code as 0x-prefixed eight-digit hex.
            explanations.Add(new DiagnosticExplanation(
                symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Builds a status entry directly from the symbol and code, with checks that steer the reader
    /// away from treating WBEM_S values as failures.
    /// </summary>
    private static DiagnosticCodeInfo CreateWmiSdkStatusInfo(string symbol, uint code)
    {
        return new DiagnosticCodeInfo(
            "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            "WMI status " + symbol,
            "WMI reported the official WBEM status " + symbol + ".",
            "This is a Windows SDK WBEM status/result constant, not a failure by itself. Use the WMI operation, namespace, class, provider, and WMI-Activity events to decide whether it represents normal completion, partial results, timeout, cancellation, or pending work.",
            new[]
            {
                "WMI operation and caller process",
                "namespace, class, provider, method, or query text",
                "WMI-Activity events around the same timestamp"
            },
            new[]
            {
                "Check what WMI operation returned the status.",
                "If it is timeout, partial results, cancellation, or pending work, compare with WMI-Activity and caller logs.",
                "Do not treat a WBEM_S status as a failure unless surrounding evidence shows the operation failed."
            });
    }

    /// <summary>
    /// Looks the code up in the WBEM error table and returns a generic WMI error entry naming the
    /// symbol, with checks pointing at WMI-Activity and the provider owner; it returns false with
    /// default info when the table has no entry.
    /// </summary>
    private static bool TryCreateWmiSdkErrorInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (WmiSdkErrorSymbols.TryGetValue(code, out string symbol))
        {
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8"),
                "WMI error " + symbol,
                "WMI reported the official WBEM error " + symbol + ".",
                "This entry is based on the Windows SDK WBEM error constant. Use the namespace, class, provider, query text, client process, and WMI-Activity events to identify the specific failing WMI path.",
                new[]
                {
                    "WMI-Activity events around the same timestamp",
                    "namespace, class, provider, method, or query text",
                    "client process or service that made the WMI call"
                },
                new[]
                {
                    "Check WMI-Activity for the provider and client process.",
                    "Confirm the namespace/class/method exists on this machine.",
                    "Repair the provider owner before broad WMI repository repair."
                });
            return true;
        }

        info = default!;
        return false;
    }
}
