/*
 * Removes the selected installed updates through the update COM installer and reports the outcome.
 * The update services are started first, and the identities are turned into a COM update
 * collection. An empty collection returns early, before the operation state is touched. Otherwise
 * the operation state is moved into uninstall, the installer runs, and its result code, HResult
 * and reboot flag are copied into the state, the error collector and the returned result. Any
 * exception is captured into the collector and puts the state into its error status. The finally
 * block releases all four COM references whatever the outcome.
 */
namespace WinUpdates;

/// <summary>
/// Removes the selected installed Windows Update packages.
/// </summary>
public class UninstallUpdates
{
    /// <summary>
    /// Runs the installed-update removal operation.
    /// </summary>
    /// <param name="updates">The loaded update workspace.</param>
    /// <param name="identities">Installed update identities selected for removal.</param>
    /// <param name="state">The update operation state to update.</param>
    /// <param name="errors">The error collector to update.</param>
    /// <returns>The removal operation outcome.</returns>
    public UpdateOperationResult Uninstall(GetUpdates updates, IEnumerable<string> identities, State state, UpdateErrors errors)
    {
        ArgumentNullException.ThrowIfNull(updates);
        ArgumentNullException.ThrowIfNull(identities);
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(errors);

        // These are declared outside the try so the finally block can release whichever objects
        // were created; any not yet reached are still null when passed to Release.
        dynamic? session = null;
        dynamic? selectedUpdates = null;
        dynamic? installer = null;
        dynamic? installResult = null;

        // Clearing first means the collector holds only errors from this call.
        errors.Clear();

        try
        {
            updates.Services.EnsureRunning();

            selectedUpdates = updates.CreateUpdateCollection(identities);
            var selectedCount = Convert.ToInt32(selectedUpdates.Count);
            // Returning here skips BeginUninstall, so the state is left unchanged; the finally
            // block still releases the empty collection.
            if (selectedCount == 0)
            {
                return new UpdateOperationResult(false, "NoUpdatesSelected", false, 0, 0);
            }

            state.BeginUninstall();
            session = UpdateCom.CreateSession();
            installer = session.CreateUpdateInstaller();
            installer.Updates = selectedUpdates;
            installResult = installer.Uninstall();

            var resultCode = Convert.ToInt32(installResult.ResultCode);
            var hResult = Convert.ToInt32(installResult.HResult);
            var rebootRequired = (bool)installResult.RebootRequired;
            var message = UpdateCom.ResultCodeToString(resultCode);
            // Only code 2 counts as success; any other code records an error but still completes
            // the state with the message and reboot flag.
            var success = resultCode == 2;

            if (!success)
            {
                errors.Record("Uninstall", "Update removal result: " + message, hResult);
            }

            state.CompleteInstall(message, rebootRequired);
            return new UpdateOperationResult(success, message, rebootRequired, hResult, selectedCount);
        }
        catch (Exception ex)
        {
            errors.Capture("Uninstall", ex);
            state.SetError();
            // The count is reported as 0 even when updates had been selected before the failure.
            return new UpdateOperationResult(false, "Error", false, ex.HResult, 0);
        }
        finally
        {
            UpdateCom.Release(installResult);
            UpdateCom.Release(installer);
            UpdateCom.Release(selectedUpdates);
            UpdateCom.Release(session);
        }
    }
}
