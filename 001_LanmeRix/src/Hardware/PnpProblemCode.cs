namespace Hardware;

/// <summary>
/// Short Device Manager wording for a configuration problem code (Win32_PnPEntity.ConfigManagerErrorCode).
/// </summary>
public static class PnpProblemCode
{
    private const uint Disabled = 22;

    public static string GetSeverity(uint code) => code switch
    {
        0 => "OK",
        Disabled => "Disabled",
        _ => "Error"
    };

    public static string GetMessage(uint code) => code switch
    {
        0 => "This device is working properly.",
        Disabled => $"This device is disabled. (Code {code})",
        _ => $"Windows reports a problem with this device. (Code {code})"
    };

    public static string GetRecommendedAction(uint code) => code switch
    {
        0 => "No action needed.",
        Disabled => "Enable the device if it should be in use.",
        _ => "Open the device details, check the driver provider and version, then restart the device or reinstall its driver."
    };
}
