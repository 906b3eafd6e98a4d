using LanmeRix.Power;

namespace SysDiag.Tests;

public sealed class PowerTests
{
    private const string PlanList = """
        Existing Power Schemes (* Active)
        -----------------------------------
        Power Scheme GUID: 381b4222-f694-41f0-9685-ff5bb260df2e  (Balanced) *
        Power Scheme GUID: 8c5e7fda-e8bf-4a96-9a85-a6e23a8c635c  (High performance)
        """;

    private const string SleepStates = """
        The following sleep states are available on this system:
            Standby (S0 Low Power Idle) Network Connected
            Hibernate
            Fast Startup

        The following sleep states are not available on this system:
            Standby (S3)
                The system firmware does not support this standby state.
                This standby state is disabled when S0 low power idle is supported.

            Hybrid Sleep
                Standby (S3) is not available.
        """;

    private const string WakeTimers = """
        Timer set by [SERVICE] \Device\HarddiskVolume3\Windows\System32\svchost.exe (SystemEventsBroker) expires at 3:12:45 AM on 5/18/2024.
          Reason: Windows will execute 'NT TASK\Microsoft\Windows\UpdateOrchestrator\Reboot' scheduled task that requested waking the computer.
        """;

    private const string Requests = """
        DISPLAY:
        None.

        SYSTEM:
        [DRIVER] Realtek High Definition Audio (HDAUDIO\FUNC_01&VEN_10EC&DEV_0295\4&1ea35b12&0&0001)
        An audio stream is currently in use.

        AWAYMODE:
        None.

        EXECUTION:
        [PROCESS] \Device\HarddiskVolume3\Program Files\Mozilla Firefox\firefox.exe
        Playing audio

        PERFBOOST:
        None.
        """;

    private const string LastWake = """
        Wake History Count - 1
        Wake History [0]
          Wake Source Count - 1
          Wake Source [0]
            Type: Device
            Instance Path: USB\VID_046D&PID_C52B&MI_00\7&2a3b4c5d&0&0000
            Friendly Name: USB Input Device
            Description: HID Keyboard Device
            Manufacturer: Logitech
        """;

    private static PowerDiagnosticsInfo Build(
        string wakeTimers = WakeTimers,
        string requests = Requests,
        string lastWake = LastWake,
        bool? fastStartup = true,
        List<PowerBatteryInfo>? batteries = null,
        List<PowerEventInfo>? events = null) =>
        new(PlanList, SleepStates, wakeTimers, requests, lastWake, fastStartup, batteries ?? [], events ?? []);

    [Fact]
    public void PowercfgOutputIsReadIntoPlanSleepStatesWakeTimersRequestsAndLastWake()
    {
        var info = Build();

        Assert.Equal("Balanced", info.ActivePlan!.Name);
        Assert.Equal(2, info.Plans.Count);
        Assert.True(info.HibernateAvailable);
        Assert.True(info.FastStartupAvailable);
        Assert.True(info.StandbyAvailable);
        var s3 = info.SleepStates.Single(state => state.Name == "Standby (S3)");
        Assert.False(s3.Available);
        Assert.Equal("The system firmware does not support this standby state. This standby state is disabled when S0 low power idle is supported.", s3.Reason);

        var timer = Assert.Single(info.WakeTimers);
        Assert.StartsWith("[SERVICE]", timer.Owner);
        Assert.Equal("3:12:45 AM on 5/18/2024", timer.Expires);
        Assert.Contains("UpdateOrchestrator", timer.Reason);

        Assert.Equal(["SYSTEM", "EXECUTION"], info.Requests.Select(request => request.Category));
        Assert.Equal("An audio stream is currently in use.", info.Requests[0].Detail);

        Assert.Equal("Device", info.LastWakeType);
        Assert.Equal("USB Input Device (HID Keyboard Device)", info.LastWakeSource);

        Assert.Equal(["Wake timers", "Power requests", "Fast Startup"], info.Findings.Select(finding => finding.Area));
        Assert.Equal("Review recommended", info.OverallStatus);
    }

    [Theory]
    [InlineData(50000u, 45000u, null, "Power looks healthy")]
    [InlineData(50000u, 35000u, "Warning", "Review recommended")]
    [InlineData(50000u, 25000u, "Critical", "Power problems found")]
    public void BatteryWearBecomesAFindingBelowEightyPercentOfDesignCapacity(uint design, uint full, string? severity, string overall)
    {
        var battery = new PowerBatteryInfo("Primary battery", 80, "Discharging", design, full, 300);
        var info = Build(wakeTimers: "There are no active wake timers in the system.", requests: "DISPLAY:\nNone.", fastStartup: false, batteries: [battery]);

        Assert.Equal(severity, info.Findings.SingleOrDefault(finding => finding.Area == "Battery")?.Severity);
        Assert.Equal(overall, info.OverallStatus);
    }

    [Fact]
    public void UnexpectedShutdownsAreCriticalAndAMissingWakeSourceIsSaidPlainly()
    {
        List<PowerEventInfo> events =
        [
            new(DateTime.Now, "Critical", "Microsoft-Windows-Kernel-Power", 41, "The system has rebooted without cleanly shutting down first."),
            new(DateTime.Now, "Error", "EventLog", 6008, "The previous system shutdown was unexpected."),
            new(DateTime.Now, "Information", "Microsoft-Windows-Kernel-Power", 42, "The system is entering sleep.")
        ];

        var info = Build(lastWake: "Wake History Count - 1\nWake History [0]\n  Wake Source Count - 0", events: events);

        Assert.Equal(2, info.UnexpectedShutdownCount);
        Assert.Equal("2 unexpected shutdowns recorded.", info.Findings.Single(finding => finding.Severity == "Critical").Title);
        Assert.Equal("Unknown", info.LastWakeType);
        Assert.Equal("Windows did not report a wake source.", info.LastWakeSource);
    }

    [Fact]
    public void SourcesThatCannotBeReadHereBecomeWarningsNotFailures()
    {
        var info = new PowerDiagnosticsInfo();

        Assert.Contains(info.Warnings, warning => warning.StartsWith("Power plans:"));
        Assert.Contains(info.Warnings, warning => warning.StartsWith("Battery:"));
        Assert.All(info.Warnings, warning => Assert.Contains(info.Findings, finding => finding.Title == warning));
    }
}
