namespace WinUpdates;

/// <summary>
/// Legacy Windows Update auto-restart deadline policy values.
/// </summary>
public class UpdateAutoRestartDeadlinePolicySettings
{
    public int? Policy { get; private set; }
    public int QualityDeadlineDays { get; private set; }
    public int FeatureDeadlineDays { get; private set; }

    public UpdateAutoRestartDeadlinePolicySettings(int? policy, int qualityDeadlineDays, int featureDeadlineDays)
    {
        Policy = policy;
        QualityDeadlineDays = qualityDeadlineDays;
        FeatureDeadlineDays = featureDeadlineDays;
    }
}
