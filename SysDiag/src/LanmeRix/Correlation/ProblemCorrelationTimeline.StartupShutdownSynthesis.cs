/*
 * Bundles the items behind one startup or shutdown finding into three read-only lists: performance
 * signals, follow-ups and context signals.
 */
namespace LanmeRix.Correlation
{
    public partial class ProblemCorrelationTimeline
    {
        private sealed record StartupShutdownSynthesisCandidate(
            IReadOnlyList<CorrelationTimelineItem> PerformanceSignals,
            IReadOnlyList<CorrelationTimelineItem> FollowUps,
            IReadOnlyList<CorrelationTimelineItem> ContextSignals);
    }
}
