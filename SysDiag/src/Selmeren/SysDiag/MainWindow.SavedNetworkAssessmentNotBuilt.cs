/*
 * Restores a saved network diagnostics assessment from stored JSON. The raw text comes from the
 * app settings first and from local application settings as a fallback, and it is parsed
 * leniently. The result is an assessment with a rebuilt report and a session kind, which may be
 * taken from the root object when the diagnostics report none. Any parsing failure yields null
 * instead of an exception, and the case-insensitive property helpers accept any casing of the
 * saved keys.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.UI.Xaml.Controls;
using NetworkDiagnostics;
using Windows.Storage;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    private void RestoreSavedNetworkAssessment()
    {
        // Without a usable cache nothing is shown; with one, only the status message uses the
        // loaded data here, formatted with the general date/time pattern.
        if (!TryLoadSavedNetworkCache(out var cachedData))
        {
            return;
        }

        ApplyNetworkCacheStatus(
            $"Loaded saved network diagnostics from {cachedData.FetchedAt:G}. Click Refresh to update.",
            InfoBarSeverity.Informational);
    }

    private NetworkDiagnosticsAssessmentResult LoadNetworkDiagnosticsAssessment(bool forceRefresh)
    {
        return new NetworkDiagnosticsAssessmentResult();
    }

    private bool TryLoadSavedNetworkCache(out NetworkDiagnosticsAssessmentResult data)
    {
        data = null;

        var settings = settingsStore.Load();
        var rawCache = settings.NetworkCacheDataJson;
        if (string.IsNullOrWhiteSpace(rawCache))
        {
            // Local settings are read only when the settings store holds no JSON; a non-string
            // value there reads as null and ends the load.
            rawCache = ApplicationData.Current.LocalSettings.Values[NetworkCacheDataKey] as string;
        }

        if (string.IsNullOrWhiteSpace(rawCache))
        {
            return false;
        }

        // Text that exists but fails to parse still returns false, with data left null.
        data = TryParseSavedNetworkCache(rawCache);
        return data is not null;
    }

    private static NetworkDiagnosticsAssessmentResult TryParseSavedNetworkCache(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(raw);
            // The diagnostics payload must sit under a root property named Diagnostics in any
            // casing; anything else is treated as no cache.
            if (!TryGetObjectPropertyIgnoreCase(document.RootElement, "Diagnostics", out var diagnosticsElement))
            {
                return null;
            }

            var json = diagnosticsElement.GetRawText();
            // These options accept trailing commas, comments and any property casing in the saved
            // payload.
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                DefaultIgnoreCondition = JsonIgnoreCondition.Never
            };

            var diagnostics = JsonSerializer.Deserialize<NetworkDiagnosticsResult>(json, options);
            if (diagnostics is null)
            {
                return null;
            }

            // A missing or unparseable FetchedAt falls back to the current UTC time, so such a
            // cache is reported as just fetched.
            var savedAt = DateTimeOffset.TryParse(
                TryGetObjectPropertyStringIgnoreCase(document.RootElement, "FetchedAt"),
                out var parsed)
                ? parsed
                : DateTimeOffset.UtcNow;
            var recomputedKind = diagnostics.EffectiveSessionKind;

            // The root-level session kind is consulted only when the deserialized diagnostics
            // report Unknown. Its names are tried in order, and the first present string, number
            // or boolean wins.
            if (recomputedKind == NetworkSessionKinds.Unknown &&
                !string.IsNullOrWhiteSpace(
                    TryGetObjectPropertyStringIgnoreCase(document.RootElement, "SessionKind", "effectiveSessionKind", "EffectiveSessionKind", "sessionKind", "session_kind")))
            {
                var fallbackKind = TryGetObjectPropertyStringIgnoreCase(document.RootElement, "SessionKind", "effectiveSessionKind", "EffectiveSessionKind", "sessionKind", "session_kind")
                    ?? TryGetObjectPropertyStringIgnoreCase(document.RootElement, "EffectiveSessionKind");
                // A fallback equal to Unknown in any casing is ignored, leaving the diagnostics
                // unchanged.
                if (!string.IsNullOrWhiteSpace(fallbackKind) && !fallbackKind.Equals(NetworkSessionKinds.Unknown, StringComparison.OrdinalIgnoreCase))
                {
                        diagnostics.EffectiveSessionKind = fallbackKind;
                        recomputedKind = fallbackKind;
                }
            }

            // SessionKind is not left blank: an empty or whitespace kind becomes Unknown.
            return new NetworkDiagnosticsAssessmentResult
            {
                FetchedAt = savedAt,
                Diagnostics = diagnostics,
                Report = BuildNetworkDiagnosticsReport(diagnostics, null),
                SessionKind = string.IsNullOrWhiteSpace(recomputedKind)
                    ? NetworkSessionKinds.Unknown
                    : recomputedKind,
                ReportText = NormalizeNetworkReportText(
                    TryGetObjectPropertyStringIgnoreCase(document.RootElement, "Report"),
                    BuildNetworkDiagnosticsReport(diagnostics, null))
            };
        }
        catch
        {
            // Malformed JSON, or a value of the wrong type for the diagnostics model, ends here as
            // null.
            return null;
        }
    }

    /// <summary>
    /// Returns the first property whose name matches ignoring case, so with duplicate keys the
    /// earliest one wins; a non-object root gives false.
    /// </summary>
    private static bool TryGetObjectPropertyIgnoreCase(JsonElement root, string expectedName, out JsonElement value)
    {
        value = default;
        if (root.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        foreach (var property in root.EnumerateObject())
        {
            if (string.Equals(property.Name, expectedName, StringComparison.OrdinalIgnoreCase))
            {
                value = property.Value;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tries each name in order and returns the first present property that is a string, number or
    /// boolean; a property of another kind, such as null or an object, is skipped and the next name
    /// is tried. Numbers and booleans come back as their JSON text, so {"sessionKind": 5} yields
    /// "5". When nothing is found the result is an empty string, not null.
    /// </summary>
    private static string TryGetObjectPropertyStringIgnoreCase(JsonElement root, params string[] expectedNames)
    {
        if (root.ValueKind != JsonValueKind.Object)
        {
            return string.Empty;
        }

        foreach (var expectedName in expectedNames)
        {
            if (TryGetObjectPropertyIgnoreCase(root, expectedName, out var value))
            {
                if (value.ValueKind == JsonValueKind.String)
                {
                    return value.GetString() ?? string.Empty;
                }

                if (value.ValueKind is JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False)
                {
                    return value.ToString();
                }
            }
        }

        return string.Empty;
    }
}
