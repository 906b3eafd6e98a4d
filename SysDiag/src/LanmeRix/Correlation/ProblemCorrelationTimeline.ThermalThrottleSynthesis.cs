/*
 * Bundles the items behind one thermal throttling finding into three read-only lists: thermal
 * signals, follow-ups and context signals.
 */
namespace LanmeRix.Correlation
{
    public partial class ProblemCorrelationTimeline
    {
        private sealed record ThermalThrottleSynthesisCandidate(
            IReadOnlyList<CorrelationTimelineItem> ThermalSignals,
            IReadOnlyList<CorrelationTimelineItem> FollowUps,
            IReadOnlyList<CorrelationTimelineItem> ContextSignals);
    }
}
