namespace WinUpdates;

/// <summary>
/// Classic WindowsUpdate.admx experience policy values. The constructor takes the names the Updates page passes.
/// </summary>
public class UpdateExperiencePolicySettings
{
    public int? HideInstallUpdatesAndShutdownPolicy { get; private set; }
    public int? DoNotSetInstallUpdatesAndShutdownDefaultPolicy { get; private set; }
    public int? ElevateNonAdminsPolicy { get; private set; }
    public int? AutoInstallMinorUpdatesPolicy { get; private set; }
    public int? IncludeRecommendedUpdatesPolicy { get; private set; }
    public int? FeaturedSoftwarePolicy { get; private set; }
    public int? PowerManagementPolicy { get; private set; }
    public int? DisableDualScanPolicy { get; private set; }

    public UpdateExperiencePolicySettings(
        int? HideInstallUpdatesAndShutdownPolicy,
        int? DefaultShutdownSelectedState,
        int? ElevateNonAdmins,
        int? AllowAutomaticFixedOsUpdates,
        int? IncludeRecommendedUpdates,
        int? DisableFeaturedSoftware,
        int? ManagePreviewBuildsPolicyValue,
        int? DisableDualScan)
    {
        this.HideInstallUpdatesAndShutdownPolicy = HideInstallUpdatesAndShutdownPolicy;
        DoNotSetInstallUpdatesAndShutdownDefaultPolicy = DefaultShutdownSelectedState;
        ElevateNonAdminsPolicy = ElevateNonAdmins;
        AutoInstallMinorUpdatesPolicy = AllowAutomaticFixedOsUpdates;
        IncludeRecommendedUpdatesPolicy = IncludeRecommendedUpdates;
        FeaturedSoftwarePolicy = DisableFeaturedSoftware;
        PowerManagementPolicy = ManagePreviewBuildsPolicyValue;
        DisableDualScanPolicy = DisableDualScan;
    }
}
