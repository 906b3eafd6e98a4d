/*
 * Turns a numeric crash or error code, plus any text that came with it, into one
 * DiagnosticCodeInfo entry by walking a long, fixed-priority chain of lookup tables and helper
 * methods and returning the first hit. Context flags are first derived from three caller strings,
 * and they steer the ambiguous WMI, MCA and WinHttp/WinInet branches. The numeric exception code
 * is tried first, then the bug-check code, then a hex value parsed from the crash-code text, which
 * goes through a near copy of the exception chain. If all of these miss, a generic entry is built
 * from the text.
 */
namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    /// <summary>
    /// Precedence is positional: the first branch that yields a value wins and nothing after it
    /// runs. So moving a branch up or down changes the answer for any value that more than one
    /// table or helper accepts. Any of the five inputs may be null. When both numeric codes are
    /// null and crashCodeText does not parse, control goes straight to the generic entry at the
    /// end. Every branch returns an entry, so callers always get a non-null result when the lookups
    /// and helpers do.
    /// </summary>
    private static DiagnosticCodeInfo ResolveCodeInfo(
        uint? exceptionCode,
        uint? bugCheckCode,
        string? crashCodeText,
        string? bugCheckName,
        string? contextText)
    {
        // Each context flag ORs the same predicate over all three strings, so a hint in any one of
        // them is enough. The OR short-circuits, so later strings are not checked once one
        // matches. The flags are computed before any lookup, so the numeric and parsed-text paths
        // below both see the same values.
        var hasWmiContext = LooksLikeWmiHResultContext(crashCodeText) ||
                            LooksLikeWmiHResultContext(bugCheckName) ||
                            LooksLikeWmiHResultContext(contextText);
        // Kept apart from the WinInet flag because the raw WinHttp/WinInet helper further down
        // receives both flags separately. It can therefore tell which kind of context was present,
        // or whether both or neither were.
        var hasWinHttpContext = LooksLikeWinHttpContext(crashCodeText) ||
                               LooksLikeWinHttpContext(bugCheckName) ||
                               LooksLikeWinHttpContext(contextText);
        // Like the WinHttp flag, this is used only as an argument to the raw WinInet/WinHttp
        // helper in both paths, not as a guard on a branch here.
        var hasWinInetContext = LooksLikeWinInetContext(crashCodeText) ||
                               LooksLikeWinInetContext(bugCheckName) ||
                               LooksLikeWinInetContext(contextText);
        // Passed into the two MCA helpers in both paths rather than used as an outer condition, so
        // those helpers decide for themselves how the flag affects a match.
        var hasMcaSystemContext = LooksLikeMcaSystemContext(crashCodeText) ||
                                 LooksLikeMcaSystemContext(bugCheckName) ||
                                 LooksLikeMcaSystemContext(contextText);

        // The pattern "is { } name" unwraps the nullable uint. When exceptionCode is null, this
        // branch and every other exceptionCode branch below fail, and control drops to the
        // bug-check lookups. Each branch binds a fresh variable name because C# scopes pattern and
        // out variables declared in an if condition to the enclosing block, so reusing a name here
        // would not compile.
        if (exceptionCode is { } exceptionValue &&
            ExceptionCodes.TryGetValue(exceptionValue, out var exactExceptionCode))
        {
            return exactExceptionCode;
        }

        // Checked only after ExceptionCodes, so a value present in both tables resolves to the
        // ExceptionCodes entry.
        if (exceptionCode is { } exactNativeStatusValue &&
            NativeStatusCodes.TryGetValue(exactNativeStatusValue, out var exactNativeStatusCode))
        {
            return exactNativeStatusCode;
        }

        // Unlike the plain table lookups above, this one calls a helper that may build the entry
        // for the value rather than read it from a table. Placing it before the task, general and
        // SDK lookups lets it claim a value first.
        if (exceptionCode is { } syntheticNtStatusValue &&
            TryCreateNtStatusHResultCodeInfo(syntheticNtStatusValue, out var syntheticNtStatusCode))
        {
            return syntheticNtStatusCode;
        }

        // TaskSchedulerCodes is consulted before the text-aware resolvers and the general table. A
        // value it knows is therefore never reinterpreted through the strings.
        if (exceptionCode is { } taskCode && TaskSchedulerCodes.TryGetValue(taskCode, out var taskCodeInfo))
        {
            return taskCodeInfo;
        }

        // The first branch that passes the three strings along with the number, so wording in the
        // crash text, bug-check name or context can influence the entry chosen. It sits ahead of
        // GeneralCodes and WindowsUpdateCodes, so a text-backed match here takes priority over
        // them.
        if (exceptionCode is { } explicitWebTransferCode &&
            TryResolveExplicitWebTransferSymbol(explicitWebTransferCode, crashCodeText, bugCheckName, contextText, out var exactWebTransferCodeInfo))
        {
            return exactWebTransferCodeInfo;
        }

        // Same shape as the web-transfer resolver, with the three strings passed through. It is
        // checked after it, so a value both would accept is settled by the web-transfer one.
        if (exceptionCode is { } explicitDotNetCode &&
            TryResolveExplicitDotNetSymbol(explicitDotNetCode, crashCodeText, bugCheckName, contextText, out var exactDotNetCodeInfo))
        {
            return exactDotNetCodeInfo;
        }

        // GeneralCodes comes before WindowsUpdateCodes and before every WMI branch. A value
        // present in the general table never reaches the WMI handling at all.
        if (exceptionCode is { } generalCode && GeneralCodes.TryGetValue(generalCode, out var generalCodeInfo))
        {
            return generalCodeInfo;
        }

        // Last plain table before the WMI handling. Anything it misses falls into the
        // context-sensitive WMI branches next.
        if (exceptionCode is { } helpCode && WindowsUpdateCodes.TryGetValue(helpCode, out var helpCodeInfo))
        {
            return helpCodeInfo;
        }

        // Only used when no WMI hint was found in any of the three strings. A value that collides
        // with a WMI code then gets a dedicated ambiguous entry instead of being presented as a
        // WMI error. With a WMI hint, this is skipped and the WmiCodes and WMI helper branches
        // below get their turn.
        if (exceptionCode is { } ambiguousWmiValue &&
            IsAmbiguousWmiCollisionHResult(ambiguousWmiValue) &&
            !hasWmiContext)
        {
            return CreateAmbiguousWmiCollisionCodeInfo(ambiguousWmiValue);
        }

        // Same rule as the branch above, for the MOF collision set. Both ambiguous checks run
        // before any WMI lookup, so without context a colliding value never reaches WmiCodes.
        if (exceptionCode is { } ambiguousWmiMofValue &&
            IsAmbiguousWmiMofCollisionHResult(ambiguousWmiMofValue) &&
            !hasWmiContext)
        {
            return CreateAmbiguousWmiMofCollisionCodeInfo(ambiguousWmiMofValue);
        }

        // The three WMI branches require the WMI context flag. Without a WMI hint they never
        // match, and a non-colliding value goes on to the Direct3D and SDK lookups.
        if (exceptionCode is { } wmiValue && hasWmiContext &&
            WmiCodes.TryGetValue(wmiValue, out var wmiCodeInfo))
        {
            return wmiCodeInfo;
        }

        // With WMI context, the WmiCodes table wins over this helper, and this helper wins over
        // the MOF helper below.
        if (exceptionCode is { } wmiSdkValue && hasWmiContext &&
            TryCreateWmiSdkErrorInfo(wmiSdkValue, out var wmiSdkCodeInfo))
        {
            return wmiSdkCodeInfo;
        }

        // Last WMI branch. When it misses, a value with WMI context still continues into the
        // remaining lookups like any other.
        if (exceptionCode is { } wmiMofValue && hasWmiContext &&
            TryCreateWmiMofErrorInfo(wmiMofValue, out var wmiMofCodeInfo))
        {
            return wmiMofCodeInfo;
        }

        // The Direct3D 9 table comes before the helper for later Direct3D versions, so a value
        // both know keeps the table's entry.
        if (exceptionCode is { } d3dValue && Direct3D9Codes.TryGetValue(d3dValue, out var d3dCodeInfo))
        {
            return d3dCodeInfo;
        }

        if (exceptionCode is { } modernDirect3DCode &&
            TryCreateModernDirect3DSdkInfo(modernDirect3DCode, out var modernDirect3DCodeInfo))
        {
            return modernDirect3DCodeInfo;
        }

        if (exceptionCode is { } windowsMlCode &&
            TryCreateWindowsMlSdkInfo(windowsMlCode, out var windowsMlCodeInfo))
        {
            return windowsMlCodeInfo;
        }

        // The supplemental and platform tables sit between the graphics helpers and the app-model
        // helpers. Moving them would change which source answers a value that more than one of
        // them accepts.
        if (exceptionCode is { } supplementalValue &&
            SupplementalCodes.TryGetValue(supplementalValue, out var supplementalCodeInfo))
        {
            return supplementalCodeInfo;
        }

        if (exceptionCode is { } platformValue &&
            PlatformCodes.TryGetValue(platformValue, out var platformCodeInfo))
        {
            return platformCodeInfo;
        }

        // From here on, most families have a pair of helpers: a plain one, then an HResult variant
        // tried right after it. A value accepted by the plain helper never reaches its HResult
        // partner.
        if (exceptionCode is { } appPackageValue &&
            TryCreateAppPackageSdkInfo(appPackageValue, out var appPackageCodeInfo))
        {
            return appPackageCodeInfo;
        }

        if (exceptionCode is { } appxDeploymentValue &&
            TryCreateAppxDeploymentSdkInfo(appxDeploymentValue, out var appxDeploymentCodeInfo))
        {
            return appxDeploymentCodeInfo;
        }

        if (exceptionCode is { } appxDeploymentHResultValue &&
            TryCreateAppxDeploymentSdkHResultInfo(appxDeploymentHResultValue, out var appxDeploymentHResultCodeInfo))
        {
            return appxDeploymentHResultCodeInfo;
        }

        if (exceptionCode is { } appModelStateValue &&
            TryCreateAppModelStateSdkInfo(appModelStateValue, out var appModelStateCodeInfo))
        {
            return appModelStateCodeInfo;
        }

        if (exceptionCode is { } appModelStateHResultValue &&
            TryCreateAppModelStateSdkHResultInfo(appModelStateHResultValue, out var appModelStateHResultCodeInfo))
        {
            return appModelStateHResultCodeInfo;
        }

        if (exceptionCode is { } storeSdkValue &&
            TryCreateStoreSdkInfo(storeSdkValue, out var storeSdkCodeInfo))
        {
            return storeSdkCodeInfo;
        }

        if (exceptionCode is { } storeSdkHResultValue &&
            TryCreateStoreSdkHResultInfo(storeSdkHResultValue, out var storeSdkHResultCodeInfo))
        {
            return storeSdkHResultCodeInfo;
        }

        // The Bluetooth background-task helper runs before the general Bluetooth helper, so a
        // value both accept resolves to the background-task entry.
        if (exceptionCode is { } bluetoothBackgroundTaskValue &&
            TryCreateBluetoothBackgroundTaskSdkInfo(bluetoothBackgroundTaskValue, out var bluetoothBackgroundTaskCodeInfo))
        {
            return bluetoothBackgroundTaskCodeInfo;
        }

        if (exceptionCode is { } bluetoothValue &&
            TryCreateBluetoothSdkInfo(bluetoothValue, out var bluetoothCodeInfo))
        {
            return bluetoothCodeInfo;
        }

        if (exceptionCode is { } setupApiValue &&
            TryCreateSetupApiSdkInfo(setupApiValue, out var setupApiCodeInfo))
        {
            return setupApiCodeInfo;
        }

        // The security package, certificate trust, crypto provider and crypto API helpers run in
        // that order. Overlapping values are claimed by the earliest one.
        if (exceptionCode is { } securityPackageValue &&
            TryCreateSecurityPackageSdkInfo(securityPackageValue, out var securityPackageCodeInfo))
        {
            return securityPackageCodeInfo;
        }

        if (exceptionCode is { } certificateTrustValue &&
            TryCreateCertificateTrustSdkInfo(certificateTrustValue, out var certificateTrustCodeInfo))
        {
            return certificateTrustCodeInfo;
        }

        if (exceptionCode is { } cryptoProviderValue &&
            TryCreateCryptoProviderSdkInfo(cryptoProviderValue, out var cryptoProviderCodeInfo))
        {
            return cryptoProviderCodeInfo;
        }

        if (exceptionCode is { } cryptoApiValue &&
            TryCreateCryptoApiSdkInfo(cryptoApiValue, out var cryptoApiCodeInfo))
        {
            return cryptoApiCodeInfo;
        }

        // These two COM helpers run well before the COM runtime, activation and RPC helpers near
        // the end of the chain. A value all of them accept resolves here.
        if (exceptionCode is { } comClientValue &&
            TryCreateComClientSdkInfo(comClientValue, out var comClientCodeInfo))
        {
            return comClientCodeInfo;
        }

        if (exceptionCode is { } comAutomationValue &&
            TryCreateComAutomationSdkInfo(comAutomationValue, out var comAutomationCodeInfo))
        {
            return comAutomationCodeInfo;
        }

        if (exceptionCode is { } inputValue &&
            TryCreateInputSdkInfo(inputValue, out var inputCodeInfo))
        {
            return inputCodeInfo;
        }

        if (exceptionCode is { } uiValue &&
            TryCreateUiSdkInfo(uiValue, out var uiCodeInfo))
        {
            return uiCodeInfo;
        }

        if (exceptionCode is { } tabletPcValue &&
            TryCreateTabletPcInkSdkInfo(tabletPcValue, out var tabletPcCodeInfo))
        {
            return tabletPcCodeInfo;
        }

        if (exceptionCode is { } comPlusValue &&
            TryCreateComPlusTransactionSdkInfo(comPlusValue, out var comPlusCodeInfo))
        {
            return comPlusCodeInfo;
        }

        if (exceptionCode is { } comAdminValue &&
            TryCreateComAdminSdkInfo(comAdminValue, out var comAdminCodeInfo))
        {
            return comAdminCodeInfo;
        }

        // The filter manager, desktop composition, DirectWrite and audio helpers each get one
        // turn, in this order, before the display and graphics kernel family.
        if (exceptionCode is { } filterManagerValue &&
            TryCreateFilterManagerSdkInfo(filterManagerValue, out var filterManagerCodeInfo))
        {
            return filterManagerCodeInfo;
        }

        if (exceptionCode is { } dwmValue &&
            TryCreateDwmSdkInfo(dwmValue, out var dwmCodeInfo))
        {
            return dwmCodeInfo;
        }

        if (exceptionCode is { } directCompositionValue &&
            TryCreateDirectCompositionSdkInfo(directCompositionValue, out var directCompositionCodeInfo))
        {
            return directCompositionCodeInfo;
        }

        if (exceptionCode is { } directWriteValue &&
            TryCreateDirectWriteSdkInfo(directWriteValue, out var directWriteCodeInfo))
        {
            return directWriteCodeInfo;
        }

        if (exceptionCode is { } audioEngineValue &&
            TryCreateAudioEngineSdkInfo(audioEngineValue, out var audioEngineCodeInfo))
        {
            return audioEngineCodeInfo;
        }

        if (exceptionCode is { } displayMonitorValue &&
            TryCreateDisplayMonitorSdkInfo(displayMonitorValue, out var displayMonitorCodeInfo))
        {
            return displayMonitorCodeInfo;
        }

        // The graphics kernel helper runs before the VidPN, port, output protection and monitor
        // configuration helpers, so it gets the first chance at any value they share.
        if (exceptionCode is { } graphicsKernelValue &&
            TryCreateGraphicsKernelSdkInfo(graphicsKernelValue, out var graphicsKernelCodeInfo))
        {
            return graphicsKernelCodeInfo;
        }

        if (exceptionCode is { } graphicsVidPnValue &&
            TryCreateGraphicsVidPnSdkInfo(graphicsVidPnValue, out var graphicsVidPnCodeInfo))
        {
            return graphicsVidPnCodeInfo;
        }

        if (exceptionCode is { } graphicsPortValue &&
            TryCreateGraphicsPortSdkInfo(graphicsPortValue, out var graphicsPortCodeInfo))
        {
            return graphicsPortCodeInfo;
        }

        if (exceptionCode is { } graphicsOutputProtectionValue &&
            TryCreateGraphicsOutputProtectionSdkInfo(graphicsOutputProtectionValue, out var graphicsOutputProtectionCodeInfo))
        {
            return graphicsOutputProtectionCodeInfo;
        }

        if (exceptionCode is { } graphicsMonitorConfigurationValue &&
            TryCreateGraphicsMonitorConfigurationSdkInfo(graphicsMonitorConfigurationValue, out var graphicsMonitorConfigurationCodeInfo))
        {
            return graphicsMonitorConfigurationCodeInfo;
        }

        // The DNS and IPsec helpers run before the event log, collector, side-by-side, MUI and
        // resource manager pairs that follow.
        if (exceptionCode is { } dnsSdkValue &&
            TryCreateDnsSdkInfo(dnsSdkValue, out var dnsSdkCodeInfo))
        {
            return dnsSdkCodeInfo;
        }

        if (exceptionCode is { } ipsecSdkValue &&
            TryCreateIpsecSdkInfo(ipsecSdkValue, out var ipsecSdkCodeInfo))
        {
            return ipsecSdkCodeInfo;
        }

        if (exceptionCode is { } ipsecSdkHResultValue &&
            TryCreateIpsecSdkHResultInfo(ipsecSdkHResultValue, out var ipsecSdkHResultCodeInfo))
        {
            return ipsecSdkHResultCodeInfo;
        }

        if (exceptionCode is { } eventLogSdkValue &&
            TryCreateEventLogSdkInfo(eventLogSdkValue, out var eventLogSdkCodeInfo))
        {
            return eventLogSdkCodeInfo;
        }

        if (exceptionCode is { } eventLogSdkHResultValue &&
            TryCreateEventLogSdkHResultInfo(eventLogSdkHResultValue, out var eventLogSdkHResultCodeInfo))
        {
            return eventLogSdkHResultCodeInfo;
        }

        if (exceptionCode is { } eventCollectorValue &&
            TryCreateEventCollectorSdkInfo(eventCollectorValue, out var eventCollectorCodeInfo))
        {
            return eventCollectorCodeInfo;
        }

        if (exceptionCode is { } eventCollectorHResultValue &&
            TryCreateEventCollectorSdkHResultInfo(eventCollectorHResultValue, out var eventCollectorHResultCodeInfo))
        {
            return eventCollectorHResultCodeInfo;
        }

        if (exceptionCode is { } sideBySideValue &&
            TryCreateSideBySideSdkInfo(sideBySideValue, out var sideBySideCodeInfo))
        {
            return sideBySideCodeInfo;
        }

        if (exceptionCode is { } sideBySideHResultValue &&
            TryCreateSideBySideSdkHResultInfo(sideBySideHResultValue, out var sideBySideHResultCodeInfo))
        {
            return sideBySideHResultCodeInfo;
        }

        if (exceptionCode is { } muiValue &&
            TryCreateMuiSdkInfo(muiValue, out var muiCodeInfo))
        {
            return muiCodeInfo;
        }

        if (exceptionCode is { } muiHResultValue &&
            TryCreateMuiSdkHResultInfo(muiHResultValue, out var muiHResultCodeInfo))
        {
            return muiHResultCodeInfo;
        }

        if (exceptionCode is { } resourceManagerValue &&
            TryCreateResourceManagerSdkInfo(resourceManagerValue, out var resourceManagerCodeInfo))
        {
            return resourceManagerCodeInfo;
        }

        if (exceptionCode is { } resourceManagerHResultValue &&
            TryCreateResourceManagerSdkHResultInfo(resourceManagerHResultValue, out var resourceManagerHResultCodeInfo))
        {
            return resourceManagerHResultCodeInfo;
        }

        // The MCA helpers are the only ones in this chain, apart from the raw WinInet/WinHttp
        // helper, that take a precomputed context flag instead of being gated from outside.
        // Whether a match depends on that flag is decided inside the helper.
        if (exceptionCode is { } mcaSdkValue &&
            TryCreateMcaSdkInfoForContext(mcaSdkValue, hasMcaSystemContext, out var mcaSdkCodeInfo))
        {
            return mcaSdkCodeInfo;
        }

        if (exceptionCode is { } mcaSdkHResultValue &&
            TryCreateMcaSdkHResultInfoForContext(mcaSdkHResultValue, hasMcaSystemContext, out var mcaSdkHResultCodeInfo))
        {
            return mcaSdkHResultCodeInfo;
        }

        // The platform device, filtering platform and NDIS helpers come after MCA and before the
        // web helpers, in the same order as in the parsed-text path.
        if (exceptionCode is { } platformDeviceSdkValue &&
            TryCreatePlatformDeviceSdkInfo(platformDeviceSdkValue, out var platformDeviceSdkCodeInfo))
        {
            return platformDeviceSdkCodeInfo;
        }

        if (exceptionCode is { } platformDeviceSdkHResultValue &&
            TryCreatePlatformDeviceSdkHResultInfo(platformDeviceSdkHResultValue, out var platformDeviceSdkHResultCodeInfo))
        {
            return platformDeviceSdkHResultCodeInfo;
        }

        if (exceptionCode is { } filteringPlatformSdkValue &&
            TryCreateFilteringPlatformSdkInfo(filteringPlatformSdkValue, out var filteringPlatformSdkCodeInfo))
        {
            return filteringPlatformSdkCodeInfo;
        }

        if (exceptionCode is { } ndisSdkValue &&
            TryCreateNdisSdkInfo(ndisSdkValue, out var ndisSdkCodeInfo))
        {
            return ndisSdkCodeInfo;
        }

        // Both the WinHttp and WinInet flags are passed, so this helper can pick between the two
        // families or decline. It runs before the web content, JScript and WinInet SDK helpers,
        // and a value it accepts never reaches them.
        if (exceptionCode is { } winHttpOrWinInetValue &&
            TryCreateRawWinInetOrWinHttpHResultInfo(winHttpOrWinInetValue, hasWinHttpContext, hasWinInetContext, out var winHttpOrWinInetCodeInfo))
        {
            return winHttpOrWinInetCodeInfo;
        }

        if (exceptionCode is { } webContentSdkValue &&
            TryCreateWebContentSdkInfo(webContentSdkValue, out var webContentSdkCodeInfo))
        {
            return webContentSdkCodeInfo;
        }

        if (exceptionCode is { } jscriptSdkValue &&
            TryCreateJScriptSdkInfo(jscriptSdkValue, out var jscriptSdkCodeInfo))
        {
            return jscriptSdkCodeInfo;
        }

        if (exceptionCode is { } wininetSdkValue &&
            TryCreateWinInetSdkInfo(wininetSdkValue, out var wininetSdkCodeInfo))
        {
            return wininetSdkCodeInfo;
        }

        // The raw WinInet HResult helper comes after the WinInet SDK helper, keeping the
        // plain-then-HResult order used by the other pairs.
        if (exceptionCode is { } rawWinInetSdkValue &&
            TryCreateWinInetRawSdkHResultInfo(rawWinInetSdkValue, out var rawWinInetSdkCodeInfo))
        {
            return rawWinInetSdkCodeInfo;
        }

        // The COM runtime, activation, RPC and structured storage helpers form the last group of
        // family-specific checks before the Win32 HResult helper.
        if (exceptionCode is { } comRuntimeValue &&
            TryCreateComRuntimeSdkInfo(comRuntimeValue, out var comRuntimeCodeInfo))
        {
            return comRuntimeCodeInfo;
        }

        if (exceptionCode is { } comActivationValue &&
            TryCreateComActivationHResultInfo(comActivationValue, out var comActivationCodeInfo))
        {
            return comActivationCodeInfo;
        }

        if (exceptionCode is { } comRpcValue &&
            TryCreateComRpcHResultInfo(comRpcValue, out var comRpcCodeInfo))
        {
            return comRpcCodeInfo;
        }

        if (exceptionCode is { } structuredStorageValue &&
            TryCreateStructuredStorageInfo(structuredStorageValue, out var structuredStorageCodeInfo))
        {
            return structuredStorageCodeInfo;
        }

        // The Win32 HResult helper runs near the end, so every family-specific helper and table
        // above gets a chance first.
        if (exceptionCode is { } syntheticHResultValue &&
            TryCreateWin32HResultCodeInfo(syntheticHResultValue, out var syntheticHResultCode))
        {
            return syntheticHResultCode;
        }

        // In the numeric path, a DecimalCodes hit is returned directly. The parsed-text path
        // instead checks the value's size and the context before using such a hit.
        if (exceptionCode is { } decimalValue &&
            DecimalCodes.TryGetValue(decimalValue, out var decimalCodeInfo))
        {
            return decimalCodeInfo;
        }

        // Reached only when exceptionCode is null or matched nothing above. A bug-check code that
        // came with an unmatched exception code is still considered. No context flag gates these
        // two lookups, unlike the bug-check lookups in the parsed path.
        if (bugCheckCode is { } bugCheckValue && BugCheckCodes.TryGetValue(bugCheckValue, out var bugCheckCodeInfo))
        {
            return bugCheckCodeInfo;
        }

        // The supplemental bug-check table is consulted only when the main bug-check table misses,
        // so a value in both keeps the main entry.
        if (bugCheckCode is { } supplementalBugCheckValue && SupplementalBugCheckCodes.TryGetValue(supplementalBugCheckValue, out var supplementalBugCheckCodeInfo))
        {
            return supplementalBugCheckCodeInfo;
        }

        // Computed only after both numeric paths have failed, since only the parsed-text path uses
        // it. Parsed text is treated as a bug-check code only when one of the strings looks like
        // bug-check context.
        var isBugCheckContext = LooksLikeBugCheckContext(crashCodeText) ||
                                LooksLikeBugCheckContext(bugCheckName) ||
                                LooksLikeBugCheckContext(contextText);
        // Holds the same value as hasWmiContext. The parsed path reads it under this name, so the
        // WMI rules match those in the numeric path.
        var hasExplicitWmiCollisionContext = hasWmiContext;

        // Nothing here is reached unless the crash-code text parses as hex. If parsing fails,
        // every branch in this block is skipped and the generic entry is built. The parsed value
        // goes through much the same chain as exceptionCode, but it also includes context-gated
        // bug-check lookups and an extra small-value rule for decimal codes.
        if (TryParseHexCode(crashCodeText, out var parsedCodeValue))
        {
            // Same lookup as the first numeric branch. Text like the exception code is resolved by
            // the exception table before any bug-check or general interpretation.
            if (ExceptionCodes.TryGetValue(parsedCodeValue, out var exceptionCodeText))
            {
                return exceptionCodeText;
            }

            if (NativeStatusCodes.TryGetValue(parsedCodeValue, out var nativeStatusLookup))
            {
                return nativeStatusLookup;
            }

            if (TryCreateNtStatusHResultCodeInfo(parsedCodeValue, out var syntheticNtStatusLookupCode))
            {
                return syntheticNtStatusLookupCode;
            }

            if (TaskSchedulerCodes.TryGetValue(parsedCodeValue, out var taskCodeLookup))
            {
                return taskCodeLookup;
            }

            // The original strings are passed along with the parsed number, so the web-transfer
            // and .NET resolvers see the same text here as in the numeric path.
            if (TryResolveExplicitWebTransferSymbol(parsedCodeValue, crashCodeText, bugCheckName, contextText, out var explicitWebTransferLookupCode))
            {
                return explicitWebTransferLookupCode;
            }

            if (TryResolveExplicitDotNetSymbol(parsedCodeValue, crashCodeText, bugCheckName, contextText, out var explicitDotNetLookupCode))
            {
                return explicitDotNetLookupCode;
            }

            // Unlike the bugCheckCode branches, these two lookups also require bug-check context
            // in the strings. They sit after the exception, native status, task and text-aware
            // resolvers but before GeneralCodes. So, with context, a value in both the bug-check
            // and general tables resolves as a bug check.
            if (isBugCheckContext && BugCheckCodes.TryGetValue(parsedCodeValue, out var bugCheckCodeLookup))
            {
                return bugCheckCodeLookup;
            }

            // Same bug-check context condition and same main-then-supplemental order as the
            // numeric bug-check lookups.
            if (isBugCheckContext && SupplementalBugCheckCodes.TryGetValue(parsedCodeValue, out var supplementalBugCheckLookup))
            {
                return supplementalBugCheckLookup;
            }

            // Reached when there is no bug-check context, or when the bug-check tables missed.
            // From here the order matches the numeric path.
            if (GeneralCodes.TryGetValue(parsedCodeValue, out var parsedGeneralCode))
            {
                return parsedGeneralCode;
            }

            if (WindowsUpdateCodes.TryGetValue(parsedCodeValue, out var parsedHelpCode))
            {
                return parsedHelpCode;
            }

            // Same collision rule as in the numeric path: without a WMI hint in any string, a
            // colliding parsed value gets the ambiguous entry, and the WMI lookups below are then
            // unreachable for it.
            if (IsAmbiguousWmiCollisionHResult(parsedCodeValue) && !hasExplicitWmiCollisionContext)
            {
                return CreateAmbiguousWmiCollisionCodeInfo(parsedCodeValue);
            }

            if (IsAmbiguousWmiMofCollisionHResult(parsedCodeValue) && !hasExplicitWmiCollisionContext)
            {
                return CreateAmbiguousWmiMofCollisionCodeInfo(parsedCodeValue);
            }

            // With WMI context, the ambiguous checks above are skipped and these three lookups run
            // in the same order as in the numeric path.
            if (hasExplicitWmiCollisionContext && WmiCodes.TryGetValue(parsedCodeValue, out var parsedWmiCode))
            {
                return parsedWmiCode;
            }

            if (hasExplicitWmiCollisionContext && TryCreateWmiSdkErrorInfo(parsedCodeValue, out var parsedWmiSdkCode))
            {
                return parsedWmiSdkCode;
            }

            if (hasExplicitWmiCollisionContext && TryCreateWmiMofErrorInfo(parsedCodeValue, out var parsedWmiMofCode))
            {
                return parsedWmiMofCode;
            }

            // From the Direct3D 9 table through the structured storage helper, the branches mirror
            // the numeric chain one for one. Any reordering there should be repeated here to keep
            // the two paths consistent.
            if (Direct3D9Codes.TryGetValue(parsedCodeValue, out var parsedD3dCode))
            {
                return parsedD3dCode;
            }

            if (TryCreateModernDirect3DSdkInfo(parsedCodeValue, out var parsedModernDirect3DCode))
            {
                return parsedModernDirect3DCode;
            }

            if (TryCreateWindowsMlSdkInfo(parsedCodeValue, out var parsedWindowsMlCode))
            {
                return parsedWindowsMlCode;
            }

            if (SupplementalCodes.TryGetValue(parsedCodeValue, out var parsedSupplementalCode))
            {
                return parsedSupplementalCode;
            }

            if (PlatformCodes.TryGetValue(parsedCodeValue, out var parsedPlatformCode))
            {
                return parsedPlatformCode;
            }

            if (TryCreateAppPackageSdkInfo(parsedCodeValue, out var parsedAppPackageCode))
            {
                return parsedAppPackageCode;
            }

            if (TryCreateAppxDeploymentSdkInfo(parsedCodeValue, out var parsedAppxDeploymentCode))
            {
                return parsedAppxDeploymentCode;
            }

            if (TryCreateAppxDeploymentSdkHResultInfo(parsedCodeValue, out var parsedAppxDeploymentHResultCode))
            {
                return parsedAppxDeploymentHResultCode;
            }

            if (TryCreateAppModelStateSdkInfo(parsedCodeValue, out var parsedAppModelStateCode))
            {
                return parsedAppModelStateCode;
            }

            if (TryCreateAppModelStateSdkHResultInfo(parsedCodeValue, out var parsedAppModelStateHResultCode))
            {
                return parsedAppModelStateHResultCode;
            }

            if (TryCreateStoreSdkInfo(parsedCodeValue, out var parsedStoreCode))
            {
                return parsedStoreCode;
            }

            if (TryCreateStoreSdkHResultInfo(parsedCodeValue, out var parsedStoreHResultCode))
            {
                return parsedStoreHResultCode;
            }

            if (TryCreateBluetoothBackgroundTaskSdkInfo(parsedCodeValue, out var parsedBluetoothBackgroundTaskCode))
            {
                return parsedBluetoothBackgroundTaskCode;
            }

            if (TryCreateBluetoothSdkInfo(parsedCodeValue, out var parsedBluetoothCode))
            {
                return parsedBluetoothCode;
            }

            if (TryCreateSetupApiSdkInfo(parsedCodeValue, out var parsedSetupApiCode))
            {
                return parsedSetupApiCode;
            }

            if (TryCreateSecurityPackageSdkInfo(parsedCodeValue, out var parsedSecurityPackageCode))
            {
                return parsedSecurityPackageCode;
            }

            if (TryCreateCertificateTrustSdkInfo(parsedCodeValue, out var parsedCertificateTrustCode))
            {
                return parsedCertificateTrustCode;
            }

            if (TryCreateCryptoProviderSdkInfo(parsedCodeValue, out var parsedCryptoProviderCode))
            {
                return parsedCryptoProviderCode;
            }

            if (TryCreateCryptoApiSdkInfo(parsedCodeValue, out var parsedCryptoApiCode))
            {
                return parsedCryptoApiCode;
            }

            if (TryCreateComClientSdkInfo(parsedCodeValue, out var parsedComClientCode))
            {
                return parsedComClientCode;
            }

            if (TryCreateComAutomationSdkInfo(parsedCodeValue, out var parsedComAutomationCode))
            {
                return parsedComAutomationCode;
            }

            if (TryCreateInputSdkInfo(parsedCodeValue, out var parsedInputCode))
            {
                return parsedInputCode;
            }

            if (TryCreateUiSdkInfo(parsedCodeValue, out var parsedUiCode))
            {
                return parsedUiCode;
            }

            if (TryCreateTabletPcInkSdkInfo(parsedCodeValue, out var parsedTabletPcCode))
            {
                return parsedTabletPcCode;
            }

            if (TryCreateComPlusTransactionSdkInfo(parsedCodeValue, out var parsedComPlusCode))
            {
                return parsedComPlusCode;
            }

            if (TryCreateComAdminSdkInfo(parsedCodeValue, out var parsedComAdminCode))
            {
                return parsedComAdminCode;
            }

            if (TryCreateFilterManagerSdkInfo(parsedCodeValue, out var parsedFilterManagerCode))
            {
                return parsedFilterManagerCode;
            }

            if (TryCreateDwmSdkInfo(parsedCodeValue, out var parsedDwmCode))
            {
                return parsedDwmCode;
            }

            if (TryCreateDirectCompositionSdkInfo(parsedCodeValue, out var parsedDirectCompositionCode))
            {
                return parsedDirectCompositionCode;
            }

            if (TryCreateDirectWriteSdkInfo(parsedCodeValue, out var parsedDirectWriteCode))
            {
                return parsedDirectWriteCode;
            }

            if (TryCreateAudioEngineSdkInfo(parsedCodeValue, out var parsedAudioEngineCode))
            {
                return parsedAudioEngineCode;
            }

            if (TryCreateDisplayMonitorSdkInfo(parsedCodeValue, out var parsedDisplayMonitorCode))
            {
                return parsedDisplayMonitorCode;
            }

            if (TryCreateGraphicsKernelSdkInfo(parsedCodeValue, out var parsedGraphicsKernelCode))
            {
                return parsedGraphicsKernelCode;
            }

            if (TryCreateGraphicsVidPnSdkInfo(parsedCodeValue, out var parsedGraphicsVidPnCode))
            {
                return parsedGraphicsVidPnCode;
            }

            if (TryCreateGraphicsPortSdkInfo(parsedCodeValue, out var parsedGraphicsPortCode))
            {
                return parsedGraphicsPortCode;
            }

            if (TryCreateGraphicsOutputProtectionSdkInfo(parsedCodeValue, out var parsedGraphicsOutputProtectionCode))
            {
                return parsedGraphicsOutputProtectionCode;
            }

            if (TryCreateGraphicsMonitorConfigurationSdkInfo(parsedCodeValue, out var parsedGraphicsMonitorConfigurationCode))
            {
                return parsedGraphicsMonitorConfigurationCode;
            }

            if (TryCreateDnsSdkInfo(parsedCodeValue, out var parsedDnsSdkCode))
            {
                return parsedDnsSdkCode;
            }

            if (TryCreateIpsecSdkInfo(parsedCodeValue, out var parsedIpsecSdkCode))
            {
                return parsedIpsecSdkCode;
            }

            if (TryCreateIpsecSdkHResultInfo(parsedCodeValue, out var parsedIpsecSdkHResultCode))
            {
                return parsedIpsecSdkHResultCode;
            }

            if (TryCreateEventLogSdkInfo(parsedCodeValue, out var parsedEventLogSdkCode))
            {
                return parsedEventLogSdkCode;
            }

            if (TryCreateEventLogSdkHResultInfo(parsedCodeValue, out var parsedEventLogSdkHResultCode))
            {
                return parsedEventLogSdkHResultCode;
            }

            if (TryCreateEventCollectorSdkInfo(parsedCodeValue, out var parsedEventCollectorCode))
            {
                return parsedEventCollectorCode;
            }

            if (TryCreateEventCollectorSdkHResultInfo(parsedCodeValue, out var parsedEventCollectorHResultCode))
            {
                return parsedEventCollectorHResultCode;
            }

            if (TryCreateSideBySideSdkInfo(parsedCodeValue, out var parsedSideBySideCode))
            {
                return parsedSideBySideCode;
            }

            if (TryCreateSideBySideSdkHResultInfo(parsedCodeValue, out var parsedSideBySideHResultCode))
            {
                return parsedSideBySideHResultCode;
            }

            if (TryCreateMuiSdkInfo(parsedCodeValue, out var parsedMuiCode))
            {
                return parsedMuiCode;
            }

            if (TryCreateMuiSdkHResultInfo(parsedCodeValue, out var parsedMuiHResultCode))
            {
                return parsedMuiHResultCode;
            }

            if (TryCreateResourceManagerSdkInfo(parsedCodeValue, out var parsedResourceManagerCode))
            {
                return parsedResourceManagerCode;
            }

            if (TryCreateResourceManagerSdkHResultInfo(parsedCodeValue, out var parsedResourceManagerHResultCode))
            {
                return parsedResourceManagerHResultCode;
            }

            // The same MCA context flag computed at the top is reused, so parsed text and numeric
            // codes are treated alike.
            if (TryCreateMcaSdkInfoForContext(parsedCodeValue, hasMcaSystemContext, out var parsedMcaSdkCode))
            {
                return parsedMcaSdkCode;
            }

            if (TryCreateMcaSdkHResultInfoForContext(parsedCodeValue, hasMcaSystemContext, out var parsedMcaSdkHResultCode))
            {
                return parsedMcaSdkHResultCode;
            }

            if (TryCreatePlatformDeviceSdkInfo(parsedCodeValue, out var parsedPlatformDeviceSdkCode))
            {
                return parsedPlatformDeviceSdkCode;
            }

            if (TryCreatePlatformDeviceSdkHResultInfo(parsedCodeValue, out var parsedPlatformDeviceSdkHResultCode))
            {
                return parsedPlatformDeviceSdkHResultCode;
            }

            if (TryCreateFilteringPlatformSdkInfo(parsedCodeValue, out var parsedFilteringPlatformSdkCode))
            {
                return parsedFilteringPlatformSdkCode;
            }

            if (TryCreateNdisSdkInfo(parsedCodeValue, out var parsedNdisSdkCode))
            {
                return parsedNdisSdkCode;
            }

            // The raw WinInet/WinHttp helper again receives both context flags. It sits ahead of
            // the web content, JScript and WinInet SDK helpers, as in the numeric chain.
            if (TryCreateRawWinInetOrWinHttpHResultInfo(parsedCodeValue, hasWinHttpContext, hasWinInetContext, out var parsedRawWinInetOrWinHttpCode))
            {
                return parsedRawWinInetOrWinHttpCode;
            }

            if (TryCreateWebContentSdkInfo(parsedCodeValue, out var parsedWebContentSdkCode))
            {
                return parsedWebContentSdkCode;
            }

            if (TryCreateJScriptSdkInfo(parsedCodeValue, out var parsedJScriptSdkCode))
            {
                return parsedJScriptSdkCode;
            }

            if (TryCreateWinInetSdkInfo(parsedCodeValue, out var parsedWinInetSdkCode))
            {
                return parsedWinInetSdkCode;
            }

            if (TryCreateWinInetRawSdkHResultInfo(parsedCodeValue, out var parsedWinInetSdkHResultCode))
            {
                return parsedWinInetSdkHResultCode;
            }

            if (TryCreateComRuntimeSdkInfo(parsedCodeValue, out var parsedComRuntimeCode))
            {
                return parsedComRuntimeCode;
            }

            if (TryCreateComActivationHResultInfo(parsedCodeValue, out var parsedComActivationCode))
            {
                return parsedComActivationCode;
            }

            if (TryCreateComRpcHResultInfo(parsedCodeValue, out var parsedComRpcCode))
            {
                return parsedComRpcCode;
            }

            if (TryCreateStructuredStorageInfo(parsedCodeValue, out var parsedStructuredStorageCode))
            {
                return parsedStructuredStorageCode;
            }

            // Last family-specific check for the parsed value before the DecimalCodes special
            // handling below.
            if (TryCreateWin32HResultCodeInfo(parsedCodeValue, out var parsedSyntheticHResultCode))
            {
                return parsedSyntheticHResultCode;
            }

            // A DecimalCodes hit on parsed text is not returned directly. The numeric size and the
            // context decide between an explicitly ambiguous entry and one built from the table
            // entry plus the observed value.
            if (DecimalCodes.TryGetValue(parsedCodeValue, out var decimalCodeLookupBase))
            {
                // The ambiguous entry is used for parsed values from 0 to 0xFFFF (65535) unless
                // LooksLikeRawWin32CodeContext accepts the crash text or context text. For
                // example, a parsed 0x1F4 (500) with no such context takes the ambiguous branch. A
                // parsed 0x10000 (65536) is above the limit and always goes to the call below.
                if (parsedCodeValue <= 0xFFFF && !LooksLikeRawWin32CodeContext(crashCodeText, contextText))
                {
                    return CreateAmbiguousSmallHexCodeInfo(parsedCodeValue, crashCodeText);
                }

                // Reached for values above 0xFFFF, or small values with raw Win32 context. The
                // table entry, the parsed value and the original crash text all go to the helper
                // that builds the returned entry.
                return PreserveObservedRawWin32HexCode(decimalCodeLookupBase, parsedCodeValue, crashCodeText);
            }
        }

        // Built only when neither numeric code nor parsed text matched anything, or the text did
        // not parse. The literal "Unknown code" is passed last to FirstMeaningful, after
        // crashCodeText and bugCheckName.
        var fallbackCode = FirstMeaningful(crashCodeText, bugCheckName, "Unknown code");
        // The title passes bugCheckName first and the fallback code second. The remaining
        // arguments are fixed text that sends the reader to nearby events, the reported source and
        // recent system changes, since there is no specific entry for the code.
        return new DiagnosticCodeInfo(
            fallbackCode,
            FirstMeaningful(bugCheckName, fallbackCode),
            "SysDiag found this diagnostic code, but Elara does not have a specific plain-language entry for it yet.",
            "Use the code together with the surrounding source, process, file, and nearby events instead of treating the code alone as the complete explanation.",
            new[]
            {
                "related events at the same timestamp",
                "the source, process, or faulting file when reported",
                "recent driver, app, Windows Update, storage, or hardware changes"
            },
            new[]
            {
                "Compare the timestamp with Timeline, Reliability, Event logs, Device Manager, Storage, and Windows Update.",
                "If the same code repeats, capture the repeating source, process, or file and use that as the first lead."
            });
    }
}
