/*
 * Explains graphics kernel error symbols found in evidence text, using a lazily built
 * symbol-to-code map over the graphics kernel result table. The appender scans for ERROR_GRAPHICS_
 * tokens and keeps only those this table knows. It claims each code in the shared seen set, then
 * adds one explanation built from the family's fixed guidance. Other graphics families scan for
 * the same prefix, so the table lookup is what sorts a token into this family. The code key in
 * seen keeps a code from being explained twice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    private static readonly Lazy<IReadOnlyDictionary<string, uint>> GraphicsKernelSdkSymbolCodesLazy = new(BuildGraphicsKernelSdkSymbolCodes);
    private static IReadOnlyDictionary<string, uint> GraphicsKernelSdkSymbolCodes
    {
        get
        {
            return GraphicsKernelSdkSymbolCodesLazy.Value;
        }
    }

    /// <summary>
    /// Inverts code-to-result into a case-insensitive symbol-to-code map. A symbol listed under two
    /// codes keeps only the one enumerated last.
    /// </summary>
    private static IReadOnlyDictionary<string, uint> BuildGraphicsKernelSdkSymbolCodes()
    {
        var values = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in GraphicsKernelSdkResults)
        {
            values[entry.Value.Symbol] = entry.Key;
        }

        return values;
    }

    private static void AppendGraphicsKernelSdkSymbolExplanations(
        string evidenceText,
        ICollection<DiagnosticExplanation> explanations,
        ISet<string> seen)
    {
        if (string.IsNullOrWhiteSpace(evidenceText))
        {
            return;
        }

        // Any ERROR_GRAPHICS_ token matches here, including ones that belong to other graphics
        // families. Those fail the lookup below and are left for their own appender.
        foreach (Match match in Regex.Matches(evidenceText, @"(?<![A-Za-z0-9_])ERROR_GRAPHICS_[A-Z0-9_]+(?![A-Za-z0-9_])", RegexOptions.IgnoreCase))
        {
            var symbol = match.Value.ToUpperInvariant();
            // seen.Add runs only for known symbols, so a symbol this family doesn't know never
            // blocks another family. If a sibling appender already added the same code, this one
            // skips it.
            if (!GraphicsKernelSdkSymbolCodes.TryGetValue(symbol, out var code) ||
                !seen.Add("code:" + code.ToString("X8", CultureInfo.InvariantCulture)) ||
                !TryCreateGraphicsKernelSdkInfo(code, out var info))
            {
                continue;
            }

            explanations.Add(new DiagnosticExplanation(
                symbol + " (0x" + code.ToString("X8", CultureInfo.InvariantCulture) + ")",
                info.PlainMeaning,
                AsEvidenceGuidance(info.RootCauseHint),
                "Correlation clues: " + string.Join(" ", info.Correlations.Select(value => "Look for " + value + ".")),
                "Next checks: " + string.Join(" ", info.NextChecks)));
        }
    }

    /// <summary>
    /// Returns false with info null for codes outside the graphics kernel table. Otherwise it
    /// returns a new record with the padded hex code, for example 0x0000002A, and fixed hints that
    /// warn against blaming GPU hardware from the code alone.
    /// </summary>
    private static bool TryCreateGraphicsKernelSdkInfo(uint code, out DiagnosticCodeInfo? info)
    {
        if (GraphicsKernelSdkResults.TryGetValue(code, out var result))
        {
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8", CultureInfo.InvariantCulture),
                "Graphics kernel result " + result.Symbol,
                "Windows reported the official graphics kernel result " + result.Symbol + ": " + result.Message,
                "Use this with the graphics kernel, display driver, user-mode driver, presentation path, video memory allocation, DMA buffer, scheduler, adapter, window, swapchain, or composition context named near the error. The code alone does not prove that the GPU hardware is faulty.",
                new[]
                {
                    "Display, DxgKrnl, DWM, graphics driver, app graphics, monitor hotplug, mode-change, or adapter-reset events at the same timestamp",
                    "presentation, window, swapchain, desktop access, indirect display, VAIL, MPO, display timing, allocation, DMA buffer, or video memory clues",
                    "the process, adapter, user-mode driver, kernel driver, allocation, device, or window named near the result",
                },
                new[]
                {
                    "Identify the process, adapter, driver, window, allocation, or presentation operation that returned the code.",
                    "Compare the timestamp with Event logs, Reliability, GPU, Device Manager, DWM, display-driver resets, monitor changes, and app graphics logs.",
                    "For video-memory or allocation results, check workload, driver version, VRAM pressure, app graphics settings, and repeated DxgKrnl/display-driver events before treating it as hardware failure.",
                });
            return true;
        }

        info = null;
        return false;
    }
}
