/*
 * Turns Windows result symbols found in free text, and known numeric codes, into explanation
 * records for several result families: app packages, AppX deployment, app-model state, audio
 * engine, Bluetooth ATT, Bluetooth background tasks and certificate trust. Most families follow
 * the same path: a lazily built, case-insensitive map from symbol back to code, inverted from that
 * family's results table; an Append method that regex-scans the text for the family's prefix; and
 * a TryCreate method that builds the DiagnosticCodeInfo. Every Append method writes into a seen
 * set supplied by the caller, keyed as "code:" plus eight hex digits, so a code is explained once
 * across passes. AppX deployment codes also handle the 0x8007xxxx wrapped form and record both
 * keys, and their guidance lists are chosen by code group.
 */
using System.Globalization;
using System.Security.Principal;
using System.Text.Json;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    /// <summary>
    /// Picks correlation phrases for an app-model state code by range. The groups are 15700 through
    /// 15707, 15800 through 15818 inclusive, and 15841; every other value gets the generic default.
    /// The switch compares the value exactly as passed, so a wrapped form such as 0x80073D54 (15700
    /// under a 0x8007 high word) matches no arm and takes the default. Entries are lowercase
    /// fragments in the same style as the other correlation lists.
    /// </summary>
    private static string[] BuildAppModelStateSdkCorrelations(uint code)
    {
        // Arms are tried from top to bottom. For example, 15805 satisfies >= 15800 and <= 15818
        // and returns the state-store list, while 15819 and 15720 fall through to the default.
        return code switch
        {
            15700u or 15701u or 15702u or 15703u or 15704u or 15705u or 15706u or 15707u =>
            [
                "AppModel-Runtime, AppXDeployment-Server, package identity, app identity, package runtime, mutable directory, or policy text near the code",
                "package full name, application user model ID, caller process, user profile, or group policy values at the same timestamp",
                "recent app install, package repair, policy, profile, Store/AppInstaller, Windows Update, or package registration changes"
            ],
            >= 15800u and <= 15818u =>
            [
                "State Manager, state store, container name, setting name, composite setting, app package, user profile, or setting-size text near the code",
                "AppModel-Runtime, AppXDeployment-Server, StateRepository, application, profile, storage, or app data events at the same timestamp",
                "recent app reset, app data cleanup, package update, profile issue, storage issue, or setting/configuration change"
            ],
            15841u =>
            [
                "API name, caller application type, process identity, package identity, contract, desktop/UWP context, or unsupported-context text near the code",
                "application, AppModel-Runtime, package identity, compatibility, or API contract events at the same timestamp",
                "recent app update, platform target change, compatibility setting, packaging change, or API usage change"
            ],
            _ =>
            [
                "AppModel-Runtime, package identity, state store, caller app type, or app data evidence near the code",
                "nearby application, package, profile, policy, storage, or app data events",
                "recent app package, policy, profile, or app setting changes"
            ]
        };
    }

    /// <summary>
    /// Uses exactly the same arms as BuildAppModelStateSdkCorrelations, so a code's next checks
    /// describe the same situation as its correlations. If a code is moved here, move it there as
    /// well. Entries are complete sentences with their own closing period, because next checks
    /// elsewhere are joined with single spaces and not reformatted.
    /// </summary>
    private static string[] BuildAppModelStateSdkNextChecks(uint code)
    {
        return code switch
        {
            15700u or 15701u or 15702u or 15703u or 15704u or 15705u or 15706u or 15707u =>
            [
                "Identify the caller process, package identity, application identity, and AppModel Runtime event at the same timestamp.",
                "Check whether the process is supposed to be packaged and whether policy or package runtime data is named near the code.",
                "Repair the named package registration, policy, or mutable-directory condition only after the event identifies it."
            ],
            >= 15800u and <= 15818u =>
            [
                "Identify the app package, state container, setting name, composite setting, and user profile named near the code.",
                "Compare with AppModel-Runtime, StateRepository, storage, profile, and app data events at the same timestamp.",
                "Reset or repair app state only for the package/user/container that the evidence names."
            ],
            15841u =>
            [
                "Identify the API and caller application type named near the error.",
                "Confirm whether the API is supported for this app type, package identity, contract, and Windows version.",
                "Fix the caller/app compatibility path rather than treating this as a general Windows failure."
            ],
            _ =>
            [
                "Open the matching event and identify the package, app, state, profile, or API context.",
                "Compare same-time AppModel, package deployment, app data, profile, and application events.",
                "Apply repairs only to the package, app state, policy, profile, or API usage named by evidence."
            ]
        };
    }

    /// <summary>
    /// Lazy built with only a factory uses the ExecutionAndPublication mode. The map is therefore
    /// built once, on first read, and threads that read at the same moment wait for that single
    /// build instead of running their own.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> AppPackageSdkSymbolCodesLazy = new(BuildAppPackageSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> AppPackageSdkSymbolCodes
    {
        get { return AppPackageSdkSymbolCodesLazy.Value; }
    }

    /// <summary>
    /// Inverts AppPackageSdkResults into symbol to code, so a symbol found in text can be turned
    /// back into its code. The comparer is ordinal and ignores case, so "appx_e_x" and "APPX_E_X"
    /// find the same entry. If two codes share a symbol, the indexer overwrites without throwing
    /// and the pair enumerated last wins.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildAppPackageSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, AppPackageSdkResult> item in AppPackageSdkResults)
        {
            result[item.Value.Symbol] = item.Key;
        }
        return result;
    }

    /// <summary>
    /// Appends one explanation for each distinct known code whose AppX package symbol appears in
    /// the text. The seen set comes from the caller and persists between calls. A code already
    /// recorded, whether from earlier in this text or from an earlier pass, is skipped. A code
    /// handled here is recorded, so later passes skip it. Null, empty or whitespace-only text adds
    /// nothing.
    /// </summary>
    private static void AppendAppPackageSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }
        // The lookbehind and lookahead reject a token with a letter, digit or underscore directly
        // before or after it, so a prefix buried inside a longer word is not matched. Both the
        // APPX_E_ and E_APPLICATION_ prefixes are covered. IgnoreCase also lets the uppercase
        // character classes match lowercase text.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])(?:APPX_E_[A-Z0-9_]+|E_APPLICATION_[A-Z0-9_]+)(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            // Uppercasing does not change the lookup, which already ignores case. It gives the
            // explanation title a single spelling whatever case the text used.
            string symbol = match.Value.ToUpperInvariant();
            // Symbols missing from the map are dropped. seen.Add returns false when the key is
            // already present, so a symbol repeated in the text, or a second symbol that maps to
            // the same code, produces only the first explanation. The key is recorded before
            // TryCreateAppPackageSdkInfo runs.
            if (!AppPackageSdkSymbolCodes.TryGetValue(symbol, out uint code) ||
                !seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)))
            {
                continue;
            }
            if (TryCreateAppPackageSdkInfo(code, out DiagnosticCodeInfo info))
            {
                // The title is the symbol followed by the code as "0x" and eight uppercase hex
                // digits, for example "(0x80073CF4)" for 2147958004. Each correlation phrase
                // becomes "Look for <phrase>." and the phrases are joined by spaces. Next checks
                // are joined unchanged, so each must already end with its own punctuation.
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
    /// Builds the record for a code in AppPackageSdkResults. Every such code gets the same fixed
    /// correlation and next-check lists; only the display code, title and meaning change with the
    /// table entry's symbol and message. Any other code returns false with info set to null, so
    /// callers must test the return value before using info.
    /// </summary>
    private static bool TryCreateAppPackageSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (AppPackageSdkResults.TryGetValue(code, out AppPackageSdkResult result))
        {
            // The display code is "0x" plus eight uppercase hex digits, zero-padded. For example,
            // 2147958004 shows as 0x80073CF4.
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                "App package result " + result.Symbol,
                "Windows reported the official AppX/application package result " + result.Symbol + ": " + result.Message,
                "Use this with the package, manifest, block map, signature, appinstaller file, license, app identity, or activation event named near the error. The code alone does not prove whether the package file, deployment service, license, or app process is the owner.",
                new[]
                {
                    "AppXDeployment-Server, AppModel-Runtime, Store, CodeIntegrity, or application events at the same timestamp",
                    "package full name, app identity, manifest, block map, signature file, appinstaller file, license, or activation contract named nearby",
                    "package corruption, invalid manifest, hash/signature mismatch, app activation timeout, license, or app manager clues"
                },
                new[]
                {
                    "Identify the package/app identity and the operation that returned the code.",
                    "Check AppXDeployment-Server and AppModel-Runtime events at the same timestamp.",
                    "Verify the package source, manifest, block map, signature/catalog, appinstaller file, license state, and whether the app process was exiting when the error occurred."
                });
            return true;
        }
        info = null;
        return false;
    }

    /// <summary>
    /// Follows the same lazy pattern as the app package map. It is built once, on first access,
    /// from AppxDeploymentSdkResults.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> AppxDeploymentSdkSymbolCodesLazy = new(BuildAppxDeploymentSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> AppxDeploymentSdkSymbolCodes
    {
        get { return AppxDeploymentSdkSymbolCodesLazy.Value; }
    }

    /// <summary>
    /// Inverts AppxDeploymentSdkResults into symbol to code, with ignore-case keys; a repeated
    /// symbol keeps the last code enumerated. Other members look up codes from this table both
    /// directly and after masking an HRESULT down to its low 16 bits.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildAppxDeploymentSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, AppxDeploymentSdkResult> item in AppxDeploymentSdkResults)
        {
            result[item.Value.Symbol] = item.Key;
        }
        return result;
    }

    /// <summary>
    /// Builds the HRESULT_FROM_WIN32 form by OR-ing in 0x80070000 (2147942400). For a raw code that
    /// fits in 16 bits, the high word becomes 0x8007 and the low word keeps the code. For example,
    /// 15604 is 0x3CF4 and becomes 0x80073CF4, which is 2147958004.
    /// </summary>
    private static uint AppxDeploymentSdkHResultCode(uint rawCode)
    {
        return 2147942400u | rawCode;
    }

    /// <summary>
    /// Returns true only for values that are keys of AppxDeploymentSdkResults as given. A wrapped
    /// 0x8007xxxx value is recognized only if it is itself a key.
    /// </summary>
    private static bool IsAppxDeploymentSdkCode(uint code)
    {
        return AppxDeploymentSdkResults.ContainsKey(code);
    }

    /// <summary>
    /// Matches every ERROR_ token, because many unrelated Win32 symbols share that prefix; only
    /// those found in the deployment symbol map produce output. Deduplication records both the raw
    /// key and the wrapped key. A failure that appears once as a raw code and once as its HRESULT
    /// is therefore explained only once.
    /// </summary>
    private static void AppendAppxDeploymentSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }
        // Uses the same whole-token boundaries as the other scanners. A token such as "MY_ERROR_X"
        // does not match, because an underscore sits before ERROR_.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])ERROR_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            string symbol = match.Value.ToUpperInvariant();
            // Unlike the other Append methods, the info is built before seen is touched. A symbol
            // that fails here leaves the set unchanged.
            if (!AppxDeploymentSdkSymbolCodes.TryGetValue(symbol, out uint code) ||
                !TryCreateAppxDeploymentSdkInfo(code, out DiagnosticCodeInfo info))
            {
                continue;
            }

            // Both keys use the shared "code:" plus X8 format. For 15604 the raw key is
            // "code:00003CF4" and the wrapped key is "code:80073CF4".
            string rawSeenKey = "code:" + code.ToString("X8", CultureInfo.InvariantCulture);
            string hresultSeenKey = "code:" + AppxDeploymentSdkHResultCode(code).ToString("X8", CultureInfo.InvariantCulture);
            // Skips the match when the wrapped key is already present, which means the HRESULT
            // form was explained earlier. That check comes before Add, so no raw key is recorded
            // in that case. Otherwise Add fails for a raw key already seen. Trace: the first
            // occurrence of 15604's symbol finds neither key, adds "code:00003CF4" and continues;
            // a second occurrence fails Add and is skipped.
            if (seen.Contains(hresultSeenKey) || !seen.Add(rawSeenKey))
            {
                continue;
            }
            // Records the wrapped key as well, so a later pass that meets 0x80073CF4 as a number
            // finds it already explained.
            seen.Add(hresultSeenKey);
            // The title shows the raw code in decimal, for example "(15604)", unlike the hex
            // titles of the other families.
            explanations.Add(new DiagnosticExplanation(
                symbol + " (" + code.ToString(CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Builds the record for a raw deployment code, with the display code "Windows error 15604"
    /// style. Unlike the other families, the correlations and next checks come from the
    /// code-grouped builders, so they vary by code. A code not in the table returns false with info
    /// set to null.
    /// </summary>
    private static bool TryCreateAppxDeploymentSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (!AppxDeploymentSdkResults.TryGetValue(code, out AppxDeploymentSdkResult result))
        {
            info = null;
            return false;
        }

        info = new DiagnosticCodeInfo(
            "Windows error " + code.ToString(CultureInfo.InvariantCulture),
            "AppX deployment result " + result.Symbol,
            "Windows reported the official app package deployment error " + code.ToString(CultureInfo.InvariantCulture) + ", " + result.Symbol + ": " + result.Message,
            "This identifies the deployment result symbol, not the root cause by itself. Use the package family, package full name, install/remove/register operation, policy, volume, dependency, signature, AppInstaller, SmartScreen, user profile, and timestamp evidence before deciding what needs repair.",
            BuildAppxDeploymentSdkCorrelations(code),
            BuildAppxDeploymentSdkNextChecks(code));
        return true;
    }

    /// <summary>
    /// Accepts only 0x80070000 (2147942400) through 0x8007FFFF (2148007935) inclusive. It masks the
    /// low 16 bits with 0xFFFF and reuses the raw record. For example, 0x80073CF4 masks to 0x3CF4,
    /// which is 15604. A value outside the range, or whose low word is not in the table, returns
    /// false with info set to null.
    /// </summary>
    private static bool TryCreateAppxDeploymentSdkHResultInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (code < 2147942400u || code > 2148007935u)
        {
            info = null;
            return false;
        }
        if (!TryCreateAppxDeploymentSdkInfo(code & 65535u, out DiagnosticCodeInfo raw))
        {
            info = null;
            return false;
        }
        // The with expression copies the record and replaces only three members. Correlations and
        // next checks stay as chosen for the raw code. The display code becomes the hex HRESULT,
        // and the meaning and hint each gain a sentence about the wrapper.
        info = raw with
        {
            DisplayCode = "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            PlainMeaning = raw.PlainMeaning + " Windows reported it here as the HRESULT_FROM_WIN32 wrapper 0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ".",
            RootCauseHint = raw.RootCauseHint + " The wrapper changes representation only; it does not add a separate cause."
        };
        return true;
    }

    /// <summary>
    /// Sorts raw deployment codes into seven topic groups, with a generic default for unlisted
    /// codes such as 15611. The arms are disjoint; the compiler rejects a pattern that an earlier
    /// arm already covers. The HRESULT path masks before calling TryCreateAppxDeploymentSdkInfo, so
    /// wrapped values still reach the right group here.
    /// </summary>
    private static string[] BuildAppxDeploymentSdkCorrelations(uint code)
    {
        // Neighbouring codes can land in different groups. For example, 15650 hits the first arm
        // (volume and storage), while 15651 hits the policy and privilege arm.
        return code switch
        {
            15604 or 15628 or 15629 or 15630 or 15649 or 15650 =>
            [
                "AppXDeployment-Server events, package full name, target volume, storage location, free space, and volume policy at the same timestamp",
                "Storage Settings, system drive policy, offline/corrupt volume messages, or package move details",
                "recent storage, volume, policy, package move, or update activity"
            ],
            15605 or 15643 or 15644 or 15680 or 15681 =>
            [
                "AppInstaller, download URL, SmartScreen, MsixAllowedZones, proxy, network, or content reputation events at the same timestamp",
                "package source URI, server response, network failure, or policy text near the code",
                "recent network, proxy, SmartScreen, reputation, policy, or package-source changes"
            ],
            15615 or 15617 or 15641 or 15645 or 15651 or 15656 or 15679 =>
            [
                "policy, administrator privilege, sideloading, user profile, deployment option, or RemoveDefaultMicrosoftStorePackages text near the code",
                "AppXDeployment-Server, MDM, Group Policy, Store, provisioning, or user logoff events at the same timestamp",
                "recent policy, user profile, administrator, MDM, domain, or provisioning changes"
            ],
            15620 or 15624 or 15659 or 15660 or 15661 =>
            [
                "signature, publisher namespace, block map, AppxSignature.p7x, code integrity, CLR NGEN, or package content validation events at the same timestamp",
                "package source, certificate, signature, publisher, unsigned/signed namespace, or integrity messages near the code",
                "recent package rebuild, signing, certificate, content, or runtime integrity changes"
            ],
            15603 or 15613 or 15634 or 15637 or 15639 or 15640 or 15642 or 15658 or 15663 or 15664 or 15665 or 15666 or 15667 =>
            [
                "dependency, prerequisite, related set, optional package, host runtime, main package, full trust, capability, or architecture text near the code",
                "AppXDeployment-Server dependency/conflict validation events at the same timestamp",
                "recent app update, dependency, optional package, runtime, architecture, or capability changes"
            ],
            15606 or 15607 or 15621 or 15631 or 15669 =>
            [
                "registration, deregistration, package user, application data store, user SID, or profile text near the code",
                "AppXDeployment-Server, AppModel-Runtime, user profile, package registry, or application data events at the same timestamp",
                "recent user profile, app data, registration, reset, reinstall, or package-state changes"
            ],
            15610 or 15618 or 15625 or 15636 or 15638 or 15652 or 15653 or 15676 =>
            [
                "remove, resources in use, streaming, staging hold, mutable package directory, active user, pending removal, or resiliency data near the code",
                "AppXDeployment-Server, running app, user session, package move, staging, or removal events at the same timestamp",
                "recent app launch, user session, package move, removal, update, or recovery activity"
            ],
            _ =>
            [
                "AppXDeployment-Server, AppModel-Runtime, Store, AppInstaller, package family, package full name, user, or deployment operation near the code",
                "package source, manifest, signature, dependency, volume, policy, profile, registration, or update events at the same timestamp",
                "recent package install, remove, update, repair, Store, AppInstaller, Windows Update, or policy changes"
            ]
        };
    }

    /// <summary>
    /// Must keep the same seven arms with the same members as BuildAppxDeploymentSdkCorrelations.
    /// If a code is moved in only one of them, its correlation clues describe one topic and its
    /// next checks another.
    /// </summary>
    private static string[] BuildAppxDeploymentSdkNextChecks(uint code)
    {
        // For example, 15676 lands in the in-use and removal group. Its steps advise waiting until
        // the hold or active use has cleared before retrying.
        return code switch
        {
            15604 or 15628 or 15629 or 15630 or 15649 or 15650 =>
            [
                "Confirm the package family, target volume, default install location, free space, and volume health named near the event.",
                "Check AppXDeployment-Server details and Storage Settings for the same timestamp.",
                "Fix the specific volume, free-space, or policy issue before reinstalling the package."
            ],
            15605 or 15643 or 15644 or 15680 or 15681 =>
            [
                "Identify the package source URI, AppInstaller file, SmartScreen result, policy, proxy, and network path.",
                "Compare AppXDeployment-Server, SmartScreen, network, proxy, and Store/AppInstaller events at the same timestamp.",
                "Retry or change the source only after confirming whether policy, reputation, network, or server evidence is responsible."
            ],
            15615 or 15617 or 15641 or 15645 or 15651 or 15656 or 15679 =>
            [
                "Identify the exact policy, account, profile, privilege, or deployment option named near the error.",
                "Check AppXDeployment-Server, Group Policy, MDM, Store, provisioning, and user-session events at the same timestamp.",
                "Change only the policy, account, profile, or deployment option that the event names."
            ],
            15620 or 15624 or 15659 or 15660 or 15661 =>
            [
                "Identify the package source, signature, publisher namespace, block map, and content-validation event.",
                "Compare with CodeIntegrity, AppXDeployment-Server, Store/AppInstaller, and package signing details.",
                "Use a trusted package source or corrected signing/content before attempting broad app repair."
            ],
            15603 or 15613 or 15634 or 15637 or 15639 or 15640 or 15642 or 15658 or 15663 or 15664 or 15665 or 15666 or 15667 =>
            [
                "Identify the dependency, prerequisite, related set, optional package, host runtime, capability, or architecture named near the error.",
                "Check AppXDeployment-Server dependency/conflict validation details for the same timestamp.",
                "Install or update only the missing/conflicting dependency, main package, optional package, runtime, or capability identified by evidence."
            ],
            15606 or 15607 or 15621 or 15631 or 15669 =>
            [
                "Identify the user, package family, registration operation, and application data path named near the event.",
                "Compare AppXDeployment-Server, AppModel-Runtime, profile, package registry, and app data events at the same timestamp.",
                "Repair registration or app data only for the package/user named by the evidence."
            ],
            15610 or 15618 or 15625 or 15636 or 15638 or 15652 or 15653 or 15676 =>
            [
                "Identify the package operation, active process/user, staging state, pending removal, streaming state, or conflicting mutable directory.",
                "Close the named app/user session or wait for the named package operation only when the event shows it is still active.",
                "Retry the package operation after the evidence shows the hold, active use, streaming, or pending removal has cleared."
            ],
            _ =>
            [
                "Open the matching AppXDeployment-Server event and note the package family, package full name, user, and operation.",
                "Compare the timestamp with AppModel-Runtime, Store, AppInstaller, Windows Update, policy, volume, and profile events.",
                "Apply repairs to the package, dependency, policy, volume, registration, or source named by nearby evidence."
            ]
        };
    }

    /// <summary>
    /// Builds the audio engine symbol map lazily, once, on first read, with the same thread-safety
    /// mode as the other maps.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> AudioEngineSdkSymbolCodesLazy = new(BuildAudioEngineSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> AudioEngineSdkSymbolCodes
    {
        get { return AudioEngineSdkSymbolCodesLazy.Value; }
    }

    /// <summary>
    /// Inverts AudioEngineSdkResults into an ignore-case symbol to code map. A symbol listed under
    /// two codes keeps the code enumerated last.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildAudioEngineSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, AudioEngineSdkResult> item in AudioEngineSdkResults)
        {
            result[item.Value.Symbol] = item.Key;
        }
        return result;
    }

    /// <summary>
    /// Appends one explanation for each distinct known E_AUDIO_ code in the text, using the shared
    /// seen set and the "code:" plus X8 key. A code already recorded, or repeated in the text, is
    /// skipped. Blank text adds nothing.
    /// </summary>
    private static void AppendAudioEngineSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }
        // Whole-token match on the E_AUDIO_ prefix. Word characters directly before or after the
        // token block the match.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])E_AUDIO_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            string symbol = match.Value.ToUpperInvariant();
            // The seen key is recorded before the info is built, as in the app package scanner.
            if (!AudioEngineSdkSymbolCodes.TryGetValue(symbol, out uint code) ||
                !seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)))
            {
                continue;
            }
            if (TryCreateAudioEngineSdkInfo(code, out DiagnosticCodeInfo info))
            {
                // The title carries the code in eight-digit hex, and correlation phrases are
                // wrapped as "Look for <phrase>.".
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
    /// Every audio engine code shares one fixed set of correlation and next-check lists; only the
    /// title and meaning change with the table's symbol and message. An unknown code returns false
    /// with info set to null.
    /// </summary>
    private static bool TryCreateAudioEngineSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (AudioEngineSdkResults.TryGetValue(code, out AudioEngineSdkResult result))
        {
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                "Audio engine result " + result.Symbol,
                "Windows reported the official audio engine HRESULT " + result.Symbol + ": " + result.Message,
                "Use this with the audio endpoint, miniport driver, PortCls, IMiniportAudioEngineNode support, device interface, and driver package named near the result. The code alone does not prove speakers, headphones, or the whole audio stack are faulty.",
                new[]
                {
                    "audio endpoint, miniport driver, PortCls, IMiniportAudioEngineNode, driver package, device interface, or audio service evidence near the code",
                    "Kernel-PnP, audio driver, device install, audio service, or app audio events at the same timestamp",
                    "recent audio driver, BIOS/firmware, device connection, audio enhancement, virtual audio device, or Windows update changes"
                },
                new[]
                {
                    "Identify the audio endpoint, miniport driver, and driver package named near the HRESULT.",
                    "Compare the timestamp with Kernel-PnP, Device Manager, audio service, and driver install events.",
                    "Update, roll back, or reinstall the matching audio driver only after repeated evidence points to the same endpoint or miniport."
                });
            return true;
        }
        info = null;
        return false;
    }

    /// <summary>
    /// Builds the Bluetooth background task symbol map lazily, once, on first read.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> BluetoothBackgroundTaskSdkSymbolCodesLazy = new(BuildBluetoothBackgroundTaskSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> BluetoothBackgroundTaskSdkSymbolCodes
    {
        get { return BluetoothBackgroundTaskSdkSymbolCodesLazy.Value; }
    }

    /// <summary>
    /// Inverts BluetoothBackgroundTaskSdkResults into an ignore-case symbol to code map; a
    /// duplicate symbol keeps the last code enumerated.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildBluetoothBackgroundTaskSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, BluetoothBackgroundTaskSdkResult> item in BluetoothBackgroundTaskSdkResults)
        {
            result[item.Value.Symbol] = item.Key;
        }
        return result;
    }

    /// <summary>
    /// Appends explanations for BT_E_ symbols, one for each distinct known code not already in the
    /// shared seen set. Whitespace-only or null text returns at once.
    /// </summary>
    private static void AppendBluetoothBackgroundTaskSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }
        // The BT_E_ prefix match requires no word character immediately before or after the token.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])BT_E_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            string symbol = match.Value.ToUpperInvariant();
            // Unknown symbols and codes already recorded are skipped, and the key is added before
            // the record is built.
            if (!BluetoothBackgroundTaskSdkSymbolCodes.TryGetValue(symbol, out uint code) ||
                !seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)))
            {
                continue;
            }
            if (TryCreateBluetoothBackgroundTaskSdkInfo(code, out DiagnosticCodeInfo info))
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
    /// Uses one fixed set of correlation and next-check lists for every Bluetooth background task
    /// code in the table. Any other code returns false with info set to null.
    /// </summary>
    private static bool TryCreateBluetoothBackgroundTaskSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (BluetoothBackgroundTaskSdkResults.TryGetValue(code, out BluetoothBackgroundTaskSdkResult result))
        {
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                "Bluetooth background task result " + result.Symbol,
                "Windows reported the official Bluetooth/background-task HRESULT " + result.Symbol + ": " + result.Message,
                "Use this with the app package, background task, Bluetooth trigger, device state, and activation event named near the result. The code alone does not prove the Bluetooth adapter or device is faulty.",
                new[]
                {
                    "app package, background task, Bluetooth trigger, activation event, device state, or permission evidence near the code",
                    "Bluetooth, app package, background task, power/session, or notification events at the same timestamp",
                    "recent app update, Bluetooth pairing/state, permission, sleep/resume, or background-task registration changes"
                },
                new[]
                {
                    "Identify the app package and background task or Bluetooth trigger named near the HRESULT.",
                    "Compare the timestamp with Bluetooth, app package, background task, and power/session events.",
                    "Repair the app registration or Bluetooth background task only after repeated evidence points to the same package and trigger."
                });
            return true;
        }
        info = null;
        return false;
    }

    /// <summary>
    /// Builds the Bluetooth ATT symbol map lazily, once, on first access.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> BluetoothSdkSymbolCodesLazy = new(BuildBluetoothSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> BluetoothSdkSymbolCodes
    {
        get { return BluetoothSdkSymbolCodesLazy.Value; }
    }

    /// <summary>
    /// Inverts BluetoothSdkResults into an ignore-case symbol to code map; the last code enumerated
    /// wins for a repeated symbol.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildBluetoothSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, BluetoothSdkResult> item in BluetoothSdkResults)
        {
            result[item.Value.Symbol] = item.Key;
        }
        return result;
    }

    /// <summary>
    /// Appends explanations for E_BLUETOOTH_ symbols, one for each distinct known code. It shares
    /// the seen set and key format with the other scanners, so a code explained by any of them is
    /// not repeated.
    /// </summary>
    private static void AppendBluetoothSdkSymbolExplanations(string evidenceText, ICollection<DiagnosticExplanation> explanations, ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }
        // The E_BLUETOOTH_ prefix is matched as a whole token, in any letter case.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])E_BLUETOOTH_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            string symbol = match.Value.ToUpperInvariant();
            // The seen key is added before TryCreateBluetoothSdkInfo runs, and a repeated code
            // stops at the failed Add.
            if (!BluetoothSdkSymbolCodes.TryGetValue(symbol, out uint code) ||
                !seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)))
            {
                continue;
            }
            if (TryCreateBluetoothSdkInfo(code, out DiagnosticCodeInfo info))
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
    /// Gives every Bluetooth ATT code in the table the same fixed correlation and next-check lists,
    /// with the symbol and message varying only the title and meaning. Other codes return false
    /// with info set to null.
    /// </summary>
    private static bool TryCreateBluetoothSdkInfo(uint code, out DiagnosticCodeInfo info)
    {
        if (BluetoothSdkResults.TryGetValue(code, out BluetoothSdkResult result))
        {
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                "Bluetooth ATT result " + result.Symbol,
                "Windows reported the official Bluetooth ATT HRESULT " + result.Symbol + ": " + result.Message,
                "Use this with the Bluetooth LE device, GATT service, ATT attribute handle, characteristic, descriptor, read/write request, authentication, authorization, encryption, and pairing state named near the result. The code alone does not prove the adapter or peripheral hardware is faulty.",
                new[]
                {
                    "Bluetooth LE device, GATT service, characteristic, descriptor, ATT handle, read/write request, PDU, offset, authentication, authorization, encryption, or pairing evidence near the code",
                    "Bluetooth, device connection, pairing, driver, app package, power/session, or permissions events at the same timestamp",
                    "recent pairing change, device firmware/app update, Bluetooth driver update, permission change, sleep/resume, range/interference, or encryption/authentication changes"
                },
                new[]
                {
                    "Identify the device, service UUID, characteristic/descriptor, ATT handle, operation, and security state named near the HRESULT.",
                    "Compare the timestamp with Bluetooth connection, pairing, permissions, driver, and app events.",
                    "Repair pairing, permissions, app logic, firmware, or driver state only after repeated evidence points to the same device and ATT operation."
                });
            return true;
        }
        info = null;
        return false;
    }

    /// <summary>
    /// Builds the certificate trust symbol map lazily, once, on first read, with the same default
    /// thread-safe mode as the other maps.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> CertificateTrustSdkSymbolCodesLazy = new(BuildCertificateTrustSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> CertificateTrustSdkSymbolCodes
    {
        get { return CertificateTrustSdkSymbolCodesLazy.Value; }
    }

    /// <summary>
    /// Inverts CertificateTrustSdkResults into an ignore-case symbol to code map. A symbol listed
    /// under several codes keeps the code enumerated last.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildCertificateTrustSdkSymbolCodes()
    {
        var result = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, CertificateTrustSdkResult> item in CertificateTrustSdkResults)
        {
            result[item.Value.Symbol] = item.Key;
        }
        return result;
    }
}
