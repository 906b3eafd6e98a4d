namespace WinUpdates;

public class UpdateUserPolicySettings
{
    public int? RemoveWindowsUpdateFeaturesPolicy { get; private set; }
    public int? DisableWindowsUpdateAccessPolicy { get; private set; }
    public int DisableWindowsUpdateAccessMode { get; private set; }
    public int? HideInstallUpdatesAndShutdownPolicy { get; private set; }
    public int? DoNotSetInstallUpdatesAndShutdownDefaultPolicy { get; private set; }

    public UpdateUserPolicySettings(
        int? removeWindowsUpdateFeaturesPolicy,
        int? disableWindowsUpdateAccessPolicy,
        int disableWindowsUpdateAccessMode,
        int? hideInstallUpdatesAndShutdownPolicy,
        int? doNotSetInstallUpdatesAndShutdownDefaultPolicy)
    {
        RemoveWindowsUpdateFeaturesPolicy = removeWindowsUpdateFeaturesPolicy;
        DisableWindowsUpdateAccessPolicy = disableWindowsUpdateAccessPolicy;
        DisableWindowsUpdateAccessMode = disableWindowsUpdateAccessMode;
        HideInstallUpdatesAndShutdownPolicy = hideInstallUpdatesAndShutdownPolicy;
        DoNotSetInstallUpdatesAndShutdownDefaultPolicy = doNotSetInstallUpdatesAndShutdownDefaultPolicy;
    }
}
