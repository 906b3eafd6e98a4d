/*
 * Builds a sorted snapshot of all Plug and Play devices inside its constructor by querying WMI. It
 * first reads Win32_PnPSignedDriver into a lookup keyed by device ID. It then walks
 * Win32_PnPEntity, joins each device to its driver package by that ID, reads PCIe link details for
 * PCI devices only, and converts each record into a PnpDevice. The whole scan runs synchronously
 * during construction, so creating an instance costs two WMI queries.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Linq;

namespace Hardware;

public class PnpDeviceInventory
{
    public List<PnpDevice> Devices { get; private set; } = new();

    public PnpDeviceInventory()
    {
        // The driver lookup is built before the device loop, so each device's join is a dictionary
        // lookup rather than a separate WMI query.
        Dictionary<string, PnpDriverPackage> driverPackages = ReadSignedDrivers();

        ManagementObjectSearcher pnpEntities = new("SELECT * FROM Win32_PnPEntity");

        using PcieLinkInfoReader pcieLinkInfoReader = new();

        foreach (ManagementObject device in pnpEntities.Get())
        {
            uint errorCode = Convert.ToUInt32(device["ConfigManagerErrorCode"] ?? 0);
            string deviceId = device["PNPDeviceID"]?.ToString() ?? "Unknown";
            bool isPci = deviceId.StartsWith(@"PCI\", StringComparison.OrdinalIgnoreCase);

            PcieLinkInfo linkInfo = isPci
                ? pcieLinkInfoReader.Read(deviceId)
                : PcieLinkInfo.Unknown;

            // A device with no signed-driver entry leaves driverPackage null, so its three driver
            // fields fall back to "Unknown" below.
            driverPackages.TryGetValue(deviceId, out PnpDriverPackage? driverPackage);

            Devices.Add(new PnpDevice(
                deviceId,
                device["Name"]?.ToString() ?? device["Caption"]?.ToString() ?? "Unknown",
                device["Manufacturer"]?.ToString() ?? "Unknown",
                device["PNPClass"]?.ToString() ?? "Unknown",
                device["Service"]?.ToString() ?? "Unknown",
                device["Status"]?.ToString() ?? "Unknown",
                device["Present"]?.ToString() ?? "Unknown",
                (device["InstallDate"] as string) is string installDate && !string.IsNullOrWhiteSpace(installDate)
                    ? ManagementDateTimeConverter.ToDateTime(installDate).ToString()
                    : "Unknown",
                errorCode,
                PnpProblemCode.GetSeverity(errorCode),
                PnpProblemCode.GetMessage(errorCode),
                driverPackage?.InfName ?? "Unknown",
                driverPackage?.Provider ?? "Unknown",
                driverPackage?.Version ?? "Unknown",
                isPci,
                linkInfo));
        }

        // Sorting happens once, after all devices are collected: devices are grouped by PnP class
        // and then ordered by name within a class. Devices is replaced with the sorted list.
        Devices = Devices
            .OrderBy(device => device.PnpClass)
            .ThenBy(device => device.DeviceName)
            .ToList();
    }

    private static Dictionary<string, PnpDriverPackage> ReadSignedDrivers()
    {
        ManagementObjectSearcher signedDrivers = new(
            "SELECT DeviceID, InfName, DriverProviderName, DriverVersion FROM Win32_PnPSignedDriver");

        // Keys compare case-insensitively to match the PNPDeviceID values used in the lookup. If
        // two driver records share an ID, the later one overwrites the earlier.
        Dictionary<string, PnpDriverPackage> drivers = new(StringComparer.OrdinalIgnoreCase);

        foreach (ManagementObject driver in signedDrivers.Get())
        {
            string deviceId = driver["DeviceID"]?.ToString() ?? "";

            if (string.IsNullOrWhiteSpace(deviceId))
            {
                continue;
            }

            drivers[deviceId] = new PnpDriverPackage(
                driver["InfName"]?.ToString() ?? "Unknown",
                driver["DriverProviderName"]?.ToString() ?? "Unknown",
                driver["DriverVersion"]?.ToString() ?? "Unknown");
        }

        return drivers;
    }
}
