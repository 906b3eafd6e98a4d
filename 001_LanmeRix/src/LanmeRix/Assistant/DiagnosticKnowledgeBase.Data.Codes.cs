using System.Globalization;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> GeneralCodes = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x80004005u] = CreateHResultCodeInfo(0x80004005u, "E_FAIL", "Unspecified failure",
            "The component returned a generic failure without a more specific reason.",
            "E_FAIL carries no cause of its own. The component, operation, and the first more specific error logged before it are the real lead."),
        [0x80070005u] = CreateHResultCodeInfo(0x80070005u, "E_ACCESSDENIED", "Access denied",
            "Windows refused the operation because the caller does not have the required permission.",
            "Compare the account that ran the operation with the permissions on the file, registry key, service, or object it touched. Security software, policy, and files locked by another owner are common causes."),
        [0x80070057u] = CreateHResultCodeInfo(0x80070057u, "E_INVALIDARG", "Invalid argument",
            "A component received a parameter it could not accept.",
            "Usually a defect or a version mismatch between the caller and the component, or damaged configuration passed in as input."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> WmiCodes = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x80041002u] = CreateWmiCodeInfo(0x80041002u, "WBEM_E_NOT_FOUND", "WMI object not found",
            "WMI could not find the class, instance, or namespace object that was asked for.",
            "The object may not exist on this edition or hardware, the provider may not be registered, or the query names the wrong class or key."),
        [0x80041003u] = CreateWmiCodeInfo(0x80041003u, "WBEM_E_ACCESS_DENIED", "WMI access denied",
            "The caller is not allowed to perform the WMI operation.",
            "Compare the calling account with the namespace security and DCOM permissions; many classes need an elevated process."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> TaskSchedulerCodes = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x00041301u] = CreateTaskSchedulerCodeInfo(0x00041301u, "SCHED_S_TASK_RUNNING", "Task is currently running",
            "The task is running right now, so this is a status rather than a failure."),
        [0x00041303u] = CreateTaskSchedulerCodeInfo(0x00041303u, "SCHED_S_TASK_HAS_NOT_RUN", "Task has not yet run",
            "The task is registered but has not run yet, so there is no last result to show."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> Direct3D9Codes = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0x88760868u] = CreateDirect3D9CodeInfo(0x88760868u, "D3DERR_DEVICELOST", "Direct3D device lost",
            "The Direct3D 9 device was lost, for example after a mode change, a full-screen switch, or a display driver reset."),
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
