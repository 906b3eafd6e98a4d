using System.Collections.Generic;

namespace Services;

public sealed class ServiceGeneralConfiguration
{
    private readonly ServiceTarget target;

    public ServiceGeneralConfiguration(ServiceTarget target)
    {
        this.target = target;
    }

    public ServiceConfigurationResult ChangeDisplayName(string serviceName, string displayName)
    {
        var cleanDisplayName = (displayName ?? "").Trim();
        if (cleanDisplayName.Length == 0)
            return ServiceCommands.Refuse("The display name cannot be empty.");

        return ServiceCommands.InvokeServiceMethod(target, serviceName, "Change", DisplayNameArguments(cleanDisplayName));
    }

    public ServiceConfigurationResult ChangeDescription(string serviceName, string description)
    {
        return ServiceCommands.RunSc(DescriptionCommand(target, serviceName, description));
    }

    internal static Dictionary<string, object?> DisplayNameArguments(string displayName) =>
        new() { ["DisplayName"] = displayName };

    internal static IReadOnlyList<string> DescriptionCommand(ServiceTarget target, string serviceName, string description) =>
        [.. target.ScMachineArguments(), "description", serviceName, (description ?? "").Trim()];
}
