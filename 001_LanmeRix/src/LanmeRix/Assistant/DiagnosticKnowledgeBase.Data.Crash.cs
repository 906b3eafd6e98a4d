using System.Globalization;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> ExceptionCodes = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0xC0000005u] = CreateExceptionCodeInfo(0xC0000005u, "STATUS_ACCESS_VIOLATION", "Access violation",
            "The process tried to read, write, or execute memory it was not allowed to use.",
            "The faulting module is the first lead: a third-party DLL, plugin, overlay, injected security module, or outdated driver component is a stronger lead than a core Windows DLL that only reported the fault."),
        [0xC0000006u] = CreateExceptionCodeInfo(0xC0000006u, "STATUS_IN_PAGE_ERROR", "In-page I/O error",
            "Windows could not read a page of code or data from disk into memory for this process.",
            "This points at the storage path the page came from: the disk, a network share, removable media, or the paging file. Compare with disk, controller, and file system events at the same time."),
        [0xC000001Du] = CreateExceptionCodeInfo(0xC000001Du, "STATUS_ILLEGAL_INSTRUCTION", "Illegal instruction",
            "The processor was asked to run an instruction it does not support or that is not valid.",
            "Common causes are code built for a newer CPU feature set, a damaged executable, or memory corruption that sent execution to the wrong place."),
        [0xC0000094u] = CreateExceptionCodeInfo(0xC0000094u, "STATUS_INTEGER_DIVIDE_BY_ZERO", "Integer divide by zero",
            "The program divided an integer by zero.",
            "This is almost always a defect in the faulting program or one of its plugins for the input it was handling at that moment."),
        [0xC00000FDu] = CreateExceptionCodeInfo(0xC00000FDu, "STATUS_STACK_OVERFLOW", "Stack overflow",
            "A thread used up its stack, usually through runaway recursion.",
            "Look at the faulting module and the operation the program was doing; a recursive loop in the app, a plugin, or a shell extension is the usual cause."),
        [0xC0000409u] = CreateExceptionCodeInfo(0xC0000409u, "STATUS_STACK_BUFFER_OVERRUN", "Fail-fast or stack buffer overrun",
            "The program stopped itself on purpose through a fail-fast check (stack cookie, invalid parameter, or another security check).",
            "This code covers many fail-fast reasons. The faulting module and any fail-fast subcode in the crash report decide whether it was a security check, a runtime check, or a deliberate termination."),
        [0xE0434352u] = CreateExceptionCodeInfo(0xE0434352u, "CLR exception", ".NET unhandled exception",
            "A .NET program threw a managed exception that nothing handled.",
            "The native code only says that a .NET exception escaped. The .NET Runtime event (Event ID 1026) at the same time names the real exception type and stack."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> BugCheckCodes = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x0000000Au] = CreateBugCheckCodeInfo(0x0000000Au, "IRQL_NOT_LESS_OR_EQUAL",
            "A kernel-mode driver or Windows component touched memory it was not allowed to use at a raised interrupt level.",
            "Most often a driver bug, sometimes faulty memory. The driver named in the dump or the most recently changed driver is the first lead."),
        [0x00000050u] = CreateBugCheckCodeInfo(0x00000050u, "PAGE_FAULT_IN_NONPAGED_AREA",
            "Windows referenced memory that was not valid, in a place where that is never allowed.",
            "Causes include a faulty driver, antivirus or filter drivers, damaged memory, or a damaged system file. Compare the module named in the dump with recent driver changes and memory test results."),
        [0x00000116u] = CreateBugCheckCodeInfo(0x00000116u, "VIDEO_TDR_FAILURE",
            "The graphics driver stopped responding and Windows could not recover it.",
            "Look at the graphics driver version, overclocking or undervolting, GPU temperature, power delivery, and repeated display driver reset events before the crash."),
        [0x00000124u] = CreateBugCheckCodeInfo(0x00000124u, "WHEA_UNCORRECTABLE_ERROR",
            "The hardware reported an error it could not correct (processor, memory, cache, bus, or PCIe).",
            "This is a hardware-reported error. The WHEA-Logger event at the same time names the component; check temperatures, overclocking, firmware, and recent hardware changes."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> SupplementalBugCheckCodes = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x0000009Cu] = CreateBugCheckCodeInfo(0x0000009Cu, "MACHINE_CHECK_EXCEPTION",
            "The processor reported a fatal machine check error.",
            "This is a hardware-reported error from the CPU, memory controller, or a bus. Check firmware, temperatures, overclocking, and WHEA events."),
    };

    private static DiagnosticCodeInfo CreateExceptionCodeInfo(uint code, string symbol, string title, string plainMeaning, string rootCauseHint)
    {
        return new DiagnosticCodeInfo(
            "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            title,
            plainMeaning + " Official name: " + symbol + ".",
            rootCauseHint,
            [
                "the faulting module, its version, and its publisher",
                "Application Error, Windows Error Reporting, and .NET Runtime events at the same timestamp",
                "recent app, plugin, driver, security software, or Windows updates"
            ],
            [
                "Check which module and process Windows named for the crash.",
                "Update or repair the app or the component that owns the faulting module.",
                "If the same code repeats across unrelated apps, compare memory, storage, and driver evidence."
            ]);
    }

    private static DiagnosticCodeInfo CreateBugCheckCodeInfo(uint code, string name, string plainMeaning, string rootCauseHint)
    {
        return new DiagnosticCodeInfo(
            "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            name,
            "Windows stopped with bug check " + name + ". " + plainMeaning,
            rootCauseHint,
            [
                "the driver or module named in the crash dump",
                "Kernel-Power 41, BugCheck 1001, WHEA-Logger, and disk events around the crash time",
                "recent driver, firmware, BIOS, hardware, or Windows Update changes"
            ],
            [
                "Open the crash dump details and note the module and bug check parameters.",
                "Update or roll back the driver that the dump names, if one is named.",
                "If crashes repeat with different modules, test memory and storage and check temperatures."
            ]);
    }
}
