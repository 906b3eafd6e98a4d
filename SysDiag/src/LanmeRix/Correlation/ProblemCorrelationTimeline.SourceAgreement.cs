/*
 * Bundles timeline items under one family and subject with their source count, severity and score,
 * and finds the earliest and latest of them.
 */
using System.Collections.Generic;
using System.Linq;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    private sealed partial record SourceAgreementGroup(
        string Family,
        string Subject,
        IReadOnlyList<CorrelationTimelineItem> Matches,
        int SourceCount,
        string Severity,
        int Score)
    {
        /// <summary>
        /// Throws if Matches is empty; items with equal times keep their list order.
        /// </summary>
        public CorrelationTimelineItem First => Matches.OrderBy(item => item.Time).First();

        public CorrelationTimelineItem Latest => Matches.OrderByDescending(item => item.Time).First();
    }
}
