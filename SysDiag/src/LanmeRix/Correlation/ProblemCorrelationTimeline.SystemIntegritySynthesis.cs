/*
 * Bundles the items behind one system integrity finding into three read-only lists: integrity
 * signals, follow-ups and context signals.
 */
namespace LanmeRix.Correlation
{
    public partial class ProblemCorrelationTimeline
    {
        private sealed record SystemIntegritySynthesisCandidate(
            IReadOnlyList<CorrelationTimelineItem> SystemIntegritySignals,
            IReadOnlyList<CorrelationTimelineItem> FollowUps,
            IReadOnlyList<CorrelationTimelineItem> ContextSignals);
    }
}
