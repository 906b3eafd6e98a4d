using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace LanmeRix.Plugins;

/// <summary>
/// A custom check: a JSON definition file in a plugin search folder that names what it runs, its risk and whether it needs administrator rights.
/// </summary>
public class CustomCollectorPlugin
{
    private static readonly JsonSerializerOptions DefinitionJsonOptions = new() { PropertyNameCaseInsensitive = true };

    public string Id { get; private set; } = "";
    public string Name { get; private set; } = "";
    public string Description { get; private set; } = "";
    public string Risk { get; private set; } = "Unknown";
    public bool RequiresAdmin { get; private set; }
    public bool Enabled { get; private set; } = true;
    public string Command { get; private set; } = "";
    public string Arguments { get; private set; } = "";
    public int TimeoutSeconds { get; private set; } = 60;
    public string DefinitionPath { get; private set; }
    public string DefinitionError { get; private set; } = "";
    public bool DuplicateId { get; internal set; }

    public string FolderPath => Path.GetDirectoryName(DefinitionPath) ?? "";

    private CustomCollectorPlugin(string definitionPath)
    {
        DefinitionPath = definitionPath;
    }

    public static CustomCollectorPlugin Load(string definitionPath)
    {
        var plugin = new CustomCollectorPlugin(definitionPath);
        try
        {
            var definition = JsonSerializer.Deserialize<PluginDefinition>(File.ReadAllText(definitionPath), DefinitionJsonOptions) ?? new PluginDefinition();
            plugin.Id = definition.Id?.Trim() ?? "";
            plugin.Name = definition.Name?.Trim() ?? "";
            plugin.Description = definition.Description?.Trim() ?? "";
            plugin.Risk = string.IsNullOrWhiteSpace(definition.Risk) ? "Unknown" : definition.Risk.Trim();
            plugin.RequiresAdmin = definition.RequiresAdmin;
            plugin.Enabled = definition.Enabled ?? true;
            plugin.Command = definition.Command?.Trim() ?? "";
            plugin.Arguments = definition.Arguments ?? "";
            plugin.TimeoutSeconds = definition.TimeoutSeconds is > 0 ? definition.TimeoutSeconds.Value : 60;
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
        {
            plugin.DefinitionError = exception.Message;
        }

        return plugin;
    }

    private sealed class PluginDefinition
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? Risk { get; set; }
        public bool RequiresAdmin { get; set; }
        public bool? Enabled { get; set; }
        public string? Command { get; set; }
        public string? Arguments { get; set; }
        public int? TimeoutSeconds { get; set; }
    }
}

/// <summary>
/// The custom checks found in the plugin search folders: the app's Plugins folder and the per-user SysDiag\Plugins folder.
/// </summary>
public class CustomCollectorPluginCatalog
{
    public const string PluginFolderName = "Plugins";

    public List<string> SearchFolders { get; private set; } = GetSearchFolders();
    public List<CustomCollectorPlugin> Plugins { get; private set; } = [];

    public CustomCollectorPluginCatalog()
    {
        foreach (string folder in SearchFolders.Where(Directory.Exists))
        {
            Plugins.AddRange(Directory.EnumerateFiles(folder, "*.json", SearchOption.AllDirectories)
                .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                .Select(CustomCollectorPlugin.Load));
        }

        foreach (var duplicates in Plugins.Where(plugin => plugin.Id.Length > 0).GroupBy(plugin => plugin.Id, StringComparer.OrdinalIgnoreCase).Where(group => group.Count() > 1))
        {
            foreach (CustomCollectorPlugin plugin in duplicates)
            {
                plugin.DuplicateId = true;
            }
        }
    }

    public static List<string> GetSearchFolders()
    {
        return
        [
            Path.Combine(AppContext.BaseDirectory, PluginFolderName),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SysDiag", PluginFolderName)
        ];
    }
}

/// <summary>
/// Setup issues that keep a custom check from running.
/// </summary>
public static class CustomCollectorPluginValidation
{
    public static List<string> BlockingIssues(CustomCollectorPlugin plugin)
    {
        if (plugin.DefinitionError.Length > 0)
            return ["unreadable definition (" + plugin.DefinitionError + ")"];

        List<string> issues = [];
        if (plugin.Name.Length == 0)
            issues.Add("missing name");
        if (plugin.DuplicateId)
            issues.Add("duplicate check ID " + plugin.Id);
        if (!plugin.Enabled)
            issues.Add("disabled");
        if (plugin.Command.Length == 0)
            issues.Add("missing run action");

        return issues;
    }

    public static bool HasBlockingIssue(CustomCollectorPlugin plugin)
    {
        return BlockingIssues(plugin).Count > 0;
    }
}
