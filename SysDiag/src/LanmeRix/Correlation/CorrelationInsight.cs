/*
 * Represents one correlation finding and fills in a blank confidence, a non-positive score or a
 * blank lead reason from the severity and the number of evidence steps. Values are set only in the
 * constructor, since every setter is private. Confidence and EvidenceSteps are settled first
 * because the default score and lead reason both read them.
 */
using System;
using System.Collections.Generic;

namespace LanmeRix.Correlation;

public sealed class CorrelationInsight
{
    public DateTime ReferenceTime { get; private set; }
    public string Severity { get; private set; }
    public string Confidence { get; private set; }
    public int Score { get; private set; }
    public string Title { get; private set; }
    public string Detail { get; private set; }
    public string Evidence { get; private set; }
    public string LeadReason { get; private set; }
    public string Recommendation { get; private set; }
    public IReadOnlyList<CorrelationInsightStep> EvidenceSteps { get; private set; }

    public CorrelationInsight(
        DateTime referenceTime,
        string severity,
        string title,
        string detail,
        string evidence,
        string recommendation,
        string confidence = "",
        IReadOnlyList<CorrelationInsightStep>? evidenceSteps = null,
        string leadReason = "",
        int score = 0)
    {
        ReferenceTime = referenceTime;
        Severity = severity;
        // A blank or whitespace confidence is derived from severity, so "Error" or any unlisted
        // severity gets "Context".
        Confidence = string.IsNullOrWhiteSpace(confidence)
            ? severity switch
            {
                "Critical" => "Strong lead",
                "Warning" => "Possible lead",
                _ => "Context"
            }
            : confidence;
        Title = title;
        Detail = detail;
        Evidence = evidence;
        Recommendation = recommendation;
        // A null list becomes an empty array, so EvidenceSteps.Count below is 0 rather than a null
        // access.
        EvidenceSteps = evidenceSteps ?? Array.Empty<CorrelationInsightStep>();
        // Only a positive score is kept; zero or negative falls back to the computed default.
        Score = score > 0
            ? score
            : BuildDefaultScore(Severity, Confidence, EvidenceSteps.Count);
        LeadReason = string.IsNullOrWhiteSpace(leadReason)
            ? BuildDefaultLeadReason(Confidence, EvidenceSteps.Count)
            : leadReason;
    }

    private static int BuildDefaultScore(string severity, string confidence, int evidenceStepCount)
    {
        var confidenceScore = confidence switch
        {
            "Strong lead" => 70,
            "Strong first check" => 62,
            "Repeated problem" => 58,
            "Confirmed evidence" => 56,
            "Repeated pattern" => 52,
            "Possible lead" => 45,
            "Context" => 20,
            _ => 10
        };

        var severityScore = severity switch
        {
            "Critical" => 25,
            "Error" => 15,
            "Warning" => 8,
            _ => 0
        };

        // Each step adds 5, capped at 20 from four steps on; for example Critical with derived
        // "Strong lead" and 3 steps gives 70 + 25 + 15 = 110.
        return confidenceScore + severityScore + Math.Min(20, evidenceStepCount * 5);
    }

    private static string BuildDefaultLeadReason(string confidence, int evidenceStepCount)
    {
        // Two or more steps count as records lining up; zero or one uses the severity wording.
        if (evidenceStepCount >= 2)
            return $"{confidence} because multiple records line up in time and category.";

        return $"{confidence} based on the severity and available evidence in this scan.";
    }
}
