namespace LanmeRix.Assistant;

public sealed record DiagnosticExplanation(
    string Title,
    string PlainMeaning,
    string WhyItMatters,
    string Correlations,
    string NextChecks);
