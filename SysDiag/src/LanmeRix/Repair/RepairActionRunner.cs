using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LanmeRix.Repair;

public class RepairActionRunner
{
    private const int RebootRequiredExitCode = 3010;
    private const int RebootInitiatedExitCode = 1641;

    private static readonly string[] UpdateServices = ["wuauserv", "BITS", "CryptSvc", "WaaSMedicSvc", "UsoSvc", "TrustedInstaller"];

    public RepairActionDefinition GetAction(string actionId)
    {
        return RepairActionCatalog.All.FirstOrDefault(action => action.Id == actionId)
            ?? throw new ArgumentException($"Unknown repair action: {actionId}", nameof(actionId));
    }

    public async Task<RepairActionResult> RunAsync(string actionId, string? driverPath = null)
    {
        var action = GetAction(actionId);
        var commands = BuildCommands(actionId, driverPath);
        var restorePoint = action.CreateRestorePointBeforeRun
            ? await CreateRestorePointAsync($"SysDiag before {action.Name}")
            : RestorePointResult.NotRequired();

        var startedAt = DateTime.Now;
        var output = new StringBuilder();
        var error = new StringBuilder();
        var exitCode = 0;
        foreach (var command in commands)
        {
            var commandResult = await RunCommandAsync(command);
            output.AppendLine($"> {command.Display}");
            output.AppendLine(commandResult.Output);
            if (!string.IsNullOrWhiteSpace(commandResult.Error))
            {
                error.AppendLine(commandResult.Error);
            }

            if (exitCode == 0 || !IsSuccessExitCode(commandResult.ExitCode))
            {
                exitCode = commandResult.ExitCode;
            }
        }

        var success = IsSuccessExitCode(exitCode);
        var rebootRequired = action.RebootRecommended || exitCode is RebootRequiredExitCode or RebootInitiatedExitCode;
        var summary = success
            ? $"{action.Name} completed." + (rebootRequired ? " Restart Windows to finish the repair." : "")
            : $"{action.Name} failed with result code {exitCode}.";

        var result = new RepairActionResult(
            success,
            action.Name,
            action.Risk,
            summary,
            output.ToString().Trim(),
            error.ToString().Trim(),
            exitCode,
            rebootRequired,
            startedAt,
            DateTime.Now);
        result.AttachRestorePoint(restorePoint);
        return result;
    }

    internal static IReadOnlyList<RepairCommand> BuildCommands(string actionId, string? driverPath)
    {
        return actionId switch
        {
            "dism-checkhealth" => [new("dism.exe", "/Online /Cleanup-Image /CheckHealth")],
            "dism-scanhealth" => [new("dism.exe", "/Online /Cleanup-Image /ScanHealth")],
            "sfc-verifyonly" => [new("sfc.exe", "/verifyonly")],
            "dism-restorehealth" => [new("dism.exe", "/Online /Cleanup-Image /RestoreHealth")],
            "sfc-scannow" => [new("sfc.exe", "/scannow")],
            "update-services" => [PowerShell(
                $"$failed = 0; foreach ($name in {PowerShellList(UpdateServices)}) {{ try {{ $service = Get-Service -Name $name -ErrorAction Stop; " +
                "if ($service.StartType -eq 'Disabled') { Set-Service -Name $name -StartupType Manual -ErrorAction Stop; Write-Output \"$name re-enabled (Manual).\" }; " +
                "if ($service.Status -ne 'Running' -and $name -ne 'TrustedInstaller') { Start-Service -Name $name -ErrorAction Stop; Write-Output \"$name started.\" }; " +
                "Write-Output \"${name}: $((Get-Service -Name $name).Status)\" } catch { $failed++; Write-Error \"${name}: $($_.Exception.Message)\" } }; exit $failed")],
            "update-cache-reset" => [PowerShell(
                "$services = 'wuauserv', 'BITS', 'CryptSvc', 'msiserver'; $stamp = Get-Date -Format 'yyyyMMdd-HHmmss'; " +
                "Stop-Service -Name $services -Force -ErrorAction Continue; " +
                "try { foreach ($folder in (Join-Path $env:windir 'SoftwareDistribution'), (Join-Path $env:windir 'System32\\catroot2')) { " +
                "if (Test-Path -LiteralPath $folder) { Rename-Item -LiteralPath $folder -NewName ((Split-Path -Leaf $folder) + \".bak-$stamp\") -ErrorAction Stop; Write-Output \"Renamed $folder to backup.\" } } } " +
                "finally { Start-Service -Name $services -ErrorAction Continue; Write-Output 'Update services started again.' }")],
            "update-search" => [new("UsoClient.exe", "StartScan")],
            "driver-scan" => [new("pnputil.exe", "/scan-devices")],
            "driver-export-all" => [new("pnputil.exe", $"/export-driver * \"{RequireDriverPath(driverPath)}\"")],
            "driver-install-folder" => [new("pnputil.exe", $"/add-driver \"{RequireDriverPath(driverPath)}\\*.inf\" /subdirs /install")],
            "component-start-cleanup" => [new("dism.exe", "/Online /Cleanup-Image /StartComponentCleanup")],
            "component-resetbase" => [new("dism.exe", "/Online /Cleanup-Image /StartComponentCleanup /ResetBase")],
            "network-flush-dns" => [new("ipconfig.exe", "/flushdns")],
            "network-register-dns" => [new("ipconfig.exe", "/registerdns")],
            "network-renew-dhcp" => [new("ipconfig.exe", "/release"), new("ipconfig.exe", "/renew")],
            "network-reset-winhttp" => [new("netsh.exe", "winhttp reset proxy")],
            "network-reset-winsock" => [new("netsh.exe", "winsock reset")],
            "network-reset-tcpip" => [new("netsh.exe", "int ip reset")],
            "network-firewall-reset" or "security-firewall-reset" => [new("netsh.exe", "advfirewall reset")],
            "storage-chkdsk-scan" => [new("chkdsk.exe", "%SystemDrive% /scan")],
            "storage-chkdsk-spotfix" => [new("cmd.exe", "/c echo Y| chkdsk.exe %SystemDrive% /spotfix")],
            "storage-fsutil-dirty-query" => [new("fsutil.exe", "dirty query %SystemDrive%")],
            "store-wsreset" => [new("wsreset.exe", "")],
            "store-reregister" => [PowerShell(
                "Get-AppxPackage -AllUsers -Name Microsoft.WindowsStore | ForEach-Object { " +
                "Add-AppxPackage -DisableDevelopmentMode -Register (Join-Path $_.InstallLocation 'AppXManifest.xml') -ErrorAction Stop; Write-Output \"Re-registered $($_.PackageFullName)\" }")],
            "installer-reregister" => [new("msiexec.exe", "/unregister"), new("msiexec.exe", "/regserver")],
            "wmi-verify" => [new("winmgmt.exe", "/verifyrepository")],
            "wmi-salvage" => [new("winmgmt.exe", "/salvagerepository")],
            "perf-counter-rebuild" => [new("lodctr.exe", "/R")],
            "winre-info" => [new("reagentc.exe", "/info")],
            "winre-enable" => [new("reagentc.exe", "/enable")],
            "restore-point-create" => [RestorePointCommand("SysDiag manual restore point")],
            "system-restore-launch" => [new("cmd.exe", "/c start \"\" rstrui.exe")],
            "security-defender-signatures" => [new(@"%ProgramFiles%\Windows Defender\MpCmdRun.exe", "-SignatureUpdate")],
            "security-firewall-enable-all" => [new("netsh.exe", "advfirewall set allprofiles state on")],
            _ => throw new ArgumentException($"Unknown repair action: {actionId}", nameof(actionId))
        };
    }

