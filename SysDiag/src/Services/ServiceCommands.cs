using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;

namespace Services;

/// <summary>
/// Runs a service change through a Win32_Service method or through sc.exe and turns the outcome into a result.
/// </summary>
internal static class ServiceCommands
{
    private const string ScFileName = "sc.exe";
    private const uint InvalidParameter = 21;

    private static readonly Dictionary<uint, string> ReturnCodeMessages = new()
    {
        [0] = "The request was accepted.",
        [1] = "The request is not supported.",
        [2] = "Access denied.",
        [3] = "Other running services depend on this service.",
        [4] = "The requested control code is not valid for this service.",
        [5] = "The service cannot accept the requested control.",
        [6] = "The service has not been started.",
        [7] = "The service did not respond in time.",
        [8] = "Unknown failure.",
        [9] = "The service executable was not found.",
        [10] = "The service is already running.",
        [11] = "The service database is locked.",
        [12] = "A dependency of this service has been deleted.",
        [13] = "A dependency of this service failed to start.",
        [14] = "The service is disabled.",
        [15] = "The service could not log on.",
        [16] = "The service is marked for deletion.",
        [17] = "The service has no execution thread.",
        [18] = "The service has a circular dependency.",
        [19] = "A service with this display name already exists.",
        [20] = "The service name is not valid.",
        [21] = "A parameter is not valid.",
        [22] = "The account under which the service runs is not valid or lacks permission.",
        [23] = "The service already exists.",
        [24] = "The service is already paused."
    };

    public static ServiceConfigurationResult Refuse(string message) => new(false, InvalidParameter, message);

    public static ServiceConfigurationResult InvokeServiceMethod(ServiceTarget target, string serviceName, string methodName, IReadOnlyDictionary<string, object?> arguments)
    {
        var scope = target.CreateScope();
        scope.Connect();
        var escapedName = serviceName.Replace("\\", "\\\\").Replace("'", "\\'");
        using var service = new ManagementObject(scope, new ManagementPath($"Win32_Service.Name='{escapedName}'"), null);
        using var parameters = service.GetMethodParameters(methodName);
        foreach (var argument in arguments)
            parameters[argument.Key] = argument.Value;

        using var result = service.InvokeMethod(methodName, parameters, null);
        var returnCode = Convert.ToUInt32(result?["ReturnValue"] ?? 8u);
        return new ServiceConfigurationResult(
            returnCode == 0,
            returnCode,
            ReturnCodeMessages.TryGetValue(returnCode, out var message) ? message : $"Windows returned result code {returnCode}.");
    }

    public static ServiceConfigurationResult RunSc(IReadOnlyList<string> arguments)
    {
        using var process = new Process();
        process.StartInfo = new ProcessStartInfo
        {
            FileName = ScFileName,
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        foreach (var argument in arguments)
            process.StartInfo.ArgumentList.Add(argument);

        process.Start();
        var output = process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();

        var exitCode = unchecked((uint)process.ExitCode);
        if (exitCode == 0)
            return new ServiceConfigurationResult(true, 0, "The request was accepted.");

        var lines = (output + "\n" + error)
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return new ServiceConfigurationResult(
            false,
            exitCode,
            lines.Length == 0 ? $"sc.exe exited with code {exitCode}." : string.Join(" ", lines.Skip(1).DefaultIfEmpty(lines[0])));
    }
}
