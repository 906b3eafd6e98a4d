/*
 * Wraps the Windows Update Agent "Microsoft.Update.AutoUpdate" COM object to read, change, pause
 * and resume Automatic Updates. Each public method creates its own COM object and works through
 * late-bound dynamic calls. Every object it obtains is released in a finally block, so no state is
 * shared between calls. Apply and SetPaused turn exceptions into a failed UpdateOperationResult
 * carrying the message and HResult, whereas Read lets them propagate. Optional properties go
 * through reflection helpers that map a missing property or a failure to null.
 */
using System;
using System.Reflection;

namespace WinUpdates;

/// <summary>
/// Reads and modifies the Windows Automatic Update client configuration.
/// Hardware-impacting operations such as driver updates are intentionally not exposed.
/// </summary>
public class AutomaticUpdateConfiguration
{
    /// <summary>
    /// Reads the Automatic Update service and client settings.
    /// </summary>
    public AutomaticUpdateSettings Read()
    {
        // These are declared outside the try so the finally block can release whatever was created
        // before a failure.
        dynamic? autoUpdate = null;
        dynamic? settings = null;
        dynamic? results = null;

        try
        {
            autoUpdate = UpdateCom.Create("Microsoft.Update.AutoUpdate");
            settings = autoUpdate.Settings;
            results = autoUpdate.Results;

            // Core properties are cast directly, so a failure on any of them ends the read. The
            // four optional values use the Try helpers and become null instead.
            return new AutomaticUpdateSettings(
                (bool)autoUpdate.ServiceEnabled,
                (bool)settings.ReadOnly,
                Convert.ToInt32(settings.NotificationLevel),
                Convert.ToInt32(settings.ScheduledInstallationDay),
                Convert.ToInt32(settings.ScheduledInstallationTime),
                (bool)settings.IncludeRecommendedUpdates,
                TryReadBoolean(settings, "FeaturedUpdatesEnabled"),
                TryReadBoolean(settings, "NonAdministratorsElevated"),
                TryReadDate(results, "LastSearchSuccessDate"),
                TryReadDate(results, "LastInstallationSuccessDate"));
        }
        finally
        {
            // Releases run in reverse order of acquisition, children before the parent AutoUpdate
            // object.
            UpdateCom.Release(results);
            UpdateCom.Release(settings);
            UpdateCom.Release(autoUpdate);
        }
    }

    /// <summary>
    /// Applies the provided non-driver Automatic Update settings.
    /// </summary>
    public UpdateOperationResult Apply(AutomaticUpdateSettings requested)
    {
        ArgumentNullException.ThrowIfNull(requested);

        dynamic? autoUpdate = null;
        dynamic? settings = null;

        try
        {
            autoUpdate = UpdateCom.Create("Microsoft.Update.AutoUpdate");
            settings = autoUpdate.Settings;

            // A policy-locked configuration returns failure before any property is assigned, so
            // nothing is written or saved.
            if ((bool)settings.ReadOnly)
            {
                return new UpdateOperationResult(
                    false,
                    "Automatic Update settings are controlled by policy and are read-only.");
            }

            // Only these four values are written; the requested schedule day, schedule time and
            // read-only flag are not applied. An exception from any setter skips Save and is
            // reported through the catch below.
            settings.NotificationLevel = requested.NotificationLevel;
            settings.IncludeRecommendedUpdates = requested.IncludeRecommendedUpdates;
            TrySetBoolean(settings, "FeaturedUpdatesEnabled", requested.FeaturedUpdatesEnabled);
            TrySetBoolean(settings, "NonAdministratorsElevated", requested.NonAdministratorsElevated);

            // The assignments above are committed only when Save succeeds.
            settings.Save();
            return new UpdateOperationResult(true, "Automatic Update settings saved.");
        }
        catch (Exception ex)
        {
            return new UpdateOperationResult(false, ex.Message, HResult: ex.HResult);
        }
        finally
        {
            UpdateCom.Release(settings);
            UpdateCom.Release(autoUpdate);
        }
    }

    /// <summary>
    /// Pauses Automatic Updates until the service is resumed or the period expires.
    /// </summary>
    public UpdateOperationResult Pause() => SetPaused(paused: true);

    /// <summary>
    /// Resumes Automatic Updates.
    /// </summary>
    public UpdateOperationResult Resume() => SetPaused(paused: false);

    private static UpdateOperationResult SetPaused(bool paused)
    {
        dynamic? autoUpdate = null;

        try
        {
            autoUpdate = UpdateCom.Create("Microsoft.Update.AutoUpdate");
            // One helper backs both Pause and Resume; the flag picks the COM method and the
            // success message.
            if (paused)
            {
                autoUpdate.Pause();
            }
            else
            {
                autoUpdate.Resume();
            }

            return new UpdateOperationResult(
                true,
                paused ? "Automatic updates paused temporarily." : "Automatic updates resumed.");
        }
        catch (Exception ex)
        {
            return new UpdateOperationResult(false, ex.Message, HResult: ex.HResult);
        }
        finally
        {
            UpdateCom.Release(autoUpdate);
        }
    }

    private static bool? TryReadBoolean(object value, string propertyName)
    {
        try
        {
            // Reflection on the COM object's runtime type lets a property that the object lacks
            // fail into the catch and yield null.
            return Convert.ToBoolean(value.GetType().InvokeMember(
                propertyName,
                BindingFlags.GetProperty,
                binder: null,
                value,
                args: null));
        }
        catch
        {
            return null;
        }
    }

    private static void TrySetBoolean(object value, string propertyName, bool? requested)
    {
        // Null means the current value is left as it is. Unlike the readers, this helper does not
        // catch a setter failure, so it reaches Apply's catch.
        if (!requested.HasValue)
        {
            return;
        }

        value.GetType().InvokeMember(
            propertyName,
            BindingFlags.SetProperty,
            binder: null,
            value,
            new object[] { requested.Value });
    }

    private static DateTime? TryReadDate(object value, string propertyName)
    {
        try
        {
            DateTime date = Convert.ToDateTime(value.GetType().InvokeMember(
                propertyName,
                BindingFlags.GetProperty,
                binder: null,
                value,
                args: null));
            // A value with a year of 1999 or earlier returns null. A later value goes through
            // ToLocalTime, which treats an unspecified kind as UTC.
            return date.Year >= 2000 ? date.ToLocalTime() : null;
        }
        catch
        {
            return null;
        }
    }
}
