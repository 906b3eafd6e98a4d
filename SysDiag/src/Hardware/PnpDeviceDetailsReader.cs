/*
 * Gathers diagnostic details for one Plug and Play device, identified by its instance ID, from two
 * sources. The first is a single WMI query each against Win32_PnPEntity and Win32_PnPSignedDriver.
 * The second is seven `/enum-devices` runs through PnpUtilRunner. WMI rows become case-insensitive
 * string dictionaries, and each command result becomes a titled text section. Read then assembles
 * labelled text blocks, a raw dump of every command run, and a list of detail properties. That
 * list merges the WMI fields, a recommended action derived from the configuration error code, and
 * entries parsed from the `/properties` output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using ManagementObject = System.Management.ManagementObject;

namespace Hardware;

public class PnpDeviceDetailsReader
{
    /// <summary>
    /// Each detail property carries one of these source strings, so entries with the same label
    /// from WMI, the parsed property store, or the computed recommendation stay distinguishable.
    /// </summary>
    private const string WindowsDeviceInventorySource = "Windows device inventory";
    private const string WindowsDevicePropertySource = "Windows device property store";
    private const string SysDiagRecommendationSource = "SysDiag recommendation";

    public async Task<PnpDeviceDetails> Read(string instanceId)
    {
        // Both WMI reads run synchronously before the first await. When no object matches, the
        // dictionary is empty and every Append and Add helper below skips its keys.
        var entity = ReadWmiObject("Win32_PnPEntity", "DeviceID", instanceId);
        var driver = ReadWmiObject("Win32_PnPSignedDriver", "DeviceID", instanceId);

        // The commands are awaited one after another, never concurrently. Their results are passed
        // to BuildRawText in this same order.
        var basic = await RunEnumDevices(instanceId);
        var deviceIds = await RunEnumDevices(instanceId, "/deviceids");
        var relations = await RunEnumDevices(instanceId, "/relations");
        var services = await RunEnumDevices(instanceId, "/services", "/stack");
        var drivers = await RunEnumDevices(instanceId, "/drivers");
        var resources = await RunEnumDevices(instanceId, "/resources");
        // The `/properties` result is used twice: as formatted text for one block, and as input to
        // ParsePnpUtilProperties for the structured detail list.
        var properties = await RunEnumDevices(instanceId, "/properties");

        return new PnpDeviceDetails(
            BuildGeneralText(entity, basic),
            BuildIdentifierText(entity, deviceIds, relations),
            BuildDriverText(driver, drivers),
            BuildServiceText(entity, services),
            BuildCommandText(resources),
            BuildCommandText(properties),
            BuildDetailProperties(entity, driver, properties),
            BuildRawText(basic, deviceIds, relations, services, drivers, resources, properties));
    }

    private static Task<PnpUtilResult> RunEnumDevices(string instanceId, params string[] flags)
    {
        // Capacity is the three fixed arguments plus the flags. For example, the `/services
        // /stack` call yields five arguments.
        var arguments = new List<string>(3 + flags.Length)
        {
            "/enum-devices",
            "/instanceid",
            instanceId,
        };
        arguments.AddRange(flags);
        return PnpUtilRunner.RunAsync(arguments.ToArray());
    }

    private static Dictionary<string, string> ReadWmiObject(string className, string keyName, string keyValue)
    {
        // Keys are compared case-insensitively, so lookups such as "DeviceID" match whatever
        // casing WMI reports for property names.
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // The instance ID goes inside a quoted WQL literal, so backslashes are doubled and single
        // quotes doubled. For example, `A\B'C` becomes `A\\B''C`.
        var query = $"{keyName} = '{EscapeWqlValue(keyValue)}'";
        using var searcher = new ManagementObjectSearcher($"SELECT * FROM {className} WHERE {query}");

        // Only the first returned object is read. The break stops after its properties, so any
        // further matches are ignored.
        foreach (ManagementObject item in searcher.Get())
        {
            foreach (PropertyData property in item.Properties)
                values[property.Name] = FormatWmiValue(property.Value);
            break;
        }

        return values;
    }

    private static string BuildGeneralText(Dictionary<string, string> entity, PnpUtilResult basic)
    {
        var builder = new StringBuilder();
        AppendProperty(builder, entity, "Name");
        AppendProperty(builder, entity, "DeviceID", "Instance ID");
        AppendProperty(builder, entity, "Manufacturer");
        AppendProperty(builder, entity, "PNPClass", "Class");
        AppendProperty(builder, entity, "ClassGuid", "Class GUID");
        AppendProperty(builder, entity, "Status");
        AppendProperty(builder, entity, "ConfigManagerErrorCode", "Configuration code");
        // The recommendation line follows the configuration code line. It is emitted whenever the
        // code parses, including a code of 0.
        AppendProblemRecommendation(builder, entity);
        AppendProperty(builder, entity, "ConfigManagerUserConfig", "User configured");
        AppendProperty(builder, entity, "Present");
        AppendProperty(builder, entity, "Caption");
        AppendProperty(builder, entity, "Description");
        // BuildCommandText always returns at least its status line, so this section is never
        // skipped.
        AppendSection(builder, "Windows device summary", BuildCommandText(basic));
        return builder.ToString().Trim();
    }

    private static string BuildIdentifierText(Dictionary<string, string> entity, PnpUtilResult deviceIds, PnpUtilResult relations)
    {
        var builder = new StringBuilder();
        AppendProperty(builder, entity, "DeviceID", "Instance ID");
        AppendProperty(builder, entity, "HardwareID", "Hardware IDs");
        AppendProperty(builder, entity, "CompatibleID", "Compatible IDs");
        AppendProperty(builder, entity, "ClassGuid", "Class GUID");
        AppendSection(builder, "Windows device identifiers", BuildCommandText(deviceIds));
        AppendSection(builder, "Parent and child relations", BuildCommandText(relations));
        return builder.ToString().Trim();
    }

    private static string BuildDriverText(Dictionary<string, string> driver, PnpUtilResult drivers)
    {
        var builder = new StringBuilder();
        AppendProperty(builder, driver, "DeviceName");
        AppendProperty(builder, driver, "FriendlyName");
        AppendProperty(builder, driver, "Manufacturer");
        AppendProperty(builder, driver, "DriverProviderName");
        AppendProperty(builder, driver, "DriverVersion");
        AppendProperty(builder, driver, "DriverDate");
        AppendProperty(builder, driver, "InfName", "INF name");
        AppendProperty(builder, driver, "DriverName");
        AppendProperty(builder, driver, "IsSigned");
        AppendProperty(builder, driver, "Signer");
        AppendProperty(builder, driver, "DeviceClass");
        AppendSection(builder, "Matching and installed drivers", BuildCommandText(drivers));
        return builder.ToString().Trim();
    }

    private static string BuildServiceText(Dictionary<string, string> entity, PnpUtilResult services)
    {
        var builder = new StringBuilder();
        AppendProperty(builder, entity, "Service");
        AppendProperty(builder, entity, "SystemName");
        AppendProperty(builder, entity, "Status");
        AppendProperty(builder, entity, "ErrorDescription");
        AppendSection(builder, "Device services and stack", BuildCommandText(services));
        return builder.ToString().Trim();
    }

    /// <summary>
    /// Every result gets the same title, so the raw text is a sequence of identically headed
    /// sections, one per command, in argument order.
    /// </summary>
    private static string BuildRawText(params PnpUtilResult[] results)
    {
        var builder = new StringBuilder();
        foreach (var result in results)
            AppendSection(builder, "Windows device details", BuildCommandText(result));

        return builder.ToString().Trim();
    }

    private static List<PnpDeviceDetailProperty> BuildDetailProperties(
        Dictionary<string, string> entity,
        Dictionary<string, string> driver,
        PnpUtilResult properties)
    {
        var details = new List<PnpDeviceDetailProperty>();
        // WMI-derived entries come first, in this fixed order. Keys that are missing or blank
        // produce no entry.
        AddDetailProperty(details, entity, "Name", "Device description", WindowsDeviceInventorySource);
        AddDetailProperty(details, entity, "DeviceID", "Device instance path", WindowsDeviceInventorySource);
        AddDetailProperty(details, entity, "HardwareID", "Hardware Ids", WindowsDeviceInventorySource);
        AddDetailProperty(details, entity, "CompatibleID", "Compatible Ids", WindowsDeviceInventorySource);
        AddDetailProperty(details, entity, "Manufacturer", "Manufacturer", WindowsDeviceInventorySource);
        AddDetailProperty(details, entity, "PNPClass", "Class", WindowsDeviceInventorySource);
        AddDetailProperty(details, entity, "ClassGuid", "Class GUID", WindowsDeviceInventorySource);
        AddDetailProperty(details, entity, "Service", "Service", WindowsDeviceInventorySource);
        AddDetailProperty(details, entity, "Status", "Status", WindowsDeviceInventorySource);
        AddDetailProperty(details, entity, "ConfigManagerErrorCode", "Configuration problem code", WindowsDeviceInventorySource);
        // Placed directly after the problem code entry so the recommendation sits beside the code
        // it was derived from.
        AddProblemRecommendationDetail(details, entity);
        AddDetailProperty(details, driver, "InfName", "INF name", WindowsDeviceInventorySource);
        AddDetailProperty(details, driver, "DriverProviderName", "Driver provider", WindowsDeviceInventorySource);
        AddDetailProperty(details, driver, "DriverVersion", "Driver version", WindowsDeviceInventorySource);
        AddDetailProperty(details, driver, "DriverDate", "Driver date", WindowsDeviceInventorySource);
        AddDetailProperty(details, driver, "Signer", "Driver signer", WindowsDeviceInventorySource);
        // Parsed store entries are appended after the WMI ones without de-duplication. The same
        // label, such as "Device description", can therefore appear twice with different sources.
        details.AddRange(ParsePnpUtilProperties(properties.Output));

        return details;
    }

    private static void AddDetailProperty(
        List<PnpDeviceDetailProperty> details,
        Dictionary<string, string> values,
        string key,
        string label,
        string source)
    {
        // Missing keys and whitespace-only values are dropped rather than listed as empty.
        if (!values.TryGetValue(key, out var value) || string.IsNullOrWhiteSpace(value))
            return;

        // Trimming removes the two-space indent FormatWmiValue puts before the first array item.
        // Later items keep their line breaks and indents. WMI entries have no type, so an empty
        // string is stored.
        details.Add(new PnpDeviceDetailProperty(label, key, "", value.Trim(), source));
    }

    private static void AppendProblemRecommendation(StringBuilder builder, Dictionary<string, string> entity)
    {
        if (!TryGetProblemCode(entity, out var code))
            return;

        builder.AppendLine($"Recommended action: {PnpProblemCode.GetRecommendedAction(code)}");
    }

    private static void AddProblemRecommendationDetail(
        List<PnpDeviceDetailProperty> details,
        Dictionary<string, string> entity)
    {
        if (!TryGetProblemCode(entity, out var code))
            return;

        details.Add(new PnpDeviceDetailProperty(
            "Recommended action",
            "SysDiag.RecommendedAction",
            "",
            PnpProblemCode.GetRecommendedAction(code),
            SysDiagRecommendationSource));
    }

    private static bool TryGetProblemCode(Dictionary<string, string> entity, out uint code)
    {
        code = 0;
        // Succeeds only if the key exists and its trimmed text parses as an unsigned integer.
        // Otherwise no recommendation is produced in either text or details.
        return entity.TryGetValue("ConfigManagerErrorCode", out var value) && uint.TryParse(value.Trim(), out code);
    }

    internal static List<PnpDeviceDetailProperty> ParsePnpUtilProperties(string output)
    {
        var details = new List<PnpDeviceDetailProperty>();
        string? key = null;
        var type = "";
        var value = new StringBuilder();

        // Output is treated as a sequence of header lines, each followed by zero or more value
        // lines. A property is emitted when the next header starts or when the output ends.
        foreach (var rawLine in output.Split(["\r\n", "\n"], StringSplitOptions.None))
        {
            var line = rawLine.TrimEnd();
            // A new header closes the property being collected before the header's own key and
            // type replace it.
            if (TryParsePnpPropertyHeader(line, out var nextKey, out var nextType))
            {
                AddCurrentPnpUtilProperty(details, key, type, value);
                key = nextKey;
                type = nextType;
                value.Clear();
                continue;
            }

            // Lines before the first header, such as a banner or device summary, belong to no
            // property and are discarded.
            if (key is null)
                continue;

            // Value lines are trimmed and blank lines dropped. A multi-line value keeps one item
            // per line with no indentation.
            var detailLine = line.Trim();
            if (detailLine.Length > 0)
                value.AppendLine(detailLine);
        }

        // Flushes the last property, which no later header closed. With no header at all, key is
        // still null and nothing is added.
        AddCurrentPnpUtilProperty(details, key, type, value);
        return details;
    }

    private static bool TryParsePnpPropertyHeader(string line, out string key, out string type)
    {
        key = "";
        type = "";

        var trimmed = line.Trim();
        // Cheap pre-check: a header must end with a colon and contain a bracket somewhere.
        if (!trimmed.EndsWith(":", StringComparison.Ordinal) || !trimmed.Contains("[", StringComparison.Ordinal))
            return false;

        // LastIndexOf lets keys that themselves contain brackets parse. For `{guid} [3]
        // [UInt32]:`, the key is `{guid} [3]` and the type is `UInt32`. An index of 0 would leave
        // an empty key, so it is rejected.
        var bracketStart = trimmed.LastIndexOf(" [", StringComparison.Ordinal);
        if (bracketStart < 1)
            return false;

        // The closing `]:` must come after the opening ` [`, otherwise the bracket pair is out of
        // order.
        var bracketEnd = trimmed.LastIndexOf("]:", StringComparison.Ordinal);
        if (bracketEnd <= bracketStart)
            return false;

        key = trimmed[..bracketStart].Trim();
        // The +2 skips the space and the opening bracket. For `DEVPKEY_Device_Class [String]:`,
        // the type is `String`.
        type = trimmed[(bracketStart + 2)..bracketEnd].Trim();
        return key.Length > 0;
    }

    private static void AddCurrentPnpUtilProperty(
        List<PnpDeviceDetailProperty> details,
        string? key,
        string type,
        StringBuilder value)
    {
        // Whitespace keys are rejected, so the first flush call, made before any header has been
        // seen, adds nothing.
        if (string.IsNullOrWhiteSpace(key))
            return;

        var text = value.ToString().Trim();
        // A header with no value lines still produces an entry, shown as "(empty)" rather than
        // omitted.
        if (string.IsNullOrWhiteSpace(text))
            text = "(empty)";

        details.Add(new PnpDeviceDetailProperty(
            GetFriendlyPnpPropertyName(key),
            key,
            type,
            text,
            WindowsDevicePropertySource));
    }

    /// <summary>
    /// Matching is exact and case-sensitive. Any key not listed is returned unchanged and shown
    /// under its raw name.
    /// </summary>
    private static string GetFriendlyPnpPropertyName(string key) => key switch
    {
        "DEVPKEY_Device_DeviceDesc" => "Device description",
        "DEVPKEY_Device_HardwareIds" => "Hardware Ids",
        "DEVPKEY_Device_CompatibleIds" => "Compatible Ids",
        "DEVPKEY_Device_Service" => "Service",
        "DEVPKEY_Device_Class" => "Class",
        "DEVPKEY_Device_ClassGuid" => "Class GUID",
        "DEVPKEY_Device_Driver" => "Driver key",
        "DEVPKEY_Device_Manufacturer" => "Manufacturer",
        "DEVPKEY_Device_FriendlyName" => "Friendly name",
        "DEVPKEY_Device_LocationInfo" => "Location information",
        "DEVPKEY_Device_InstanceId" => "Device instance path",
        "DEVPKEY_Device_Parent" => "Parent",
        "DEVPKEY_Device_Children" => "Children",
        "DEVPKEY_Device_Siblings" => "Siblings",
        "DEVPKEY_Device_ProblemCode" => "Problem code",
        "DEVPKEY_Device_ProblemStatus" => "Problem status",
        "DEVPKEY_Device_DevNodeStatus" => "Device node status",
        "DEVPKEY_Device_HasProblem" => "Has problem",
        "DEVPKEY_Device_IsPresent" => "Is present",
        "DEVPKEY_Device_IsRebootRequired" => "Reboot required",
        "DEVPKEY_PciDevice_CurrentPayloadSize" => "PCIe current payload size",
        "DEVPKEY_PciDevice_MaxPayloadSize" => "PCIe max payload size",
        "DEVPKEY_PciDevice_MaxReadRequestSize" => "PCIe max read request size",
        "DEVPKEY_PciDevice_CurrentLinkSpeed" => "PCIe current link speed",
        "DEVPKEY_PciDevice_CurrentLinkWidth" => "PCIe current link width",
        "DEVPKEY_PciDevice_MaxLinkSpeed" => "PCIe max link speed",
        "DEVPKEY_PciDevice_MaxLinkWidth" => "PCIe max link width",
        "DEVPKEY_PciDevice_ExpressSpecVersion" => "PCIe express spec version",
        "DEVPKEY_PciDevice_AERCapabilityPresent" => "PCIe advanced error reporting",
        "DEVPKEY_NAME" => "Name",
        _ => key
    };

    private static string BuildCommandText(PnpUtilResult result)
    {
        var builder = new StringBuilder();
        // The status line is always written, so the returned text is never empty even when both
        // streams are blank.
        builder.AppendLine(result.ExitCode == 0 ? "Windows completed the request." : $"Windows returned result code {result.ExitCode}.");

        if (!string.IsNullOrWhiteSpace(result.Output))
        {
            // A blank line separates standard output from the status line, and later standard
            // error from the output.
            builder.AppendLine();
            builder.AppendLine(result.Output);
        }

        if (!string.IsNullOrWhiteSpace(result.Error))
        {
            builder.AppendLine();
            builder.AppendLine(result.Error);
        }

        return builder.ToString().Trim();
    }

    private static void AppendProperty(StringBuilder builder, Dictionary<string, string> values, string key, string? label = null)
    {
        if (!values.TryGetValue(key, out var value) || string.IsNullOrWhiteSpace(value))
            return;

        // Multi-line array values start on the label line. For example, `Hardware IDs:   X` is
        // followed by lines of further two-space-indented items.
        builder.AppendLine($"{label ?? key}: {value}");
    }

    private static void AppendSection(StringBuilder builder, string title, string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return;

        // A blank line is inserted only between sections, never before the first content in the
        // builder.
        if (builder.Length > 0)
            builder.AppendLine();

        builder.AppendLine(title);
        // The underline matches the title length. "Windows device summary" has 22 characters and
        // gets 22 dashes.
        builder.AppendLine(new string('-', title.Length));
        builder.AppendLine(text.Trim());
    }

    private static string FormatWmiValue(object? value)
    {
        // Null WMI values become empty strings, which the Append and Add helpers then skip as
        // blank.
        if (value is null)
            return "";

        // Any string beginning with 14 digits is treated as a possible DMTF datetime. If
        // conversion fails, the original text is kept.
        if (value is string text && TryConvertWmiDate(text, out var date))
            return date;

        // Arrays other than byte arrays become one line per element, each indented by two spaces.
        // Byte arrays fall through to ToString like scalars.
        if (value is Array array and not byte[])
            return string.Join(Environment.NewLine, array.Cast<object?>().Select(item => $"  {item}"));

        return value.ToString() ?? "";
    }

    private static bool TryConvertWmiDate(string value, out string date)
    {
        date = "";
        // At least 14 characters are required, with the first 14 all digits, matching the DMTF
        // `yyyymmddHHMMSS` prefix.
        if (value.Length < 14 || !value.Take(14).All(char.IsDigit))
            return false;

        try
        {
            // The converted value is formatted with the current culture's default date and time
            // pattern.
            date = ManagementDateTimeConverter.ToDateTime(value).ToString();
            return true;
        }
        catch
        {
            // Any conversion failure returns false, so FormatWmiValue uses the unconverted string
            // instead.
            return false;
        }
    }

    private static string EscapeWqlValue(string value)
        => value.Replace("\\", "\\\\", StringComparison.Ordinal).Replace("'", "''", StringComparison.Ordinal);
}
