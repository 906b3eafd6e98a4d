using System.Globalization;

namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> DecimalCodesWindowsNetwork = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [2u] = CreateWin32DecimalCodeInfo(2, "File not found", "ERROR_FILE_NOT_FOUND", "Windows could not find the file that was asked for."),
        [5u] = CreateWin32DecimalCodeInfo(5, "Access denied", "ERROR_ACCESS_DENIED", "Windows refused the operation because the caller does not have permission."),
        [53u] = CreateWin32DecimalCodeInfo(53, "Network path not found", "ERROR_BAD_NETPATH", "The network path was not found."),
        [2250u] = CreateNetworkManagementDecimalCodeInfo(2250, "Network connection does not exist", "ERROR_NOT_CONNECTED", "This network connection does not exist."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> DecimalCodesServices = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [1053u] = CreateWin32DecimalCodeInfo(1053, "Service did not respond in time", "ERROR_SERVICE_REQUEST_TIMEOUT", "The service did not respond to the start or control request in a timely fashion."),
        [1068u] = CreateWin32DecimalCodeInfo(1068, "Dependency service failed to start", "ERROR_SERVICE_DEPENDENCY_FAIL", "The dependency service or group failed to start."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> DecimalCodesInstaller = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [1603u] = CreateInstallerDecimalCodeInfo(1603, "Fatal error during installation", "ERROR_INSTALL_FAILURE", "Windows Installer reported a fatal error during installation."),
        [1618u] = CreateInstallerDecimalCodeInfo(1618, "Another installation is already in progress", "ERROR_INSTALL_ALREADY_RUNNING", "Another installation is already in progress. Complete that installation before proceeding with this install."),
        [3010u] = CreateInstallerDecimalCodeInfo(3010, "Restart required to finish", "ERROR_SUCCESS_REBOOT_REQUIRED", "The requested operation is successful. Changes will not be effective until the system is rebooted."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> DecimalCodesRpcManagement = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [1726u] = CreateWin32DecimalCodeInfo(1726, "Remote procedure call failed", "RPC_S_CALL_FAILED", "The remote procedure call failed."),
        [1753u] = CreateWin32DecimalCodeInfo(1753, "No endpoint available", "EPT_S_NOT_REGISTERED", "There are no more endpoints available from the endpoint mapper."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> ServiceReturnCodes = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [0u] = CreateServiceReturnCodeInfo(0, "Success", "The request was accepted."),
        [2u] = CreateServiceReturnCodeInfo(2, "Access denied", "The user did not have the necessary access."),
        [7u] = CreateServiceReturnCodeInfo(7, "Service request timeout", "The service did not respond to the start request in a timely fashion."),
    };

    private static readonly IReadOnlyDictionary<uint, DiagnosticCodeInfo> DeviceProblemCodes = new Dictionary<uint, DiagnosticCodeInfo>
    {
        [10u] = CreateDeviceProblemCodeInfo(10, "This device cannot start",
            "Windows could not start the device; the driver or the device failed its start request.",
            "Code 10 is a start failure reported by the driver or the device. Compare the driver version, recent driver or firmware changes, and Kernel-PnP events for this device.",
            "Reinstall or update the driver that matches the device's hardware ID."),
        [28u] = CreateDeviceProblemCodeInfo(28, "The drivers for this device are not installed",
            "No driver is installed for this device.",
            "Windows has no matching driver, or the driver installation was not finished. The hardware ID tells which driver package is needed.",
            "Install the driver package from the device or PC maker that matches the hardware ID."),
        [43u] = CreateDeviceProblemCodeInfo(43, "Windows has stopped this device because it has reported problems",
            "The device or its driver reported a failure and Windows stopped it.",
            "Code 43 is reported by the driver. For USB devices, the port, cable, hub, and power are common causes; for graphics, the driver and the GPU itself.",
            "Reconnect or power-cycle the device, then update or roll back its driver."),
    };

    private static DiagnosticCodeInfo CreateInstallerDecimalCodeInfo(uint code, string title, string symbol, string plainMeaning)
    {
        return new DiagnosticCodeInfo(
            "MSI error " + code.ToString(CultureInfo.InvariantCulture),
            title,
            plainMeaning + " Official name: " + symbol + ".",
            "This is the Windows Installer meaning for this number. The MSI log lines just before the failure, the product being installed, and the installer source are the factual leads.",
            [
                "MsiInstaller events for the same product",
                "the verbose MSI log, especially the lines before Return value 3",
                "pending restarts, other running installers, and access-denied or file-in-use text"
            ],
            [
                "Find the MsiInstaller event or MSI log for the same product and time.",
                "Read the first specific error before the final result code.",
                "Restart once if the log mentions a pending reboot, another installation, or files in use."
            ]);
    }

    private static DiagnosticCodeInfo CreateServiceReturnCodeInfo(uint code, string title, string plainMeaning)
    {
        return new DiagnosticCodeInfo(
            "Service method result " + code.ToString(CultureInfo.InvariantCulture),
            title,
            "The Win32_Service method returned " + code.ToString(CultureInfo.InvariantCulture) + ": " + plainMeaning,
            "This is the documented Win32_Service method return value (StartService, StopService, and similar). It is not the same domain as the service's own exit code.",
            [
                "the WMI service method that was called",
                "service state after refresh",
                "Service Control Manager events near the action time"
            ],
            [
                "Refresh the service state after the action.",
                "Check Service Control Manager events for the same service and time.",
                "Check the service's startup type, account, and dependencies when the action keeps failing."
            ]);
    }

    private static DiagnosticCodeInfo CreateDeviceProblemCodeInfo(uint code, string title, string plainMeaning, string rootCauseHint, string firstCheck)
    {
        return new DiagnosticCodeInfo(
            "Device problem code " + code.ToString(CultureInfo.InvariantCulture),
            title,
            plainMeaning,
            rootCauseHint,
            [
                "Kernel-PnP and DeviceSetupManager events",
                "recent driver, firmware, BIOS, or hardware changes",
                "device connection, power, or class-driver issues"
            ],
            [
                firstCheck,
                "Open device details and compare driver provider, version, and date.",
                "Check recent Device Manager and Event log entries for the same device."
            ]);
    }
}
