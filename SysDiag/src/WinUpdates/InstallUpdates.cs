using System;
using System.Collections.Generic;

namespace WinUpdates;

public class InstallUpdates
{
    public UpdateOperationResult Install(GetUpdates updates, IEnumerable<string> identities, State state, UpdateErrors errors)
    {
        ArgumentNullException.ThrowIfNull(updates);
        ArgumentNullException.ThrowIfNull(identities);
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(errors);
        dynamic? session = null;
        dynamic? updatesToInstall = null;
        dynamic? installer = null;
        dynamic? result = null;
        errors.Clear();
        try
        {
            updates.Services.EnsureRunning();
            updatesToInstall = updates.CreateUpdateCollection(identities);
            int selectedCount = Convert.ToInt32(updatesToInstall.Count);
            if (selectedCount is 0) return new UpdateOperationResult(false, "NoUpdatesSelected", false, 0, 0);
            DownloadUpdates.AcceptRequiredLicenses(updatesToInstall);
            state.BeginInstall();
            session = UpdateCom.CreateSession();
            installer = session.CreateUpdateInstaller();
            installer.Updates = updatesToInstall;
            result = installer.Install();
            int resultCode = Convert.ToInt32(result.ResultCode);
            int hResult = Convert.ToInt32(result.HResult);
            bool rebootRequired = (bool)result.RebootRequired;
            var message = UpdateCom.ResultCodeToString(resultCode);
            var success = resultCode is 2;
            if (!success) errors.Record("Install", "Update installation result: " + message, hResult);
            state.CompleteInstall(message, rebootRequired);
            return new UpdateOperationResult(success, message, rebootRequired, hResult, selectedCount);
        }
        catch (Exception ex)
        {
            errors.Capture("Install", ex);
            state.SetError();
            return new UpdateOperationResult(false, "Error", false, ex.HResult, 0);
        }
        finally
        {
            UpdateCom.Release(result);
            UpdateCom.Release(installer);
            UpdateCom.Release(updatesToInstall);
            UpdateCom.Release(session);
        }
    }
}
