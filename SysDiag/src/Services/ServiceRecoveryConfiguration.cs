using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Services;

public enum ServiceRecoveryAction
{
    TakeNoAction,
    RestartService,
    RunProgram,
    RestartComputer
}

public sealed class ServiceRecoverySettings
{
    public string ServiceName { get; private set; }
    public ServiceRecoveryAction FirstFailure { get; private set; }
    public ServiceRecoveryAction SecondFailure { get; private set; }
    public ServiceRecoveryAction SubsequentFailures { get; private set; }
    public uint ResetFailCountDays { get; private set; }
    public uint RestartDelayMinutes { get; private set; }
    public string Program { get; private set; }

    public ServiceRecoverySettings(
        string serviceName,
        ServiceRecoveryAction firstFailure,
        ServiceRecoveryAction secondFailure,
        ServiceRecoveryAction subsequentFailures,
        uint resetFailCountDays,
        uint restartDelayMinutes,
        string program)
    {
        ServiceName = serviceName;
        FirstFailure = firstFailure;
        SecondFailure = secondFailure;
        SubsequentFailures = subsequentFailures;
        ResetFailCountDays = resetFailCountDays;
        RestartDelayMinutes = restartDelayMinutes;
        Program = program;
    }
}

public sealed class ServiceRecoveryConfiguration
{
    private readonly ServiceTarget target;

    public ServiceRecoveryConfiguration(ServiceTarget target)
    {
        this.target = target;
    }

    public ServiceConfigurationResult Apply(ServiceRecoverySettings settings)
    {
        var command = FailureCommand(target, settings);
        if (command == null)
            return ServiceCommands.Refuse("Choose the program to run when a recovery action is Run a program.");

        return ServiceCommands.RunSc(command);
    }

    internal static IReadOnlyList<string>? FailureCommand(ServiceTarget target, ServiceRecoverySettings settings)
    {
        ServiceRecoveryAction[] actions = [settings.FirstFailure, settings.SecondFailure, settings.SubsequentFailures];
        var runsProgram = actions.Contains(ServiceRecoveryAction.RunProgram);
        if (runsProgram && string.IsNullOrWhiteSpace(settings.Program))
            return null;

        var delay = (settings.RestartDelayMinutes * 60000u).ToString(CultureInfo.InvariantCulture);
        var actionText = string.Join("/", actions.Select(action => action switch
        {
            ServiceRecoveryAction.RestartService => "restart/" + delay,
            ServiceRecoveryAction.RestartComputer => "reboot/" + delay,
            ServiceRecoveryAction.RunProgram => "run/0",
            _ => "/0"
        }));

        List<string> command =
        [
            .. target.ScMachineArguments(),
            "failure",
            settings.ServiceName,
            "reset=",
            (settings.ResetFailCountDays * 86400u).ToString(CultureInfo.InvariantCulture),
            "actions=",
            actionText
        ];
        if (runsProgram)
            command.AddRange(["command=", settings.Program.Trim()]);

        return command;
    }
}
