using System;
using Microsoft.Win32;

namespace LanmeRix.Power
{
    /// <summary>
    /// The Power page's actions: hibernation and Fast Startup on or off (administrator) and the battery report.
    /// </summary>
    public static class PowerActions
    {
        public static CommandRunResult SetHibernateEnabled(bool enabled)
        {
            return CommandRunner.Run(PowerDiagnosticsInfo.PowerCfgFileName, ["/hibernate", enabled ? "on" : "off"]);
        }

        public static CommandRunResult SetFastStartupEnabled(bool enabled)
        {
            var command = $"Set {PowerDiagnosticsInfo.FastStartupRegistryKey}\\{PowerDiagnosticsInfo.FastStartupRegistryValue} = {(enabled ? 1 : 0)}";
            try
            {
                Registry.SetValue(PowerDiagnosticsInfo.FastStartupRegistryKey, PowerDiagnosticsInfo.FastStartupRegistryValue, enabled ? 1 : 0, RegistryValueKind.DWord);
                return new CommandRunResult(0, "Fast Startup is now " + (enabled ? "on." : "off."), "", command);
            }
            catch (Exception ex)
            {
                return new CommandRunResult(-1, "", ex.Message, command);
            }
        }

        public static CommandRunResult CreateBatteryReport(string outputPath)
        {
            return CommandRunner.Run(PowerDiagnosticsInfo.PowerCfgFileName, ["/batteryreport", "/output", outputPath]);
        }
    }
}
