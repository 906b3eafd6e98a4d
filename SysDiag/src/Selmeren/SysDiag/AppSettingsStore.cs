using System;
using System.IO;
using System.Text.Json;

namespace Selmeren.SysDiag;

/// <summary>
/// Reads the per-user SysDiag settings file (%LOCALAPPDATA%\SysDiagData\settings.json).
/// </summary>
public sealed class AppSettingsStore
{
    private const string SettingsFileName = "settings.json";

    public AppSettingsStore(string dataFolderPath)
    {
        SettingsFilePath = Path.Combine(dataFolderPath, SettingsFileName);
    }

    public string SettingsFilePath { get; }

    public AppSettings Load()
    {
        try
        {
            if (!File.Exists(SettingsFilePath))
            {
                return new AppSettings();
            }

            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsFilePath)) ?? new AppSettings();
        }
        catch (Exception ex)
        {
            App.LogException("AppSettingsStore.Load", ex);
            return new AppSettings();
        }
    }
}
