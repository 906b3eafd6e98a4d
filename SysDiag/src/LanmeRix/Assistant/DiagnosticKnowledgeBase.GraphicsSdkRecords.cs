/*
 * Declares private record types nested in the partial knowledge-base class, each pairing a symbol
 * string with a message string and gaining value equality from the language.
 */
using System.Collections.Generic;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
private sealed partial record EventSignatureInfo;



/// <summary>
/// Symbol and Message become init-only properties, set only through the positional constructor.
/// </summary>
private sealed record FilterManagerSdkResult(string Symbol, string Message);


private sealed record JScriptSdkResult(string Symbol, string Message);

    private sealed partial record McaSdkResult(string Symbol, string Message);

    /// <summary>
    /// Two instances with equal Symbol and Message compare equal.
    /// </summary>
    private sealed record GraphicsKernelSdkResult(string Symbol, string Message);

    private sealed record GraphicsVidPnSdkResult(string Symbol, string Message);

    private sealed record GraphicsPortSdkResult(string Symbol, string Message);

    private sealed record GraphicsOutputProtectionSdkResult(string Symbol, string Message);

    private sealed record GraphicsMonitorConfigurationSdkResult(string Symbol, string Message);

    private sealed record InputSdkResult(string Symbol, string Message);
}
