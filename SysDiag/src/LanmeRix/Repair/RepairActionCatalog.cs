/*
 * Defines a fixed, read-only catalog of repair actions, plus two classes that describe an action
 * and the outcome of one run of it. Each catalog entry pairs a string id with display text, a risk
 * label and three flags. The flags say whether the action needs elevation, whether a restore point
 * should come first, and whether a restart may follow. The result type carries the outcome of a
 * single run. Its restore point slot starts as the not-required placeholder and can be replaced
 * afterward through AttachRestorePoint.
 */
using System;
using System.Collections.Generic;

namespace LanmeRix.Repair;

/// <summary>
/// Across the entries below, risk and elevation are independent. Several Safe actions still set
/// requiresAdministrator, such as storage-chkdsk-scan, wmi-verify, winre-info, restore-point-create
/// and security-defender-signatures. Every entry with requiresAdministrator false is Safe. Every
/// High entry sets createRestorePointBeforeRun and no Safe entry does. Moderate entries are mixed:
/// the DHCP, WinHTTP, Winsock and TCP/IP resets and perf-counter-rebuild leave it false. Only
/// network-reset-winsock, network-reset-tcpip and storage-chkdsk-spotfix set rebootRecommended.
/// </summary>
public static class RepairActionCatalog
{
    /// <summary>
    /// Built once when the class is first used and exposed only as IReadOnlyList, so callers can
    /// read and index entries but cannot add or remove them through this property. Entries keep the
    /// order written here, which groups them by area only loosely: the two component cleanup
    /// entries come after the Drivers entries. A firewall reset appears both under Network and
    /// under Security repair, with different ids. Nothing checks that ids are unique; every id
    /// listed is distinct, so new ids should stay distinct too.
    /// </summary>
    public static IReadOnlyList<RepairActionDefinition> All { get; } =
    [
        new(
            id: "dism-checkhealth",
            area: "Windows image",
            name: "Quick component check",
            risk: "Safe",
            description: "Quickly checks whether Windows already knows the component store is corrupted.",
            details: "Quick Windows component health check.",
            requiresAdministrator: false),
        new(
            id: "dism-scanhealth",
            area: "Windows image",
            name: "Deep component scan",
            risk: "Safe",
            description: "Performs a deeper read-only component store scan. This can take several minutes.",
            details: "Deep read-only Windows component scan.",
            requiresAdministrator: false),
        new(
            id: "sfc-verifyonly",
            area: "System files",
            name: "Verify system files",
            risk: "Safe",
            description: "Checks protected system files without repairing them.",
            details: "Read-only protected system file check.",
            requiresAdministrator: false),
        new(
            id: "dism-restorehealth",
            area: "Windows image",
            name: "Repair component store",
            risk: "Moderate",
            description: "Attempts to repair the Windows component store. This changes system state.",
            details: "Repairs the Windows component store when corruption is found.",
            requiresAdministrator: true,
            createRestorePointBeforeRun: true),
        new(
            id: "sfc-scannow",
            area: "System files",
            name: "Repair system files",
            risk: "Moderate",
            description: "Scans protected system files and repairs problems when possible.",
            details: "Repairs protected system files when Windows can restore them.",
            requiresAdministrator: true,
            createRestorePointBeforeRun: true),
        new(
            id: "update-services",
            area: "Windows Update",
            name: "Repair update services",
            risk: "Moderate",
            description: "Starts required Windows Update services and re-enables services that are disabled.",
            details: "Checks and repairs Windows Update, transfer, encryption, health, orchestration, and related services.",
            requiresAdministrator: true,
            createRestorePointBeforeRun: true),
        new(
            id: "update-cache-reset",
            area: "Windows Update",
            name: "Reset update cache",
            risk: "Moderate",
            description: "Stops update services, renames SoftwareDistribution and catroot2 to backup folders, then starts services again.",
            details: "Useful when updates are stuck or the local update cache is corrupted.",
            requiresAdministrator: true,
            createRestorePointBeforeRun: true),
        new(
            id: "update-search",
            area: "Windows Update",
            name: "Retry update search",
            risk: "Safe",
            description: "Asks Windows Update Agent to search again after service/cache repair.",
            details: "Does not install updates.",
            requiresAdministrator: false),
        new(
            id: "driver-scan",
            area: "Drivers",
            name: "Scan for hardware changes",
            risk: "Safe",
            description: "Asks Plug and Play to rescan hardware and device state.",
            details: "Refreshes Plug and Play device detection.",
            requiresAdministrator: false),
        new(
            id: "driver-export-all",
            area: "Drivers",
            name: "Export installed third-party drivers",
            risk: "Safe",
            description: "Copies third-party driver packages from the driver store to a folder you choose.",
            details: "Exports installed third-party driver packages to the selected folder.",
            requiresAdministrator: false),
        new(
            id: "driver-install-folder",
            area: "Drivers",
            name: "Install drivers from folder",
            risk: "Moderate",
            description: "Adds driver packages from a folder and installs them on matching devices.",
            details: "Adds matching driver packages from the selected folder.",
            requiresAdministrator: true,
            createRestorePointBeforeRun: true),
        new(
            id: "component-start-cleanup",
            area: "Windows image",
            name: "Component cleanup",
            risk: "Moderate",
            description: "Cleans superseded component-store payloads and can free disk space.",
            details: "Cleans superseded Windows component-store payloads.",
            requiresAdministrator: true,
            createRestorePointBeforeRun: true),
        new(
            id: "component-resetbase",
            area: "Windows image",
            name: "Component cleanup with ResetBase",
            risk: "High",
            description: "Removes superseded component versions. Installed updates generally cannot be uninstalled afterward.",
            details: "Removes superseded component versions; installed updates generally cannot be uninstalled afterward.",
            requiresAdministrator: true,
            createRestorePointBeforeRun: true),
        new(
            id: "network-flush-dns",
            area: "Network",
            name: "Flush DNS cache",
            risk: "Safe",
            description: "Clears stale DNS resolver entries.",
            details: "Clears cached name lookup results.",
            requiresAdministrator: false),
        new(
            id: "network-register-dns",
            area: "Network",
            name: "Register DNS records",
            risk: "Safe",
            description: "Asks Windows to refresh dynamic DNS registration.",
            details: "Refreshes dynamic DNS registration.",
            requiresAdministrator: false),
        new(
            id: "network-renew-dhcp",
            area: "Network",
            name: "Release and renew DHCP",
            risk: "Moderate",
            description: "Drops and renews DHCP leases. Connectivity may briefly disconnect.",
            details: "Drops and renews DHCP leases; connectivity may briefly disconnect.",
            requiresAdministrator: true),
        new(
            id: "network-reset-winhttp",
            area: "Network",
            name: "Reset WinHTTP proxy",
            risk: "Moderate",
            description: "Clears the machine WinHTTP proxy used by services and Windows components.",
            details: "Clears the machine proxy used by services and Windows components.",
            requiresAdministrator: true),
        new(
            id: "network-reset-winsock",
            area: "Network",
            name: "Reset Winsock catalog",
            risk: "Moderate",
            description: "Resets Winsock providers. A restart may be required.",
            details: "Resets Winsock providers; a restart may be required.",
            requiresAdministrator: true,
            rebootRecommended: true),
        new(
            id: "network-reset-tcpip",
            area: "Network",
            name: "Reset TCP/IP stack",
            risk: "Moderate",
            description: "Rewrites TCP/IP stack configuration. A restart may be required.",
            details: "Rewrites TCP/IP stack configuration; a restart may be required.",
            requiresAdministrator: true,
            rebootRecommended: true),
        new(
            id: "network-firewall-reset",
            area: "Network",
            name: "Reset firewall rules",
            risk: "High",
            description: "Restores Windows Firewall policy defaults. Custom rules may be removed.",
            details: "Restores Windows Firewall policy defaults; custom rules may be removed.",
            requiresAdministrator: true,
            createRestorePointBeforeRun: true),
        new(
            id: "storage-chkdsk-scan",
            area: "Storage / file system",
            name: "Scan file system",
            risk: "Safe",
            description: "Scans the system volume online for file-system problems.",
            details: "Scans the system volume online for file-system problems.",
            requiresAdministrator: true),
        new(
            id: "storage-chkdsk-spotfix",
            area: "Storage / file system",
            name: "Repair file system",
            risk: "High",
            description: "Schedules or performs a targeted file-system repair. The volume may need to go offline or reboot.",
            details: "Schedules or performs a targeted file-system repair.",
            requiresAdministrator: true,
            createRestorePointBeforeRun: true,
            rebootRecommended: true),
        new(
            id: "storage-fsutil-dirty-query",
            area: "Storage / file system",
            name: "Check dirty bit",
            risk: "Safe",
            description: "Checks whether Windows marked the system volume as needing repair.",
            details: "Checks whether the system volume is marked as needing repair.",
            requiresAdministrator: true),
        new(
            id: "store-wsreset",
            area: "Apps / Store",
            name: "Reset Microsoft Store cache",
            risk: "Safe",
            description: "Clears Microsoft Store cache and opens Store when done.",
            details: "Clears the Microsoft Store cache and opens Store when done.",
            requiresAdministrator: false),
        new(
            id: "store-reregister",
            area: "Apps / Store",
            name: "Re-register Microsoft Store",
            risk: "High",
            description: "Re-registers the Microsoft Store app package for all users.",
            details: "Re-registers the Microsoft Store app package for all users.",
            requiresAdministrator: true,
            createRestorePointBeforeRun: true),
        new(
            id: "installer-reregister",
            area: "Windows Installer",
            name: "Re-register Windows Installer",
            risk: "Moderate",
            description: "Re-registers the Windows Installer service COM registration.",
            details: "Refreshes Windows Installer service registration.",
            requiresAdministrator: true),
        new(
            id: "wmi-verify",
            area: "System management",
            name: "Verify management repository",
            risk: "Safe",
            description: "Checks whether the Windows management repository is consistent.",
            details: "Checks whether the Windows Management repository is consistent.",
            requiresAdministrator: true),
        new(
            id: "wmi-salvage",
            area: "System management",
            name: "Repair management repository",
            risk: "Moderate",
            description: "Asks Windows to repair the management repository if inconsistent.",
            details: "Asks Windows to repair the Management repository if inconsistent.",
            requiresAdministrator: true,
            createRestorePointBeforeRun: true),
        new(
            id: "perf-counter-rebuild",
            area: "Performance counters",
            name: "Rebuild performance counters",
            risk: "Moderate",
            description: "Rebuilds performance counter registration from backup strings.",
            details: "Rebuilds performance counter registration from backup strings.",
            requiresAdministrator: true),
        new(
            id: "winre-info",
            area: "Boot / recovery",
            name: "Show Windows Recovery status",
            risk: "Safe",
            description: "Reads Windows Recovery Environment configuration.",
            details: "Reads Windows Recovery Environment configuration.",
            requiresAdministrator: true),
        new(
            id: "winre-enable",
            area: "Boot / recovery",
            name: "Enable Windows Recovery Environment",
            risk: "Moderate",
            description: "Enables WinRE if Windows can find a valid recovery image.",
            details: "Enables Windows Recovery Environment when a valid recovery image is available.",
            requiresAdministrator: true,
            createRestorePointBeforeRun: true),
        new(
            id: "restore-point-create",
            area: "Boot / recovery",
            name: "Create restore point",
            risk: "Safe",
            description: "Creates a manual restore point before repair work.",
            details: "Calls the Windows SystemRestore provider.",
            requiresAdministrator: true),
        new(
            id: "system-restore-launch",
            area: "Boot / recovery",
            name: "Open System Restore",
            risk: "Safe",
            description: "Opens the Windows System Restore wizard.",
            details: "Opens the Windows System Restore wizard.",
            requiresAdministrator: false),
        new(
            id: "security-defender-signatures",
            area: "Security repair",
            name: "Update Defender signatures",
            risk: "Safe",
            description: "Repairs stale Defender intelligence by requesting the latest signatures.",
            details: "Requests the latest Microsoft Defender intelligence.",
            requiresAdministrator: true),
        new(
            id: "security-firewall-enable-all",
            area: "Security repair",
            name: "Enable all firewall profiles",
            risk: "Moderate",
            description: "Turns Windows Firewall on for Domain, Private, and Public profiles.",
            details: "Turns Windows Firewall on for Domain, Private, and Public profiles.",
            requiresAdministrator: true),
        new(
            id: "security-firewall-reset",
            area: "Security repair",
            name: "Reset firewall policy",
            risk: "High",
            description: "Restores firewall defaults. Custom allow/block rules may be removed.",
            details: "Restores firewall defaults; custom allow/block rules may be removed.",
            requiresAdministrator: true,
            createRestorePointBeforeRun: true)
    ];
}

