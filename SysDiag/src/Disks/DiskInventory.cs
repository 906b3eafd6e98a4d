/*
 * Public entry point that loads diagnostic contexts for every disk and turns each one into a
 * DiskSnapshot. The two public methods differ only in which DiskDiagnosticsSource loader they
 * call. Both then share BuildDisks, which asks each section class's FromContext to fill its part
 * of the snapshot.
 */
using System.Collections.Generic;

namespace Disks;

public sealed class DiskInventory
{
    public IReadOnlyList<DiskSnapshot> GetDisks()
    {
        IReadOnlyList<DiskDiagnosticContext> contexts = DiskDiagnosticsSource.Load();
        return BuildDisks(contexts);
    }

    public IReadOnlyList<DiskSnapshot> GetLiveDisks()
    {
        IReadOnlyList<DiskDiagnosticContext> contexts = DiskDiagnosticsSource.LoadLive();
        return BuildDisks(contexts);
    }

    /// <summary>
    /// Returns one snapshot per context, in input order, and an empty input gives an empty list.
    /// Each section builder reads the same context on its own, so their order here does not matter.
    /// </summary>
    private static IReadOnlyList<DiskSnapshot> BuildDisks(IReadOnlyList<DiskDiagnosticContext> contexts)
    {
        List<DiskSnapshot> snapshots = [];
        foreach (DiskDiagnosticContext context in contexts)
        {
            snapshots.Add(new DiskSnapshot
            {
                Identity = DiskIdentityInfo.FromContext(context),
                Bus = DiskBusInfo.FromContext(context),
                Operational = DiskOperationalInfo.FromContext(context),
                Storage = DiskStorageInfo.FromContext(context),
                LinkSpeed = DiskLinkSpeedInfo.FromContext(context),
                Health = DiskHealthInfo.FromContext(context),
                Temperature = DiskTemperatureInfo.FromContext(context),
                PowerOn = DiskPowerOnInfo.FromContext(context),
                Usage = DiskUsageInfo.FromContext(context),
                Reliability = DiskReliabilityInfo.FromContext(context),
                EventLog = DiskEventLogInfo.FromContext(context)
            });
        }

        return snapshots;
    }
}
