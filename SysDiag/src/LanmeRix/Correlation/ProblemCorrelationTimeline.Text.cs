using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    private static bool ContainsAny(string value, params string[] needles)
    {
        return needles.Any(needle => value.Contains(needle, StringComparison.OrdinalIgnoreCase));
    }

    private static string Trim(string value, int maximumLength)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "";
        }

        var normalized = string.Join(" ", value.Split(['\r', '\n', '\t'], StringSplitOptions.RemoveEmptyEntries)).Trim();
        return normalized.Length <= maximumLength ? normalized : normalized[..(maximumLength - 1)] + "...";
    }

    private static string FormatCount(int count, string singular)
    {
        return $"{count.ToString(CultureInfo.InvariantCulture)} {singular}" + (count == 1 ? "" : "s");
    }

    private static string FormatAge(TimeSpan age)
    {
        age = age.Duration();
        if (age < TimeSpan.FromMinutes(1))
        {
            return "less than a minute";
        }

        if (age < TimeSpan.FromHours(1))
        {
            return FormatCount((int)age.TotalMinutes, "minute");
        }

        if (age < TimeSpan.FromDays(1))
        {
            return FormatCount((int)age.TotalHours, "hour");
        }

        return FormatCount((int)age.TotalDays, "day");
    }

    private static string FormatDistinctList(IEnumerable<string> values, int visibleCount)
    {
        var distinct = values
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        var text = string.Join(", ", distinct.Take(visibleCount));
        var hiddenCount = distinct.Count - visibleCount;
        if (hiddenCount > 0)
        {
            text += ", and " + hiddenCount.ToString(CultureInfo.InvariantCulture) + " more";
        }

        return text;
    }

    private static string ExtractMessageField(string message, params string[] labels)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return string.Empty;
        }

        foreach (var label in labels)
        {
            var index = message.IndexOf(label, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                continue;
            }

            var value = message[(index + label.Length)..].TrimStart();
            var end = value.IndexOfAny(['\r', '\n']);
            value = Trim(end < 0 ? value : value[..end], 240);
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
        }

        return string.Empty;
    }

    private static string ExtractBetween(string message, string start, string end)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return string.Empty;
        }

        var startIndex = message.IndexOf(start, StringComparison.OrdinalIgnoreCase);
        if (startIndex < 0)
        {
            return string.Empty;
        }

        startIndex += start.Length;
        var endIndex = message.IndexOf(end, startIndex, StringComparison.OrdinalIgnoreCase);
        return endIndex < 0 ? string.Empty : message[startIndex..endIndex].Trim();
    }

    private static string FirstToken(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        return value.Split([' ', '\t', '\r', '\n', ',', ';'], StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;
    }

    private static string ExtractServiceName(string message)
    {
        var name = ExtractMessageField(message, "Service Name:", "Servicenaam:");
        if (string.IsNullOrWhiteSpace(name))
        {
            name = ExtractBetween(message, "The ", " service");
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            name = ExtractBetween(message, "De service ", " is ");
        }

        return name.Length > 120 ? string.Empty : name;
    }

    private static string CleanServiceName(string value)
    {
        return Trim(value, 120).Trim(' ', '.', ',', ';', ':', '"', '\'');
    }

    private static string CleanProductName(string value)
    {
        return Trim(value, 140).Trim(' ', '.', ',', ';', ':', '"', '\'');
    }

    private static string StripSourceAgreementPrefix(string title, params string[] prefixes)
    {
        foreach (var prefix in prefixes)
        {
            if (title.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return title[prefix.Length..].Trim();
            }
        }

        return title;
    }

    private static string NormalizeInsightSignature(string value)
    {
        return string.Join(" ", (value ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)).ToLowerInvariant();
    }

    private static string BuildItemSearchText(CorrelationTimelineItem item)
    {
        return item.Title + " " + item.Detail + " " + item.Evidence;
    }

    private static string BuildTimelineItemSignature(CorrelationTimelineItem item)
    {
        return NormalizeInsightSignature(item.Category + "|" + item.Source + "|" + item.Title);
    }

    private static int SeverityRank(string severity)
    {
        return severity switch
        {
            "Critical" => 0,
            "Error" => 1,
            "Warning" => 2,
            "Info" => 3,
            _ => 4
        };
    }

    private static bool IsProblemSeverity(string severity)
    {
        return severity is "Critical" or "Error";
    }

    private static bool IsLikelyUpdateFailureText(string message)
    {
        return ContainsAny(message,
            "failed", "failure", "could not", "couldn't", "error 0x", "aborted", "with errors",
            "rolled back", "rollback", "reverting", "undoing changes", "mislukt");
    }

    private static string ExtractUpdateIdentity(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return string.Empty;
        }

        var kb = Regex.Match(message, @"\bKB\d{6,8}\b", RegexOptions.IgnoreCase);
        if (kb.Success)
        {
            return kb.Value.ToUpperInvariant();
        }

        var tail = ExtractMessageField(message, "following update");
        var separator = tail.IndexOf(':');
        return separator < 0 ? string.Empty : Trim(tail[(separator + 1)..], 140).Trim(' ', '.', ',', ';', '"', '\'');
    }

    private static bool IsApplicationRuntimeNoiseText(string text)
    {
        return ContainsAny(text,
            "Failed to bind to address", "address already in use", "socketadres",
            "BadHttpRequestException", "request body timed out", "MinRequestBodyDataRate",
            "Response status code does not indicate success",
            "Microsoft.AspNetCore", "Microsoft.Extensions.Hosting", "Kestrel");
    }
}
