/*
 * Turns a time-ordered list of timeline items into correlation insights about crashes, system
 * changes and storage signals. Each builder picks items by exact category strings and pairs
 * failures with an earlier change, update or driver event, or with a storage signal close by. It
 * then passes one CorrelationInsight to AddInsight, with severity, confidence text, steps and a
 * score derived from the time gap. BuildCrashInsights only gathers crash and storage pairs inside
 * its loop, then hands them to AddStorageNearCrashInsight, which emits at most one storage insight
 * for the whole run. Pattern helpers read English and Dutch event-log field labels so that
 * repeated crashes can be grouped.
 */
using System.Globalization;
using System.Linq.Expressions;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
    /// <summary>
    /// Emits one insight per change item that is followed by at least two failures. Windows from
    /// different changes can overlap, so the same failure may be counted under several changes. For
    /// example, a change at 10:00 with failures at 10:30 and 14:00 gives a 30-minute first gap and
    /// an insight dated 14:00.
    /// </summary>
    private void BuildChangeImpactInsights(List<CorrelationTimelineItem> ordered)
    {
        var changes = ordered.Where(item => IsChangeCategory(item.Category)).ToList();
        foreach (var change in changes)
        {
            // The full ordered list is scanned again for each change. The window includes a
            // failure at exactly the change time and one at exactly 24 hours later. Sorting here
            // lets first and latest be read from the two ends of the list.
            var failures = ordered
                .Where(item => IsFailureCategory(item.Category))
                .Where(item => !IsSelfDiagnosticItem(item))
                .Where(item => item.Time >= change.Time && item.Time - change.Time <= TimeSpan.FromHours(24))
                .OrderBy(item => item.Time)
                .ToList();

            // A single failure after a change is not reported by this builder.
            if (failures.Count < 2)
            {
                continue;
            }

            var first = failures[0];
            var latest = failures[^1];
            var gap = first.Time - change.Time;

            // Severity becomes Critical if any failure in the window is Critical. The evidence is
            // the change plus up to four distinct failure evidence strings, compared
            // case-insensitively. The score grows with failure count through LeadCountBonus and is
            // then scaled by the first-failure gap.
            AddInsight(new CorrelationInsight(
                latest.Time,
                failures.Any(item => item.Severity == "Critical") ? "Critical" : "Warning",
                "Multiple failures followed a system change",
                failures.Count.ToString(CultureInfo.InvariantCulture) + " failure records appeared within 24 hours after " + change.Title + ". First failure was " + FormatAge(gap) + " later: " + first.Title + "." + BuildTimingOnlyCaution(failures, "the system change"),
                change.Evidence + " | " + string.Join(" | ", failures.Select(item => item.Evidence).Distinct(StringComparer.OrdinalIgnoreCase).Take(4)),
                "Start by checking that change, then compare the first failure time against update, driver, runtime, and install history.",
                BuildTimingOnlyConfidence(failures, gap),
                BuildInsightSteps(
                    ("Change", change),
                    ("First failure", first),
                    ("Latest failure", latest)),
                BuildTimingOnlyLeadReason(failures, gap, "system change"),
                ScoreForGap(gap, LeadCountBonus(failures.Count))));
        }
    }

    /// <summary>
    /// Crash items are filtered by three category names, with self-diagnostic and runtime-noise
    /// items removed. Each crash can produce an update insight and a driver insight, and can also
    /// record one storage pairing for the combined storage insight built after the loop.
    /// </summary>
    private void BuildCrashInsights(List<CorrelationTimelineItem> ordered)
    {
        var storageLinks = new List<(CorrelationTimelineItem Crash, CorrelationTimelineItem Storage, TimeSpan Gap)>();
        var crashes = ordered
            .Where(item => item.Category is "Crash dump" or "Crash / unexpected shutdown" or "Application crash")
            .Where(item => !IsSelfDiagnosticItem(item))
            .Where(item => !IsApplicationRuntimeNoise(item))
            .ToList();

        foreach (var crash in crashes)
        {
            // Uses a 24-hour window for updates, against 12 hours for driver or device events
            // below. An application crash is rated Warning with base score 8; other crash kinds
            // are Critical with base 18.
            var update = FindPrior(ordered, crash, item => item.Category == "Windows Update", TimeSpan.FromHours(24));
            if (update is not null)
            {
                var gap = crash.Time - update.Time;
                // The timing helpers take a collection, so the single crash is wrapped in a
                // one-element array.
                var singleCrash = new[] { crash };
                AddInsight(new CorrelationInsight(
                    crash.Time,
                    crash.Category == "Application crash" ? "Warning" : "Critical",
                    "Crash followed a Windows Update event",
                    crash.Title + " happened " + FormatAge(gap) + " after " + update.Title + "." + BuildTimingOnlyCaution(singleCrash, "the update"),
                    update.Evidence + " | " + crash.Evidence,
                    "If the crash started after this update, compare the update title, driver changes, and crash file before uninstalling anything.",
                    BuildTimingOnlyConfidence(singleCrash, gap),
                    BuildInsightSteps(("Change", update), ("Failure", crash)),
                    BuildTimingOnlyLeadReason(singleCrash, gap, "Windows Update event"),
                    ScoreForGap(gap, crash.Category == "Application crash" ? 8 : 18)));
            }

            // Checked separately from the update lookup, so one crash can yield both insights.
            // Base scores here are 10 and 20, slightly above the update case.
            var driver = FindPrior(ordered, crash, item => item.Category is "Device / driver" or "Device Manager", TimeSpan.FromHours(12));
            if (driver is not null)
            {
                var gap = crash.Time - driver.Time;
                var singleCrash = new[] { crash };
                AddInsight(new CorrelationInsight(
                    crash.Time,
                    crash.Category == "Application crash" ? "Warning" : "Critical",
                    "Device or driver event happened before a crash",
                    crash.Title + " happened " + FormatAge(gap) + " after " + driver.Title + "." + BuildTimingOnlyCaution(singleCrash, "the driver or device event"),
                    driver.Evidence + " | " + crash.Evidence,
                    "Check the affected device, driver version, and rollback/install date before blaming unrelated hardware.",
                    BuildTimingOnlyConfidence(singleCrash, gap),
                    BuildInsightSteps(("Driver or device", driver), ("Failure", crash)),
                    BuildTimingOnlyLeadReason(singleCrash, gap, "driver or device event"),
                    ScoreForGap(gap, crash.Category == "Application crash" ? 10 : 20)));
            }

            var storage = FindNearby(ordered, crash, item => item.Category == "Storage", TimeSpan.FromHours(2));
            if (storage is not null)
            {
                // Duration makes the gap absolute. A storage signal before or after the crash
                // therefore ranks only by its distance from the crash.
                storageLinks.Add((crash, storage, (crash.Time - storage.Time).Duration()));
            }
        }

        // Called once after the loop, so all crash and storage pairings collapse into a single
        // insight instead of one per crash.
        AddStorageNearCrashInsight(storageLinks);
    }

    /// <summary>
    /// Does nothing for an empty list. The closest link has the smallest gap, and a tie goes to the
    /// later crash. Crashes and storage signals are each deduplicated by timeline signature,
    /// keeping the first of each group, then sorted by time. One distinct crash gives the
    /// single-crash insight with base score 22; several give the repeated-pattern insight.
    /// </summary>
    private void AddStorageNearCrashInsight(IReadOnlyList<(CorrelationTimelineItem Crash, CorrelationTimelineItem Storage, TimeSpan Gap)> links)
    {
        if (links.Count == 0)
        {
            return;
        }

        // First is safe because the empty case has already returned.
        var closest = links.OrderBy(link => link.Gap).ThenByDescending(link => link.Crash.Time).First();
        var uniqueCrashes = links
            .Select(link => link.Crash)
            .GroupBy(BuildTimelineItemSignature)
            .Select(group => group.First())
            .OrderBy(item => item.Time)
            .ToList();
        // A single system-level failure among the crashes changes the wording, drops the timing
        // caveat and raises confidence to Strong lead.
        var hasDirectSystemFailure = uniqueCrashes.Any(IsDirectSystemFailureFollowUp);

        var uniqueStorage = links
            .Select(link => link.Storage)
            .GroupBy(BuildTimelineItemSignature)
            .Select(group => group.First())
            .OrderBy(item => item.Time)
            .ToList();
        // Groups with the most crashes come first, and ties go to the group with the newest crash.
        // FormatCrashPatternList relies on this order when it shows only the first few.
        var repeatedCrashGroups = uniqueCrashes
            .GroupBy(BuildCrashPatternSignature)
            .OrderByDescending(group => group.Count())
            .ThenByDescending(group => group.Max(item => item.Time))
            .ToList();
        // The branch depends on distinct crashes, not on links. Duplicates with the same signature
        // count as one crash.
        if (uniqueCrashes.Count == 1)
        {
            AddInsight(new CorrelationInsight(
                closest.Crash.Time,
                "Critical",
                "Storage warning lined up with a crash",
                BuildStorageNearCrashDiagnosis(hasDirectSystemFailure) + " " + closest.Storage.Title + " was logged within " + FormatAge(closest.Gap) + " of " + closest.Crash.Title + ". Treat the crash as possibly storage-related until disk health, controller, and file-system errors are checked." + (hasDirectSystemFailure ? "" : " This is timing support; it does not confirm that storage caused the crash."),
                closest.Storage.Evidence + " | " + closest.Crash.Evidence,
                "Prioritize disk health, controller errors, file-system errors, and recent storage-driver changes before changing unrelated apps or drivers.",
                BuildStorageNearCrashConfidence(hasDirectSystemFailure, uniqueCrashes.Count, closest.Gap),
                BuildInsightSteps(("Storage signal", closest.Storage), ("Failure", closest.Crash)),
                BuildStorageNearCrashLeadReason(hasDirectSystemFailure, repeated: false),
                ScoreForGap(closest.Gap, 22)));
            return;
        }

        var latest = uniqueCrashes[^1];
        var repeatedPatternCount = repeatedCrashGroups.Count;
        // The largest gap among all links is the bound quoted as "all matched crashes were
        // within". For example, gaps of 5 minutes, 40 minutes and 1 hour 50 give closest 5 minutes
        // and allGap 1 hour 50.
        var allGap = links.OrderByDescending(link => link.Gap).Select(link => link.Gap).First();
        AddInsight(new CorrelationInsight(
            latest.Time,
            "Critical",
            "Repeated crash patterns appeared near storage warnings",
            BuildStorageNearCrashDiagnosis(hasDirectSystemFailure) + " " + repeatedPatternCount.ToString(CultureInfo.InvariantCulture) + " crash pattern" + (repeatedPatternCount == 1 ? "" : "s") + " appeared close to " + uniqueStorage.Count.ToString(CultureInfo.InvariantCulture) + " storage signal" + (uniqueStorage.Count == 1 ? "" : "s") + " (" + uniqueCrashes.Count.ToString(CultureInfo.InvariantCulture) + " nearby crash record" + (uniqueCrashes.Count == 1 ? "" : "s") + " total). Repeated patterns: " + FormatCrashPatternList(repeatedCrashGroups, 3) + ". The closest match was " + closest.Crash.Title + " within " + FormatAge(closest.Gap) + " of " + closest.Storage.Title + "; all matched crashes were within " + FormatAge(allGap) + " of a storage warning." + (hasDirectSystemFailure ? "" : " These are app or service crash records, so this is timing support and a first check, not confirmation that storage caused every failure."),
            string.Join(" | ", uniqueStorage.TakeLast(2)
                .Concat(uniqueCrashes.TakeLast(2))
                .Select(item => item.Evidence)
                .Distinct(StringComparer.OrdinalIgnoreCase)),
            "Check storage health first: disk SMART, NVMe/SATA controller errors, file-system events, storage firmware, and recent storage-driver changes. If storage checks clean, then move to the reported crash file or application.",
            BuildStorageNearCrashConfidence(hasDirectSystemFailure, uniqueCrashes.Count, closest.Gap),
            BuildInsightSteps(BuildStorageNearCrashSteps(uniqueStorage, uniqueCrashes, closest)),
            BuildStorageNearCrashLeadReason(hasDirectSystemFailure, repeated: true),
            ScoreForGap(closest.Gap, 32 + LeadCountBonus(uniqueCrashes.Count))));
    }

    private static string BuildStorageNearCrashDiagnosis(bool hasDirectSystemFailure)
    {
        return hasDirectSystemFailure
            ? "Current lead: storage."
            : "First area to rule out: storage.";
    }

    /// <summary>
    /// Rated Strong lead when a system-level failure is present. Otherwise two or more crashes with
    /// the closest gap within 6 hours give Strong first check. Failing that, the generic gap rating
    /// applies, but Strong lead is lowered to Strong first check, so app or service crashes alone
    /// never reach Strong lead.
    /// </summary>
    private static string BuildStorageNearCrashConfidence(bool hasDirectSystemFailure, int crashCount, TimeSpan closestGap)
    {
        if (hasDirectSystemFailure)
        {
            return "Strong lead";
        }

        if (crashCount >= 2 && closestGap.Duration() <= TimeSpan.FromHours(6))
        {
            return "Strong first check";
        }

        var confidence = ConfidenceForGap(closestGap);
        return confidence == "Strong lead" ? "Strong first check" : confidence;
    }

    /// <summary>
    /// Picks one of four fixed sentences from the two flags.
    /// </summary>
    private static string BuildStorageNearCrashLeadReason(bool hasDirectSystemFailure, bool repeated)
    {
        if (hasDirectSystemFailure)
        {
            return repeated
                ? "Ranked high because repeated failures lined up with storage evidence and at least one system-level failure was present."
                : "Ranked high because a storage signal appeared very close to a system-level crash or hardware failure.";
        }

        return repeated
            ? "Ranked as a first check because repeated app or service crashes lined up with storage evidence; timing still needs confirmation."
            : "Ranked as a first check because a storage signal appeared very close to an app or service crash; timing alone does not prove the cause.";
    }

    /// <summary>
    /// Builds a grouping key from the application, faulting module and exception code found in the
    /// title, detail and evidence text combined. If none of the three can be read, it falls back to
    /// category plus title, so unparsed crashes group only by identical titles.
    /// </summary>
    private static string BuildCrashPatternSignature(CorrelationTimelineItem crash)
    {
        var text = crash.Title + " " + crash.Detail + " " + crash.Evidence;
        var application = ExtractCrashApplicationName(text);
        // Each field keeps only its first token, so a value followed by extra words or an offset
        // still gives the same key.
        var faultingFile = CleanCrashPatternToken(FirstToken(ExtractMessageField(text, "Faulting module name:", "Naam van foutmodule:", "Module:", "Faulting module:")));
        var exceptionCode = CleanCrashPatternToken(FirstToken(ExtractMessageField(text, "Exception code:", "Uitzonderingscode:", "Code:")));

        if (string.IsNullOrWhiteSpace(application) && string.IsNullOrWhiteSpace(faultingFile) && string.IsNullOrWhiteSpace(exceptionCode))
        {
            return NormalizeInsightSignature(crash.Category + "|" + crash.Title);
        }

        return NormalizeInsightSignature(crash.Category + "|" + application + "|" + faultingFile + "|" + exceptionCode);
    }

    /// <summary>
    /// Shows display names for the first visibleCount groups, drops blank and duplicate names, and
    /// returns a fixed phrase if none remain. hiddenCount is measured against the names actually
    /// kept, so dropped names also count toward "more". For example, five distinct groups with
    /// visibleCount 3 give "a, b, c, and 2 more".
    /// </summary>
    private static string FormatCrashPatternList(IReadOnlyList<IGrouping<string, CorrelationTimelineItem>> groups, int visibleCount)
    {
        var patterns = groups
            .Take(visibleCount)
            .Select(BuildCrashPatternDisplayName)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (patterns.Count == 0)
        {
            return "crash details were repeated";
        }

        var text = string.Join(", ", patterns);
        var hiddenCount = groups.Count - patterns.Count;
        if (hiddenCount > 0)
        {
            text += ", and " + hiddenCount.ToString(CultureInfo.InvariantCulture) + " more";
        }

        return text;
    }

    private static string BuildCrashPatternDisplayName(IGrouping<string, CorrelationTimelineItem> group)
    {
        // The newest item in the group supplies the text that is parsed, and its title is the
        // fallback name.
        var example = group.OrderByDescending(item => item.Time).First();
        var text = example.Title + " " + example.Detail + " " + example.Evidence;
        var application = ExtractCrashApplicationName(text);
        var faultingFile = CleanCrashPatternToken(FirstToken(ExtractMessageField(text, "Faulting module name:", "Naam van foutmodule:", "Module:", "Faulting module:")));
        var exceptionCode = CleanCrashPatternToken(FirstToken(ExtractMessageField(text, "Exception code:", "Uitzonderingscode:", "Code:")));

        var pieces = new List<string>();
        if (!string.IsNullOrWhiteSpace(application))
        {
            pieces.Add(application);
        }

        if (!string.IsNullOrWhiteSpace(faultingFile))
        {
            pieces.Add("file " + faultingFile);
        }

        if (!string.IsNullOrWhiteSpace(exceptionCode))
        {
            pieces.Add("code " + exceptionCode);
        }

        if (pieces.Count == 0)
        {
            pieces.Add(example.Title);
        }

        // Pieces are joined with " / " and followed by the group size, as in "Title (2x)" when no
        // field could be parsed.
        return string.Join(" / ", pieces) + " (" + group.Count().ToString(CultureInfo.InvariantCulture) + "x)";
    }

    /// <summary>
    /// Tries four label variants and takes the first token after the label. Returns an empty string
    /// when nothing is found, so callers only need a whitespace check.
    /// </summary>
    private static string ExtractCrashApplicationName(string text)
    {
        var application = CleanCrashPatternToken(FirstToken(ExtractMessageField(
            text,
            "Faulting application name:",
            "Toepassingsnaam met fout:",
            "Application:",
            "Application crash:")));
        return string.IsNullOrWhiteSpace(application) ? string.Empty : CleanProductName(application);
    }

    private static string CleanCrashPatternToken(string value)
    {
        // Passes the value through Trim with 140, then strips spaces and listed punctuation from
        // both ends, so "app.exe," and "app.exe" give the same token.
        return Trim(value, 140).Trim(' ', '.', ',', ';', ':', ')', ']');
    }

    /// <summary>
    /// Lazily yields two to four steps. The closest storage signal and closest crash always come
    /// first. The latest crash and latest storage signal are added only when their signature
    /// differs from the closest one, so no item appears twice. The caller passes non-empty lists,
    /// which the First calls need.
    /// </summary>
    private static IEnumerable<(string Label, CorrelationTimelineItem Item)> BuildStorageNearCrashSteps(IReadOnlyList<CorrelationTimelineItem> storageSignals, IReadOnlyList<CorrelationTimelineItem> crashes, (CorrelationTimelineItem Crash, CorrelationTimelineItem Storage, TimeSpan Gap) closest)
    {
        yield return ("Closest storage signal", closest.Storage);
        yield return ("Closest crash", closest.Crash);
        var latestCrash = crashes.OrderByDescending(item => item.Time).First();
        if (!BuildTimelineItemSignature(latestCrash).Equals(BuildTimelineItemSignature(closest.Crash), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest related crash", latestCrash);
        }

        var latestStorage = storageSignals.OrderByDescending(item => item.Time).First();
        if (!BuildTimelineItemSignature(latestStorage).Equals(BuildTimelineItemSignature(closest.Storage), StringComparison.OrdinalIgnoreCase))
        {
            yield return ("Latest storage signal", latestStorage);
        }
    }

    /// <summary>
    /// Fires only when at least two storage items exist in the window. The score is 100 plus 6 per
    /// item, capped at 30 extra: two items give 112, and five or more give 130. The steps are
    /// numbered from 1 over the last four items by time.
    /// </summary>
    private void BuildStorageRiskInsights(List<CorrelationTimelineItem> ordered)
    {
        var storage = ordered.Where(item => item.Category == "Storage").ToList();
        if (storage.Count < 2)
        {
            return;
        }

        AddInsight(new CorrelationInsight(
            storage[^1].Time,
            "Critical",
            "Repeated storage warnings or errors detected",
            BuildStorageRiskDetail(storage),
            string.Join(" | ", storage.TakeLast(4).Select(item => item.Evidence)),
            BuildStorageRiskRecommendation(storage),
            "Strong lead",
            BuildInsightSteps(storage.OrderBy(item => item.Time).TakeLast(4).Select((item, index) => ("Storage signal " + (index + 1).ToString(CultureInfo.InvariantCulture), item))),
            "Ranked high because storage warnings or errors repeated in the collected window.",
            100 + Math.Min(30, storage.Count * 6)));
    }

    /// <summary>
    /// Runs the storage-state builder before the device-state builder.
    /// </summary>
    private void BuildCurrentStateCorrelationInsights(List<CorrelationTimelineItem> ordered)
    {
        BuildCurrentStorageStateInsight(ordered);
        BuildCurrentDeviceStateInsight(ordered);
    }

    /// <summary>
    /// Runs the hardware error, memory pressure and display/GPU builders in that order.
    /// </summary>
    private void BuildHardwareResourceInsights(List<CorrelationTimelineItem> ordered)
    {
        BuildHardwareErrorInsights(ordered);
        BuildMemoryPressureInsights(ordered);
        BuildDisplayGpuInsights(ordered);
    }
}
