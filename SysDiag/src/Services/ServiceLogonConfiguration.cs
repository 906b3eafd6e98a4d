using System.Collections.Generic;

namespace Services;

public sealed class ServiceLogonSettings
{
    public string ServiceName { get; private set; }
    public bool UseLocalSystem { get; private set; }
    public string AccountName { get; private set; }
    public string Password { get; private set; }
    public bool DesktopInteract { get; private set; }
    public bool AccountChanged { get; private set; }

    public ServiceLogonSettings(string serviceName, bool useLocalSystem, string accountName, string password, bool desktopInteract, bool accountChanged)
    {
        ServiceName = serviceName;
        UseLocalSystem = useLocalSystem;
        AccountName = accountName;
        Password = password;
        DesktopInteract = desktopInteract;
        AccountChanged = accountChanged;
    }
}

public sealed class ServiceLogonConfiguration
{
    private const string LocalSystemAccount = "LocalSystem";

    private readonly ServiceTarget target;

    public ServiceLogonConfiguration(ServiceTarget target)
    {
        this.target = target;
    }

    public ServiceConfigurationResult Apply(ServiceLogonSettings settings)
    {
        var refusal = GetRefusal(settings);
        if (refusal != null)
            return ServiceCommands.Refuse(refusal);

        return ServiceCommands.InvokeServiceMethod(target, settings.ServiceName, "Change", ChangeArguments(settings));
    }

    internal static string? GetRefusal(ServiceLogonSettings settings)
    {
        if (settings.UseLocalSystem)
            return null;

        if (string.IsNullOrWhiteSpace(settings.AccountName))
            return "Enter the account that should run the service.";

        if (settings.DesktopInteract)
            return "Only the Local System account can interact with the desktop.";

        return null;
    }

    internal static Dictionary<string, object?> ChangeArguments(ServiceLogonSettings settings)
    {
        if (settings.UseLocalSystem)
        {
            return new()
            {
                ["StartName"] = LocalSystemAccount,
                ["StartPassword"] = "",
                ["DesktopInteract"] = settings.DesktopInteract
            };
        }

        var arguments = new Dictionary<string, object?>
        {
            ["StartPassword"] = settings.Password ?? "",
            ["DesktopInteract"] = false
        };
        if (settings.AccountChanged)
            arguments["StartName"] = settings.AccountName.Trim();

        return arguments;
    }
}
