namespace WinUpdates;

/// <summary>
/// Local managed Windows Update maintenance-window policy values.
/// </summary>
public class UpdateMaintenanceWindowPolicySettings
{
    public bool PolicyConfigured { get; private set; }
    public bool Enabled { get; private set; }
    public int UpdateActions { get; private set; }
    public string StartDate { get; private set; }
    public string StartTime { get; private set; }
    public int DurationHours { get; private set; }
    public int RepeatScheduleOption { get; private set; }
    public bool WeeklySunday { get; private set; }
    public bool WeeklyMonday { get; private set; }
    public bool WeeklyTuesday { get; private set; }
    public bool WeeklyWednesday { get; private set; }
    public bool WeeklyThursday { get; private set; }
    public bool WeeklyFriday { get; private set; }
    public bool WeeklySaturday { get; private set; }
    public int MonthlySchedule { get; private set; }
    public int MonthlyDayOfMonth { get; private set; }
    public int MonthlyOccurrenceInMonth { get; private set; }
    public int MonthlyDayOfWeek { get; private set; }
    public bool SupportedByCurrentOs { get; private set; }
    public string SupportText { get; private set; }

    public UpdateMaintenanceWindowPolicySettings(
        bool policyConfigured,
        bool enabled,
        int updateActions,
        string startDate,
        string startTime,
        int durationHours,
        int repeatScheduleOption,
        bool weeklySunday,
        bool weeklyMonday,
        bool weeklyTuesday,
        bool weeklyWednesday,
        bool weeklyThursday,
        bool weeklyFriday,
        bool weeklySaturday,
        int monthlySchedule,
        int monthlyDayOfMonth,
        int monthlyOccurrenceInMonth,
        int monthlyDayOfWeek,
        bool supportedByCurrentOs,
        string supportText)
    {
        PolicyConfigured = policyConfigured;
        Enabled = enabled;
        UpdateActions = updateActions;
        StartDate = startDate;
        StartTime = startTime;
        DurationHours = durationHours;
        RepeatScheduleOption = repeatScheduleOption;
        WeeklySunday = weeklySunday;
        WeeklyMonday = weeklyMonday;
        WeeklyTuesday = weeklyTuesday;
        WeeklyWednesday = weeklyWednesday;
        WeeklyThursday = weeklyThursday;
        WeeklyFriday = weeklyFriday;
        WeeklySaturday = weeklySaturday;
        MonthlySchedule = monthlySchedule;
        MonthlyDayOfMonth = monthlyDayOfMonth;
        MonthlyOccurrenceInMonth = monthlyOccurrenceInMonth;
        MonthlyDayOfWeek = monthlyDayOfWeek;
        SupportedByCurrentOs = supportedByCurrentOs;
        SupportText = supportText;
    }
}
