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
        new NamedCodeInfo("APC_INDEX_MISMATCH", ["APC_INDEX_MISMATCH"], 0x00000001u, true),
        new NamedCodeInfo("IRQL_NOT_LESS_OR_EQUAL", ["IRQL_NOT_LESS_OR_EQUAL"], 0x0000000Au, true),
        new NamedCodeInfo("BAD_POOL_HEADER", ["BAD_POOL_HEADER"], 0x00000019u, true),
        new NamedCodeInfo("MEMORY_MANAGEMENT", ["MEMORY_MANAGEMENT"], 0x0000001Au, true),
        new NamedCodeInfo("KMODE_EXCEPTION_NOT_HANDLED", ["KMODE_EXCEPTION_NOT_HANDLED"], 0x0000001Eu, true),
        new NamedCodeInfo("NTFS_FILE_SYSTEM", ["NTFS_FILE_SYSTEM"], 0x00000024u, true),
        new NamedCodeInfo("NO_MORE_IRP_STACK_LOCATIONS", ["NO_MORE_IRP_STACK_LOCATIONS"], 0x00000035u, true),
        new NamedCodeInfo("SYSTEM_SERVICE_EXCEPTION", ["SYSTEM_SERVICE_EXCEPTION"], 0x0000003Bu, true),
        new NamedCodeInfo("PAGE_FAULT_IN_NONPAGED_AREA", ["PAGE_FAULT_IN_NONPAGED_AREA"], 0x00000050u, true),
        new NamedCodeInfo("KERNEL_DATA_INPAGE_ERROR", ["KERNEL_DATA_INPAGE_ERROR"], 0x0000007Au, true),
        new NamedCodeInfo("INACCESSIBLE_BOOT_DEVICE", ["INACCESSIBLE_BOOT_DEVICE"], 0x0000007Bu, true),
        new NamedCodeInfo("SYSTEM_THREAD_EXCEPTION_NOT_HANDLED", ["SYSTEM_THREAD_EXCEPTION_NOT_HANDLED"], 0x0000007Eu, true),
        new NamedCodeInfo("UNEXPECTED_KERNEL_MODE_TRAP", ["UNEXPECTED_KERNEL_MODE_TRAP"], 0x0000007Fu, true),
        new NamedCodeInfo("DRIVER_POWER_STATE_FAILURE", ["DRIVER_POWER_STATE_FAILURE"], 0x0000009Fu, true),
        new NamedCodeInfo("INTERNAL_POWER_ERROR", ["INTERNAL_POWER_ERROR"], 0x000000A0u, true),
        new NamedCodeInfo("BAD_POOL_CALLER", ["BAD_POOL_CALLER"], 0x000000C2u, true),
        new NamedCodeInfo("DRIVER_VERIFIER_DETECTED_VIOLATION", ["DRIVER_VERIFIER_DETECTED_VIOLATION"], 0x000000C4u, true),
        new NamedCodeInfo("DRIVER_CORRUPTED_EXPOOL", ["DRIVER_CORRUPTED_EXPOOL"], 0x000000C5u, true),
        new NamedCodeInfo("DRIVER_IRQL_NOT_LESS_OR_EQUAL", ["DRIVER_IRQL_NOT_LESS_OR_EQUAL"], 0x000000D1u, true),
        new NamedCodeInfo("THREAD_STUCK_IN_DEVICE_DRIVER", ["THREAD_STUCK_IN_DEVICE_DRIVER"], 0x000000EAu, true),
        new NamedCodeInfo("UNMOUNTABLE_BOOT_VOLUME", ["UNMOUNTABLE_BOOT_VOLUME"], 0x000000EDu, true),
        new NamedCodeInfo("CRITICAL_PROCESS_DIED", ["CRITICAL_PROCESS_DIED"], 0x000000EFu, true),
        new NamedCodeInfo("CRITICAL_OBJECT_TERMINATION", ["CRITICAL_OBJECT_TERMINATION"], 0x000000F4u, true),
        new NamedCodeInfo("ATTEMPTED_EXECUTE_OF_NOEXECUTE_MEMORY", ["ATTEMPTED_EXECUTE_OF_NOEXECUTE_MEMORY"], 0x000000FCu, true),
        new NamedCodeInfo("CLOCK_WATCHDOG_TIMEOUT", ["CLOCK_WATCHDOG_TIMEOUT"], 0x00000101u, true),
        new NamedCodeInfo("CRITICAL_STRUCTURE_CORRUPTION", ["CRITICAL_STRUCTURE_CORRUPTION"], 0x00000109u, true),
        new NamedCodeInfo("VIDEO_TDR_FAILURE", ["VIDEO_TDR_FAILURE"], 0x00000116u, true),
        new NamedCodeInfo("VIDEO_TDR_TIMEOUT_DETECTED", ["VIDEO_TDR_TIMEOUT_DETECTED"], 0x00000117u, true),
        new NamedCodeInfo("VIDEO_SCHEDULER_INTERNAL_ERROR", ["VIDEO_SCHEDULER_INTERNAL_ERROR"], 0x00000119u, true),
        new NamedCodeInfo("WHEA_UNCORRECTABLE_ERROR", ["WHEA_UNCORRECTABLE_ERROR"], 0x00000124u, true),
        new NamedCodeInfo("DPC_WATCHDOG_VIOLATION", ["DPC_WATCHDOG_VIOLATION"], 0x00000133u, true),
        new NamedCodeInfo("KERNEL_SECURITY_CHECK_FAILURE", ["KERNEL_SECURITY_CHECK_FAILURE"], 0x00000139u, true),
        new NamedCodeInfo("KERNEL_MODE_HEAP_CORRUPTION", ["KERNEL_MODE_HEAP_CORRUPTION"], 0x0000013Au, true),
        new NamedCodeInfo("VIDEO_ENGINE_TIMEOUT_DETECTED", ["VIDEO_ENGINE_TIMEOUT_DETECTED"], 0x00000141u, true),
        new NamedCodeInfo("UNEXPECTED_STORE_EXCEPTION", ["UNEXPECTED_STORE_EXCEPTION"], 0x00000154u, true),
        new NamedCodeInfo("MACHINE_CHECK_EXCEPTION", ["MACHINE_CHECK_EXCEPTION"], 0x0000009Cu, true),
        new NamedCodeInfo("ATTEMPTED_WRITE_TO_READONLY_MEMORY", ["ATTEMPTED_WRITE_TO_READONLY_MEMORY"], 0x000000BEu, true),
        new NamedCodeInfo("SPECIAL_POOL_DETECTED_MEMORY_CORRUPTION", ["SPECIAL_POOL_DETECTED_MEMORY_CORRUPTION"], 0x000000C1u, true),
        new NamedCodeInfo("DRIVER_UNLOADED_WITHOUT_CANCELLING_PENDING_OPERATIONS", ["DRIVER_UNLOADED_WITHOUT_CANCELLING_PENDING_OPERATIONS"], 0x000000CEu, true),
        new NamedCodeInfo("DRIVER_PAGE_FAULT_IN_FREED_SPECIAL_POOL", ["DRIVER_PAGE_FAULT_IN_FREED_SPECIAL_POOL"], 0x000000D5u, true),
        new NamedCodeInfo("DRIVER_OVERRAN_STACK_BUFFER", ["DRIVER_OVERRAN_STACK_BUFFER"], 0x000000F7u, true),
        new NamedCodeInfo("BUGCODE_USB_DRIVER", ["BUGCODE_USB_DRIVER"], 0x000000FEu, true),
        new NamedCodeInfo("VIDEO_MEMORY_MANAGEMENT_INTERNAL", ["VIDEO_MEMORY_MANAGEMENT_INTERNAL"], 0x0000010Eu, true),
        new NamedCodeInfo("VIDEO_DXGKRNL_FATAL_ERROR", ["VIDEO_DXGKRNL_FATAL_ERROR"], 0x00000113u, true),
        new NamedCodeInfo("FAULTY_HARDWARE_CORRUPTED_PAGE", ["FAULTY_HARDWARE_CORRUPTED_PAGE"], 0x0000012Bu, true),
        new NamedCodeInfo("PDC_WATCHDOG_TIMEOUT", ["PDC_WATCHDOG_TIMEOUT"], 0x0000014Fu, true),
        new NamedCodeInfo("LIVE_SYSTEM_DUMP", ["LIVE_SYSTEM_DUMP"], 0x00000161u, true),
        new NamedCodeInfo("SECURE_KERNEL_ERROR", ["SECURE_KERNEL_ERROR"], 0x0000018Bu, true),
        new NamedCodeInfo("WIN32K_POWER_WATCHDOG_TIMEOUT", ["WIN32K_POWER_WATCHDOG_TIMEOUT"], 0x0000019Cu, true),
        new NamedCodeInfo("MANUALLY_INITIATED_POWER_BUTTON_HOLD", ["MANUALLY_INITIATED_POWER_BUTTON_HOLD"], 0x000001C8u, true),
        new NamedCodeInfo("MANUALLY_INITIATED_CRASH", ["MANUALLY_INITIATED_CRASH"], 0x000000E2u, true),
        new NamedCodeInfo("WINLOGON_FATAL_ERROR", ["WINLOGON_FATAL_ERROR"], 0xC000021Au, true),
        new NamedCodeInfo("E_FAIL", ["E_FAIL"], 0x80004005u, false),
        new NamedCodeInfo("ERROR_ACCESS_DENIED", ["ERROR_ACCESS_DENIED", "E_ACCESSDENIED"], 0x80070005u, false),
        new NamedCodeInfo("E_INVALIDARG", ["E_INVALIDARG"], 0x80070057u, false),
        new NamedCodeInfo("E_OUTOFMEMORY", ["E_OUTOFMEMORY"], 0x8007000Eu, false),
        new NamedCodeInfo("E_NOTIMPL", ["E_NOTIMPL"], 0x80004001u, false),
        new NamedCodeInfo("E_NOINTERFACE", ["E_NOINTERFACE"], 0x80004002u, false),
        new NamedCodeInfo("E_POINTER", ["E_POINTER"], 0x80004003u, false),
        new NamedCodeInfo("E_ABORT", ["E_ABORT"], 0x80004004u, false),
        new NamedCodeInfo("E_UNEXPECTED", ["E_UNEXPECTED"], 0x8000FFFFu, false),
        new NamedCodeInfo("ERROR_FILE_NOT_FOUND", ["ERROR_FILE_NOT_FOUND"], 0x80070002u, false),
        new NamedCodeInfo("ERROR_PATH_NOT_FOUND", ["ERROR_PATH_NOT_FOUND"], 0x80070003u, false),
        new NamedCodeInfo("ERROR_SHARING_VIOLATION", ["ERROR_SHARING_VIOLATION"], 0x80070020u, false),
        new NamedCodeInfo("ERROR_NOT_SUPPORTED", ["ERROR_NOT_SUPPORTED"], 0x80070032u, false),
        new NamedCodeInfo("ERROR_DISK_FULL", ["ERROR_DISK_FULL"], 0x80070070u, false),
        new NamedCodeInfo("ERROR_BAD_EXE_FORMAT", ["ERROR_BAD_EXE_FORMAT"], 0x800700C1u, false),
        new NamedCodeInfo("ERROR_MOD_NOT_FOUND", ["ERROR_MOD_NOT_FOUND"], 0x8007007Eu, false),
        new NamedCodeInfo("ERROR_TIMEOUT", ["ERROR_TIMEOUT"], 0x800705B4u, false),
        new NamedCodeInfo("ERROR_NOT_FOUND", ["ERROR_NOT_FOUND"], 0x80070490u, false),
        new NamedCodeInfo("ERROR_SERVICE_DISABLED", ["ERROR_SERVICE_DISABLED"], 0x80070422u, false),
        new NamedCodeInfo("ERROR_FILE_CORRUPT", ["ERROR_FILE_CORRUPT"], 0x80070570u, false),
        new NamedCodeInfo("ERROR_CRC", ["ERROR_CRC"], 0x80070017u, false),
        new NamedCodeInfo("ERROR_SERVICE_SPECIFIC_ERROR", ["ERROR_SERVICE_SPECIFIC_ERROR"], 1066u, false),
        new NamedCodeInfo("ERROR_SERVICE_REQUEST_TIMEOUT", ["ERROR_SERVICE_REQUEST_TIMEOUT"], 1053u, false),
        new NamedCodeInfo("ERROR_INSTALL_FAILURE", ["ERROR_INSTALL_FAILURE"], 1603u, false),
        new NamedCodeInfo("ERROR_INSTALL_ALREADY_RUNNING", ["ERROR_INSTALL_ALREADY_RUNNING"], 1618u, false),
        new NamedCodeInfo("ERROR_SUCCESS_REBOOT_REQUIRED", ["ERROR_SUCCESS_REBOOT_REQUIRED"], 3010u, false),
        new NamedCodeInfo("COR_E_TIMEOUT", ["COR_E_TIMEOUT"], 0x80131505u, false),
        new NamedCodeInfo("COR_E_INVALIDOPERATION", ["COR_E_INVALIDOPERATION"], 0x80131509u, false),
        new NamedCodeInfo("COR_E_FORMAT", ["COR_E_FORMAT"], 0x80131537u, false),
        new NamedCodeInfo("COR_E_TYPELOAD", ["COR_E_TYPELOAD"], 0x80131522u, false),
        new NamedCodeInfo("COR_E_MISSINGMETHOD", ["COR_E_MISSINGMETHOD"], 0x80131513u, false),
        new NamedCodeInfo("COR_E_PLATFORMNOTSUPPORTED", ["COR_E_PLATFORMNOTSUPPORTED"], 0x80131539u, false),
        new NamedCodeInfo("COR_E_OBJECTDISPOSED", ["COR_E_OBJECTDISPOSED"], 0x80131622u, false),
        new NamedCodeInfo("COR_E_KEYNOTFOUND", ["COR_E_KEYNOTFOUND"], 0x80131577u, false),
        new NamedCodeInfo("COR_E_TARGETINVOCATION", ["COR_E_TARGETINVOCATION"], 0x80131604u, false),
        new NamedCodeInfo("WSAEACCES", ["WSAEACCES"], 10013u, false),
        new NamedCodeInfo("WSAEADDRINUSE", ["WSAEADDRINUSE"], 10048u, false),
        new NamedCodeInfo("WSAENETUNREACH", ["WSAENETUNREACH"], 10051u, false),
        new NamedCodeInfo("WSAECONNRESET", ["WSAECONNRESET"], 10054u, false),
        new NamedCodeInfo("WSAETIMEDOUT", ["WSAETIMEDOUT"], 10060u, false),
        new NamedCodeInfo("WSAECONNREFUSED", ["WSAECONNREFUSED"], 10061u, false),
        new NamedCodeInfo("WSAEHOSTUNREACH", ["WSAEHOSTUNREACH"], 10065u, false),
        new NamedCodeInfo("WSAHOST_NOT_FOUND", ["WSAHOST_NOT_FOUND"], 11001u, false),
        new NamedCodeInfo("WSATRY_AGAIN", ["WSATRY_AGAIN"], 11002u, false),
        new NamedCodeInfo("SCHED_E_SERVICE_NOT_LOCALSYSTEM", ["SCHED_E_SERVICE_NOT_LOCALSYSTEM"], 6200u, false),
    ];

    private static readonly IReadOnlyList<DeviceProblemPhraseInfo> DeviceProblemPhraseSignatures =
    [
        new DeviceProblemPhraseInfo(1, ["This device is not configured correctly"]),
        new DeviceProblemPhraseInfo(3, ["The driver for this device might be corrupted"]),
        new DeviceProblemPhraseInfo(10, ["This device cannot start"]),
        new DeviceProblemPhraseInfo(12, ["This device cannot find enough free resources that it can use"]),
        new DeviceProblemPhraseInfo(14, ["This device cannot work properly until you restart your computer"]),
        new DeviceProblemPhraseInfo(18, ["Reinstall the drivers for this device"]),
        new DeviceProblemPhraseInfo(19, ["its configuration information (in the registry) is incomplete or damaged"]),
        new DeviceProblemPhraseInfo(22, ["This device is disabled"]),
        new DeviceProblemPhraseInfo(24, ["This device is not present, is not working properly, or does not have all its drivers installed"]),
        new DeviceProblemPhraseInfo(28, ["The drivers for this device are not installed"]),
        new DeviceProblemPhraseInfo(31, ["Windows cannot load the drivers required for this device"]),
        new DeviceProblemPhraseInfo(32, ["A driver (service) for this device has been disabled"]),
        new DeviceProblemPhraseInfo(39, ["Windows cannot load the device driver for this hardware. The driver may be corrupted or missing"]),
        new DeviceProblemPhraseInfo(43, ["Windows has stopped this device because it has reported problems"]),
        new DeviceProblemPhraseInfo(45, ["Currently, this hardware device is not connected to the computer"]),
        new DeviceProblemPhraseInfo(47, ["it has been prepared for \"safe removal\""]),
        new DeviceProblemPhraseInfo(48, ["The software for this device has been blocked from starting"]),
        new DeviceProblemPhraseInfo(52, ["Windows cannot verify the digital signature for the drivers required for this device"]),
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
