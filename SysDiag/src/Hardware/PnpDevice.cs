/*
 * Holds one Plug and Play device as an immutable snapshot: every property is set once by the
 * constructor and has only a private setter. PnpDeviceInventory builds each instance from a WMI
 * device record and its matching signed-driver entry, putting "Unknown" in place of any missing
 * text value.
 */
namespace Hardware;

public class PnpDevice
{
    public string DeviceId { get; private set; }
    public string DeviceName { get; private set; }
    public string DeviceManufacturer { get; private set; }
    public string PnpClass { get; private set; }
    public string Service { get; private set; }
    public string Status { get; private set; }
    public string Present { get; private set; }
    public string DriverInstallDate { get; private set; }

    /// <summary>
    /// Raw ConfigManagerErrorCode from WMI, or 0 when absent. Severity and Code below are the text
    /// that PnpProblemCode derives from this number.
    /// </summary>
    public uint ConfigCode { get; private set; }
    public string Severity { get; private set; }
    public string Code { get; private set; }

    public string InfName { get; private set; }
    public string DriverProvider { get; private set; }
    public string DriverVersion { get; private set; }

    /// <summary>
    /// True when DeviceId begins with PCI\, compared case-insensitively. For any other device,
    /// LinkInfo holds PcieLinkInfo.Unknown rather than a read result.
    /// </summary>
    public bool IsPci { get; private set; }
    public PcieLinkInfo LinkInfo { get; private set; }

    public PnpDevice(
        string deviceId,
        string deviceName,
        string deviceManufacturer,
        string pnpClass,
        string service,
        string status,
        string present,
        string driverInstallDate,
        uint configCode,
        string severity,
        string code,
        string infName,
        string driverProvider,
        string driverVersion,
        bool isPci,
        PcieLinkInfo linkInfo)
    {
        DeviceId = deviceId;
        DeviceName = deviceName;
        DeviceManufacturer = deviceManufacturer;
        PnpClass = pnpClass;
        Service = service;
        Status = status;
        Present = present;
        DriverInstallDate = driverInstallDate;
        ConfigCode = configCode;
        Severity = severity;
        Code = code;
        InfName = infName;
        DriverProvider = driverProvider;
        DriverVersion = driverVersion;
        IsPci = isPci;
        LinkInfo = linkInfo;
    }
}
