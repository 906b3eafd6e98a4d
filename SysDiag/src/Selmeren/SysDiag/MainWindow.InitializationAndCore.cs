/*
 * Holds fields for deferred background work, placeholder texts for empty detail panes, and a
 * helper that collects local network devices off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using NetworkDiagnostics;
using LanmeRix;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private CancellationTokenSource? deferredResourceMonitorCts = null;
    private Task<List<ProcessItem>>? backgroundProcessInventoryTask = null;

    private const string BackupHistoryDetailsPlaceholder =
        "Open a system restore point or backup to review details.";
    private const string ReliabilityRecordsDetailsPlaceholder =
        "Open a Reliability Monitor event to review details.";
    private const string ReliabilityUpdatesDetailsPlaceholder =
        "Open a Windows Update record to review details.";
    private const string ReliabilityCrashesDetailsPlaceholder =
        "Open a crash report or kernel dump to review details.";

    /// <summary>
    /// Builds a complete NetworkDiagnosticsInfo on the thread pool and returns only its
    /// LocalDevices, so each call costs a full diagnostics run. Unlike the page loaders, this task
    /// is not added to shutdownTrackedTasks.
    /// </summary>
    private async Task<IReadOnlyList<LocalNetworkDeviceInfo>>
        CollectLocalNetworkDevicesForAppAsync()
    {
        return
            await Task.Run(() => new NetworkDiagnosticsInfo()
                .LocalDevices);
    }
}
