/*
 * Turns a startup entry on or off according to its category. Registry Run entries and
 * startup-folder items are flagged in the Explorer StartupApproved registry keys. Scheduled tasks
 * are switched with the ScheduledTasks cmdlets in a hidden powershell.exe. SetEnabled checks
 * CanSetEnabled, hands the entry to one category handler, and returns that handler's
 * StartupEntryControlResult. Registry errors, process start failures and timeouts are not caught
 * here, so they reach the caller as exceptions.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace LanmeRix.Startup;

public static class StartupEntryController
{
    /// <summary>
    /// Written into the first byte of the StartupApproved binary value. The other bytes of an
    /// existing value are kept, except the second, which is cleared.
    /// </summary>
    private const byte StartupApprovedEnabled = 0x02;
    private const byte StartupApprovedDisabled = 0x03;

    /// <summary>
    /// Category must equal one of these three strings exactly, case included. Any other category
    /// gets the redirect message in SetEnabled instead of a change.
    /// </summary>
    public static bool CanSetEnabled(StartupEntryInfo entry) =>
        entry.Category is "Registry" or "Folder" or "Task";

    public static StartupEntryControlResult SetEnabled(StartupEntryInfo entry, bool enabled) =>
        CanSetEnabled(entry)
            ? entry.Category switch
            {
                "Registry" => SetRegistryStartupApproved(entry, enabled),
                "Folder" => SetFolderStartupApproved(entry, enabled),
                "Task" => SetScheduledTaskEnabled(entry, enabled),
                _ => new StartupEntryControlResult(false, enabled ? "Enable" : "Disable", entry.Name, "Unsupported startup entry category.")
            }
            : new StartupEntryControlResult(
                false,
                enabled ? "Enable" : "Disable",
                entry.Name,
                "This startup source is controlled by another page. Use the Services page for service startup type.");

    private static StartupEntryControlResult SetRegistryStartupApproved(StartupEntryInfo entry, bool enabled)
    {
        if (!TryMapRegistryEntry(entry, out var hive, out var bucket, out var valueName, out var error))
        {
            return new StartupEntryControlResult(false, enabled ? "Enable" : "Disable", entry.Name, error);
        }

        SetStartupApprovedValue(hive, bucket, valueName, enabled);
        return new StartupEntryControlResult(
            true,
            enabled ? "Enabled startup entry" : "Disabled startup entry",
            entry.Name,
            $"{entry.Location}\\{entry.Name} was marked {(enabled ? "enabled" : "disabled")} in Windows StartupApproved state.");
    }

    private static StartupEntryControlResult SetFolderStartupApproved(StartupEntryInfo entry, bool enabled)
    {
        // The StartupFolder value is keyed by file name alone. For example, a Command ending in
        // \Startup\App.lnk gives App.lnk, so two items with the same file name in one hive share a
        // single approval value. A Command ending in a separator yields an empty name and fails
        // the check below.
        var fileName = Path.GetFileName(entry.Command);
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return new StartupEntryControlResult(false, enabled ? "Enable" : "Disable", entry.Name, "The startup folder file name could not be identified.");
        }

        // Only a Location that begins with "All users" goes to HKLM; every other folder entry is
        // treated as per-user.
        var hive = entry.Location.StartsWith("All users", StringComparison.OrdinalIgnoreCase)
            ? RegistryHive.LocalMachine
            : RegistryHive.CurrentUser;
        SetStartupApprovedValue(hive, "StartupFolder", fileName, enabled);
        return new StartupEntryControlResult(
            true,
            enabled ? "Enabled startup folder item" : "Disabled startup folder item",
            fileName,
            $"{entry.Location}\\{fileName} was marked {(enabled ? "enabled" : "disabled")} in Windows StartupApproved state.");
    }

    private static StartupEntryControlResult SetScheduledTaskEnabled(StartupEntryInfo entry, bool enabled)
    {
        // An empty Location means the root task folder. The reported target below is taskPath
        // followed directly by the name, e.g. \ and Foo give \Foo.
        var taskPath = string.IsNullOrWhiteSpace(entry.Location) ? "\\" : entry.Location;
        var action = enabled ? "Enable-ScheduledTask" : "Disable-ScheduledTask";
        // Both values go in as single-quoted PowerShell literals. -ErrorAction Stop makes a cmdlet
        // error terminating, so it shows in the exit code and standard error checked next.
        var command = $"{action} -TaskPath {QuotePowerShellString(taskPath)} -TaskName {QuotePowerShellString(entry.Name)} -ErrorAction Stop | Out-Null";
        var result = RunPowerShell(command);
        if (result.ExitCode != 0)
        {
            return new StartupEntryControlResult(false, enabled ? "Enable" : "Disable", entry.Name, string.IsNullOrWhiteSpace(result.Error) ? "Scheduled task command failed." : result.Error.Trim());
        }

        return new StartupEntryControlResult(
            true,
            enabled ? "Enabled scheduled task" : "Disabled scheduled task",
            $"{taskPath}{entry.Name}",
            "Scheduled task state was changed through the ScheduledTasks PowerShell module.");
    }

    private static bool TryMapRegistryEntry(
        StartupEntryInfo entry,
        out RegistryHive hive,
        out string bucket,
        out string valueName,
        out string error)
    {
        hive = RegistryHive.CurrentUser;
        bucket = "";
        // "(Default)" stands for the key's unnamed default value, which the registry API addresses
        // with an empty name.
        valueName = entry.Name == "(Default)" ? "" : entry.Name;
        error = "";
        if (entry.Location.StartsWith("HKCU", StringComparison.OrdinalIgnoreCase))
        {
            hive = RegistryHive.CurrentUser;
        }
        else if (entry.Location.StartsWith("HKLM", StringComparison.OrdinalIgnoreCase))
        {
            hive = RegistryHive.LocalMachine;
        }
        else
        {
            error = $"The registry hive could not be mapped from {entry.Location}.";
            return false;
        }

        // A Location mentioning 32-bit, in any case, selects the Run32 bucket. For example, a
        // Location starting with HKLM and containing 32-bit writes under HKLM
        // StartupApproved\Run32.
        bucket = entry.Location.Contains("32-bit", StringComparison.OrdinalIgnoreCase) ? "Run32" : "Run";
        return true;
    }

    private static void SetStartupApprovedValue(RegistryHive hive, string bucket, string valueName, bool enabled)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        // CreateSubKey opens the key writable, or creates it if it is absent. RegistryView.Default
        // follows the bitness of the process. Writing under HKLM needs elevation, and access
        // errors propagate to the caller.
        using var approvedKey = baseKey.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\" + bucket, true)
            ?? throw new InvalidOperationException("Unable to update the Windows startup approval state.");

        // A missing or non-binary value becomes 12 zero bytes, and a shorter array is zero-padded
        // to 12, so indexes 0 and 1 always exist. A longer array keeps its length.
        var current = approvedKey.GetValue(valueName) as byte[] ?? new byte[12];
        if (current.Length < 12)
        {
            Array.Resize(ref current, 12);
        }

        current[0] = enabled ? StartupApprovedEnabled : StartupApprovedDisabled;
        current[1] = 0;
        approvedKey.SetValue(valueName, current, RegistryValueKind.Binary);
    }

    internal static CommandResult RunPowerShell(string command)
    {
        // -EncodedCommand expects Base64 of UTF-16LE text, which Encoding.Unicode produces, so the
        // command needs no quoting on the process command line.
        var encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(command));
        var startInfo = new ProcessStartInfo
        {
            FileName = "powershell.exe",
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        startInfo.ArgumentList.Add("-NoProfile");
        startInfo.ArgumentList.Add("-ExecutionPolicy");
        startInfo.ArgumentList.Add("Bypass");
        startInfo.ArgumentList.Add("-EncodedCommand");
        startInfo.ArgumentList.Add(encoded);

        using var process = Process.Start(startInfo) ?? throw new InvalidOperationException("Unable to start powershell.exe.");
        var output = process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        // If the process has not exited within 30,000 ms, its whole process tree is killed and a
        // TimeoutException is thrown instead of returning a result.
        if (!process.WaitForExit(30_000))
        {
            try
            {
                process.Kill(entireProcessTree: true);
            }
            catch
            {
                // The process may exit between the timeout and cleanup.
            }
            throw new TimeoutException("Scheduled task startup action timed out.");
        }

        return new CommandResult(process.ExitCode, output, error);
    }

    /// <summary>
    /// Doubles any embedded single quote, e.g. it's becomes 'it''s'. PowerShell reads a
    /// single-quoted string literally, with no variable expansion.
    /// </summary>
    private static string QuotePowerShellString(string value) => "'" + value.Replace("'", "''", StringComparison.Ordinal) + "'";

    internal sealed record CommandResult(int ExitCode, string Output, string Error);
}
