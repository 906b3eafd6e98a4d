namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    private static readonly IReadOnlyDictionary<string, ModuleInfo> Modules = new Dictionary<string, ModuleInfo>(StringComparer.OrdinalIgnoreCase)
    {
        ["ntdll.dll"] = new ModuleInfo("ntdll.dll", "Windows native layer",
            "ntdll.dll is the lowest user-mode layer of Windows; heap, loader, and exception handling run here.",
            "A crash in ntdll.dll is often where Windows noticed damage caused elsewhere, such as heap corruption by the app or a plugin.",
            "Check the app version, its plugins, and whether the crash repeats with heap-related codes such as 0xC0000374."),
        ["kernelbase.dll"] = new ModuleInfo("KernelBase.dll", "Windows API base layer",
            "KernelBase.dll raises exceptions on behalf of programs, including .NET and C++ exceptions.",
            "KernelBase.dll is usually only where the exception was raised; the exception code and the app's own log name the real cause.",
            "Read the exception code and any .NET Runtime or application log entry at the same time."),
        ["nvlddmkm.sys"] = new ModuleInfo("nvlddmkm.sys", "NVIDIA display driver",
            "nvlddmkm.sys is the kernel-mode part of the NVIDIA graphics driver.",
            "Crashes or resets in this driver point at the NVIDIA driver version, GPU overclocking, temperature, or power delivery.",
            "Update or cleanly reinstall the NVIDIA driver and check for display driver reset events."),
    };

    private static readonly IReadOnlyDictionary<string, ModuleInfo> SupplementalModules = new Dictionary<string, ModuleInfo>(StringComparer.OrdinalIgnoreCase)
    {
        ["openhardwaremonitorlib.dll"] = new ModuleInfo("OpenHardwareMonitorLib.dll", "Hardware monitoring library",
            "OpenHardwareMonitorLib.dll reads sensors such as temperatures, clocks, and fan speeds.",
            "Sensor libraries talk to hardware through a driver; a fault here usually comes from the sensor driver or an unsupported board.",
            "Check whether another monitoring tool is running at the same time and whether the library's driver loaded."),
    };

    private static readonly IReadOnlyList<EventSignatureInfo> EventSignatures =
    [
        new EventSignatureInfo(
            "Kernel-Power 41",
            ["Kernel-Power", "Microsoft-Windows-Kernel-Power"],
            [41],
            "Unexpected shutdown or restart",
            "The system rebooted without cleanly shutting down first.",
            "Event 41 records that the previous shutdown was not clean; it does not say why. A bug check code in the event points to a crash, a zero code to power loss, a hard reset, or a hang.",
            ["BugCheck 1001 or crash dump files at the same time", "WHEA-Logger hardware errors", "power, temperature, or PSU problems"],
            ["Check whether the event has a non-zero bug check code.", "Look for a crash dump from the same time.", "If there is no dump, check power, temperatures, and hard resets."]),
    ];

    private static readonly IReadOnlyList<TextPatternInfo> TextPatternSignatures =
    [
        new TextPatternInfo(
            "COM call rejected or busy",
            ["The message filter indicated that the application is busy", "Call was rejected by callee"],
            "A COM call could not be completed because the other program was busy or refused the call.",
            "This is common when an automation script or add-in talks to an app (for example Office) that is showing a dialog or still starting.",
            ["the app or add-in that made the call", "a modal dialog or long-running operation in the target app", "RPC_E_CALL_REJECTED or RPC_E_SERVERCALL_RETRYLATER codes"],
            ["Check whether the target app was busy or showing a dialog.", "Retry the automation after the app is idle.", "Update the add-in or script that makes the call."]),
    ];

    private static readonly IReadOnlyList<NamedCodeInfo> NamedCodeSignatures =
    [
        new NamedCodeInfo("IRQL_NOT_LESS_OR_EQUAL", ["IRQL_NOT_LESS_OR_EQUAL"], 0x0000000Au, true),
        new NamedCodeInfo("VIDEO_TDR_FAILURE", ["VIDEO_TDR_FAILURE"], 0x00000116u, true),
        new NamedCodeInfo("ERROR_ACCESS_DENIED", ["ERROR_ACCESS_DENIED", "E_ACCESSDENIED"], 0x80070005u, false),
    ];

    private static readonly IReadOnlyList<DeviceProblemPhraseInfo> DeviceProblemPhraseSignatures =
    [
        new DeviceProblemPhraseInfo(10, ["This device cannot start"]),
        new DeviceProblemPhraseInfo(28, ["The drivers for this device are not installed"]),
        new DeviceProblemPhraseInfo(43, ["Windows has stopped this device because it has reported problems"]),
    ];

    private static readonly IReadOnlyList<EventSignatureInfo> SupplementalEventSignaturesSystemSecurity =
    [
        new EventSignatureInfo(
            "WHEA-Logger",
            ["WHEA-Logger", "Microsoft-Windows-WHEA-Logger"],
            [1, 17, 18, 19, 47],
            "Hardware error reported",
            "The hardware reported an error through the Windows Hardware Error Architecture.",
            "Corrected errors (17, 19, 47) show hardware under stress; fatal errors (18, 1) usually come with a crash. The event names the component: processor, memory, cache, or PCIe.",
            ["the component and bus named in the event", "WHEA_UNCORRECTABLE_ERROR crashes", "overclocking, temperatures, and firmware versions"],
            ["Read the component and error source in the event.", "Remove overclocking or undervolting and update firmware.", "Check temperatures and, for PCIe, the device in that slot."]),
    ];

    private static readonly IReadOnlyList<EventSignatureInfo> SupplementalEventSignaturesAppsStorage =
    [
        new EventSignatureInfo(
            "Application Error 1000",
            ["Application Error"],
            [1000],
            "Application crash",
            "A program crashed; the event names the program, the faulting module, and the exception code.",
            "The faulting module and exception code in the event are the leads; a crash in a core Windows DLL usually started in the app or one of its plugins.",
            ["the faulting module and exception code in the same event", "Windows Error Reporting event 1001 right after it", "recent updates to the app or its plugins"],
            ["Read the faulting module and exception code.", "Update or repair the app.", "If many apps crash, check memory, storage, and drivers."]),
    ];

    private static readonly IReadOnlyList<EventSignatureInfo> SupplementalEventSignaturesUpdatesServices =
    [
        new EventSignatureInfo(
            "Service Control Manager 7000",
            ["Service Control Manager"],
            [7000],
            "Service failed to start",
            "A service failed to start; the event names the service and the Windows error.",
            "The error in the event decides the cause: a missing file, a disabled dependency, a logon failure, or a timeout.",
            ["the service name and Windows error in the event", "dependency services that failed first", "recent uninstalls or updates of the service's owner"],
            ["Read the error text in the event.", "Check the service's path, account, and dependencies.", "Repair or reinstall the program that owns the service."]),
    ];

    private static readonly IReadOnlyList<EventSignatureInfo> SupplementalEventSignaturesPerformance =
    [
        new EventSignatureInfo(
            "Diagnostics-Performance 100",
            ["Diagnostics-Performance", "Microsoft-Windows-Diagnostics-Performance"],
            [100],
            "Slow boot recorded",
            "Windows recorded how long startup took.",
            "Event 100 is a measurement. Follow-up events 101 to 110 name the apps, drivers, and services that slowed startup.",
            ["events 101 to 110 right after it", "startup apps and services added recently", "disk health and free space"],
            ["Look at events 101 to 110 for named slow items.", "Disable or update the slow startup items.", "Check the system disk's health."]),
    ];

    private static readonly IReadOnlyList<TextPatternInfo> SupplementalTextPatternsAppRuntime =
    [
        new TextPatternInfo(
            "COM server execution failed",
            ["Server execution failed", "CO_E_SERVER_EXEC_FAILURE"],
            "Windows could not start the COM server that a program asked for.",
            "The COM server's registration, its run-as account, DCOM launch permissions, or the server process crashing on start are the usual causes.",
            ["DistributedCOM events naming the server", "the program that requested the server", "recent app repairs or permission changes"],
            ["Find the DistributedCOM event that names the server.", "Repair the app that owns the server.", "Check DCOM launch permissions only when the event names them."]),
    ];

    private static readonly IReadOnlyList<TextPatternInfo> SupplementalTextPatternsServicesStorage =
    [
        new TextPatternInfo(
            "Disk bad block",
            ["has a bad block"],
            "The disk reported a bad block it could not read.",
            "Bad blocks point to the disk surface or flash cells, the cable, or the controller. Repeated reports mean the disk should be backed up.",
            ["disk events 7, 51, 153, or 154 for the same disk", "SMART or reliability counters", "file system errors on the same volume"],
            ["Back up the data on that disk.", "Check the disk's SMART and health status.", "Check the cable and port for SATA disks."]),
    ];

    private static readonly IReadOnlyList<TextPatternInfo> SupplementalTextPatternsNetworkSecurityUpdate =
    [
        new TextPatternInfo(
            "DNS name not resolved",
            ["No such host is known", "could not be resolved"],
            "A name could not be translated to an address.",
            "The name may be wrong, the DNS server may be unreachable, or a VPN, proxy, or hosts-file entry may redirect lookups.",
            ["DNS Client events", "adapter DNS server settings", "VPN or proxy changes"],
            ["Check the name that was looked up.", "Check the adapter's DNS servers.", "Try the lookup again after disconnecting VPN or proxy."]),
    ];

    private static readonly IReadOnlyList<TextPatternInfo> SupplementalTextPatternsHardwareInstaller =
    [
        new TextPatternInfo(
            "Installer already running",
            ["Another installation is already in progress"],
            "Windows Installer refused to start because another installation was running.",
            "Another setup, Windows Update, or a stuck msiexec process held the installer lock.",
            ["MsiInstaller events at the same time", "Windows Update activity", "msiexec processes still running"],
            ["Wait for the other installation to finish.", "Restart once if no installation is visibly running.", "Retry the installation."]),
    ];

    private static readonly IReadOnlyList<TextPatternInfo> SupplementalTextPatternsDotNetTail =
    [
        new TextPatternInfo(
            ".NET invalid operation",
            ["System.InvalidOperationException", "InvalidOperationException"],
            "A .NET program called a method that was not valid for the object's current state.",
            "This is an app-level exception; the exception message and stack trace name the operation.",
            ["the .NET Runtime event with the stack trace", "the app version", "recent app updates or configuration changes"],
            ["Read the exception message and stack trace.", "Update the app.", "Report the stack trace to the app vendor if it repeats."]),
    ];
}
