/*
 * Turns raw crash evidence, such as faulting file names, hex codes and nearby event text, into
 * DiagnosticExplanation and DiagnosticCodeInfo records for the knowledge base. Regex tests on the
 * surrounding text decide which code domain may be applied: WMI, raw Win32, HRESULT_FROM_WIN32,
 * HRESULT_FROM_NT, .NET exceptions, WinHTTP/WinInet or bug checks. Wrapped HRESULTs are explained
 * by unwrapping them to a raw code, looking that up in the shared static tables, and copying the
 * entry with extra text. The text builders join parts in a fixed order and drop case-insensitive
 * duplicates, and several of them skip text already appended, so running them twice does not stack
 * sentences.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    /// <summary>
    /// Returns null for blank input and for the "Not identified" and "Not reported" placeholders.
    /// Otherwise it looks the bare file name up in Modules, then in SupplementalModules, and falls
    /// back to a generic faulting-file entry built from that name.
    /// </summary>
    private static DiagnosticKnowledgeBase.ModuleInfo ResolveModuleInfo(string faultingModule)
    {
        if (string.IsNullOrWhiteSpace(faultingModule) ||
            faultingModule.Equals("Not identified", StringComparison.OrdinalIgnoreCase) ||
            faultingModule.Equals("Not reported", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Trimming and Path.GetFileName make a full path such as C:\Apps\tool.dll match the table
        // key tool.dll.
        string moduleName = Path.GetFileName(faultingModule.Trim());
        if (Modules.TryGetValue(moduleName, out ModuleInfo knownModuleInfo))
        {
            return knownModuleInfo;
        }

        if (SupplementalModules.TryGetValue(moduleName, out ModuleInfo supplementalModuleInfo))
        {
            return supplementalModuleInfo;
        }

        // Unknown names still get a ModuleInfo, so callers only see null for the placeholder cases
        // above.
        return new ModuleInfo(
            moduleName,
            "Faulting file",
            $"{moduleName} is the file Windows associated with the crash location.",
            "This is a lead, not a conclusion. If it is a third-party driver or app file, it can be a more useful lead than a normal Windows boundary DLL.",
            "Check the owning app, driver, version, install date, and nearby Event Viewer entries.");
    }

    /// <summary>
    /// Composes the module explanation. The root-cause hint goes through
    /// AddModuleCorrelationContext first and then AsEvidenceGuidance, so the evidence wrapper
    /// encloses the added correlation sentence.
    /// </summary>
    private static DiagnosticExplanation ExplainModule(ModuleInfo moduleInfo, string relatedEvents)
    {
        List<string> correlationParts = [moduleInfo.CorrelationHint];
        // The second sentence is added only when the related-events text holds real event fields,
        // not a "No related" or "Related event scan" status line.
        if (LooksLikeRelatedEventEvidence(relatedEvents))
        {
            correlationParts.Add("Use the surrounding event text, error code, and timestamp to decide whether this file is the trigger or only where Windows noticed the failure.");
        }

        return new DiagnosticExplanation(
            moduleInfo.DisplayName + ": " + moduleInfo.Title,
            moduleInfo.PlainMeaning,
            AsEvidenceGuidance(AddModuleCorrelationContext(moduleInfo.RootCauseHint)),
            "Evidence type: faulting-file correlation. Confirm with the code, process, timestamp, and nearby events before deciding cause. Correlation clues: " + string.Join(" ", correlationParts.Distinct(StringComparer.OrdinalIgnoreCase)),
            "Next checks: " + moduleInfo.NextCheck);
    }

    /// <summary>
    /// A name counts as known if either module table has it, which matches the lookup order in
    /// ResolveModuleInfo.
    /// </summary>
    private static bool IsKnownModuleName(string moduleName)
    {
        return Modules.ContainsKey(moduleName) || SupplementalModules.ContainsKey(moduleName);
    }

    private static bool IsKnownBugCheckCode(uint code)
    {
        return BugCheckCodes.ContainsKey(code) || SupplementalBugCheckCodes.ContainsKey(code);
    }

    /// <summary>
    /// Returns true when the text names WMI vocabulary, such as WBEM/WBEMMOF symbols, WMI-Activity,
    /// WMI classes or cmdlets, a root\ namespace path or a .mof file. A WMI-range number is only
    /// given a WMI meaning when this context is present.
    /// </summary>
    private static bool LooksLikeWmiHResultContext(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        return Regex.IsMatch(
            text,
            @"\b(?:WMI|WBEM|WBEM_E_[A-Z0-9_]+|WBEMMOF_E_[A-Z0-9_]+|wbemErr[A-Za-z0-9_]+|WMI-Activity|WmiPrvSE|mofcomp|Managed\s+Object\s+Format|System\.Management|ManagementException|Get-WmiObject|Get-CimInstance|CIM_[A-Za-z0-9_]+|Win32_[A-Za-z0-9_]+|MSFT_[A-Za-z0-9_]+|IWbem[A-Za-z0-9_]*)\b|root\\[A-Za-z0-9_\\]+|\.[Mm][Oo][Ff]\b",
            RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Both bounds are inclusive, so 0x80041000 and 0x8004108A themselves count as WMI-range codes.
    /// </summary>
    private static bool IsAmbiguousWmiCollisionHResult(uint code)
    {
        return code >= 0x80041000u && code <= 0x8004108Au;
    }

    private static bool IsAmbiguousWmiMofCollisionHResult(uint code)
    {
        return code >= 0x80044001u && code <= 0x80044031u;
    }

    /// <summary>
    /// Used for WMI-range codes whose meaning cannot be chosen from the number alone. The entry
    /// tells the reader which context would settle the domain instead of guessing one.
    /// </summary>
    private static DiagnosticCodeInfo CreateAmbiguousWmiCollisionCodeInfo(uint code)
    {
        return new DiagnosticCodeInfo(
            $"0x{code:X8}",
            "WMI/WBEM-range HRESULT needs context",
            "This HRESULT falls inside the Windows WMI/WBEM error-code range, but the number alone does not prove that WMI itself is broken.",
            "Microsoft documents WMI errors as HRESULT values and notes that failures can originate outside the WMI service or WMI providers. Use the source, symbol name, provider, process, namespace, or event text before applying a specific WMI explanation.",
            [
                "WBEM_E or WMI-Activity text for WMI",
                "namespace, class, provider, method, or query text",
                "the source, process, component, or event provider that returned the HRESULT",
            ],
            [
                "Copy the full error line, not only the hex value.",
                "Check the event source, faulting file, process, and nearby events.",
                "Use the named symbol when Windows reports one.",
            ]);
    }

    /// <summary>
    /// Same idea as the WMI entry, but for the MOF compiler range checked in
    /// IsAmbiguousWmiMofCollisionHResult.
    /// </summary>
    private static DiagnosticCodeInfo CreateAmbiguousWmiMofCollisionCodeInfo(uint code)
    {
        return new DiagnosticCodeInfo(
            $"0x{code:X8}",
            "WMI MOF-range HRESULT needs context",
            "This HRESULT falls inside the Windows WMI MOF compiler/parser error-code range, but the number alone does not prove which MOF file or provider is involved.",
            "Microsoft defines this range as WBEMMOF_E errors in WbemCli.h. Use the setup log, mofcomp output, provider name, MOF file path, namespace, or class text before applying a specific repair.",
            [
                "WBEMMOF_E symbol text",
                "mofcomp output or setup/install log",
                "MOF file path, namespace, class, qualifier, or include-file text",
                "the app, driver, or Windows feature registering the provider",
            ],
            [
                "Copy the full MOF compiler or setup line, not only the hex value.",
                "Check which component owns the MOF file.",
                "Repair the provider owner before broad WMI repository repair.",
            ]);
    }

    /// <summary>
    /// The display code keeps the text exactly as it was seen, trimmed. When no text is given it
    /// formats the value without zero padding, so 0x1A stays "0x1A" rather than "0x0000001A".
    /// </summary>
    private static DiagnosticCodeInfo CreateAmbiguousSmallHexCodeInfo(uint code, string codeText)
    {
        return new DiagnosticCodeInfo(
            string.IsNullOrWhiteSpace(codeText) ? $"0x{code:X}" : codeText.Trim(),
            "Ambiguous small hex value",
            "This small hexadecimal value can belong to different code domains depending on the source text.",
            "Do not treat the number alone as a bug check, Win32 error, service code, or application exit code. The surrounding words must name the domain before SysDiag can apply a specific table.",
            [
                "BugCheck, stop code, or crash dump text for bug checks",
                "Windows error, Win32 error, system error, or GetLastError text for Win32 codes",
                "the application, command, service, or provider that returned the value",
            ],
            [
                "Copy the full line that contains the value, not only the hex number.",
                "Check the event source, process, provider, and nearby message text.",
                "Use a domain-specific meaning only when the surrounding text names that domain.",
            ]);
    }

    /// <summary>
    /// Checks only the first meaningful code text and context text. Placeholders such as "Unknown"
    /// become empty, and if both are empty the combined string is a single space, which returns
    /// false.
    /// </summary>
    private static bool LooksLikeRawWin32CodeContext(string codeText, string contextText)
    {
        string combined = FirstMeaningful(codeText) + " " + FirstMeaningful(contextText);
        if (string.IsNullOrWhiteSpace(combined))
        {
            return false;
        }

        // Matches Win32 vocabulary such as GetLastError, phrases like "system error" or "service
        // exit code", or an ERROR_ symbol. In the x option, whitespace inside the pattern is
        // ignored, so \s+ is what matches spaces.
        return Regex.IsMatch(
            combined,
            @"(?ix)
            \b(?:win32|GetLastError|Win32Exception)\b
            |\b(?:windows|system|service)\s+(?:error|code|status|result|returned|returns|return\s+(?:code|value)|exit\s+code|failure)\b
            |\bERROR_[A-Z0-9_]+\b");
    }

    /// <summary>
    /// Adds the hex form the user saw to a record looked up by decimal value. For example, observed
    /// "0x20" with raw code 32 prefixes "0x20 / " to the display code and notes that 0x20 is
    /// decimal 32.
    /// </summary>
    private static DiagnosticCodeInfo PreserveObservedRawWin32HexCode(DiagnosticCodeInfo codeInfo, uint rawWin32Code, string observedCodeText)
    {
        string observed = string.IsNullOrWhiteSpace(observedCodeText) ? $"0x{rawWin32Code:X}" : observedCodeText.Trim();
        // The record is left unchanged when the observed text has no 0x prefix or the display code
        // already contains it. This avoids a non-hex label and stops repeated calls from stacking
        // prefixes.
        if (!observed.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ||
            codeInfo.DisplayCode.Contains(observed, StringComparison.OrdinalIgnoreCase))
        {
            return codeInfo;
        }

        return codeInfo with
        {
            DisplayCode = observed + " / " + codeInfo.DisplayCode,
            PlainMeaning = codeInfo.PlainMeaning + " The observed hexadecimal value " + observed + " is raw Win32 decimal " + rawWin32Code.ToString(CultureInfo.InvariantCulture) + ".",
        };
    }

    /// <summary>
    /// Returns true when a raw Win32 value has already been reported in its HRESULT form. For
    /// example, code 5 in Win32 context becomes 0x80070005, and the result is true if seen holds
    /// "code:80070005".
    /// </summary>
    private static bool RawWin32HexAlreadyExplainedByHResult(uint code, string evidenceText, bool hasBugCheckContext, ISet<string> seen)
    {
        // Bug check context, zero, and values above 0xFFFF are never treated as duplicates. Only a
        // 16-bit value fits the HRESULT_FROM_WIN32 low word.
        if (hasBugCheckContext || code == 0 || code > 0xFFFF || !LooksLikeRawWin32CodeContext(string.Empty, evidenceText))
        {
            return false;
        }

        uint wrappedHResult = 0x80070000 | code;
        return seen.Contains("code:" + wrappedHResult.ToString("X8", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Appends a wrapper note to entries whose display code parses into 0x80070000–0x8007FFFF.
    /// Entries that already mention the wrapper are skipped, and so are entries whose root-cause
    /// hint names a COR_E_ symbol, which keep their managed-exception reading.
    /// </summary>
    private static DiagnosticCodeInfo AddWin32HResultContext(DiagnosticCodeInfo codeInfo)
    {
        if (!TryParseHexCode(codeInfo.DisplayCode, out uint code) ||
            code < 0x80070000u ||
            code > 0x8007FFFFu ||
            codeInfo.PlainMeaning.Contains("Win32-derived HRESULT", StringComparison.OrdinalIgnoreCase) ||
            codeInfo.PlainMeaning.Contains("HRESULT_FROM_WIN32", StringComparison.OrdinalIgnoreCase) ||
            codeInfo.RootCauseHint.Contains("COR_E_", StringComparison.OrdinalIgnoreCase))
        {
            return codeInfo;
        }

        // The low 16 bits are the Win32 code: 0x80070005 yields 5.
        uint win32Code = code & 0xFFFF;
        string sourceMeaning = string.Empty;
        // The decimal table title is added in parentheses only when it differs from this entry's
        // title, so the same name is not repeated.
        if (DecimalCodes.TryGetValue(win32Code, out DiagnosticCodeInfo sourceInfo) &&
            !sourceInfo.Title.Equals(codeInfo.Title, StringComparison.OrdinalIgnoreCase))
        {
            sourceMeaning = " (" + sourceInfo.Title + ")";
        }

        return codeInfo with
        {
            PlainMeaning = codeInfo.PlainMeaning + " This is HRESULT_FROM_WIN32: raw Win32 code " + win32Code.ToString(CultureInfo.InvariantCulture) + sourceMeaning +
                " wrapped as 0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ".",
        };
    }

    /// <summary>
    /// Routes by which SDK symbol family appears in any of the three texts. WinHTTP alone tries the
    /// raw-HRESULT builder, then the WinHTTP raw SDK table. WinInet alone tries the WinInet SDK
    /// table, then its raw table. When both appear, only the combined raw-HRESULT builder is tried.
    /// </summary>
    private static bool TryResolveExplicitWebTransferSymbol(
        uint code,
        string crashCodeText,
        string bugCheckName,
        string contextText,
        out DiagnosticCodeInfo info)
    {
        bool hasWinHttpSymbol = ContainsExplicitWinHttpSymbol(crashCodeText) ||
                                ContainsExplicitWinHttpSymbol(bugCheckName) ||
                                ContainsExplicitWinHttpSymbol(contextText);
        bool hasWinInetSymbol = ContainsExplicitWinInetSymbol(crashCodeText) ||
                                ContainsExplicitWinInetSymbol(bugCheckName) ||
                                ContainsExplicitWinInetSymbol(contextText);

        if (hasWinHttpSymbol && !hasWinInetSymbol)
        {
            if (TryCreateRawWinInetOrWinHttpHResultInfo(code, hasWinHttpContext: true, hasWinInetContext: false, out info))
            {
                return true;
            }

            if (TryCreateWinHttpRawSdkInfo(code, out info))
            {
                return true;
            }
        }
        else if (hasWinInetSymbol && !hasWinHttpSymbol)
        {
            if (TryCreateWinInetSdkInfo(code, out info))
            {
                return true;
            }

            if (TryCreateWinInetRawSdkInfo(code, out info))
            {
                return true;
            }
        }
        else if (hasWinHttpSymbol && hasWinInetSymbol &&
                 TryCreateRawWinInetOrWinHttpHResultInfo(code, hasWinHttpContext: true, hasWinInetContext: true, out info))
        {
            return true;
        }

        // Neither family was named, or no builder matched, so the caller gets null and must fall
        // back to other resolution.
        info = null;
        return false;
    }

    /// <summary>
    /// A .NET meaning is applied only when some text names a COR_E_/FUSION_E_ symbol or a managed
    /// exception. Even then only the four codes below map, and any other code returns false.
    /// </summary>
    private static bool TryResolveExplicitDotNetSymbol(
        uint code,
        string crashCodeText,
        string bugCheckName,
        string contextText,
        out DiagnosticCodeInfo info)
    {
        if (!ContainsExplicitDotNetSymbolOrException(crashCodeText) &&
            !ContainsExplicitDotNetSymbolOrException(bugCheckName) &&
            !ContainsExplicitDotNetSymbolOrException(contextText))
        {
            info = null;
            return false;
        }

        switch (code)
        {
            case 0x80070002u:
                info = CreateDotNetFileNotFoundInfo();
                return true;
            case 0x80070003u:
                info = CreateDotNetDirectoryNotFoundInfo();
                return true;
            case 0x8007000Bu:
                info = CreateDotNetBadImageFormatInfo();
                return true;
            case 0x800700CEu:
                info = CreateDotNetPathTooLongInfo();
                return true;
            default:
                info = null;
                return false;
        }
    }

    /// <summary>
    /// The lookarounds require the symbol to stand alone, so a symbol glued to other identifier
    /// characters does not match. System.*Exception accepts any namespaced exception type, while
    /// the four short names are matched without a namespace.
    /// </summary>
    private static bool ContainsExplicitDotNetSymbolOrException(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        return Regex.IsMatch(
            text,
            @"(?ix)
            (?<![A-Za-z0-9_])(?:COR_E_[A-Z0-9_]+|FUSION_E_[A-Z0-9_]+)(?![A-Za-z0-9_])
            |\bSystem\.[A-Za-z0-9_.]*Exception\b
            |(?<![A-Za-z0-9_])(?:FileNotFoundException|DirectoryNotFoundException|PathTooLongException|BadImageFormatException)(?![A-Za-z0-9_])");
    }

    private static DiagnosticCodeInfo CreateDotNetFileNotFoundInfo()
    {
        return new DiagnosticCodeInfo(
            "0x80070002",
            ".NET file not found",
            "A .NET app could not find an assembly or file it tried to access.",
            "Microsoft documents FileNotFoundException as COR_E_FILENOTFOUND with HRESULT 0x80070002. Use this .NET meaning only when the evidence names the managed exception or COR_E symbol; plain 0x80070002 can still be a Win32-derived missing-file HRESULT.",
            [
                "FileNotFoundException or COR_E_FILENOTFOUND text",
                "missing assembly, plugin, config file, data file, or dependency name",
                "partial app deployment, cleanup, or moved install folder",
            ],
            [
                "Read the exception message for the exact missing file or assembly name.",
                "Repair or reinstall the app so all managed and native dependencies are present.",
                "Compare the timestamp with install, update, plugin, and antivirus/quarantine events.",
            ]);
    }

    private static DiagnosticCodeInfo CreateDotNetDirectoryNotFoundInfo()
    {
        return new DiagnosticCodeInfo(
            "0x80070003",
            ".NET directory not found",
            "A .NET app could not find part of a file or directory path it tried to use.",
            "Microsoft documents DirectoryNotFoundException as COR_E_DIRECTORYNOTFOUND with HRESULT 0x80070003. Use this .NET meaning only when the evidence names the managed exception or COR_E symbol; plain 0x80070003 can still be a Win32-derived path-not-found HRESULT.",
            [
                "DirectoryNotFoundException or COR_E_DIRECTORYNOTFOUND text",
                "missing folder, working directory, cache path, or app data path",
                "moved install folder, deleted profile data, or invalid configuration path",
            ],
            [
                "Read the exception message for the exact missing path.",
                "Verify the folder exists and the app is using the expected working directory.",
                "Repair the app or recreate the app-owned data/cache folder when appropriate.",
            ]);
    }

    private static DiagnosticCodeInfo CreateDotNetBadImageFormatInfo()
    {
        return new DiagnosticCodeInfo(
            "0x8007000B",
            ".NET bad image format",
            "A .NET app could not load an assembly, executable, or library because the file image was invalid or built for the wrong target.",
            "Microsoft documents BadImageFormatException as COR_E_BADIMAGEFORMAT with HRESULT 0x8007000B. Common causes include loading an unmanaged DLL as a .NET assembly, x86/x64/ARM64 mismatch, invalid assembly format, or mixed component versions.",
            [
                "BadImageFormatException or COR_E_BADIMAGEFORMAT text",
                "assembly load, plugin load, DllImport, or native dependency text",
                "x86/x64/ARM64 mismatch or mixed .NET component versions",
            ],
            [
                "Check the named file and confirm it is the expected managed assembly or native dependency.",
                "Match the app, plugin, and dependency architecture.",
                "Repair/reinstall the app package so assemblies and native libraries come from the same build.",
            ]);
    }

    private static DiagnosticCodeInfo CreateDotNetPathTooLongInfo()
    {
        return new DiagnosticCodeInfo(
            "0x800700CE",
            ".NET path too long",
            "A .NET app rejected a path or fully qualified file name that is longer than the supported limit for that runtime, API, or configuration.",
            "Microsoft documents PathTooLongException as COR_E_PATHTOOLONG with HRESULT 0x800700CE. Use this .NET meaning only when the evidence names the managed exception or COR_E symbol; the same numeric value can also appear as an HRESULT wrapper for Win32 ERROR_FILENAME_EXCED_RANGE.",
            [
                "PathTooLongException or COR_E_PATHTOOLONG text",
                "deep project, package cache, archive, OneDrive, or backup path",
                "installer, extractor, build tool, or app file operation failing on one long path",
            ],
            [
                "Read the exception text for the exact long path.",
                "Move the work closer to the drive root or shorten nested folder names.",
                "Check whether the app/runtime path supports long paths before broad Windows repair.",
            ]);
    }

    /// <summary>
    /// Matches only ERROR_WINHTTP_ symbols. The WinInet pattern's ERROR_HTTP_ does not match them,
    /// because WINHTTP sits between ERROR_ and HTTP.
    /// </summary>
    private static bool ContainsExplicitWinHttpSymbol(string text)
    {
        return !string.IsNullOrWhiteSpace(text) &&
               Regex.IsMatch(text, @"(?<![A-Za-z0-9_])ERROR_WINHTTP_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase);
    }

    private static bool ContainsExplicitWinInetSymbol(string text)
    {
        return !string.IsNullOrWhiteSpace(text) &&
               Regex.IsMatch(text, @"(?<![A-Za-z0-9_])(?:WININET_E_[A-Z0-9_]+|ERROR_(?:INTERNET|HTTP|FTP|GOPHER)_[A-Z0-9_]+)(?![A-Za-z0-9_])", RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Builds an HRESULT_FROM_WIN32 entry by copying the DecimalCodes entry for the low word. The
    /// result is false when the code is outside 0x80070000–0x8007FFFF or the low word has no table
    /// entry.
    /// </summary>
    private static bool TryCreateWin32HResultCodeInfo(uint code, out DiagnosticCodeInfo codeInfo)
    {
        codeInfo = null;
        if (code < 0x80070000u || code > 0x8007FFFFu)
        {
            return false;
        }

        uint win32Code = code & 0xFFFF;
        if (!DecimalCodes.TryGetValue(win32Code, out DiagnosticCodeInfo win32Info))
        {
            return false;
        }

        string displayCode = $"0x{code:X8}";
        // New lists are built so that adding the wrapper lines leaves the shared DecimalCodes
        // entry unchanged.
        List<string> correlations = win32Info.Correlations.ToList();
        correlations.Add("HRESULT_FROM_WIN32 wrapper for raw Win32 code " + win32Code.ToString(CultureInfo.InvariantCulture));

        List<string> nextChecks = win32Info.NextChecks.ToList();
        nextChecks.Add("Use the surrounding source to decide which component returned the HRESULT wrapper.");

        codeInfo = win32Info with
        {
            DisplayCode = displayCode,
            PlainMeaning = win32Info.PlainMeaning + " This is HRESULT_FROM_WIN32: raw Win32 code " + win32Code.ToString(CultureInfo.InvariantCulture) + " wrapped as " + displayCode + ".",
            RootCauseHint = win32Info.RootCauseHint + " The HRESULT wrapper shows the same Win32 result was returned through a COM/.NET/HRESULT-style API.",
            Correlations = correlations,
            NextChecks = nextChecks,
        };
        return true;
    }

    /// <summary>
    /// Handles HRESULT_FROM_NT values, which have the 0x10000000 bit set. Clearing that bit gives
    /// the NTSTATUS, for example 0xD0000022 becomes 0xC0000022, and the result is true only if that
    /// status has an entry.
    /// </summary>
    private static bool TryCreateNtStatusHResultCodeInfo(uint code, out DiagnosticCodeInfo codeInfo)
    {
        codeInfo = null;
        if ((code & 0x10000000u) == 0)
        {
            return false;
        }

        uint ntStatus = code & 0xEFFFFFFFu;
        if (ntStatus == code ||
            !TryGetNtStatusCodeInfo(ntStatus, out DiagnosticCodeInfo ntStatusInfo))
        {
            return false;
        }

        string statusDisplayCode = $"0x{ntStatus:X8}";
        string hresultDisplayCode = $"0x{code:X8}";
        string statusClassification = GetNtStatusClassification(ntStatus);
        List<string> correlations = ntStatusInfo.Correlations.ToList();
        correlations.Add("HRESULT_FROM_NT wrapper for NTSTATUS " + statusDisplayCode);

        List<string> nextChecks = ntStatusInfo.NextChecks.ToList();
        nextChecks.Add("Use the raw NTSTATUS value and the surrounding source to confirm which component returned the status.");

        // The copy keeps the NTSTATUS text and class but shows the HRESULT form as its display
        // code.
        codeInfo = ntStatusInfo with
        {
            DisplayCode = hresultDisplayCode,
            PlainMeaning = ntStatusInfo.PlainMeaning + " This is HRESULT_FROM_NT: raw NTSTATUS " + statusDisplayCode + " (" + statusClassification + " class) wrapped as " + hresultDisplayCode + ".",
            RootCauseHint = ntStatusInfo.RootCauseHint + " The HRESULT wrapper means the same NTSTATUS value was returned through an HRESULT-style API.",
            Correlations = correlations,
            NextChecks = nextChecks,
        };
        return true;
    }

    /// <summary>
    /// NativeStatusCodes is searched first. ExceptionCodes is a fallback that skips 0xE0434352, so
    /// that value is never resolved through this path even if ExceptionCodes lists it.
    /// </summary>
    private static bool TryGetNtStatusCodeInfo(uint code, out DiagnosticCodeInfo codeInfo)
    {
        if (NativeStatusCodes.TryGetValue(code, out codeInfo))
        {
            return true;
        }

        if (code != 0xE0434352u && ExceptionCodes.TryGetValue(code, out codeInfo))
        {
            return true;
        }

        codeInfo = null;
        return false;
    }

    /// <summary>
    /// Classes follow the top two bits of the NTSTATUS: for example 0x40000005 is informational,
    /// 0x80000005 is warning and 0xC0000022 is error.
    /// </summary>
    private static string GetNtStatusClassification(uint code)
    {
        return code switch
        {
            <= 0x3FFFFFFFu => "success",
            <= 0x7FFFFFFFu => "informational",
            <= 0xBFFFFFFFu => "warning",
            _ => "error",
        };
    }

    /// <summary>
    /// Appends the fallback sentence unless the hint already says "correlation evidence". This
    /// keeps repeated calls from adding it twice, and blank hints become the fallback alone.
    /// </summary>
    private static string AddModuleCorrelationContext(string rootCauseHint)
    {
        const string fallback = "Treat the file name as correlation evidence: confirm it with the exception code, process, timestamp, and nearby events before treating it as the failing component.";
        if (string.IsNullOrWhiteSpace(rootCauseHint))
        {
            return fallback;
        }

        return rootCauseHint.Contains("correlation evidence", StringComparison.OrdinalIgnoreCase)
            ? rootCauseHint
            : rootCauseHint.Trim() + " " + fallback;
    }

    /// <summary>
    /// Wraps the text as evidence guidance unless it already carries the guidance prefix or closing
    /// sentence. Blank input returns only the closing sentence.
    /// </summary>
    private static string AsEvidenceGuidance(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "Treat this as diagnostic correlation, not standalone evidence of cause.";
        }

        string trimmed = value.Trim();
        return trimmed.Contains("Treat this as diagnostic correlation, not standalone evidence of cause.", StringComparison.OrdinalIgnoreCase) ||
               trimmed.Contains("Evidence guidance:", StringComparison.OrdinalIgnoreCase)
            ? trimmed
            : "Evidence guidance: " + trimmed + " Treat this as diagnostic correlation, not standalone evidence of cause.";
    }

    /// <summary>
    /// Detects crash-domain wording, such as bug check, stop code or dump terms, Kernel-Power event
    /// 41 in either word order, or a few named stop codes. Callers use this before letting a number
    /// take a bug-check meaning.
    /// </summary>
    private static bool LooksLikeBugCheckContext(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        return Regex.IsMatch(
            value,
            @"(?ix)
            \b(?:bug\s*check|bugcheck|stop\s+code|stop\s+error|bsod|blue\s+screen|crash\s+dump|memory\s+dump|live\s+kernel\s+(?:event|dump|report)|LiveKernelEvent|WER\s+BugCheck)\b
            |\b(?:Kernel-Power\s+(?:event\s+)?41|event\s+41\s+.*Kernel-Power|Kernel-Power\s+.*event\s+41)\b
            |\b(?:NO_MORE_IRP_STACK_LOCATIONS|IRQL_NOT_LESS_OR_EQUAL|APC_INDEX_MISMATCH|KERNEL_DATA_INPAGE_ERROR|VIDEO_TDR_FAILURE|WHEA_UNCORRECTABLE_ERROR)\b");
    }

    /// <summary>
    /// Parts are joined in a fixed order: process, code correlations as "Look for ..." sentences,
    /// the module hint, then the nearby-event note. Distinct keeps the first copy of
    /// case-insensitive duplicates, so this order survives.
    /// </summary>
    private static string BuildCorrelationText(DiagnosticCodeInfo codeInfo, ModuleInfo moduleInfo, string faultingProcess, string relatedEvents)
    {
        List<string> parts = [];
        // "Not reported" is the placeholder used for a missing process, so it is left out rather
        // than printed as a process name.
        if (!string.IsNullOrWhiteSpace(faultingProcess) && !faultingProcess.Equals("Not reported", StringComparison.OrdinalIgnoreCase))
        {
            parts.Add("Process: " + faultingProcess + ".");
        }

        parts.AddRange(codeInfo.Correlations.Select(value => "Look for " + value + "."));
        if (moduleInfo is not null)
        {
            parts.Add(moduleInfo.CorrelationHint);
        }

        if (LooksLikeRelatedEventEvidence(relatedEvents) &&
            !relatedEvents.StartsWith("No related", StringComparison.OrdinalIgnoreCase) &&
            !relatedEvents.StartsWith("Related event scan", StringComparison.OrdinalIgnoreCase))
        {
            parts.Add("Nearby Event Viewer evidence is present, so use the timestamp connection before assuming the code alone explains the problem.");
        }

        return "Correlation clues: " + string.Join(" ", parts.Distinct(StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns true for text shaped like real event records: labeled fields ending in a colon, a
    /// known provider followed by "event" and 1–5 digits, or a "| Event N" table cell. Status lines
    /// starting "No related" or "Related event scan" are rejected first.
    /// </summary>
    private static bool LooksLikeRelatedEventEvidence(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        if (value.StartsWith("No related", StringComparison.OrdinalIgnoreCase) ||
            value.StartsWith("Related event scan", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return Regex.IsMatch(
            value,
            @"(?ix)
            \b(Event\s+ID|Provider|Log|Level|First\s+seen|Last\s+seen|Original\s+Windows\s+message|Repeated\s+records)\s*:
            |\b(?:Application\s+Error|\.NET\s+Runtime|Kernel-Power|Kernel-General|Kernel\s+General|BugCheck|WHEA|WindowsUpdateClient|Windows\s+Update\s+Client|Service\s+Control\s+Manager|Schannel|CAPI2|SideBySide|Disk|NTFS|Display|Time-Service|Time\s+Service|Windows\s+Time|W32Time|NetworkProfile|Network\s+Profile)\s+event\s+\d{1,5}\b
            |\|\s*Event\s+\d{1,5}\b",
            RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Follows the same order and de-duplication as BuildCorrelationText: process, code next
    /// checks, then the module next check.
    /// </summary>
    private static string BuildNextCheckText(DiagnosticCodeInfo codeInfo, ModuleInfo moduleInfo, string faultingProcess)
    {
        List<string> parts = [];
        if (!string.IsNullOrWhiteSpace(faultingProcess) && !faultingProcess.Equals("Not reported", StringComparison.OrdinalIgnoreCase))
        {
            parts.Add("Start with " + faultingProcess + ".");
        }

        parts.AddRange(codeInfo.NextChecks);
        if (moduleInfo is not null)
        {
            parts.Add(moduleInfo.NextCheck);
        }

        return "Next checks: " + string.Join(" ", parts.Distinct(StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Parses the first 0x-prefixed run of up to eight hex digits in the text. "0x80070005 / 5"
    /// yields 0x80070005, and a longer run such as 0x123456789 is cut to its first eight digits,
    /// 0x12345678. Text without 0x fails and code stays 0.
    /// </summary>
    private static bool TryParseHexCode(string value, out uint code)
    {
        code = 0;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        Match match = Regex.Match(value, "0x(?<hex>[0-9a-fA-F]{1,8})");
        return match.Success &&
               uint.TryParse(match.Groups["hex"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code);
    }

    /// <summary>
    /// Looks at up to 80 characters before the match. The result is true when an address or offset
    /// label, such as "exception address" or "LBA", ends right before the value with only
    /// whitespace in between. A colon after the label prevents a match.
    /// </summary>
    private static bool IsLikelyNonDiagnosticHexMatch(string evidenceText, Match match)
    {
        int prefixStart = Math.Max(0, match.Index - 80);
        string prefix = evidenceText[prefixStart..match.Index];
        return Regex.IsMatch(
            prefix,
            @"(?:logical\s+block\s+address|lba|fault(?:ing)?\s+offset|exception\s+address|instruction\s+(?:address|pointer)|memory\s+address)\s*$",
            RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Returns the first value that is not blank, "Unknown" or "Not reported", trimmed. If none
    /// qualifies it returns an empty string, never null.
    /// </summary>
    private static string FirstMeaningful(params string[] values)
    {
        foreach (string value in values)
        {
            if (!string.IsNullOrWhiteSpace(value) &&
                !value.Equals("Unknown", StringComparison.OrdinalIgnoreCase) &&
                !value.Equals("Not reported", StringComparison.OrdinalIgnoreCase))
            {
                return value.Trim();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Reverse map from SDK symbol name to code, built on first access. Lazy&lt;T&gt; by default
    /// runs the builder once even when threads race.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> ResourceManagerSdkSymbolCodesLazy = new(BuildResourceManagerSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> ResourceManagerSdkSymbolCodes => ResourceManagerSdkSymbolCodesLazy.Value;

    /// <summary>
    /// Symbol names are compared case-insensitively. If two codes share a name, the pair enumerated
    /// later replaces the earlier one.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildResourceManagerSdkSymbolCodes()
    {
        Dictionary<string, uint> symbols = new(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<uint, string> pair in ResourceManagerSdkSymbols)
        {
            symbols[pair.Value] = pair.Key;
        }

        return symbols;
    }

    /// <summary>
    /// Applies the HRESULT_FROM_WIN32 mask: 0x1A2B becomes 0x80071A2B. Higher bits of rawCode are
    /// kept, so only values up to 0xFFFF stay within 0x80070000–0x8007FFFF.
    /// </summary>
    private static uint ResourceManagerSdkHResultCode(uint rawCode)
    {
        return 0x80070000u | rawCode;
    }
}
