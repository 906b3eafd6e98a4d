using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;

namespace LanmeRix.Repair;

public class RepairReadinessInfo
{
    private const string ServicingRebootPendingPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending";
    private const string SystemRestorePath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore";
    private const string SystemRestorePolicyPath = @"SOFTWARE\Policies\Microsoft\Windows NT\SystemRestore";

    public bool IsAdministrator { get; private set; }
    public bool DismAvailable { get; private set; }
    public DateTime? DismLogUpdatedAt { get; private set; }
    public bool ServicingRebootPending { get; private set; }
    public DateTime? CbsLogUpdatedAt { get; private set; }
    public bool? RestorePointsEnabled { get; private set; }
    public List<string> Warnings { get; private set; } = [];

    public RepairReadinessInfo()
    {
        TryCollect("Administrator state", () => IsAdministrator = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator));
        TryCollect("DISM", ReadDism);
        TryCollect("Component servicing", ReadComponentServicing);
        TryCollect("System Restore", () => RestorePointsEnabled = ReadRestorePointsEnabled());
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

    private void ReadDism()
    {
        var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        DismAvailable = File.Exists(Path.Combine(windows, "System32", "dism.exe"));
        DismLogUpdatedAt = ReadLastWrite(Path.Combine(windows, "Logs", "DISM", "dism.log"));
    }

    private void ReadComponentServicing()
    {
        CbsLogUpdatedAt = ReadLastWrite(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Logs", "CBS", "CBS.log"));
        using var rebootPending = Registry.LocalMachine.OpenSubKey(ServicingRebootPendingPath);
        ServicingRebootPending = rebootPending is not null;
    }

    private static bool? ReadRestorePointsEnabled()
    {
        using var policy = Registry.LocalMachine.OpenSubKey(SystemRestorePolicyPath);
        if (policy?.GetValue("DisableSR") is int disabled && disabled == 1)
        {
            return false;
        }

        using var systemRestore = Registry.LocalMachine.OpenSubKey(SystemRestorePath);
        return systemRestore?.GetValue("RPSessionInterval") is int interval ? interval > 0 : null;
    }

    private static DateTime? ReadLastWrite(string path)
    {
        return File.Exists(path) ? File.GetLastWriteTime(path) : null;
    }
}
