/*
 * Downloads the updates chosen by identity through update COM objects and reports the outcome.
 * Download builds an update collection from the identities, accepts any pending licences, runs a
 * downloader from a new session, and records progress in State and failures in UpdateErrors. Every
 * COM object it created is passed to Release in finally.
 */
using System;
using System.Collections.Generic;

namespace WinUpdates;

public class DownloadUpdates
{
    public UpdateOperationResult Download(GetUpdates updates, IEnumerable<string> identities, State state, UpdateErrors errors)
    {
        ArgumentNullException.ThrowIfNull(updates);
        ArgumentNullException.ThrowIfNull(identities);
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(errors);
        // Declared before the try block so finally can hand each one to Release, even when an
        // early return left it null.
        dynamic? session = null;
        dynamic? updatesToDownload = null;
        dynamic? downloader = null;
        dynamic? result = null;
        // Cleared first, so errors holds only this call's failures.
        errors.Clear();
        try
        {
            updates.Services.EnsureRunning();
            updatesToDownload = updates.CreateUpdateCollection(identities);
            int selectedCount = Convert.ToInt32(updatesToDownload.Count);
            if (selectedCount is 0) return new UpdateOperationResult(false, "NoUpdatesSelected", false, 0, 0);
            AcceptRequiredLicenses(updatesToDownload);
            state.BeginDownload();
            session = UpdateCom.CreateSession();
            downloader = session.CreateUpdateDownloader();
            downloader.Updates = updatesToDownload;
            result = downloader.Download();
            int resultCode = Convert.ToInt32(result.ResultCode);
            int hResult = Convert.ToInt32(result.HResult);
            var message = UpdateCom.ResultCodeToString(resultCode);
            // Only result code 2 counts as success. Any other code is recorded with its HResult,
            // but the state still completes with the message.
            var success = resultCode is 2;
            if (!success) errors.Record("Download", "Update download result: " + message, hResult);
            state.CompleteDownload(message);
            return new UpdateOperationResult(success, message, false, hResult, selectedCount);
        }
        catch (Exception ex)
        {
            errors.Capture("Download", ex);
            state.SetError();
            // On an exception the selected count is reported as 0, even if the collection was
            // built.
            return new UpdateOperationResult(false, "Error", false, ex.HResult, 0);
        }
        finally
        {
            UpdateCom.Release(result);
            UpdateCom.Release(downloader);
            UpdateCom.Release(updatesToDownload);
            UpdateCom.Release(session);
        }
    }
    internal static void AcceptRequiredLicenses(dynamic updates)
    {
        int count = Convert.ToInt32(updates.Count);
        for (var i = 0; i < count; i++)
        {
            dynamic? update = updates.Item(i);
            // Updates whose licence is already accepted are skipped, so AcceptEula runs only for
            // pending ones.
            if ((bool)update.EulaAccepted) continue;
            update.AcceptEula();
        }
    }
}
