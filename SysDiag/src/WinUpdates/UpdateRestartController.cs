/*
 * Restarts Windows or cancels a pending restart by launching shutdown.exe with fixed arguments,
 * then turns its exit code or any thrown exception into an UpdateOperationResult. RestartNow and
 * Schedule both request a restart with /r and differ only in the /t delay in seconds; Cancel sends
 * /a to abort a pending one. All three go through RunShutdown, which blocks until the process
 * exits, and every result they return is marked as requiring elevation.
 */
using System.Diagnostics;

namespace WinUpdates;

/// <summary>
/// Runs elevated shutdown commands for operator-controlled Windows Update
/// restart workflows.
/// </summary>
public class UpdateRestartController {
    public UpdateOperationResult RestartNow() {
        return RunShutdown(
            "/r /t 0 /d p:2:4 /c \"Restart requested by SysDiag after Windows Update.\"",
            "Restart scheduled.");
    }

    public UpdateOperationResult Schedule(DateTime localTime) {
        // The delay is measured against the current local clock, so a requested 10:00:00 at
        // 09:58:30 gives 90 seconds.
        var delay = localTime - DateTime.Now;
        if (delay <= TimeSpan.Zero) {
            return new UpdateOperationResult(false,
                "Choose a future restart time.",
                RequiresElevation: true);
        }
        // Guards the int cast below, since a delay above int.MaxValue seconds would overflow.
        if (delay.TotalSeconds > int.MaxValue) {
            return new UpdateOperationResult(false,
                "The restart time is too far in the future.",
                RequiresElevation: true);
        }
        // Rounds up so a fractional delay never restarts early: 89.2 seconds becomes /t 90.
        int seconds = (int)Math.Ceiling(delay.TotalSeconds);
        return RunShutdown(
            $"/r /t {seconds} /d p:2:4 " +
            "/c \"Scheduled by SysDiag after Windows Update.\"",
            $"Restart scheduled for {localTime:g}.");
    }

    public UpdateOperationResult Cancel() {
        return RunShutdown("/a", "Scheduled restart cancelled.");
    }

    static UpdateOperationResult RunShutdown(
        string arguments,
        string successMessage) {
        try {
            var start = new ProcessStartInfo("shutdown.exe", arguments) {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using var process = Process.Start(start)
                ?? throw new InvalidOperationException(
                    "Windows could not start shutdown.exe.");
            // Waits for shutdown.exe so that ExitCode can be read; a nonzero code becomes a failed
            // result with a generic message.
            process.WaitForExit();
            return new UpdateOperationResult(process.ExitCode == 0,
                process.ExitCode == 0
                    ? successMessage
                    : "Windows rejected the restart request.",
                RequiresElevation: true,
                ExitCode: process.ExitCode);
        } catch (Exception ex) {
            // Launch failures, including the null return handled above, come back as a failed
            // result carrying the exception's HResult instead of propagating.
            return new UpdateOperationResult(false, ex.Message,
                RequiresElevation: true,
                HResult: ex.HResult);
        }
    }
}
