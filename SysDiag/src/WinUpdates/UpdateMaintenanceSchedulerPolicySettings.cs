namespace WinUpdates;

/// <summary>
/// Local Automatic Maintenance scheduler policy values.
/// </summary>
public class UpdateMaintenanceSchedulerPolicySettings
{
    public int? WakePolicy { get; private set; }

    public UpdateMaintenanceSchedulerPolicySettings(int? wakePolicy)
    {
        WakePolicy = wakePolicy;
    }
}
