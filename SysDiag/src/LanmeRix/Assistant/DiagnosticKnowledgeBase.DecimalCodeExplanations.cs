/*
 * Scans free-form evidence text for Windows result codes and appends one DiagnosticExplanation for
 * each code it has not already recorded. Codes are found either as SDK symbol names (COM runtime,
 * CryptoAPI, cryptographic provider) or as decimal numbers near words such as error, exit code,
 * installer or socket error. Symbol scanners map a matched name back to its numeric code through
 * lazily built reverse dictionaries, then build text from a per-family DiagnosticCodeInfo. The
 * decimal scanner runs three regex passes and takes a 160-character window around each hit.
 * ResolveDecimalCodeInfo then uses that window and the raw match to pick a meaning by context
 * before falling back to the general decimal table. A caller-owned seen set is shared by every
 * Append method; symbol hits record "code:" keys and decimal hits record "decimal-code:" keys.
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
    /// Finds COM runtime symbol names with a CO_S_ or MEM_E_ prefix and turns each known one into
    /// an explanation keyed by its numeric code, so the same code is explained at most once per
    /// seen set.
    /// </summary>
    private static void AppendComRuntimeSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        // Null, empty or whitespace-only evidence returns at once, leaving both explanations and
        // seen unchanged.
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // The lookarounds stop a match from starting or ending inside a longer identifier, and
        // IgnoreCase lets lower-case spellings match as well.
        foreach (Match match in Regex.Matches(
            evidenceText,
            @"(?<![A-Za-z0-9_])(?:CO_S|MEM_E)_[A-Z0-9_]+(?![A-Za-z0-9_])",
            RegexOptions.IgnoreCase))
        {
            // A name with the right prefix that is not in ComRuntimeSdkSymbolCodes adds nothing,
            // so the prefix alone never produces an explanation.
            var symbol = match.Value.ToUpperInvariant();
            if (!ComRuntimeSdkSymbolCodes.TryGetValue(symbol, out var code))
            {
                continue;
            }

            // The key is the eight-digit upper-case hex of the code; for example, 255 gives
            // "code:000000FF". Because seen.Add runs first, a repeat skips TryCreate, and a code
            // that TryCreate rejects still stays in seen.
            var key = $"code:{code:X8}";
            if (!seen.Add(key) || !TryCreateComRuntimeSdkInfo(code, out var info))
            {
                continue;
            }

            // The title pairs the symbol with its hex code. Each correlation is wrapped as "Look
            // for X." and joined with spaces after a fixed prefix.
            explanations.Add(new DiagnosticExplanation(
                $"{symbol} (0x{code:X8})",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Looks up the code in ComRuntimeSdkResults and builds a COM-specific DiagnosticCodeInfo
    /// around that entry's symbol and message. It returns false with a null info when the code is
    /// not in the table.
    /// </summary>
    private static bool TryCreateComRuntimeSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (!ComRuntimeSdkResults.TryGetValue(code, out var result))
        {
            info = null;
            return false;
        }

        // Bit 31 marks failure: any code from 0x80000000 upward gets the "result" title and the
        // failure hint, while lower codes get the "status" title and a hint that the result may be
        // expected.
        var isFailure = (code & 0x80000000) != 0;
        info = new DiagnosticCodeInfo(
            "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            isFailure ? $"COM runtime result {result.Symbol}" : $"COM runtime status {result.Symbol}",
            "Windows reported the official COM runtime result " + result.Symbol + ": " + result.Message + ".",
            isFailure
                ? "Use this with the COM caller, server process, object lifetime, marshaling boundary, memory/allocation path, and nearby crash or COM events. The code alone does not identify the owner."
                : "This is a COM runtime status result, not automatically a failure. Use the caller and requested interface or remote machine name to decide whether it is expected.",
            new[]
            {
                "COM caller and server process",
                "requested interface, remote machine name, or marshaled object",
                "nearby COM, DistributedCOM, Application Error, or memory-pressure events",
                "object lifetime, allocation, or cross-process boundary"
            },
            new[]
            {
                "Identify the app/component that requested the COM object or interface.",
                "Check nearby Application Error, DistributedCOM, and service events.",
                "Repair the owning app/component only after matching the same caller, server, and timestamp."
            });
        return true;
    }

    /// <summary>
    /// Lazy builds the reverse map on first read and, in its default mode, builds it only once even
    /// when threads race.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> CryptoApiSdkSymbolCodesLazy = new(BuildCryptoApiSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> CryptoApiSdkSymbolCodes =>
        CryptoApiSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Inverts CryptoApiSdkResults from code to symbol into symbol to code. If two codes share a
    /// symbol, the one enumerated later overwrites the earlier one.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildCryptoApiSdkSymbolCodes()
    {
        // OrdinalIgnoreCase makes lookups work for any casing of a symbol, independent of the
        // upper-casing done by callers.
        var codes = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in CryptoApiSdkResults)
        {
            codes[entry.Value.Symbol] = entry.Key;
        }

        return codes;
    }

    /// <summary>
    /// Same flow as the COM scanner, but for CryptoAPI names with a CRYPT_E_ or CRYPT_I_ prefix,
    /// and it uses the same "code:" key form in seen.
    /// </summary>
    private static void AppendCryptoApiSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        foreach (Match match in Regex.Matches(
            evidenceText,
            @"(?<![A-Za-z0-9_])CRYPT_[EI]_[A-Z0-9_]+(?![A-Za-z0-9_])",
            RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (!CryptoApiSdkSymbolCodes.TryGetValue(symbol, out var code))
            {
                continue;
            }

            var key = $"code:{code:X8}";
            // A repeat key or a code missing from CryptoApiSdkResults skips the match. In the
            // second case the key has still been added to seen.
            if (!seen.Add(key) || !TryCreateCryptoApiSdkInfo(code, out var info))
            {
                continue;
            }

            explanations.Add(new DiagnosticExplanation(
                $"{symbol} (0x{code:X8})",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Builds CryptoAPI guidance from the CryptoApiSdkResults entry for the code, or returns false
    /// with null info when there is none.
    /// </summary>
    private static bool TryCreateCryptoApiSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (!CryptoApiSdkResults.TryGetValue(code, out var result))
        {
            info = null;
            return false;
        }

        // As with COM codes, bit 31 chooses between the "result" wording with the failure hint and
        // the "status" wording that may be expected.
        var isFailure = (code & 0x80000000) != 0;
        info = new DiagnosticCodeInfo(
            "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            isFailure ? $"CryptoAPI result {result.Symbol}" : $"CryptoAPI status {result.Symbol}",
            "Windows reported the official CryptoAPI result " + result.Symbol + ": " + result.Message,
            isFailure
                ? "Use this with the cryptographic message, certificate, key, provider, store, file, ASN.1 payload, CTL, or revocation operation named near the error. The code alone does not prove whether the file, certificate chain, provider, local policy, or remote revocation endpoint is the owner."
                : "This is a CryptoAPI status result, not automatically a failure. Use the protected data item and caller operation to decide whether it is expected.",
            new[]
            {
                "CAPI2, Schannel, Windows Update, installer, AppXDeployment, or driver-install events",
                "certificate, private key, cryptographic provider, store, CTL, or signer named nearby",
                "file/catalog/package being encoded, decoded, signed, verified, encrypted, or decrypted",
                "revocation endpoint, usage check, local security policy, or ASN.1/encoding detail"
            },
            new[]
            {
                "Identify the exact object being processed: certificate, key, signer, file, catalog, message, or encoded payload.",
                "Check nearby CAPI2/Schannel/update/installer events for chain, provider, revocation, and encoding details.",
                "Verify certificate/key availability, file integrity, provider registration, system time, revocation reachability, and local crypto policy."
            });
        return true;
    }

    /// <summary>
    /// Lazily built symbol-to-code map for cryptographic provider results, filled the same way as
    /// the CryptoAPI map.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> CryptoProviderSdkSymbolCodesLazy = new(BuildCryptoProviderSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> CryptoProviderSdkSymbolCodes =>
        CryptoProviderSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Reverses CryptoProviderSdkResults with case-insensitive keys. For duplicate symbols, the
    /// last entry enumerated wins.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildCryptoProviderSdkSymbolCodes()
    {
        var codes = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in CryptoProviderSdkResults)
        {
            codes[entry.Value.Symbol] = entry.Key;
        }

        return codes;
    }

    /// <summary>
    /// Scans for NTE_-prefixed names and adds an explanation for each known one whose "code:" key
    /// is new.
    /// </summary>
    private static void AppendCryptoProviderSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        foreach (Match match in Regex.Matches(
            evidenceText,
            @"(?<![A-Za-z0-9_])NTE_[A-Z0-9_]+(?![A-Za-z0-9_])",
            RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (!CryptoProviderSdkSymbolCodes.TryGetValue(symbol, out var code))
            {
                continue;
            }

            var key = $"code:{code:X8}";
            if (!seen.Add(key) || !TryCreateCryptoProviderSdkInfo(code, out var info))
            {
                continue;
            }

            explanations.Add(new DiagnosticExplanation(
                $"{symbol} (0x{code:X8})",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Unlike the COM and CryptoAPI builders, this one does not split on bit 31: every known code
    /// gets the same provider title and hint.
    /// </summary>
    private static bool TryCreateCryptoProviderSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (!CryptoProviderSdkResults.TryGetValue(code, out var result))
        {
            info = null;
            return false;
        }

        info = new DiagnosticCodeInfo(
            "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            $"Cryptographic provider result {result.Symbol}",
            "Windows reported the official cryptographic provider/key result " + result.Symbol + ": " + result.Message,
            "Use this with the key, keyset, provider, certificate private key, user profile, token, smart card, Windows Hello, VBS key isolation, or caller operation named near the error. The code alone does not prove which provider, key container, credential, profile, or device is the owner.",
            new[]
            {
                "cryptographic provider, key container, keyset, private key, or certificate named nearby",
                "user profile, service account, Credential Manager, Windows Hello, smart-card, token, TPM, or VBS key-isolation context",
                "CAPI2, Schannel, CertificateServices, Application, Security, or provider-specific events",
                "password prompt, silent context, access denied, user cancellation, or provider DLL registration"
            },
            new[]
            {
                "Identify the account, provider, key container, certificate/private key, or device involved.",
                "Check CAPI2/Security/Application events and provider-specific logs at the same timestamp.",
                "Verify profile state, provider installation, permissions, key availability, device readiness, and whether user interaction was required."
            });
        return true;
    }

    /// <summary>
    /// Runs three regex passes in a fixed order: generic error wording, installer wording, then
    /// socket wording. Each hit goes through the same context window, dedupe key, resolution and
    /// append steps, so a number caught by an earlier pass with the same key is skipped by later
    /// ones.
    /// </summary>
    private static void AppendDecimalCodeExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Captures one to five digits after words such as error, code, exit code or return value,
        // optionally followed by ":" or "#". For example, "Error: 1603" gives 1603. The trailing
        // \b means "error 123456" does not match at all.
        var genericMatches = Regex.Matches(
            evidenceText,
            @"\b(?<label>win32|windows|system|msi|installer|setup|service)?\s*(?:error|code|status|result|returned|returns|return\s+(?:code|value)|exit\s+code|failure)\s*(?:code)?\s*[:#]?\s*(?<code>\d{1,5})\b",
            RegexOptions.IgnoreCase);
        foreach (Match match in genericMatches)
        {
            // NumberStyles.None accepts digits only. The regex already guarantees at most five
            // digits, so the parsed value never exceeds 99999.
            if (!uint.TryParse(
                    match.Groups["code"].Value,
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out var code))
            {
                continue;
            }

            // The local holds the text up to 160 characters on each side of the match. It is
            // passed on as matchedText, while match.Value becomes exactMatchText.
            var exactMatchText = GetDecimalMatchContext(evidenceText, match);
            if (DecimalCodeAlreadyExplained(code, exactMatchText, seen))
            {
                continue;
            }

            // The key is recorded before resolution, so a number that resolves to null is still
            // marked seen, and later hits with the same key are skipped without another lookup.
            var key = DecimalSeenKey(code, exactMatchText, match.Value);
            if (!seen.Add(key))
            {
                continue;
            }

            var info = ResolveDecimalCodeInfo(code, exactMatchText, match.Value);
            if (info is null)
            {
                continue;
            }

            // The title is DisplayCode and Title joined by a colon, for example "Windows error
            // 1402: Invalid cursor handle" when the Win32 branch is chosen.
            explanations.Add(new DiagnosticExplanation(
                info.DisplayCode + ": " + info.Title,
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }

        // Catches installer phrasing that the generic pass misses, such as "installer failed
        // 1603". It needs an installer word, any run of the listed status words, and a code from
        // 1600 to 1799 or 3000 to 3099.
        var installerMatches = Regex.Matches(
            evidenceText,
            @"\b(?:msi|msiexec|msiinstaller|windows\s+installer|installer|setup)(?:\s+(?:completed|finished|failed|ended|exited|returned|with|status|error|result|code|exit\s+code|return\s+code|required|restart))*\s+(?<code>16\d{2}|17\d{2}|30\d{2})\b",
            RegexOptions.IgnoreCase);
        foreach (Match match in installerMatches)
        {
            if (!uint.TryParse(
                    match.Groups["code"].Value,
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out var code))
            {
                continue;
            }

            var exactMatchText = GetDecimalMatchContext(evidenceText, match);
            if (DecimalCodeAlreadyExplained(code, exactMatchText, seen))
            {
                continue;
            }

            var key = DecimalSeenKey(code, exactMatchText, match.Value);
            if (!seen.Add(key))
            {
                continue;
            }

            var info = ResolveDecimalCodeInfo(code, exactMatchText, match.Value);
            if (info is null)
            {
                continue;
            }

            explanations.Add(new DiagnosticExplanation(
                info.DisplayCode + ": " + info.Title,
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }

        // Matches socket or Win32 exception wording followed by 10000 to 10099 or 11001 to 11004,
        // optionally in parentheses. For example, "SocketException (10060)" gives 10060.
        var socketMatches = Regex.Matches(
            evidenceText,
            @"\b(?:socketexception|win32exception|socket\s+error|winsock\s+error|wsa\s+error)\s*(?:code)?\s*[:#\(]?\s*(?<code>100\d{2}|1100[1-4])\)?\b",
            RegexOptions.IgnoreCase);
        foreach (Match match in socketMatches)
        {
            if (!uint.TryParse(
                    match.Groups["code"].Value,
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out var code))
            {
                continue;
            }

            var exactMatchText = GetDecimalMatchContext(evidenceText, match);
            if (DecimalCodeAlreadyExplained(code, exactMatchText, seen))
            {
                continue;
            }

            var key = DecimalSeenKey(code, exactMatchText, match.Value);
            if (!seen.Add(key))
            {
                continue;
            }

            var info = ResolveDecimalCodeInfo(code, exactMatchText, match.Value);
            if (info is null)
            {
                continue;
            }

            explanations.Add(new DiagnosticExplanation(
                info.DisplayCode + ": " + info.Title,
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Picks a meaning for a decimal number through an ordered chain in which the first branch that
    /// matches wins. matchedText is the surrounding window and exactMatchText is the raw regex
    /// match.
    /// </summary>
    private static DiagnosticCodeInfo? ResolveDecimalCodeInfo(uint code, string matchedText, string exactMatchText)
    {
        // In Win32_Service or service-method context, the number is looked up in
        // ServiceReturnCodes first. A number missing from that table falls through to the later
        // branches.
        if (LooksLikeWmiServiceMethodReturnContext(matchedText, exactMatchText) &&
            ServiceReturnCodes.TryGetValue(code, out var serviceInfo))
        {
            return serviceInfo;
        }

        // "Return value 3" produces a fixed installer-marker explanation, unless Win32 or RPC
        // wording appears in either the match or the window.
        if (code == 3 && LooksLikeMsiReturnValue3Context(matchedText, exactMatchText))
        {
            return new DiagnosticCodeInfo(
                "MSI return value 3",
                "Installer failure marker",
                "MSI logs use Return value 3 near the point where the install failed.",
                "This is not the final answer by itself. The important clue is the first error line just above Return value 3 in the MSI log.",
                new[]
                {
                    "the lines immediately before Return value 3",
                    "custom action, access denied, missing dependency, or file-in-use text",
                    "MSI error 1603 in Event Viewer"
                },
                new[]
                {
                    "Read upward in the MSI log from Return value 3.",
                    "Fix the first specific error before the final 1603 wrapper.",
                    "Restart once if the failure mentions pending reboot or locked files."
                });
        }

        // A number of 255 or less, reported with exit, return or result wording and with no
        // installer, Win32, RPC, socket, device or WMI service hint, gets an ambiguous exit-code
        // explanation instead of a table meaning. For example, "process returned 5" takes this
        // branch.
        if (LooksLikeGenericProcessExitCodeContext(code, matchedText, exactMatchText))
        {
            return CreateAmbiguousProcessExitCodeInfo(code);
        }

        // Numbers that mean different things to MSI and Win32 are settled by context before any
        // SDK table can claim them.
        if (IsMsiMessageDecimalCollision(code))
        {
            return ResolveMsiMessageDecimalCollisionCodeInfo(code, matchedText, exactMatchText);
        }

        if (IsMsiRpcDecimalCollision(code))
        {
            // The domain resolver picks the MSI table, the Win32/RPC meaning or an explanation
            // that names both.
            return ResolveMsiRpcDecimalDomain(matchedText, exactMatchText) switch
            {
                MsiRpcDecimalDomain.Msi => ResolveMsiRpcCollisionCodeInfo(code),
                MsiRpcDecimalDomain.Win32Rpc => ResolveWin32RpcCollisionCodeInfo(code),
                _ => ResolveAmbiguousMsiRpcCollisionCodeInfo(code)
            };
        }

        // The SDK families are tried in a fixed order, so a number found in more than one family
        // resolves to the earliest one.
        if (TryCreateDnsSdkInfo(code, out var dnsInfo))
        {
            return dnsInfo;
        }

        if (TryCreateIpsecSdkInfo(code, out var ipsecInfo))
        {
            return ipsecInfo;
        }

        if (TryCreateEventLogSdkInfo(code, out var eventLogInfo))
        {
            return eventLogInfo;
        }

        if (TryCreateEventCollectorSdkInfo(code, out var eventCollectorInfo))
        {
            return eventCollectorInfo;
        }

        if (TryCreateSideBySideSdkInfo(code, out var sideBySideInfo))
        {
            return sideBySideInfo;
        }

        if (TryCreateMuiSdkInfo(code, out var muiInfo))
        {
            return muiInfo;
        }

        if (TryCreateResourceManagerSdkInfo(code, out var resourceManagerInfo))
        {
            return resourceManagerInfo;
        }

        // Machine-check context can come from either the window or the raw match, and is passed as
        // a flag so the MCA builder can decide by it.
        if (TryCreateMcaSdkInfoForContext(
            code,
            LooksLikeMcaSystemContext(matchedText) || LooksLikeMcaSystemContext(exactMatchText),
            out var mcaInfo))
        {
            return mcaInfo;
        }

        if (TryCreatePlatformDeviceSdkInfo(code, out var platformDeviceInfo))
        {
            return platformDeviceInfo;
        }

        if (TryCreateAppxDeploymentSdkInfo(code, out var appxInfo))
        {
            return appxInfo;
        }

        if (TryCreateAppModelStateSdkInfo(code, out var appModelStateInfo))
        {
            return appModelStateInfo;
        }

        if (TryCreateStoreSdkInfo(code, out var storeInfo))
        {
            return storeInfo;
        }

        // WinInet and WinHttp numbers are resolved with the context text. A null result falls
        // through to the general table.
        var rawWinInetOrWinHttp = ResolveRawWinInetOrWinHttpCodeInfo(code, matchedText, exactMatchText);
        if (rawWinInetOrWinHttp is not null)
        {
            return rawWinInetOrWinHttp;
        }

        // The last fallback is the general decimal table. A null result means the caller adds
        // nothing for this hit.
        return DecimalCodes.TryGetValue(code, out var primaryInfo) ? primaryInfo : null;
    }

    /// <summary>
    /// Builds the dedupe key, adding a domain suffix for collision numbers so each reading is
    /// explained once. For example, 5 gives "decimal-code:5", 1402 without installer words gives
    /// "decimal-code:1402:win32", and 1722 with ambiguous context gives
    /// "decimal-code:1722:ambiguous".
    /// </summary>
    private static string DecimalSeenKey(uint code, string matchedText, string exactMatchText)
    {
        var baseKey = $"decimal-code:{code.ToString(CultureInfo.InvariantCulture)}";
        if (!IsMsiRpcDecimalCollision(code))
        {
            return IsMsiMessageDecimalCollision(code)
                ? $"{baseKey}:{(LooksLikeInstallerDecimalContext(exactMatchText) || LooksLikeInstallerDecimalContext(matchedText) ? "msi" : "win32")}"
                : baseKey;
        }

        var domain = ResolveMsiRpcDecimalDomain(matchedText, exactMatchText) switch
        {
            MsiRpcDecimalDomain.Msi => "msi",
            MsiRpcDecimalDomain.Win32Rpc => "win32",
            _ => "ambiguous"
        };
        return $"{baseKey}:{domain}";
    }

    /// <summary>
    /// The raw match is checked before the wider window, and installer wording beats Win32 wording
    /// there. In "RPC error 1722", the match "error 1722" has neither, but the window contains RPC,
    /// so Win32Rpc is chosen.
    /// </summary>
    private static MsiRpcDecimalDomain ResolveMsiRpcDecimalDomain(string matchedText, string exactMatchText)
    {
        if (LooksLikeInstallerDecimalContext(exactMatchText))
        {
            return MsiRpcDecimalDomain.Msi;
        }

        if (LooksLikeWin32RpcDecimalContext(exactMatchText))
        {
            return MsiRpcDecimalDomain.Win32Rpc;
        }

        // Only the window is left to decide. When it has neither hint, the result falls back to
        // Win32Rpc.
        var isMsi = LooksLikeInstallerDecimalContext(matchedText);
        var isWin32Rpc = LooksLikeWin32RpcDecimalContext(matchedText);
        if (isMsi && !isWin32Rpc)
        {
            return MsiRpcDecimalDomain.Msi;
        }

        if (isWin32Rpc && !isMsi)
        {
            return MsiRpcDecimalDomain.Win32Rpc;
        }

        // Prefer the interpretation closest to this evidence element. If a bare
        // nearby provider hint caused conflicting matches, do not guess.
        return isMsi && isWin32Rpc
            ? MsiRpcDecimalDomain.Ambiguous
            : MsiRpcDecimalDomain.Win32Rpc;
    }

    /// <summary>
    /// IgnorePatternWhitespace makes the line breaks and indentation in the pattern insignificant,
    /// which is why literal spaces are written as \s.
    /// </summary>
    private static bool LooksLikeInstallerDecimalContext(string matchedText) =>
        Regex.IsMatch(
            matchedText,
            @"\b(?:msi|msiexec|msiinstaller|windows\s+installer|installer\s+log|msi\s+log)\b
            |\binstaller\s+(?:package|custom\s+action|source|service)\b
            |\bpackage\s+(?:custom\s+action|source|cache)\b
            |\b(?:internal\s+error|installfinalize|runscript)\b
            |\b(?:could\s+not\s+(?:open|write)\s+(?:registry\s+)?(?:key|value)|module\s+.+\s+failed\s+to\s+register|type\s+library\s+registration|installation\s+of\s+assembly|database\s+file|cannot\s+open\s+database\s+file)\b
            |\bReturn\s+value\s+3\b",
            RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

    /// <summary>
    /// True only when "Return value 3" appears in the match or window and neither one carries Win32
    /// or RPC wording.
    /// </summary>
    private static bool LooksLikeMsiReturnValue3Context(string matchedText, string exactMatchText)
    {
        if (!Regex.IsMatch(exactMatchText, @"\bReturn\s+value\s+3\b", RegexOptions.IgnoreCase) &&
            !Regex.IsMatch(matchedText, @"\bReturn\s+value\s+3\b", RegexOptions.IgnoreCase))
        {
            return false;
        }

        if (LooksLikeWin32RpcDecimalContext(exactMatchText) ||
            LooksLikeWin32RpcDecimalContext(matchedText))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The raw match is tested against the method names. The window is tested against the same
    /// names plus "Service action failed" and "Service updated".
    /// </summary>
    private static bool LooksLikeWmiServiceMethodReturnContext(string matchedText, string exactMatchText) =>
        Regex.IsMatch(
            exactMatchText,
            @"\b(?:Win32_Service|StartService|StopService|PauseService|ResumeService|InterrogateService|ChangeStartMode|ChangeDisplayName|ChangeDescription|ChangeLogon|ChangeRecovery|WMI\s+service\s+method|service\s+action\s+return\s+code)\b",
            RegexOptions.IgnoreCase) ||
        Regex.IsMatch(
            matchedText,
            @"\b(?:Win32_Service|StartService|StopService|PauseService|ResumeService|InterrogateService|ChangeStartMode|ChangeDisplayName|ChangeDescription|ChangeLogon|ChangeRecovery|WMI\s+service\s+method|service\s+action\s+return\s+code|Service\s+action\s+failed|Service\s+updated)\b",
            RegexOptions.IgnoreCase);

    /// <summary>
    /// Decides whether a small number should be treated as an unlabelled process exit code.
    /// </summary>
    private static bool LooksLikeGenericProcessExitCodeContext(
        uint code,
        string matchedText,
        string exactMatchText)
    {
        // Exit codes are limited to a single byte, so a number such as 1603 never takes the
        // ambiguous exit-code path.
        if (code > byte.MaxValue)
        {
            return false;
        }

        // The exit wording must be inside the raw match itself; finding it only in the window does
        // not count.
        if (!Regex.IsMatch(
                exactMatchText,
                @"\b(?:exit\s+code|return\s+code|result\s+code|returned|returns)\b",
                RegexOptions.IgnoreCase))
        {
            return false;
        }

        return !(LooksLikeInstallerDecimalContext(exactMatchText) ||
                 LooksLikeInstallerDecimalContext(matchedText) ||
                 LooksLikeWin32RpcDecimalContext(exactMatchText) ||
                 LooksLikeWin32RpcDecimalContext(matchedText) ||
                 LooksLikeSocketDecimalContext(matchedText) ||
                 LooksLikeDeviceProblemDecimalContext(matchedText) ||
                 LooksLikeWmiServiceMethodReturnContext(matchedText, exactMatchText));
    }

    /// <summary>
    /// Any of the bare words win32, system, rpc, wmi or dcom counts as a hint, as do "windows" or
    /// "service" followed by error, code or status-style words.
    /// </summary>
    private static bool LooksLikeWin32RpcDecimalContext(string matchedText) =>
        Regex.IsMatch(
            matchedText,
            @"\b(?:win32|system|rpc|wmi|dcom)\b|\bwindows\s+(?:error|code|status|result|returned|returns|return|exit\s+code|failure)\b|\bservice\s+(?:error|code|status|result|returned|returns|return\s+(?:code|value)|exit\s+code|failure)\b",
            RegexOptions.IgnoreCase);

    /// <summary>
    /// For a 10-character match at index 100 in 200 characters of text, the window runs from index
    /// 0 up to 200. Math.Max and Math.Min clip it at both ends.
    /// </summary>
    private static string GetDecimalMatchContext(string evidenceText, Match match)
    {
        var start = Math.Max(0, match.Index - 160);
        var end = Math.Min(evidenceText.Length, match.Index + match.Length + 160);
        return evidenceText[start..end];
    }

    /// <summary>
    /// In patterns, "and" binds tighter than "or", so this matches 1706, 1714 and 1719 through
    /// 1723.
    /// </summary>
    private static bool IsMsiRpcDecimalCollision(uint code) =>
        code is 1706 or 1714 or >= 1719 and <= 1723;

    /// <summary>
    /// These nine numbers have an MSI message meaning that differs from their Win32 or
    /// network-management meaning.
    /// </summary>
    private static bool IsMsiMessageDecimalCollision(uint code) =>
        code is 1402 or 1406 or 1904 or 1911 or 1935 or 2203 or 2502 or 2503 or 2753;

    /// <summary>
    /// Installer context uses the MSI entry in DecimalCodes. Otherwise a fixed Win32 or
    /// network-management meaning is built. 2753 has no case here, so outside installer context it
    /// returns null and nothing is added.
    /// </summary>
    private static DiagnosticCodeInfo? ResolveMsiMessageDecimalCollisionCodeInfo(
        uint code,
        string matchedText,
        string exactMatchText)
    {
        if (LooksLikeInstallerDecimalContext(exactMatchText) ||
            LooksLikeInstallerDecimalContext(matchedText))
        {
            return DecimalCodes.TryGetValue(code, out var installerInfo) ? installerInfo : null;
        }

        return code switch
        {
            1402 => CreateWin32DecimalCodeInfo(code, "Invalid cursor handle", "ERROR_INVALID_CURSOR_HANDLE", "Windows reported that a cursor handle was not valid."),
            1406 => CreateWin32DecimalCodeInfo(code, "Top-level child window is not allowed", "ERROR_TLW_WITH_WSCHILD", "Windows could not create a top-level child window."),
            1904 => CreateWin32DecimalCodeInfo(code, "Printer handle already being waited on", "ERROR_ALREADY_WAITING", "Windows reported that the specified printer handle is already being waited on."),
            1911 => CreateWin32DecimalCodeInfo(code, "Object was not found", "OR_INVALID_OID", "Windows reported that the specified object was not found."),
            1935 => CreateWin32DecimalCodeInfo(code, "Authentication firewall blocked the account", "ERROR_AUTHENTICATION_FIREWALL_FAILED", "The computer is protected by an authentication firewall and the account is not allowed to authenticate to it."),
            2203 => CreateNetworkManagementDecimalCodeInfo(code, "Invalid password parameter", "NERR_BadPassword", "The password parameter is invalid."),
            2502 => CreateNetworkManagementDecimalCodeInfo(code, "Unsupported MS-DOS function", "NERR_BadDosFunction", "A program called an unsupported MS-DOS function."),
            2503 => CreateNetworkManagementDecimalCodeInfo(code, "Workstation failed to boot", "NERR_RemoteBootFailed", "The workstation failed to boot."),
            _ => null
        };
    }

    /// <summary>
    /// Builds a "Windows error N" explanation that puts the official symbol after the plain
    /// meaning. Its hint and checks point back to the MSI meaning when the source is Windows
    /// Installer.
    /// </summary>
    private static DiagnosticCodeInfo CreateWin32DecimalCodeInfo(
        uint code,
        string title,
        string symbol,
        string plainMeaning)
    {
        return new DiagnosticCodeInfo(
            "Windows error " + code.ToString(CultureInfo.InvariantCulture),
            title,
            plainMeaning + " Official symbol: " + symbol + ".",
            "This is the Win32 meaning for this decimal number. Use the MSI meaning only when the surrounding text clearly comes from Windows Installer/MSI.",
            new[]
            {
                "the event provider or source component",
                "the process, service, device, or remote target named nearby",
                "nearby events at the same timestamp"
            },
            new[]
            {
                "Check the event provider and message text before applying this meaning.",
                "If the message comes from Windows Installer/MSI, use the installer-specific explanation instead.",
                "Compare nearby Timeline and Event log entries for the first failing component."
            });
    }
}
