/*
 * Immutable snapshot of automatic-update settings: every value is supplied once through the
 * constructor and exposed through read-only properties, so the object can be handed around without
 * callers changing it.
 */
using System;

namespace WinUpdates
{
    public class AutomaticUpdateSettings
    {
        /// <summary>
        /// Setters are private and only the constructor assigns them; integer values are stored as
        /// given, with no range check.
        /// </summary>
        public bool ServiceEnabled { get; private set; } public bool ReadOnly { get; private set; } public int NotificationLevel { get; private set; } public int ScheduledInstallationDay { get; private set; }
        /// <summary>
        /// The nullable properties can hold null, so a snapshot can represent a value that was not
        /// supplied.
        /// </summary>
        public int ScheduledInstallationTime { get; private set; } public bool IncludeRecommendedUpdates { get; private set; } public bool? FeaturedUpdatesEnabled { get; private set; }
        public bool? NonAdministratorsElevated { get; private set; } public DateTime? LastSearchSuccessDate { get; private set; } public DateTime? LastInstallationSuccessDate { get; private set; }

        /// <summary>
        /// Copies each argument to its property unchanged; passing null for a nullable parameter
        /// leaves that property null.
        /// </summary>
        public AutomaticUpdateSettings(bool serviceEnabled, bool readOnly, int notificationLevel, int scheduledInstallationDay, int scheduledInstallationTime, bool includeRecommendedUpdates, bool? featuredUpdatesEnabled, bool? nonAdministratorsElevated, DateTime? lastSearchSuccessDate, DateTime? lastInstallationSuccessDate)
        {
            ServiceEnabled = serviceEnabled; ReadOnly = readOnly; NotificationLevel = notificationLevel; ScheduledInstallationDay = scheduledInstallationDay; ScheduledInstallationTime = scheduledInstallationTime;
            IncludeRecommendedUpdates = includeRecommendedUpdates; FeaturedUpdatesEnabled = featuredUpdatesEnabled; NonAdministratorsElevated = nonAdministratorsElevated;
            LastSearchSuccessDate = lastSearchSuccessDate; LastInstallationSuccessDate = lastInstallationSuccessDate;
        }
    }
}
