/*
 * Recognises Windows result codes named in free-form evidence text and turns them into
 * DiagnosticExplanation entries, each with a formatted code, a plain meaning, correlation clues
 * and next checks. Lookup tables are built lazily on first use; some map symbols back to numeric
 * codes so a name found in the text can be resolved. Every append method shares one seen set keyed
 * by "code:" plus the 8-digit uppercase hex code, so a code explained by one method is skipped by
 * the others. Platform/device SDK codes also reserve their HRESULT_FROM_WIN32 form in that set, so
 * the raw and wrapped forms are explained only once between them.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    /// <summary>
    /// Picks a family label from substrings of the symbol. The checks run in order, so a symbol
    /// containing both LOCALE and RC_CONFIG gets the locale label. Any symbol matching neither
    /// check falls back to the file and resource-loader label.
    /// </summary>
    private static string BuildMuiSdkFamily(string symbol)
    {
        if (symbol.Contains("LOCALE", StringComparison.OrdinalIgnoreCase) || symbol.Contains("UILANG", StringComparison.OrdinalIgnoreCase))
        {
            return "MUI locale and UI-language result range";
        }

        if (symbol.Contains("RC_CONFIG", StringComparison.OrdinalIgnoreCase) || symbol.Contains("ULTIMATEFALLBACK", StringComparison.OrdinalIgnoreCase))
        {
            return "MUI resource-configuration result range";
        }

        return "MUI file and resource-loader result range";
    }

    /// <summary>
    /// Tests every entry of NamedCodeSignatures against the text and adds one explanation per
    /// matching code not already in seen. The entry text comes from ExplainCrash, and the title is
    /// then replaced. When the text is empty or whitespace, it returns before touching seen or
    /// explanations.
    /// </summary>
    private static void AppendNamedCodeExplanations(string evidenceText, IReadOnlyList<string> modules, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Only the first module is used. An empty list gives "", which leaves off the " with
        // module" title suffix and is what ExplainCrash receives.
        string module = modules.FirstOrDefault() ?? "";
        foreach (NamedCodeInfo signature in NamedCodeSignatures)
        {
            if (!NamedCodeMatches(evidenceText, signature))
            {
                continue;
            }

            // The key format matches the other append methods, so a code already explained
            // elsewhere is skipped here. For example, code 0x50 gives "code:00000050".
            if (!seen.Add("code:" + signature.Code.ToString("X8", CultureInfo.InvariantCulture)))
            {
                continue;
            }

            string displayCode = FormatNamedCode(signature);
            // Exactly one of errorCode and bugCheckCode is set, chosen by IsBugCheck, so
            // ExplainCrash can treat the value as either a bug check or an error code.
            uint? errorCode = signature.IsBugCheck ? null : signature.Code;
            uint? bugCheckCode = signature.IsBugCheck ? signature.Code : null;
            DiagnosticExplanation explanation = ExplainCrash(errorCode, bugCheckCode, displayCode, signature.Name, module, "", evidenceText);
            string title = signature.Name + " (" + displayCode + ")";
            if (!string.IsNullOrWhiteSpace(module))
            {
                title = title + " with " + module;
            }

            // The with expression copies the explanation and changes only Title, for example "NAME
            // (0x80070005) with mod.dll".
            explanations.Add(explanation with { Title = title });
        }
    }

    /// <summary>
    /// Returns true as soon as any trigger matches, ignoring case. A signature with no triggers
    /// never matches.
    /// </summary>
    private static bool NamedCodeMatches(string evidenceText, NamedCodeInfo signature)
    {
        foreach (string trigger in signature.Triggers)
        {
            // Regex.Escape turns each space into "\ ". Swapping that for \s+ lets a trigger like
            // "access denied" match when its words are split by several spaces, tabs or a line
            // break.
            string pattern = Regex.Escape(trigger).Replace("\\ ", "\\s+");
            // These lookarounds stand in for \b, but they also count underscore and digits as word
            // characters. So a trigger like ERROR_X does not match inside ERROR_X_Y or MY_ERROR_X.
            if (Regex.IsMatch(evidenceText, "(?<![A-Za-z0-9_])" + pattern + "(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The order of the checks matters. WinHTTP and WinINet names are tested before the generic
    /// ERROR_ rule because their codes also sit inside 0x8007xxxx. Bug checks that match no named
    /// family fall to the final short hex form.
    /// </summary>
    private static string FormatNamedCode(NamedCodeInfo signature)
    {
        // Only the low 16 bits are shown as the raw value. For example, 0x80072EE2 masks to 0x2EE2
        // = 12002, giving "WinHTTP raw 12002 / HRESULT_FROM_WIN32 0x80072EE2".
        if (IsWinHttpNamedCode(signature))
        {
            uint rawCode = signature.Code & 0xFFFFu;
            return "WinHTTP raw " + rawCode.ToString(CultureInfo.InvariantCulture) + " / HRESULT_FROM_WIN32 0x" + signature.Code.ToString("X8", CultureInfo.InvariantCulture);
        }

        if (IsWinInetNamedCode(signature))
        {
            uint rawCode = signature.Code & 0xFFFFu;
            return "WinINet raw " + rawCode.ToString(CultureInfo.InvariantCulture) + " / HRESULT_FROM_WIN32 0x" + signature.Code.ToString("X8", CultureInfo.InvariantCulture);
        }

        // WININET_E_ names are shown only as an HRESULT, with no raw Win32 number split out.
        if (signature.Name.StartsWith("WININET_E_", StringComparison.OrdinalIgnoreCase))
        {
            return "WinINet HRESULT 0x" + signature.Code.ToString("X8", CultureInfo.InvariantCulture);
        }

        if (signature.Name.StartsWith("COR_E_", StringComparison.OrdinalIgnoreCase) || signature.Name.StartsWith("FUSION_E_", StringComparison.OrdinalIgnoreCase))
        {
            return ".NET HRESULT 0x" + signature.Code.ToString("X8", CultureInfo.InvariantCulture);
        }

        // An ERROR_ name whose code is a wrapped Win32 value shows both forms. For example,
        // 0x80070005 gives "Win32 5 / HRESULT_FROM_WIN32 0x80070005".
        if (signature.Name.StartsWith("ERROR_", StringComparison.OrdinalIgnoreCase) && signature.Code >= 0x80070000u && signature.Code <= 0x8007FFFFu)
        {
            uint win32Code = signature.Code & 0xFFFFu;
            return "Win32 " + win32Code.ToString(CultureInfo.InvariantCulture) + " / HRESULT_FROM_WIN32 0x" + signature.Code.ToString("X8", CultureInfo.InvariantCulture);
        }

        // An ERROR_ name holding a bare Win32 code of 0xFFFF or less shows the decimal value and
        // its 8-digit hex, such as "Win32 5 / 0x00000005".
        if (signature.Name.StartsWith("ERROR_", StringComparison.OrdinalIgnoreCase) && signature.Code <= 0xFFFFu)
        {
            return "Win32 " + signature.Code.ToString(CultureInfo.InvariantCulture) + " / 0x" + signature.Code.ToString("X8", CultureInfo.InvariantCulture);
        }

        // Socket errors are shown in decimal first, for example "Socket error 10060 / 0x0000274C".
        if (IsWinsockNamedCode(signature))
        {
            return "Socket error " + signature.Code.ToString(CultureInfo.InvariantCulture) + " / 0x" + signature.Code.ToString("X8", CultureInfo.InvariantCulture);
        }

        // WSA_IO_ names have codes outside the Winsock range, so IsWinsockNamedCode rejects them;
        // they are labelled as Win32 here instead.
        if (signature.Name.StartsWith("WSA_IO_", StringComparison.OrdinalIgnoreCase))
        {
            return "Win32 " + signature.Code.ToString(CultureInfo.InvariantCulture) + " / 0x" + signature.Code.ToString("X8", CultureInfo.InvariantCulture);
        }

        // This one name gets its decimal and hex forms with no family prefix.
        if (signature.Name.Equals("SCHED_E_SERVICE_NOT_LOCALSYSTEM", StringComparison.OrdinalIgnoreCase))
        {
            return signature.Code.ToString(CultureInfo.InvariantCulture) + " / 0x" + signature.Code.ToString("X8", CultureInfo.InvariantCulture);
        }

        // Errors that are not bug checks are padded to 8 hex digits. Bug checks use the shortest
        // hex form, so 0x50 stays "0x50" rather than "0x00000050".
        if (!signature.IsBugCheck)
        {
            return "0x" + signature.Code.ToString("X8", CultureInfo.InvariantCulture);
        }

        return "0x" + signature.Code.ToString("X", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The range is decimal 10000 through 11999. A WSA name outside it is not treated as a socket
    /// error.
    /// </summary>
    private static bool IsWinsockNamedCode(NamedCodeInfo signature) =>
        signature.Name.StartsWith("WSA", StringComparison.OrdinalIgnoreCase) && signature.Code >= 10000u && signature.Code <= 11999u;

    /// <summary>
    /// 0x80072EE0 through 0x80072FFF wraps raw values 12000 through 12287. WinINet and WinHTTP
    /// share this range and are told apart only by the name prefix.
    /// </summary>
    private static bool IsWinInetNamedCode(NamedCodeInfo signature) =>
        signature.Name.StartsWith("ERROR_INTERNET_", StringComparison.OrdinalIgnoreCase) && signature.Code >= 0x80072EE0u && signature.Code <= 0x80072FFFu;

    private static bool IsWinHttpNamedCode(NamedCodeInfo signature) =>
        signature.Name.StartsWith("ERROR_WINHTTP_", StringComparison.OrdinalIgnoreCase) && signature.Code >= 0x80072EE0u && signature.Code <= 0x80072FFFu;

    /// <summary>
    /// Lazy&lt;T&gt; built from a factory defaults to thread-safe, run-once initialisation, so the
    /// merged table is built on first access and shared from then on.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<uint, DiagnosticCodeInfo>> NativeStatusCodesLazy = new(BuildNativeStatusCodes);
    private static IReadOnlyDictionary<uint, DiagnosticCodeInfo> NativeStatusCodes => NativeStatusCodesLazy.Value;

    /// <summary>
    /// Merges three code tables into one dictionary in a fixed order through AddDiagnosticCodes.
    /// </summary>
    private static IReadOnlyDictionary<uint, DiagnosticCodeInfo> BuildNativeStatusCodes()
    {
        var codes = new Dictionary<uint, DiagnosticCodeInfo>();
        AddDiagnosticCodes(codes, NativeStatusCodesDeviceAuth);
        AddDiagnosticCodes(codes, NativeStatusCodesRuntime);
        AddDiagnosticCodes(codes, NativeStatusCodesStorageSxs);
        return codes;
    }

    private static readonly Lazy<IReadOnlyDictionary<string, uint>> NdisSdkSymbolCodesLazy = new(BuildNdisSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> NdisSdkSymbolCodes => NdisSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Inverts NdisSdkSymbols into a symbol-to-code map with case-insensitive keys. If two codes
    /// share one symbol, the indexer keeps whichever is enumerated last.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildNdisSdkSymbolCodes()
    {
        var codes = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, string> entry in NdisSdkSymbols)
        {
            codes[entry.Value] = entry.Key;
        }

        return codes;
    }

    /// <summary>
    /// Scans the text for ERROR_NDIS_ tokens and adds one explanation per distinct known code.
    /// Tokens missing from the table are ignored.
    /// </summary>
    private static void AppendNdisSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        foreach (Match match in Regex.Matches(evidenceText, "(?<![A-Za-z0-9_])ERROR_NDIS_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            // Upper-casing does not affect the case-insensitive lookup; it keeps the symbol in the
            // title in one consistent form.
            string symbol = match.Value.ToUpperInvariant();
            // Both lookups must succeed: the reverse map turns the symbol into a code, and
            // TryCreateNdisSdkInfo rebuilds the details from that code.
            if (NdisSdkSymbolCodes.TryGetValue(symbol, out uint code) && TryCreateNdisSdkInfo(code, out DiagnosticCodeInfo info))
            {
                string key = "code:" + code.ToString("X8", CultureInfo.InvariantCulture);
                // seen.Add returns false for a key already present, so a symbol repeated in the
                // text, or a code explained by another method, yields no second entry.
                if (seen.Add(key))
                {
                    // Each correlation is wrapped as "Look for ….", and the wrapped clues are
                    // joined with spaces into one sentence run.
                    explanations.Add(new DiagnosticExplanation(
                        symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                        info.PlainMeaning,
                        AsEvidenceGuidance(info.RootCauseHint),
                        "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                        "Next checks: " + string.Join(" ", info.NextChecks)));
                }
            }
        }
    }

    /// <summary>
    /// Returns false with a null out value when the code is not in NdisSdkSymbols, so callers must
    /// check the result before using info. On success, the family comes from the symbol and the
    /// rest of the text is the same for every NDIS code.
    /// </summary>
    private static bool TryCreateNdisSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (NdisSdkSymbols.TryGetValue(code, out string? symbol))
        {
            string family = BuildNdisSdkFamily(symbol);
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                symbol,
                "Windows reported the official NDIS network driver/interface code 0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ", " + symbol + ". This belongs to the " + family + ".",
                "This identifies the NDIS result symbol, not the root cause by itself. Use the exact network adapter, driver package, miniport/filter driver, Wi-Fi state, offload feature, power state, and timestamp evidence before deciding what changed or what to repair.",
                [
                    "NDIS, Netwtw, e1d, Realtek, WLAN-AutoConfig, Kernel-PnP, DeviceSetupManager, network driver, or adapter events at the same timestamp",
                    "adapter name, interface GUID, miniport or filter driver, OID/offload feature, Wi-Fi band/channel, link state, or power state named near the code",
                    "recent network driver, Windows Update, VPN, security product, docking, USB, power-management, or Wi-Fi configuration changes"
                ],
                [
                    "Match the code to the adapter and driver version shown in Network and Device Manager.",
                    "Compare the timestamp with Event logs, Network diagnostics, Device Manager, Windows Update, and power or sleep/resume history.",
                    "Update, roll back, reset, or reinstall a network driver only when the same adapter or driver is named by nearby evidence."
                ]);
            return true;
        }

        info = null!;
        return false;
    }

    /// <summary>
    /// The first matching substring wins, so a symbol containing both DOT11 and POWER is labelled
    /// wireless, and one containing OFFLOAD and ADAPTER is labelled offload.
    /// </summary>
    private static string BuildNdisSdkFamily(string symbol)
    {
        if (symbol.Contains("DOT11", StringComparison.OrdinalIgnoreCase))
        {
            return "NDIS 802.11 wireless interface result range";
        }

        if (symbol.Contains("OFFLOAD", StringComparison.OrdinalIgnoreCase))
        {
            return "NDIS network offload result range";
        }

        if (symbol.Contains("PM_", StringComparison.OrdinalIgnoreCase) || symbol.Contains("POWER", StringComparison.OrdinalIgnoreCase) || symbol.Contains("LOW_POWER", StringComparison.OrdinalIgnoreCase))
        {
            return "NDIS power-management result range";
        }

        if (symbol.Contains("ADAPTER", StringComparison.OrdinalIgnoreCase) || symbol.Contains("INTERFACE", StringComparison.OrdinalIgnoreCase) || symbol.Contains("MEDIA", StringComparison.OrdinalIgnoreCase) || symbol.Contains("PORT", StringComparison.OrdinalIgnoreCase))
        {
            return "NDIS adapter, interface, media, and port result range";
        }

        if (symbol.Contains("MULTICAST", StringComparison.OrdinalIgnoreCase) || symbol.Contains("PACKET", StringComparison.OrdinalIgnoreCase) || symbol.Contains("ADDRESS", StringComparison.OrdinalIgnoreCase))
        {
            return "NDIS packet, address, and multicast result range";
        }

        if (symbol.Contains("RESOURCE", StringComparison.OrdinalIgnoreCase) || symbol.Contains("BUFFER", StringComparison.OrdinalIgnoreCase) || symbol.Contains("QUEUE", StringComparison.OrdinalIgnoreCase))
        {
            return "NDIS resource, buffer, and queue result range";
        }

        return "NDIS network driver/interface result range";
    }

    /// <summary>
    /// Same lazy, build-once pattern as the native status table, merging four platform tables.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<uint, DiagnosticCodeInfo>> PlatformCodesLazy = new(BuildPlatformCodes);
    private static IReadOnlyDictionary<uint, DiagnosticCodeInfo> PlatformCodes => PlatformCodesLazy.Value;

    private static IReadOnlyDictionary<uint, DiagnosticCodeInfo> BuildPlatformCodes()
    {
        var codes = new Dictionary<uint, DiagnosticCodeInfo>();
        AddDiagnosticCodes(codes, PlatformCodesGeneral);
        AddDiagnosticCodes(codes, PlatformCodesSecurityTls);
        AddDiagnosticCodes(codes, PlatformCodesFileStorage);
        AddDiagnosticCodes(codes, PlatformCodesCom);
        return codes;
    }

    private static readonly Lazy<IReadOnlyDictionary<string, uint>> PlatformDeviceSdkSymbolCodesLazy = new(BuildPlatformDeviceSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> PlatformDeviceSdkSymbolCodes => PlatformDeviceSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Reverse map from each result's Symbol to its raw code, ignoring case. If two entries share a
    /// symbol, the last one enumerated overwrites the earlier.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildPlatformDeviceSdkSymbolCodes()
    {
        var codes = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, PlatformDeviceSdkResult> entry in PlatformDeviceSdkResults)
        {
            codes[entry.Value.Symbol] = entry.Key;
        }

        return codes;
    }

    /// <summary>
    /// Wraps a raw Win32 code the HRESULT_FROM_WIN32 way by setting 0x80070000. For example, 15300
    /// (0x3BC4) becomes 0x80073BC4. A raw value above 0xFFFF would spill into the facility bits.
    /// </summary>
    private static uint PlatformDeviceSdkHResultCode(uint rawCode) => 0x80070000u | rawCode;

    private static bool IsPlatformDeviceSdkCode(uint code) => PlatformDeviceSdkResults.ContainsKey(code);

    /// <summary>
    /// Resolves allow-listed ERROR_ symbols in the text to platform/device SDK codes and adds one
    /// explanation per code, linking the raw and HRESULT forms for deduplication.
    /// </summary>
    private static void AppendPlatformDeviceSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // The alternation limits matching to specific names and prefixes. A token that fits the
        // pattern but is missing from PlatformDeviceSdkSymbolCodes is dropped at the lookup below.
        foreach (Match match in Regex.Matches(evidenceText, "(?<![A-Za-z0-9_])ERROR_(?:AMBIGUOUS_SYSTEM_DEVICE|SYSTEM_DEVICE_NOT_FOUND|HASH_[A-Z0-9_]+|SECONDARY_IC_[A-Z0-9_]+|GPIO_[A-Z0-9_]+|CANNOT_COMPOSE_APISET_EXTENSION|APISET_SCHEMA_VERSION_NOT_SUPPORTED|CANNOT_SWITCH_RUNLEVEL|INVALID_RUNLEVEL_SETTING|RUNLEVEL_[A-Z0-9_]+|SERVICES_FAILED_AUTOSTART|COM_TASK_STOP_PENDING)(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            string symbol = match.Value.ToUpperInvariant();
            if (PlatformDeviceSdkSymbolCodes.TryGetValue(symbol, out uint code) && TryCreatePlatformDeviceSdkInfo(code, out DiagnosticCodeInfo info))
            {
                string key = "code:" + code.ToString("X8", CultureInfo.InvariantCulture);
                // The check skips the code if its wrapped form was already explained. Adding both
                // keys then stops a later HRESULT-based path from explaining it again. For
                // example, 15300 records both "code:00003BC4" and "code:80073BC4".
                string hresultKey = "code:" + PlatformDeviceSdkHResultCode(code).ToString("X8", CultureInfo.InvariantCulture);
                if (!seen.Contains(hresultKey) && seen.Add(key))
                {
                    seen.Add(hresultKey);
                    explanations.Add(new DiagnosticExplanation(
                        symbol + " (" + code.ToString(CultureInfo.InvariantCulture) + ")",
                        info.PlainMeaning,
                        AsEvidenceGuidance(info.RootCauseHint),
                        "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                        "Next checks: " + string.Join(" ", info.NextChecks)));
                }
            }
        }
    }

    /// <summary>
    /// Builds the details for a raw Win32 code from PlatformDeviceSdkResults, attaching the family,
    /// correlation and next-check text chosen by code range. Returns false with a null out value
    /// for unknown codes.
    /// </summary>
    private static bool TryCreatePlatformDeviceSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (!PlatformDeviceSdkResults.TryGetValue(code, out PlatformDeviceSdkResult? result))
        {
            info = null!;
            return false;
        }

        string family = BuildPlatformDeviceSdkFamily(code);
        info = new DiagnosticCodeInfo(
            "Windows error " + code.ToString(CultureInfo.InvariantCulture),
            family + " " + result.Symbol,
            "Windows reported the official SDK error " + code.ToString(CultureInfo.InvariantCulture) + ", " + result.Symbol + ": " + result.Message,
            "This identifies the Windows result symbol, not the root cause by itself. Use the component, device, driver, service, server, API-set, run-level, task, and timestamp evidence around the code before choosing a repair.",
            BuildPlatformDeviceSdkCorrelations(code),
            BuildPlatformDeviceSdkNextChecks(code));
        return true;
    }

    /// <summary>
    /// Accepts only 0x80070000 through 0x8007FFFF and masks to the raw code, so 0x80073BC4 looks up
    /// 15300. It then copies the raw details, replacing the display code and adding a note about
    /// the wrapper.
    /// </summary>
    private static bool TryCreatePlatformDeviceSdkHResultInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (code < 0x80070000u || code > 0x8007FFFFu)
        {
            info = null!;
            return false;
        }

        if (!TryCreatePlatformDeviceSdkInfo(code & 0xFFFFu, out DiagnosticCodeInfo rawInfo))
        {
            info = null!;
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
    /// The ranges here must match the cases in BuildPlatformDeviceSdkCorrelations and
    /// BuildPlatformDeviceSdkNextChecks. A code in the results table but outside every listed case
    /// gets the generic labels in all three methods.
    /// </summary>
    private static string BuildPlatformDeviceSdkFamily(uint code) => code switch
    {
        15250u or 15299u => "System device identification result",
        15300u or 15301u => "Hash availability result",
        >= 15321u and <= 15327u => "GPIO and secondary interrupt controller result",
        15380u or 15381u => "API Set schema result",
        >= 15400u and <= 15405u => "Service run-level switch result",
        15501u => "COM task stop result",
        _ => "Windows platform/device result"
    };

    /// <summary>
    /// Uses the same case grouping as BuildPlatformDeviceSdkFamily. Each array becomes "Look for
    /// …." clues once the explanation is built.
    /// </summary>
    private static string[] BuildPlatformDeviceSdkCorrelations(uint code) => code switch
    {
        15250u or 15299u =>
        [
            "device identification criteria, hardware ID, instance path, firmware table, system device, or driver setup text near the code",
            "Device Manager, SetupAPI, PnP, firmware, chipset, or platform device events at the same timestamp",
            "recent BIOS/UEFI, chipset, device, driver, dock, or hardware configuration changes"
        ],
        15300u or 15301u =>
        [
            "server, hash version, hash type, cache, transfer, or file-content validation text near the code",
            "service, network, update, file server, download, cache, or content-delivery events at the same timestamp",
            "recent server, cache, update, proxy, or network changes"
        ],
        >= 15321u and <= 15327u =>
        [
            "GPIO client driver, interrupt controller, pin, handle, connect mode, registration packet, or interrupt mask text near the code",
            "kernel, driver, ACPI, GPIO, interrupt, PnP, firmware, or device events at the same timestamp",
            "recent firmware, chipset, driver, device, sleep/resume, or power-management changes"
        ],
        15380u or 15381u =>
        [
            "API Set schema, schema extension, loader, app startup, dependency, or Windows component text near the code",
            "application, service, loader, Windows servicing, package, or dependency events at the same timestamp",
            "recent Windows update, app update, runtime, package, or system file changes"
        ],
        >= 15400u and <= 15405u =>
        [
            "service name, dependent service, run level, startup phase, switch agent, timeout, stop, or restart text near the code",
            "Service Control Manager, boot, shutdown, restart, update, or service recovery events at the same timestamp",
            "recent service configuration, dependency, account, startup type, driver, or update changes"
        ],
        15501u =>
        [
            "COM task, stop request, shutdown, service, process, or component text near the code",
            "COM, service, task host, process shutdown, restart, or application events at the same timestamp",
            "recent app, service, COM component, automation, or shutdown behavior changes"
        ],
        _ =>
        [
            "the source component and timestamp around the code",
            "nearby System, Application, setup, service, device, or Windows servicing events",
            "recent driver, service, app, update, or hardware changes"
        ]
    };

    /// <summary>
    /// Grouped exactly like the correlation switch. When a new code range is added, add it here
    /// too, or it falls to the generic checks.
    /// </summary>
    private static string[] BuildPlatformDeviceSdkNextChecks(uint code) => code switch
    {
        15250u or 15299u =>
        [
            "Find the exact device identity, hardware ID, instance path, or setup action reported near the code.",
            "Compare with Device Manager, SetupAPI, PnP, firmware, and chipset events at the same timestamp.",
            "Avoid broad driver repair until the affected system device or identification rule is named by evidence."
        ],
        15300u or 15301u =>
        [
            "Identify the server, hash version, hash type, file, update, cache, or transfer reported near the code.",
            "Compare with update, network, proxy, cache, download, or file-server events at the same timestamp.",
            "Refresh only the cache, transfer, server-side hash source, or update component named by nearby evidence."
        ],
        >= 15321u and <= 15327u =>
        [
            "Identify the GPIO client driver, interrupt controller, pin, handle, or registration action reported near the code.",
            "Compare with kernel, ACPI, PnP, GPIO, interrupt, firmware, and device events at the same timestamp.",
            "Use driver and firmware evidence before treating this as a hardware failure."
        ],
        15380u or 15381u =>
        [
            "Identify the process, package, API-set schema, extension, or dependency reported near the code.",
            "Compare with application, loader, Windows servicing, package, and system-file events at the same timestamp.",
            "Repair the named app/runtime/Windows component before broad system repair."
        ],
        >= 15400u and <= 15405u =>
        [
            "Identify the service, dependent service, run-level switch, startup phase, or agent named near the code.",
            "Compare with Service Control Manager, boot/shutdown, update, and service recovery events at the same timestamp.",
            "Fix the specific service dependency, startup type, account, timeout, or agent problem before broad service resets."
        ],
        15501u =>
        [
            "Identify the COM task, process, service, or component that received the stop request.",
            "Compare with COM, service, task host, application, shutdown, or restart events at the same timestamp.",
            "Allow for pending shutdown first, then investigate repeated tasks that never finish stopping."
        ],
        _ =>
        [
            "Find the exact source component that reported the code.",
            "Compare same-time System, Application, setup, service, device, and servicing events.",
            "Apply repairs only to the component named by nearby evidence."
        ]
    };
}
