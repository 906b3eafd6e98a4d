using LanmeRix.Performance;
using LanmeRix.Power;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private static readonly TimeSpan PerformanceVisibleInterval = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan PerformanceBackgroundInterval = TimeSpan.FromSeconds(30);

    private readonly PerformanceTraceRecorder performanceTraceRecorder = new();
    private bool hasVisibleStartupData;
    private bool isLoadingProcesses;

    // ---- Live sampling ----

    private void StartPerformanceLiveSampling()
    {
        if (isWindowClosing)
        {
            return;
        }

        InitializePerformanceTraceCard();
        performanceLiveEnabled = true;
        InitializePerformancePage();
    }

    private void PerformanceTimer_Tick(object? sender, object e)
    {
        if (isWindowClosing || performanceTimer is null)
        {
            performanceTimer?.Stop();
            return;
        }

        performanceTimer.Interval = IsPageElementVisible(PerformancePage) || performanceOverlayWindow is not null
            ? PerformanceVisibleInterval
            : PerformanceBackgroundInterval;
        _ = LoadPerformanceDiagnosticsAsync(showProgress: false);
    }

    private void StopPerformanceLive()
    {
        performanceTimer?.Stop();
        PerformanceLiveStatusText.Text = "Paused";
    }

    private void ApplyPerformanceDiagnostics(PerformanceDiagnosticsInfo info)
    {
        if (isWindowClosing)
        {
            return;
        }

        PerformanceOverallText.Text = info.OverallStatus;
        PerformanceOverallText.Foreground = info.CriticalCount > 0 ? CriticalBrush : info.WarningCount > 0 ? WarningBrush : HealthyBrush;
        PerformanceFindingCountText.Text = $"{info.CriticalCount} critical, {info.WarningCount} warning finding(s)";

        PerformanceCpuText.Text = DescribePerformanceCpu(info);
        PerformanceCpuMetaText.Text = $"{info.LogicalProcessorCount} logical processors | {info.ProcessCount} processes";
        PerformanceMemoryText.Text = DescribePerformanceMemory(info);
        PerformanceMemoryMetaText.Text = info.TotalMemoryBytes == 0
            ? "Memory counters not reported"
            : $"{FormatBytes(info.AvailableMemoryBytes)} available of {FormatBytes(info.TotalMemoryBytes)} | Commit {FormatBytes(info.CommittedBytes)} of {FormatBytes(info.CommitLimitBytes)}";
        PerformanceDiskText.Text = DescribePerformanceDisk(info);
        PerformanceDiskMetaText.Text = $"{info.Disks.Count} physical disk(s)";
        PerformanceNetworkText.Text = DescribePerformanceNetwork(info);
        PerformanceNetworkMetaText.Text = $"{info.NetworkAdapters.Count} active adapter(s)";
        PerformancePingText.Text = info.Ping is null
            ? "Ping not measured"
            : info.Ping.Received == 0
                ? $"No reply from {info.Ping.Target}"
                : $"Ping {info.Ping.Target}: {info.Ping.AverageRoundtripMilliseconds} ms";
        PerformancePacketLossText.Text = info.PacketLossPercent is null
            ? "Packet loss not measured"
            : $"{info.PacketLossPercent:0.#}% packet loss ({info.Ping!.Lost} of {info.Ping.Sent})";
        PerformanceGpuText.Text = DescribePerformanceGpu(info);
        PerformanceGpuMetaText.Text = $"{info.Gpus.Count} adapter(s) with Windows GPU counters";

        PerformanceProcessList.ItemsSource = info.TopProcesses
            .Select(process => $"{process.Name} (PID {process.Id}) | CPU {process.CpuPercent:0.#}% | {FormatBytes((ulong)Math.Max(0, process.WorkingSetBytes))} working set")
            .ToList();
        PerformanceDiskList.ItemsSource = info.Disks
            .Select(disk => $"Disk {disk.Name} | Active {disk.ActivePercent:0}% | Response {disk.AverageResponseMilliseconds:0.#} ms | Read {FormatPerformanceRate(disk.ReadBytesPerSecond)} | Write {FormatPerformanceRate(disk.WriteBytesPerSecond)} | Queue {disk.QueueLength}")
            .ToList();
        PerformanceNetworkList.ItemsSource = info.NetworkAdapters
            .Select(adapter => $"{adapter.Name} | Down {FormatPerformanceRate(adapter.ReceivedBytesPerSecond)} | Up {FormatPerformanceRate(adapter.SentBytesPerSecond)}"
                + (adapter.UtilizationPercent is null ? "" : $" | {adapter.UtilizationPercent:0.#}% of link"))
            .ToList();
        PerformanceGpuList.ItemsSource = info.Gpus
            .Select(gpu => $"{gpu.Name} | Load {(gpu.LoadPercent is null ? "not reported" : gpu.LoadPercent.Value.ToString("0") + "%")}"
                + $" | Dedicated {FormatBytes(gpu.DedicatedMemoryUsedBytes ?? 0)} | Shared {FormatBytes(gpu.SharedMemoryUsedBytes ?? 0)}")
            .ToList();
        PerformanceFindingList.ItemsSource = info.Findings
            .Select(finding => $"{finding.Severity} | {finding.Area}: {finding.Title} {finding.Detail} {finding.Recommendation}")
            .ToList();
        PerformanceWarningText.Text = info.Warnings.Count == 0
            ? $"Sampled {info.CollectedAt:HH:mm:ss}: CPU, processes, memory, disks, network, packet loss, and GPU counters."
            : string.Join(Environment.NewLine, info.Warnings.Select(warning => "- " + warning));

        PerformanceProgress.IsActive = false;
        PerformanceProgress.Visibility = Visibility.Collapsed;
        SetPageLoading(PerformancePage, "Performance", false, "", "", AssistantPoseHappy);
    }

    internal static string DescribePerformanceCpu(PerformanceDiagnosticsInfo info) =>
        info.CpuUsagePercent is null ? "CPU not reported" : $"CPU {info.CpuUsagePercent:0}%";

    internal static string DescribePerformanceMemory(PerformanceDiagnosticsInfo info) =>
        info.MemoryUsedPercent is null ? "Memory not reported" : $"Memory {info.MemoryUsedPercent:0}% used";

    internal static string DescribePerformanceDisk(PerformanceDiagnosticsInfo info)
    {
        var disk = info.Disks.OrderByDescending(candidate => candidate.ActivePercent).FirstOrDefault();
        return disk is null ? "Disk not reported" : $"Disk {disk.ActivePercent:0}% active, {disk.AverageResponseMilliseconds:0.#} ms";
    }

    internal static string DescribePerformanceNetwork(PerformanceDiagnosticsInfo info) =>
        info.NetworkAdapters.Count == 0
            ? "Network not reported"
            : $"Down {FormatPerformanceRate(info.NetworkAdapters.Sum(adapter => adapter.ReceivedBytesPerSecond))} | Up {FormatPerformanceRate(info.NetworkAdapters.Sum(adapter => adapter.SentBytesPerSecond))}";

    internal static string DescribePerformanceGpu(PerformanceDiagnosticsInfo info)
    {
        var gpu = info.Gpus.OrderByDescending(candidate => candidate.LoadPercent ?? -1).FirstOrDefault();
        return gpu?.LoadPercent is null ? "GPU load not reported" : $"GPU {gpu.LoadPercent:0}% ({gpu.Name})";
    }

    internal static string FormatPerformanceRate(double bytesPerSecond) =>
        FormatBytes((ulong)Math.Max(0, bytesPerSecond)) + "/s";

    private void OpenPerformanceOverlayButton_Click(object sender, RoutedEventArgs e)
    {
        if (performanceOverlayWindow is not null)
        {
            performanceOverlayWindow.Activate();
            return;
        }

        performanceOverlayWindow = new PerformanceOverlayWindow();
        performanceOverlayWindow.Closed += (_, _) => performanceOverlayWindow = null;
        if (latestPerformanceDiagnostics is not null)
        {
            performanceOverlayWindow.ApplyPerformance(latestPerformanceDiagnostics);
        }

        performanceOverlayWindow.Activate();
        if (performanceTimer is not null)
        {
            performanceTimer.Interval = PerformanceVisibleInterval;
        }
    }

    // ---- Trace recorder (wpr.exe) ----

    private PerformanceTraceProfile SelectedPerformanceTraceProfile =>
        PerformanceTraceProfileComboBox.SelectedItem as PerformanceTraceProfile ?? PerformanceTraceRecorder.Profiles[0];

    private void InitializePerformanceTraceCard()
    {
        if (PerformanceTraceProfileComboBox.ItemsSource is not null)
        {
            return;
        }

        PerformanceTraceProfileComboBox.ItemsSource = PerformanceTraceRecorder.Profiles;
        PerformanceTraceProfileComboBox.SelectedIndex = 0;
        _ = RefreshPerformanceTraceStatusAsync();
    }

    private void PerformanceTraceProfileComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var profile = SelectedPerformanceTraceProfile;
        PerformanceTraceDescriptionText.Text = profile.Description;
        PerformanceTraceModeText.Text = "Mode: " + profile.Mode;
        PerformanceTraceRiskText.Text = "Risk: " + profile.Risk;
        PerformanceTraceStartCommandText.Text = "Start: " + PerformanceTraceRecorder.FormatCommand(PerformanceTraceRecorder.BuildStartArguments(profile));
        PerformanceTraceStopCommandText.Text = "Stop: " + PerformanceTraceRecorder.FormatCommand(PerformanceTraceRecorder.BuildStopArguments("<chosen file>.etl"));
    }

    private async void RefreshPerformanceTraceStatusButton_Click(object sender, RoutedEventArgs e)
    {
        await RefreshPerformanceTraceStatusAsync();
    }

    private Task RefreshPerformanceTraceStatusAsync()
    {
        return RunPerformanceTraceActionAsync("Checking Windows Performance Recorder...", _ => null, "");
    }

    private async void StartPerformanceTraceButton_Click(object sender, RoutedEventArgs e)
    {
        var profile = SelectedPerformanceTraceProfile;
        if (!await ConfirmVolumeOperationAsync(
                "Start performance trace",
                profile,
                "Recording needs administrator rights. Reproduce the slowdown, then stop and save the trace.",
                "Start recording"))
        {
            return;
        }

        await RunPerformanceTraceActionAsync(
            $"Starting the {profile.Name} trace...",
            cancellationToken => performanceTraceRecorder.Start(profile, cancellationToken),
            "Recording started. Reproduce the slowdown, then stop and save.");
    }

    private async void StopPerformanceTraceButton_Click(object sender, RoutedEventArgs e)
    {
        var outputPath = NativeSaveFileDialog.Show(
            WindowNative.GetWindowHandle(this),
            "Save performance trace",
            PerformanceTraceRecorder.DefaultTraceFileName(DateTime.Now),
            "Event trace log (*.etl)\0*.etl\0All files (*.*)\0*.*\0\0",
            "etl");
        if (outputPath is null)
        {
            return;
        }

        await RunPerformanceTraceActionAsync(
            "Stopping and saving the trace. Merging can take a few minutes...",
            cancellationToken => performanceTraceRecorder.Stop(outputPath, cancellationToken),
            "Trace saved to " + outputPath + ". Open it in Windows Performance Analyzer.");
    }

    private async void CancelPerformanceTraceButton_Click(object sender, RoutedEventArgs e)
    {
        await RunPerformanceTraceActionAsync(
            "Cancelling the recording...",
            cancellationToken => performanceTraceRecorder.Cancel(cancellationToken),
            "Recording cancelled. Nothing was saved.");
    }

    private async Task RunPerformanceTraceActionAsync(string workingText, Func<CancellationToken, CommandRunResult?> action, string successText)
    {
        if (isRunningPerformanceTraceAction || isWindowClosing)
        {
            return;
        }

        isRunningPerformanceTraceAction = true;
        performanceTraceCancellation = new CancellationTokenSource();
        var cancellationToken = performanceTraceCancellation.Token;
        SetPerformanceTraceBusy(true);
        PerformanceTraceStatusText.Text = workingText;

        try
        {
            var operation = Task.Run(() => (Result: action(cancellationToken), Status: performanceTraceRecorder.GetStatus(cancellationToken)), cancellationToken);
            activePerformanceTraceOperationTask = operation;
            var (result, status) = await operation;
            if (isWindowClosing)
            {
                return;
            }

            PerformanceTraceStatusTitleText.Text = status.IsRecording ? "Recording" : "Not recording";
            PerformanceTraceStatusTitleText.Foreground = status.IsRecording ? WarningBrush : MutedBrush;
            StartPerformanceTraceButton.IsEnabled = !status.IsRecording;
            StopPerformanceTraceButton.IsEnabled = status.IsRecording;
            CancelPerformanceTraceButton.IsEnabled = status.IsRecording;
            PerformanceTraceStatusText.Text = result is null
                ? status.Text
                : (result.Success
                    ? successText
                    : $"{result.Command} failed ({result.ExitCode}): {(string.IsNullOrWhiteSpace(result.Error) ? result.Output : result.Error)}")
                  + Environment.NewLine + status.Text;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            if (!isWindowClosing)
            {
                PerformanceTraceStatusText.Text = "Performance trace action failed: " + ex.Message;
            }
        }
        finally
        {
            isRunningPerformanceTraceAction = false;
            if (!isWindowClosing)
            {
                SetPerformanceTraceBusy(false);
            }
        }
    }

    private void SetPerformanceTraceBusy(bool isBusy)
    {
        PerformanceTraceProgress.IsActive = isBusy;
        PerformanceTraceProgress.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
        RefreshPerformanceTraceStatusButton.IsEnabled = !isBusy;
        PerformanceTraceProfileComboBox.IsEnabled = !isBusy;
        if (isBusy)
        {
            StartPerformanceTraceButton.IsEnabled = false;
            StopPerformanceTraceButton.IsEnabled = false;
            CancelPerformanceTraceButton.IsEnabled = false;
        }
    }
}
