/*
 * Translates Windows SDK result codes and their symbolic names (DirectWrite, display/monitor, DNS,
 * Desktop Window Manager, Windows Event Collector and Windows Event Log) into DiagnosticCodeInfo
 * records and DiagnosticExplanation entries. For each family that is scanned by name, a lazily
 * built, case-insensitive reverse map from symbol to code lets an Append method find symbols in
 * free evidence text with a regex. It then calls the matching TryCreate method to build the
 * explanation text. A caller-supplied `seen` set, keyed by "code:" plus eight hex digits or
 * "event:" plus a title, stops one code or event signature from being explained twice across all
 * Append calls that share the set. The Event Collector and Event Log families also accept
 * HRESULT_FROM_WIN32 wrappers (0x8007xxxx) by unwrapping the low 16 bits and reusing the core
 * text.
 */
using System.Linq;
using System.Text.RegularExpressions;

using System.Globalization;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    /// <summary>
    /// On a hit in DirectWriteSdkResults, builds the info from the table's symbol and message. On a
    /// miss it sets info to null and returns false so the caller can try another family. The
    /// display code is eight uppercase hex digits formatted with the invariant culture, so code 255
    /// becomes "0x000000FF".
    /// </summary>
    private static bool TryCreateDirectWriteSdkInfo(
        uint code,
        out DiagnosticCodeInfo? info)
    {
        if (DirectWriteSdkResults.TryGetValue(code, out DirectWriteSdkResult? result))
        {
            info = new DiagnosticCodeInfo(
                FormattableString.Invariant($"0x{code:X8}"),
                "DirectWrite result " + result.Symbol,
                "Windows reported the official DirectWrite HRESULT " + result.Symbol + ": " + result.Message,
                "Use this with the font file, font family, font collection, font cache, text renderer, glyph run, flow direction, remote font, or font download named near the result. The code alone does not prove the app, GPU driver, or Windows installation is damaged.",
                [
                    "font file, font family, font collection, font cache, renderer, glyph run, flow direction, remote font, or font download evidence near the code",
                    "app UI, text rendering, font installation, font cache, profile, language/font feature, network font, or package events at the same timestamp",
                    "recent font install/removal, app update, profile change, font cache rebuild, language pack, or network/resource availability changes"
                ],
                [
                    "Identify the app, font family/file, font collection, renderer, glyph run, or remote/downloaded font named near the HRESULT.",
                    "Compare the timestamp with app UI logs, font install events, profile changes, package events, and font cache state.",
                    "Repair the app, font package, profile font cache, or remote font source only after repeated DirectWrite evidence points to the same item."
                ]);
            return true;
        }

        info = null;
        return false;
    }

    /// <summary>
    /// Deferred through Lazy so DisplayMonitorSdkResults is read only on first use, not while
    /// static fields are being initialized. The map is built once and then reused by every scan.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> DisplayMonitorSdkSymbolCodesLazy = new(BuildDisplayMonitorSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> DisplayMonitorSdkSymbolCodes =>
        DisplayMonitorSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Inverts the code-to-result table so a symbol found in text can be turned back into its
    /// numeric code. Symbol matching ignores case.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildDisplayMonitorSdkSymbolCodes()
    {
        Dictionary<string, uint> codes = new(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, DisplayMonitorSdkResult> item in DisplayMonitorSdkResults)
        {
            // Uses the indexer rather than Add, so a symbol shared by two codes does not throw;
            // the code enumerated later wins.
            codes[item.Value.Symbol] = item.Key;
        }

        return codes;
    }

    /// <summary>
    /// Does nothing for null, empty or whitespace text. Each recognised, not-yet-seen symbol adds
    /// exactly one explanation, and unknown symbols that still fit the pattern are skipped quietly.
    /// </summary>
    private static void AppendDisplayMonitorSdkSymbolExplanations(
        string? evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // The lookarounds reject a match that has a letter, digit or underscore on either side, so
        // a longer identifier that merely contains the symbol is ignored. IgnoreCase lets
        // lowercase spellings match as well.
        foreach (Match match in Regex.Matches(
            evidenceText,
            @"(?<![A-Za-z0-9_])(?:ERROR_MONITOR_[A-Z0-9_]+|ERROR_HUNG_DISPLAY_DRIVER_THREAD)(?![A-Za-z0-9_])",
            RegexOptions.IgnoreCase))
        {
            // Upper-casing gives one spelling for the explanation title whatever case appeared in
            // the evidence. The lookup would succeed either way because the map ignores case.
            string symbol = match.Value.ToUpperInvariant();
            if (!DisplayMonitorSdkSymbolCodes.TryGetValue(symbol, out uint code))
            {
                continue;
            }

            // The key is claimed before the info is built. This is harmless because every code in
            // the reverse map comes from the same table TryCreateDisplayMonitorSdkInfo reads. A
            // repeat of the symbol, or the same code already explained elsewhere with the same
            // set, is skipped.
            if (!seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)))
            {
                continue;
            }

            if (TryCreateDisplayMonitorSdkInfo(code, out DiagnosticCodeInfo? info) && info is not null)
            {
                // The title pairs the symbol with its eight-digit hex code. Each correlation is
                // wrapped as a sentence, so correlations [a, b] become "Correlation clues: Look
                // for a. Look for b.".
                explanations.Add(new DiagnosticExplanation(
                    symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }
    }

    /// <summary>
    /// Follows the same hit-or-null pattern as the DirectWrite builder but reads
    /// DisplayMonitorSdkResults and uses display and monitor guidance text.
    /// </summary>
    private static bool TryCreateDisplayMonitorSdkInfo(
        uint code,
        out DiagnosticCodeInfo? info)
    {
        if (DisplayMonitorSdkResults.TryGetValue(code, out DisplayMonitorSdkResult? result))
        {
            info = new DiagnosticCodeInfo(
                FormattableString.Invariant($"0x{code:X8}"),
                "Display/monitor result " + result.Symbol,
                "Windows reported the official display or monitor result " + result.Symbol + ": " + result.Message,
                "Use this with the display driver, monitor descriptor, EDID/display-identification data, WMI monitor class, adapter, connector, display mode, or desktop graphics context named near the error. The code alone does not prove that the monitor, cable, GPU, or driver is faulty.",
                [
                    "display-driver, monitor, EDID, descriptor, WMI monitor class, adapter, connector, or display-mode evidence at the same timestamp",
                    "Display, DxgKrnl, DWM, graphics driver, monitor hotplug, sleep/resume, resolution, refresh-rate, or HDR/color changes",
                    "the process, monitor name, adapter, device instance, or driver file named near the result"
                ],
                [
                    "Identify the monitor, adapter, connector, mode change, or driver event reported near the code.",
                    "Compare the timestamp with Event logs, Reliability, GPU, Device Manager, display-driver, DWM, and monitor hotplug evidence.",
                    "For monitor descriptor results, check EDID/monitor identity, cable/dock path, display mode, and driver state before treating the monitor or GPU as failed."
                ]);
            return true;
        }

        info = null;
        return false;
    }

    /// <summary>
    /// Here the values of the source table are plain symbol strings rather than result records, so
    /// the reverse map is built from them directly.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> DnsSdkSymbolCodesLazy = new(BuildDnsSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> DnsSdkSymbolCodes =>
        DnsSdkSymbolCodesLazy.Value;

    private static IReadOnlyDictionary<string, uint> BuildDnsSdkSymbolCodes()
    {
        Dictionary<string, uint> codes = new(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, string> item in DnsSdkSymbols)
        {
            codes[item.Value] = item.Key;
        }

        return codes;
    }

    /// <summary>
    /// Reports only whether the code is in the DNS symbol table, without building any text.
    /// </summary>
    private static bool IsDnsSdkCode(uint code)
    {
        return DnsSdkSymbols.ContainsKey(code);
    }

    private static void AppendDnsSdkSymbolExplanations(
        string? evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Matches any DNS_-prefixed identifier. Most matches may be non-error names, so the map
        // lookup that follows is what filters them.
        foreach (Match match in Regex.Matches(
            evidenceText,
            @"(?<![A-Za-z0-9_])DNS_[A-Z0-9_]+(?![A-Za-z0-9_])",
            RegexOptions.IgnoreCase))
        {
            string symbol = match.Value.ToUpperInvariant();
            if (!DnsSdkSymbolCodes.TryGetValue(symbol, out uint code))
            {
                continue;
            }

            if (!seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)))
            {
                continue;
            }

            if (TryCreateDnsSdkInfo(code, out DiagnosticCodeInfo? info) && info is not null)
            {
                // Unlike the hex families, the DNS title shows the code in decimal, for example
                // "(9003)".
                explanations.Add(new DiagnosticExplanation(
                    symbol + " (" + code.ToString(CultureInfo.InvariantCulture) + ")",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }
    }

    /// <summary>
    /// The display code and meaning show the code in decimal and as four hex digits. A code of 9003
    /// gives "decimal 9003, hex 0x232B" and falls in the response-code range from
    /// BuildDnsSdkFamily.
    /// </summary>
    private static bool TryCreateDnsSdkInfo(
        uint code,
        out DiagnosticCodeInfo? info)
    {
        if (DnsSdkSymbols.TryGetValue(code, out string? symbol))
        {
            string family = BuildDnsSdkFamily(code);
            info = new DiagnosticCodeInfo(
                "DNS code " + code.ToString(CultureInfo.InvariantCulture),
                symbol,
                "Windows reported the official DNS system result " + symbol + " (decimal " + code.ToString(CultureInfo.InvariantCulture) + ", hex 0x" + code.ToString("X4", CultureInfo.InvariantCulture) + "). This belongs to the " + family + ".",
                "This identifies the DNS error family and symbol, not the root cause by itself. Use the surrounding event provider, DNS client/server role, queried name, record type, zone, policy, interface, or server named near the code.",
                [
                    "DNS Client or DNS Server events at the same timestamp",
                    "queried name, record type, zone, scope, policy, interface, DNS server, or directory partition named near the code",
                    "VPN, proxy, domain, Active Directory, split-DNS, DNSSEC, DHCP, adapter, or network changes near the failure"
                ],
                [
                    "Identify whether the code came from DNS Client, DNS Server, Active Directory-integrated DNS, a VPN/proxy, or an application resolver.",
                    "Compare the failing name, record type, DNS server, network adapter, and timestamp with Network diagnostics and Event logs.",
                    "Apply DNS server, zone, DNSSEC, or policy repair only when the same component is named by the nearby evidence."
                ]);
            return true;
        }

        info = null;
        return false;
    }

    /// <summary>
    /// Tests inclusive decimal ranges in order and returns the first one that fits. Codes in the
    /// gaps between ranges, such as 9019 to 9100, and codes outside all of them get the generic
    /// label at the end.
    /// </summary>
    private static string BuildDnsSdkFamily(uint code)
    {
        if (code is >= 9001 and <= 9018)
        {
            return "DNS response-code result range";
        }

        if (code is >= 9101 and <= 9130)
        {
            return "DNSSEC and zone-signing result range";
        }

        if (code is >= 9501 and <= 9506)
        {
            return "DNS packet and query result range";
        }

        if (code is >= 9551 and <= 9573)
        {
            return "DNS API, name-validation, and policy-table result range";
        }

        if (code is >= 9601 and <= 9622)
        {
            return "DNS zone result range";
        }

        if (code is >= 9651 and <= 9655)
        {
            return "DNS zone data-file result range";
        }

        if (code is >= 9701 and <= 9722)
        {
            return "DNS record and database result range";
        }

        if (code is >= 9751 and <= 9753)
        {
            return "DNS zone-transfer and operation result range";
        }

        // This family is a single code, not a span.
        if (code == 9801)
        {
            return "DNS secure-update result range";
        }

        if (code is >= 9851 and <= 9852)
        {
            return "DNS setup and local configuration result range";
        }

        if (code is >= 9901 and <= 9906)
        {
            return "DNS directory-partition result range";
        }

        if (code is >= 9911 and <= 9917)
        {
            return "DNS response-rate-limiting result range";
        }

        if (code is >= 9921 and <= 9925)
        {
            return "DNS virtualization result range";
        }

        if (code is >= 9951 and <= 9963)
        {
            return "DNS zone-scope and scope result range";
        }

        if (code is >= 9971 and <= 9996)
        {
            return "DNS policy and client-subnet result range";
        }

        // Fallback for any DNS code that falls outside every listed range.
        return "DNS system-error result range";
    }

    private static readonly Lazy<IReadOnlyDictionary<string, uint>> DwmSdkSymbolCodesLazy = new(BuildDwmSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> DwmSdkSymbolCodes =>
        DwmSdkSymbolCodesLazy.Value;

    private static IReadOnlyDictionary<string, uint> BuildDwmSdkSymbolCodes()
    {
        Dictionary<string, uint> codes = new(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, DwmSdkResult> item in DwmSdkResults)
        {
            codes[item.Value.Symbol] = item.Key;
        }

        return codes;
    }

    /// <summary>
    /// Same scan, dedupe and build steps as the display/monitor scanner, using the Desktop Window
    /// Manager tables.
    /// </summary>
    private static void AppendDwmSdkSymbolExplanations(
        string? evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Accepts the DWM_E_ and DWM_S_ prefixes and the DWMERR_ prefix; other DWM_ names do not
        // match at all.
        foreach (Match match in Regex.Matches(
            evidenceText,
            @"(?<![A-Za-z0-9_])(?:DWM_[ES]_[A-Z0-9_]+|DWMERR_[A-Z0-9_]+)(?![A-Za-z0-9_])",
            RegexOptions.IgnoreCase))
        {
            string symbol = match.Value.ToUpperInvariant();
            if (!DwmSdkSymbolCodes.TryGetValue(symbol, out uint code))
            {
                continue;
            }

            if (!seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)))
            {
                continue;
            }

            if (TryCreateDwmSdkInfo(code, out DiagnosticCodeInfo? info) && info is not null)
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

    /// <summary>
    /// Builds the Desktop Window Manager info from DwmSdkResults, returning null and false for
    /// codes not in that table.
    /// </summary>
    private static bool TryCreateDwmSdkInfo(
        uint code,
        out DiagnosticCodeInfo? info)
    {
        if (DwmSdkResults.TryGetValue(code, out DwmSdkResult? result))
        {
            info = new DiagnosticCodeInfo(
                FormattableString.Invariant($"0x{code:X8}"),
                "Desktop Window Manager result " + result.Symbol,
                "Windows reported the official Desktop Window Manager result " + result.Symbol + ": " + result.Message,
                "Use this with the DWM, DirectX present, window, remote-session, adapter/LUID, redirection-surface, texture-size, or GDI-redirection context named near the error. The code alone does not prove that the graphics driver, monitor, or application is at fault.",
                [
                    "DWM, graphics, DirectX, window, adapter, remote-session, or redirection-surface events at the same timestamp",
                    "display driver resets, app graphics errors, monitor/display changes, remote desktop state, or texture-size clues",
                    "the process, window, adapter LUID, and graphics API call reported near the result"
                ],
                [
                    "Identify the process/window and DWM or graphics API operation that returned the code.",
                    "Compare the timestamp with Event logs, Reliability, GPU, Device Manager, display-driver, and DirectX-related events.",
                    "Check remote-session state, display-driver resets, adapter changes, monitor changes, and application graphics logs before treating this as a driver failure."
                ]);
            return true;
        }

        info = null;
        return false;
    }

    /// <summary>
    /// Reverse map for the Event Collector family, whose source table maps raw Win32 codes to
    /// symbol strings.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> EventCollectorSdkSymbolCodesLazy = new(BuildEventCollectorSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> EventCollectorSdkSymbolCodes =>
        EventCollectorSdkSymbolCodesLazy.Value;

    private static IReadOnlyDictionary<string, uint> BuildEventCollectorSdkSymbolCodes()
    {
        Dictionary<string, uint> codes = new(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, string> item in EventCollectorSdkSymbols)
        {
            codes[item.Value] = item.Key;
        }

        return codes;
    }

    /// <summary>
    /// 2147942400 is 0x80070000, so the OR places a raw Win32 code in the HRESULT_FROM_WIN32 form.
    /// A raw code of 15000 (0x3A98) becomes 0x80073A98. The result lines up with the range accepted
    /// by TryCreateEventCollectorSdkHResultInfo only while the raw code fits in 16 bits.
    /// </summary>
    private static uint EventCollectorSdkHResultCode(uint rawCode)
    {
        return 2147942400 | rawCode;
    }

    private static void AppendEventCollectorSdkSymbolExplanations(
        string? evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Only ERROR_EC_ identifiers are considered; the reverse map then drops any that are not
        // in the table.
        foreach (Match match in Regex.Matches(
            evidenceText,
            @"(?<![A-Za-z0-9_])ERROR_EC_[A-Z0-9_]+(?![A-Za-z0-9_])",
            RegexOptions.IgnoreCase))
        {
            string symbol = match.Value.ToUpperInvariant();
            if (!EventCollectorSdkSymbolCodes.TryGetValue(symbol, out uint code))
            {
                continue;
            }

            uint hresultCode = EventCollectorSdkHResultCode(code);
            // Unlike the display and DWM scanners, the info is built before any key is claimed, so
            // a failed build leaves `seen` untouched.
            if (!TryCreateEventCollectorSdkInfo(code, out DiagnosticCodeInfo? info) || info is null)
            {
                continue;
            }

            // Two keys describe one error: the raw code padded to eight hex digits
            // ("code:00003A98") and its wrapped HRESULT ("code:80073A98").
            string decimalKey = "code:" + code.ToString("X8", CultureInfo.InvariantCulture);
            string hresultKey = "code:" + hresultCode.ToString("X8", CultureInfo.InvariantCulture);
            // Skips the symbol if its HRESULT form was already explained, possibly from a wrapped
            // code elsewhere, or if the raw form is already claimed. Short-circuiting means the
            // raw key is not added when the HRESULT key was found.
            if (seen.Contains(hresultKey) || !seen.Add(decimalKey))
            {
                continue;
            }

            // Claiming the HRESULT key as well stops a later step that works from the wrapped code
            // from explaining the same error again.
            seen.Add(hresultKey);

            explanations.Add(new DiagnosticExplanation(
                symbol + " (" + code.ToString(CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// The meaning text names the code in decimal and states its family directly, because this
    /// family has a single fixed range label.
    /// </summary>
    private static bool TryCreateEventCollectorSdkInfo(
        uint code,
        out DiagnosticCodeInfo? info)
    {
        if (EventCollectorSdkSymbols.TryGetValue(code, out string? symbol))
        {
            info = new DiagnosticCodeInfo(
                "Windows Event Collector error " + code.ToString(CultureInfo.InvariantCulture),
                symbol,
                "Windows reported the official Windows Event Collector error " + code.ToString(CultureInfo.InvariantCulture) + ", " + symbol + ". This belongs to the event subscription and forwarding result range.",
                "This identifies the Event Collector result symbol, not the root cause by itself. Use the subscription name, source computer, target log, query, credential store, channel state, Windows Event Collector service, and timestamp evidence before deciding what changed or what to repair.",
                [
                    "Windows Event Collector, EventForwardingPlugin, subscription manager, WinRM, source computer, target log, or credential events at the same timestamp",
                    "subscription XML, query, target channel, disabled log, credential store, source computer, or collector service details near the code",
                    "recent collector subscription changes, credential updates, channel enablement, WinRM policy, firewall, or domain trust changes"
                ],
                [
                    "Confirm which event subscription failed and whether it is source-initiated or collector-initiated.",
                    "Compare the code timestamp with Event logs, Windows Event Collector service state, WinRM configuration, subscription XML, and target channel state.",
                    "Repair credentials, channel state, subscription query, WinRM/firewall, or collector configuration only when nearby evidence names that item."
                ]);
            return true;
        }

        info = null;
        return false;
    }

    /// <summary>
    /// Accepts only codes from 0x80070000 to 0x8007FFFF inclusive; anything else, including raw
    /// unwrapped codes, returns false.
    /// </summary>
    private static bool TryCreateEventCollectorSdkHResultInfo(
        uint code,
        out DiagnosticCodeInfo? info)
    {
        if (code < 0x80070000 || code > 0x8007FFFF)
        {
            info = null;
            return false;
        }

        // Masking keeps the low 16 bits, which is the wrapped Win32 code, so 0x80073A98 is looked
        // up as 0x3A98 (15000).
        uint symbolicCode = code & 0xFFFF;
        if (!TryCreateEventCollectorSdkInfo(symbolicCode, out DiagnosticCodeInfo? coreInfo) || coreInfo is null)
        {
            info = null;
            return false;
        }

        // The with expression produces a new record that keeps the symbol title, correlations and
        // next checks from the core info. It swaps in the hex HRESULT as the display code and
        // appends a note about the wrapper to the meaning and the hint.
        info = coreInfo with
        {
            DisplayCode = FormattableString.Invariant($"0x{code:X8}"),
            PlainMeaning = coreInfo.PlainMeaning + " Windows reported it here as the HRESULT_FROM_WIN32 wrapper 0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ".",
            RootCauseHint = coreInfo.RootCauseHint + " The wrapper changes representation only; it does not add a separate cause."
        };
        return true;
    }

    /// <summary>
    /// Reverse map for the Event Log family, built lazily from EventLogSdkSymbols in the same way
    /// as the other maps.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> EventLogSdkSymbolCodesLazy = new(BuildEventLogSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> EventLogSdkSymbolCodes =>
        EventLogSdkSymbolCodesLazy.Value;

    private static IReadOnlyDictionary<string, uint> BuildEventLogSdkSymbolCodes()
    {
        Dictionary<string, uint> codes = new(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, string> item in EventLogSdkSymbols)
        {
            codes[item.Value] = item.Key;
        }

        return codes;
    }

    /// <summary>
    /// Same HRESULT_FROM_WIN32 packing as the Event Collector helper, so both families produce
    /// matching "code:8007xxxx" keys.
    /// </summary>
    private static uint EventLogSdkHResultCode(uint rawCode)
    {
        return 2147942400 | rawCode;
    }

    private static void AppendEventLogSdkSymbolExplanations(
        string? evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Only ERROR_EVT_ identifiers are scanned; each follows the same build-then-dedupe order
        // as the Event Collector scanner.
        foreach (Match match in Regex.Matches(
            evidenceText,
            @"(?<![A-Za-z0-9_])ERROR_EVT_[A-Z0-9_]+(?![A-Za-z0-9_])",
            RegexOptions.IgnoreCase))
        {
            string symbol = match.Value.ToUpperInvariant();
            if (!EventLogSdkSymbolCodes.TryGetValue(symbol, out uint code))
            {
                continue;
            }

            uint hresultCode = EventLogSdkHResultCode(code);
            if (!TryCreateEventLogSdkInfo(code, out DiagnosticCodeInfo? info) || info is null)
            {
                continue;
            }

            string decimalKey = "code:" + code.ToString("X8", CultureInfo.InvariantCulture);
            string hresultKey = "code:" + hresultCode.ToString("X8", CultureInfo.InvariantCulture);
            // Checks both the HRESULT key and the raw key, so this error is explained once whether
            // it first appeared wrapped or unwrapped.
            if (seen.Contains(hresultKey) || !seen.Add(decimalKey))
            {
                continue;
            }

            // Claims the wrapped form too, so a later HRESULT-based explanation of the same error
            // is suppressed.
            seen.Add(hresultKey);

            explanations.Add(new DiagnosticExplanation(
                symbol + " (" + code.ToString(CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// The family label is chosen by keywords in the symbol name rather than by numeric range, and
    /// is embedded in the meaning text.
    /// </summary>
    private static bool TryCreateEventLogSdkInfo(
        uint code,
        out DiagnosticCodeInfo? info)
    {
        if (EventLogSdkSymbols.TryGetValue(code, out string? symbol))
        {
            string family = BuildEventLogSdkFamily(symbol);
            info = new DiagnosticCodeInfo(
                "Windows Event Log error " + code.ToString(CultureInfo.InvariantCulture),
                symbol,
                "Windows reported the official Windows Event Log error " + code.ToString(CultureInfo.InvariantCulture) + ", " + symbol + ". This belongs to the " + family + ".",
                "This identifies the Windows Event Log result symbol, not the root cause by itself. Use the channel name, provider name, query or XPath text, manifest/resource files, exported log state, and timestamp evidence before deciding what changed or what to repair.",
                [
                    "event log channel, provider, publisher metadata, manifest, query, XPath filter, subscription, locale, or message-resource details near the code",
                    "EventLog, EventSystem, Windows Event Collector, custom collector, monitoring tool, or app logs at the same timestamp",
                    "log clearing or rollover, disabled channels, missing provider resources, malformed XML, stale query handles, or exported EVTX files"
                ],
                [
                    "Confirm which Event Log API action failed: opening a channel, running a query, reading a subscription, formatting a message, or loading provider metadata.",
                    "Compare the channel/provider name and timestamp with Event logs, Reliability, Timeline, Windows Update, and any monitoring or collector configuration changes.",
                    "Fix channel, query, provider metadata, message-resource, or subscription configuration only when nearby evidence names that component."
                ]);
            return true;
        }

        info = null;
        return false;
    }

    /// <summary>
    /// Works like the Event Collector HRESULT builder: range check, unwrap the low 16 bits, then
    /// rebuild the text with the wrapper note added.
    /// </summary>
    private static bool TryCreateEventLogSdkHResultInfo(
        uint code,
        out DiagnosticCodeInfo? info)
    {
        if (code is < 0x80070000 or > 0x8007FFFF)
        {
            info = null;
            return false;
        }

        // For example, 0x80073A98 is reduced to 0x3A98 and looked up as raw code 15000.
        uint symbolicCode = code & 0xFFFF;
        if (!TryCreateEventLogSdkInfo(symbolicCode, out DiagnosticCodeInfo? coreInfo) || coreInfo is null)
        {
            info = null;
            return false;
        }

        info = coreInfo with
        {
            DisplayCode = FormattableString.Invariant($"0x{code:X8}"),
            PlainMeaning = coreInfo.PlainMeaning + " Windows reported it here as the HRESULT_FROM_WIN32 wrapper 0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ".",
            RootCauseHint = coreInfo.RootCauseHint + " The wrapper changes representation only; it does not add a separate cause."
        };
        return true;
    }

    /// <summary>
    /// Checks keyword groups in a fixed order and returns the first group whose word appears
    /// anywhere in the symbol, ignoring case. A symbol containing both CHANNEL and MESSAGE is
    /// labelled as a channel result, so reordering these checks changes labels.
    /// </summary>
    private static string BuildEventLogSdkFamily(string symbol)
    {
        if (symbol.Contains("CHANNEL", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("SUBSCRIPTION", StringComparison.OrdinalIgnoreCase))
        {
            return "Event Log channel and subscription result range";
        }

        // Substring matching means XML, FILTER or QUERY anywhere in the name counts, including
        // inside longer words.
        if (symbol.Contains("QUERY", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("FILTER", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("XML", StringComparison.OrdinalIgnoreCase))
        {
            return "Event Log query, XPath filter, and XML result range";
        }

        if (symbol.Contains("PUBLISHER", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("PROVIDER", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("TEMPLATE", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("DEFINITION", StringComparison.OrdinalIgnoreCase))
        {
            return "Event Log provider metadata and manifest result range";
        }

        if (symbol.Contains("MESSAGE", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("INSERT", StringComparison.OrdinalIgnoreCase) ||
            symbol.Contains("LOCALE", StringComparison.OrdinalIgnoreCase))
        {
            return "Event Log message formatting and resource result range";
        }

        if (symbol.Contains("VERSION", StringComparison.OrdinalIgnoreCase))
        {
            return "Event Log version compatibility result range";
        }

        // Fallback for symbols that contain none of the listed keywords.
        return "Windows Event Log result range";
    }

    /// <summary>
    /// Evidence that is null or whitespace adds nothing, because EventSignatureMatches rejects it
    /// for every signature.
    /// </summary>
    private static void AppendEventSignatureExplanations(
        string? evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        // Primary signatures are checked before supplemental ones. Because dedupe is by title, a
        // supplemental signature with the same title as a matching primary one is skipped.
        foreach (EventSignatureInfo signature in EventSignatures.Concat(SupplementalEventSignatures))
        {
            if (!EventSignatureMatches(evidenceText, signature))
            {
                continue;
            }

            // Event signatures use an "event:" prefix so their keys never collide with the "code:"
            // keys of the result-code explanations.
            if (!seen.Add("event:" + signature.Title))
            {
                continue;
            }

            // The correlation text starts with a fixed note that the match came from a provider
            // and Event ID, followed by each correlation as a "Look for" sentence.
            explanations.Add(new DiagnosticExplanation(
                signature.Title + ": " + signature.MeaningTitle,
                signature.PlainMeaning,
                AsEvidenceGuidance(signature.WhyItMatters),
                "Evidence type: matched event provider and Event ID. Treat it as a timestamped clue and compare nearby codes, files, services, and events. Correlation clues: " + string.Join(" ", signature.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", signature.NextChecks)));
        }
    }

    /// <summary>
    /// A signature matches only if at least one provider hint and at least one of its event IDs are
    /// both found in the text. A signature with no provider hints or no event IDs can never match.
    /// </summary>
    private static bool EventSignatureMatches(
        string? evidenceText,
        EventSignatureInfo signature)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return false;
        }

        if (!signature.ProviderHints.Any(provider => ProviderHintMatches(evidenceText, provider)))
        {
            return false;
        }

        return signature.EventIds.Any(eventId => ContainsEventId(evidenceText, eventId));
    }

}
