using System.Collections.Generic;

namespace Hardware;

public class PnpDeviceActionResult
{
    public bool Success { get; init; }
    public int ExitCode { get; private set; }
    public string Message { get; init; } = "";
    public string Output { get; private set; } = "";
    public string Error { get; private set; } = "";
    public string Command { get; private set; } = "";

    public PnpDeviceActionResult()
    {
    }

    public PnpDeviceActionResult(bool success, int exitCode, string output, string error, string command)
    {
        Success = success;
        ExitCode = exitCode;
        Message = success ? "Windows completed the request." : $"Windows returned result code {exitCode}.";
        Output = output;
        Error = error;
        Command = command;
    }
}

public class PnpDeviceDetailProperty
{
    public string Label { get; private set; }
    public string Key { get; private set; }
    public string Type { get; private set; }
    public string Value { get; private set; }
    public string Source { get; private set; }

    public PnpDeviceDetailProperty(string label, string key, string type, string value, string source)
    {
        Label = label;
        Key = key;
        Type = type;
        Value = value;
        Source = source;
    }
}

public class PnpDeviceDetails
{
    public string GeneralText { get; private set; }
    public string IdentifierText { get; private set; }
    public string DriverText { get; private set; }
    public string ServiceText { get; private set; }
    public string ResourcesText { get; private set; }
    public string PropertiesText { get; private set; }
    public List<PnpDeviceDetailProperty> DetailProperties { get; private set; }
    public string RawText { get; private set; }

    public PnpDeviceDetails(
        string generalText,
        string identifierText,
        string driverText,
        string serviceText,
        string resourcesText,
        string propertiesText,
        List<PnpDeviceDetailProperty> detailProperties,
        string rawText)
    {
        GeneralText = generalText;
        IdentifierText = identifierText;
        DriverText = driverText;
        ServiceText = serviceText;
        ResourcesText = resourcesText;
        PropertiesText = propertiesText;
        DetailProperties = detailProperties;
        RawText = rawText;
    }
}

public class PnpDriverPackage
{
    public string InfName { get; private set; }
    public string Provider { get; private set; }
    public string Version { get; private set; }

    public PnpDriverPackage(string infName, string provider, string version)
    {
        InfName = infName;
        Provider = provider;
        Version = version;
    }
}

public class PnpDriverPackageDetails
{
    public bool Success { get; private set; }
    public bool Found { get; private set; }
    public int ExitCode { get; private set; }
    public string InfName { get; private set; }
    public string Details { get; private set; }
    public string Error { get; private set; }
    public string Command { get; private set; }

    public PnpDriverPackageDetails(bool success, bool found, int exitCode, string infName, string details, string error, string command)
    {
        Success = success;
        Found = found;
        ExitCode = exitCode;
        InfName = infName;
        Details = details;
        Error = error;
        Command = command;
    }

    public static PnpDriverPackageDetails NotFound(string infName, string message) =>
        new(true, false, 0, infName, message, "", "");
}
