/*
 * Declares private immutable records nested in the partial static class, each pairing a Symbol
 * string with a Message string, so only code inside that class can create or read them.
 */
namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    /// <summary>
    /// Records compare by value and by type, so same-text entries of different record types never
    /// count as equal.
    /// </summary>
    private sealed record AppModelStateSdkResult(string Symbol, string Message);
    private sealed record AppPackageSdkResult(string Symbol, string Message);
    private sealed record AppxDeploymentSdkResult(string Symbol, string Message);
    private sealed record AudioEngineSdkResult(string Symbol, string Message);
    private sealed record BluetoothBackgroundTaskSdkResult(string Symbol, string Message);
    private sealed record BluetoothSdkResult(string Symbol, string Message);
    private sealed record CertificateTrustSdkResult(string Symbol, string Message);
    private sealed record ComAdminSdkResult(string Symbol, string Message);
    private sealed record ComAutomationSdkResult(string Symbol, string Message);
    /// <summary>
    /// Sealed, so no subclass can change how these records compare as equal.
    /// </summary>
    private sealed record ComClientSdkResult(string Symbol, string Message);
    private sealed partial record ComPlusTransactionSdkResult(string Symbol, string Message);
}
