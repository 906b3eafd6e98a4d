using WinUpdates;

namespace SysDiag.Tests;

public class WinUpdatesTests
{
    private static readonly Dictionary<string, Func<UpdateOperationResult>> InvalidApplies = new()
    {
        ["DeliveryOptimization"] = () => new DeliveryOptimizationConfiguration().Apply(new DeliveryOptimizationSettings(7)),
        ["MaintenanceScheduler"] = () => new UpdateMaintenanceSchedulerPolicyConfiguration().Apply(new UpdateMaintenanceSchedulerPolicySettings(2)),
        ["AutoRestartDeadline"] = () => new UpdateAutoRestartDeadlinePolicyConfiguration().Apply(new UpdateAutoRestartDeadlinePolicySettings(1, 1, 7)),
        ["EngagedRestart"] = () => new UpdateEngagedRestartPolicyConfiguration().Apply(new UpdateEngagedRestartPolicySettings(1, 7, 5, 0, 7, 2, 0)),
        ["User"] = () => new UpdateUserPolicyConfiguration().Apply(new UpdateUserPolicySettings(null, 1, 2, null, null)),
        ["Server"] = () => new UpdateServerPolicyConfiguration().Apply(new UpdateServerPolicySettings(
            true, "", "", "", false, false, 0, false, "", null, null, false, 1, 1, 1, 1, false, 22)),
        ["Update"] = () => new UpdatePolicyConfiguration().Apply(new UpdatePolicySettings(
            false, 8, 17, null, null, null, null, null, null, null, null, null, null, null, null, null, 0, 3,
            true, false, false, false, false, false, "", "", null, null, null,
            false, 0, 0, false, false, 0, 0, false, "03/01/2026", "", 7, null)),
        ["MaintenanceWindow"] = () => new UpdateMaintenanceWindowPolicyConfiguration().Apply(new UpdateMaintenanceWindowPolicySettings(
            true, true, 1, "next Monday", "03:00", 2, 1, false, false, false, false, false, false, false, 1, 1, 1, 1, true, "")),
        ["Experience"] = () => new UpdateExperiencePolicyConfiguration().Apply(new UpdateExperiencePolicySettings(
            null, null, null, null, null, null, 2, null)),
        ["RestartNotification"] = () => new UpdateRestartNotificationPolicyConfiguration().Apply(new UpdateRestartNotificationPolicySettings(
            1, 15, null, 10, null, 5, null, 10, null, null, null, true, 3, 15)),
    };

    // Off Windows any registry access fails with another message, so the message shows validation ran first.
    [Theory]
    [InlineData("DeliveryOptimization", "Delivery Optimization download mode must be")]
    [InlineData("MaintenanceScheduler", "Wake policy must be")]
    [InlineData("AutoRestartDeadline", "Auto-restart deadline days must be 2 to 30.")]
    [InlineData("EngagedRestart", "Snooze days must be 1 to 3.")]
    [InlineData("User", "Windows Update access mode must be 0 or 1.")]
    [InlineData("Server", "WSUS update and statistics server URLs are both required.")]
    [InlineData("Update", "Pause start date must use yyyy-MM-dd.")]
    [InlineData("MaintenanceWindow", "Maintenance start date must use yyyy-MM-dd.")]
    [InlineData("Experience", "Policy value must be 0 or 1.")]
    [InlineData("RestartNotification", "Restart reminder warning must be 2, 4, 8, 12, or 24 hours.")]
    public void ApplyRefusesInvalidSettingsBeforeTouchingTheRegistry(string policy, string expected)
    {
        UpdateOperationResult result = InvalidApplies[policy]();

        Assert.False(result.Success);
        Assert.StartsWith(expected, result.Result);
    }

    [OffWindowsTheory]
    [InlineData("Search")]
    [InlineData("Download")]
    [InlineData("Install")]
    [InlineData("Uninstall")]
    public void OffWindowsEachUpdateJobCapturesTheFailureUnderItsName(string job)
    {
        using var updates = new GetUpdates();
        var state = new State();
        var errors = new UpdateErrors();
        errors.Record("Earlier", "Update download result: Failed", unchecked((int)0x80240022));
        string[] ids = ["update:1"];

        UpdateOperationResult? result = job switch
        {
            "Download" => new DownloadUpdates().Download(updates, ids, state, errors),
            "Install" => new InstallUpdates().Install(updates, ids, state, errors),
            "Uninstall" => new UninstallUpdates().Uninstall(updates, ids, state, errors),
            _ => null,
        };
        if (job == "Search") updates.Search(state, errors);

        Assert.False(result?.Success ?? false);
        Assert.True(state.HasError);
        Assert.True(errors.HasError);
        Assert.Equal(job, errors.Operation);
        Assert.NotEqual("WindowsUpdateError", errors.ExceptionType);
    }

    [Fact]
    public void RecordKeepsTheWindowsUpdateResult()
    {
        var errors = new UpdateErrors();

        errors.Record("Download", "Update download result: Failed", unchecked((int)0x80240022));

        Assert.True(errors.HasError);
        Assert.Equal("WindowsUpdateError", errors.ExceptionType);
        Assert.Equal(unchecked((int)0x80240022), errors.HResult);
    }

    [Theory]
    [InlineData(2, "Succeeded")]
    [InlineData(3, "SucceededWithErrors")]
    [InlineData(4, "Failed")]
    [InlineData(9, "Unknown")]
    public void ResultCodesReadAsWindowsUpdateNames(int code, string expected)
        => Assert.Equal(expected, UpdateCom.ResultCodeToString(code));

    [Fact]
    public void HidingAnUpdateNotInTheScanFails()
    {
        using var updates = new GetUpdates();

        UpdateOperationResult result = new UpdateVisibilityController().SetHidden(updates, ["missing:1"], true);

        Assert.False(result.Success);
        Assert.Contains("missing:1", result.Result);
    }

    [Fact]
    public void SchedulingARestartInThePastIsRefused()
    {
        UpdateOperationResult result = new UpdateRestartController().Schedule(DateTime.Now.AddMinutes(-5));

        Assert.False(result.Success);
        Assert.Equal("Choose a future restart time.", result.Result);
    }
}

public sealed class OffWindowsTheoryAttribute : TheoryAttribute
{
    public OffWindowsTheoryAttribute()
    {
        if (OperatingSystem.IsWindows()) Skip = "Runs the real Windows Update jobs on Windows.";
    }
}
