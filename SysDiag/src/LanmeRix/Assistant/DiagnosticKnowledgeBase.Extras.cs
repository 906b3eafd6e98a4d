/*
 * Turns Windows result codes and symbolic error names into DiagnosticCodeInfo records and
 * DiagnosticExplanation entries for six families: input, IPsec/IKE, JScript, Machine Check and
 * monitor configuration, DXCore/Direct3D/presentation, and MUI resources. For each family, a
 * TryCreate method looks a numeric code up in that family's table and fills in fixed guidance
 * text. The Append methods scan free evidence text with a regex for symbol names, map each symbol
 * back to its code through a lazily built reverse dictionary, and add one explanation per code. A
 * caller-supplied seen set is shared across these calls, so a code already explained is not added
 * twice. The Win32-style families also have HResult variants: they accept 0x8007xxxx values, keep
 * the low 16 bits and reuse the base info with wording about the wrapper.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    /// <summary>
    /// Succeeds only when the code is a key of InputSdkResults. The display code is the eight-digit
    /// uppercase hex form, so 0x80004005 shows as "0x80004005" and 5 shows as "0x00000005".
    /// </summary>
    private static bool TryCreateInputSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        // The entry supplies both the Symbol and the Message text that are spliced into the title
        // and the plain meaning.
        if (InputSdkResults.TryGetValue(code, out var result))
        {
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                "Windows input result " + result.Symbol,
                "Windows reported the official input HRESULT " + result.Symbol + ": " + result.Message,
                "Use this with the pointer, touch, pen, mouse, device, packet, frame, history, timestamp, transform, or callback context named near the result. The code alone does not prove the physical input device is faulty.",
                new[]
                {
                    "pointer id, pointer type, source device, packet, frame, timestamp, coordinate transform, callback, or input device property evidence near the code",
                    "app UI, touch/pen/mouse driver, HID, tablet service, accessibility, overlay, or window-focus events at the same timestamp",
                    "recent input driver, touch/pen firmware, display scaling, rotation, monitor layout, app UI, or accessibility changes"
                },
                new[]
                {
                    "Identify the app, pointer type, source device, packet/frame field, timestamp, transform, or callback named near the HRESULT.",
                    "Compare the timestamp with input device, HID, app UI, display scaling/rotation, and window-focus events.",
                    "Repair or update the app/input driver only after repeated evidence points to the same input path."
                });
            return true;
        }

        // The null-forgiving default keeps the out parameter assigned on failure, so callers must
        // check the return value before using info.
        info = null!;
        return false;
    }

    /// <summary>
    /// The reverse map is built on first access and then reused; Lazy&lt;T&gt; in its default mode
    /// runs the builder once even under concurrent first use.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> IpsecSdkSymbolCodesLazy = new(BuildIpsecSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> IpsecSdkSymbolCodes => IpsecSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Inverts IpsecSdkSymbols (code to symbol) into symbol to code. The comparer is
    /// case-insensitive, so lookups do not depend on how the evidence spelled the symbol.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildIpsecSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var kvp in IpsecSdkSymbols)
        {
            // The indexer overwrites instead of throwing, so if two codes share a symbol, the code
            // enumerated last wins the reverse entry.
            result[kvp.Value] = kvp.Key;
        }

        return result;
    }

    /// <summary>
    /// True only for raw codes present in the IPsec symbol table; it does not accept the
    /// HRESULT-wrapped form.
    /// </summary>
    private static bool IsIpsecSdkCode(uint code) => IpsecSdkSymbols.ContainsKey(code);

    /// <summary>
    /// Builds the HRESULT_FROM_WIN32 form of a raw code, for example 13000 (0x32C8) becomes
    /// 0x800732C8. It is used only to build the mirrored dedupe key.
    /// </summary>
    private static uint IpsecSdkHResultCode(uint rawCode) => 0x80070000u | rawCode;

    /// <summary>
    /// Adds one explanation per distinct IPsec code whose symbol name appears in the evidence text.
    /// It shares the seen set with other appenders, so the numeric form and the wrapped form of the
    /// same code count as one.
    /// </summary>
    private static void AppendIpsecSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        // Empty or whitespace evidence yields no explanations and leaves the seen set untouched.
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // The lookarounds stop matches inside longer identifiers, and both ERROR_ and WARNING_
        // prefixes are accepted. Because IgnoreCase is set, lowercase spellings in the evidence
        // match too.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])(?:ERROR|WARNING)_IPSEC_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            // Upper-casing normalizes the symbol for the title shown to the user; the lookup
            // itself is already case-insensitive.
            var symbol = match.Value.ToUpperInvariant();
            // A name that fits the pattern but is absent from the table is silently skipped.
            if (IpsecSdkSymbolCodes.TryGetValue(symbol, out var code) &&
                TryCreateIpsecSdkInfo(code, out var info))
            {
                // The key uses eight-digit hex so that it agrees with keys built from numeric
                // codes, for example 13000 gives "code:000032C8".
                var lookupKey = $"code:{code:X8}";
                // This is the wrapped twin of the same code, for example "code:800732C8", so an
                // earlier HRESULT hit suppresses this symbol.
                var mirroredKey = $"code:{IpsecSdkHResultCode(code):X8}";
                // Skips the symbol if the wrapped form was already explained, or if Add reports
                // that the raw key was already present. Because of short-circuiting, the raw key
                // is only added when the wrapped key is absent.
                if (seen.Contains(mirroredKey) || !seen.Add(lookupKey))
                {
                    continue;
                }

                // Marking the wrapped key as well means a later 0x8007xxxx lookup for the same
                // code also sees it as done.
                seen.Add(mirroredKey);
                // The title shows the decimal code, for example "ERROR_IPSEC_... (13000)". The
                // root-cause hint goes through AsEvidenceGuidance, and each correlation becomes
                // its own "Look for ..." sentence.
                explanations.Add(new DiagnosticExplanation(
                    $"{symbol} ({code.ToString(CultureInfo.InvariantCulture)})",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }
    }

    /// <summary>
    /// Succeeds only for raw codes present in IpsecSdkSymbols. The family phrase from
    /// BuildIpsecSdkFamily is embedded in the plain meaning, and the display code is decimal rather
    /// than hex.
    /// </summary>
    private static bool TryCreateIpsecSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (IpsecSdkSymbols.TryGetValue(code, out var symbol))
        {
            // The family depends on both the numeric range and keywords in the symbol, so one
            // range can split into several families.
            var family = BuildIpsecSdkFamily(code, symbol);
            info = new DiagnosticCodeInfo(
                $"IPsec error {code.ToString(CultureInfo.InvariantCulture)}",
                symbol,
                $"Windows reported the official IPsec/IKE system error {code.ToString(CultureInfo.InvariantCulture)}, {symbol}. This belongs to the {family}.",
                "This identifies the Windows IPsec/IKE result symbol, not the root cause by itself. Use the event provider, VPN or IPsec peer, policy name, authentication method, certificate, Kerberos/domain state, packet drop reason, and timestamp before applying a repair.",
                new[]
                {
                    "IPsec, IKEEXT, RasClient, VPN, firewall, certificate, Kerberos, domain, peer, or policy events at the same timestamp",
                    "remote gateway or peer address, tunnel name, policy name, authentication method, or certificate details named near the code",
                    "network route, DNS, firewall, NAT, VPN profile, certificate revocation, or domain-controller availability around the failure"
                },
                new[]
                {
                    "Confirm whether the source is IPsec policy, IKE negotiation, VPN connection setup, packet processing, or DoS protection.",
                    "Compare the code timestamp with Network diagnostics, Event logs, VPN/RasClient records, certificate events, and firewall/IPsec policy changes.",
                    "Repair policy, certificate, authentication, route, or peer configuration only when nearby evidence names that component."
                });
            return true;
        }

        info = null!;
        return false;
    }

    /// <summary>
    /// Accepts only the 0x80070000–0x8007FFFF band and explains it through the raw IPsec entry. Any
    /// wrapped value whose low word is not an IPsec code fails.
    /// </summary>
    private static bool TryCreateIpsecSdkHResultInfo(uint code, out DiagnosticCodeInfo info)
    {
        // Values outside the band are rejected before masking, so a code like 0x80040000 is never
        // misread as raw code 0.
        if (code < 0x80070000u || code > 0x8007FFFFu)
        {
            info = null!;
            return false;
        }

        // Masking keeps the low 16 bits, for example 0x800732C8 & 0xFFFF = 0x32C8 = 13000.
        var rawCode = code & 0xFFFFu;
        if (!TryCreateIpsecSdkInfo(rawCode, out var baseInfo))
        {
            info = null!;
            return false;
        }

        // The record copy keeps the family text and both guidance arrays, and replaces only the
        // display code and the two explanatory strings.
        info = baseInfo with
        {
            DisplayCode = "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            PlainMeaning = baseInfo.PlainMeaning + " Windows reported it here as the HRESULT_FROM_WIN32 wrapper 0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ".",
            RootCauseHint = baseInfo.RootCauseHint + " The wrapper changes representation only; it does not add a separate cause."
        };
        return true;
    }

    /// <summary>
    /// Classifies an IPsec/IKE code by numeric range, and inside the 13800–13909 range by keywords
    /// in the symbol. Codes in the gaps between ranges, such as 13910–13924 outside the listed
    /// bands, fall through to the generic phrase.
    /// </summary>
    private static string BuildIpsecSdkFamily(uint code, string symbol)
    {
        // Both ends are inclusive: 13000 and 13025 are in this range, 13026 is not.
        if (code is >= 13000u and <= 13025u)
        {
            return "IPsec policy, filter, authentication, and pruning result range";
        }

        // Inside this range the keyword checks run in a fixed order, and the first hit decides the
        // family.
        if (code is >= 13800u and <= 13909u)
        {
            // Certificate keywords are tested first, so a symbol containing both CERT and AUTH is
            // reported as a certificate result.
            if (symbol.Contains("CERT", StringComparison.OrdinalIgnoreCase) ||
                symbol.Contains("CRL", StringComparison.OrdinalIgnoreCase) ||
                symbol.Contains("PRIVATE_KEY", StringComparison.OrdinalIgnoreCase))
            {
                return "IKE certificate and revocation result range";
            }

            // Matching is by substring, so any symbol containing AUTH anywhere, including inside
            // longer words, lands here unless a certificate keyword matched first.
            if (symbol.Contains("AUTH", StringComparison.OrdinalIgnoreCase) ||
                symbol.Contains("KERBEROS", StringComparison.OrdinalIgnoreCase) ||
                symbol.Contains("CRED", StringComparison.OrdinalIgnoreCase))
            {
                return "IKE authentication and authorization result range";
            }

            if (symbol.Contains("POLICY", StringComparison.OrdinalIgnoreCase) ||
                symbol.Contains("FILTER", StringComparison.OrdinalIgnoreCase))
            {
                return "IKE policy and filter result range";
            }

            // Short keywords such as DH and SIG also match as substrings of longer words, so a
            // symbol containing SIGNATURE is treated as cryptographic.
            if (symbol.Contains("DH", StringComparison.OrdinalIgnoreCase) ||
                symbol.Contains("HASH", StringComparison.OrdinalIgnoreCase) ||
                symbol.Contains("ENCRYPT", StringComparison.OrdinalIgnoreCase) ||
                symbol.Contains("DECRYPT", StringComparison.OrdinalIgnoreCase) ||
                symbol.Contains("SIG", StringComparison.OrdinalIgnoreCase))
            {
                return "IKE cryptographic negotiation result range";
            }

            // Reached only when no certificate, authentication, policy or crypto keyword matched
            // earlier.
            if (symbol.Contains("DROP", StringComparison.OrdinalIgnoreCase) ||
                symbol.Contains("RATELIMIT", StringComparison.OrdinalIgnoreCase) ||
                symbol.Contains("DOS", StringComparison.OrdinalIgnoreCase))
            {
                return "IKE negotiation drop and rate-limit result range";
            }

            // This is the fallback for 13800–13909 symbols that contain none of the keywords
            // above.
            return "IKE negotiation and keying result range";
        }

        // 13919–13924 are in neither this range nor the DoS range, so they get the generic phrase
        // below.
        if (code is >= 13910u and <= 13918u)
        {
            return "IPsec security-association and packet-processing result range";
        }

        // Inclusive on both ends: 13925 through 13932.
        if (code is >= 13925u and <= 13932u)
        {
            return "IPsec DoS-protection result range";
        }

        // Used for codes outside every listed range, for example 13500 or 13920.
        return "IPsec/IKE system-error result range";
    }

    /// <summary>
    /// Reverse map from JScript symbol name to code, built once on first access.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> JScriptSdkSymbolCodesLazy = new(BuildJScriptSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> JScriptSdkSymbolCodes => JScriptSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Inverts JScriptSdkResults by each entry's Symbol. Matching is case-insensitive, and the last
    /// code wins if two entries share a symbol.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildJScriptSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var kvp in JScriptSdkResults)
        {
            result[kvp.Value.Symbol] = kvp.Key;
        }

        return result;
    }

    /// <summary>
    /// Adds one explanation per distinct JScript code named in the evidence. No wrapped key is
    /// mirrored here, so only the code's own hex key goes into the seen set.
    /// </summary>
    private static void AppendJScriptSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Only JSCRIPT_E_ names standing as whole identifiers match, in any letter case.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])JSCRIPT_E_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            // The seen key is added before the info is built, so a code already explained by
            // another path is skipped. Here the key holds the full HRESULT in hex, for example
            // "code:800A1391" for 0x800A1391.
            if (JScriptSdkSymbolCodes.TryGetValue(symbol, out var code) &&
                seen.Add($"code:{code:X8}") &&
                TryCreateJScriptSdkInfo(code, out var info))
            {
                // The title shows the code in hex, unlike the decimal titles used by the
                // Win32-style families.
                explanations.Add(new DiagnosticExplanation(
                    $"{symbol} (0x{code:X8})",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }
    }

    /// <summary>
    /// Succeeds only for codes present in JScriptSdkResults, and uses the entry's Symbol and
    /// Message in the title and plain meaning.
    /// </summary>
    private static bool TryCreateJScriptSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (JScriptSdkResults.TryGetValue(code, out var result))
        {
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                "JScript result " + result.Symbol,
                "Windows reported the official JScript HRESULT " + result.Symbol + ": " + result.Message,
                "Use this with the script host, web view, add-in, automation object, callback, or function lifetime evidence named near the result. The code alone does not prove that the browser, script engine, or Windows installation is damaged.",
                new[]
                {
                    "script host, web view, add-in, automation object, callback, function name, page, or script file evidence near the code",
                    "app, browser/web view, COM automation, add-in, installer script, or security policy events at the same timestamp",
                    "recent app update, add-in change, script content change, page reload, automation timing, or security policy changes"
                },
                new[]
                {
                    "Identify the script host, function, callback, page, add-in, or automation object named near the HRESULT.",
                    "Compare the timestamp with app, browser/web view, add-in, COM automation, and security policy events.",
                    "Repair the app/add-in/script source only after repeated evidence points to the same script lifetime or callback path."
                });
            return true;
        }

        info = null!;
        return false;
    }

    /// <summary>
    /// Reverse map from MCA/monitor-configuration symbol to code, built once on first access.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> McaSdkSymbolCodesLazy = new(BuildMcaSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> McaSdkSymbolCodes => McaSdkSymbolCodesLazy.Value;

    private static IReadOnlyDictionary<string, uint> BuildMcaSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in McaSdkResults)
        {
            result[item.Value.Symbol] = item.Key;
        }

        return result;
    }

    /// <summary>
    /// HRESULT_FROM_WIN32 form of a raw code, used for the mirrored dedupe key in the same way as
    /// the IPsec and MUI variants.
    /// </summary>
    private static uint McaSdkHResultCode(uint rawCode) => 0x80070000u | rawCode;

    /// <summary>
    /// Only these two codes take the Machine Check wording. Every other entry in McaSdkResults is
    /// described as a Monitor Configuration API result.
    /// </summary>
    private static bool IsMachineCheckMcaSdkCode(uint code) => code is 651u or 784u;

    /// <summary>
    /// True for any raw code in McaSdkResults, whether it is a Machine Check code or a
    /// monitor-configuration code.
    /// </summary>
    private static bool IsMcaSdkCode(uint code) => McaSdkResults.ContainsKey(code);

    /// <summary>
    /// Reports whether the text mentions Machine Check, MCA exceptions or WHEA. Callers pass the
    /// result as the context flag that gates the two Machine Check codes.
    /// </summary>
    private static bool LooksLikeMcaSystemContext(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // The x option makes the regex ignore the line break and indentation inside the pattern,
        // while \s+ still matches real whitespace. The \b anchors make WHEA match as a whole word,
        // including the WHEA part of "WHEA-Logger".
        return Regex.IsMatch(
            text,
            @"(?ix)
            \b(?:ERROR_MCA_OCCURED|ERROR_MCA_EXCEPTION|Machine\s+Check|Machine\s+Check\s+Architecture|MCA\s+EXCEPTION|WHEA|WHEA-Logger|Windows\s+Hardware\s+Error\s+Architecture)\b",
            RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Adds explanations for ERROR_MCA_ symbols found in the evidence. It calls TryCreateMcaSdkInfo
    /// directly, so a named symbol is explained without the context check that numeric codes go
    /// through.
    /// </summary>
    private static void AppendMcaSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Only ERROR_MCA_ names standing as whole identifiers match, in any letter case.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])ERROR_MCA_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            // Symbols matching the pattern but missing from the reverse map are ignored.
            if (McaSdkSymbolCodes.TryGetValue(symbol, out var code) &&
                TryCreateMcaSdkInfo(code, out var info))
            {
                var lookupKey = $"code:{code:X8}";
                var mirroredKey = $"code:{McaSdkHResultCode(code):X8}";
                // As in the IPsec path, the symbol is skipped if either the raw key or its
                // 0x8007xxxx twin is already in the seen set. The raw key is added only when the
                // twin is absent.
                if (seen.Contains(mirroredKey) || !seen.Add(lookupKey))
                {
                    continue;
                }

                seen.Add(mirroredKey);
                explanations.Add(new DiagnosticExplanation(
                    $"{symbol} ({code.ToString(CultureInfo.InvariantCulture)})",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }
    }

    /// <summary>
    /// Refuses the two Machine Check codes unless the caller has established Machine Check or WHEA
    /// context. Without context, a bare 651 or 784 produces no explanation; other codes in the
    /// table pass straight through.
    /// </summary>
    private static bool TryCreateMcaSdkInfoForContext(
        uint code,
        bool hasMcaSystemContext,
        out DiagnosticCodeInfo info)
    {
        // Both conditions must hold to reject the code, so a monitor-configuration code is
        // unaffected by the flag.
        if (IsMachineCheckMcaSdkCode(code) && !hasMcaSystemContext)
        {
            info = null!;
            return false;
        }

        return TryCreateMcaSdkInfo(code, out info);
    }

    /// <summary>
    /// Builds the info from McaSdkResults, choosing between the Machine Check wording and the
    /// monitor-configuration wording by code. This method performs no context check.
    /// </summary>
    private static bool TryCreateMcaSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (McaSdkResults.TryGetValue(code, out var result))
        {
            // For 651 and 784 the text points to WHEA and hardware evidence. The display code is
            // "Windows error" followed by the decimal number.
            if (IsMachineCheckMcaSdkCode(code))
            {
                info = new DiagnosticCodeInfo(
                    $"Windows error {code.ToString(CultureInfo.InvariantCulture)}",
                    "Machine Check Architecture result " + result.Symbol,
                    "Windows reported the official Machine Check Architecture system error " + code.ToString(CultureInfo.InvariantCulture) + ", " + result.Symbol + ": " + result.Message,
                    "This identifies a Machine Check Architecture result, not the failed part by itself. Use WHEA/System event log records, firmware, CPU, memory, bus, PCIe, thermal, power, and timestamp evidence before deciding which hardware or driver path is involved.",
                    new[]
                    {
                        "WHEA-Logger, System log, Machine Check Architecture, corrected or uncorrected hardware error records at the same timestamp",
                        "processor, memory, cache, bus, PCIe, firmware, BIOS/UEFI, power, thermal, or overclocking evidence near the event",
                        "recent BIOS, chipset, driver, power profile, hardware, memory, or thermal changes"
                    },
                    new[]
                    {
                        "Open the matching System event log and WHEA-Logger details for the same timestamp.",
                        "Check whether the event names CPU, cache, memory, PCIe, bus, firmware, thermal, or power information.",
                        "Avoid replacing hardware from this code alone; confirm with repeated WHEA events, stress results, firmware state, and hardware sensor evidence."
                    });
                return true;
            }

            // Every other table entry gets monitor-configuration guidance about DDC/CI, MCCS and
            // VCP, with the same decimal display style.
            info = new DiagnosticCodeInfo(
                $"Windows error {code.ToString(CultureInfo.InvariantCulture)}",
                "Monitor Configuration API result " + result.Symbol,
                "Windows reported the official Monitor Configuration API error " + code.ToString(CultureInfo.InvariantCulture) + ", " + result.Symbol + ": " + result.Message,
                "This identifies a DDC/CI, MCCS, VCP, capabilities string, or monitor configuration result. The code alone does not prove the monitor, cable, dock, graphics adapter, or driver is faulty.",
                new[]
                {
                    "monitor, DDC/CI, MCCS, VCP code, capabilities string, display adapter, connector, dock, or physical monitor handle evidence near the code",
                    "display hotplug, sleep/resume, resolution, refresh-rate, HDR/color, driver, DWM, or graphics events at the same timestamp",
                    "the app or Windows component trying to read or set monitor configuration"
                },
                new[]
                {
                    "Identify the monitor, adapter, connector, and display-control action reported near the code.",
                    "Compare the timestamp with Display, DxgKrnl, DWM, graphics driver, monitor hotplug, sleep/resume, and color/HDR events.",
                    "For DDC/CI or MCCS results, verify monitor support and cable/dock path before treating the monitor or GPU as failed."
                });
            return true;
        }

        info = null!;
        return false;
    }

    /// <summary>
    /// The wrapped counterpart of TryCreateMcaSdkInfoForContext: it unwraps a 0x8007xxxx value and
    /// then applies the same context gate to the low word.
    /// </summary>
    private static bool TryCreateMcaSdkHResultInfoForContext(
        uint code,
        bool hasMcaSystemContext,
        out DiagnosticCodeInfo info)
    {
        // Rejects values outside 0x80070000–0x8007FFFF before unwrapping.
        if (code < 0x80070000u || code > 0x8007FFFFu)
        {
            info = null!;
            return false;
        }

        // For example 0x8007028B & 0xFFFF = 0x28B = 651, which then needs MCA context to succeed.
        var rawCode = code & 0xFFFFu;
        // Going through the context-aware method means a wrapped Machine Check code also fails
        // when there is no MCA context.
        if (!TryCreateMcaSdkInfoForContext(rawCode, hasMcaSystemContext, out var baseInfo))
        {
            info = null!;
            return false;
        }

        // Replaces only the display code and the two explanatory strings; the title and guidance
        // come from the raw entry unchanged.
        info = baseInfo with
        {
            DisplayCode = "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            PlainMeaning = baseInfo.PlainMeaning + " Windows reported it here as the HRESULT_FROM_WIN32 wrapper 0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ".",
            RootCauseHint = baseInfo.RootCauseHint + " The wrapper changes representation only; it does not add a separate cause."
        };
        return true;
    }

    /// <summary>
    /// Reverse map from DXCore/Direct3D/presentation symbol to code, built once on first access.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> ModernDirect3DSdkSymbolCodesLazy = new(BuildModernDirect3DSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> ModernDirect3DSdkSymbolCodes => ModernDirect3DSdkSymbolCodesLazy.Value;

    private static IReadOnlyDictionary<string, uint> BuildModernDirect3DSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in ModernDirect3DSdkResults)
        {
            result[item.Value.Symbol] = item.Key;
        }

        return result;
    }

    /// <summary>
    /// Adds one explanation per distinct graphics code named in the evidence. As in the JScript
    /// path, the hex key is recorded before the info is built, and no wrapped twin is added.
    /// </summary>
    private static void AppendModernDirect3DSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Only the five listed prefixes followed by an underscore and a suffix are recognized, in
        // any letter case.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])(?:DXCORE_ERROR|PRESENTATION_ERROR|D3D10_ERROR|D3D11_ERROR|D3D12_ERROR)_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (ModernDirect3DSdkSymbolCodes.TryGetValue(symbol, out var code) &&
                seen.Add($"code:{code:X8}") &&
                TryCreateModernDirect3DSdkInfo(code, out var info))
            {
                explanations.Add(new DiagnosticExplanation(
                    $"{symbol} (0x{code:X8})",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }
    }

    /// <summary>
    /// Succeeds only for codes present in ModernDirect3DSdkResults. The family label derived from
    /// the symbol prefixes the title and names the API in the plain meaning.
    /// </summary>
    private static bool TryCreateModernDirect3DSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (ModernDirect3DSdkResults.TryGetValue(code, out var result))
        {
            // The family is chosen from the symbol text, not the numeric code, so it follows
            // whatever prefix the table entry carries.
            var family = BuildModernDirect3DFamily(result.Symbol);
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                family + " " + result.Symbol,
                "Windows reported the official " + family + " HRESULT " + result.Symbol + ": " + result.Message,
                "Use this with the app, graphics API call, adapter, driver, feature level, presentation manager, shader/blob, file, or device context named near the result. The code alone does not prove that the GPU hardware is faulty.",
                new[]
                {
                    "app/game, graphics API call, adapter, driver, feature level, shader/blob, file path, command list, or presentation manager evidence near the code",
                    "Display, DXGI, DWM, graphics driver, LiveKernelEvent, overlay, capture, mod, or graphics setting events at the same timestamp",
                    "recent GPU driver, game/app update, shader cache, mod, overlay, monitor, display mode, or graphics setting changes"
                },
                new[]
                {
                    "Identify the app, graphics API version, adapter, file/blob, command list, or presentation manager named near the HRESULT.",
                    "Compare the timestamp with Display, DXGI, DWM, Reliability, GPU, overlay/capture, and app graphics logs.",
                    "Repair or change the app, driver, shader/cache, graphics setting, overlay, or redistributable only after the same Direct3D evidence repeats."
                });
            return true;
        }

        info = null!;
        return false;
    }

    /// <summary>
    /// Maps a symbol prefix to a family label, testing in order and ignoring case.
    /// </summary>
    private static string BuildModernDirect3DFamily(string symbol)
    {
        if (symbol.StartsWith("DXCORE_ERROR_", StringComparison.OrdinalIgnoreCase))
        {
            return "DXCore result";
        }

        if (symbol.StartsWith("PRESENTATION_ERROR_", StringComparison.OrdinalIgnoreCase))
        {
            return "Presentation result";
        }

        if (symbol.StartsWith("D3D10_ERROR_", StringComparison.OrdinalIgnoreCase))
        {
            return "Direct3D 10 result";
        }

        if (symbol.StartsWith("D3D11_ERROR_", StringComparison.OrdinalIgnoreCase))
        {
            return "Direct3D 11 result";
        }

        // This is the fallback for D3D12_ERROR_ symbols and for any symbol whose prefix matched
        // none of the checks above.
        return "Direct3D 12 result";
    }

    /// <summary>
    /// Reverse map from MUI symbol to code, built once on first access.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> MuiSdkSymbolCodesLazy = new(BuildMuiSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> MuiSdkSymbolCodes => MuiSdkSymbolCodesLazy.Value;

    private static IReadOnlyDictionary<string, uint> BuildMuiSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var kvp in MuiSdkSymbols)
        {
            result[kvp.Value] = kvp.Key;
        }

        return result;
    }

    /// <summary>
    /// HRESULT_FROM_WIN32 form of a raw MUI code, used only for the mirrored dedupe key.
    /// </summary>
    private static uint MuiSdkHResultCode(uint rawCode) => 0x80070000u | rawCode;

    /// <summary>
    /// Adds explanations for ERROR_MUI_ symbols found in the evidence, deduplicating the raw code
    /// and its wrapped twin together, as in the IPsec path.
    /// </summary>
    private static void AppendMuiSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Only ERROR_MUI_ names standing as whole identifiers match, in any letter case.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])ERROR_MUI_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (MuiSdkSymbolCodes.TryGetValue(symbol, out var code) &&
                TryCreateMuiSdkInfo(code, out var info))
            {
                var lookupKey = $"code:{code:X8}";
                var mirroredKey = $"code:{MuiSdkHResultCode(code):X8}";
                // Skips the symbol if the wrapped key is already present, or if the raw key was
                // already added. Otherwise both keys are recorded just below.
                if (seen.Contains(mirroredKey) || !seen.Add(lookupKey))
                {
                    continue;
                }

                seen.Add(mirroredKey);
                explanations.Add(new DiagnosticExplanation(
                    $"{symbol} ({code.ToString(CultureInfo.InvariantCulture)})",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }
    }

    /// <summary>
    /// Succeeds only for codes present in MuiSdkSymbols. The display code is decimal, and the
    /// family phrase is embedded in the plain meaning.
    /// </summary>
    private static bool TryCreateMuiSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (MuiSdkSymbols.TryGetValue(code, out var symbol))
        {
            // The family is derived from the symbol text alone, unlike IPsec, which also uses the
            // numeric range.
            var family = BuildMuiSdkFamily(symbol);
            info = new DiagnosticCodeInfo(
                $"MUI resource error {code.ToString(CultureInfo.InvariantCulture)}",
                symbol,
                $"Windows reported the official Multilingual User Interface resource error {code.ToString(CultureInfo.InvariantCulture)}, {symbol}. This belongs to the {family}.",
                "This identifies the MUI/resource-loader result symbol, not the root cause by itself. Use the requested language, locale name, resource configuration, MUI file path, app package, language pack, and timestamp evidence before deciding what file or language component is missing or invalid.",
                new[]
                {
                    "MUI file path, resource configuration manifest, locale name, fallback language, app package, language pack, or Intl settings near the code",
                    "Windows Update, app install, language feature install, DISM, CBS, or resource-loading events at the same timestamp",
                    "recent language-pack changes, app updates, missing resource files, invalid locale names, or corrupted resource configuration"
                },
                new[]
                {
                    "Confirm which app or Windows component requested the localized resource.",
                    "Compare the code timestamp with Event logs, Windows Update, app install records, language settings, and package or component servicing logs.",
                    "Repair the app resources, language pack, or Windows component only when nearby evidence names that item."
                });
            return true;
        }

        info = null!;
        return false;
    }

    /// <summary>
    /// Unwraps a 0x8007xxxx value to its low word and reuses the MUI info with wording about the
    /// wrapper. It has no context gate.
    /// </summary>
    private static bool TryCreateMuiSdkHResultInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (code < 0x80070000u || code > 0x8007FFFFu)
        {
            info = null!;
            return false;
        }

        // For example 0x80073AFC & 0xFFFF = 0x3AFC = 15100, which succeeds only if 15100 is a key
        // in MuiSdkSymbols.
        var rawCode = code & 0xFFFFu;
        if (!TryCreateMuiSdkInfo(rawCode, out var baseInfo))
        {
            info = null!;
            return false;
        }

        info = baseInfo with
        {
            DisplayCode = "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            PlainMeaning = baseInfo.PlainMeaning + " Windows reported it here as the HRESULT_FROM_WIN32 wrapper 0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ".",
            RootCauseHint = baseInfo.RootCauseHint + " The wrapper changes representation only; it does not add a separate cause."
        };
        return true;
    }
}
