using System;
using System.Collections.Generic;

namespace NetworkDiagnostics;

public enum NetworkFirewallProfile
{
    Domain,
    Private,
    Public
}

public class NetworkCommandResult(string fileName, string arguments, int exitCode, string output, string error)
{
    public string FileName { get; private set; } = fileName;
    public string Arguments { get; private set; } = arguments;
    public int ExitCode { get; private set; } = exitCode;
    public string Output { get; private set; } = output;
    public string Error { get; private set; } = error;
}

public class NetworkAdapterCommandResult(string fileName, string arguments, int exitCode, string output, string error)
    : NetworkCommandResult(fileName, arguments, exitCode, output, error);

public class NetworkDnsCommandResult(string fileName, string arguments, int exitCode, string output, string error)
    : NetworkCommandResult(fileName, arguments, exitCode, output, error);

public class NetworkActionResult(
    bool success,
    string operation,
    string description,
    bool restartRecommended,
    DateTime startedAt,
    DateTime finishedAt,
    IReadOnlyList<NetworkCommandResult> commands,
    string message)
{
    public bool Success { get; private set; } = success;
    public string Operation { get; private set; } = operation;
    public string Description { get; private set; } = description;
    public bool RestartRecommended { get; private set; } = restartRecommended;
    public DateTime StartedAt { get; private set; } = startedAt;
    public DateTime FinishedAt { get; private set; } = finishedAt;
    public IReadOnlyList<NetworkCommandResult> Commands { get; private set; } = commands;
    public string Message { get; private set; } = message;
}

public class NetworkRepairResult(
    bool success,
    string operation,
    string description,
    bool rebootRecommended,
    DateTime startedAt,
    DateTime completedAt,
    List<NetworkCommandResult> commands)
    : NetworkActionResult(success, operation, description, rebootRecommended, startedAt, completedAt, commands, string.Empty);

public class NetworkAdapterActionResult(
    bool success,
    string operation,
    string description,
    bool restartRecommended,
    DateTime startedAt,
    DateTime finishedAt,
    List<NetworkAdapterCommandResult> commands,
    string message)
    : NetworkActionResult(success, operation, description, restartRecommended, startedAt, finishedAt, commands, message)
{
    public static NetworkAdapterActionResult Failed(string operation, string message) =>
        new(false, operation, string.Empty, false, DateTime.Now, DateTime.Now, new List<NetworkAdapterCommandResult>(), message);
}

public class NetworkDnsActionResult(
    bool success,
    string operation,
    string description,
    bool restartRecommended,
    DateTime startedAt,
    DateTime finishedAt,
    List<NetworkDnsCommandResult> commands,
    string message)
    : NetworkActionResult(success, operation, description, restartRecommended, startedAt, finishedAt, commands, message)
{
    public static NetworkDnsActionResult Failed(string operation, string message) =>
        new(false, operation, string.Empty, false, DateTime.Now, DateTime.Now, new List<NetworkDnsCommandResult>(), message);
}

public class NetworkFirewallActionResult(
    bool success,
    string operation,
    string description,
    bool restartRecommended,
    DateTime startedAt,
    DateTime finishedAt,
    List<NetworkCommandResult> commands,
    string message)
    : NetworkActionResult(success, operation, description, restartRecommended, startedAt, finishedAt, commands, message)
{
    public static NetworkFirewallActionResult Failed(string operation, string message) =>
        new(false, operation, string.Empty, false, DateTime.Now, DateTime.Now, new List<NetworkCommandResult>(), message);
}

public class NetworkIpActionResult(
    bool success,
    string operation,
    string description,
    bool restartRecommended,
    DateTime startedAt,
    DateTime finishedAt,
    List<NetworkCommandResult> commands,
    string message)
    : NetworkActionResult(success, operation, description, restartRecommended, startedAt, finishedAt, commands, message)
{
    public static NetworkIpActionResult Failed(string operation, string message) =>
        new(false, operation, string.Empty, false, DateTime.Now, DateTime.Now, new List<NetworkCommandResult>(), message);
}

public class NetworkProxyActionResult(bool success, string operation, string message)
{
    public bool Success { get; private set; } = success;
    public string Operation { get; private set; } = operation;
    public string Message { get; private set; } = message;
    public bool RestartRecommended { get; private set; }
}