/// <summary>
/// Describes one catalog entry. Every property has a private setter assigned only by the
/// constructor, so an instance does not change after it is built. The constructor does no
/// validation, so null or empty strings and unfamiliar risk labels are stored exactly as given.
/// </summary>
public class RepairActionDefinition
{
    /// <summary>
    /// Lowercase hyphenated key, e.g. dism-checkhealth, which tells apart entries whose display
    /// text is nearly the same, such as network-firewall-reset and security-firewall-reset.
    /// </summary>
    public string Id { get; private set; }
    /// <summary>
    /// Free-text grouping label. Entries share an area only when the strings match exactly, e.g.
    /// "Windows image" or "Storage / file system".
    /// </summary>
    public string Area { get; private set; }
    public string Name { get; private set; }
    /// <summary>
    /// A plain string rather than an enum. The catalog uses exactly three values, Safe, Moderate
    /// and High, so any comparison has to match that spelling and case.
    /// </summary>
    public string Risk { get; private set; }
    /// <summary>
    /// Description is the longer text and Details the shorter one. In several entries the two are
    /// identical, and nothing keeps them consistent with each other.
    /// </summary>
    public string Description { get; private set; }
    public string Details { get; private set; }
    /// <summary>
    /// Set separately from Risk: a Safe action may still need elevation, so a check for
    /// administrator rights has to read this flag rather than infer it from the risk label.
    /// </summary>
    public bool RequiresAdministrator { get; private set; }
    /// <summary>
    /// Defaults to false in the constructor, so only entries that pass true ask for a restore
    /// point. restore-point-create leaves it false, so it does not request a restore point before
    /// making one.
    /// </summary>
    public bool CreateRestorePointBeforeRun { get; private set; }
    /// <summary>
    /// An advisory flag on the catalog entry. RepairActionResult has its own RebootRequired, which
    /// is passed in per run and is not taken from this value here.
    /// </summary>
    public bool RebootRecommended { get; private set; }

