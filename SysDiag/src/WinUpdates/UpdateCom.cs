/*
 * Thin late-bound helpers over the Windows Update COM objects: Create resolves a ProgID and
 * instantiates it, CreateSession and CreateCollection build on it, and the Read and GetIdentity
 * methods flatten COM values into plain strings. All member access goes through dynamic, so a
 * missing property or method fails at run time rather than compile time. Objects handed out are
 * owned by the caller and are freed through Release.
 */
using System.Runtime.InteropServices;

namespace WinUpdates;

internal static class UpdateCom
{
    /// <summary>
    /// Two separate failures are reported: an unregistered ProgID throws
    /// PlatformNotSupportedException, while activation returning null throws
    /// InvalidOperationException.
    /// </summary>
    public static object Create(string programId)
        => Activator.CreateInstance(Type.GetTypeFromProgID(programId)
               ?? throw new PlatformNotSupportedException($"{programId} is unavailable."))
           ?? throw new InvalidOperationException($"Windows could not create {programId}.");

    public static object CreateSession()
    {
        var session = Create("Microsoft.Update.Session");
        dynamic instance = session;
        // The session is tagged with a client identifier before the caller receives it.
        instance.ClientApplicationID = "SysDiag";
        return session;
    }

    public static object CreateCollection(IEnumerable<object> updates)
    {
        var collection = Create("Microsoft.Update.UpdateColl");
        foreach (var update in updates)
        {
            dynamic instance = collection;
            // Updates are appended in enumeration order; an empty sequence yields an empty
            // collection.
            instance.Add(update);
        }
        return collection;
    }

    public static string ReadStrings(object collection)
    {
        dynamic values = collection;
        var segments = new List<string>();
        // Count is read once and items are fetched by zero-based index up to Count - 1.
        int count = Convert.ToInt32(values.Count);
        for (var index = 0; index < count; index++)
        {
            var value = values.Item(index);
            string text = value?.ToString() ?? string.Empty;
            // Null or blank entries are dropped and the rest trimmed, so [" A ", "", "B"] becomes
            // "A, B"; an empty collection gives an empty string.
            if (!string.IsNullOrWhiteSpace(text)) segments.Add(text.Trim());
        }
        return string.Join(", ", segments);
    }

    public static string ReadCategories(object collection)
    {
        dynamic categories = collection;
        var names = new List<string>();
        int count = Convert.ToInt32(categories.Count);
        for (var index = 0; index < count; index++)
        {
            var category = categories.Item(index);
            // Same flattening as ReadStrings, but over each item's Name property.
            string name = category.Name?.ToString() ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(name)) names.Add(name.Trim());
        }
        return string.Join(", ", names);
    }

    public static string GetIdentity(object update)
    {
        dynamic value = update;
        // Joins UpdateID and RevisionNumber, so two revisions of one update produce different
        // keys.
        return $"{value.Identity.UpdateID}:{value.Identity.RevisionNumber}";
    }

    /// <summary>
    /// Codes 0 to 5 map to names; any other value maps to "Unknown".
    /// </summary>
    public static string ResultCodeToString(int resultCode) => resultCode switch
    {
        0 => "NotStarted",
        1 => "InProgress",
        2 => "Succeeded",
        3 => "SucceededWithErrors",
        4 => "Failed",
        5 => "Aborted",
        _ => "Unknown"
    };

    public static void Release(object? value)
    {
        // FinalReleaseComObject drops every reference held by the wrapper, so no other holder may
        // use the object afterwards; null and non-COM values are ignored.
        if (value is not null && Marshal.IsComObject(value)) Marshal.FinalReleaseComObject(value);
    }
}
