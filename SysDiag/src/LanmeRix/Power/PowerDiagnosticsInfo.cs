using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace LanmeRix.Power
{
    /// <summary>
    /// Battery, power plan, sleep states, wake timers, power requests, last wake and recent power events,
    /// read from powercfg.exe, WMI and the System event log.
    /// </summary>
    public class PowerDiagnosticsInfo
    {
        internal const string PowerCfgFileName = "powercfg.exe";
        internal const string FastStartupRegistryKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Power";
        internal const string FastStartupRegistryValue = "HiberbootEnabled";
        private const int MaximumPowerEvents = 60;

        private static readonly Regex PlanPattern = new(@"GUID:\s*([0-9a-fA-F-]{36})\s+\((.+)\)\s*(\*)?\s*$", RegexOptions.Compiled);
        private static readonly Regex WakeTimerPattern = new(@"^Timer set by (.+?) expires at (.+?)\.?$", RegexOptions.Compiled);

        public DateTime CollectedAt { get; private set; } = DateTime.Now;

        public List<PowerPlanInfo> Plans { get; private set; } = [];

        public List<PowerSleepStateInfo> SleepStates { get; private set; } = [];

        public bool? FastStartupEnabled { get; private set; }

        public List<PowerWakeTimerInfo> WakeTimers { get; private set; } = [];

        public List<PowerRequestInfo> Requests { get; private set; } = [];

        public string LastWakeType { get; private set; } = "Unknown";

        public string LastWakeSource { get; private set; } = "Windows did not report a wake source.";

        public List<PowerBatteryInfo> Batteries { get; private set; } = [];

        public List<PowerEventInfo> Events { get; private set; } = [];

        public List<PowerFinding> Findings { get; private set; } = [];

        public List<string> Warnings { get; private set; } = [];

        public PowerPlanInfo? ActivePlan => Plans.FirstOrDefault(plan => plan.IsActive);

        public bool HibernateAvailable => IsSleepStateAvailable("Hibernate");

        public bool FastStartupAvailable => IsSleepStateAvailable("Fast Startup");

        public bool StandbyAvailable => SleepStates.Any(state => state.Available && state.Name.StartsWith("Standby", StringComparison.OrdinalIgnoreCase));

        public int UnexpectedShutdownCount => Events.Count(item => IsUnexpectedShutdown(item.Provider, item.Id));

        public int CriticalCount => Findings.Count(finding => finding.Severity == "Critical");

        public int WarningCount => Findings.Count(finding => finding.Severity == "Warning");

        public string OverallStatus
        {
            get
            {
                if (CriticalCount > 0)
                    return "Power problems found";

                if (WarningCount > 0)
                    return "Review recommended";

                return "Power looks healthy";
            }
        }

        public PowerDiagnosticsInfo()
        {
            Collect();
            BuildFindings();
        }

        internal PowerDiagnosticsInfo(
            string planListOutput,
            string sleepStatesOutput,
            string wakeTimersOutput,
            string requestsOutput,
            string lastWakeOutput,
            bool? fastStartupEnabled,
            List<PowerBatteryInfo> batteries,
            List<PowerEventInfo> events)
        {
            Plans = ParsePlans(planListOutput);
            SleepStates = ParseSleepStates(sleepStatesOutput);
            WakeTimers = ParseWakeTimers(wakeTimersOutput);
            Requests = ParseRequests(requestsOutput);
            ApplyLastWake(lastWakeOutput);
            FastStartupEnabled = fastStartupEnabled;
            Batteries = batteries;
            Events = events;
            BuildFindings();
        }

        public bool IsSleepStateAvailable(string name) =>
            SleepStates.Any(state => state.Available && state.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        private void Collect()
        {
            TryCollect("Power plans", () => Plans = ParsePlans(RunPowerCfg("/list")));
            TryCollect("Sleep states", () => SleepStates = ParseSleepStates(RunPowerCfg("/a")));
            TryCollect("Fast Startup", () => FastStartupEnabled = Registry.GetValue(FastStartupRegistryKey, FastStartupRegistryValue, null) is int value ? value == 1 : null);
            TryCollect("Wake timers", () => WakeTimers = ParseWakeTimers(RunPowerCfg("/waketimers")));
            TryCollect("Power requests", () => Requests = ParseRequests(RunPowerCfg("/requests")));
            TryCollect("Last wake", () => ApplyLastWake(RunPowerCfg("/lastwake")));
            TryCollect("Battery", () => Batteries = ReadBatteries());
            TryCollect("Power event log", () => Events = ReadPowerEvents());
        }

        private void TryCollect(string section, Action collect)
        {
            try
            {
                collect();
            }
            catch (Exception ex)
            {
                Warnings.Add($"{section}: {ex.GetType().Name} - {ex.Message}");
            }
        }

        private static string RunPowerCfg(string argument)
        {
            var result = CommandRunner.Run(PowerCfgFileName, [argument]);
            if (!result.Success)
            {
                var message = string.IsNullOrWhiteSpace(result.Error) ? result.Output : result.Error;
                throw new InvalidOperationException($"{result.Command} returned {result.ExitCode}: {message}".Trim());
            }

            return result.Output;
        }

        internal static List<PowerPlanInfo> ParsePlans(string output)
        {
            return SplitLines(output)
                .Select(line => PlanPattern.Match(line.Trim()))
                .Where(match => match.Success)
                .Select(match => new PowerPlanInfo(match.Groups[1].Value, match.Groups[2].Value.Trim(), match.Groups[3].Success))
                .ToList();
        }

        // "The following sleep states are available on this system:" lists states indented by four spaces;
        // under "... are not available ..." each state is followed by its reason, indented further.
        internal static List<PowerSleepStateInfo> ParseSleepStates(string output)
        {
            var states = new List<PowerSleepStateInfo>();
            bool? available = null;
            string? pendingName = null;
            var reason = new List<string>();

            void FlushPending()
            {
                if (pendingName is not null)
                {
                    states.Add(new PowerSleepStateInfo(pendingName, false, string.Join(" ", reason)));
                }

                pendingName = null;
                reason.Clear();
            }

            foreach (var line in SplitLines(output))
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }

                if (!char.IsWhiteSpace(line[0]))
                {
                    FlushPending();
                    available = line.Contains("not available", StringComparison.OrdinalIgnoreCase) ? false
                        : line.Contains("available", StringComparison.OrdinalIgnoreCase) ? true
                        : null;
                    continue;
                }

                var indent = line.Length - line.TrimStart().Length;
                if (available == true && indent <= 4)
                {
                    states.Add(new PowerSleepStateInfo(line.Trim(), true, ""));
                }
                else if (available == false && indent <= 4)
                {
                    FlushPending();
                    pendingName = line.Trim().TrimEnd(':');
                }
                else if (available == false && pendingName is not null)
                {
                    reason.Add(line.Trim());
                }
            }

            FlushPending();
            return states;
        }

        internal static List<PowerWakeTimerInfo> ParseWakeTimers(string output)
        {
            var timers = new List<PowerWakeTimerInfo>();
            string? owner = null;
            string expires = "";

            foreach (var rawLine in SplitLines(output))
            {
                var line = rawLine.Trim();
                var match = WakeTimerPattern.Match(line);
                if (match.Success)
                {
                    if (owner is not null)
                    {
                        timers.Add(new PowerWakeTimerInfo(owner, expires, ""));
                    }

                    owner = match.Groups[1].Value.Trim();
                    expires = match.Groups[2].Value.Trim();
                }
                else if (owner is not null && line.StartsWith("Reason:", StringComparison.OrdinalIgnoreCase))
                {
                    timers.Add(new PowerWakeTimerInfo(owner, expires, line["Reason:".Length..].Trim()));
                    owner = null;
                }
            }

            if (owner is not null)
            {
                timers.Add(new PowerWakeTimerInfo(owner, expires, ""));
            }

            return timers;
        }

        // Sections are "DISPLAY:", "SYSTEM:", "AWAYMODE:", "EXECUTION:", "PERFBOOST:", "ACTIVELOCKSCREEN:";
        // each holds "None." or requester lines like "[PROCESS] \Device\...\app.exe", followed by the request text.
        internal static List<PowerRequestInfo> ParseRequests(string output)
        {
            var requests = new List<PowerRequestInfo>();
            var category = "";
            string? requester = null;
            var detail = new List<string>();

            void FlushRequester()
            {
                if (requester is not null)
                {
                    requests.Add(new PowerRequestInfo(category, requester, string.Join(" ", detail)));
                }

                requester = null;
                detail.Clear();
            }

            foreach (var rawLine in SplitLines(output))
            {
                var line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                if (line.EndsWith(':') && line.All(character => char.IsUpper(character) || character == ':'))
                {
                    FlushRequester();
                    category = line.TrimEnd(':');
                }
                else if (line.StartsWith('['))
                {
                    FlushRequester();
                    requester = line;
                }
                else if (requester is not null)
                {
                    detail.Add(line);
                }
            }

            FlushRequester();
            return requests;
        }

        internal void ApplyLastWake(string output)
        {
            var values = SplitLines(output)
                .Select(line => line.Trim())
                .Where(line => line.Contains(':'))
                .Select(line => (Key: line[..line.IndexOf(':')].Trim(), Value: line[(line.IndexOf(':') + 1)..].Trim()))
                .GroupBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First().Value, StringComparer.OrdinalIgnoreCase);

            if (!values.TryGetValue("Type", out var type))
            {
                LastWakeType = "Unknown";
                LastWakeSource = "Windows did not report a wake source.";
                return;
            }

            LastWakeType = type;
            var name = new[] { values.GetValueOrDefault("Friendly Name"), values.GetValueOrDefault("Description"), values.GetValueOrDefault("Owner") }.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
            var description = values.GetValueOrDefault("Description");
            LastWakeSource = string.IsNullOrWhiteSpace(name) ? type
                : !string.IsNullOrWhiteSpace(description) && !description.Equals(name, StringComparison.OrdinalIgnoreCase) ? $"{name} ({description})"
                : name;
        }

        private void BuildFindings()
        {
            foreach (var battery in Batteries.Where(battery => battery.HealthPercent.HasValue))
            {
                var health = battery.HealthPercent!.Value;
                if (health < 80)
                {
                    Findings.Add(new PowerFinding(
                        health < 60 ? "Critical" : "Warning",
                        "Battery",
                        $"{battery.Name} holds {health.ToString("0.#", CultureInfo.InvariantCulture)}% of its design capacity.",
                        "A worn battery drains faster and can make the laptop shut down before the charge reading reaches zero.",
                        "Create a battery report to compare design and full-charge capacity over time."));
                }
            }

            if (UnexpectedShutdownCount > 0)
            {
                Findings.Add(new PowerFinding(
                    "Critical",
                    "Power events",
                    $"{FormatCount(UnexpectedShutdownCount, "unexpected shutdown")} recorded.",
                    "Kernel-Power 41 or EventLog 6008 means Windows did not shut down cleanly: power loss, a hard hang, a crash or holding the power button.",
                    "Compare the times with crash dumps, temperatures and the Reliability page."));
            }

            if (SleepStates.Count > 0 && !StandbyAvailable)
            {
                Findings.Add(new PowerFinding(
                    "Warning",
                    "Sleep states",
                    "No standby sleep state is available.",
                    "A missing sleep mode can be normal for the hardware, or a display driver or hypervisor can hide it.",
                    "Check the reasons listed for each unavailable sleep state."));
            }

            if (WakeTimers.Count > 0)
            {
                Findings.Add(new PowerFinding(
                    "Warning",
                    "Wake timers",
                    $"{FormatCount(WakeTimers.Count, "active wake timer")} can wake this PC.",
                    string.Join(" ", WakeTimers.Select(timer => timer.Owner).Distinct()),
                    "Disable wake timers in the power plan or change the scheduled task if the PC wakes on its own."));
            }

            if (Requests.Count > 0)
            {
                Findings.Add(new PowerFinding(
                    "Warning",
                    "Power requests",
                    $"{FormatCount(Requests.Count, "power request")} keep the PC or display awake.",
                    string.Join(" ", Requests.Select(request => request.Category + ": " + request.Requester)),
                    "Close the app or stop the audio, download or sharing that holds the request if sleep does not start."));
            }

            if (FastStartupEnabled == true)
            {
                Findings.Add(new PowerFinding(
                    "Info",
                    "Fast Startup",
                    "Fast Startup is on.",
                    "Shut down then keeps the kernel session in the hibernation file, so a shutdown is not a full restart for drivers and updates.",
                    "Use Restart, or turn Fast Startup off, when a driver or update problem survives a shutdown."));
            }

            foreach (string warning in Warnings)
            {
                Findings.Add(new PowerFinding(
                    "Warning",
                    "Collection warning",
                    warning,
                    "SysDiag could not read one of the power data sources.",
                    "Some power details need administrator rights; this section may be incomplete."));
            }

            if (Findings.Count(finding => finding.Severity != "Info") == 0)
            {
                Findings.Add(new PowerFinding(
                    "Healthy",
                    "Power",
                    "No power findings were detected.",
                    "No wake timers, power requests, unexpected shutdowns or battery wear were found.",
                    "Check again right after the PC failed to sleep or woke on its own."));
            }
        }

        private static List<PowerBatteryInfo> ReadBatteries()
        {
            var designCapacities = ReadWmiValues(@"root\WMI", "SELECT DesignedCapacity FROM BatteryStaticData", "DesignedCapacity");
            var fullChargeCapacities = ReadWmiValues(@"root\WMI", "SELECT FullChargedCapacity FROM BatteryFullChargedCapacity", "FullChargedCapacity");
            var cycleCounts = ReadWmiValues(@"root\WMI", "SELECT CycleCount FROM BatteryCycleCount", "CycleCount");

            var batteries = new List<PowerBatteryInfo>();
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Name, EstimatedChargeRemaining, BatteryStatus FROM Win32_Battery");
            int index = 0;
            foreach (ManagementObject battery in searcher.Get())
            {
                using (battery)
                {
                    batteries.Add(new PowerBatteryInfo(
                        battery["Name"]?.ToString() ?? "Battery",
                        battery["EstimatedChargeRemaining"] is null ? null : Convert.ToInt32(battery["EstimatedChargeRemaining"], CultureInfo.InvariantCulture),
                        FormatBatteryStatus(battery["BatteryStatus"] is null ? 0 : Convert.ToInt32(battery["BatteryStatus"], CultureInfo.InvariantCulture)),
                        designCapacities.ElementAtOrDefault(index),
                        fullChargeCapacities.ElementAtOrDefault(index),
                        cycleCounts.ElementAtOrDefault(index)));
                    index++;
                }
            }

            return batteries;
        }

        private static List<uint?> ReadWmiValues(string scope, string query, string property)
        {
            var values = new List<uint?>();
            try
            {
                using var searcher = new ManagementObjectSearcher(scope, query);
                foreach (ManagementObject item in searcher.Get())
                {
                    using (item)
                    {
                        values.Add(item[property] is null ? null : Convert.ToUInt32(item[property], CultureInfo.InvariantCulture));
                    }
                }
            }
            catch (ManagementException)
            {
                // Desktop PCs and some batteries have no ACPI battery data classes.
            }

            return values;
        }

        private static string FormatBatteryStatus(int status) => status switch
        {
            1 => "Discharging",
            2 => "On AC power",
            3 => "Fully charged",
            4 => "Low",
            5 => "Critical",
            6 => "Charging",
            7 => "Charging (high)",
            8 => "Charging (low)",
            9 => "Charging (critical)",
            10 => "Undefined",
            11 => "Partially charged",
            _ => "Unknown"
        };

        private static List<PowerEventInfo> ReadPowerEvents()
        {
            var events = new List<PowerEventInfo>();
            var query = new EventLogQuery(
                "System",
                PathType.LogName,
                "*[System[(Provider[@Name='Microsoft-Windows-Kernel-Power'] and (EventID=41 or EventID=42 or EventID=107 or EventID=109 or EventID=506 or EventID=507))" +
                " or (Provider[@Name='Microsoft-Windows-Power-Troubleshooter'] and EventID=1)" +
                " or (Provider[@Name='EventLog'] and EventID=6008)" +
                " or (Provider[@Name='User32'] and EventID=1074)]]")
            {
                ReverseDirection = true
            };

            using var reader = new EventLogReader(query);
            while (events.Count < MaximumPowerEvents)
            {
                using EventRecord? record = reader.ReadEvent();
                if (record is null)
                    break;

                events.Add(new PowerEventInfo(
                    record.TimeCreated ?? DateTime.MinValue,
                    FormatEventSeverity(record.Level),
                    record.ProviderName ?? "Unknown",
                    record.Id,
                    ReadEventDescription(record)));
            }

            return events;
        }

        private static string ReadEventDescription(EventRecord record)
        {
            try
            {
                return record.FormatDescription() ?? "No description available";
            }
            catch (EventLogException)
            {
                return "No description available";
            }
        }

        private static string FormatEventSeverity(byte? level) => level switch
        {
            1 => "Critical",
            2 => "Error",
            3 => "Warning",
            _ => "Information"
        };

        internal static bool IsUnexpectedShutdown(string provider, int id) =>
            (id == 41 && provider.Equals("Microsoft-Windows-Kernel-Power", StringComparison.OrdinalIgnoreCase))
            || (id == 6008 && provider.Equals("EventLog", StringComparison.OrdinalIgnoreCase));

        private static string FormatCount(int count, string singular)
        {
            return $"{count.ToString(CultureInfo.InvariantCulture)} {singular}" + (count == 1 ? "" : "s");
        }

        private static IEnumerable<string> SplitLines(string text) =>
            (text ?? "").Replace("\r\n", "\n").Split('\n');
    }
}
