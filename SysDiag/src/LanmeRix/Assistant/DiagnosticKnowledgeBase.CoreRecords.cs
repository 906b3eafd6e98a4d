/*
 * Declares the private nested data shapes for the partial DiagnosticKnowledgeBase class: records
 * for diagnostic codes, modules, named codes and text patterns; a family of Symbol/Message result
 * records; and a three-value enum. Only DiagnosticCodeInfo and ModuleInfo compute anything, and
 * both derive a display string from their own fields.
 */
using System;
using System.Collections.Generic;
namespace LanmeRix.Assistant;

/// <summary>
/// Начальная база знаний для сообщений SysDiag.
/// </summary>
public static partial class DiagnosticKnowledgeBase
{
    private sealed partial record McaSdkResult;

    private sealed record DiagnosticCodeInfo(
        string DisplayCode,
        string Title,
        string PlainMeaning,
        string RootCauseHint,
        IReadOnlyList<string> Correlations,
        IReadOnlyList<string> NextChecks)
    {
        /// <summary>
        /// Yields Title wrapped in parentheses only when it differs from DisplayCode ignoring case;
        /// for example, Title "0X1" with DisplayCode "0x1" gives "", while Title "Access denied"
        /// gives "(Access denied)".
        /// </summary>
        public string UserMeaning =>
            !Title.Equals(DisplayCode, StringComparison.OrdinalIgnoreCase) ? "(" + Title + ")" : "";
    }

    private sealed record ModuleInfo(
        string DisplayName,
        string Title,
        string PlainMeaning,
        string RootCauseHint,
        string NextCheck)
    {
        /// <summary>
        /// Joins the two fields with ": ", so DisplayName "Disk" and PlainMeaning "read failed"
        /// give "Disk: read failed".
        /// </summary>
        public string CorrelationHint => DisplayName + ": " + PlainMeaning;
    }

    /// <summary>
    /// Same two-string Symbol/Message shape as the other SDK result records below, each kept as a
    /// separate type.
    /// </summary>
    private sealed record ModernDirect3DSdkResult(string Symbol, string Message);

    /// <summary>
    /// Pairs a name and its trigger strings with an unsigned 32-bit code, with IsBugCheck as a
    /// separate flag.
    /// </summary>
    private sealed record NamedCodeInfo(string Name, IReadOnlyList<string> Triggers, uint Code, bool IsBugCheck);

    private sealed record PlatformDeviceSdkResult(string Symbol, string Message);

    private sealed record SecurityPackageSdkResult(string Symbol, string Message);

    private sealed partial record SetupApiSdkResult(string Symbol, string Message);

    private sealed record StoreSdkResult(string Symbol, string Message);

    private sealed record TabletPcInkSdkResult(string Symbol, string Message);

    private sealed record TextPatternInfo(
        string Title,
        IReadOnlyList<string> TriggerPhrases,
        string PlainMeaning,
        string WhyItMatters,
        IReadOnlyList<string> Correlations,
        IReadOnlyList<string> NextChecks);

    private sealed record UiSdkResult(string Symbol, string Message);

    private sealed record WebContentSdkResult(string Symbol, string Message);

    private sealed record WindowsMlSdkResult(string Symbol, string Message);

    /// <summary>
    /// Three-way label for a decimal code: Msi, Win32Rpc, or Ambiguous.
    /// </summary>
    private enum MsiRpcDecimalDomain
    {
        Msi,
        Win32Rpc,
        Ambiguous
    }
}
