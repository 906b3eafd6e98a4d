namespace WinUpdates;

public class UpdateEngagedRestartPolicySettings
{
    public int? Policy { get; private set; }
    public int QualityTransitionDays { get; private set; }
    public int QualitySnoozeDays { get; private set; }
    public int QualityDeadlineDays { get; private set; }
    public int FeatureTransitionDays { get; private set; }
    public int FeatureSnoozeDays { get; private set; }
    public int FeatureDeadlineDays { get; private set; }

    public UpdateEngagedRestartPolicySettings(int? policy, int qualityTransitionDays, int qualitySnoozeDays, int qualityDeadlineDays,
        int featureTransitionDays, int featureSnoozeDays, int featureDeadlineDays)
    {
        Policy = policy;
        QualityTransitionDays = qualityTransitionDays;
        QualitySnoozeDays = qualitySnoozeDays;
        QualityDeadlineDays = qualityDeadlineDays;
        FeatureTransitionDays = featureTransitionDays;
        FeatureSnoozeDays = featureSnoozeDays;
        FeatureDeadlineDays = featureDeadlineDays;
    }
}
