/*
 * Wraps device and driver operations of the Windows PnP utility. Each public method builds that
 * tool's argument list and hands it to PnpUtilRunner.RunAsync. The runner's success flag, exit
 * code, output, error text and command are then copied into a PnpDeviceActionResult. Instance IDs,
 * paths and INF names are passed through without any checks.
 */
using System.Threading.Tasks;

namespace Hardware;

public class PnpDeviceActions
{
    public Task<PnpDeviceActionResult> Enable(string instanceId) =>
        RunPnPUtil("/enable-device", instanceId);

    public Task<PnpDeviceActionResult> Disable(string instanceId) =>
        RunPnPUtil("/disable-device", instanceId);

    public Task<PnpDeviceActionResult> Restart(string instanceId) =>
        RunPnPUtil("/restart-device", instanceId);

    public Task<PnpDeviceActionResult> Remove(string instanceId) =>
        RunPnPUtil("/remove-device", instanceId);

    public Task<PnpDeviceActionResult> InstallDriver(string infPath) =>
        RunPnPUtil("/add-driver", infPath, "/install");

    /// <summary>
    /// Combines the folder with "*.inf" as a search pattern, and "/subdirs" makes the tool search
    /// subfolders as well.
    /// </summary>
    public Task<PnpDeviceActionResult> InstallDriversFromFolder(string folderPath)
    {
        string searchPattern = System.IO.Path.Combine(folderPath, "*.inf");
        return RunPnPUtil("/add-driver", searchPattern, "/subdirs", "/install");
    }

    public Task<PnpDeviceActionResult> ExportDriver(string infName, string targetFolder) =>
        RunPnPUtil("/export-driver", infName, targetFolder);

    public Task<PnpDeviceActionResult> DeleteDriver(string infName) =>
        RunPnPUtil("/delete-driver", infName, "/uninstall");

    /// <summary>
    /// A null or blank id scans the whole system. Otherwise "/instanceid" limits the scan to that
    /// one device.
    /// </summary>
    public Task<PnpDeviceActionResult> ScanForHardwareChanges(string? instanceId = null) =>
        string.IsNullOrWhiteSpace(instanceId)
            ? RunPnPUtil("/scan-devices")
            : RunPnPUtil("/scan-devices", "/instanceid", instanceId);

    /// <summary>
    /// The params array is passed to the runner in order, so each switch stays next to the value it
    /// belongs to.
    /// </summary>
    private static async Task<PnpDeviceActionResult> RunPnPUtil(params string[] arguments)
    {
        PnpUtilResult result = await PnpUtilRunner.RunAsync(arguments);
        return new PnpDeviceActionResult(
            result.Success,
            result.ExitCode,
            result.Output,
            result.Error,
            result.Command);
    }
}