    /// <summary>
    /// The last two parameters are optional and default to false, which is why most catalog entries
    /// omit them. Because the catalog uses named arguments, the two optional flags cannot be
    /// swapped by position.
    /// </summary>
    public RepairActionDefinition(
        string id,
        string area,
        string name,
        string risk,
        string description,
        string details,
        bool requiresAdministrator,
        bool createRestorePointBeforeRun = false,
        bool rebootRecommended = false)
    {
        Id = id;
        Area = area;
        Name = name;
        Risk = risk;
        Description = description;
        Details = details;
        RequiresAdministrator = requiresAdministrator;
        CreateRestorePointBeforeRun = createRestorePointBeforeRun;
        RebootRecommended = rebootRecommended;
    }
}

/// <summary>
/// Outcome of one run of an action. It stores the action name and risk as strings rather than a
/// RepairActionDefinition reference. Apart from RestorePoint, every value is fixed at construction.
/// </summary>
public class RepairActionResult
{
    /// <summary>
    /// Passed in separately from ExitCode; nothing here ties a non-zero exit code to Success being
    /// false.
    /// </summary>
    public bool Success { get; private set; }
    public string ActionName { get; private set; }
    public string Risk { get; private set; }
    public string Summary { get; private set; }
    public string Output { get; private set; }
    public string Error { get; private set; }
    public int ExitCode { get; private set; }
    public bool RebootRequired { get; private set; }
    /// <summary>
    /// Nothing checks that FinishedAt is not earlier than StartedAt. A duration computed as
    /// FinishedAt minus StartedAt would be negative if the two were passed in reversed.
    /// </summary>
    public DateTime StartedAt { get; private set; }
    public DateTime FinishedAt { get; private set; }
    /// <summary>
    /// The only property that can change after construction, and only through AttachRestorePoint.
    /// </summary>
    public RestorePointResult RestorePoint { get; private set; }

    /// <summary>
    /// Takes no restore point argument. Every result starts with the not-required placeholder, and
    /// restore point details are added in a second step.
    /// </summary>
    public RepairActionResult(
        bool success,
        string actionName,
        string risk,
        string summary,
        string output,
        string error,
        int exitCode,
        bool rebootRequired,
        DateTime startedAt,
        DateTime finishedAt)
    {
        Success = success;
        ActionName = actionName;
        Risk = risk;
        Summary = summary;
        Output = output;
        Error = error;
        ExitCode = exitCode;
        RebootRequired = rebootRequired;
        StartedAt = startedAt;
        FinishedAt = finishedAt;
        // Starting from NotRequired() rather than null means a reader of RestorePoint gets the
        // placeholder when nothing was attached.
        RestorePoint = RestorePointResult.NotRequired();
    }

    /// <summary>
    /// Can be called more than once. Each call replaces the previous value, so the last call wins.
    /// </summary>
    public void AttachRestorePoint(RestorePointResult restorePoint)
    {
        // A null argument falls back to the same NotRequired() placeholder the constructor uses.
        // Passing null therefore returns the result to its default state instead of leaving the
        // property null.
        RestorePoint = restorePoint ?? RestorePointResult.NotRequired();
    }
}
