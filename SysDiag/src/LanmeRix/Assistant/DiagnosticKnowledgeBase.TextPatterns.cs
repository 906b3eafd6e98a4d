/*
 * Turns free-form evidence text into DiagnosticExplanation entries and builds the lookup tables
 * those scans read, each table created lazily. It scans for SDK result symbols (STG_, TPC_, UI_E_,
 * WEB_E_, WINML_ERR_) and for message phrases. Every Append method shares one caller-supplied seen
 * set: symbol scanners record "code:" plus eight uppercase hex digits, and the text-pattern scan
 * records "text-pattern:" plus a title, so each code or title is explained once per set. A symbol
 * scan maps the matched text back to a numeric code, then a TryCreate method builds the info that
 * becomes the explanation. The text-pattern scan skips matches whose code is already in seen, so
 * that suppression only works when code explanations are appended to the same set first.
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
    /// Finds STG_E_ and STG_S_ tokens in the text, resolves each one to its numeric code and adds
    /// one explanation per distinct code. Tokens missing from StructuredStorageSymbolCodes produce
    /// nothing. So do codes already in seen and codes without an entry in StructuredStorageSymbols.
    /// </summary>
    private static void AppendStructuredStorageSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        // Null, empty or whitespace-only text adds nothing and leaves seen unchanged.
        if (string.IsNullOrWhiteSpace(evidenceText))
            return;

        // The lookarounds keep the token whole, so "MYSTG_E_ABC" does not match. The tail is
        // greedy, so a trailing underscore becomes part of the looked-up symbol.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])STG_[ES]_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            // IgnoreCase lets "stg_e_abc" match, so the value is upper-cased before the lookup and
            // before it appears in the explanation title.
            var symbol = match.Value.ToUpperInvariant();
            if (!StructuredStorageSymbolCodes.TryGetValue(symbol, out var code))
                continue;

            // "X8" pads to eight uppercase hex digits, so 0x1F becomes "0000001F". This is the
            // exact form TextPatternAlreadyExplainedByCode compares against.
            var key = "code:" + code.ToString("X8", CultureInfo.InvariantCulture);
            // The key is claimed before the info lookup. A repeated token, or the same code
            // already recorded in this set by another scanner, is skipped. The code also counts as
            // handled when the lookup below fails.
            if (!seen.Add(key))
                continue;

            // info is non-null whenever this returns true.
            if (!TryCreateStructuredStorageInfo(code, out var info))
                continue;

            // The title is the upper-cased symbol followed by the padded hex code in parentheses.
            // Each correlation entry is wrapped as "Look for ...." and the next checks are joined
            // with single spaces.
            explanations.Add(new DiagnosticExplanation(
                symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => $"Look for {value}.")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Builds the generic structured-storage description for a code, reading only its symbol from
    /// StructuredStorageSymbols. Returns false with null info when the code has no symbol.
    /// </summary>
    private static bool TryCreateStructuredStorageInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (!StructuredStorageSymbols.TryGetValue(code, out var symbol))
        {
            info = null;
            return false;
        }

        var displayCode = "0x" + code.ToString("X8", CultureInfo.InvariantCulture);
        // Status versus error is decided by the symbol prefix, not by the code's bits; any symbol
        // without the STG_S_ prefix gets the error wording.
        var isStatus = symbol.StartsWith("STG_S_", StringComparison.OrdinalIgnoreCase);

        info = new DiagnosticCodeInfo(
            displayCode,
            isStatus ? "Structured storage status " + symbol : "Structured storage error " + symbol,
            $"Windows reported the official structured-storage result {symbol}.",
            isStatus
                ? "This is a structured-storage status/result constant, not automatically a failure. Use the caller, file path, storage object, and surrounding operation to decide whether it is expected."
                : "This points to a file, stream, compound-document, storage object, lock/share, disk-space, copy-protection, or storage-device path. Use the caller, file path, operation, and nearby storage/security events to identify the real owner.",
            [
                "file path, stream, package, or compound document named nearby",
                "caller process and API operation",
                "access denied, lock/share, disk space, or storage-device events",
                "security software, backup/sync, installer, or document-processing activity"
            ],
            [
                "Identify the file or storage object involved.",
                "Check permissions, locks, free space, path validity, and nearby storage events.",
                "Repair the owning app/package or storage path before treating this as a generic Windows failure."
            ]);
        return true;
    }
    /// <summary>
    /// Lazy defers merging the supplemental tables until the first read. In its default thread-safe
    /// mode it runs the builder once, even when several threads read it first at the same time.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<uint, DiagnosticCodeInfo>> SupplementalCodesLazy = new(BuildSupplementalCodes);
    private static IReadOnlyDictionary<uint, DiagnosticCodeInfo> SupplementalCodes => SupplementalCodesLazy.Value;

    /// <summary>
    /// Merges the five supplemental code tables in the listed order. A code present in more than
    /// one keeps the entry from the later table, so the .NET I/O table wins over the runtime one.
    /// </summary>
    private static IReadOnlyDictionary<uint, DiagnosticCodeInfo> BuildSupplementalCodes()
    {
        var combined = new Dictionary<uint, DiagnosticCodeInfo>();
        AddDiagnosticCodes(combined, SupplementalCodesRuntime);
        AddDiagnosticCodes(combined, SupplementalCodesDirectX);
        AddDiagnosticCodes(combined, SupplementalCodesInstallerStore);
        AddDiagnosticCodes(combined, SupplementalCodesWindowsNetworkUpdate);
        AddDiagnosticCodes(combined, SupplementalCodesDotNetIo);
        return combined;
    }

    /// <summary>
    /// Copies entries through the indexer, so duplicates overwrite rather than throw; a null source
    /// is treated as empty.
    /// </summary>
    private static void AddDiagnosticCodes(
        IDictionary<uint, DiagnosticCodeInfo> target,
        IReadOnlyDictionary<uint, DiagnosticCodeInfo>? source)
    {
        if (source == null)
            return;

        foreach (var item in source)
            target[item.Key] = item.Value;
    }

    /// <summary>
    /// Same lazy single-build pattern as the supplemental codes, applied to event signatures.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<EventSignatureInfo>> SupplementalEventSignaturesLazy = new(BuildSupplementalEventSignatures);
    private static IReadOnlyList<EventSignatureInfo> SupplementalEventSignatures =>
        SupplementalEventSignaturesLazy.Value;

    /// <summary>
    /// Concatenates four signature lists in order. Unlike the code merge, every duplicate is kept
    /// and order is preserved.
    /// </summary>
    private static IReadOnlyList<EventSignatureInfo> BuildSupplementalEventSignatures()
    {
        var combined = new List<EventSignatureInfo>();
        AddEventSignatures(combined, SupplementalEventSignaturesSystemSecurity);
        AddEventSignatures(combined, SupplementalEventSignaturesAppsStorage);
        AddEventSignatures(combined, SupplementalEventSignaturesUpdatesServices);
        AddEventSignatures(combined, SupplementalEventSignaturesPerformance);
        return combined;
    }

    private static void AddEventSignatures(
        ICollection<EventSignatureInfo> target,
        IReadOnlyList<EventSignatureInfo>? source)
    {
        if (source == null)
            return;

        foreach (var item in source)
            target.Add(item);
    }

    /// <summary>
    /// Lazy merged list of supplemental text-pattern signatures; AppendTextPatternExplanations
    /// reads it after the base TextPatternSignatures.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<TextPatternInfo>> SupplementalTextPatternSignaturesLazy = new(BuildSupplementalTextPatternSignatures);
    private static IReadOnlyList<TextPatternInfo> SupplementalTextPatternSignatures =>
        SupplementalTextPatternSignaturesLazy.Value;

    /// <summary>
    /// Order matters here: AppendTextPatternExplanations keeps the first signature for any title,
    /// so an earlier list wins when two lists share a title.
    /// </summary>
    private static IReadOnlyList<TextPatternInfo> BuildSupplementalTextPatternSignatures()
    {
        var combined = new List<TextPatternInfo>();
        AddTextPatternSignatures(combined, SupplementalTextPatternsAppRuntime);
        AddTextPatternSignatures(combined, SupplementalTextPatternsServicesStorage);
        AddTextPatternSignatures(combined, SupplementalTextPatternsNetworkSecurityUpdate);
        AddTextPatternSignatures(combined, SupplementalTextPatternsHardwareInstaller);
        AddTextPatternSignatures(combined, SupplementalTextPatternsDotNetTail);
        return combined;
    }

    private static void AddTextPatternSignatures(
        ICollection<TextPatternInfo> target,
        IReadOnlyList<TextPatternInfo>? source)
    {
        if (source == null)
            return;

        foreach (var item in source)
            target.Add(item);
    }
    /// <summary>
    /// Reverse index from Tablet PC ink symbol name to numeric code, built once from
    /// TabletPcInkSdkResults.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> TabletPcInkSdkSymbolCodesLazy = new(BuildTabletPcInkSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> TabletPcInkSdkSymbolCodes =>
        TabletPcInkSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Keys are case-insensitive. If two codes carry the same symbol, the one enumerated later
    /// replaces the earlier mapping.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildTabletPcInkSdkSymbolCodes()
    {
        var combined = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in TabletPcInkSdkResults)
            combined[item.Value.Symbol] = item.Key;
        return combined;
    }

    /// <summary>
    /// Same scan as the structured-storage version, for TPC_E_ and TPC_S_ tokens resolved through
    /// TabletPcInkSdkSymbolCodes.
    /// </summary>
    private static void AppendTabletPcInkSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
            return;

        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])TPC_[ES]_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (!TabletPcInkSdkSymbolCodes.TryGetValue(symbol, out var code))
                continue;

            var key = "code:" + code.ToString("X8", CultureInfo.InvariantCulture);
            if (!seen.Add(key))
                continue;

            if (!TryCreateTabletPcInkSdkInfo(code, out var info))
                continue;

            explanations.Add(new DiagnosticExplanation(
                symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => $"Look for {value}.")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Builds the info from the TabletPcInkSdkResults entry for the code, using its symbol and
    /// message. Returns false with null info when the code is absent.
    /// </summary>
    private static bool TryCreateTabletPcInkSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (!TabletPcInkSdkResults.TryGetValue(code, out var result))
        {
            info = null;
            return false;
        }

        var displayCode = "0x" + code.ToString("X8", CultureInfo.InvariantCulture);
        // Failure versus status comes from the top bit of the code, the HRESULT severity bit, not
        // from the symbol prefix. So 0x80000000 and above get failure wording, and 0x7FFFFFFF and
        // below get status wording.
        var isFailure = (code & 0x80000000u) != 0;
        info = new DiagnosticCodeInfo(
            displayCode,
            isFailure ? "Tablet PC inking result " + result.Symbol : "Tablet PC inking status " + result.Symbol,
            $"Windows reported the official Tablet PC inking result {result.Symbol}: {result.Message}.",
            isFailure
                ? "Use this with the pen, touch, ink, handwriting recognizer, packet/stroke data, recognizer rights, or tablet input component named near the code. The code alone does not prove that the physical device is faulty."
                : "This is a Tablet PC inking status result, not automatically a failure. Use the caller, recognizer, and surrounding operation to decide whether the status is expected.",
            [
                "pen, touch, ink canvas, handwriting recognizer, tablet input service, packet description, stroke, property, or rights evidence near the code",
                "app, driver, input service, language/handwriting feature, recognizer registration, or Windows Ink event at the same timestamp",
                "recent pen/touch driver, language pack, handwriting feature, app, or input configuration changes"
            ],
            [
                "Identify the app, recognizer, pen/touch device, property, packet, stroke, or input service named near the code.",
                "Check whether handwriting recognizers and language handwriting features are installed and accessible for the user.",
                "Repair the app, recognizer registration, or input driver only after the same caller and inking evidence repeat."
            ]);
        return true;
    }

    /// <summary>
    /// Adds one explanation per matching text-pattern signature, scanning base signatures before
    /// supplemental ones. A signature is skipped when none of its trigger phrases match. It is also
    /// skipped when a code it stands for is already in seen, or when its title was already used.
    /// </summary>
    private static void AppendTextPatternExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        // Reading SupplementalTextPatternSignatures here triggers its one-time build on the first
        // call.
        foreach (var signature in TextPatternSignatures.Concat(SupplementalTextPatternSignatures))
        {
            if (!TextPatternMatches(evidenceText, signature))
                continue;

            // This check runs before the title key is added, so a suppressed signature does not
            // claim its title in seen.
            if (TextPatternAlreadyExplainedByCode(signature, seen))
                continue;

            if (!seen.Add("text-pattern:" + signature.Title))
                continue;

            explanations.Add(new DiagnosticExplanation(
                signature.Title,
                signature.PlainMeaning,
                AsEvidenceGuidance(signature.WhyItMatters),
                "Evidence type: matched message text. Treat it as correlation guidance, not a standalone diagnosis. Correlation clues: " + string.Join(" ",
                    signature.Correlations.Select(value => $"Look for {value}.")),
                "Next checks: " + string.Join(" ", signature.NextChecks)));
        }
    }

    /// <summary>
    /// Empty or whitespace-only evidence never matches; otherwise a single matching trigger phrase
    /// is enough.
    /// </summary>
    private static bool TextPatternMatches(string evidenceText, TextPatternInfo signature) =>
        !string.IsNullOrWhiteSpace(evidenceText) &&
        signature.TriggerPhrases.Any(phrase => TextPatternPhraseMatches(evidenceText, phrase));

    // Short message phrases are common substrings. Keep ordinary text matches, but require
    // a boundary when a phrase starts or ends with a letter, number, or underscore; phrases
    // containing a backslash skip the trailing boundary.
    private static bool TextPatternPhraseMatches(string evidenceText, string phrase)
    {
        if (string.IsNullOrWhiteSpace(phrase))
            return false;

        // Phrase "  access   denied " trims to "access   denied", splits into "access" and
        // "denied", and escapes each part. The parts are joined with \s+, so any run of
        // whitespace, including tabs or line breaks, matches between the words.
        var normalizedPhrase = phrase.Trim();
        var pattern = string.Join(
            @"\s+",
            Regex.Split(normalizedPhrase, @"\s+")
                .Where(part => part.Length > 0)
                .Select(Regex.Escape));

        // normalizedPhrase[0] exists because whitespace-only phrases returned above. For "access
        // denied" both ends are letters, giving
        // (?<![\p{L}\p{N}_])access\s+denied(?![\p{L}\p{N}_]). That matches "Access denied." but
        // not "noaccess denied" or "access deniedX".
        var leadingBoundary = IsCodeOrWordCharacter(normalizedPhrase[0])
            ? @"(?<![\p{L}\p{N}_])"
            : string.Empty;
        // A phrase such as "\Device\Disk" ends in a letter but contains a backslash. It therefore
        // gets no trailing boundary and also matches "\Device\Disk2".
        var trailingBoundary = IsCodeOrWordCharacter(normalizedPhrase[^1]) && !AllowsTrailingCodeCharacters(normalizedPhrase)
            ? @"(?![\p{L}\p{N}_])"
            : string.Empty;

        // CultureInvariant with IgnoreCase keeps case folding independent of the current culture.
        return Regex.IsMatch(
            evidenceText,
            leadingBoundary + pattern + trailingBoundary,
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    /// <summary>
    /// Only the phrase's own first and last characters are tested here. The regex lookarounds then
    /// test the neighbouring evidence characters with the Unicode letter and number classes.
    /// </summary>
    private static bool IsCodeOrWordCharacter(char value) => char.IsLetterOrDigit(value) || value == '_';

    /// <summary>
    /// A backslash anywhere in the phrase counts, not only one at the end.
    /// </summary>
    private static bool AllowsTrailingCodeCharacters(string phrase) => phrase.Contains('\\');

    /// <summary>
    /// Returns true when seen already holds a code explanation for the failure this signature title
    /// stands for, so the phrase match would repeat it. Titles must equal the switch labels
    /// exactly, because the switch compares ordinally and case-sensitively. The code strings must
    /// be eight uppercase hex digits to match the "code:" keys the scanners write.
    /// </summary>
    private static bool TextPatternAlreadyExplainedByCode(TextPatternInfo signature, ISet<string> seen)
    {
        string? code = signature.Title switch
        {
            ".NET null reference" => "80004003",
            ".NET timeout" => "80131505",
            ".NET invalid operation" => "80131509",
            ".NET security exception" => "8013150A",
            ".NET format error" => "80131537",
            ".NET platform not supported" => "80131539",
            ".NET key not found" => "80131577",
            ".NET target invocation failed" => "80131604",
            ".NET reflection type load failure" => "80131602",
            ".NET file load failure" => "80131621",
            ".NET file not found" => "80070002",
            ".NET XML parse error" => "80131940",
            ".NET not implemented" => "80004001",
            ".NET invalid cast" => "80004002",
            ".NET directory not found" => "80070003",
            ".NET access violation" => "C0000005",
            ".NET stack overflow" => "C00000FD",
            ".NET type load failure" => "80131522",
            ".NET missing method" => "80131513",
            ".NET native entry point missing" => "80131523",
            ".NET native DLL missing" => "80131524",
            ".NET path too long" => "800700CE",
            "COM server execution failed" => "80080005",
            _ => null
        };

        // Titles not listed in the switch map to null and fall through to the special case below.
        if (code != null && seen.Contains("code:" + code))
            return true;

        // This title is tied to two codes, and either one being present suppresses it. The title
        // comparison here ignores case, unlike the switch above.
        return signature.Title.Equals("COM call rejected or busy", StringComparison.OrdinalIgnoreCase) &&
               (seen.Contains("code:8001010A") || seen.Contains("code:80010001"));
    }
    /// <summary>
    /// Reverse index from Windows UI symbol to numeric code, built once from UiSdkResults with
    /// case-insensitive keys. A later duplicate symbol replaces an earlier one.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> UiSdkSymbolCodesLazy = new(BuildUiSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> UiSdkSymbolCodes =>
        UiSdkSymbolCodesLazy.Value;

    private static IReadOnlyDictionary<string, uint> BuildUiSdkSymbolCodes()
    {
        var combined = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in UiSdkResults)
            combined[item.Value.Symbol] = item.Key;
        return combined;
    }

    /// <summary>
    /// Same scan-and-dedupe flow as the other symbol scanners, limited to UI_E_ tokens; no status
    /// prefix is matched.
    /// </summary>
    private static void AppendUiSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
            return;

        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])UI_E_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (!UiSdkSymbolCodes.TryGetValue(symbol, out var code))
                continue;

            var key = "code:" + code.ToString("X8", CultureInfo.InvariantCulture);
            if (!seen.Add(key))
                continue;

            if (!TryCreateUiSdkInfo(code, out var info))
                continue;

            explanations.Add(new DiagnosticExplanation(
                symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => $"Look for {value}.")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Returns false with null info for codes missing from UiSdkResults.
    /// </summary>
    private static bool TryCreateUiSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (!UiSdkResults.TryGetValue(code, out var result))
        {
            info = null;
            return false;
        }

        var displayCode = "0x" + code.ToString("X8", CultureInfo.InvariantCulture);
        // No severity test is made, unlike the ink variant, so every UI code gets the same
        // wording. The table message is appended without a trailing period.
        info = new DiagnosticCodeInfo(
            displayCode,
            "Windows UI result " + result.Symbol,
            $"Windows reported the official UI HRESULT {result.Symbol}: {result.Message}",
            "Use this with the UI object, callback, owning thread, storyboard, transition, timer, window, dimension, or animation timing context named near the result. The code alone does not prove Windows, the GPU driver, or the whole app is broken.",
            [
                "UI object, callback, owner object, thread, storyboard, transition, keyframe, timer, window, dimension, or animation timing evidence near the code",
                "app UI, window lifecycle, DirectComposition, DWM, input, accessibility, overlay, or animation events at the same timestamp",
                "recent app UI update, window close/shutdown, callback change, animation/storyboard change, display scaling, or threading change"
            ],
            [
                "Identify the app, UI object, callback, owner, thread, storyboard, transition, timer, or window named near the HRESULT.",
                "Compare the timestamp with app UI logs, window close/shutdown events, input, DirectComposition, DWM, and Reliability evidence.",
                "Repair or change the app/UI feature only after the same UI HRESULT repeats with the same object or operation."
            ]);
        return true;
    }
    /// <summary>
    /// Reverse index from web content symbol to numeric code, built once from WebContentSdkResults.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> WebContentSdkSymbolCodesLazy = new(BuildWebContentSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> WebContentSdkSymbolCodes =>
        WebContentSdkSymbolCodesLazy.Value;

    private static IReadOnlyDictionary<string, uint> BuildWebContentSdkSymbolCodes()
    {
        var combined = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in WebContentSdkResults)
            combined[item.Value.Symbol] = item.Key;
        return combined;
    }

    /// <summary>
    /// Scans for WEB_E_ tokens only. Otherwise it matches the other symbol scanners and shares the
    /// same "code:" key space in seen.
    /// </summary>
    private static void AppendWebContentSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
            return;

        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])WEB_E_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (!WebContentSdkSymbolCodes.TryGetValue(symbol, out var code))
                continue;

            var key = "code:" + code.ToString("X8", CultureInfo.InvariantCulture);
            if (!seen.Add(key))
                continue;

            if (!TryCreateWebContentSdkInfo(code, out var info))
                continue;

            explanations.Add(new DiagnosticExplanation(
                symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => $"Look for {value}.")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Returns false with null info for codes absent from WebContentSdkResults; every known web
    /// content code gets the same guidance text.
    /// </summary>
    private static bool TryCreateWebContentSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (!WebContentSdkResults.TryGetValue(code, out var result))
        {
            info = null;
            return false;
        }

        var displayCode = "0x" + code.ToString("X8", CultureInfo.InvariantCulture);
        info = new DiagnosticCodeInfo(
            displayCode,
            "Web content result " + result.Symbol,
            $"Windows reported the official web content result {result.Symbol}: {result.Message}",
            "This points to the format or content that a caller was processing, such as XML, JSON, a required field, or a resource-size limit. It is not by itself proof of a network, proxy, DNS, or TLS failure.",
            [
                "URL, file, response body, XML, JSON, schema, required element, required attribute, or resource size named near the code",
                "calling app, service, update component, Store/package component, or web request at the same timestamp",
                "nearby HTTP status, WinINet/WinHTTP HRESULT, parser exception, content-type, or download/cache event"
            ],
            [
                "Identify the caller and the XML/JSON/resource content named near the HRESULT.",
                "Compare the same timestamp with HTTP, WinINet, WinHTTP, Store, update, app, or parser events.",
                "Fix or refresh the source content only after confirming the same endpoint, file, or response repeats the same web content result."
            ]);
        return true;
    }
    /// <summary>
    /// Reverse index from Windows ML symbol to numeric code, built once from WindowsMlSdkResults.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> WindowsMlSdkSymbolCodesLazy = new(BuildWindowsMlSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> WindowsMlSdkSymbolCodes =>
        WindowsMlSdkSymbolCodesLazy.Value;

    private static IReadOnlyDictionary<string, uint> BuildWindowsMlSdkSymbolCodes()
    {
        var combined = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in WindowsMlSdkResults)
            combined[item.Value.Symbol] = item.Key;
        return combined;
    }

    private static void AppendWindowsMlSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
            return;

        // Only the WINML_ERR_ prefix is recognised, and a token must still resolve through
        // WindowsMlSdkSymbolCodes to produce anything.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])WINML_ERR_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            if (!WindowsMlSdkSymbolCodes.TryGetValue(symbol, out var code))
                continue;

            var key = "code:" + code.ToString("X8", CultureInfo.InvariantCulture);
            if (!seen.Add(key))
                continue;

            if (!TryCreateWindowsMlSdkInfo(code, out var info))
                continue;

            explanations.Add(new DiagnosticExplanation(
                symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => $"Look for {value}.")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// A missing code yields false and null. A known code gets uniform Windows ML guidance carrying
    /// the table's symbol and message.
    /// </summary>
    private static bool TryCreateWindowsMlSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (!WindowsMlSdkResults.TryGetValue(code, out var result))
        {
            info = null;
            return false;
        }

        var displayCode = "0x" + code.ToString("X8", CultureInfo.InvariantCulture);
        info = new DiagnosticCodeInfo(
            displayCode,
            "Windows ML result " + result.Symbol,
            $"Windows reported the official Windows ML HRESULT {result.Symbol}: {result.Message}",
            "Use this with the model, input/output binding, tensor/buffer size, selected compute device, GPU/CPU/NPU path, or app ML feature named near the result. The code alone does not prove the graphics device or model file is broken.",
            [
                "model file, input name, output name, binding, tensor shape, buffer size, device selection, or ML feature evidence near the code",
                "app update, model update, GPU/NPU/CPU driver, DirectML, graphics driver, or feature configuration changes",
                "nearby app, DirectX, DirectML, driver, or package events at the same timestamp"
            ],
            [
                "Identify the model, input/output name, binding, tensor shape, buffer size, and selected device named near the HRESULT.",
                "Check whether the app changed model files, ML feature settings, drivers, or device selection before the failure.",
                "Repair the app/model package or change the selected compute device only after the same Windows ML evidence repeats."
            ]);
        return true;
    }
    /// <summary>
    /// Lazily merged Windows Update code table, built once on the first read.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<uint, DiagnosticCodeInfo>> WindowsUpdateCodesLazy = new(BuildWindowsUpdateCodes);
    private static IReadOnlyDictionary<uint, DiagnosticCodeInfo> WindowsUpdateCodes =>
        WindowsUpdateCodesLazy.Value;

    /// <summary>
    /// Later tables overwrite earlier ones on the same code, so the setup table wins over the
    /// agent, protocol and download tables.
    /// </summary>
    private static IReadOnlyDictionary<uint, DiagnosticCodeInfo> BuildWindowsUpdateCodes()
    {
        var combined = new Dictionary<uint, DiagnosticCodeInfo>();
        AddDiagnosticCodes(combined, WindowsUpdateCodesAgent);
        AddDiagnosticCodes(combined, WindowsUpdateCodesProtocol);
        AddDiagnosticCodes(combined, WindowsUpdateCodesDownloadDatastore);
        AddDiagnosticCodes(combined, WindowsUpdateCodesSetup);
        return combined;
    }

    /// <summary>
    /// Factory for a Windows Setup code entry: the caller's symbol becomes both the title and the
    /// first correlation clue, and the supplied description is quoted in the plain meaning. No
    /// validation is done, so the display code and symbol are used exactly as passed.
    /// </summary>
    private static DiagnosticCodeInfo CreateModernSetupCode(
        string displayCode,
        string setupSymbol,
        string microsoftDescription) =>
        new(
            displayCode,
            setupSymbol,
            "Microsoft documents this Modern Setup result as: " + microsoftDescription,
            "This is a Windows Setup result code. Use the full setup result, any extend code after the dash, setupact.log, setuperr.log, compatibility reports, and nearby Event Viewer entries before deciding the cause.",
            [
                "Windows Setup result code " + setupSymbol,
                "extend code after the dash when present",
                "setupact.log, setuperr.log, Panther, Rollback, or compatibility report evidence"
            ],
            [
                "Copy the full result code, including any extend code after the dash.",
                "Check setupact.log, setuperr.log, and compatibility reports for the exact failed phase or blocker.",
                "Compare the setup timestamp with Event logs, Device Manager, Storage, and Windows Update."
            ]);
    /// <summary>
    /// Reverse index from WinHTTP symbol name to its raw, unwrapped code, built once from
    /// WinHttpRawSdkSymbols.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> WinHttpRawSdkSymbolCodesLazy = new(BuildWinHttpRawSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> WinHttpRawSdkSymbolCodes =>
        WinHttpRawSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Here the values of WinHttpRawSdkSymbols are the symbol strings themselves; a duplicate
    /// symbol keeps the later code.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildWinHttpRawSdkSymbolCodes()
    {
        var combined = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in WinHttpRawSdkSymbols)
            combined[item.Value] = item.Key;
        return combined;
    }

    /// <summary>
    /// Tests the raw code as stored in WinHttpRawSdkSymbols, before any HRESULT wrapping, so
    /// callers pass the unwrapped value.
    /// </summary>
    private static bool IsWinHttpRawSdkCode(uint code) =>
        WinHttpRawSdkSymbols.ContainsKey(code);

    /// <summary>
    /// Sets the failure bit and the Win32 facility in the upper half by OR, so raw 0x1234 becomes
    /// 0x80071234. Any bits the raw value already has set in its upper half stay set.
    /// </summary>
    private static uint WinHttpRawSdkHResultCode(uint rawCode) =>
        0x80070000u | rawCode;
}
