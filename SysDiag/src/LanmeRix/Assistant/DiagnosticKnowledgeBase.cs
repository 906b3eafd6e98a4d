/*
 * Maps Windows app model and app state error codes between 15618 and 15693 to their symbols and
 * messages. It turns a raw code, its HRESULT_FROM_WIN32 form, or a symbol name found in free text
 * into diagnostic records. TryCreateAppModelStateSdkInfo builds the details for a raw code, and
 * both the HRESULT path and the text scanner reuse it after reducing their input to that raw code.
 * A symbol-to-code index is built lazily from the code table the first time it is read. The text
 * scanner shares a seen set keyed by both code forms, so it adds one explanation per code.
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
    /// Keyed by the raw code, not the HRESULT. Each value pairs the symbol that the text scanner
    /// resolves with the message placed into the plain meaning. Keys have gaps (15624, 15669 and
    /// 15670 are absent, for example), so membership must be tested through the dictionary rather
    /// than by numeric range.
    /// </summary>
    private static readonly IReadOnlyDictionary<uint, AppModelStateSdkResult> AppModelStateSdkResults = new Dictionary<uint, AppModelStateSdkResult>
    {
        [15618u] = new AppModelStateSdkResult("APPMODEL_ERROR_UNABLE_TO_SET_STATE_INFO", "api"), [15619u] = new AppModelStateSdkResult("APPMODEL_ERROR_UNABLE_TO_FIND_CONTAINER", "unable-to-find-container"), [15620u] = new AppModelStateSdkResult("APPMODEL_ERROR_SETTING_NOT_INITIALIZED", "setting-not-initialized"), [15621u] = new AppModelStateSdkResult("APPMODEL_ERROR_CONTAINER_NOT_CREATED", "container-not-created"), [15622u] = new AppModelStateSdkResult("APPMODEL_ERROR_DEFAULT_VALUE_MODIFICATION_NOT_ALLOWED", "default-value-modification-not-allowed"), [15623u] = new AppModelStateSdkResult("APPMODEL_ERROR_UNABLE_TO_REMOVE_CONTAINER", "unable-to-remove-container"), [15625u] = new AppModelStateSdkResult("APPMODEL_ERROR_SETTING_NOT_FOUND", "setting-not-found"), [15626u] = new AppModelStateSdkResult("APPMODEL_ERROR_CANNOT_SET_COMPOSITE_VALUE", "cannot-set-composite-value"), [15627u] = new AppModelStateSdkResult("APPMODEL_ERROR_UNKNOWN_VERSION", "unknown-version"), [15628u] = new AppModelStateSdkResult("APPMODEL_ERROR_NO_PACKAGE", "SCOPE_ERROR_UNEXPECTED_PACKAGE"), [15629u] = new AppModelStateSdkResult("APPMODEL_ERROR_INVALID_SCOPE", "invalid-scope"), [15630u] = new AppModelStateSdkResult("APPMODEL_ERROR_NO_APPLICATION", "SCOPE_ERROR_NO_APPLICATION"), [15631u] = new AppModelStateSdkResult("APPMODEL_ERROR_PACKAGE_NOT_AVAILABLE", "SCOPE_ERROR_UNAVAILABLE_STATE_SCOPE"), [15632u] = new AppModelStateSdkResult("APPMODEL_ERROR_SCOPE_NOT_FOUND", "ENUMERATE_ERROR_INVALID_ENUM_VALUE"), [15633u] = new AppModelStateSdkResult("APPMODEL_ERROR_NO_STATE", "no-state"), [15634u] = new AppModelStateSdkResult("APPMODEL_ERROR_STATE_VALUE_KEY_NOT_FOUND", "state-value-key-not-found"), [15635u] = new AppModelStateSdkResult("APPMODEL_ERROR_CONTAINER_RENAME_NOT_ALLOWED", "container-rename-not-allowed"), [15636u] = new AppModelStateSdkResult("APPMODEL_ERROR_PACKAGE_DEPENDENCY_DATA_CORRUPT", "package-dependency-data-corrupt"), [15637u] = new AppModelStateSdkResult("APPMODEL_ERROR_PACKAGE_DEPENDENCY_CYLE_DETECTED", "package-dependency-cyle-detected"), [15638u] = new AppModelStateSdkResult("APPMODEL_ERROR_PACKAGE_CONTENT_FOR_DEPENDENCY_CHANGED", "package-content-for-dependency-changed"), [15639u] = new AppModelStateSdkResult("APPMODEL_ERROR_PACKAGE_STREAM_DATA_CORRUPT", "package-stream-data-corrupt"), [15640u] = new AppModelStateSdkResult("APPMODEL_ERROR_PACKAGE_STREAM_WRITEBACK_FAILED", "package-stream-writeback-failed"), [15641u] = new AppModelStateSdkResult("APPMODEL_ERROR_FILE_PATHS_START_WITH_DEVICE_DOS_NAME", "file-paths-start-with-device-dos-name"), [15642u] = new AppModelStateSdkResult("APPMODEL_ERROR_COMPOSITE_VALUE_INCOMPLETE", "composite-value-incomplete"), [15643u] = new AppModelStateSdkResult("APPMODEL_ERROR_COMPOSITE_VALUE_HAS_SUBSPACES", "composite-value-has-subspaces"), [15644u] = new AppModelStateSdkResult("APPMODEL_ERROR_COMPOSITE_VALUE_BUFFER_TOO_SMALL", "composite-value-buffer-too-small"), [15645u] = new AppModelStateSdkResult("APPMODEL_ERROR_COMPOSITE_VALUE_INVALID_DATA", "composite-value-invalid-data"), [15646u] = new AppModelStateSdkResult("APPMODEL_ERROR_COMPOSITE_VALUE_MODIFICATION_NOT_ALLOWED", "composite-value-modification-not-allowed"), [15647u] = new AppModelStateSdkResult("APPMODEL_ERROR_COMPOSITE_VALUE_CONTAINS_NUL", "composite-value-contains-nul"), [15648u] = new AppModelStateSdkResult("APPMODEL_ERROR_PACKAGE_IDENTITY_ALREADY_EXISTS", "package-identity-already-exists"), [15649u] = new AppModelStateSdkResult("ERROR_STATE_LOAD_STORE_FAILED", "ERROR_STATE_LOAD_STORE_FAILED"), [15650u] = new AppModelStateSdkResult("ERROR_STATE_GET_VERSION_FAILED", "ERROR_STATE_GET_VERSION_FAILED"), [15651u] = new AppModelStateSdkResult("ERROR_STATE_SET_VERSION_FAILED", "ERROR_STATE_SET_VERSION_FAILED"), [15652u] = new AppModelStateSdkResult("ERROR_STATE_STRUCTURED_RESET_FAILED", "ERROR_STATE_STRUCTURED_RESET_FAILED"), [15653u] = new AppModelStateSdkResult("ERROR_STATE_OPEN_CONTAINER_FAILED", "ERROR_STATE_OPEN_CONTAINER_FAILED"), [15654u] = new AppModelStateSdkResult("ERROR_STATE_CREATE_CONTAINER_FAILED", "ERROR_STATE_CREATE_CONTAINER_FAILED"), [15655u] = new AppModelStateSdkResult("ERROR_STATE_DELETE_CONTAINER_FAILED", "ERROR_STATE_DELETE_CONTAINER_FAILED"), [15656u] = new AppModelStateSdkResult("ERROR_STATE_READ_SETTING_FAILED", "ERROR_STATE_READ_SETTING_FAILED"), [15657u] = new AppModelStateSdkResult("ERROR_STATE_WRITE_SETTING_FAILED", "ERROR_STATE_WRITE_SETTING_FAILED"), [15658u] = new AppModelStateSdkResult("ERROR_STATE_DELETE_SETTING_FAILED", "ERROR_STATE_DELETE_SETTING_FAILED"), [15659u] = new AppModelStateSdkResult("ERROR_STATE_QUERY_SETTING_FAILED", "ERROR_STATE_QUERY_SETTING_FAILED"), [15660u] = new AppModelStateSdkResult("ERROR_STATE_READ_COMPOSITE_SETTING_FAILED", "ERROR_STATE_READ_COMPOSITE_SETTING_FAILED"), [15661u] = new AppModelStateSdkResult("ERROR_STATE_WRITE_COMPOSITE_SETTING_FAILED", "ERROR_STATE_WRITE_COMPOSITE_SETTING_FAILED"), [15662u] = new AppModelStateSdkResult("ERROR_STATE_ENUMERATE_CONTAINER_FAILED", "ERROR_STATE_ENUMERATE_CONTAINER_FAILED"), [15663u] = new AppModelStateSdkResult("ERROR_STATE_ENUMERATE_SETTINGS_FAILED", "ERROR_STATE_ENUMERATE_SETTINGS_FAILED"), [15664u] = new AppModelStateSdkResult("ERROR_STATE_COMPOSITE_SETTING_VALUE_SIZE_LIMIT_EXCEEDED", "ERROR_STATE_COMPOSITE_SETTING_VALUE_SIZE_LIMIT_EXCEEDED"), [15665u] = new AppModelStateSdkResult("ERROR_STATE_SETTING_VALUE_SIZE_LIMIT_EXCEEDED", "ERROR_STATE_SETTING_VALUE_SIZE_LIMIT_EXCEEDED"), [15666u] = new AppModelStateSdkResult("ERROR_STATE_SETTING_NAME_SIZE_LIMIT_EXCEEDED", "ERROR_STATE_SETTING_NAME_SIZE_LIMIT_EXCEEDED"), [15667u] = new AppModelStateSdkResult("ERROR_STATE_CONTAINER_NAME_SIZE_LIMIT_EXCEEDED", "ERROR_STATE_CONTAINER_NAME_SIZE_LIMIT_EXCEEDED"), [15668u] = new AppModelStateSdkResult("ERROR_API_UNAVAILABLE", "ERROR_API_UNAVAILABLE"), [15671u] = new AppModelStateSdkResult("ERROR_STATE_SIZE_THRESHOLD_EXCEEDED", "ERROR_STATE_SIZE_THRESHOLD_EXCEEDED"), [15680u] = new AppModelStateSdkResult("ERROR_STATE_CONTAINER_NAME_CONTAINS_BACKSLASH", "ERROR_STATE_CONTAINER_NAME_CONTAINS_BACKSLASH"), [15681u] = new AppModelStateSdkResult("ERROR_STATE_CONTAINER_NAME_CONTAINS_FORWARDSLASH", "ERROR_STATE_CONTAINER_NAME_CONTAINS_FORWARDSLASH"), [15682u] = new AppModelStateSdkResult("ERROR_STATE_CONTAINER_NAME_ONLY_PERIODS", "ERROR_STATE_CONTAINER_NAME_ONLY_PERIODS"), [15683u] = new AppModelStateSdkResult("ERROR_STATE_SCOPE_ACCESS_DENIED", "ERROR_STATE_SCOPE_ACCESS_DENIED"), [15685u] = new AppModelStateSdkResult("ERROR_STATE_NOT_FOUND", "ERROR_STATE_NOT_FOUND"), [15686u] = new AppModelStateSdkResult("ERROR_STATE_STRUCTURED_NOT_SUPPORTED", "ERROR_STATE_STRUCTURED_NOT_SUPPORTED"), [15687u] = new AppModelStateSdkResult("ERROR_STATE_CORRUPT", "ERROR_STATE_CORRUPT"), [15690u] = new AppModelStateSdkResult("ERROR_STATE_RESOURCE_EXPIRED", "ERROR_STATE_RESOURCE_EXPIRED"), [15691u] = new AppModelStateSdkResult("ERROR_STATE_GET_FAILED", "ERROR_STATE_GET_FAILED"), [15692u] = new AppModelStateSdkResult("ERROR_STATE_SET_FAILED", "ERROR_STATE_SET_FAILED"), [15693u] = new AppModelStateSdkResult("ERROR_STATE_LOOKUP_FAILED", "ERROR_STATE_LOOKUP_FAILED")
    };
    /// <summary>
    /// Each access goes through the Lazy, so the reverse index is built once on first use and then
    /// reused.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> AppModelStateSdkSymbolCodes => AppModelStateSdkSymbolCodesLazy.Value;
    /// <summary>
    /// Declared after AppModelStateSdkResults, and the builder only runs when Value is first read,
    /// so the code table is always populated before it is enumerated.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> AppModelStateSdkSymbolCodesLazy = new(BuildAppModelStateSdkSymbolCodes);

    private static IReadOnlyDictionary<string, uint> BuildAppModelStateSdkSymbolCodes()
    {
        // OrdinalIgnoreCase lets a symbol match whatever its case. Indexer assignment means a
        // repeated symbol would keep the last code enumerated rather than throw.
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in AppModelStateSdkResults)
        {
            result[item.Value.Symbol] = item.Key;
        }

        return result;
    }

    /// <summary>
    /// Wraps a raw code as a Win32 failure HRESULT. For example, 15618 is 0x3D02, which gives
    /// 0x80073D02. Table codes fit in the low 16 bits, so the OR leaves the severity and facility
    /// bits intact.
    /// </summary>
    private static uint AppModelStateSdkHResultCode(uint rawCode) => 0x80070000 | rawCode;

    private static bool IsAppModelStateSdkCode(uint code) => AppModelStateSdkResults.ContainsKey(code);

    private static void AppendAppModelStateSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        // Null, empty or whitespace evidence adds nothing and leaves the seen set unchanged.
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // The lookarounds reject a symbol glued to identifier characters, so XERROR_STATE_CORRUPT
        // and ERROR_STATE_CORRUPT_2 are not taken. The pattern accepts any name with these
        // prefixes, and names missing from the table are dropped by the lookup below.
        foreach (Match match in Regex.Matches(
                     evidenceText,
                     @"(?<![A-Za-z0-9_])(?:APPMODEL_ERROR_[A-Z0-9_]+|ERROR_STATE_[A-Z0-9_]+|ERROR_API_UNAVAILABLE)(?![A-Za-z0-9_])",
                     RegexOptions.IgnoreCase))
        {
            // Upper-casing only normalises the displayed title, because the index lookup ignores
            // case anyway.
            var symbol = match.Value.ToUpperInvariant();
            // Both lookups must succeed. A symbol missing from the index, or a code with no table
            // entry, is skipped silently.
            if (!AppModelStateSdkSymbolCodes.TryGetValue(symbol, out var code)
                || !TryCreateAppModelStateSdkInfo(code, out var info))
            {
                continue;
            }

            // Keys are eight hex digits. For 15619 (0x3D03) they are code:00003D03 and
            // code:80073D03.
            var key = "code:" + code.ToString("X8", CultureInfo.InvariantCulture);
            var hresultKey = "code:" + AppModelStateSdkHResultCode(code).ToString("X8", CultureInfo.InvariantCulture);
            // Checking the HRESULT key first means a code already explained in its wrapped form is
            // skipped without adding its raw key. Add returning false skips repeats of the raw
            // form, including the same symbol appearing twice in one text.
            if (seen.Contains(hresultKey) || !seen.Add(key))
            {
                continue;
            }

            // Marking the wrapped form as well stops a later HRESULT-based explanation for the
            // same code from repeating this one.
            seen.Add(hresultKey);
            // The title reads like "ERROR_STATE_CORRUPT (15687)". Each correlation becomes its own
            // "Look for X." sentence, joined by spaces.
            explanations.Add(new DiagnosticExplanation(
                $"{symbol} ({code.ToString(CultureInfo.InvariantCulture)})",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => $"Look for {value}.")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Returns false with a null info for any code not in the table, so callers must check the
    /// result before touching info.
    /// </summary>
    private static bool TryCreateAppModelStateSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (!AppModelStateSdkResults.TryGetValue(code, out var result))
        {
            info = null!;
            return false;
        }

        // The heading prefix is chosen by the numeric range of the raw code, and every code
        // outside the listed ranges falls to the general app model/state wording.
        var title = code switch
        {
            >= 15700 and <= 15707 => "AppModel runtime result",
            >= 15800 and <= 15818 => "AppX State Manager result",
            15841u => "API availability result",
            _ => "Windows app model/state result"
        };
        // Positional values are the display code, a heading, the plain meaning, the root-cause
        // hint, the correlations and the next checks. The HRESULT variant overrides the display
        // code, meaning and hint by name.
        info = new DiagnosticCodeInfo(
            $"Windows error {code.ToString(CultureInfo.InvariantCulture)}",
            title + " " + result.Symbol,
            "Windows reported the official " + title + " " + code.ToString(CultureInfo.InvariantCulture) + ", " + result.Symbol + ": " + result.Message,
              "This identifies the Windows app model/state result symbol, not the root cause by itself. Use the package identity, app identity, AppModel Runtime event, state container, setting name, caller app type, policy, profile, and timestamp evidence before choosing a repair.",
              BuildAppModelStateSdkCorrelations(code),
              BuildAppModelStateSdkNextChecks(code));
        return true;
    }

    private static bool TryCreateAppModelStateSdkHResultInfo(uint code, out DiagnosticCodeInfo info)
    {
        // Only HRESULTs with the failure bit and the Win32 facility qualify. Anything outside
        // 0x80070000 to 0x8007FFFF returns false without a table lookup.
        if (code is < 0x80070000 or > 0x8007FFFF)
        {
            info = null!;
            return false;
        }

        // Masking the low 16 bits recovers the raw code, so 0x80073D02 yields 15618. A Win32
        // HRESULT whose low word is not in the table, such as 0x80070005, still returns false
        // here.
        if (!TryCreateAppModelStateSdkInfo(code & 0xFFFF, out var baseInfo))
        {
            info = null!;
            return false;
        }

        // The with expression copies baseInfo and replaces three members. The heading,
        // correlations and next checks stay identical to those for the raw code, and only the
        // display code and the added wrapper sentences differ.
        info = baseInfo with
        {
            DisplayCode = "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            PlainMeaning = baseInfo.PlainMeaning + " Windows reported it here as the HRESULT_FROM_WIN32 wrapper 0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ".",
            RootCauseHint = baseInfo.RootCauseHint + " The wrapper changes representation only; it does not add a separate cause."
        };
        return true;
    }
}
