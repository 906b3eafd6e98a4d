/*
 * Shared text helpers that every disk section uses to turn raw values into display strings. Values
 * are turned into text with the invariant culture, and blank results fall back to fixed
 * placeholders. Sizes are scaled in steps of 1024. The helpers also normalize keys, flatten
 * messages to one line and infer a vendor name.
 */
using System;
using System.Globalization;
using System.Text;

namespace Disks;

internal static class DiskText
{
    /// <summary>
    /// Binary units: 1 KB is 1024 bytes, 1 MB is 1024², and 1 GB is 1024³.
    /// </summary>
    private const decimal OneKilobyte = 1024m;
    private const decimal OneMegabyte = 1024m * 1024m;
    private const decimal OneGigabyte = 1024m * 1024m * 1024m;

    /// <summary>
    /// Null, empty or whitespace-only text gives fallback, and any other text is trimmed. Because
    /// the culture is invariant, 42.5 prints as "42.5" on every machine.
    /// </summary>
    public static string OrUnknown(object? value, string fallback = "Unknown")
    {
        string? text = value is null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        return string.IsNullOrWhiteSpace(text) ? fallback : text.Trim();
    }

    public static string OrUnavailable(object? value) =>
        OrUnknown(value, "Unavailable");

    public static string FormatBoolean(bool? value) =>
        value is null ? "Unknown" : value.Value ? "Yes" : "No";

    public static string FormatTemperature(object? value) =>
        value is null ? "Unavailable" : $"{OrUnknown(value, "Unavailable")} C";

    public static string FormatPercentage(object? value) =>
        value is null ? "Unavailable" : $"{OrUnknown(value, "Unavailable")}%";

    public static string FormatHours(object? value) =>
        value is null ? "Unavailable" : $"{OrUnknown(value, "Unavailable")} h";

    /// <summary>
    /// Picks the largest unit that the value reaches. For example, 1610612736 → "1.5 GB", 1536 →
    /// "1.5 KB" and 500 → "500 B". The "0.##" format keeps at most two decimals, drops trailing
    /// zeros, and uses the current culture's decimal separator.
    /// </summary>
    public static string FormatStorageSize(object? value)
    {
        ulong? bytes = ToUInt64(value);
        if (bytes is null)
            return "Unavailable";

        // decimal keeps the division exact enough for the two-decimal display, even at the top of
        // the ulong range.
        decimal number = bytes.Value;
        if (number >= OneGigabyte)
            return $"{number / OneGigabyte:0.##} GB";
        if (number >= OneMegabyte)
            return $"{number / OneMegabyte:0.##} MB";
        if (number >= OneKilobyte)
            return $"{number / OneKilobyte:0.##} KB";

        return $"{bytes.Value} B";
    }

    /// <summary>
    /// Returns null rather than throwing when a value cannot be converted. For example, -1 or a
    /// non-numeric string falls into the catch, and callers then show "Unavailable".
    /// </summary>
    public static ulong? ToUInt64(object? value)
    {
        try
        {
            return value is null ? null : Convert.ToUInt64(value, CultureInfo.InvariantCulture);
        }
        catch
        {
            return null;
        }
    }

    public static bool IsNullOrWhiteSpace(string? value) =>
        string.IsNullOrWhiteSpace(value);

    /// <summary>
    /// Keeps only letters and digits, in uppercase, e.g. "(Standard disk drives)" →
    /// "STANDARDDISKDRIVES", and blank input gives "". The result is used for matching that ignores
    /// spacing and punctuation.
    /// </summary>
    public static string NormalizeKey(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        StringBuilder builder = new(value.Length);
        foreach (char character in value)
        {
            if (char.IsLetterOrDigit(character))
                builder.Append(char.ToUpperInvariant(character));
        }

        return builder.ToString();
    }

    /// <summary>
    /// Replaces carriage returns and line feeds with spaces so that a message fits on one row. A
    /// "\r\n" pair becomes two spaces. Blank input gives "No message".
    /// </summary>
    public static string CleanMessage(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "No message";

        return value
            .Replace('\r', ' ')
            .Replace('\n', ' ')
            .Trim();
    }

    /// <summary>
    /// A specific manufacturer is returned as it stands, trimmed. A generic or blank one makes the
    /// first space-separated word of the model the vendor, e.g. model "XYZ SSD 1TB" → "XYZ". With
    /// no usable model, the result is "Unknown".
    /// </summary>
    public static string InferVendor(string? manufacturer, string? model)
    {
        if (!IsGenericManufacturer(manufacturer))
            return OrUnknown(manufacturer);

        if (string.IsNullOrWhiteSpace(model))
            return "Unknown";

        string[] parts = model.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length == 0 ? "Unknown" : parts[0].Trim();
    }

    /// <summary>
    /// Empty keys count as generic, and so does any key that contains either spelling checked below
    /// after normalizing.
    /// </summary>
    private static bool IsGenericManufacturer(string? manufacturer)
    {
        string key = NormalizeKey(manufacturer);
        return key.Length == 0 ||
               key.Contains("STANDARD", StringComparison.Ordinal) ||
               key.Contains("STANDAARD", StringComparison.Ordinal);
    }
}
