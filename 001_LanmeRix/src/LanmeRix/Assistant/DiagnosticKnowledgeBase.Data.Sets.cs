using System.Globalization;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> NativeStatusCodesDeviceAuth = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0xC000006Du] = CreateNativeStatusCodeInfo(0xC000006Du, "STATUS_LOGON_FAILURE", "Logon failure",
            "The attempted logon is invalid, because of a bad user name or authentication information.",
            "Compare the account, the source of the logon, and any saved credentials used by services, tasks, or mapped drives."),
        [0xC0000185u] = CreateNativeStatusCodeInfo(0xC0000185u, "STATUS_IO_DEVICE_ERROR", "I/O device error",
            "The I/O device reported an I/O error.",
            "Compare with disk, controller, USB, and cable events for the same device and time."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> NativeStatusCodesRuntime = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0xC0000022u] = CreateNativeStatusCodeInfo(0xC0000022u, "STATUS_ACCESS_DENIED", "Access denied",
            "A process has requested access to an object but has not been granted those access rights.",
            "Compare the account with the permissions of the object it opened; security software and policy can also deny access."),
        [0xC0000135u] = CreateNativeStatusCodeInfo(0xC0000135u, "STATUS_DLL_NOT_FOUND", "Required DLL not found",
            "The program could not start because a DLL it needs was not found.",
            "A missing runtime (for example the Visual C++ redistributable), a partial install, or a quarantined file is the usual cause."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> NativeStatusCodesStorageSxs = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0xC0000032u] = CreateNativeStatusCodeInfo(0xC0000032u, "STATUS_DISK_CORRUPT_ERROR", "Disk structure corrupted",
            "The file system structure on the disk is corrupt and unusable.",
            "Run a file system check on the volume and compare with disk health and controller events."),
        [0xC0150002u] = CreateNativeStatusCodeInfo(0xC0150002u, "STATUS_SXS_ASSEMBLY_NOT_FOUND", "Side-by-side assembly not found",
            "The referenced side-by-side assembly is not installed on this system.",
            "Install or repair the runtime the program needs; the SideBySide event at the same time names the missing assembly."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> PlatformCodesGeneral = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x8000FFFFu] = CreateHResultCodeInfo(0x8000FFFFu, "E_UNEXPECTED", "Catastrophic failure",
            "The component hit an unexpected state and failed.",
            "E_UNEXPECTED carries no cause of its own; the component that returned it and its own log are the lead."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> PlatformCodesSecurityTls = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x80090326u] = CreateHResultCodeInfo(0x80090326u, "SEC_E_ILLEGAL_MESSAGE", "TLS message rejected",
            "The TLS message received was unexpected or badly formatted.",
            "Usually a TLS version, cipher suite, or certificate mismatch between client and server, or a proxy or security product that inspects TLS."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> PlatformCodesFileStorage = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x80070020u] = CreateHResultCodeInfo(0x80070020u, "ERROR_SHARING_VIOLATION", "File in use",
            "The process cannot access the file because it is being used by another process.",
            "Another program, backup, sync, indexing, or security scan had the file open at that moment."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> PlatformCodesCom = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x80080005u] = CreateHResultCodeInfo(0x80080005u, "CO_E_SERVER_EXEC_FAILURE", "COM server execution failed",
            "The COM server process could not be started or did not register in time.",
            "The COM server named near the code, its registration, its run-as account, and DCOM permissions are the leads; DistributedCOM events often name it."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> SupplementalCodesRuntime = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x8000000Eu] = CreateHResultCodeInfo(0x8000000Eu, "E_ILLEGAL_METHOD_CALL", "Method called at the wrong time",
            "A method was called at an unexpected time.",
            "Usually an app defect in how it uses a Windows Runtime object; the app and its version are the lead."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> SupplementalCodesDirectX = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x887A0005u] = CreateDirect3D9CodeInfo(0x887A0005u, "DXGI_ERROR_DEVICE_REMOVED", "Graphics device removed",
            "The GPU device instance was removed: the driver was updated or reset, the GPU was physically removed, or it stopped responding."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> SupplementalCodesInstallerStore = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x80070643u] = CreateHResultCodeInfo(0x80070643u, "ERROR_INSTALL_FAILURE", "Fatal error during installation",
            "An installer reported a fatal error during installation (Windows Installer 1603 wrapped as an HRESULT).",
            "The installer's own log names the first failing action; 0x80070643 alone is only the final wrapper."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> SupplementalCodesWindowsNetworkUpdate = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x80072EFDu] = CreateHResultCodeInfo(0x80072EFDu, "ERROR_INTERNET_CANNOT_CONNECT", "Cannot connect to the server",
            "A connection to the server could not be established.",
            "Check network connectivity, proxy settings, firewall or security software, and whether the server is reachable from this machine."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> SupplementalCodesDotNetIo = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x80131509u] = CreateHResultCodeInfo(0x80131509u, "COR_E_INVALIDOPERATION", ".NET invalid operation",
            "A .NET method call was not valid for the object's current state (InvalidOperationException).",
            "This is an app-level exception. The exception message and stack trace in the .NET Runtime event name the operation."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> WindowsUpdateCodesAgent = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x80240017u] = CreateWindowsUpdateCodeInfo(0x80240017u, "WU_E_NOT_APPLICABLE", "Update not applicable",
            "The update is not applicable to this computer.",
            "The update targets another edition, version, architecture, or is already superseded or installed."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> WindowsUpdateCodesProtocol = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x80244022u] = CreateWindowsUpdateCodeInfo(0x80244022u, "WU_E_PT_HTTP_STATUS_SERVICE_UNAVAIL", "Update service temporarily unavailable",
            "The update server answered with HTTP 503: the service is temporarily overloaded.",
            "Usually a temporary server or proxy condition; check the configured update source (WSUS or Microsoft) and any proxy in between."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> WindowsUpdateCodesDownloadDatastore = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x80246007u] = CreateWindowsUpdateCodeInfo(0x80246007u, "WU_E_DM_NOTDOWNLOADED", "Update not downloaded",
            "The update has not been downloaded.",
            "Check the download path: BITS and Delivery Optimization services, free space, proxy, and the SoftwareDistribution folder."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> WindowsUpdateCodesSetup = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0xC1900101u] = CreateModernSetupCode("0xC1900101", "Rollback (driver)", "a generic rollback code that usually indicates an incompatible driver."),
    };

    private static DiagnosticCodeInfo CreateNativeStatusCodeInfo(uint code, string symbol, string title, string plainMeaning, string rootCauseHint)
    {
        return new DiagnosticCodeInfo(
            "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            title,
            "Windows reported NTSTATUS " + symbol + ". " + plainMeaning,
            rootCauseHint,
            [
                "the process, driver, service, or device that returned the status",
                "System and Application events at the same timestamp",
                "recent driver, security software, storage, or Windows changes"
            ],
            [
                "Identify which component returned the status and what it was doing.",
                "Check the object, file, account, or device named near the status.",
                "Compare the timestamp with Timeline, Event logs, Device Manager, and Storage."
            ]);
    }

    private static DiagnosticCodeInfo CreateWindowsUpdateCodeInfo(uint code, string symbol, string title, string plainMeaning, string rootCauseHint)
    {
        return new DiagnosticCodeInfo(
            "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            title,
            "Windows Update reported " + symbol + ". " + plainMeaning,
            rootCauseHint,
            [
                "WindowsUpdateClient events and the update history entry for the same update",
                "BITS, Delivery Optimization, and Windows Update service state",
                "proxy, WSUS, policy, free space, and pending restart state"
            ],
            [
                "Check the update history for the same KB and timestamp.",
                "Confirm the Windows Update, BITS, and Delivery Optimization services can start.",
                "Restart once if an update is pending, then retry the update."
            ]);
    }
}
