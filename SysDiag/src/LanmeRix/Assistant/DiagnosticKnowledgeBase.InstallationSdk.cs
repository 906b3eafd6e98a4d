/*
 * Turns Windows SDK result symbols and labelled decimal status numbers found in free evidence text
 * into structured diagnostic explanations for several result families: resource management
 * (MRM/PRI), SSPI security packages, SetupAPI device installation, side-by-side activation and
 * Windows Store licensing. Each family pairs a lazily built, case-insensitive symbol-to-code map
 * (the reverse of a code-keyed table) with an Append method that scans text by regex and a
 * TryCreate method that builds a DiagnosticCodeInfo for one code. Some families also have an
 * HRESULT variant that unwraps 0x8007xxxx values to the raw code. All Append methods share the
 * caller's seen set, whose keys stop one code from being explained twice.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
        /// <summary>
        /// Scans the text for resource-manager symbols and appends one explanation per distinct
        /// code. The label shows the code in decimal. The seen set is shared with the other Append
        /// methods, so its state decides what is still new.
        /// </summary>
        private static void AppendResourceManagerSdkSymbolExplanations(
            string evidenceText,
            ICollection<DiagnosticExplanation> explanations,
            ISet<string> seen)
        {
            // Null, empty or whitespace-only text yields nothing and leaves both collections
            // untouched.
            if (string.IsNullOrWhiteSpace(evidenceText))
            {
                return;
            }

            // The lookarounds act as word boundaries in which underscore counts as a word
            // character, so a symbol embedded in a longer identifier is not matched. Only
            // ERROR_RESOURCE_ENUM_USER_STOP and the ERROR_MRM_ and ERROR_PRI_ prefixes qualify.
            var matches = Regex.Matches(
                evidenceText,
                @"(?<![A-Za-z0-9_])ERROR_(?:RESOURCE_ENUM_USER_STOP|MRM_[A-Z0-9_]+|PRI_[A-Z0-9_]+)(?![A-Za-z0-9_])",
                RegexOptions.IgnoreCase);

            foreach (Match match in matches)
            {
                // The match may be in any case, because the pattern ignores case. Upper-casing
                // gives a canonical form for the label, even though the lookup map itself already
                // ignores case.
                var symbol = match.Value.ToUpperInvariant();
                // A matched name that is not in the table is skipped silently, so the regex only
                // narrows the candidates and the table decides what is reported.
                if (!ResourceManagerSdkSymbolCodes.TryGetValue(symbol, out var code))
                {
                    continue;
                }

                // Info is built before any seen key is written, so a code that cannot be described
                // does not block a later representation of it.
                if (!TryCreateResourceManagerSdkInfo(code, out var info))
                {
                    continue;
                }

                // Both keys use eight-digit uppercase hex, so the same number reached by another
                // path produces an identical key. The HRESULT key uses the wrapped form that
                // ResourceManagerSdkHResultCode computes.
                var rawKey = $"code:{code:X8}";
                var hResultKey = $"code:{ResourceManagerSdkHResultCode(code):X8}";
                // Skips the code if its HRESULT form was already recorded, or if the raw form was
                // already recorded; otherwise the Add call records the raw key as a side effect of
                // the test.
                if (seen.Contains(hResultKey) || !seen.Add(rawKey))
                {
                    continue;
                }

                // The wrapped key is also recorded, so a later scan that finds the 0x8007xxxx form
                // of this code treats it as already explained.
                seen.Add(hResultKey);
                // Correlation entries each become a "Look for … ." sentence, and next checks are
                // joined by single spaces, giving two single-line paragraphs.
                explanations.Add(new DiagnosticExplanation(
                    $"{symbol} ({code.ToString(CultureInfo.InvariantCulture)})",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => $"Look for {value}.")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }

        /// <summary>
        /// Builds the generic resource-manager description for a raw code. It succeeds only when
        /// ResourceManagerSdkSymbols has the code; the family phrase is derived from the symbol
        /// text.
        /// </summary>
        private static bool TryCreateResourceManagerSdkInfo(
            uint code,
            out DiagnosticCodeInfo info)
        {
            // Every other field is fixed text, so codes differ only in the code number, the symbol
            // and the family phrase.
            if (ResourceManagerSdkSymbols.TryGetValue(code, out var symbol))
            {
                var family = BuildResourceManagerSdkFamily(symbol);
                info = new DiagnosticCodeInfo(
                    $"Windows resource error {code.ToString(CultureInfo.InvariantCulture)}",
                    symbol,
                    $"Windows reported the official resource management error {code.ToString(CultureInfo.InvariantCulture)}, {symbol}. This belongs to the {family}.",
                    "This identifies the Windows resource/PRI result symbol, not the root cause by itself. Use the app package, PRI file, resource map, qualifier, language/default resource, merge operation, file path, and timestamp evidence before deciding what resource file or package is missing or invalid.",
                    new[]
                    {
                        "PRI file, resource map, named resource, qualifier, language, package family, main package, resource package, or merge operation near the code",
                        "app install, package deployment, Windows resource loader, language/resource selection, or servicing events at the same timestamp",
                        "recent app update, resource package update, language change, PRI merge, file move, package staging, or Windows Update activity"
                    },
                    new[]
                    {
                        "Confirm which app package, PRI file, resource map, qualifier, or merge operation produced the code.",
                        "Compare the timestamp with Event logs, app install or package deployment records, Windows Update, and language/resource settings.",
                        "Repair or reinstall only the app package, resource package, PRI file, or language resource named by nearby evidence."
                    });
                return true;
            }

            // On failure the out value is null despite the non-nullable type, so callers must
            // check the return value before using info.
            info = null!;
            return false;
        }

        /// <summary>
        /// Accepts the HRESULT_FROM_WIN32 form of a resource code and reuses the raw-code
        /// description, adding wrapper wording.
        /// </summary>
        private static bool TryCreateResourceManagerSdkHResultInfo(
            uint code,
            out DiagnosticCodeInfo info)
        {
            // Only values from 0x80070000 to 0x8007FFFF inclusive qualify, meaning the severity
            // bit set and facility 7 with a 16-bit code in the low word.
            if (code < 0x80070000u || code > 0x8007FFFFu)
            {
                info = null!;
                return false;
            }

            // Masking keeps the low 16 bits, for example 0x80071234 & 0xFFFF = 0x1234, which is
            // then looked up as a raw code.
            if (!TryCreateResourceManagerSdkInfo(code & 0xFFFFu, out var resourceInfo))
            {
                info = null!;
                return false;
            }

            // The with expression copies the record and overrides three members. Correlations and
            // next checks carry over from the raw-code description unchanged.
            info = resourceInfo with
            {
                DisplayCode = $"0x{code:X8}",
                PlainMeaning = resourceInfo.PlainMeaning
                    + " Windows reported it here as the HRESULT_FROM_WIN32 wrapper 0x"
                    + $"{code:X8}.",
                RootCauseHint = resourceInfo.RootCauseHint
                    + " The wrapper changes representation only; it does not add a separate cause."
            };
            return true;
        }

        /// <summary>
        /// Picks a family phrase by substring tests in fixed order. The first test that matches
        /// wins, so the order sets precedence.
        /// </summary>
        private static string BuildResourceManagerSdkFamily(string symbol)
        {
            // A symbol with the ERROR_PRI_ prefix always gets the PRI merge range, even if it also
            // contains words tested below.
            if (symbol.StartsWith("ERROR_PRI_", StringComparison.OrdinalIgnoreCase))
            {
                return "PRI merge and package resource result range";
            }

            // Selection words are tested before PACKAGE, so a symbol containing both QUALIFIER and
            // PACKAGE is classed as qualifier and candidate selection.
            if (symbol.Contains("QUALIFIER", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("DEFAULT", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("LANGUAGE", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("CANDIDATE", StringComparison.OrdinalIgnoreCase))
            {
                return "resource qualifier, language, and candidate selection result range";
            }

            if (symbol.Contains("PACKAGE", StringComparison.OrdinalIgnoreCase))
            {
                return "resource package result range";
            }

            // These are plain substring tests, so PRI also matches inside any longer word that
            // contains those letters. For example, ERROR_RESOURCE_ENUM_USER_STOP contains none of
            // the earlier words and lands here through RESOURCE.
            if (symbol.Contains("PRI", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("MAP", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("RESOURCE", StringComparison.OrdinalIgnoreCase))
            {
                return "PRI file, resource map, and named resource result range";
            }

            // Any symbol with none of the keywords falls back to the generic range, so the method
            // never returns null.
            return "Windows resource management result range";
        }

        /// <summary>
        /// The reverse map is built on first access through Lazy, whose default mode runs the
        /// builder once even when several threads ask at the same time.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, uint>> SecurityPackageSdkSymbolCodesLazy = new(BuildSecurityPackageSdkSymbolCodes);
        private static IReadOnlyDictionary<string, uint> SecurityPackageSdkSymbolCodes =>
            SecurityPackageSdkSymbolCodesLazy.Value;

        /// <summary>
        /// Inverts the code-keyed SSPI table into a symbol-to-code map that ignores case. If two
        /// codes share a symbol, the indexer keeps whichever the enumeration yields last.
        /// </summary>
        private static IReadOnlyDictionary<string, uint> BuildSecurityPackageSdkSymbolCodes()
        {
            var symbols = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in SecurityPackageSdkResults)
            {
                // The indexer overwrites rather than throws, so duplicate symbols cannot make the
                // builder fail.
                symbols[pair.Value.Symbol] = pair.Key;
            }

            return symbols;
        }

        /// <summary>
        /// Scans for SEC_E_ and SEC_I_ symbols and appends one explanation per distinct code,
        /// labelled in hex. Unlike the Win32-based families, only one seen key per code is
        /// recorded.
        /// </summary>
        private static void AppendSecurityPackageSdkSymbolExplanations(
            string evidenceText,
            ICollection<DiagnosticExplanation> explanations,
            ISet<string> seen)
        {
            if (string.IsNullOrWhiteSpace(evidenceText))
            {
                return;
            }

            // The character class [EI] restricts matches to the error and informational prefixes.
            // The lookarounds keep a match from starting or ending inside a longer identifier.
            var matches = Regex.Matches(
                evidenceText,
                @"(?<![A-Za-z0-9_])SEC_[EI]_[A-Z0-9_]+(?![A-Za-z0-9_])",
                RegexOptions.IgnoreCase);

            foreach (Match match in matches)
            {
                var symbol = match.Value.ToUpperInvariant();
                // Short-circuit order matters here: the seen key is added before the info is
                // built, so a code seen earlier is dropped without building its description again.
                if (!SecurityPackageSdkSymbolCodes.TryGetValue(symbol, out var code)
                    || !seen.Add($"code:{code:X8}")
                    || !TryCreateSecurityPackageSdkInfo(code, out var info))
                {
                    continue;
                }

                // The code is shown as 0x plus eight hex digits here, matching the DisplayCode
                // that TryCreateSecurityPackageSdkInfo uses.
                explanations.Add(new DiagnosticExplanation(
                    $"{symbol} (0x{code:X8})",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => $"Look for {value}.")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }

        /// <summary>
        /// Builds the SSPI description for a code found in SecurityPackageSdkResults. It includes
        /// the table's message text and wording that depends on the symbol's prefix.
        /// </summary>
        private static bool TryCreateSecurityPackageSdkInfo(
            uint code,
            out DiagnosticCodeInfo info)
        {
            if (SecurityPackageSdkResults.TryGetValue(code, out var result))
            {
                // SEC_I_ symbols are described as a status and all others as an error. The test
                // ignores case, so a lowercase table entry is still classed correctly.
                var isStatus = result.Symbol.StartsWith("SEC_I_", StringComparison.OrdinalIgnoreCase);
                // The guidance text is fixed for every SSPI code; only the display code, symbol,
                // status or error wording, and message vary.
                info = new DiagnosticCodeInfo(
                    $"0x{code:X8}",
                    $"{(isStatus ? "SSPI status" : "SSPI error")} {result.Symbol}",
                    $"Windows reported the official SSPI/security package {(isStatus ? "status" : "error")} {result.Symbol}: {result.Message}",
                    "Use this with the caller, security package, account, certificate, Kerberos, Schannel/TLS, smart-card, or credential context named near the error. The code alone does not prove which identity, certificate, protocol, or endpoint is responsible.",
                    new[]
                    {
                        "Schannel, Kerberos, LSA, CAPI2, certificate, smart-card, authentication, or domain-controller events nearby",
                        "the account, service principal name, target host, certificate chain, TLS protocol, or security package named by the caller",
                        "time skew, trust chain, revocation, credential, delegation, protocol, or channel-binding clues"
                    },
                    new[]
                    {
                        "Identify the process, endpoint, account, security package, and protocol involved.",
                        "Check Schannel/Security/System/Application/CAPI2 events at the same timestamp.",
                        "Verify time, certificate trust, revocation access, credentials, SPN/delegation policy, TLS/protocol compatibility, and domain-controller reachability when those clues are present."
                    });
                return true;
            }

            info = null!;
            return false;
        }

        /// <summary>
        /// Lazily built symbol-to-code map for SetupAPI results. It follows the same inversion and
        /// duplicate rule as the SSPI map.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, uint>> SetupApiSdkSymbolCodesLazy = new(BuildSetupApiSdkSymbolCodes);
        private static IReadOnlyDictionary<string, uint> SetupApiSdkSymbolCodes =>
            SetupApiSdkSymbolCodesLazy.Value;

        /// <summary>
        /// Inverts SetupApiSdkResults by each entry's Symbol. Lookups on the result ignore case.
        /// </summary>
        private static IReadOnlyDictionary<string, uint> BuildSetupApiSdkSymbolCodes()
        {
            var symbols = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in SetupApiSdkResults)
            {
                symbols[pair.Value.Symbol] = pair.Key;
            }

            return symbols;
        }

        /// <summary>
        /// Scans for SPAPI_E_ symbols and appends one explanation per new code, labelled in hex. It
        /// records a single seen key per code, as the SSPI scan does.
        /// </summary>
        private static void AppendSetupApiSdkSymbolExplanations(
            string evidenceText,
            ICollection<DiagnosticExplanation> explanations,
            ISet<string> seen)
        {
            if (string.IsNullOrWhiteSpace(evidenceText))
            {
                return;
            }

            // Only the SPAPI_E_ error prefix is recognised. Any other SetupAPI-style name is
            // ignored by this scan.
            var matches = Regex.Matches(
                evidenceText,
                @"(?<![A-Za-z0-9_])SPAPI_E_[A-Z0-9_]+(?![A-Za-z0-9_])",
                RegexOptions.IgnoreCase);

            foreach (Match match in matches)
            {
                var symbol = match.Value.ToUpperInvariant();
                // A symbol not in the table, or a code already in seen, is skipped. When the
                // symbol is known, the Add runs before the description is built.
                if (!SetupApiSdkSymbolCodes.TryGetValue(symbol, out var code)
                    || !seen.Add($"code:{code:X8}")
                    || !TryCreateSetupApiSdkInfo(code, out var info))
                {
                    continue;
                }

                // The display label pairs the matched upper-case symbol with its eight-digit hex
                // code, for example a code of 0x1234 would show as 0x00001234.
                explanations.Add(new DiagnosticExplanation(
                    $"{symbol} (0x{code:X8})",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => $"Look for {value}.")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }

        /// <summary>
        /// Builds the SetupAPI description from SetupApiSdkResults. The table's message is embedded
        /// in the plain meaning, and the remaining texts are fixed for every code.
        /// </summary>
        private static bool TryCreateSetupApiSdkInfo(
            uint code,
            out DiagnosticCodeInfo info)
        {
            // A code missing from the table yields false and a null info, so callers must test the
            // return value first.
            if (SetupApiSdkResults.TryGetValue(code, out var result))
            {
                info = new DiagnosticCodeInfo(
                    $"0x{code:X8}",
                    $"SetupAPI/device-install result {result.Symbol}",
                    $"Windows reported the official SetupAPI/device-installation result {result.Symbol}: {result.Message}",
                    "Use this with the INF, driver package, device instance, class installer, co-installer, catalog/signature, driver store, policy, or Plug and Play context named near the error. The code alone does not prove which driver package or device is responsible.",
                    new[]
                    {
                        "the device instance ID, hardware ID, driver package, INF name, class, interface, or catalog named nearby",
                        "DeviceSetupManager, UserPnp, Kernel-PnP, CodeIntegrity, setupapi.dev.log, or driver store events at the same time",
                        "signature, catalog, policy, class installer, co-installer, filter driver, Plug and Play service, or driver store clues"
                    },
                    new[]
                    {
                        "Check setupapi.dev.log and Device Manager events for the same device and timestamp.",
                        "Identify the INF, catalog, driver package, and device instance involved before repairing or replacing a driver.",
                        "Verify driver signature/catalog trust, device-install policy, driver-store state, Plug and Play service state, and class/co-installer evidence when the message points there."
                    });
                return true;
            }

            info = null!;
            return false;
        }

        /// <summary>
        /// Lazily built symbol-to-code map for side-by-side symbols. Here the source table maps
        /// codes directly to symbol strings rather than to result records.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, uint>> SideBySideSdkSymbolCodesLazy = new(BuildSideBySideSdkSymbolCodes);
        private static IReadOnlyDictionary<string, uint> SideBySideSdkSymbolCodes =>
            SideBySideSdkSymbolCodesLazy.Value;

        /// <summary>
        /// Inverts SideBySideSdkSymbols. The dictionary value is the symbol itself, so no Symbol
        /// property is read.
        /// </summary>
        private static IReadOnlyDictionary<string, uint> BuildSideBySideSdkSymbolCodes()
        {
            var symbols = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in SideBySideSdkSymbols)
            {
                symbols[pair.Value] = pair.Key;
            }

            return symbols;
        }

        /// <summary>
        /// Wraps a raw Win32 code into its HRESULT_FROM_WIN32 form, for example 0x36B1 becomes
        /// 0x800736B1. The result is only a clean wrapper while the raw code fits in 16 bits.
        /// </summary>
        private static uint SideBySideSdkHResultCode(uint rawCode)
        {
            return 0x80070000u | rawCode;
        }

        /// <summary>
        /// Scans for ERROR_SXS_ symbols and appends one explanation per code. It records both the
        /// raw and the wrapped seen key, as the resource scan does, and labels the code in decimal.
        /// </summary>
        private static void AppendSideBySideSdkSymbolExplanations(
            string evidenceText,
            ICollection<DiagnosticExplanation> explanations,
            ISet<string> seen)
        {
            if (string.IsNullOrWhiteSpace(evidenceText))
            {
                return;
            }

            // Every ERROR_SXS_ name matches the pattern. Whether it is reported depends only on
            // the reverse map.
            var matches = Regex.Matches(
                evidenceText,
                @"(?<![A-Za-z0-9_])ERROR_SXS_[A-Z0-9_]+(?![A-Za-z0-9_])",
                RegexOptions.IgnoreCase);

            foreach (Match match in matches)
            {
                var symbol = match.Value.ToUpperInvariant();
                if (!SideBySideSdkSymbolCodes.TryGetValue(symbol, out var code))
                {
                    continue;
                }

                if (!TryCreateSideBySideSdkInfo(code, out var info))
                {
                    continue;
                }

                // For raw 0x36B1 the keys are code:000036B1 and code:800736B1. If either was
                // recorded earlier, in any form, the symbol is skipped.
                var rawKey = $"code:{code:X8}";
                var hResultKey = $"code:{SideBySideSdkHResultCode(code):X8}";
                if (seen.Contains(hResultKey) || !seen.Add(rawKey))
                {
                    continue;
                }

                seen.Add(hResultKey);
                explanations.Add(new DiagnosticExplanation(
                    $"{symbol} ({code.ToString(CultureInfo.InvariantCulture)})",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => $"Look for {value}.")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }

        /// <summary>
        /// Builds the side-by-side description for a raw code in SideBySideSdkSymbols. The code and
        /// symbol go into the meaning, together with a family phrase derived from the symbol.
        /// </summary>
        private static bool TryCreateSideBySideSdkInfo(
            uint code,
            out DiagnosticCodeInfo info)
        {
            if (SideBySideSdkSymbols.TryGetValue(code, out var symbol))
            {
                // The family depends only on keywords in the symbol text, not on the numeric code.
                var family = BuildSideBySideSdkFamily(symbol);
                info = new DiagnosticCodeInfo(
                    $"Side-by-side error {code.ToString(CultureInfo.InvariantCulture)}",
                    symbol,
                    $"Windows reported the official side-by-side activation-context error {code.ToString(CultureInfo.InvariantCulture)}, {symbol}. This belongs to the {family}.",
                    "This identifies the Windows SxS result symbol, not the root cause by itself. Use the application name, SideBySide event, manifest path, assembly identity, version, public key token, component store state, and timestamp before deciding what runtime or component is missing or damaged.",
                    new[]
                    {
                        "SideBySide event 33, 35, or 59 near the same timestamp",
                        "application manifest, assembly identity, Visual C++ runtime, policy manifest, public key token, version, processor architecture, or component store details",
                        "recent app install, update, runtime install, component cleanup, antivirus quarantine, or Windows servicing activity"
                    },
                    new[]
                    {
                        "Open the matching SideBySide event and read the named assembly, manifest, version, and path.",
                        "If the event says to use sxstrace.exe, capture the trace for the failing app start and compare it with the same timestamp.",
                        "Install, repair, or restore only the runtime, app manifest, or component store item that the SideBySide evidence names."
                    });
                return true;
            }

            info = null!;
            return false;
        }

        /// <summary>
        /// Accepts a 0x8007xxxx value and reuses the raw side-by-side description with wrapper
        /// wording.
        /// </summary>
        private static bool TryCreateSideBySideSdkHResultInfo(
            uint code,
            out DiagnosticCodeInfo info)
        {
            // Values outside the FACILITY_WIN32 failure range are rejected before any lookup.
            if (code < 0x80070000u || code > 0x8007FFFFu)
            {
                info = null!;
                return false;
            }

            // Subtraction binds tighter than &, so the mask is 0xFFFFFFFF - 0x80070000 =
            // 0x7FF8FFFF. Inside the accepted range this clears bit 31 and bits 16 to 18, leaving
            // the low 16 bits, for example 0x800736B1 becomes 0x36B1.
            if (!TryCreateSideBySideSdkInfo(code & uint.MaxValue - 0x80070000u, out var sxsInfo))
            {
                info = null!;
                return false;
            }

            // The wrapped hex value replaces the decimal display code, and the wrapper note is
            // appended to both the meaning and the hint.
            info = sxsInfo with
            {
                DisplayCode = $"0x{code:X8}",
                PlainMeaning = sxsInfo.PlainMeaning
                    + " Windows reported it here as the HRESULT_FROM_WIN32 wrapper 0x"
                    + $"{code:X8}.",
                RootCauseHint = sxsInfo.RootCauseHint
                    + " The wrapper changes representation only; it does not add a separate cause."
            };
            return true;
        }

        /// <summary>
        /// Chooses a side-by-side family phrase by ordered substring tests. The first keyword group
        /// found decides the result.
        /// </summary>
        private static string BuildSideBySideSdkFamily(string symbol)
        {
            // Parsing keywords come first, so a symbol naming both MANIFEST and PARSE is classed
            // as XML and parsing rather than as a manifest symbol.
            if (symbol.Contains("XML_E", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("PARSE", StringComparison.OrdinalIgnoreCase))
            {
                return "SxS manifest XML and parsing result range";
            }

            if (symbol.Contains("MANIFEST", StringComparison.OrdinalIgnoreCase))
            {
                return "SxS manifest result range";
            }

            // Assembly, dependency and version words outrank identity, so a symbol containing
            // ASSEMBLY and IDENTITY lands in this range.
            if (symbol.Contains("DEPENDENCY", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("ASSEMBLY", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("VERSION", StringComparison.OrdinalIgnoreCase))
            {
                return "SxS assembly, dependency, and version result range";
            }

            if (symbol.Contains("IDENTITY", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("PUBLIC_KEY", StringComparison.OrdinalIgnoreCase))
            {
                return "SxS assembly identity result range";
            }

            if (symbol.Contains("DUPLICATE", StringComparison.OrdinalIgnoreCase))
            {
                return "SxS duplicate identity or registration result range";
            }

            if (symbol.Contains("PROTECTION", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("CATALOG", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("HASH", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("COMPONENT_STORE", StringComparison.OrdinalIgnoreCase))
            {
                return "SxS protection, catalog, hash, and component-store result range";
            }

            if (symbol.Contains("ACTIVATION", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("ACTCTX", StringComparison.OrdinalIgnoreCase)
                || symbol.Contains("DEACTIVATION", StringComparison.OrdinalIgnoreCase))
            {
                return "SxS activation-context result range";
            }

            // The fallback makes every symbol produce some phrase, so the method never returns
            // null.
            return "Side-by-side activation-context result range";
        }

        /// <summary>
        /// Finds labelled decimal numbers such as exit codes and adds them to codes as 32-bit
        /// unsigned values with a readable description. Only values with the high bit set are kept.
        /// The text must not be null, because Regex.Matches throws on a null input.
        /// </summary>
        private static void AppendSignedDecimalSystemCodeMatches(
            string evidenceText,
            ICollection<(uint, string)> codes,
            ISet<string> seen)
        {
            // The x option ignores pattern whitespace, which is why the # separator is escaped.
            // The code group takes 6 to 10 digits with an optional minus, and the trailing \b
            // rejects longer digit runs, since backtracking to fewer digits still leaves a digit
            // next.
            var matches = Regex.Matches(
                evidenceText,
                @"(?ix)
                     \b(?<label>
                         exception(?:\s+code)?
                         |fault(?:ing)?\s+code
                         |crash\s+code
                         |ntstatus
                         |status(?:\s+code)?
                         |hresult
                         |result(?:\s+code)?
                         |error(?:\s+code)?
                         |exit(?:ed)?(?:\s+with)?\s+code
                         |return(?:ed)?(?:\s+code)?
                     )
                     \s*(?::|=|\#|\bis\b|\bwas\b|\bwith\b)?\s*
                     (?<code>-?\d{6,10})\b");

            foreach (Match match in matches)
            {
                var rawValue = match.Groups["code"].Value;
                // Only negative numbers or positive ones of at least 2147483648 survive. For
                // example, "exit code -1073741819" parses to 0xC0000005, and "3221225477" gives
                // the same value.
                if (!TryParseSignedOrUnsignedDecimalSystemCode(rawValue, out var code)
                    || code < 0x80000000u)
                {
                    continue;
                }

                // X8 gives eight uppercase hex digits, the same format the other code keys use.
                var hex = code.ToString("X8", CultureInfo.InvariantCulture);
                // A value already found in hex form, under the hex-code: prefix, is skipped, and a
                // repeat decimal occurrence is skipped by the failing Add. Only the signed-decimal
                // key is recorded here.
                if (seen.Contains("hex-code:" + hex) || !seen.Add("signed-decimal-code:" + hex))
                {
                    continue;
                }

                // The description keeps the label as written plus the original digits, for example
                // "0xC0000005 (exit code -1073741819)".
                codes.Add((code, $"0x{hex} ({match.Groups["label"].Value.Trim()} {rawValue})"));
            }
        }

        /// <summary>
        /// Parses a decimal string as either a signed 32-bit or an unsigned 32-bit value and
        /// returns its unsigned bit pattern. Anything outside int.MinValue to uint.MaxValue fails,
        /// and code is then 0.
        /// </summary>
        private static bool TryParseSignedOrUnsignedDecimalSystemCode(string value, out uint code)
        {
            code = 0;
            // Parsing as long means every 10-digit input from the regex fits, and range checks can
            // run afterwards. NumberStyles.Integer allows a leading sign and surrounding
            // whitespace.
            if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
            {
                return false;
            }

            // A negative value is checked against int.MinValue, so -2147483649 fails rather than
            // wrapping to a value that has nothing to do with the input.
            if (parsed < 0)
            {
                if (parsed < int.MinValue)
                {
                    return false;
                }

                // Two's-complement reinterpretation: -1 becomes 0xFFFFFFFF and -2147483648 becomes
                // 0x80000000.
                code = unchecked((uint)(int)parsed);
                return true;
            }

            // Positive values up to 4294967295 pass. Larger ten-digit values such as 9999999999
            // fail.
            if (parsed > uint.MaxValue)
            {
                return false;
            }

            code = (uint)parsed;
            return true;
        }

        /// <summary>
        /// Lazily built symbol-to-code map for Windows Store results. It is inverted from
        /// StoreSdkResults by each entry's Symbol.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, uint>> StoreSdkSymbolCodesLazy = new(BuildStoreSdkSymbolCodes);
        private static IReadOnlyDictionary<string, uint> StoreSdkSymbolCodes =>
            StoreSdkSymbolCodesLazy.Value;

        private static IReadOnlyDictionary<string, uint> BuildStoreSdkSymbolCodes()
        {
            var symbols = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in StoreSdkResults)
            {
                symbols[pair.Value.Symbol] = pair.Key;
            }

            return symbols;
        }

        /// <summary>
        /// Same wrapping as the side-by-side helper. For example, 15861 is 0x3DF5 and wraps to
        /// 0x80073DF5.
        /// </summary>
        private static uint StoreSdkHResultCode(uint rawCode)
        {
            return 0x80070000u | rawCode;
        }

        /// <summary>
        /// True only for raw codes that are keys of StoreSdkResults; wrapped 0x8007xxxx values are
        /// not recognised here.
        /// </summary>
        private static bool IsStoreSdkCode(uint code)
        {
            return StoreSdkResults.ContainsKey(code);
        }

        /// <summary>
        /// Scans for the Store licensing symbols and appends one explanation per code. It records
        /// raw and wrapped seen keys so a later HRESULT form is not explained again.
        /// </summary>
        private static void AppendStoreSdkSymbolExplanations(
            string evidenceText,
            ICollection<DiagnosticExplanation> explanations,
            ISet<string> seen)
        {
            if (string.IsNullOrWhiteSpace(evidenceText))
            {
                return;
            }

            // Only four exact names match: STORE_ERROR_UNLICENSED, STORE_ERROR_UNLICENSED_USER,
            // STORE_ERROR_PENDING_COM_TRANSACTION and STORE_ERROR_LICENSE_REVOKED. The optional
            // _USER suffix covers the first two.
            var matches = Regex.Matches(
                evidenceText,
                @"(?<![A-Za-z0-9_])STORE_ERROR_(?:UNLICENSED(?:_USER)?|PENDING_COM_TRANSACTION|LICENSE_REVOKED)(?![A-Za-z0-9_])",
                RegexOptions.IgnoreCase);

            foreach (Match match in matches)
            {
                var symbol = match.Value.ToUpperInvariant();
                if (!StoreSdkSymbolCodes.TryGetValue(symbol, out var code))
                {
                    continue;
                }

                if (!TryCreateStoreSdkInfo(code, out var info))
                {
                    continue;
                }

                // For raw 15861 the keys are code:00003DF5 and code:80073DF5, the same key shapes
                // the other families use.
                var rawKey = $"code:{code:X8}";
                var hResultKey = $"code:{StoreSdkHResultCode(code):X8}";
                if (seen.Contains(hResultKey) || !seen.Add(rawKey))
                {
                    continue;
                }

                seen.Add(hResultKey);
                explanations.Add(new DiagnosticExplanation(
                    $"{symbol} ({code.ToString(CultureInfo.InvariantCulture)})",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => $"Look for {value}.")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }

        /// <summary>
        /// Builds the Store description from StoreSdkResults. Unlike the other families, the
        /// correlations and next checks are chosen per code by the two switch helpers.
        /// </summary>
        private static bool TryCreateStoreSdkInfo(
            uint code,
            out DiagnosticCodeInfo info)
        {
            if (!StoreSdkResults.TryGetValue(code, out var result))
            {
                info = null!;
                return false;
            }

            // The display code is decimal text, and the table message is embedded after the
            // symbol.
            info = new DiagnosticCodeInfo(
                $"Windows error {code.ToString(CultureInfo.InvariantCulture)}",
                $"Windows Store licensing result {result.Symbol}",
                $"Windows reported the official Windows Store error {code.ToString(CultureInfo.InvariantCulture)}, {result.Symbol}: {result.Message}",
                "This identifies a Windows Store license or commerce-verification result, not a general app crash cause by itself. Use the package identity, signed-in user, device license state, Store transaction state, revocation status, AppXDeployment/Store events, and timestamp evidence before choosing a repair.",
                BuildStoreSdkCorrelations(code),
                BuildStoreSdkNextChecks(code));
            return true;
        }

        /// <summary>
        /// Accepts a 0x8007xxxx value, strips the wrapper and reuses the Store description with
        /// wrapper wording added.
        /// </summary>
        private static bool TryCreateStoreSdkHResultInfo(
            uint code,
            out DiagnosticCodeInfo info)
        {
            if (code < 0x80070000u || code > 0x8007FFFFu)
            {
                info = null!;
                return false;
            }

            // Same precedence as the side-by-side unwrap: the mask evaluates to 0x7FF8FFFF, so
            // 0x80073DF5 reduces to 0x3DF5, which is 15861.
            if (!TryCreateStoreSdkInfo(code & uint.MaxValue - 0x80070000u, out var storeInfo))
            {
                info = null!;
                return false;
            }

            info = storeInfo with
            {
                DisplayCode = $"0x{code:X8}",
                PlainMeaning = storeInfo.PlainMeaning
                    + " Windows reported it here as the HRESULT_FROM_WIN32 wrapper 0x"
                    + $"{code:X8}.",
                RootCauseHint = storeInfo.RootCauseHint
                    + " The wrapper changes representation only; it does not add a separate cause."
            };
            return true;
        }

        /// <summary>
        /// Returns three correlation hints tailored to the Store code. Codes 15862 and 15864 share
        /// one set, and any other code gets the generic set.
        /// </summary>
        private static string[] BuildStoreSdkCorrelations(uint code)
        {
            // The default arm means a code added to StoreSdkResults without its own case still
            // gets hints rather than failing.
            return code switch
            {
                15861 =>
                [
                    "package identity, device license, product license, Store, ClipSVC, license acquisition, or activation text near the code",
                    "AppXDeployment-Server, Store, ClipSVC, application, user profile, account, or licensing events at the same timestamp",
                    "recent app install, license sync, Store update, account change, device transfer, or offline/license-cache activity"
                ],
                15862 or 15864 =>
                [
                    "signed-in user, Microsoft account, work/school account, package identity, license entitlement, revocation, or activation text near the code",
                    "Store, ClipSVC, AppXDeployment-Server, account, profile, or application events at the same timestamp",
                    "recent sign-in change, license revocation, account change, app reinstall, Store update, or profile migration"
                ],
                15863 =>
                [
                    "pending commerce transaction, purchase verification, Store, license acquisition, package identity, or account text near the code",
                    "Store, ClipSVC, network, account, AppXDeployment-Server, or application events at the same timestamp",
                    "recent purchase, Store transaction, network/proxy change, account sign-in, or license sync activity"
                ],
                _ =>
                [
                    "Windows Store, license, commerce, package, user, device, or account text near the code",
                    "Store, ClipSVC, AppXDeployment-Server, account, profile, or application events",
                    "recent Store, account, package, license, or network changes"
                ]
            };
        }

        /// <summary>
        /// Returns three next-check steps per Store code, using the same grouping as
        /// BuildStoreSdkCorrelations so hints and steps stay paired.
        /// </summary>
        private static string[] BuildStoreSdkNextChecks(uint code)
        {
            return code switch
            {
                15861 =>
                [
                    "Identify the app package or product and confirm the event names a device or product license condition.",
                    "Check Store, ClipSVC, AppXDeployment-Server, account, and application events around the same timestamp.",
                    "Refresh Store licensing or reinstall only for the package/product named by the evidence."
                ],
                15862 or 15864 =>
                [
                    "Identify the authenticated user, package/product, and license or revocation text in the event.",
                    "Confirm the user is signed in with the account that owns or is assigned the license.",
                    "Repair account/license state for the named user and package instead of treating this as a generic package corruption."
                ],
                15863 =>
                [
                    "Identify the package/product and transaction or license-verification text in the event.",
                    "Check Store, ClipSVC, account, and network/proxy events around the same timestamp.",
                    "Retry after the Store transaction state is verified; repair only if the same package remains pending."
                ],
                _ =>
                [
                    "Open the matching event and identify the package, product, user, device, or transaction context.",
                    "Compare Store, ClipSVC, AppXDeployment-Server, account, network, and application events at the same timestamp.",
                    "Apply licensing or account repair only to the package/product/user named by evidence."
                ]
            };
        }

        /// <summary>
        /// Lazily built symbol-to-code map for structured storage. StructuredStorageSymbols maps
        /// codes straight to symbol strings.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, uint>> StructuredStorageSymbolCodesLazy = new(BuildStructuredStorageSymbolCodes);
        private static IReadOnlyDictionary<string, uint> StructuredStorageSymbolCodes =>
            StructuredStorageSymbolCodesLazy.Value;

        /// <summary>
        /// Inverts StructuredStorageSymbols with a case-insensitive comparer. A symbol listed under
        /// several codes keeps the last code enumerated.
        /// </summary>
        private static IReadOnlyDictionary<string, uint> BuildStructuredStorageSymbolCodes()
        {
            var symbols = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in StructuredStorageSymbols)
            {
                symbols[pair.Value] = pair.Key;
            }

            return symbols;
        }
}
