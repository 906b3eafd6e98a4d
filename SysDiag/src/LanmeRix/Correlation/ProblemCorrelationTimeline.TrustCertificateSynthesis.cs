/*
 * Bundles the items behind one trust or certificate finding into three read-only lists: trust
 * signals, follow-ups and context signals.
 */
namespace LanmeRix.Correlation
{
    public partial class ProblemCorrelationTimeline
    {
        private sealed record TrustCertificateSynthesisCandidate(
            IReadOnlyList<CorrelationTimelineItem> TrustSignals,
            IReadOnlyList<CorrelationTimelineItem> FollowUps,
            IReadOnlyList<CorrelationTimelineItem> ContextSignals);
    }
}
