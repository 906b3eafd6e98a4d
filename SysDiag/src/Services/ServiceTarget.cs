using System.Collections.Generic;
using System.Management;

namespace Services;

public sealed class ServiceTarget
{
    public static ServiceTarget Local { get; } = new(null);

    public string? MachineName { get; private set; }

    public bool IsLocal => MachineName is null;

    public ServiceTarget(string? machineName)
    {
        var name = (machineName ?? "").Trim().TrimStart('\\').Trim();
        MachineName = name.Length == 0 || name == "." ? null : name;
    }

    internal ManagementScope CreateScope() =>
        new(IsLocal ? @"\\.\root\cimv2" : $@"\\{MachineName}\root\cimv2");

    internal IEnumerable<string> ScMachineArguments() =>
        IsLocal ? [] : [@"\\" + MachineName];
}
