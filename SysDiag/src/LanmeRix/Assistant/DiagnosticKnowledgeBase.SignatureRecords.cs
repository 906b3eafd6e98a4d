/*
 * Declares private nested record types for the knowledge base. Most pair a symbol with a message;
 * one ties a device problem code to trigger phrases, and one describes an event signature.
 */
namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    private sealed partial record ComPlusTransactionSdkResult;
    private sealed record ComRuntimeSdkResult(string Symbol, string Message);
    private sealed record CryptoApiSdkResult(string Symbol, string Message);
    private sealed record CryptoProviderSdkResult(string Symbol, string Message);
    /// <summary>
    /// Pairs an unsigned problem code with the list of phrases tied to it.
    /// </summary>
    private sealed record DeviceProblemPhraseInfo(uint Code, IReadOnlyList<string> TriggerPhrases);
    private sealed record DirectCompositionSdkResult(string Symbol, string Message);
    private sealed record DirectWriteSdkResult(string Symbol, string Message);
    private sealed record DisplayMonitorSdkResult(string Symbol, string Message);
    private sealed record DwmSdkResult(string Symbol, string Message);

    private sealed partial record EventSignatureInfo(
        string Title,
        IReadOnlyList<string> ProviderHints,
        IReadOnlyList<int> EventIds,
        string MeaningTitle,
        string PlainMeaning,
        string WhyItMatters,
        IReadOnlyList<string> Correlations,
        IReadOnlyList<string> NextChecks);
}
