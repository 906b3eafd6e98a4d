/*
 * Bundles the items behind one update transport finding into three read-only lists: transport
 * signals, follow-ups and context signals.
 */
namespace LanmeRix.Correlation
{
    public partial class ProblemCorrelationTimeline
    {
        private sealed record UpdateTransportSynthesisCandidate(
            IReadOnlyList<CorrelationTimelineItem> TransportSignals,
            IReadOnlyList<CorrelationTimelineItem> FollowUps,
            IReadOnlyList<CorrelationTimelineItem> ContextSignals);
    }
}
