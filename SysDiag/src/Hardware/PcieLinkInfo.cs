using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;

namespace Hardware;

public class PcieLinkInfo
{
    public static PcieLinkInfo Unknown { get; } = new("Unknown", "Unknown", "Unknown", "Unknown", "Unknown", "Unknown");

    public string CurrentLink { get; private set; }
    public string MaximumLink { get; private set; }
    public string LinkStatus { get; private set; }
    public string PayloadInfo { get; private set; }
    public string ExpressSpecVersion { get; private set; }
    public string AerCapability { get; private set; }

    public PcieLinkInfo(
        string currentLink,
        string maximumLink,
        string linkStatus,
        string payloadInfo,
        string expressSpecVersion,
        string aerCapability)
    {
        CurrentLink = currentLink;
        MaximumLink = maximumLink;
        LinkStatus = linkStatus;
        PayloadInfo = payloadInfo;
        ExpressSpecVersion = expressSpecVersion;
        AerCapability = aerCapability;
    }
}

/// <summary>
/// Reads the PCI Express link properties Windows keeps for a device (DEVPKEY_PciDevice_*),
/// through Win32_PnPEntity.GetDeviceProperties.
/// </summary>
public sealed class PcieLinkInfoReader : IDisposable
{
    private const string NotExposed = "Not exposed";

    private static readonly string[] PropertyKeys =
    [
        "DEVPKEY_PciDevice_CurrentLinkSpeed",
        "DEVPKEY_PciDevice_CurrentLinkWidth",
        "DEVPKEY_PciDevice_MaxLinkSpeed",
        "DEVPKEY_PciDevice_MaxLinkWidth",
        "DEVPKEY_PciDevice_CurrentPayloadSize",
        "DEVPKEY_PciDevice_MaxPayloadSize",
        "DEVPKEY_PciDevice_MaxReadRequestSize",
        "DEVPKEY_PciDevice_ExpressSpecVersion",
        "DEVPKEY_PciDevice_AERCapabilityPresent"
    ];

    private readonly ManagementClass pnpEntityClass = new("Win32_PnPEntity");
    private ManagementBaseObject? propertyRequest;

    public PcieLinkInfo Read(string deviceId)
    {
        try
        {
            var values = ReadProperties(deviceId);

            var currentSpeed = ReadUInt(values, "DEVPKEY_PciDevice_CurrentLinkSpeed");
            var currentWidth = ReadUInt(values, "DEVPKEY_PciDevice_CurrentLinkWidth");
            var maxSpeed = ReadUInt(values, "DEVPKEY_PciDevice_MaxLinkSpeed");
            var maxWidth = ReadUInt(values, "DEVPKEY_PciDevice_MaxLinkWidth");

            var linkStatus = currentSpeed is null || currentWidth is null || maxSpeed is null || maxWidth is null
                ? NotExposed
                : currentSpeed < maxSpeed || currentWidth < maxWidth
                    ? "Running below its maximum link"
                    : "Running at its maximum link";

            var specVersion = ReadUInt(values, "DEVPKEY_PciDevice_ExpressSpecVersion");
            var aer = values.TryGetValue("DEVPKEY_PciDevice_AERCapabilityPresent", out var aerValue) && aerValue is not null
                ? Convert.ToBoolean(aerValue) ? "Present" : "Not present"
                : NotExposed;

            return new PcieLinkInfo(
                FormatLink(currentSpeed, currentWidth),
                FormatLink(maxSpeed, maxWidth),
                linkStatus,
                FormatPayload(
                    ReadUInt(values, "DEVPKEY_PciDevice_CurrentPayloadSize"),
                    ReadUInt(values, "DEVPKEY_PciDevice_MaxPayloadSize"),
                    ReadUInt(values, "DEVPKEY_PciDevice_MaxReadRequestSize")),
                specVersion is null ? NotExposed : "Version " + specVersion.Value.ToString(CultureInfo.InvariantCulture),
                aer);
        }
        catch
        {
            return PcieLinkInfo.Unknown;
        }
    }

    public void Dispose()
    {
        propertyRequest?.Dispose();
        pnpEntityClass.Dispose();
    }

    private Dictionary<string, object?> ReadProperties(string deviceId)
    {
        var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        if (propertyRequest is null)
        {
            propertyRequest = pnpEntityClass.GetMethodParameters("GetDeviceProperties");
            propertyRequest["devicePropertyKeys"] = PropertyKeys;
        }

        var escapedId = deviceId.Replace("\\", "\\\\", StringComparison.Ordinal).Replace("\"", "\\\"", StringComparison.Ordinal);
        using var device = new ManagementObject($"Win32_PnPEntity.DeviceID=\"{escapedId}\"");
        using var result = device.InvokeMethod("GetDeviceProperties", propertyRequest, null);
        if (result?["deviceProperties"] is not ManagementBaseObject[] properties)
            return values;

        foreach (var property in properties)
        {
            using (property)
            {
                if (property["KeyName"]?.ToString() is { } keyName)
                    values[keyName] = property["Data"];
            }
        }

        return values;
    }

    private static uint? ReadUInt(Dictionary<string, object?> values, string key)
    {
        return values.TryGetValue(key, out var value) && value is not null ? Convert.ToUInt32(value) : null;
    }

    // Link speed codes follow the PCI Express "Supported Link Speeds" encoding: 1 = Gen 1 (2.5 GT/s), 2 = Gen 2 (5 GT/s) ...
    private static string FormatLink(uint? speed, uint? width)
    {
        if (speed is null && width is null)
            return NotExposed;

        var generation = speed switch
        {
            1 => "Gen 1 (2.5 GT/s)",
            2 => "Gen 2 (5 GT/s)",
            3 => "Gen 3 (8 GT/s)",
            4 => "Gen 4 (16 GT/s)",
            5 => "Gen 5 (32 GT/s)",
            6 => "Gen 6 (64 GT/s)",
            null => "Unknown speed",
            _ => $"Speed code {speed}"
        };

        return width is null ? generation : $"{generation} x{width}";
    }

    // Payload and read request sizes are encoded as 128 bytes shifted left by the code.
    private static string FormatPayload(uint? currentPayload, uint? maxPayload, uint? maxReadRequest)
    {
        if (currentPayload is null && maxPayload is null && maxReadRequest is null)
            return NotExposed;

        return $"{FormatSize(currentPayload)} (max {FormatSize(maxPayload)}) / {FormatSize(maxReadRequest)}";
    }

    private static string FormatSize(uint? code) =>
        code is null or > 5 ? "?" : (128u << (int)code.Value).ToString(CultureInfo.InvariantCulture) + " bytes";
}
