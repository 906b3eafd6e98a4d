using LanmeRix.Assistant;

namespace Hardware;

/// <summary>
/// Device Manager wording for a configuration problem code (Win32_PnPEntity.ConfigManagerErrorCode),
/// explained through the diagnostic knowledge base.
/// </summary>
public static class PnpProblemCode
{
    private const uint Disabled = 22;

    public static string GetSeverity(uint code) => code switch
    {
        0 => "OK",
        Disabled => "Disabled",
        _ => "Error"
    };

    public static string GetMessage(uint code) => code == 0
        ? "This device is working properly."
        : Explain(code).PlainMeaning;

    public static string GetRecommendedAction(uint code) => code == 0
        ? "No action needed."
        : Explain(code).NextChecks;

    private static DiagnosticExplanation Explain(uint code) => DiagnosticKnowledgeBase.ExplainDeviceProblemCode(code, "", "");
}