    private static async Task<RestorePointResult> CreateRestorePointAsync(string description)
    {
        var commandResult = await RunCommandAsync(RestorePointCommand(description));
        var message = string.Join(Environment.NewLine, new[] { commandResult.Output, commandResult.Error }.Where(text => !string.IsNullOrWhiteSpace(text)));
        return commandResult.ExitCode == 0
            ? new RestorePointResult(true, true, string.IsNullOrWhiteSpace(message) ? $"Restore point \"{description}\" was created." : message)
            : new RestorePointResult(true, false, string.IsNullOrWhiteSpace(message) ? "Windows did not create a restore point." : message);
    }

    private static RepairCommand RestorePointCommand(string description)
    {
        return PowerShell($"Checkpoint-Computer -Description '{description.Replace("'", "''")}' -RestorePointType MODIFY_SETTINGS -ErrorAction Stop");
    }

    private static RepairCommand PowerShell(string script)
    {
        var encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(script));
        return new RepairCommand("powershell.exe", "-NoProfile -ExecutionPolicy Bypass -EncodedCommand " + encoded, script);
    }

    private static string PowerShellList(IEnumerable<string> values) => string.Join(", ", values.Select(value => $"'{value}'"));

    private static string RequireDriverPath(string? driverPath)
    {
        return string.IsNullOrWhiteSpace(driverPath)
            ? throw new ArgumentException("Choose a driver folder for this action.", nameof(driverPath))
            : driverPath.TrimEnd('\\');
    }

    private static bool IsSuccessExitCode(int exitCode) => exitCode is 0 or RebootRequiredExitCode or RebootInitiatedExitCode;

    private static async Task<CommandResult> RunCommandAsync(RepairCommand command)
    {
        try
        {
            using var process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = Environment.ExpandEnvironmentVariables(command.FileName),
                Arguments = Environment.ExpandEnvironmentVariables(command.Arguments),
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            var output = new StringBuilder();
            var error = new StringBuilder();
            process.OutputDataReceived += (_, eventArgs) =>
            {
                if (eventArgs.Data != null) output.AppendLine(eventArgs.Data);
            };
            process.ErrorDataReceived += (_, eventArgs) =>
            {
                if (eventArgs.Data != null) error.AppendLine(eventArgs.Data);
            };

            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            await process.WaitForExitAsync();

            // sfc.exe writes UTF-16 text even when its output is redirected.
            return new CommandResult(process.ExitCode, output.ToString().Replace("\0", "").Trim(), error.ToString().Replace("\0", "").Trim());
        }
        catch (Exception ex)
        {
            return new CommandResult(-1, "", ex.Message);
        }
    }

    internal sealed record RepairCommand(string FileName, string Arguments, string? Script = null)
    {
        public string Display => Script is null ? $"{FileName} {Arguments}".Trim() : $"{FileName} {Script}";
    }

    private sealed record CommandResult(int ExitCode, string Output, string Error);
}

public class RestorePointResult
{
    public bool Requested { get; private set; }
    public bool Success { get; private set; }
    public string Message { get; private set; }

    public RestorePointResult(bool requested, bool success, string message)
    {
        Requested = requested;
        Success = success;
        Message = message;
    }

    public static RestorePointResult NotRequired()
    {
        return new RestorePointResult(false, true, "No restore point was needed for this action.");
    }
}
