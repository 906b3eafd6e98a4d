/*
 * Turns Windows HRESULT symbol names found in free-form evidence text into structured
 * explanations, one family of certificate-trust, COM and transaction results at a time. Each
 * family pairs a lazily built, case-insensitive symbol-to-code map with an Append method. That
 * method scans the text with a prefix-specific regex, maps each matched token to its numeric code,
 * claims that code in the shared seen set, and asks a TryCreate method for a DiagnosticCodeInfo
 * that it reshapes into a DiagnosticExplanation. Every Append method keys seen by the same
 * "code:XXXXXXXX" string, so callers that pass one set to several of them get at most one
 * explanation per numeric code across all families, and whichever Append runs first wins.
 */
using System.Text.RegularExpressions;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    /// <summary>
    /// Certificate/trust version of the scan, map, dedupe and explain loop; the other Append
    /// methods in this file differ only in their regex prefixes, lookup map and TryCreate method.
    /// Nothing is added for blank text, for tokens missing from CertificateTrustSdkSymbolCodes, or
    /// for codes already in seen, and explanations are appended in match order.
    /// </summary>
    private static void AppendCertificateTrustSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        // Null, empty or whitespace-only evidence returns before the regex runs, so neither
        // explanations nor seen is touched.
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // The lookbehind and lookahead require the token to stand alone. In "Error
        // CERT_E_EXPIRED." the match is CERT_E_EXPIRED without the period, while XCERT_E_EXPIRED
        // yields no match because every possible start is preceded by a letter. IgnoreCase also
        // lets the [A-Z0-9_] class accept lowercase letters, so a lowercase spelling of the whole
        // token matches too.
        foreach (Match match in Regex.Matches(
                     evidenceText,
                     @"(?<![A-Za-z0-9_])(?:CERT_E|TRUST_E|TRUST_S)_[A-Z0-9_]+(?![A-Za-z0-9_])",
                     RegexOptions.IgnoreCase))
        {
            // Matching ignores case, so the token is normalized here; the lookup map already
            // ignores case, but this uppercase form is what appears in the explanation title.
            var symbol = match.Value.ToUpperInvariant();
            // The short-circuit order matters: an unknown symbol is skipped before seen is
            // touched, and a code already claimed, possibly by another family's Append sharing the
            // same set, is skipped before any info is built. X8 renders the code as eight
            // uppercase hex digits with leading zeros, so a code of 0x41 becomes the key
            // "code:00000041". If the map knows the symbol but TryCreate then fails, the code
            // stays in seen.
            if (!CertificateTrustSdkSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add($"code:{code:X8}") ||
                !TryCreateCertificateTrustSdkInfo(code, out var info))
            {
                continue;
            }

            // The title pairs the matched symbol with its hex code. Each correlation item becomes
            // a "Look for …." sentence, and the next checks are joined with single spaces, so each
            // list collapses into one line of text.
            explanations.Add(new DiagnosticExplanation(
                $"{symbol} (0x{code:X8})",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                $"Correlation clues: {string.Join(" ", info.Correlations.Select(static value => $"Look for {value}."))}",
                $"Next checks: {string.Join(" ", info.NextChecks)}"));
        }
    }

    /// <summary>
    /// Succeeds only when code is a key of CertificateTrustSdkResults. The table's symbol and
    /// message are embedded in the meaning text, while the four correlation clues and three next
    /// checks are the same for every code in this family.
    /// </summary>
    private static bool TryCreateCertificateTrustSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (CertificateTrustSdkResults.TryGetValue(code, out var result))
        {
            // Bit 31 of an HRESULT is its severity bit. 0x80000001 has it set and is treated as a
            // failure, while 0x00000001 is treated as a status; the choice changes both the short
            // title and the root-cause guidance below.
            var failure = (code & 0x80000000) != 0;
            info = new DiagnosticCodeInfo(
                $"0x{code:X8}",
                failure
                    ? $"Certificate or trust result {result.Symbol}"
                    : $"Certificate or trust status {result.Symbol}",
                $"Windows reported the official certificate/trust result {result.Symbol}: {result.Message}",
                failure
                    ? "Use this with the file, package, certificate chain, timestamp, trust provider, signature policy, and CAPI2/Schannel details. The code alone does not prove whether the endpoint, package, local clock, proxy, or certificate store is the owner."
                    : "This is a certificate/trust status result, not automatically a failure. Use the trust action and subject being verified to decide whether it is expected.",
                new[]
                {
                    "file, package, catalog, driver, certificate, or HTTPS endpoint being verified",
                    "CAPI2, Schannel, Windows Update, AppXDeployment, or driver-install events",
                    "certificate chain, timestamp, revocation, trust provider, and signature policy details",
                    "system date/time, proxy/TLS inspection, root/intermediate certificate state"
                },
                new[]
                {
                    "Identify the exact subject being verified: file, catalog, package, driver, certificate, or server.",
                    "Check nearby CAPI2/Schannel/update/installer events for chain and policy details.",
                    "Verify system time, certificate chain trust, revocation reachability, and whether the package or endpoint is expected."
                });
            return true;
        }

        // On a miss the out value is null, so callers must check the return value before reading
        // info.
        info = null;
        return false;
    }

    /// <summary>
    /// Lazy defers building the reverse map until the first lookup; with the default thread-safety
    /// mode of Lazy&lt;T&gt;, concurrent first readers share a single build.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> ComActivationSymbolCodesLazy = new(BuildComActivationSymbolCodes);
    private static IReadOnlyDictionary<string, uint> ComActivationSymbolCodes =>
        ComActivationSymbolCodesLazy.Value;

    /// <summary>
    /// Inverts ComActivationErrorSymbols, whose keys are codes and whose values are symbol names,
    /// into a symbol-to-code map that ignores case.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildComActivationSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in ComActivationErrorSymbols)
        {
            // Indexer assignment instead of Add means a repeated symbol does not throw. If codes
            // 0x1 and 0x2 both carry the same symbol, or spellings that differ only in case, the
            // key maps to whichever pair is enumerated last.
            result[pair.Value] = pair.Key;
        }

        return result;
    }

    /// <summary>
    /// Same loop as the certificate scan, limited to the CLASS_E, REGDB_E and CO_E prefixes. Every
    /// code the reverse map returns is a key of ComActivationErrorSymbols, so
    /// TryCreateComActivationHResultInfo succeeds for any symbol that resolves here.
    /// </summary>
    private static void AppendComActivationSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // The trailing _[A-Z0-9_]+ needs at least one character after the prefix underscore, so a
        // bare "CO_E_" is not matched.
        foreach (Match match in Regex.Matches(
                     evidenceText,
                     @"(?<![A-Za-z0-9_])(?:CLASS_E|REGDB_E|CO_E)_[A-Z0-9_]+(?![A-Za-z0-9_])",
                     RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (!ComActivationSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add($"code:{code:X8}") ||
                !TryCreateComActivationHResultInfo(code, out var info))
            {
                continue;
            }

            explanations.Add(new DiagnosticExplanation(
                $"{symbol} (0x{code:X8})",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                $"Correlation clues: {string.Join(" ", info.Correlations.Select(static value => $"Look for {value}."))}",
                $"Next checks: {string.Join(" ", info.NextChecks)}"));
        }
    }

    /// <summary>
    /// Activation entries carry only a symbol, with no message, so the meaning text names the
    /// symbol alone. Severity is not inspected here, and the title always calls the code an error.
    /// </summary>
    private static bool TryCreateComActivationHResultInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (ComActivationErrorSymbols.TryGetValue(code, out var symbol))
        {
            info = new DiagnosticCodeInfo(
                $"0x{code:X8}",
                $"COM activation/registration error {symbol}",
                $"Windows reported the official COM activation or registration HRESULT {symbol}.",
                "This points to COM class registration, activation, RunAs identity, server startup, package registration, security, or catalog state. Use the caller, CLSID, AppID, ProgID, server executable, package, service, and nearby DistributedCOM events to identify the owner.",
                new[]
                {
                    "DistributedCOM event with CLSID, AppID, or server path",
                    "caller process and COM server process",
                    "ProgID, package, service, or executable owner",
                    "recent app install, uninstall, repair, update, or policy change"
                },
                new[]
                {
                    "Identify the CLSID/AppID/ProgID or server executable named near the HRESULT.",
                    "Repair or reinstall the owning app, package, service, or Windows feature.",
                    "Change DCOM permissions or registry entries only after the owner and exact activation failure are known."
                });
            return true;
        }

        info = null;
        return false;
    }

    /// <summary>
    /// Built on first read of ComAdminSdkSymbolCodes, like the other lazy maps in this file.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> ComAdminSdkSymbolCodesLazy = new(BuildComAdminSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> ComAdminSdkSymbolCodes =>
        ComAdminSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Reverse map for COM+ administration results, keyed by each entry's Symbol; a duplicated
    /// symbol resolves to the code enumerated last.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildComAdminSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in ComAdminSdkResults)
        {
            result[pair.Value.Symbol] = pair.Key;
        }

        return result;
    }

    /// <summary>
    /// Matches only the COMADMIN_E_ prefix. Resolved codes come from ComAdminSdkResults itself, so
    /// the TryCreate step finds an entry for each of them.
    /// </summary>
    private static void AppendComAdminSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Unlike the other scans, this pattern has one literal prefix and no alternation group.
        foreach (Match match in Regex.Matches(
                     evidenceText,
                     @"(?<![A-Za-z0-9_])COMADMIN_E_[A-Z0-9_]+(?![A-Za-z0-9_])",
                     RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (!ComAdminSdkSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add($"code:{code:X8}") ||
                !TryCreateComAdminSdkInfo(code, out var info))
            {
                continue;
            }

            explanations.Add(new DiagnosticExplanation(
                $"{symbol} (0x{code:X8})",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                $"Correlation clues: {string.Join(" ", info.Correlations.Select(static value => $"Look for {value}."))}",
                $"Next checks: {string.Join(" ", info.NextChecks)}"));
        }
    }

    /// <summary>
    /// Admin guidance is the same for every code apart from the symbol and message. There is no
    /// severity check, so every entry is titled as an administration result.
    /// </summary>
    private static bool TryCreateComAdminSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (ComAdminSdkResults.TryGetValue(code, out var result))
        {
            info = new DiagnosticCodeInfo(
                $"0x{code:X8}",
                $"COM+ administration result {result.Symbol}",
                $"Windows reported the official COM+ administration/catalog result {result.Symbol}: {result.Message}",
                "Use this with the COM+ application, component, catalog collection, role, partition, component DLL, type library, registry entry, identity, service application, or export/import operation named near the error. The code alone does not prove which object or package caused the failure.",
                new[]
                {
                    "COM+ catalog, Component Services, application, component, role, partition, or identity named nearby",
                    "component DLL, TypeLib, registrar, CLSID, ProgID, AppID, registry, file path, or application file evidence",
                    "bitness, system application, service application, proxy/export/import, partition, or access-denied clues"
                },
                new[]
                {
                    "Identify the COM+ application/component/catalog object and operation that returned the code.",
                    "Check Component Services, COM+ catalog, System/Application events, and any installer or registrar log at the same timestamp.",
                    "Verify DLL/type-library availability, bitness, registry entries, identity/password, roles, partitions, access rights, and service/application state only where the message points there."
                });
            return true;
        }

        info = null;
        return false;
    }

    private static readonly Lazy<IReadOnlyDictionary<string, uint>> ComAutomationSdkSymbolCodesLazy = new(BuildComAutomationSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> ComAutomationSdkSymbolCodes =>
        ComAutomationSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Symbol-to-code map for the DISP_E and TYPE_E family, built the same way from
    /// ComAutomationSdkResults.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildComAutomationSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in ComAutomationSdkResults)
        {
            result[pair.Value.Symbol] = pair.Key;
        }

        return result;
    }

    /// <summary>
    /// Automation scan: only DISP_E_ and TYPE_E_ tokens are considered, and each resolved code
    /// yields at most one explanation through the shared seen set.
    /// </summary>
    private static void AppendComAutomationSdkSymbolExplanations(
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
                     @"(?<![A-Za-z0-9_])(?:DISP_E|TYPE_E)_[A-Z0-9_]+(?![A-Za-z0-9_])",
                     RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (!ComAutomationSdkSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add($"code:{code:X8}") ||
                !TryCreateComAutomationSdkInfo(code, out var info))
            {
                continue;
            }

            explanations.Add(new DiagnosticExplanation(
                $"{symbol} (0x{code:X8})",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                $"Correlation clues: {string.Join(" ", info.Correlations.Select(static value => $"Look for {value}."))}",
                $"Next checks: {string.Join(" ", info.NextChecks)}"));
        }
    }

    /// <summary>
    /// Automation guidance is fixed apart from the symbol and message; it steers toward the calling
    /// client, member and type library rather than a general Windows repair.
    /// </summary>
    private static bool TryCreateComAutomationSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (ComAutomationSdkResults.TryGetValue(code, out var result))
        {
            info = new DiagnosticCodeInfo(
                $"0x{code:X8}",
                $"COM Automation result {result.Symbol}",
                $"Windows reported the official COM Automation or type-library result {result.Symbol}: {result.Message}",
                "This points to the automated object, method, property, parameter list, type library, language/locale, registry entry, or DLL involved. Use the caller and surrounding operation before treating it as a generic Windows failure.",
                new[]
                {
                    "calling script, add-in, installer custom action, Office app, or COM client",
                    "method, property, parameter, index, or type-library name",
                    "DLL/type library path and registration state",
                    "locale/language setting, argument count, or argument type"
                },
                new[]
                {
                    "Identify the automated object, method/property, and parameter list involved.",
                    "Check whether the type library or COM component is registered for the app architecture.",
                    "Repair the owning app/add-in/script/component only after matching the same caller and operation."
                });
            return true;
        }

        info = null;
        return false;
    }

    private static readonly Lazy<IReadOnlyDictionary<string, uint>> ComClientSdkSymbolCodesLazy = new(BuildComClientSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> ComClientSdkSymbolCodes =>
        ComClientSdkSymbolCodesLazy.Value;

    /// <summary>
    /// ComClientSdkResults spans many OLE-related prefixes, and all of their symbols become
    /// case-insensitive keys in one map.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildComClientSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in ComClientSdkResults)
        {
            result[pair.Value.Symbol] = pair.Key;
        }

        return result;
    }

    private static void AppendComClientSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Alternatives written as OLE_[ES] accept both the E and S forms of a prefix, so OLE_E_X
        // and OLE_S_X both match but OLE_X_Y does not. DV_E, CAT_E, CS_E and CLIPBRD_E are
        // accepted only in their E form. A token that fits a prefix but is absent from the map is
        // skipped without output.
        foreach (Match match in Regex.Matches(
                     evidenceText,
                     @"(?<![A-Za-z0-9_])(?:OLE_[ES]|DV_E|DRAGDROP_[ES]|DATA_S|VIEW_[ES]|CAT_E|CS_E|CACHE_[ES]|OLEOBJ_[ES]|INPLACE_[ES]|CONVERT10_[ES]|CLIPBRD_E|MK_[ES]|EVENT_[ES])_[A-Z0-9_]+(?![A-Za-z0-9_])",
                     RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (!ComClientSdkSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add($"code:{code:X8}") ||
                !TryCreateComClientSdkInfo(code, out var info))
            {
                continue;
            }

            explanations.Add(new DiagnosticExplanation(
                $"{symbol} (0x{code:X8})",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                $"Correlation clues: {string.Join(" ", info.Correlations.Select(static value => $"Look for {value}."))}",
                $"Next checks: {string.Join(" ", info.NextChecks)}"));
        }
    }

    /// <summary>
    /// Unlike the fixed-text families, the client family hands the title wording, root-cause hint,
    /// correlations and next checks to the prefix-based helpers below. It passes the table's symbol
    /// rather than the matched token.
    /// </summary>
    private static bool TryCreateComClientSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (ComClientSdkResults.TryGetValue(code, out var result))
        {
            // Severity changes only the title and the generic COM/OLE hint; the correlation and
            // next-check helpers ignore it.
            var isFailure = (code & 0x80000000) != 0;
            var family = BuildComClientSdkFamily(result.Symbol);
            // For a CS_E_ symbol with bit 31 set, the title reads "COM class-store result"
            // followed by the symbol. An OLE_S_ symbol with the bit clear reads "COM/OLE result
            // status" followed by the symbol.
            info = new DiagnosticCodeInfo(
                $"0x{code:X8}",
                isFailure
                    ? $"{family} {result.Symbol}"
                    : $"{family} status {result.Symbol}",
                $"Windows reported the official {family} HRESULT {result.Symbol}: {result.Message}.",
                BuildComClientSdkRootCauseHint(result.Symbol, isFailure),
                BuildComClientSdkCorrelations(result.Symbol),
                BuildComClientSdkNextChecks(result.Symbol));
            return true;
        }

        info = null;
        return false;
    }

    /// <summary>
    /// The prefix tests run in order and ignore case; every prefix the scan accepts other than
    /// CAT_E_ and CS_E_ falls back to the generic COM/OLE family.
    /// </summary>
    private static string BuildComClientSdkFamily(string symbol)
    {
        if (symbol.StartsWith("CAT_E_", StringComparison.OrdinalIgnoreCase))
        {
            return "COM component-category result";
        }

        if (symbol.StartsWith("CS_E_", StringComparison.OrdinalIgnoreCase))
        {
            return "COM class-store result";
        }

        return "COM/OLE result";
    }

    /// <summary>
    /// The category and class-store checks come before the severity check, so those two families
    /// keep their specific hint whatever bit 31 says. Only the generic COM/OLE symbols switch
    /// between the status and failure texts.
    /// </summary>
    private static string BuildComClientSdkRootCauseHint(string symbol, bool isFailure)
    {
        if (symbol.StartsWith("CAT_E_", StringComparison.OrdinalIgnoreCase))
        {
            return "This points to COM component-category registration or lookup evidence. Use the CATID, component category manager caller, registered component, and nearby COM or installer events before choosing a repair.";
        }

        if (symbol.StartsWith("CS_E_", StringComparison.OrdinalIgnoreCase))
        {
            return "This points to COM class-store software-installation data in Active Directory. Use the domain, package, CLSID, class-store path, schema, network, and policy evidence before treating it as a local app failure.";
        }

        if (!isFailure)
        {
            return "This is a COM/OLE status result, not automatically a failure. Use the caller and surrounding operation to decide whether the status is expected.";
        }

        return "This points to the COM/OLE object, clipboard or drag/drop operation, moniker binding path, embedded object, cache/view state, or COM event subscription involved. Use the caller and surrounding operation to identify the owner before treating it as a general Windows failure.";
    }

    /// <summary>
    /// Uses the same CAT_E_/CS_E_/other split as the family name and returns a new array on each
    /// call. The three helpers stay consistent only if their prefix tests are changed together.
    /// </summary>
    private static string[] BuildComClientSdkCorrelations(string symbol)
    {
        if (symbol.StartsWith("CAT_E_", StringComparison.OrdinalIgnoreCase))
        {
            return new[]
            {
                "CATID, component category, Component Categories Manager, COM class, or registered component named nearby",
                "installer, COM registration, registry, or application events at the same timestamp",
                "recent app install, uninstall, repair, registration, or COM component update"
            };
        }

        if (symbol.StartsWith("CS_E_", StringComparison.OrdinalIgnoreCase))
        {
            return new[]
            {
                "Active Directory software installation data, class store, package, CLSID, path, schema, domain, or policy text near the code",
                "domain connectivity, Group Policy, installer, directory-service, network, or COM events at the same timestamp",
                "recent domain policy, package deployment, directory schema, network, or software installation changes"
            };
        }

        // Generic fallback used for every OLE, clipboard, drag/drop, moniker, cache, view and
        // event prefix.
        return new[]
        {
            "calling app or service",
            "document, embedded object, clipboard, drag/drop, moniker, or event subscription named nearby",
            "window handle, file path, class ID, interface, or server process",
            "nearby COM, application, installer, or shell events at the same timestamp"
        };
    }

    /// <summary>
    /// Next checks follow the same three-way prefix split, and every branch returns three steps.
    /// </summary>
    private static string[] BuildComClientSdkNextChecks(string symbol)
    {
        if (symbol.StartsWith("CAT_E_", StringComparison.OrdinalIgnoreCase))
        {
            return new[]
            {
                "Identify the CATID or component category named by the caller or event.",
                "Check whether the owning component was recently installed, removed, repaired, or re-registered.",
                "Repair the owning component registration only after matching the category and caller."
            };
        }

        if (symbol.StartsWith("CS_E_", StringComparison.OrdinalIgnoreCase))
        {
            return new[]
            {
                "Identify the domain, package, CLSID, class-store path, or schema text named near the HRESULT.",
                "Check domain connectivity, Group Policy, directory-service, and software-installation events at the same timestamp.",
                "Repair class-store or package deployment data only after confirming the named Active Directory source."
            };
        }

        return new[]
        {
            "Identify the app, object, file path, or event subscription involved.",
            "Check whether the same result repeats with the same caller and timestamp.",
            "Repair or update the owning app/component only after matching the source text to the same operation."
        };
    }

    private static readonly Lazy<IReadOnlyDictionary<string, uint>> ComPlusTransactionSdkSymbolCodesLazy = new(BuildComPlusTransactionSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> ComPlusTransactionSdkSymbolCodes =>
        ComPlusTransactionSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Reverse map for the XACT_E, XACT_S and CONTEXT_E symbols in ComPlusTransactionSdkResults,
    /// keyed by Symbol with the last duplicate winning.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildComPlusTransactionSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in ComPlusTransactionSdkResults)
        {
            result[pair.Value.Symbol] = pair.Key;
        }

        return result;
    }

    /// <summary>
    /// Transaction scan; both MSDTC and COM+ context symbols flow through the single
    /// TryCreateComPlusTransactionSdkInfo method.
    /// </summary>
    private static void AppendComPlusTransactionSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // XACT_[ES] covers both transaction error and status symbols, while CONTEXT_E has only the
        // error form.
        foreach (Match match in Regex.Matches(
                     evidenceText,
                     @"(?<![A-Za-z0-9_])(?:XACT_[ES]|CONTEXT_E)_[A-Z0-9_]+(?![A-Za-z0-9_])",
                     RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (!ComPlusTransactionSdkSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add($"code:{code:X8}") ||
                !TryCreateComPlusTransactionSdkInfo(code, out var info))
            {
                continue;
            }

            explanations.Add(new DiagnosticExplanation(
                $"{symbol} (0x{code:X8})",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                $"Correlation clues: {string.Join(" ", info.Correlations.Select(static value => $"Look for {value}."))}",
                $"Next checks: {string.Join(" ", info.NextChecks)}"));
        }
    }

    /// <summary>
    /// Combines two independent choices: the family label from the symbol prefix and the severity
    /// from bit 31.
    /// </summary>
    private static bool TryCreateComPlusTransactionSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (ComPlusTransactionSdkResults.TryGetValue(code, out var result))
        {
            var failure = (code & 0x80000000) != 0;
            // Any symbol that does not start with CONTEXT_E_ is labeled as MSDTC. An XACT_S_ code
            // with bit 31 clear reads "MSDTC transaction status" plus the symbol, while a
            // CONTEXT_E_ failure reads "COM+ context result" plus the symbol.
            var family = result.Symbol.StartsWith("CONTEXT_E_", StringComparison.OrdinalIgnoreCase)
                ? "COM+ context"
                : "MSDTC transaction";
            // The correlation and next-check lists are the same for both families and both
            // severities; only the title and root-cause text vary.
            info = new DiagnosticCodeInfo(
                $"0x{code:X8}",
                failure
                    ? $"{family} result {result.Symbol}"
                    : $"{family} status {result.Symbol}",
                $"Windows reported the official {family} result {result.Symbol}: {result.Message}.",
                failure
                    ? "Use this with the transaction owner, resource manager, COM+ component, Distributed Transaction Coordinator service, and network context. The code alone does not prove which database, queue, service, or remote machine caused the failure."
                    : $"This is a {family} status result, not automatically a failure. Use the caller and operation to decide whether the status is expected.",
                new[]
                {
                    "MSDTC or Distributed Transaction Coordinator events",
                    "COM+ application/component, transaction owner, or resource manager",
                    "database, message queue, file/resource manager, or remote transaction partner",
                    "firewall, RPC, NetBIOS/DNS, or network transaction configuration"
                },
                new[]
                {
                    "Identify the transaction owner, COM+ component, and enlisted resource manager.",
                    "Check MSDTC/COM+ and System/Application events at the same timestamp.",
                    "For network transaction errors, verify MSDTC service state, firewall/RPC reachability, name resolution, and network transaction settings."
                });
            return true;
        }

        info = null;
        return false;
    }

    private static readonly Lazy<IReadOnlyDictionary<string, uint>> ComRpcSymbolCodesLazy = new(BuildComRpcSymbolCodes);
    private static IReadOnlyDictionary<string, uint> ComRpcSymbolCodes =>
        ComRpcSymbolCodesLazy.Value;

    /// <summary>
    /// ComRpcErrorSymbols maps codes to bare symbol strings, so the value itself becomes the key
    /// here. The result-table maps instead read .Symbol from each entry.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildComRpcSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in ComRpcErrorSymbols)
        {
            result[pair.Value] = pair.Key;
        }

        return result;
    }

    /// <summary>
    /// RPC scan, limited to RPC_E_ tokens. Each resolved code is a key of ComRpcErrorSymbols, so
    /// the TryCreate step succeeds whenever the lookup does.
    /// </summary>
    private static void AppendComRpcSymbolExplanations(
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
                     @"(?<![A-Za-z0-9_])RPC_E_[A-Z0-9_]+(?![A-Za-z0-9_])",
                     RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (!ComRpcSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add($"code:{code:X8}") ||
                !TryCreateComRpcHResultInfo(code, out var info))
            {
                continue;
            }

            explanations.Add(new DiagnosticExplanation(
                $"{symbol} (0x{code:X8})",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                $"Correlation clues: {string.Join(" ", info.Correlations.Select(static value => $"Look for {value}."))}",
                $"Next checks: {string.Join(" ", info.NextChecks)}"));
        }
    }

    /// <summary>
    /// RPC entries have no message, and their guidance is fixed. Severity is not checked, so every
    /// entry is titled as an error.
    /// </summary>
    private static bool TryCreateComRpcHResultInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (ComRpcErrorSymbols.TryGetValue(code, out var symbol))
        {
            info = new DiagnosticCodeInfo(
                $"0x{code:X8}",
                $"COM/RPC error {symbol}",
                $"Windows reported the official COM/RPC HRESULT {symbol}.",
                "This points to a COM automation, marshaling, threading, security, message-filter, or RPC communication path. Use the caller, COM server, CLSID, AppID, interface, process, and nearby DCOM/RPC events to identify the real owner.",
                new[]
                {
                    "COMException or RPC exception text",
                    "caller process and server process",
                    "CLSID, AppID, interface, or automation target",
                    "DCOM, RPC, service, firewall, or remote-management events"
                },
                new[]
                {
                    "Identify the caller and COM/RPC server named near the HRESULT.",
                    "Check whether the server process is running, busy, crashing, blocked by permissions, or remote.",
                    "Use the specific symbol plus nearby events before repairing COM, DCOM, WMI, or services globally."
                });
            return true;
        }

        info = null;
        return false;
    }

    /// <summary>
    /// Deferred like the other maps; nothing is built until ComRuntimeSdkSymbolCodes is first read.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> ComRuntimeSdkSymbolCodesLazy = new(BuildComRuntimeSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> ComRuntimeSdkSymbolCodes =>
        ComRuntimeSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Inverts ComRuntimeSdkResults the same way as the other result-table maps: keyed by Symbol,
    /// ignoring case, with the last duplicate winning.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildComRuntimeSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in ComRuntimeSdkResults)
        {
            result[pair.Value.Symbol] = pair.Key;
        }

        return result;
    }
}
