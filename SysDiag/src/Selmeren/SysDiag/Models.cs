/*
 * Holds the plain data types the window binds to or persists. They cover user settings with their
 * defaults, rows for the process, disk and storage lists, quick-action and summary tiles, and a
 * suggestion with a per-title query lookup. The rest are immutable records for assistant answers
 * and guided-tour steps with their on-screen placement.
 */
using System.Collections.Generic;

namespace Selmeren.SysDiag;

/// <summary>
/// Settings kept by the settings store. NetworkCacheDataJson is the first place the saved network
/// cache is read from, and local application settings are used only when it is blank.
/// </summary>
public sealed class AppSettings
{
    public bool ShowAiAssistant { get; set; } = true;
    public int PreferredWindowWidth { get; set; } = 900;
    public int PreferredWindowHeight { get; set; } = 700;
    /// <summary>
    /// These options hold number- and boolean-like values as strings, so readers must parse "10"
    /// and "false" themselves.
    /// </summary>
    public string VolumeStep { get; set; } = "10";
    public string ResetTemperatureUnitsOnLaunch { get; set; } = "false";
    public bool HideDailyOpenPopups { get; set; } = false;
    public string PreferredRootFolder { get; set; } = "";
    /// <summary>
    /// Defaults are int.MinValue for position and 0 for size, and code reading them has to tell
    /// these defaults apart from saved values.
    /// </summary>
    public int LastSavedWindowX { get; set; } = int.MinValue;
    public int LastSavedWindowY { get; set; } = int.MinValue;
    public int LastSavedWindowWidth { get; set; } = 0;
    public int LastSavedWindowHeight { get; set; } = 0;
    /// <summary>
    /// The ratio defaults are NaN, which compares unequal to every value, including itself, so a
    /// default must be detected with double.IsNaN, not ==.
    /// </summary>
    public double LastSavedTemperatureOverlayRatio { get; set; } = double.NaN;
    public double LastSavedDetailsProcessPanelTopOverlayRatio { get; set; } = double.NaN;
    public double LastSavedDetailsProcessPanelLeftOverlayRatio { get; set; } = double.NaN;
    public double LastSavedDetailsProcessPanelWidthOverlayRatio { get; set; } = double.NaN;
    public double LastSavedDetailsProcessPanelHeightOverlayRatio { get; set; } = double.NaN;
    public string NetworkCacheDataJson { get; set; } = "";
    public DateTimeOffset? NetworkCacheSavedAt { get; set; }
}

public sealed class ProcessItem
{
    public int Id { get; set; }
    public double Cpu { get; set; }
    public double WorkingSet { get; set; }
    public double PrivateMemory { get; set; }
    public string ProcessName { get; set; } = "";
}

public sealed class ListDiskEntry
{
    public string Name { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Target { get; set; } = "";
    public string Size { get; set; } = "";
    public string Details { get; set; } = "";
    public string Glyph { get; set; } = "";
    public string Status { get; set; } = "";
}

public sealed class BestAppSuggestion
{
    public BestAppSuggestion(bool supported, string title, string header, string body, IDictionary<string, string> queries)
    {
        Supported = supported;
        Title = title;
        Header = header;
        Body = body;
        Queries = queries;
    }

    public bool Supported { get; }
    public string Title { get; }
    public string Header { get; }
    public string Body { get; }
    public IDictionary<string, string> Queries { get; }
    /// <summary>
    /// Looks up the query by the suggestion's Title using the dictionary's own key comparer, and
    /// yields an empty string when no entry matches.
    /// </summary>
    public string QueryUri => Queries.TryGetValue(Title, out var value) ? value : "";
}

public sealed class StorageFileEntry
{
    public string Name { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Location { get; set; } = "";
    public long Size { get; set; }
    public DateTime Modified { get; set; }
}

public sealed class QuickAction
{
    /// <summary>
    /// State defaults to "Ready" when not supplied; every value is fixed at construction.
    /// </summary>
    public QuickAction(string id, string title, string detail, string glyph, string delphiEquivalent, string decompiledEquivalent, string state = "Ready")
    {
        Id = id;
        Title = title;
        Detail = detail;
        Glyph = glyph;
        DelphiEquivalent = delphiEquivalent;
        DecompiledEquivalent = decompiledEquivalent;
        State = state;
    }

    public string Id { get; }
    public string Title { get; }
    public string Detail { get; }
    public string Glyph { get; }
    public string DelphiEquivalent { get; }
    public string DecompiledEquivalent { get; }
    public string State { get; }
}

public sealed class SummaryItem
{
    public SummaryItem(string icon, string title, string value)
    {
        Icon = icon;
        Title = title;
        Value = value;
    }

    public string Icon { get; }
    public string Title { get; }
    public string Value { get; }
}

public sealed record AssistantAnswer(string Title, string Message, string NavigationTag, string PoseFile);

/// <summary>
/// One guided-tour step: the page to navigate to, the text and pose to show, the spot that places
/// the highlight, bubble and card, and the name of the targeted element.
/// </summary>
public sealed record AssistantTourStep(
    string NavigationTag,
    string Title,
    string Message,
    string Hint,
    string PoseFile,
    AssistantTourSpot Spot,
    string TargetElementName);

/// <summary>
/// Layout values for one step: a target rectangle, the bubble origin, the connector line's
/// endpoints, the image position and width, and the card origin.
/// </summary>
public sealed record AssistantTourSpot(
    double TargetLeft,
    double TargetTop,
    double TargetWidth,
    double TargetHeight,
    double BubbleLeft,
    double BubbleTop,
    string TargetTitle,
    string TargetLabel,
    double LineStartX,
    double LineStartY,
    double LineEndX,
    double LineEndY,
    double ImageLeft,
    double ImageTop,
    double ImageWidth,
    double CardLeft,
    double CardTop);

/// <summary>
/// Text for the start, detail and action stages of a page tour, each with a title, message, hint
/// and target element name.
/// </summary>
public sealed record AssistantPageTourNarrative(
    string StartTitle,
    string StartMessage,
    string StartHint,
    string DetailTitle,
    string DetailMessage,
    string DetailHint,
    string ActionTitle,
    string ActionMessage,
    string ActionHint,
    string StartTarget,
    string DetailTarget,
    string ActionTarget);
