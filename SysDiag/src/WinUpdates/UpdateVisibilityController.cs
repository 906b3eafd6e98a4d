/*
 * Sets the hidden flag on each update named by an identity, resolving it through GetUpdates and
 * assigning IsHidden by dynamic dispatch, and reports how many were changed.
 */
using System;
using System.Collections.Generic;

namespace WinUpdates;

public class UpdateVisibilityController
{
    public UpdateOperationResult SetHidden(
        GetUpdates updates,
        IEnumerable<string> identities,
        bool hidden)
    {
        ArgumentNullException.ThrowIfNull(updates);
        ArgumentNullException.ThrowIfNull(identities);

        var affected = 0;

        try
        {
            foreach (var identity in identities)
            {
                dynamic item = updates.GetUpdateObject(identity);
                item.IsHidden = hidden;
                affected++;
            }

            return new UpdateOperationResult(
                true,
                hidden ? "Hidden" : "Visible",
                false,
                0,
                affected);
        }
        catch (Exception ex)
        {
            // The count reports identities already changed before the exception; those changes are
            // not undone.
            return new UpdateOperationResult(
                false,
                ex.Message,
                false,
                ex.HResult,
                affected);
        }
    }
}
