/*
 * Turns codes, symbols and module names from crash records, Device Manager, Windows services or
 * free log text into DiagnosticExplanation records built from bundled tables. ExplainCrash merges
 * resolved code information with faulting-module information, and the device and service
 * explainers build a generic entry when a code is not in their table. ExplainText scans text for
 * hex codes, signed decimal codes and .dll/.sys/.exe names, then runs a fixed sequence of
 * appenders that share one case-insensitive "seen" set. Keys in that set such as "hex-code:",
 * "module:" and "code:" plus eight uppercase hex digits let an earlier pass suppress a later
 * duplicate, so the call order decides which explanation a code gets.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace LanmeRix.Assistant;

/// <summary>
/// Local, deterministic explanations for code that appears in system and application logs.
/// This intentionally uses bundled knowledge only so the app stays fast and offline-friendly.
/// </summary>
public static partial class DiagnosticKnowledgeBase
{
    /// <summary>
    /// Tests whether the text cites a Windows event number in forms such as "Event ID: 41", "event
    /// #41", "Event41" or "event id event 41". The trailing word boundary stops 41 from matching
    /// inside 410.
    /// </summary>
    private static bool ContainsEventId(string evidenceText, int eventId)
    {
        // Invariant culture keeps the digits ASCII, so the pattern does not depend on the
        // machine's locale.
        var id = eventId.ToString(CultureInfo.InvariantCulture);
        return Regex.IsMatch(evidenceText, @"\bevent\s*(?:id)?\s*[:#]?\s*(?:event\s*)?" + Regex.Escape(id) + @"\b", RegexOptions.IgnoreCase) ||
               Regex.IsMatch(evidenceText, @"\b(?:event\s*)" + Regex.Escape(id) + @"\b", RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Finds a provider name as a whole token anywhere in the text, ignoring case and the width of
    /// the whitespace.
    /// </summary>
    private static bool ProviderHintMatches(string evidenceText, string provider)
    {
        // A null, empty or blank provider never matches, so an empty pattern cannot match every
        // text.
        if (string.IsNullOrWhiteSpace(provider))
        {
            return false;
        }

        // Regex.Escape turns each space into "\ ". Replacing that with \s+ lets "Kernel Power"
        // match "Kernel  Power" or a name split by a tab or newline.
        var escaped = Regex.Escape(provider.Trim()).Replace(@"\ ", @"\s+");
        // Lookarounds on letters and digits are used instead of \b because a name can start or end
        // with punctuation. "Kernel-Power" still matches in "(Kernel-Power)" but not inside
        // "Kernel-PowerX".
        return Regex.IsMatch(evidenceText, @"(?<![A-Za-z0-9])" + escaped + @"(?![A-Za-z0-9])", RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Builds one explanation from whichever crash inputs are present. Code resolution runs first,
    /// and the module hint is combined with the code hint only when the module is known.
    /// </summary>
    public static DiagnosticExplanation ExplainCrash(uint? exceptionCode, uint? bugCheckCode, string crashCodeText, string bugCheckName, string faultingModule, string faultingProcess, string relatedEvents)
    {
        var codeInfo = ResolveCodeInfo(exceptionCode, bugCheckCode, crashCodeText, bugCheckName, relatedEvents);
        codeInfo = AddWin32HResultContext(codeInfo);
        var module = ResolveModuleInfo(faultingModule);
        // Avoids a label such as "0xC0000005: 0xC0000005" when the resolved entry has no title of
        // its own.
        var matched = codeInfo.Title.Equals(codeInfo.DisplayCode, StringComparison.OrdinalIgnoreCase)
            ? codeInfo.DisplayCode
            : $"{codeInfo.DisplayCode}: {codeInfo.Title}";
        // A known module replaces the title in the label, giving for example "0xC0000005 with
        // <module display name>".
        if (module != null)
        {
            matched = $"{codeInfo.DisplayCode} with {module.DisplayName}";
        }
        var plain = codeInfo.PlainMeaning + " " + codeInfo.UserMeaning;
        // With a module, the module's hint comes first, wrapped by AddModuleCorrelationContext,
        // and the code's hint follows. Both pass through AsEvidenceGuidance.
        var root = module == null
            ? AsEvidenceGuidance(codeInfo.RootCauseHint)
            : AsEvidenceGuidance(AddModuleCorrelationContext(module.RootCauseHint) + " " + codeInfo.RootCauseHint);

        var correlation = BuildCorrelationText(codeInfo, module, faultingProcess, relatedEvents);
        var next = BuildNextCheckText(codeInfo, module, faultingProcess);
        return new DiagnosticExplanation(matched, plain, root, correlation, next);
    }

    /// <summary>
    /// Unknown problem codes get a generic Plug and Play entry, so the caller always receives an
    /// explanation.
    /// </summary>
    public static DiagnosticExplanation ExplainDeviceProblemCode(uint code, string deviceName, string deviceClass)
    {
        var codeInfo = DeviceProblemCodes.TryGetValue(code, out var info)
            ? info
            : new DiagnosticCodeInfo(
                "Device problem code " + code.ToString(CultureInfo.InvariantCulture),
                "Device Manager problem",
                "Windows reported a Plug and Play problem code for this device.",
                "Use this code as a starting point. The device name, class, driver package, recent device events, and physical connection are the evidence to compare next.",
                Correlations: new[] { "Kernel-PnP and DeviceSetupManager events", "recent driver, firmware, BIOS, or hardware changes", "device connection, power, or class-driver issues" },
                NextChecks: new[] { "Open device details and compare driver/provider/version.", "Check recent Device Manager and Event log entries.", "Update or reinstall the matching driver only after confirming the hardware ID." });

        var plain = codeInfo.PlainMeaning;
        // Adds the Windows problem name only when the text does not already contain it, ignoring
        // case, so the name is never repeated.
        if (DeviceProblemCodeSymbols.TryGetValue(code, out var symbol) &&
            !plain.Contains(symbol, StringComparison.OrdinalIgnoreCase))
        {
            plain += " Windows problem name: " + symbol + ".";
        }

        // Device name and class lead the clues, followed by each table correlation phrased as
        // "Look for ...".
        var correlations = new List<string>();
        if (!string.IsNullOrWhiteSpace(deviceName))
        {
            correlations.Add("Device: " + deviceName + ".");
        }
        if (!string.IsNullOrWhiteSpace(deviceClass))
        {
            correlations.Add("Category: " + deviceClass + ".");
        }
        correlations.AddRange(codeInfo.Correlations.Select(value => "Look for " + value + "."));

        // Distinct, ignoring case, drops repeated clues and checks. A table phrase that matches
        // the device name or class is therefore listed only once.
        return new DiagnosticExplanation(
            codeInfo.DisplayCode + ": " + codeInfo.Title,
            plain,
            AsEvidenceGuidance(codeInfo.RootCauseHint),
            "Correlation clues: " + string.Join(" ", correlations.Distinct(StringComparer.OrdinalIgnoreCase)),
            "Next checks: " + string.Join(" ", codeInfo.NextChecks.Distinct(StringComparer.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Handles results of WMI Win32_Service methods such as StartService. These use a different
    /// table from service exit codes, so the two must not be swapped.
    /// </summary>
    public static DiagnosticExplanation ExplainServiceReturnCode(uint code, string serviceName, string displayName, string state, string startMode)
    {
        return BuildServiceCodeExplanation(ResolveServiceMethodReturnCodeInfo(code), serviceName, displayName, state, startMode);
    }

    /// <summary>
    /// Handles Win32_Service.ExitCode. The service-specific value matters only when the code is
    /// 1066.
    /// </summary>
    public static DiagnosticExplanation ExplainServiceExitCode(uint code, uint serviceSpecificExitCode, string serviceName, string displayName, string state, string startMode)
    {
        return BuildServiceCodeExplanation(ResolveServiceExitCodeInfo(code, serviceSpecificExitCode), serviceName, displayName, state, startMode);
    }

    /// <summary>
    /// Combines a resolved service entry with whichever service fields are not blank, then formats
    /// it the same way as device explanations.
    /// </summary>
    private static DiagnosticExplanation BuildServiceCodeExplanation(DiagnosticCodeInfo codeInfo, string serviceName, string displayName, string state, string startMode)
    {
        var correlations = new List<string>();
        if (!string.IsNullOrWhiteSpace(displayName))
        {
            correlations.Add("Service: " + displayName + ".");
        }
        // The short service name is added only when it differs from the display name. A service
        // whose two names are "Spooler" is listed once.
        if (!string.IsNullOrWhiteSpace(serviceName) && !serviceName.Equals(displayName, StringComparison.OrdinalIgnoreCase))
        {
            correlations.Add("Service name: " + serviceName + ".");
        }
        if (!string.IsNullOrWhiteSpace(state))
        {
            correlations.Add("Current state: " + state + ".");
        }
        if (!string.IsNullOrWhiteSpace(startMode))
        {
            correlations.Add("Startup type: " + startMode + ".");
        }
        correlations.AddRange(codeInfo.Correlations.Select(value => "Look for " + value + "."));

        return new DiagnosticExplanation(
            codeInfo.DisplayCode + ": " + codeInfo.Title,
            codeInfo.PlainMeaning,
            AsEvidenceGuidance(codeInfo.RootCauseHint),
            "Correlation clues: " + string.Join(" ", correlations.Distinct(StringComparer.OrdinalIgnoreCase)),
            "Next checks: " + string.Join(" ", codeInfo.NextChecks.Distinct(StringComparer.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Unknown method results get a generic entry that explicitly separates this table from service
    /// exit codes.
    /// </summary>
    private static DiagnosticCodeInfo ResolveServiceMethodReturnCodeInfo(uint code)
    {
        if (ServiceReturnCodes.TryGetValue(code, out var info))
        {
            return info;
        }

        return new DiagnosticCodeInfo(
            "Service method result " + code.ToString(CultureInfo.InvariantCulture),
            "Undocumented service method result",
            "A WMI service method returned code " + code.ToString(CultureInfo.InvariantCulture) + ", which is not in the documented Win32_Service method return table used by SysDiag.",
            "This table is for Win32_Service method calls such as StartService and StopService. It is not the same domain as Win32_Service.ExitCode.",
            Correlations: new[] { "the WMI service method that was called", "service state after refresh", "Service Control Manager events near the action time" },
            NextChecks: new[] { "Confirm which service method returned the value.", "Refresh the service state after the action.", "Use Event logs and the owning service log when the method result is not documented." });
    }

    /// <summary>
    /// Checks run in order: 1066, then the MSI/RPC decimal collision, then the MSI message
    /// collision, and last the general DecimalCodes table. Each earlier case takes precedence for
    /// the codes it claims.
    /// </summary>
    private static DiagnosticCodeInfo ResolveServiceExitCodeInfo(uint code, uint serviceSpecificExitCode)
    {
        // 1066 is resolved here before any table, because its meaning depends on the second,
        // service-specific argument.
        if (code == 1066)
        {
            // Zero is treated as "no value reported". For example, 1066 with 3 yields "The
            // service-specific exit code is 3."
            var serviceSpecific = serviceSpecificExitCode == 0
                ? "Windows did not report a non-zero service-specific value."
                : "The service-specific exit code is " + serviceSpecificExitCode.ToString(CultureInfo.InvariantCulture) + ".";
            return new DiagnosticCodeInfo(
                "Windows service exit code 1066",
                "Service-specific error reported",
                "Windows reported ERROR_SERVICE_SPECIFIC_ERROR for this service. " + serviceSpecific,
                "Win32_Service.ExitCode is SERVICE_STATUS.dwWin32ExitCode. For 1066, the service-defined reason is carried in ServiceSpecificExitCode when the service reports one.",
                Correlations: new[] { "Service Control Manager events for the same service", "service-specific log entries", "the service account, executable path, dependencies, and startup type" },
                NextChecks: new[] { "Check the service-specific exit code and nearby Service Control Manager events.", "Open the owning app or driver log if the service writes one.", "Repair the service owner only after matching the same service and timestamp." });
        }

        // Checked ahead of the general decimal table so that these numbers get the
        // collision-specific explanation.
        if (IsMsiRpcDecimalCollision(code))
        {
            return ResolveWin32RpcCollisionCodeInfo(code);
        }

        if (IsMsiMessageDecimalCollision(code))
        {
            // The same "service exit code N" label is passed for both text arguments.
            var msiCollision = ResolveMsiMessageDecimalCollisionCodeInfo(code, "service exit code " + code.ToString(CultureInfo.InvariantCulture), "service exit code " + code.ToString(CultureInfo.InvariantCulture));
            // If the collision resolver returns null, the code falls back to the raw exit-code
            // entry, and DecimalCodes is not consulted.
            if (msiCollision != null)
            {
                return msiCollision;
            }
            return CreateRawServiceExitCodeInfo(code);
        }

        return DecimalCodes.TryGetValue(code, out var rawInfo)
            ? rawInfo
            : CreateRawServiceExitCodeInfo(code);
    }

    /// <summary>
    /// Fallback for exit codes with no table entry. It states that the value is dwWin32ExitCode and
    /// not a method return.
    /// </summary>
    private static DiagnosticCodeInfo CreateRawServiceExitCodeInfo(uint code)
    {
        return new DiagnosticCodeInfo(
            "Windows service exit code " + code.ToString(CultureInfo.InvariantCulture),
            "Raw Win32 service exit code",
            "Windows reported raw Win32 service exit code " + code.ToString(CultureInfo.InvariantCulture) + " for this service.",
            "Win32_Service.ExitCode maps to SERVICE_STATUS.dwWin32ExitCode. It is not a WMI StartService or StopService method return value.",
            Correlations: new[] { "Service Control Manager events for the same service", "service account, executable path, dependencies, and startup type", "nearby app, driver, installer, or update events" },
            NextChecks: new[] { "Use the service name and timestamp to find the matching Service Control Manager event.", "Check the service executable path, account, and dependencies.", "If the code is 1066, use the service-specific exit code reported by Windows." });
    }

    /// <summary>
    /// Returns an empty list for blank input. Otherwise explanations are added in pass order, and a
    /// code or module that an earlier pass already used is not explained twice.
    /// </summary>
    public static IReadOnlyList<DiagnosticExplanation> ExplainText(string evidenceText)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return Array.Empty<DiagnosticExplanation>();
        }

        var explanations = new List<DiagnosticExplanation>();
        // Shared with every appender. It holds prefixed keys, compared ignoring case, that mark
        // codes and modules already collected or explained.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var hexCodes = new List<(uint Code, string Text)>();
        var modules = new List<string>();
        // Computed once, because it decides for every hex code whether it can be passed as a bug
        // check.
        var bugCheckContext = LooksLikeBugCheckContext(evidenceText);

        // Matches "0x" followed by one to eight hex digits. In "0x123456789" only the first eight
        // digits, "0x12345678", are taken.
        foreach (Match match in Regex.Matches(evidenceText, @"0x[0-9a-fA-F]{1,8}"))
        {
            if (IsLikelyNonDiagnosticHexMatch(evidenceText, match))
            {
                continue;
            }
            // The key uses the parsed value as eight uppercase digits, so "0x5", "0x00000005" and
            // "0X00000005" count as one code. Only the first spelling seen is kept for display.
            if (TryParseHexCode(match.Value, out var code) && seen.Add("hex-code:" + code.ToString("X8", CultureInfo.InvariantCulture)))
            {
                hexCodes.Add((code, match.Value));
            }
        }

        // Adds decimal forms of system codes to the same list and the same "hex-code:" keys, so
        // they are handled by the hex loop below.
        AppendSignedDecimalSystemCodeMatches(evidenceText, hexCodes, seen);

        foreach (Match match in Regex.Matches(evidenceText, @"[A-Za-z0-9_.-]+\.(?:dll|sys|exe)", RegexOptions.IgnoreCase))
        {
            var name = Path.GetFileName(match.Value);
            // Only names the module table recognises are kept. The "module:" key ignores case, so
            // "NTDLL.DLL" and "ntdll.dll" count once.
            if (IsKnownModuleName(name) && seen.Add("module:" + name))
            {
                modules.Add(name);
            }
        }

        // The first known module is treated as the faulting module only when the text also
        // contains a code. Otherwise no module is attached to the codes.
        var faultingContext = hexCodes.Count > 0 && modules.Count > 0 ? modules[0] : string.Empty;
        // The symbol appenders run before the generic code loop. When one of them records a
        // "code:" key, as the filtering-platform pass does, the loop below skips that code.
        AppendNamedCodeExplanations(evidenceText, modules, explanations, seen);
        AppendWmiSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendDnsSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendIpsecSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendEventLogSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendEventCollectorSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendSideBySideSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendMuiSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendResourceManagerSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendMcaSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendPlatformDeviceSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendFilteringPlatformSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendNdisSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendWinInetSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendWinInetRawSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendWinHttpRawSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendWebContentSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendJScriptSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendComClientSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendComAutomationSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendInputSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendUiSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendTabletPcInkSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendCertificateTrustSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendAppPackageSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendAppxDeploymentSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendAppModelStateSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendStoreSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendBluetoothBackgroundTaskSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendBluetoothSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendSetupApiSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendSecurityPackageSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendCryptoProviderSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendCryptoApiSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendComPlusTransactionSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendComAdminSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendFilterManagerSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendDwmSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendDirectCompositionSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendDirectWriteSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendAudioEngineSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendDisplayMonitorSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendModernDirect3DSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendWindowsMlSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendGraphicsKernelSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendGraphicsVidPnSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendGraphicsPortSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendGraphicsOutputProtectionSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendGraphicsMonitorConfigurationSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendComRuntimeSdkSymbolExplanations(evidenceText, explanations, seen);
        AppendComRpcSymbolExplanations(evidenceText, explanations, seen);
        AppendComActivationSymbolExplanations(evidenceText, explanations, seen);
        AppendStructuredStorageSymbolExplanations(evidenceText, explanations, seen);
        // Each collected code gets a crash-style explanation unless a symbol pass or an HRESULT
        // explanation already covers it.
        foreach (var (code, csv) in hexCodes)
        {
            if (seen.Contains("code:" + code.ToString("X8", CultureInfo.InvariantCulture)))
            {
                continue;
            }
            // Skips a raw value when an HRESULT explanation already present in the seen set
            // accounts for it. This avoids a second explanation for the same failure.
            if (RawWin32HexAlreadyExplainedByHResult(code, evidenceText, bugCheckContext, seen))
            {
                continue;
            }

            // The code is passed as an exception code only if ExceptionCodes lists it, and as a
            // bug check only in bug-check context when it is a known bug check. The original
            // spelling is the code text, and the whole evidence serves as related events.
            explanations.Add(ExplainCrash(ExceptionCodes.ContainsKey(code) ? code : null, bugCheckContext && IsKnownBugCheckCode(code) ? code : null, csv, "", faultingContext, "", evidenceText));
            // Marks the code so the later signature, pattern and decimal passes see it as
            // explained.
            seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture));
        }

        // Modules get their own explanations only when no pairing happened. When codes and modules
        // both appear, the first module is folded into the code explanations, and this loop adds
        // no separate module entries.
        if (hexCodes.Count == 0 || modules.Count == 0)
        {
            foreach (var module in modules)
            {
                var info = ResolveModuleInfo(module);
                if (info != null)
                {
                    explanations.Add(ExplainModule(info, evidenceText));
                }
            }
        }

        // These passes run last, after every code and module key from the earlier passes has been
        // recorded.
        AppendEventSignatureExplanations(evidenceText, explanations, seen);
        AppendTextPatternExplanations(evidenceText, explanations, seen);
        AppendDeviceProblemCodeExplanations(evidenceText, explanations, seen);
        AppendDecimalCodeExplanations(evidenceText, explanations, seen);

        return explanations;
    }

    /// <summary>
    /// The reverse lookup is built on first use. With the default Lazy mode it is built once even
    /// under concurrent calls.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> FilteringPlatformSdkSymbolCodesLazy = new(BuildFilteringPlatformSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> FilteringPlatformSdkSymbolCodes => FilteringPlatformSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Inverts the code-to-symbol table into a symbol-to-code lookup that ignores case. If two
    /// codes shared a symbol, the later entry would overwrite the earlier one.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildFilteringPlatformSdkSymbolCodes()
    {
        var values = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in FilteringPlatformSdkSymbols)
        {
            values[pair.Value] = pair.Key;
        }
        return values;
    }

    private static void AppendFilteringPlatformSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Matches FWP_E_ names in any case as whole identifiers, so FWP_E_X inside MY_FWP_E_X is
        // not taken. The match is uppercased before lookup so the shown symbol is canonical.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])FWP_E_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            // Unknown FWP_E_ names are ignored and not reported as generic entries.
            if (!FilteringPlatformSdkSymbolCodes.TryGetValue(symbol, out var code) ||
                !TryCreateFilteringPlatformSdkInfo(code, out var codeInfo))
            {
                continue;
            }

            // Uses the same "code:" key as the hex loop. A symbol found here therefore suppresses
            // the generic explanation of the same numeric HRESULT elsewhere in the text.
            var key = "code:" + code.ToString("X8", CultureInfo.InvariantCulture);
            if (!seen.Add(key))
            {
                continue;
            }

            // The null-forgiving operator relies on the try method returning true only after
            // setting the entry. The label shows both forms, for example "FWP_E_... (0x8032000D)".
            explanations.Add(new DiagnosticExplanation(
                symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                codeInfo!.PlainMeaning,
                AsEvidenceGuidance(codeInfo.RootCauseHint),
                "Correlation clues: " + string.Join(" ", codeInfo.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", codeInfo.NextChecks)));
        }
    }

    /// <summary>
    /// Builds a Windows Filtering Platform entry from the code's symbol and the family derived from
    /// it. It returns false and null for codes not in the table.
    /// </summary>
    private static bool TryCreateFilteringPlatformSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (FilteringPlatformSdkSymbols.TryGetValue(code, out var symbol))
        {
            var family = BuildFilteringPlatformSdkFamily(symbol);
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                symbol,
                "Windows reported the official Windows Filtering Platform HRESULT 0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ", " + symbol + ". This belongs to the " + family + ".",
                "This identifies the WFP result symbol, not the root cause by itself. Use the provider, layer, filter, callout, Base Filtering Engine, firewall, IPsec, VPN, network filter driver, and timestamp evidence before deciding what changed or what to repair.",
                Correlations: new[]
                {
                    "Windows Filtering Platform, Base Filtering Engine, Windows Firewall, IPsec, IKEEXT, VPN, NDIS filter, or security product events at the same timestamp",
                    "provider, layer, sublayer, filter, callout, condition, policy, tunnel, or connection details named near the code",
                    "recent firewall rule, VPN profile, security software, network driver, Windows Update, or policy changes"
                },
                NextChecks: new[]
                {
                    "Confirm whether the source is a firewall rule, WFP provider, filter/callout registration, IPsec/VPN policy, or network filter driver.",
                    "Compare the code timestamp with Network diagnostics, Event logs, firewall/IPsec policy changes, VPN records, and service state for BFE and IKEEXT.",
                    "Repair or reset firewall, VPN, IPsec, or security software configuration only when nearby evidence names that component."
                });
            return true;
        }

        // The out value must be assigned on this path too. Callers test the return value before
        // using it.
        info = null;
        return false;
    }
}
