/*
 * Builds the explanation records for decimal error numbers that mean different things in Windows
 * Installer (MSI), Win32/RPC, network management or a tool's own exit codes, and decides whether a
 * number is already covered by an explanation recorded under another key.
 * ResolveMsiRpcCollisionCodeInfo gives the MSI reading and falls back to the Win32/RPC reading,
 * and ResolveAmbiguousMsiRpcCollisionCodeInfo merges both into one hedged entry. Several parts
 * share one `seen` string set: the Append methods claim keys with ISet.Add, and
 * DecimalCodeAlreadyExplained reads those keys. Deduplication therefore works only when all passes
 * over one piece of evidence use the same set. Lookup tables are built lazily on first use.
 * Device-problem numbers and DirectComposition/DirectWrite symbols are also scanned from free text
 * here.
 */
using System.Globalization;
using System.Collections.Frozen;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    /// <summary>
    /// Fills the fixed network-management template around one code. For code 2250 and symbol S,
    /// DisplayCode is "Windows network error 2250" and PlainMeaning is plainMeaning followed by "
    /// Official symbol: S.", so plainMeaning should carry its own closing punctuation. Invariant
    /// formatting keeps the number text the same under any current culture.
    /// </summary>
    private static DiagnosticCodeInfo CreateNetworkManagementDecimalCodeInfo(uint code, string title, string symbol, string plainMeaning)
    {
        return new DiagnosticCodeInfo(
            DisplayCode: "Windows network error " + code.ToString(CultureInfo.InvariantCulture),
            Title: title,
            PlainMeaning: plainMeaning + " Official symbol: " + symbol + ".",
            RootCauseHint: "This is the Windows Network Management meaning for this decimal number. Use the MSI meaning only when the surrounding text clearly comes from Windows Installer/MSI.",
            Correlations:
            [
                "the event provider or source component",
                "network management, workstation, domain, or remote boot context",
                "nearby events at the same timestamp"
            ],
            NextChecks:
            [
                "Check the event provider and message text before applying this meaning.",
                "If the message comes from Windows Installer/MSI, use the installer-specific explanation instead.",
                "Compare nearby Timeline and Event log entries for the first failing component."
            ]
        );
    }

    /// <summary>
    /// Returns the Windows Installer wording for the seven numbers it lists and hands every other
    /// number to ResolveWin32RpcCollisionCodeInfo. The result is never null, even for numbers with
    /// no entry in either switch.
    /// </summary>
    private static DiagnosticCodeInfo ResolveMsiRpcCollisionCodeInfo(uint code)
    {
        // These arms use the same seven numbers as the switch in ResolveWin32RpcCollisionCodeInfo.
        // ResolveAmbiguousMsiRpcCollisionCodeInfo relies on that match to pair an MSI title with
        // an RPC title for the same code.
        return code switch
        {
            1706 => new DiagnosticCodeInfo(
                DisplayCode: "MSI error 1706",
                Title: "No valid installation source found",
                PlainMeaning: "Windows Installer could not find a valid source for the product.",
                RootCauseHint: "This MSI meaning applies when the surrounding log or event is Windows Installer/MSI context. The source path, cached MSI, removable media, or network share named by the installer is the factual lead.",
                Correlations:
                [
                    "original installer source",
                    "network share, removable media, or cached MSI",
                    "repair or patch action"
                ],
                NextChecks:
                [
                    "Provide the original installer source for the same product/version.",
                    "Check the source path named by the MSI log or event.",
                    "Use vendor repair or uninstall tooling when the original source is unavailable."
                ]
            ),
            1714 => new DiagnosticCodeInfo(
                DisplayCode: "MSI error 1714",
                Title: "Older version could not be removed",
                PlainMeaning: "The installer could not remove an older version of the product.",
                RootCauseHint: "This MSI meaning applies when the surrounding log or event is Windows Installer/MSI context. The previous product version and uninstall data are the factual lead.",
                Correlations:
                [
                    "previous product version",
                    "missing uninstall source",
                    "locked files or services",
                    "damaged installer inventory"
                ],
                NextChecks:
                [
                    "Try repairing the existing version first if possible.",
                    "Close running app/services tied to the product.",
                    "Use vendor cleanup tooling if the previous MSI inventory is damaged."
                ]
            ),
            1719 => new DiagnosticCodeInfo(
                DisplayCode: "MSI error 1719",
                Title: "Windows Installer service could not be accessed",
                PlainMeaning: "The Windows Installer service could not be accessed.",
                RootCauseHint: "This MSI meaning applies when the surrounding log or event is Windows Installer/MSI context. The service state, registration, and installer environment are the factual lead.",
                Correlations:
                [
                    "Windows Installer service state",
                    "Service Control Manager events",
                    "Safe Mode or restricted environment",
                    "multiple MSI packages failing"
                ],
                NextChecks:
                [
                    "Restart Windows and retry.",
                    "Check the Windows Installer service and Service Control Manager logs.",
                    "Repair installer service registration only if the issue affects multiple packages."
                ]
            ),
            1720 => new DiagnosticCodeInfo(
                DisplayCode: "MSI error 1720",
                Title: "Installer script custom action failed",
                PlainMeaning: "A script required by the installer did not run correctly.",
                RootCauseHint: "This MSI meaning applies when the surrounding log or event is Windows Installer/MSI context. The custom action name and the lines around Return value 3 are the factual lead.",
                Correlations:
                [
                    "custom action name in the MSI log",
                    "script engine or policy blocks",
                    "access denied or missing dependency text",
                    "Return value 3 near the same log section"
                ],
                NextChecks:
                [
                    "Find the custom action name in the MSI log.",
                    "Check the lines immediately above Return value 3.",
                    "Repair prerequisites or use an updated vendor installer if the same custom action repeatedly fails."
                ]
            ),
            1721 => new DiagnosticCodeInfo(
                DisplayCode: "MSI error 1721",
                Title: "Installer program custom action failed",
                PlainMeaning: "A program required by the installer could not run or complete.",
                RootCauseHint: "This MSI meaning applies when the surrounding log or event is Windows Installer/MSI context. The custom action executable or command line is the factual lead.",
                Correlations:
                [
                    "custom action executable or command line",
                    "missing file/dependency or access denied text",
                    "security product or policy blocks",
                    "Return value 3 in the MSI log"
                ],
                NextChecks:
                [
                    "Identify the custom action executable or command.",
                    "Check whether it is blocked, missing, or failing with its own exit code.",
                    "Use the vendor installer/repair package if the custom action is package-specific."
                ]
            ),
            1722 => new DiagnosticCodeInfo(
                DisplayCode: "MSI error 1722",
                Title: "Installer program custom action did not finish",
                PlainMeaning: "A program run by the installer did not complete successfully.",
                RootCauseHint: "This MSI meaning applies when the surrounding log or event is Windows Installer/MSI context. The custom action executable, command line, and Return value 3 section are the factual lead.",
                Correlations:
                [
                    "custom action name or command line in the MSI log",
                    "Return value 3 near the same log section",
                    "access denied, missing dependency, or blocked executable text"
                ],
                NextChecks:
                [
                    "Read the MSI log around the custom action failure.",
                    "Fix the prerequisite, permission, or blocked executable named by the log.",
                    "Use an updated vendor installer if the custom action is package-specific."
                ]
            ),
            1723 => new DiagnosticCodeInfo(
                DisplayCode: "MSI error 1723",
                Title: "Installer DLL custom action failed",
                PlainMeaning: "A DLL required by the installer custom action could not run.",
                RootCauseHint: "This MSI meaning applies when the surrounding log or event is Windows Installer/MSI context. The custom action DLL named by the MSI log is the factual lead.",
                Correlations:
                [
                    "custom action DLL name",
                    "Visual C++/.NET/runtime dependencies",
                    "blocked or quarantined installer files",
                    "Return value 3 in the MSI log"
                ],
                NextChecks:
                [
                    "Find the custom action DLL named in the MSI log.",
                    "Repair prerequisites and use a fresh official installer.",
                    "Check security logs if the DLL was blocked or quarantined."
                ]
            ),
            _ => ResolveWin32RpcCollisionCodeInfo(code)
        };
    }

    /// <summary>
    /// Returns the Win32/RPC wording for 1706, 1714 and 1719 through 1723, built from the shared
    /// CreateRpcWin32CodeInfo template. Any other number gets a generic "Windows error N" record
    /// that points the reader back to the event provider to work out the domain.
    /// </summary>
    private static DiagnosticCodeInfo ResolveWin32RpcCollisionCodeInfo(uint code)
    {
        return code switch
        {
            1706 => CreateRpcWin32CodeInfo(code, "Invalid RPC endpoint format", "RPC_S_INVALID_ENDPOINT_FORMAT", "The RPC endpoint format was not valid."),
            1714 => CreateRpcWin32CodeInfo(code, "No RPC protocol sequences registered", "RPC_S_NO_PROTSEQS_REGISTERED", "No RPC protocol sequences were registered."),
            1719 => CreateRpcWin32CodeInfo(code, "No RPC protocol sequences available", "RPC_S_NO_PROTSEQS", "No RPC protocol sequences were available."),
            1720 => CreateRpcWin32CodeInfo(code, "RPC endpoint could not be created", "RPC_S_CANT_CREATE_ENDPOINT", "RPC could not create the endpoint."),
            1721 => CreateRpcWin32CodeInfo(code, "RPC ran out of resources", "RPC_S_OUT_OF_RESOURCES", "RPC did not have enough resources to complete the operation."),
            1722 => CreateRpcWin32CodeInfo(code, "RPC server unavailable", "RPC_S_SERVER_UNAVAILABLE", "Windows could not reach the RPC server."),
            1723 => CreateRpcWin32CodeInfo(code, "RPC server too busy", "RPC_S_SERVER_TOO_BUSY", "The RPC server was too busy to complete the operation."),
            _ => new DiagnosticCodeInfo(
                DisplayCode: "Windows error " + code.ToString(CultureInfo.InvariantCulture),
                Title: "Windows decimal code",
                PlainMeaning: "Windows reported decimal code " + code.ToString(CultureInfo.InvariantCulture) + ".",
                RootCauseHint: "No domain-specific factual entry is available for this decimal code yet.",
                Correlations:
                [
                    "the source component named by the event",
                    "nearby events at the same timestamp"
                ],
                NextChecks:
                [
                    "Use the event provider and surrounding message to identify the code domain.",
                    "Compare the same timestamp in Timeline and Event logs."
                ]
            )
        };
    }

    /// <summary>
    /// Produces one neutral entry for a number whose meaning depends on the source, for use when
    /// the surrounding text settles neither domain.
    /// </summary>
    private static DiagnosticCodeInfo ResolveAmbiguousMsiRpcCollisionCodeInfo(uint code)
    {
        // Both readings are resolved only so their Title strings can be quoted side by side. No
        // other field from either record is carried over.
        DiagnosticCodeInfo msiInfo = ResolveMsiRpcCollisionCodeInfo(code);
        DiagnosticCodeInfo rpcInfo = ResolveWin32RpcCollisionCodeInfo(code);

        // For 1722, PlainMeaning reads "... RPC server unavailable in Win32/RPC context, or
        // Installer program custom action did not finish in Windows Installer/MSI context." For a
        // number outside the seven, both sides fall through to the generic record, and the
        // sentence names "Windows decimal code" twice.
        return new DiagnosticCodeInfo(
            DisplayCode: "Decimal code " + code.ToString(CultureInfo.InvariantCulture),
            Title: "Ambiguous MSI or Win32/RPC code",
            PlainMeaning: "Decimal code " + code.ToString(CultureInfo.InvariantCulture)
                          + " has different official meanings depending on source: "
                          + rpcInfo.Title + " in Win32/RPC context, or " + msiInfo.Title + " in Windows Installer/MSI context.",
            RootCauseHint: "The event provider and surrounding message decide the factual domain. Do not use MSI wording unless the source is Windows Installer/MSI; do not use RPC wording unless the source is Win32/RPC/WMI/DCOM or service management.",
            Correlations:
            [
                "the event provider or log source",
                "MsiInstaller, Windows Installer, MSI log, custom action, or Return value 3 text",
                "RPC, WMI, DCOM, service, or remote-management text"
            ],
            NextChecks:
            [
                "Check the event provider/source before applying either meaning.",
                "Use the MSI meaning only for Windows Installer/MSI evidence.",
                "Use the Win32/RPC meaning for RPC, WMI, DCOM, service, or remote-management evidence."
            ]
        );
    }

    /// <summary>
    /// Wording for an exit code whose meaning belongs to whatever process returned it. For code 3,
    /// DisplayCode is "Exit code 3". The hint tells the reader to apply Win32 meanings only when
    /// the message uses Windows system-error wording.
    /// </summary>
    private static DiagnosticCodeInfo CreateAmbiguousProcessExitCodeInfo(uint code)
    {
        return new DiagnosticCodeInfo(
            DisplayCode: "Exit code " + code.ToString(CultureInfo.InvariantCulture),
            Title: "Application-defined exit code",
            PlainMeaning: "A process or tool reported exit code " + code.ToString(CultureInfo.InvariantCulture)
                          + ". Small exit codes are defined by the application or command that returned them unless the message names a documented system domain.",
            RootCauseHint: "Do not assume this is a Win32 system error unless the message explicitly says Windows, Win32, system error, HRESULT, or names a documented command/tool code table.",
            Correlations:
            [
                "the command or application that returned the code",
                "tool-specific documentation for that exit code",
                "stderr/stdout or nearby event text with a more specific error"
            ],
            NextChecks:
            [
                "Identify the exact command, tool, or app that returned the code.",
                "Use that tool's documented exit-code table when available.",
                "Treat Win32 meanings as a possibility only when the source explicitly uses Windows system error wording."
            ]
        );
    }

    /// <summary>
    /// Shared Win32/RPC template. It has the same shape as the network-management builder, but its
    /// hint and checks point to RPC, WMI, DCOM, service and remote-reachability evidence, and
    /// DisplayCode starts with "Windows error".
    /// </summary>
    private static DiagnosticCodeInfo CreateRpcWin32CodeInfo(uint code, string title, string symbol, string plainMeaning)
    {
        return new DiagnosticCodeInfo(
            DisplayCode: "Windows error " + code.ToString(CultureInfo.InvariantCulture),
            Title: title,
            PlainMeaning: plainMeaning + " Official symbol: " + symbol + ".",
            RootCauseHint: "In Win32/RPC context, this is not a Windows Installer message ID. Use MSI wording only when the surrounding text clearly comes from Windows Installer/MSI.",
            Correlations:
            [
                "RPC, WMI, DCOM, service, or remote-management events",
                "the target service or machine named nearby",
                "network, firewall, endpoint, or resource messages at the same time"
            ],
            NextChecks:
            [
                "Check the event provider and message text to confirm this is Win32/RPC context.",
                "If local, compare with Services, WMI, and DCOM events.",
                "If remote, confirm the target is reachable and remote management is allowed."
            ]
        );
    }



    /// <summary>
    /// Reports whether a decimal number found in matchedText is already covered by a key in seen,
    /// so the caller can skip a duplicate explanation. The checks run from the most
    /// context-dependent to the exact-key ones, and the first hit returns true. If nothing matches,
    /// the result is false.
    /// </summary>
    private static bool DecimalCodeAlreadyExplained(uint code, string matchedText, ISet<string> seen)
    {
        // A device-problem key counts only when the matched text itself reads like Device Manager
        // wording. Otherwise, a "Code 10" from an unrelated source would be hidden just because a
        // device problem 10 was explained earlier.
        if (seen.Contains("device-problem:" + code.ToString(CultureInfo.InvariantCulture))
            && LooksLikeDeviceProblemDecimalContext(matchedText))
        {
            return true;
        }

        // The hex key is the raw number padded to eight digits. For example, 10060 becomes
        // "code:0000274C". It counts only when the text mentions sockets or Winsock.
        if (seen.Contains("code:" + code.ToString("X8", CultureInfo.InvariantCulture))
            && LooksLikeSocketDecimalContext(matchedText))
        {
            return true;
        }

        if (Win32HResultAlreadyExplained(code, matchedText, seen))
        {
            return true;
        }

        // For DNS codes, only the raw eight-digit key is checked. No HRESULT form is derived for
        // them.
        if (IsDnsSdkCode(code) && seen.Contains("code:" + code.ToString("X8", CultureInfo.InvariantCulture)))
        {
            return true;
        }

        // For this family and those below, a code counts as explained if either the raw key or the
        // key of its HRESULT form, computed by the family's helper, is in seen. An earlier
        // explanation of the HRESULT therefore suppresses the later decimal mention, and the
        // reverse holds too.
        if (IsIpsecSdkCode(code) && (seen.Contains("code:" + code.ToString("X8", CultureInfo.InvariantCulture))
            || seen.Contains("code:" + IpsecSdkHResultCode(code).ToString("X8", CultureInfo.InvariantCulture))))
        {
            return true;
        }

        if (IsMcaSdkCode(code) && (seen.Contains("code:" + code.ToString("X8", CultureInfo.InvariantCulture))
            || seen.Contains("code:" + McaSdkHResultCode(code).ToString("X8", CultureInfo.InvariantCulture))))
        {
            return true;
        }

        if (IsPlatformDeviceSdkCode(code) && (seen.Contains("code:" + code.ToString("X8", CultureInfo.InvariantCulture))
            || seen.Contains("code:" + PlatformDeviceSdkHResultCode(code).ToString("X8", CultureInfo.InvariantCulture))))
        {
            return true;
        }

        if (IsAppxDeploymentSdkCode(code) && (seen.Contains("code:" + code.ToString("X8", CultureInfo.InvariantCulture))
            || seen.Contains("code:" + AppxDeploymentSdkHResultCode(code).ToString("X8", CultureInfo.InvariantCulture))))
        {
            return true;
        }

        if (IsAppModelStateSdkCode(code) && (seen.Contains("code:" + code.ToString("X8", CultureInfo.InvariantCulture))
            || seen.Contains("code:" + AppModelStateSdkHResultCode(code).ToString("X8", CultureInfo.InvariantCulture))))
        {
            return true;
        }

        if (IsStoreSdkCode(code) && (seen.Contains("code:" + code.ToString("X8", CultureInfo.InvariantCulture))
            || seen.Contains("code:" + StoreSdkHResultCode(code).ToString("X8", CultureInfo.InvariantCulture))))
        {
            return true;
        }

        if (IsWinInetRawSdkCode(code) && (seen.Contains("code:" + code.ToString("X8", CultureInfo.InvariantCulture))
            || seen.Contains("code:" + WinInetRawSdkHResultCode(code).ToString("X8", CultureInfo.InvariantCulture))))
        {
            return true;
        }

        if (IsWinHttpRawSdkCode(code) && (seen.Contains("code:" + code.ToString("X8", CultureInfo.InvariantCulture))
            || seen.Contains("code:" + WinHttpRawSdkHResultCode(code).ToString("X8", CultureInfo.InvariantCulture))))
        {
            return true;
        }

        // These MSI numbers are checked against text-pattern keys instead of hex keys. The lookup
        // uses the exact key string, so a phrase here that differs from the stored key leaves the
        // number counted as unexplained.
        return code switch
        {
            1603 => seen.Contains("text-pattern:MSI error 1603"),
            1618 => seen.Contains("text-pattern:MSI install already running"),
            1402 or 1406 => seen.Contains("text-pattern:MSI registry key access failed"),
            1904 or 1911 => seen.Contains("text-pattern:MSI module registration failed"),
            1935 => seen.Contains("text-pattern:MSI assembly installation failed"),
            2203 => seen.Contains("text-pattern:MSI temp or database access failed"),
            2502 => seen.Contains("text-pattern:MSI internal error 2502"),
            2503 => seen.Contains("text-pattern:MSI internal error 2503"),
            _ => false
        };
    }


    /// <summary>
    /// Checks whether the HRESULT that wraps this Win32 number has already been explained.
    /// </summary>
    private static bool Win32HResultAlreadyExplained(uint code, string matchedText, ISet<string> seen)
    {
        // Zero is never treated as explained. Numbers above 0xFFFF are rejected because OR-ing
        // them into the HRESULT below would change its upper bits.
        if (code == 0 || code > ushort.MaxValue) { return false; }
        // Installer-looking text and the MSI/RPC collision numbers are excluded. This stops an MSI
        // 1722 from being hidden by an RPC HRESULT explained earlier.
        if (LooksLikeInstallerDecimalContext(matchedText) || IsMsiRpcDecimalCollision(code) || IsMsiMessageDecimalCollision(code)) { return false; }
        // Places the number in the low 16 bits of the Win32-facility failure HRESULT. For example,
        // 5 becomes 0x80070005, and the key checked is "code:80070005".
        uint hresultcode = 0x80070000u | code;
        return seen.Contains("code:" + hresultcode.ToString("X8", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// The alternatives need word boundaries on both sides. "cm[_\s-]*prob" matches "CM_PROB", "cm
    /// prob" and "cmprob", but not "CM_PROB_FAILED_START", because "_" after "prob" is a word
    /// character and blocks the closing \b.
    /// </summary>
    private static bool LooksLikeDeviceProblemDecimalContext(string matchedText)
    {
        return Regex.IsMatch(matchedText, @"\b(?:device\s+manager|device\s+status|device\s+problem|problem\s+code|cm[_\s-]*prob|kernel-pnp|devicesetupmanager|this\s+device|hardware\s+device)\b", RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Whole words only, ignoring case. "WSAECONNRESET" does not match "wsa" because a word
    /// character follows it, while "SocketError" matches through "socketerror".
    /// </summary>
    private static bool LooksLikeSocketDecimalContext(string matchedText)
    {
        return Regex.IsMatch(matchedText, @"\b(?:socket|winsock|wsa|socketerror)\b", RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// The combined decimal table is built on the first read of DecimalCodes and reused afterwards.
    /// Lazy's default mode lets only one thread run the builder.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<uint, DiagnosticCodeInfo>> DecimalCodesLazy = new(BuildDecimalCodes);
    private static IReadOnlyDictionary<uint, DiagnosticCodeInfo> DecimalCodes => DecimalCodesLazy.Value;

    /// <summary>
    /// Merges the four decimal tables into one dictionary, in the order listed.
    /// </summary>
    private static IReadOnlyDictionary<uint, DiagnosticCodeInfo> BuildDecimalCodes()
    {
        Dictionary<uint, DiagnosticCodeInfo> codes = new();
        AddDiagnosticCodes(codes, DecimalCodesWindowsNetwork);
        AddDiagnosticCodes(codes, DecimalCodesServices);
        AddDiagnosticCodes(codes, DecimalCodesInstaller);
        AddDiagnosticCodes(codes, DecimalCodesRpcManagement);
        return codes;
    }

    /// <summary>
    /// Inverts DeviceProblemSymbolCodes so a number maps back to its symbol. ToDictionary throws on
    /// a repeated key, so each code must appear under only one symbol, or the first read of
    /// DeviceProblemCodeSymbols fails.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<uint, string>> DeviceProblemCodeSymbolsLazy = new(() => DeviceProblemSymbolCodes.ToDictionary(pair => pair.Value, pair => pair.Key));
    private static IReadOnlyDictionary<uint, string> DeviceProblemCodeSymbols => DeviceProblemCodeSymbolsLazy.Value;

    /// <summary>
    /// Adds Device Manager explanations found in evidenceText. It runs three passes, for numbers,
    /// CM_PROB symbols and known phrases, and all three share `seen` through
    /// AddDeviceProblemExplanation, so a problem found by more than one pass is added once.
    /// </summary>
    private static void AppendDeviceProblemCodeExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        // Nothing is scanned unless the text first shows some device wording. Without this gate,
        // the loose "code N" pattern below would turn any "code 5" into a device problem.
        if (string.IsNullOrWhiteSpace(evidenceText) || !LooksLikeDeviceProblemEvidence(evidenceText)) { return; }

        // The lookbehind stops matches inside identifiers such as "errorcode 5". \d{1,3} with the
        // lookahead rejects four-digit numbers outright: "code 1234" fails at every backtrack,
        // while "Problem code: 43", "Code 10" and "code(31" all match.
        foreach (Match match in Regex.Matches(
            evidenceText,
            @"(?<![A-Za-z0-9_])(?:problem\s+code|cm[_\s-]*prob|code)\s*[:#(]?\s*(?<code>\d{1,3})(?![A-Za-z0-9_])",
            RegexOptions.IgnoreCase))
        {
            // The regex already guarantees one to three ASCII digits, so parsing yields 0 to 999.
            // The range check that matters happens in AddDeviceProblemExplanation.
            if (uint.TryParse(match.Groups["code"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out uint code))
            {
                AddDeviceProblemExplanation(code, explanations, seen);
            }
        }

        // Finds named symbols such as CM_PROB_ followed by letters, digits or underscores, in any
        // case. Only names that DeviceProblemSymbolCodes knows produce an explanation.
        foreach (Match match in Regex.Matches(
            evidenceText,
            @"(?<![A-Za-z0-9_])(?<symbol>CM_PROB_[A-Z0-9_]+)(?![A-Za-z0-9_])",
            RegexOptions.IgnoreCase))
        {
            if (DeviceProblemSymbolCodes.TryGetValue(match.Groups["symbol"].Value, out uint code))
            {
                AddDeviceProblemExplanation(code, explanations, seen);
            }
        }

        // Any() stops at a signature's first matching phrase, so each signature requests its code
        // at most once per call. `seen` still blocks a code that an earlier pass already added.
        foreach (DeviceProblemPhraseInfo phrase in DeviceProblemPhraseSignatures)
        {
            if (phrase.TriggerPhrases.Any(p => TextPatternPhraseMatches(evidenceText, p)))
            {
                AddDeviceProblemExplanation(phrase.Code, explanations, seen);
            }
        }
    }

    /// <summary>
    /// Rejects 0 and anything above 99 before touching `seen`, so out-of-range numbers never claim
    /// a key. A number already present in `seen` returns early, because Add returns false for it.
    /// </summary>
    private static void AddDeviceProblemExplanation(uint code, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (code == 0 || code > 99 || !seen.Add("device-problem:" + code.ToString(CultureInfo.InvariantCulture))) { return; }
        DiagnosticExplanation info = ExplainDeviceProblemCode(code, "", "");

        // The `with` copy keeps every field of the explanation and only prefixes the title. For
        // example, a title T becomes "Device Manager T".
        explanations.Add(info with { Title = "Device Manager " + info.Title });
    }

    /// <summary>
    /// Plain case-insensitive substring checks, unlike the word-bounded regex in
    /// LooksLikeDeviceProblemDecimalContext. Here "cm_prob" also matches inside
    /// "CM_PROB_FAILED_START".
    /// </summary>
    private static bool LooksLikeDeviceProblemEvidence(string evidenceText)
    {
        string[] signals =
        [
            "device manager", "device status", "problem code", "cm_prob", "this device",
            "hardware device", "device cannot", "device has reported problems",
            "drivers for this device", "kernel-pnp", "devicesetupmanager"
        ];
        return signals.Any(signal => evidenceText.Contains(signal, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Symbol-to-code index for DirectComposition results, built on first use.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> DirectCompositionSdkSymbolCodesLazy = new(BuildDirectCompositionSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> DirectCompositionSdkSymbolCodes => DirectCompositionSdkSymbolCodesLazy.Value;

    /// <summary>
    /// The comparer ignores case. If two codes share a symbol, the later entry in the enumeration
    /// overwrites the earlier one.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildDirectCompositionSdkSymbolCodes()
    {
        Dictionary<string, uint> codes = new(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, DirectCompositionSdkResult> item in DirectCompositionSdkResults)
        {
            codes[item.Value.Symbol] = item.Key;
        }
        return codes;
    }

    private static void AppendDirectCompositionSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText)) { return; }

        // Whole identifiers starting with DCOMPOSITION_ERROR_, in any case. The lookarounds stop a
        // match from starting or ending in the middle of a longer name.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])DCOMPOSITION_ERROR_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            // The index lookup already ignores case, so uppercasing only affects how the symbol is
            // shown in the explanation title.
            string symbol = match.Value.ToUpperInvariant();
            // Unknown symbols never touch `seen`. Known ones claim the same "code:" plus
            // eight-hex-digit key that DecimalCodeAlreadyExplained checks, so a repeat of the
            // symbol, or of the same HRESULT, adds nothing more.
            if (DirectCompositionSdkSymbolCodes.TryGetValue(symbol, out uint code)
                && seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture))
                && TryCreateDirectCompositionSdkInfo(code, out DiagnosticCodeInfo? info))
            {
                // The title is the symbol with its hex code in parentheses. Each correlation
                // becomes "Look for X.", and the next checks are joined with spaces into one
                // sentence block.
                explanations.Add(new DiagnosticExplanation(
                    symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(static value => "Look for " + value + ".")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }
    }

    /// <summary>
    /// Builds the DirectComposition record from the result table, passing arguments positionally in
    /// DiagnosticCodeInfo order: display code, title, meaning, hint, correlations, checks. For a
    /// code with no table entry, it returns false with info set to null.
    /// </summary>
    private static bool TryCreateDirectCompositionSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (DirectCompositionSdkResults.TryGetValue(code, out DirectCompositionSdkResult? result))
        {
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                "DirectComposition result " + result.Symbol,
                "Windows reported the official DirectComposition HRESULT " + result.Symbol + ": " + result.Message + ".",
                "Use this with the app window, composition visual tree, DirectComposition surface, render state, DWM, DirectX, or graphics operation named near the result. The code alone does not prove a GPU hardware or driver fault.",
                [
                    "app window, composition target, visual tree, surface, render state, DirectComposition, DWM, or DirectX evidence near the code",
                    "Display, DWM, DirectX, graphics driver, overlay/capture, or app UI events at the same timestamp",
                    "recent app UI, GPU driver, monitor, display mode, overlay, capture, or rendering changes"
                ],
                [
                    "Identify the app window, composition surface, or render operation named near the HRESULT.",
                    "Compare the timestamp with DWM, Display, DirectX, Reliability, overlay/capture, and app UI logs.",
                    "Repair or change the app, overlay, driver, or display path only after matching repeated DirectComposition evidence."
                ]);
            return true;
        }

        info = null;
        return false;
    }

    /// <summary>
    /// Symbol-to-code index for DirectWrite results, built on first use like the DirectComposition
    /// index.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> DirectWriteSdkSymbolCodesLazy = new(BuildDirectWriteSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> DirectWriteSdkSymbolCodes => DirectWriteSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Same inversion as the DirectComposition index: keys ignore case, and a duplicate symbol
    /// keeps the last code seen.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildDirectWriteSdkSymbolCodes()
    {
        Dictionary<string, uint> codes = new(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, DirectWriteSdkResult> item in DirectWriteSdkResults)
        {
            codes[item.Value.Symbol] = item.Key;
        }
        return codes;
    }

    /// <summary>
    /// Mirrors the DirectComposition scan for DWRITE_E_ symbols, with the same dedup key form and
    /// the same explanation layout.
    /// </summary>
    private static void AppendDirectWriteSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText)) { return; }

        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])DWRITE_E_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            string symbol = match.Value.ToUpperInvariant();
            // The lookup, the claim on `seen` and the record creation run in the same order as in
            // the DirectComposition scan, so an unknown symbol leaves `seen` unchanged.
            if (DirectWriteSdkSymbolCodes.TryGetValue(symbol, out uint code)
                && seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture))
                && TryCreateDirectWriteSdkInfo(code, out DiagnosticCodeInfo? info))
            {
                explanations.Add(new DiagnosticExplanation(
                    symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                    info.PlainMeaning,
                    AsEvidenceGuidance(info.RootCauseHint),
                    "Correlation clues: " + string.Join(" ", info.Correlations.Select(static value => "Look for " + value + ".")),
                    "Next checks: " + string.Join(" ", info.NextChecks)));
            }
        }
    }
}
