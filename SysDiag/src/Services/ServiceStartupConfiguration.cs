using System;
using System.Collections.Generic;

namespace Services;

public sealed class ServiceStartupConfiguration
{
    private readonly ServiceTarget target;

    public ServiceStartupConfiguration(ServiceTarget target)
    {
        this.target = target;
    }

    public ServiceConfigurationResult ChangeStartMode(string serviceName, string startupType)
    {
        var command = StartModeCommand(target, serviceName, startupType);
        if (command == null)
            return ServiceCommands.Refuse("Startup type must be Automatic (Delayed Start), Automatic, Manual or Disabled.");

        return ServiceCommands.RunSc(command);
    }

    internal static IReadOnlyList<string>? StartModeCommand(ServiceTarget target, string serviceName, string startupType)
    {
        var start = (startupType ?? "").Trim().ToUpperInvariant() switch
        {
            "AUTOMATIC (DELAYED START)" => "delayed-auto",
            "AUTOMATIC" or "AUTO" => "auto",
            "MANUAL" => "demand",
            "DISABLED" => "disabled",
            _ => null
        };

        return start == null
            ? null
            : [.. target.ScMachineArguments(), "config", serviceName, "start=", start];
    }
}
