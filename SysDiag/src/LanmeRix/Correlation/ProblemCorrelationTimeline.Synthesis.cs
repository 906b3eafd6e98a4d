/*
 * Declares six records, each bundling the timeline item lists found for one synthesis candidate:
 * its primary signals, follow-up items and, in all but the network record, context signals.
 */
using System.Collections.Generic;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    /// <summary>
    /// The record keeps the list references it is given without copying them, so later changes to
    /// those lists show through the record.
    /// </summary>
    private sealed record ScheduledTaskSynthesisCandidate(
        IReadOnlyList<CorrelationTimelineItem> TaskFailures,
        IReadOnlyList<CorrelationTimelineItem> FollowUps,
        IReadOnlyList<CorrelationTimelineItem> ContextSignals);

    private sealed record AppPlatformSynthesisCandidate(
        IReadOnlyList<CorrelationTimelineItem> AppPlatformSignals,
        IReadOnlyList<CorrelationTimelineItem> FollowUps,
        IReadOnlyList<CorrelationTimelineItem> ContextSignals);

    private sealed record SecurityPolicySynthesisCandidate(
        IReadOnlyList<CorrelationTimelineItem> SecuritySignals,
        IReadOnlyList<CorrelationTimelineItem> FollowUps,
        IReadOnlyList<CorrelationTimelineItem> ContextSignals);

    /// <summary>
    /// Unlike the other candidates it has no context list, so code handling every candidate cannot
    /// read context from this one.
    /// </summary>
    private sealed record NetworkSynthesisCandidate(
        IReadOnlyList<CorrelationTimelineItem> NetworkSignals,
        IReadOnlyList<CorrelationTimelineItem> FollowUps);

    private sealed record ManagementComSynthesisCandidate(
        IReadOnlyList<CorrelationTimelineItem> ManagementSignals,
        IReadOnlyList<CorrelationTimelineItem> FollowUps,
        IReadOnlyList<CorrelationTimelineItem> ContextSignals);

    private sealed record AccountProfileSynthesisCandidate(
        IReadOnlyList<CorrelationTimelineItem> AccountSignals,
        IReadOnlyList<CorrelationTimelineItem> FollowUps,
        IReadOnlyList<CorrelationTimelineItem> ContextSignals);
}
