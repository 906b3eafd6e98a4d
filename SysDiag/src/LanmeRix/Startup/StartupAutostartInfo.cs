using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace LanmeRix.Startup;

public class StartupAutostartInfo
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string StartupApprovedPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";

    private const string ScheduledTaskQuery =
        "$tasks = @(Get-ScheduledTask | Where-Object { @($_.Triggers | Where-Object { $_.CimClass.CimClassName -in 'MSFT_TaskLogonTrigger', 'MSFT_TaskBootTrigger' }).Count -gt 0 } | " +
        "ForEach-Object { [pscustomobject]@{ TaskPath = $_.TaskPath; TaskName = $_.TaskName; State = [string]$_.State; " +
        "Command = (@($_.Actions | Where-Object { $_.Execute } | ForEach-Object { ($_.Execute + ' ' + $_.Arguments).Trim() }) -join ' & ') } })\n" +
        "$json = ConvertTo-Json -InputObject $tasks -Compress\n" +
        "[regex]::Replace($json, '[^\\x00-\\x7F]', { param($m) '\\u{0:x4}' -f [int][char]$m.Value })";

    public DateTime CollectedAt { get; private set; } = DateTime.Now;

    public List<StartupEntryInfo> Entries { get; private set; } = [];

    public List<string> Warnings { get; private set; } = [];

    public StartupAutostartInfo()
    {
        TryCollect("Registry Run keys", ReadRunKeys);
        TryCollect("Startup folders", ReadStartupFolders);
        TryCollect("Logon and boot scheduled tasks", ReadScheduledTasks);
    }

    private void TryCollect(string section, Action collect)
    {
        try
        {
            collect();
        }
        catch (Exception exception)
        {
            Warnings.Add($"{section}: {exception.GetType().Name} - {exception.Message}");
        }
    }

    private void ReadRunKeys()
    {
        ReadRunKey(RegistryHive.CurrentUser, RegistryView.Default, @"HKCU\" + RunKeyPath, "Run");
        ReadRunKey(RegistryHive.LocalMachine, RegistryView.Registry64, @"HKLM\" + RunKeyPath, "Run");
        ReadRunKey(RegistryHive.LocalMachine, RegistryView.Registry32, @"HKLM 32-bit\" + RunKeyPath, "Run32");
    }

    private void ReadRunKey(RegistryHive hive, RegistryView view, string location, string bucket)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, view);
        using var runKey = baseKey.OpenSubKey(RunKeyPath);
        if (runKey is null)
        {
            return;
        }

        foreach (var valueName in runKey.GetValueNames())
        {
            Entries.Add(new StartupEntryInfo(
                "Registry",
                valueName.Length == 0 ? "(Default)" : valueName,
                location,
                runKey.GetValue(valueName)?.ToString() ?? "",
                IsApproved(hive, bucket, valueName)));
        }
    }

    private void ReadStartupFolders()
    {
        ReadStartupFolder(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Current user startup folder", RegistryHive.CurrentUser);
        ReadStartupFolder(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), "All users startup folder", RegistryHive.LocalMachine);
    }

    private void ReadStartupFolder(string folder, string location, RegistryHive hive)
    {
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
        {
            return;
        }

        foreach (var path in Directory.EnumerateFiles(folder))
        {
            var fileName = Path.GetFileName(path);
            if (fileName.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            Entries.Add(new StartupEntryInfo("Folder", Path.GetFileNameWithoutExtension(path), location, path, IsApproved(hive, "StartupFolder", fileName)));
        }
    }

    private void ReadScheduledTasks()
    {
        var result = StartupEntryController.RunPowerShell(ScheduledTaskQuery);
        if (result.ExitCode != 0)
        {
            throw new InvalidOperationException(string.IsNullOrWhiteSpace(result.Error) ? "Scheduled task query failed." : result.Error.Trim());
        }

        using var document = JsonDocument.Parse(result.Output);
        foreach (var task in document.RootElement.EnumerateArray())
        {
            Entries.Add(new StartupEntryInfo(
                "Task",
                task.GetProperty("TaskName").GetString() ?? "",
                task.GetProperty("TaskPath").GetString() ?? "\\",
                task.GetProperty("Command").GetString() ?? "",
                !string.Equals(task.GetProperty("State").GetString(), "Disabled", StringComparison.OrdinalIgnoreCase)));
        }
    }

    private static bool IsApproved(RegistryHive hive, string bucket, string valueName)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        using var approvedKey = baseKey.OpenSubKey(StartupApprovedPath + bucket);
        return approvedKey?.GetValue(valueName) is not byte[] { Length: > 0 } state || (state[0] & 1) == 0;
    }
}
