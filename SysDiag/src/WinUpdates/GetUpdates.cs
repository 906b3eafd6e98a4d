/*
 * Runs Windows Update searches through late-bound COM calls and turns each result into an
 * AvailableUpdate held in one of four lists. Search fills the available and optional lists and
 * reports progress and failures through State and UpdateErrors. LoadHidden and LoadInstalled fill
 * their own lists from separate queries without resetting the others. Every COM update object is
 * cached by identity in updateObjects, so an update found by several queries shares one object,
 * and CreateUpdateCollection and GetUpdateObject hand those cached objects to other code in the
 * namespace. ClearResults, run by Dispose and at the start of Search, empties the lists and passes
 * every cached object and collection to UpdateCom.Release.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;

namespace WinUpdates
{
    public class GetUpdates : IDisposable
    {
        private readonly List<AvailableUpdate> availableUpdates = [];
        private readonly List<AvailableUpdate> optionalUpdates = [];
        private readonly List<AvailableUpdate> hiddenUpdates = [];
        private readonly List<AvailableUpdate> installedUpdates = [];
        /// <summary>
        /// Keyed by update identity, ignoring case, with one COM object per identity that is reused
        /// when the same update turns up in another search.
        /// </summary>
        private readonly Dictionary<string, object> updateObjects = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Search result collections are kept until ClearResults so they can be passed to
        /// UpdateCom.Release along with the cached objects.
        /// </summary>
        private readonly List<object> updateCollections = [];

        public UpdateServices Services { get; } = new();
        public IReadOnlyList<AvailableUpdate> AvailableUpdates => availableUpdates;
        public IReadOnlyList<AvailableUpdate> OptionalUpdates => optionalUpdates;
        public IReadOnlyList<AvailableUpdate> HiddenUpdates => hiddenUpdates;
        public IReadOnlyList<AvailableUpdate> InstalledUpdates => installedUpdates;
        /// <summary>
        /// Counts only the main search results, not hidden or installed ones.
        /// </summary>
        public int Count => availableUpdates.Count;

        public void Search(State state, UpdateErrors errors)
        {
            ArgumentNullException.ThrowIfNull(state);
            ArgumentNullException.ThrowIfNull(errors);

            // Clearing first means a failed scan never leaves results from an earlier call in
            // place. The catch blocks clear again to drop anything read before the failure.
            ClearResults();
            errors.Clear();
            state.BeginSearch();

            try
            {
                Services.EnsureRunning();
                // Windows Update search criteria: updates that are neither installed nor hidden.
                object collection = SearchCollection("IsInstalled=0 and IsHidden=0");
                updateCollections.Add(collection);
                ReadCollection(collection, availableUpdates, hidden: false, installed: false);
                // The optional list is a subset of the available list and holds the same
                // AvailableUpdate instances.
                optionalUpdates.AddRange(availableUpdates.Where(update => update.IsOptional));
                state.CompleteSearch(availableUpdates.Count);
                // The reboot status is read only after the search succeeds. An exception here
                // still reaches the general catch, which clears the results already read.
                state.SetRebootRequired(new UpdateSystemStatusReader().Read().RebootRequired);
            }
            catch (UpdateServiceException exception)
            {
                // Service failures are tagged separately. This catch must stay ahead of the
                // broader Exception catch, which would otherwise take them.
                ClearResults();
                errors.Capture("Services", exception);
                state.SetError();
            }
            catch (Exception exception)
            {
                ClearResults();
                errors.Capture("Search", exception);
                state.SetError();
            }
        }

        /// <summary>
        /// Unlike Search, this leaves State and the other lists untouched and only records errors.
        /// Because the hidden list is cleared after the query, a failure in EnsureRunning or the
        /// search keeps the previous hidden list.
        /// </summary>
        public void LoadHidden(UpdateErrors errors)
        {
            ArgumentNullException.ThrowIfNull(errors);

            try
            {
                Services.EnsureRunning();
                object collection = SearchCollection("IsInstalled=0 and IsHidden=1");
                updateCollections.Add(collection);
                hiddenUpdates.Clear();
                ReadCollection(collection, hiddenUpdates, hidden: true, installed: false);
            }
            catch (Exception exception)
            {
                errors.Capture("Hidden updates", exception);
            }
        }

        public void LoadInstalled(UpdateErrors errors)
        {
            ArgumentNullException.ThrowIfNull(errors);

            try
            {
                Services.EnsureRunning();
                // Selects every installed update. Only those the update object reports as
                // uninstallable are kept below.
                object collection = SearchCollection("IsInstalled=1");
                updateCollections.Add(collection);
                installedUpdates.Clear();

                List<AvailableUpdate> allInstalled = [];
                // Every installed update is still cached in updateObjects by ReadCollection, even
                // the ones the filter then drops.
                ReadCollection(collection, allInstalled, hidden: false, installed: true);
                installedUpdates.AddRange(allInstalled.Where(update => update.IsUninstallable));
            }
            catch (Exception exception)
            {
                errors.Capture("Installed updates", exception);
            }
        }

        /// <summary>
        /// Builds the collection from cached objects only. Duplicates, compared without regard to
        /// case, are dropped, and identities missing from the cache are skipped. For example, input
        /// [A, a, X] with only A cached gives a one-item collection.
        /// </summary>
        internal object CreateUpdateCollection(IEnumerable<string> identities)
        {
            ArgumentNullException.ThrowIfNull(identities);
            return UpdateCom.CreateCollection(identities
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(updateObjects.ContainsKey)
                .Select(identity => updateObjects[identity])
                .ToList());
        }

        /// <summary>
        /// Throws rather than returning null, so callers learn that the update is gone after
        /// ClearResults or a new Search.
        /// </summary>
        internal object GetUpdateObject(string identity)
        {
            if (!updateObjects.TryGetValue(identity, out object? updateObject))
            {
                throw new KeyNotFoundException("Update " + identity + " is no longer in the current scan results.");
            }

            return updateObject;
        }

        internal AvailableUpdate GetUpdate(string identity)
        {
            // Looks through the available, hidden and installed lists in that order and returns
            // the first match, so an identity present in several lists resolves to its available
            // entry.
            return availableUpdates.Concat(hiddenUpdates).Concat(installedUpdates)
                .FirstOrDefault((AvailableUpdate item) => string.Equals(item.Identity, identity, StringComparison.OrdinalIgnoreCase))
                ?? throw new KeyNotFoundException("Update " + identity + " is no longer in the current scan results.");
        }

        public void Dispose()
        {
            ClearResults();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the Updates collection outlives this call, and the caller must track it. The
        /// session, searcher and search result go to UpdateCom.Release in the finally block,
        /// whether the search returned or threw.
        /// </summary>
        private object SearchCollection(string criteria)
        {
            object? session = null;
            object? searcher = null;
            object? searchResult = null;

            try
            {
                session = UpdateCom.CreateSession();
                searcher = ((dynamic)session).CreateUpdateSearcher();
                searchResult = ((dynamic)searcher).Search(criteria);
                return ((dynamic)searchResult).Updates;
            }
            finally
            {
                UpdateCom.Release(searchResult);
                UpdateCom.Release(searcher);
                UpdateCom.Release(session);
            }
        }

        private void ReadCollection(object collection, List<AvailableUpdate> target, bool hidden, bool installed)
        {
            dynamic updates = collection;
            int count = Convert.ToInt32(updates.Count);
            for (int index = 0; index < count; index++)
            {
                object updateObject = updates.Item(index);
                string identity = UpdateCom.GetIdentity(updateObject);
                // When the identity is already cached, the newly fetched object is released and
                // the cached one is used instead, which keeps one live object per identity. For
                // example, an update found by Search and again by LoadInstalled shares the first
                // object.
                if (!updateObjects.TryAdd(identity, updateObject))
                {
                    UpdateCom.Release(updateObject);
                    updateObject = updateObjects[identity];
                }
                target.Add(CreateUpdate(updateObject, identity, hidden, installed));
            }
        }

        /// <summary>
        /// Reads the update's properties through late binding into an AvailableUpdate. The hidden
        /// and installed flags from the query are ORed with the object's own flags, so a result of
        /// the IsHidden=1 query counts as hidden whatever the object reports.
        /// </summary>
        private static AvailableUpdate CreateUpdate(
            object updateObject,
            string identity,
            bool hidden,
            bool installed)
        {
            dynamic update = updateObject;
            // Type 2 is labelled Driver, and every other value, including unknown ones, Software.
            int updateType = Convert.ToInt32(update.Type);
            // BrowseOnly is read through reflection, so a property that can't be read gives false
            // instead of stopping the whole update.
            bool browseOnly = TryReadBoolean(updateObject, "BrowseOnly");
            // 0 and 1 get fixed texts below; any other value falls through to "May require
            // restart".
            int rebootBehavior = Convert.ToInt32(update.InstallationBehavior.RebootBehavior);
            return new AvailableUpdate(
                identity,
                update.Title?.ToString() ?? "Unknown update",
                update.Description?.ToString() ?? string.Empty,
                UpdateCom.ReadStrings(update.KBArticleIDs),
                UpdateCom.ReadCategories(update.Categories),
                updateType == 2 ? "Driver" : "Software",
                browseOnly,
                (bool)update.IsDownloaded,
                (bool)update.IsMandatory,
                hidden || (bool)update.IsHidden,
                installed || (bool)update.IsInstalled,
                (bool)update.IsUninstallable,
                update.MsrcSeverity?.ToString() ?? string.Empty,
                Convert.ToUInt64(update.MaxDownloadSize),
                rebootBehavior switch
                {
                    0 => "Never requires restart",
                    1 => "Always requires restart",
                    _ => "May require restart"
                },
                update.SupportUrl?.ToString() ?? string.Empty,
                TryReadDate(updateObject, "LastDeploymentChangeTime"));
        }

        /// <summary>
        /// Any exception from the property read or the conversion yields false.
        /// </summary>
        private static bool TryReadBoolean(object update, string propertyName)
        {
            try
            {
                return Convert.ToBoolean(update.GetType().InvokeMember(
                    propertyName,
                    System.Reflection.BindingFlags.GetProperty,
                    binder: null,
                    update,
                    args: null));
            }
            catch
            {
                return false;
            }
        }

        private static DateTime? TryReadDate(object update, string propertyName)
        {
            try
            {
                object? value = update.GetType().InvokeMember(
                    propertyName,
                    System.Reflection.BindingFlags.GetProperty,
                    binder: null,
                    update,
                    args: null);
                // Converted to local time. Any exception from the read or the conversion yields
                // null, so a date that can't be read doesn't stop the update being built.
                return Convert.ToDateTime(value).ToLocalTime();
            }
            catch
            {
                return null;
            }
        }

        private void ClearResults()
        {
            availableUpdates.Clear();
            optionalUpdates.Clear();
            hiddenUpdates.Clear();
            installedUpdates.Clear();
            // Distinct makes sure an object stored under more than one key is released only once.
            foreach (object updateObject in updateObjects.Values.Distinct())
            {
                UpdateCom.Release(updateObject);
            }
            updateObjects.Clear();
            // Collections are released after the individual update objects taken from them.
            foreach (object collection in updateCollections)
            {
                UpdateCom.Release(collection);
            }
            updateCollections.Clear();
        }
    }
}
