namespace LanmeRix.Correlation
{
    public partial class ProblemCorrelationTimeline
    {
        private sealed partial record SourceAgreementGroup
        {
        }
    }
}
