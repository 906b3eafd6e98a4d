using System.Globalization;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> GeneralCodes = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x80004001u] = CreateHResultCodeInfo(0x80004001u, "E_NOTIMPL", "Not implemented",
            "The component does not implement the requested function.",
            "The caller asked for a feature the installed component does not provide; a version mismatch between caller and component is the usual cause."),
        [0x80004002u] = CreateHResultCodeInfo(0x80004002u, "E_NOINTERFACE", "Interface not supported",
            "The object does not support the requested interface.",
            "A COM or Windows Runtime component is missing, not registered, or a different version than the caller expects."),
        [0x80004003u] = CreateHResultCodeInfo(0x80004003u, "E_POINTER", "Invalid pointer",
            "A component received a pointer that was not valid.",
            "This is usually a defect in the caller; in .NET it is also the HRESULT of NullReferenceException."),
        [0x80004004u] = CreateHResultCodeInfo(0x80004004u, "E_ABORT", "Operation aborted",
            "The operation was aborted.",
            "Something cancelled the operation: the user, a timeout, a shutdown, or the calling program."),
        [0x80004005u] = CreateHResultCodeInfo(0x80004005u, "E_FAIL", "Unspecified failure",
            "The component returned a generic failure without a more specific reason.",
            "E_FAIL carries no cause of its own. The component, operation, and the first more specific error logged before it are the real lead."),
        [0x8000FFFFu] = CreateHResultCodeInfo(0x8000FFFFu, "E_UNEXPECTED", "Catastrophic failure",
            "The component hit an unexpected state and failed.",
            "E_UNEXPECTED carries no cause of its own; the component that returned it and its own log are the lead."),
        [0x8000000Bu] = CreateHResultCodeInfo(0x8000000Bu, "E_BOUNDS", "Value out of bounds",
            "A value was outside the allowed range.",
            "Usually a defect or unexpected input in the calling app."),
        [0x80070002u] = CreateHResultCodeInfo(0x80070002u, "ERROR_FILE_NOT_FOUND", "File not found",
            "Windows could not find the file that was asked for.",
            "A missing, moved, renamed, or quarantined file; the path named near the code is the lead."),
        [0x80070003u] = CreateHResultCodeInfo(0x80070003u, "ERROR_PATH_NOT_FOUND", "Path not found",
            "Windows could not find the folder path that was asked for.",
            "A missing drive, folder, or mapped network path; compare the path with what exists on this machine."),
        [0x80070005u] = CreateHResultCodeInfo(0x80070005u, "E_ACCESSDENIED", "Access denied",
            "Windows refused the operation because the caller does not have the required permission.",
            "Compare the account that ran the operation with the permissions on the file, registry key, service, or object it touched. Security software, policy, and files locked by another owner are common causes."),
        [0x80070006u] = CreateHResultCodeInfo(0x80070006u, "E_HANDLE", "Invalid handle",
            "A component used a handle that was not valid.",
            "Usually a defect in the caller, or an object that was closed while still in use."),
        [0x8007000Eu] = CreateHResultCodeInfo(0x8007000Eu, "E_OUTOFMEMORY", "Out of memory",
            "There was not enough memory or resources to complete the operation.",
            "Check overall memory use, commit limit, and the page file; a single process using a lot of memory is a common cause."),
        [0x80070032u] = CreateHResultCodeInfo(0x80070032u, "ERROR_NOT_SUPPORTED", "Request not supported",
            "The request is not supported on this system or path.",
            "The feature, device, or protocol does not support the operation; compare the edition, version, and configuration of the component involved."),
        [0x80070057u] = CreateHResultCodeInfo(0x80070057u, "E_INVALIDARG", "Invalid argument",
            "A component received a parameter it could not accept.",
            "Usually a defect or a version mismatch between the caller and the component, or damaged configuration passed in as input."),
        [0x80070070u] = CreateHResultCodeInfo(0x80070070u, "ERROR_DISK_FULL", "Disk full",
            "There is not enough space on the disk.",
            "Check free space on the drive the operation wrote to, including the system drive and temporary folders."),
        [0x8007007Eu] = CreateHResultCodeInfo(0x8007007Eu, "ERROR_MOD_NOT_FOUND", "Module not found",
            "The specified module (DLL) could not be found.",
            "A DLL the program or one of its dependencies needs is missing; a missing runtime or partial install is the usual cause."),
        [0x8007007Fu] = CreateHResultCodeInfo(0x8007007Fu, "ERROR_PROC_NOT_FOUND", "Procedure not found",
            "The specified procedure could not be found in a DLL.",
            "A DLL is a different version than the caller expects; a partial update or an older copy in the search path is the usual cause."),
        [0x800700B7u] = CreateHResultCodeInfo(0x800700B7u, "ERROR_ALREADY_EXISTS", "Already exists",
            "Cannot create a file when that file already exists.",
            "Something already created the object; a previous attempt that did not clean up is a common cause."),
        [0x800700C1u] = CreateHResultCodeInfo(0x800700C1u, "ERROR_BAD_EXE_FORMAT", "Not a valid application",
            "The file is not a valid Windows application for this system.",
            "A 32/64-bit or ARM/x64 mismatch, or a damaged executable or DLL."),
        [0x80070422u] = CreateHResultCodeInfo(0x80070422u, "ERROR_SERVICE_DISABLED", "Service disabled",
            "The service cannot be started because it is disabled.",
            "A required service was disabled by a user, a tool, or policy; check its startup type."),
        [0x80070426u] = CreateHResultCodeInfo(0x80070426u, "ERROR_SERVICE_NOT_ACTIVE", "Service not started",
            "The service has not been started.",
            "A required service is stopped; check why it did not start in the System log."),
        [0x8007045Du] = CreateHResultCodeInfo(0x8007045Du, "ERROR_IO_DEVICE", "I/O device error",
            "The request could not be performed because of an I/O device error.",
            "Check the device, disk, cable, or USB connection named near the code and its events."),
        [0x80070490u] = CreateHResultCodeInfo(0x80070490u, "ERROR_NOT_FOUND", "Element not found",
            "The element was not found.",
            "A setting, component, or object the operation expected is missing; the operation named near the code tells which."),
        [0x800704C7u] = CreateHResultCodeInfo(0x800704C7u, "ERROR_CANCELLED", "Operation cancelled",
            "The operation was canceled by the user or a component.",
            "Something cancelled the operation; compare with user actions, shutdown, or timeouts at the same time."),
        [0x80070570u] = CreateHResultCodeInfo(0x80070570u, "ERROR_FILE_CORRUPT", "File or directory corrupt",
            "The file or directory is corrupted and unreadable.",
            "Check disk health and run a file system check on the volume that holds the file."),
        [0x800705B4u] = CreateHResultCodeInfo(0x800705B4u, "ERROR_TIMEOUT", "Timeout",
            "This operation returned because the timeout period expired.",
            "The other side (service, server, device, or disk) was too slow or not responding; check it at the same time."),
        [0x80070BC2u] = CreateHResultCodeInfo(0x80070BC2u, "ERROR_SUCCESS_REBOOT_REQUIRED", "Restart required",
            "The requested operation is successful. Changes will not be effective until the system is rebooted.",
            "This is a success code that needs a restart; it is only a problem if the restart never happens."),
        [0x80070BC9u] = CreateHResultCodeInfo(0x80070BC9u, "ERROR_FAIL_REBOOT_REQUIRED", "Restart required before retrying",
            "The requested operation failed. A system reboot is required to roll back changes made.",
            "A previous installation left changes that need a restart; restart before retrying."),
        [0x800706BAu] = CreateHResultCodeInfo(0x800706BAu, "RPC_S_SERVER_UNAVAILABLE", "RPC server unavailable",
            "The RPC server is unavailable.",
            "The target service or computer could not be reached: a stopped service, firewall, name resolution, or network problem."),
        [0x800706BEu] = CreateHResultCodeInfo(0x800706BEu, "RPC_S_CALL_FAILED", "Remote procedure call failed",
            "The remote procedure call failed.",
            "The service at the other end failed or stopped during the call; check it for crashes at the same time."),
        [0x80040154u] = CreateHResultCodeInfo(0x80040154u, "REGDB_E_CLASSNOTREG", "Class not registered",
            "The COM class is not registered on this system.",
            "The component the program needs is not installed or not registered for this architecture (32-bit vs 64-bit)."),
        [0x80073D02u] = CreateHResultCodeInfo(0x80073D02u, "ERROR_PACKAGES_IN_USE", "App package resources in use",
            "The package could not be installed because resources it modifies are currently in use.",
            "The app or one of its processes is still running; close it (or sign out) and retry the update."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> WmiCodes = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x80041001u] = CreateWmiCodeInfo(0x80041001u, "WBEM_E_FAILED", "WMI call failed",
            "WMI reported an unspecified failure.",
            "The provider or WMI service failed without a specific reason; WMI-Activity events name the provider and client."),
        [0x80041002u] = CreateWmiCodeInfo(0x80041002u, "WBEM_E_NOT_FOUND", "WMI object not found",
            "WMI could not find the class, instance, or namespace object that was asked for.",
            "The object may not exist on this edition or hardware, the provider may not be registered, or the query names the wrong class or key."),
        [0x80041003u] = CreateWmiCodeInfo(0x80041003u, "WBEM_E_ACCESS_DENIED", "WMI access denied",
            "The caller is not allowed to perform the WMI operation.",
            "Compare the calling account with the namespace security and DCOM permissions; many classes need an elevated process."),
        [0x80041004u] = CreateWmiCodeInfo(0x80041004u, "WBEM_E_PROVIDER_FAILURE", "WMI provider failure",
            "A WMI provider failed in a way other than those covered by the other WMI errors.",
            "The provider that serves the class failed; the provider host (WmiPrvSE) and the provider's owner are the lead."),
        [0x8004100Cu] = CreateWmiCodeInfo(0x8004100Cu, "WBEM_E_NOT_SUPPORTED", "WMI operation not supported",
            "The feature or operation is not supported by the provider.",
            "The class or provider does not support this call on this system."),
        [0x8004100Eu] = CreateWmiCodeInfo(0x8004100Eu, "WBEM_E_INVALID_NAMESPACE", "WMI namespace not found",
            "The namespace does not exist on this machine.",
            "The component that registers the namespace is not installed, or the repository lost its registration."),
        [0x80041010u] = CreateWmiCodeInfo(0x80041010u, "WBEM_E_INVALID_CLASS", "WMI class not found",
            "The class does not exist in this namespace.",
            "The component that owns the class is missing, or the class was not registered after an install or update."),
        [0x80041013u] = CreateWmiCodeInfo(0x80041013u, "WBEM_E_PROVIDER_LOAD_FAILURE", "WMI provider could not load",
            "WMI could not load the provider that serves the request.",
            "The provider DLL is missing, damaged, or its registration is wrong; repair the component that owns it."),
        [0x80041017u] = CreateWmiCodeInfo(0x80041017u, "WBEM_E_INVALID_QUERY", "Invalid WMI query",
            "The query was not syntactically valid.",
            "The query text is wrong for this class; compare it with the class definition."),
        [0x80041032u] = CreateWmiCodeInfo(0x80041032u, "WBEM_E_CALL_CANCELLED", "WMI call cancelled",
            "The WMI call was cancelled.",
            "The client or a timeout cancelled the call; a slow provider is a common cause."),
        [0x80041033u] = CreateWmiCodeInfo(0x80041033u, "WBEM_E_SHUTTING_DOWN", "WMI shutting down",
            "The WMI service was shutting down when the call arrived.",
            "The call happened during service stop or system shutdown."),
        [0x8004106Cu] = CreateWmiCodeInfo(0x8004106Cu, "WBEM_E_QUOTA_VIOLATION", "WMI quota exceeded",
            "A WMI provider host or the service exceeded its memory or handle quota.",
            "A client making too many or too large queries, or a leaking provider; WMI-Activity events name the client process."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> TaskSchedulerCodes = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x00041300u] = CreateTaskSchedulerCodeInfo(0x00041300u, "SCHED_S_TASK_READY", "Task is ready to run",
            "The task is ready to run at its next scheduled time."),
        [0x00041301u] = CreateTaskSchedulerCodeInfo(0x00041301u, "SCHED_S_TASK_RUNNING", "Task is currently running",
            "The task is running right now, so this is a status rather than a failure."),
        [0x00041302u] = CreateTaskSchedulerCodeInfo(0x00041302u, "SCHED_S_TASK_DISABLED", "Task is disabled",
            "The task will not run at the scheduled times because it has been disabled."),
        [0x00041303u] = CreateTaskSchedulerCodeInfo(0x00041303u, "SCHED_S_TASK_HAS_NOT_RUN", "Task has not yet run",
            "The task is registered but has not run yet, so there is no last result to show."),
        [0x00041304u] = CreateTaskSchedulerCodeInfo(0x00041304u, "SCHED_S_TASK_NO_MORE_RUNS", "No more runs scheduled",
            "There are no more runs scheduled for this task."),
        [0x00041306u] = CreateTaskSchedulerCodeInfo(0x00041306u, "SCHED_S_TASK_TERMINATED", "Task was terminated",
            "The last run of the task was terminated by the user or by a time limit."),
        [0x00041307u] = CreateTaskSchedulerCodeInfo(0x00041307u, "SCHED_S_TASK_NO_VALID_TRIGGERS", "Task has no valid triggers",
            "Either the task has no triggers or the existing triggers are disabled or not set."),
        [0x8004130Fu] = CreateTaskSchedulerCodeInfo(0x8004130Fu, "SCHED_E_ACCOUNT_INFORMATION_NOT_SET", "Task account information not set",
            "No account information could be found in the Task Scheduler security database for the task."),
        [0x80041315u] = CreateTaskSchedulerCodeInfo(0x80041315u, "SCHED_E_SERVICE_NOT_RUNNING", "Task Scheduler service not running",
            "The Task Scheduler service is not running."),
        [6200u] = CreateTaskSchedulerCodeInfo(6200u, "SCHED_E_SERVICE_NOT_LOCALSYSTEM", "Task Scheduler service not running as LocalSystem",
            "The Task Scheduler service must be configured to run in the System account to function properly."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> Direct3D9Codes = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x88760868u] = CreateDirect3D9CodeInfo(0x88760868u, "D3DERR_DEVICELOST", "Direct3D device lost",
            "The Direct3D 9 device was lost, for example after a mode change, a full-screen switch, or a display driver reset."),
        [0x88760869u] = CreateDirect3D9CodeInfo(0x88760869u, "D3DERR_DEVICENOTRESET", "Direct3D device not reset",
            "The device was lost and can be reset, but the app has not reset it yet."),
        [0x8876086Au] = CreateDirect3D9CodeInfo(0x8876086Au, "D3DERR_NOTAVAILABLE", "Direct3D feature not available",
            "The requested device type or feature is not available on this adapter."),
        [0x8876086Cu] = CreateDirect3D9CodeInfo(0x8876086Cu, "D3DERR_INVALIDCALL", "Invalid Direct3D call",
            "The method call was invalid, for example a parameter had an invalid value."),
        [0x8876017Cu] = CreateDirect3D9CodeInfo(0x8876017Cu, "D3DERR_OUTOFVIDEOMEMORY", "Out of video memory",
            "Direct3D does not have enough display memory to perform the operation."),
        [0x88760827u] = CreateDirect3D9CodeInfo(0x88760827u, "D3DERR_DRIVERINTERNALERROR", "Graphics driver internal error",
            "The graphics driver reported an internal error."),
        [0x88760870u] = CreateDirect3D9CodeInfo(0x88760870u, "D3DERR_DEVICEREMOVED", "Graphics device removed",
            "The hardware adapter has been removed or reset."),
        [0x88760874u] = CreateDirect3D9CodeInfo(0x88760874u, "D3DERR_DEVICEHUNG", "Direct3D device hung",
            "The graphics device stopped responding and had to be reset."),
    };

    private static DiagnosticCodeInfo CreateHResultCodeInfo(uint code, string symbol, string title, string plainMeaning, string rootCauseHint)
    {
        return new DiagnosticCodeInfo(
            "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            title,
            plainMeaning + " Official name: " + symbol + ".",
            rootCauseHint,
            [
                "the app, service, or component that reported the code",
                "the file, registry key, device, server, or account named near the code",
                "nearby Application, System, and component events at the same timestamp"
            ],
            [
                "Identify which component and operation returned the code.",
                "Check the object or account named near the code.",
                "Compare the timestamp with Timeline, Event logs, and recent changes before repairing anything."
            ]);
    }

    private static DiagnosticCodeInfo CreateWmiCodeInfo(uint code, string symbol, string title, string plainMeaning, string rootCauseHint)
    {
        return new DiagnosticCodeInfo(
            "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            title,
            plainMeaning + " Official name: " + symbol + ".",
            rootCauseHint,
            [
                "WMI-Activity events around the same timestamp",
                "namespace, class, provider, method, or query text",
                "client process or service that made the WMI call"
            ],
            [
                "Check WMI-Activity for the provider and client process.",
                "Confirm the namespace, class, or method exists on this machine.",
                "Repair the provider owner before broad WMI repository repair."
            ]);
    }

    private static DiagnosticCodeInfo CreateTaskSchedulerCodeInfo(uint code, string symbol, string title, string plainMeaning)
    {
        return new DiagnosticCodeInfo(
            "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            title,
            "Task Scheduler reported " + symbol + ". " + plainMeaning,
            "This is a Task Scheduler result. The task name, its action, the account it runs as, and the TaskScheduler Operational events decide whether it is a real failure.",
            [
                "TaskScheduler Operational events for the same task",
                "the task action, arguments, working folder, and run-as account",
                "task triggers, conditions, and the last run time"
            ],
            [
                "Open the task in Task Scheduler and compare the last run result and history.",
                "Check that the action path and run-as account are still valid.",
                "Run the task manually once and watch the history for the next result."
            ]);
    }

    private static DiagnosticCodeInfo CreateDirect3D9CodeInfo(uint code, string symbol, string title, string plainMeaning)
    {
        return new DiagnosticCodeInfo(
            "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
            title,
            plainMeaning + " Official name: " + symbol + ".",
            "This is a Direct3D result returned to the app. The graphics driver, display changes, GPU resets, and the app's own graphics settings are the leads to compare.",
            [
                "Display or DxgKrnl driver reset events at the same time",
                "graphics driver version and recent driver updates",
                "full-screen switches, resolution changes, sleep/resume, or remote desktop sessions"
            ],
            [
                "Check for display driver resets near the same timestamp.",
                "Update or reinstall the graphics driver if resets repeat.",
                "Lower the app's graphics settings or disable overlays to see if the error stops."
            ]);
    }
}
