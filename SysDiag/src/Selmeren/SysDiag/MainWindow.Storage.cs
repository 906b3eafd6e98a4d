using System.Collections.ObjectModel;
using System.Globalization;
using System.Management;
using Hardware;
using LanmeRix.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private readonly ObservableCollection<DiskRow> diskRows = new();
    private List<DiskManagerRow> diskManagerRows = new();
    private readonly Dictionary<string, StorageLiveCounterSample> storageLiveCounterSamples = new(StringComparer.OrdinalIgnoreCase);

    public sealed record PartitionRow(
        uint DiskNumber,
        uint PartitionNumber,
        string Number,
        string Type,
        string DriveLetter,
        string Volume,
        string VolumePath,
        string VolumeLabel,
        string FileSystem,
        string Size,
        string Status,
        string Flags,
        string ResizeRange,
        ulong SizeBytes,
        ulong OffsetBytes,
        ulong? SupportedSizeMinBytes,
        ulong? SupportedSizeMaxBytes,
        bool IsBoot,
        bool IsSystem,
        bool IsOffline,
        bool IsReadOnly,
        bool IsUnallocated)
    {
        public override string ToString() => $"{Number}. {DriveLetter}. {Volume}. {Size}. {Type}. {Flags}";
    }

    private sealed record SimpleVolumeDraft(ulong SizeBytes, string DriveLetter, string Label, string FileSystem = "NTFS");

    private sealed record FormatVolumeDraft(string FileSystem, string Label, bool QuickFormat);

    private sealed record StorageLiveCounterSample(
        ulong ReadBytes,
        ulong WriteBytes,
        ulong IdleTime,
        ulong SystemTime,
        uint TransferTime,
        uint Transfers,
        ulong PerfTime,
        ulong PerfFrequency);

    private async void RefreshStorageButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadStorageAsync();
    }

    private async Task LoadStorageAsync()
    {
        if (isWindowClosing || isLoadingStorage)
        {
            return;
        }

        isLoadingStorage = true;
        RefreshStorageButton.IsEnabled = false;
        StorageHealthProgress.IsActive = true;
        StorageHealthWarningText.Text = "Reading physical disks, partitions, volumes, reliability counters, and storage events...";
        SetPageLoading(StoragePage, "Storage", true, "Reading storage...", "Physical disks, disk layout, volumes, reliability counters, SMART prediction, and storage events.", AssistantPoseExplain);
        try
        {
            var loadTask = RunShutdownTrackedAsync(() => (Disks: new DiskInfo(), Health: new DeepStorageHealthInfo()));
            activeStorageLoadTask = loadTask;
            var (disks, health) = await loadTask;
            if (isWindowClosing)
            {
                return;
            }

            ApplyStorage(disks, health);
            hasLoadedStorage = true;
            SetLastUpdatedForPage($"Storage updated {DateTime.Now:HH:mm:ss}", "Storage");
        }
        catch (Exception ex)
        {
            if (isWindowClosing)
            {
                return;
            }

            StorageHealthWarningText.Text = $"Storage scan failed: {ex.Message}";
            if (ShouldShowLoadFailureDialog("Storage"))
            {
                await ShowDiskManagerResultDialogAsync("Storage scan failed", ex.Message);
            }
        }
        finally
        {
            if (!isWindowClosing)
            {
                StorageHealthProgress.IsActive = false;
                SetPageLoading(StoragePage, "Storage", false);
                RefreshStorageButton.IsEnabled = true;
            }

            isLoadingStorage = false;
        }
    }

    private void ApplyStorage(DiskInfo disks, DeepStorageHealthInfo health)
    {
        latestStorageHealth = health;
        var freshRows = disks.StorageDevice
            .Select((disk, index) => CreateDiskRow(index, disk, health))
            .ToList();
        foreach (var stale in diskRows.Where(row => freshRows.All(fresh => fresh.Key != row.Key)).ToList())
        {
            diskRows.Remove(stale);
        }

        foreach (var fresh in freshRows)
        {
            var existing = diskRows.FirstOrDefault(row => row.Key == fresh.Key);
            if (existing is null)
            {
                diskRows.Add(fresh);
            }
            else
            {
                existing.UpdateFrom(fresh);
            }
        }

        DiskList.ItemsSource ??= diskRows;

        diskManagerRows = disks.DiskManagerDevices.Select(CreateDiskManagerRow).ToList();
        DiskManagerList.ItemsSource = diskManagerRows;

        DeepStorageFindingList.ItemsSource = health.Findings
            .Select(finding => new DeepStorageFindingRow(finding.Severity, finding.Area, finding.Title, finding.Detail, finding.Recommendation, finding.Source, GetStorageSeverityBrush(finding.Severity)))
            .ToList();
        DeepStorageDiskList.ItemsSource = health.Disks.Select(CreateDeepStorageDiskRow).ToList();
        DeepStorageVolumeList.ItemsSource = health.Volumes
            .Select(volume => new DeepStorageVolumeRow(
                volume.DisplayName,
                FormatEmptyLabel(volume.Label),
                volume.FileSystem,
                volume.DriveType,
                volume.HealthStatus,
                volume.OperationalStatus,
                FormatBytes(volume.SizeBytes),
                FormatBytes(volume.FreeBytes),
                $"{volume.FreePercent:0.#}%",
                volume.FreePercent < 10 ? CriticalBrush : volume.FreePercent < 20 ? WarningBrush : HealthyBrush))
            .ToList();
        DeepStorageEventList.ItemsSource = health.Events
            .Select(storageEvent => new DeepStorageEventRow(
                storageEvent.TimeCreated.ToString("g", CultureInfo.CurrentCulture),
                storageEvent.Severity,
                storageEvent.Provider,
                storageEvent.Id.ToString(CultureInfo.InvariantCulture),
                storageEvent.Description,
                GetStorageSeverityBrush(storageEvent.Severity)))
            .ToList();

        var overallBrush = health.CriticalCount > 0 ? CriticalBrush : health.WarningCount > 0 ? WarningBrush : HealthyBrush;
        StorageHealthOverallText.Text = health.OverallStatus;
        StorageHealthOverallText.Foreground = overallBrush;
        StorageHealthFindingMetaText.Text = $"{health.CriticalCount} critical | {health.WarningCount} warnings | {health.Findings.Count} findings";
        var hottest = health.Disks.Where(disk => disk.TemperatureC.HasValue).OrderByDescending(disk => disk.TemperatureC).FirstOrDefault();
        StorageHealthTempText.Text = hottest is null ? "Temperature not reported" : $"{hottest.TemperatureC} °C hottest disk";
        StorageHealthTempMetaText.Text = hottest is null
            ? "Windows did not expose reliability temperature counters."
            : $"{hottest.DisplayName} | {health.HotDiskCount} disks at 55 °C or above";
        StorageHealthVolumeText.Text = $"{health.Volumes.Count} volumes";
        StorageHealthVolumeMetaText.Text = $"{health.LowSpaceVolumeCount} below 10% free space";
        StorageHealthEventText.Text = $"{health.EventCount} storage events";
        var latestEvent = health.Events.OrderByDescending(storageEvent => storageEvent.TimeCreated).FirstOrDefault();
        StorageHealthEventMetaText.Text = latestEvent is null
            ? "No recent disk, NTFS, controller, or volume events."
            : $"Latest: {latestEvent.Provider} {latestEvent.Id} at {latestEvent.TimeCreated:g}";
        var warnings = health.Warnings.ToList();
        if (disks.StorageDevice.Count == 0)
        {
            warnings.Insert(0, "Windows did not report any physical disks.");
        }

        StorageHealthWarningText.Text = string.Join(Environment.NewLine, warnings);

        OverviewDiskValue.Text = health.OverallStatus;
        OverviewDiskValue.Foreground = overallBrush;
        OverviewDiskMeta.Text = $"{disks.StorageDevice.Count} disks | {health.Volumes.Count} volumes | {health.LowSpaceVolumeCount} low on space | {health.EventCount} storage events";
    }

    private static DiskRow CreateDiskRow(int index, Hardware.Disks disk, DeepStorageHealthInfo health)
    {
        var name = disk.Name ?? "Unknown";
        var deepDisk = health.Disks.FirstOrDefault(candidate =>
            string.Equals(candidate.FriendlyName, name, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(candidate.Model, name, StringComparison.OrdinalIgnoreCase));
        var temperature = deepDisk?.TemperatureC;
        return new DiskRow(
            $"{index}|{name}",
            name,
            $"{disk.BusType} | {disk.MediaType}",
            disk.Health ?? "Unknown",
            disk.Size > 0 ? $"{disk.Size:0.#} GB" : "Unknown",
            disk.BusType ?? "Unknown",
            disk.MediaType ?? "Unknown",
            temperature.HasValue ? $"{temperature} °C" : "Not reported",
            deepDisk?.TemperatureMaxC is ushort peak ? $"Peak {peak} °C" : "Waiting for live sample",
            "Waiting for live sample",
            "",
            "Waiting for live sample",
            "",
            GetStorageHealthBrush(disk.Health ?? ""),
            GetStorageTemperatureBrush(temperature),
            MutedBrush);
    }

    private static DiskManagerRow CreateDiskManagerRow(DiskManagerDisk disk)
    {
        var partitions = disk.Partitions
            .Select(partition => CreatePartitionRow(partition))
            .Concat(disk.UnallocatedRanges
                .Where(range => range.SizeBytes >= MinimumSimpleVolumeSizeBytes)
                .Select(range => new PartitionRow(
                    range.DiskNumber,
                    0,
                    "Unallocated",
                    "Unallocated",
                    "-",
                    "-",
                    "",
                    "",
                    "",
                    FormatBytes(range.SizeBytes),
                    "Unallocated",
                    "",
                    "",
                    range.SizeBytes,
                    range.OffsetBytes,
                    MinimumSimpleVolumeSizeBytes,
                    range.SizeBytes,
                    false,
                    false,
                    disk.IsOffline,
                    disk.IsReadOnly,
                    true)))
            .OrderBy(partition => partition.OffsetBytes)
            .ToList();

        var flags = new List<string>();
        if (disk.IsBoot) flags.Add("Boot");
        if (disk.IsSystem) flags.Add("System");
        if (disk.IsOffline) flags.Add("Offline");
        if (disk.IsReadOnly) flags.Add("Read-only");

        return new DiskManagerRow(
            disk.Number,
            $"Disk {disk.Number}",
            disk.FriendlyName,
            disk.SerialNumber,
            disk.UniqueId,
            disk.Path,
            $"{disk.BusType} | {disk.PartitionStyle} | {FormatBytes(disk.SizeBytes)}",
            disk.PartitionStyle,
            disk.OperationalStatus,
            disk.HealthStatus,
            FormatBytes(disk.SizeBytes),
            FormatBytes(disk.AllocatedSizeBytes),
            flags.Count == 0 ? "-" : string.Join(", ", flags),
            disk.IsOffline ? WarningBrush : GetStorageHealthBrush(disk.HealthStatus),
            $"{disk.NumberOfPartitions} partitions",
            disk.NumberOfPartitions,
            disk.IsBoot,
            disk.IsSystem,
            disk.IsOffline,
            disk.IsReadOnly,
            disk.SizeBytes,
            partitions);
    }

    private static PartitionRow CreatePartitionRow(DiskPartitionInfo partition)
    {
        var volume = partition.Volume;
        var flags = new List<string>();
        if (partition.IsBoot == true) flags.Add("Boot");
        if (partition.IsSystem == true) flags.Add("System");
        if (partition.IsActive == true) flags.Add("Active");
        if (partition.IsHidden == true) flags.Add("Hidden");
        if (partition.IsOffline == true) flags.Add("Offline");
        if (partition.IsReadOnly == true) flags.Add("Read-only");

        return new PartitionRow(
            partition.DiskNumber,
            partition.PartitionNumber,
            $"Partition {partition.PartitionNumber}",
            partition.Type,
            partition.DriveLetter?.Length == 1 ? partition.DriveLetter + ":" : "-",
            volume is null ? "-" : $"{FormatEmptyLabel(volume.Label)} ({volume.FileSystem}), {FormatBytes(volume.FreeBytes)} free",
            volume?.Path ?? "",
            volume?.Label ?? "",
            volume?.FileSystem ?? "",
            FormatBytes(partition.SizeBytes),
            partition.OperationalStatus,
            flags.Count == 0 ? "-" : string.Join(", ", flags),
            partition.SupportedSizeMinBytes.HasValue && partition.SupportedSizeMaxBytes.HasValue
                ? $"{FormatBytes(partition.SupportedSizeMinBytes.Value)} to {FormatBytes(partition.SupportedSizeMaxBytes.Value)}"
                : partition.SupportedSizeStatus,
            partition.SizeBytes,
            partition.OffsetBytes,
            partition.SupportedSizeMinBytes,
            partition.SupportedSizeMaxBytes,
            partition.IsBoot == true,
            partition.IsSystem == true,
            partition.IsOffline == true,
            partition.IsReadOnly == true,
            false);
    }

    private static DeepStorageDiskRow CreateDeepStorageDiskRow(DeepStorageDiskInfo disk)
    {
        return new DeepStorageDiskRow(
            disk.DisplayName,
            $"{disk.Model} | {disk.BusType} | {disk.MediaType} | {FormatBytes(disk.SizeBytes)}",
            disk.HealthStatus,
            disk.OperationalStatus,
            disk.TemperatureC.HasValue ? $"{disk.TemperatureC} °C" : "Not reported",
            disk.TemperatureMaxC.HasValue ? $"{disk.TemperatureMaxC} °C" : "Not reported",
            disk.WearPercent.HasValue ? $"{disk.WearPercent}% used" : "Not reported",
            disk.ReadLatencyMaxMs.HasValue || disk.WriteLatencyMaxMs.HasValue
                ? $"Read max {disk.ReadLatencyMaxMs?.ToString() ?? "-"} ms | Write max {disk.WriteLatencyMaxMs?.ToString() ?? "-"} ms | Flush max {disk.FlushLatencyMaxMs?.ToString() ?? "-"} ms"
                : "Not reported",
            disk.ReadErrorsTotal.HasValue || disk.WriteErrorsTotal.HasValue
                ? $"Read {disk.ReadErrorsTotal ?? 0} ({disk.ReadErrorsUncorrected ?? 0} uncorrected) | Write {disk.WriteErrorsTotal ?? 0} ({disk.WriteErrorsUncorrected ?? 0} uncorrected)"
                : "Not reported",
            disk.FirmwareVersion,
            disk.ReliabilityCounterAvailable ? "Reliability counters available" : "Reliability counters not exposed",
            GetStorageHealthBrush(disk.HealthStatus));
    }

    private void StartStorageLiveSampling()
    {
        if (storageLiveTimer is not null || isWindowClosing)
        {
            return;
        }

        storageLiveTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        storageLiveTimer.Tick += StorageLiveTimer_Tick;
        storageLiveTimer.Start();
    }

    private async void StorageLiveTimer_Tick(object? sender, object e)
    {
        if (isSamplingStorageLive || isWindowClosing || diskRows.Count == 0 || !IsPageElementVisible(DiskList))
        {
            return;
        }

        isSamplingStorageLive = true;
        try
        {
            var sampleTask = RunShutdownTrackedAsync(() => (Disks: new global::Disks.DiskInventory().GetLiveDisks(), Performance: ReadStorageLivePerformance()));
            activeStorageLiveSampleTask = sampleTask;
            var (liveDisks, performance) = await sampleTask;
            if (!isWindowClosing)
            {
                ApplyStorageLiveSample(liveDisks, performance);
            }
        }
        catch (Exception ex)
        {
            App.LogException("StorageLiveSampling", ex);
        }
        finally
        {
            isSamplingStorageLive = false;
        }
    }

    private List<StorageLiveDiskPerformance> ReadStorageLivePerformance()
    {
        var performance = new List<StorageLiveDiskPerformance>();
        using var searcher = new ManagementObjectSearcher(
            "SELECT Name, DiskReadBytesPersec, DiskWriteBytesPersec, PercentIdleTime, AvgDisksecPerTransfer, AvgDisksecPerTransfer_Base, Timestamp_PerfTime, Frequency_PerfTime, Timestamp_Sys100NS FROM Win32_PerfRawData_PerfDisk_PhysicalDisk");
        foreach (ManagementObject disk in searcher.Get())
        {
            using (disk)
            {
                var name = disk["Name"]?.ToString() ?? "";
                if (name == "_Total")
                {
                    continue;
                }

                var current = new StorageLiveCounterSample(
                    Convert.ToUInt64(disk["DiskReadBytesPersec"] ?? 0UL),
                    Convert.ToUInt64(disk["DiskWriteBytesPersec"] ?? 0UL),
                    Convert.ToUInt64(disk["PercentIdleTime"] ?? 0UL),
                    Convert.ToUInt64(disk["Timestamp_Sys100NS"] ?? 0UL),
                    Convert.ToUInt32(disk["AvgDisksecPerTransfer"] ?? 0U),
                    Convert.ToUInt32(disk["AvgDisksecPerTransfer_Base"] ?? 0U),
                    Convert.ToUInt64(disk["Timestamp_PerfTime"] ?? 0UL),
                    Convert.ToUInt64(disk["Frequency_PerfTime"] ?? 0UL));
                if (storageLiveCounterSamples.TryGetValue(name, out var previous) &&
                    current.PerfFrequency > 0 &&
                    current.PerfTime > previous.PerfTime &&
                    current.SystemTime > previous.SystemTime)
                {
                    var seconds = (current.PerfTime - previous.PerfTime) / (double)current.PerfFrequency;
                    var idlePercent = (current.IdleTime - previous.IdleTime) * 100.0 / (current.SystemTime - previous.SystemTime);
                    var transfers = unchecked(current.Transfers - previous.Transfers);
                    var latency = transfers == 0
                        ? 0
                        : unchecked(current.TransferTime - previous.TransferTime) / (double)current.PerfFrequency / transfers * 1000;
                    performance.Add(new StorageLiveDiskPerformance(
                        int.TryParse(name.Split(' ')[0], out var number) ? number : null,
                        name,
                        (ulong)((current.ReadBytes - previous.ReadBytes) / seconds),
                        (ulong)((current.WriteBytes - previous.WriteBytes) / seconds),
                        Math.Clamp(100 - idlePercent, 0, 100),
                        latency));
                }

                storageLiveCounterSamples[name] = current;
            }
        }

        return performance;
    }

    private void ApplyStorageLiveSample(IReadOnlyList<global::Disks.DiskSnapshot> liveDisks, List<StorageLiveDiskPerformance> performance)
    {
        for (var index = 0; index < diskRows.Count; index++)
        {
            var row = diskRows[index];
            bool IsRowDisk(global::Disks.DiskSnapshot snapshot) =>
                string.Equals(snapshot.Identity.DisplayName, row.Name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(snapshot.Identity.Model, row.Name, StringComparison.OrdinalIgnoreCase);
            var live = index < liveDisks.Count && IsRowDisk(liveDisks[index]) ? liveDisks[index] : liveDisks.FirstOrDefault(IsRowDisk);
            if (live is null)
            {
                continue;
            }

            var sample = int.TryParse(live.Identity.DiskNumber, out var diskNumber)
                ? performance.FirstOrDefault(candidate => candidate.DiskNumber == diskNumber)
                : null;
            int? temperature = int.TryParse(live.Temperature.Current.Split(' ')[0], out var celsius) ? celsius : null;
            row.UpdateFrom(new DiskRow(
                row.Key,
                row.Name,
                row.Detail,
                row.Health,
                row.Size,
                row.BusType,
                row.MediaType,
                temperature.HasValue ? $"{temperature} °C" : live.Temperature.Current,
                $"Warning {live.Temperature.Warning} | Critical {live.Temperature.Critical} | Max {live.Temperature.Maximum}",
                sample is null ? row.LiveSpeed : $"{FormatBytes(sample.TotalBytesPerSecond)}/s",
                sample is null
                    ? row.LiveSpeedMeta
                    : $"Read {FormatBytes(sample.ReadBytesPerSecond)}/s | Write {FormatBytes(sample.WriteBytesPerSecond)}/s | Active {sample.ActiveTimePercent:0}% | {sample.AverageLatencyMilliseconds:0.#} ms",
                live.LinkSpeed.Mode,
                live.LinkSpeed.Source,
                row.HealthBrush,
                GetStorageTemperatureBrush(temperature),
                sample is null ? row.LiveSpeedBrush : sample.ActiveTimePercent >= 90 ? WarningBrush : AccentBrush));
        }
    }

    private void DiskManagerItem_RightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        if (sender is not FrameworkElement element || element.DataContext is not DiskManagerRow disk || isEditingDisk)
        {
            return;
        }

        var isProtected = disk.IsBoot || disk.IsSystem;
        var menu = new MenuFlyout();
        AddFlyoutMenuItem(menu, disk.IsOffline ? "Bring online" : "Take offline", () => RunDiskActionAsync(disk.IsOffline ? "Online" : "Offline", disk), disk.IsOffline || !isProtected);
        AddFlyoutMenuItem(menu, disk.IsReadOnly ? "Clear read-only" : "Set read-only", () => RunDiskActionAsync(disk.IsReadOnly ? "ClearReadOnly" : "SetReadOnly", disk), disk.IsReadOnly || !isProtected);
        AddFlyoutMenuItem(menu, "Refresh disk", () => RunDiskActionAsync("RefreshDisk", disk), true);
        menu.Items.Add(new MenuFlyoutSeparator());
        if (disk.PartitionStyle.Equals("RAW", StringComparison.OrdinalIgnoreCase))
        {
            AddFlyoutMenuItem(menu, "Initialize as GPT", () => RunDiskActionAsync("InitializeGpt", disk), !disk.IsOffline && !disk.IsReadOnly);
            AddFlyoutMenuItem(menu, "Initialize as MBR", () => RunDiskActionAsync("InitializeMbr", disk), !disk.IsOffline && !disk.IsReadOnly);
        }
        else
        {
            var canConvert = !isProtected && !disk.IsOffline && !disk.IsReadOnly && disk.NumberOfPartitions == 0;
            AddFlyoutMenuItem(menu, "Convert to GPT", () => RunDiskActionAsync("ConvertToGpt", disk), canConvert && !disk.PartitionStyle.Equals("GPT", StringComparison.OrdinalIgnoreCase));
            AddFlyoutMenuItem(menu, "Convert to MBR", () => RunDiskActionAsync("ConvertToMbr", disk), canConvert && !disk.PartitionStyle.Equals("MBR", StringComparison.OrdinalIgnoreCase));
        }

        menu.ShowAt(element, e.GetPosition(element));
        e.Handled = true;
    }

    private void PartitionItem_RightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        if (sender is not FrameworkElement element || element.DataContext is not PartitionRow partition || isEditingDisk)
        {
            return;
        }

        var menu = new MenuFlyout();
        if (partition.IsUnallocated)
        {
            AddFlyoutMenuItem(menu, "New simple volume...", () => CreateSimpleVolumeAsync(partition), !partition.IsOffline && !partition.IsReadOnly);
        }
        else
        {
            var canChange = !IsProtectedPartition(partition) && !partition.IsOffline && !partition.IsReadOnly;
            var hasLetter = partition.DriveLetter.EndsWith(":", StringComparison.Ordinal);
            AddFlyoutMenuItem(menu, "Assign next drive letter", () => RunSelectedDiskActionAsync("AssignNextDriveLetter", partition), canChange && !hasLetter);
            AddFlyoutMenuItem(menu, "Assign drive letter...", () => RunSelectedDiskActionAsync("AssignSpecificDriveLetter", partition), canChange && !hasLetter);
            AddFlyoutMenuItem(menu, "Remove drive letter", () => RunSelectedDiskActionAsync("RemoveDriveLetter", partition), canChange && hasLetter);
            menu.Items.Add(new MenuFlyoutSeparator());
            AddFlyoutMenuItem(menu, "Format...", () => FormatVolumeAsync(partition), canChange && HasVolume(partition));
            AddFlyoutMenuItem(menu, "Change label...", () => LabelVolumeAsync(partition), !partition.IsReadOnly && HasVolume(partition));
            AddFlyoutMenuItem(menu, "Resize...", () => RunSelectedDiskActionAsync("ResizePartition", partition), !partition.IsOffline && !partition.IsReadOnly && partition.SupportedSizeMinBytes.HasValue);
            menu.Items.Add(new MenuFlyoutSeparator());
            AddFlyoutMenuItem(menu, HasVolume(partition) ? "Delete volume" : "Delete partition", () => RunSelectedDiskActionAsync("DeletePartition", partition), canChange);
        }

        menu.ShowAt(element, e.GetPosition(element));
        e.Handled = true;
    }

    private static void AddFlyoutMenuItem(MenuFlyout menu, string text, Func<Task> action, bool isEnabled)
    {
        var item = new MenuFlyoutItem { Text = text, IsEnabled = isEnabled };
        item.Click += async (_, _) => await action();
        menu.Items.Add(item);
    }

    private async Task LabelVolumeAsync(PartitionRow partition)
    {
        if (isEditingDisk)
        {
            return;
        }

        var newLabel = await ShowLabelVolumeDialogAsync(partition);
        if (newLabel == null)
        {
            return;
        }

        SetDiskBusy(true, "Setting volume label...");
        var result = await Task.Run(() => new LabelWork(partition, newLabel).Execute());
        SetDiskBusy(false, "");
        await ShowDiskManagerResultDialogAsync(result.Success ? "Volume label changed" : "Set volume label failed", FormatVolumeManagerActionResult(result));
        await LoadStorageAsync();
    }

    private void SetDiskBusy(bool isBusy, string message)
    {
        isEditingDisk = isBusy;
        RefreshStorageButton.IsEnabled = !isBusy;
        DiskManagerList.IsEnabled = !isBusy;
        StorageHealthProgress.IsActive = isBusy;
        SetPageLoading(StoragePage, "Storage", isBusy, message, "Windows is applying the disk change. Keep the window open until it finishes.", AssistantPoseThinking);
    }

    private static bool HasVolume(PartitionRow partition) =>
        !partition.IsUnallocated && !string.IsNullOrWhiteSpace(partition.VolumePath);

    private static bool IsProtectedPartition(PartitionRow partition) => partition.IsBoot || partition.IsSystem;

    private static string GuessCurrentFileSystem(PartitionRow partition) => partition.FileSystem;

    private static string FormatEmptyLabel(string? label) => string.IsNullOrWhiteSpace(label) ? "<empty>" : label;

    private static double BytesToMib(ulong bytes) => bytes / 1048576.0;

    private static ulong MibToBytes(double mebibytes) => (ulong)Math.Round(mebibytes * 1048576.0);

    private static string FormatPartitionStyleName(ushort partitionStyle) => partitionStyle switch
    {
        1 => "MBR",
        2 => "GPT",
        _ => $"Style {partitionStyle}"
    };

    private static string FormatDiskManagerActionResult(DiskManagerActionResult result) => FormatActionResultLines(
        ("Operation", result.Operation),
        ("Disk", result.DiskNumber.ToString(CultureInfo.InvariantCulture)),
        ("Result", $"{result.Message} (code {result.ReturnCode})"),
        ("Operational status", result.OperationalStatus),
        ("Health", result.Health),
        ("Offline", result.IsOffline.HasValue ? FormatYesNo(result.IsOffline.Value) : null),
        ("Read-only", result.IsReadOnly.HasValue ? FormatYesNo(result.IsReadOnly.Value) : null),
        ("Extended status", result.ExtendedStatus));

    private static string FormatPartitionManagerActionResult(PartitionManagerActionResult result) => FormatActionResultLines(
        ("Operation", result.Operation),
        ("Disk", result.DiskNumber.ToString(CultureInfo.InvariantCulture)),
        ("Partition", result.PartitionNumber.ToString(CultureInfo.InvariantCulture)),
        ("Result", $"{result.Message} (code {result.ReturnCode})"),
        ("Access path", result.AccessPath),
        ("Operational status", result.OperationalStatus),
        ("Offline", result.IsOffline.HasValue ? FormatYesNo(result.IsOffline.Value) : null),
        ("Read-only", result.IsReadOnly.HasValue ? FormatYesNo(result.IsReadOnly.Value) : null),
        ("Extended status", result.ExtendedStatus));

    private static string FormatSimpleVolumeManagerActionResult(SimpleVolumeManagerActionResult result) => FormatActionResultLines(
        ("Operation", result.Operation),
        ("Disk", result.DiskNumber.ToString(CultureInfo.InvariantCulture)),
        ("Partition", result.PartitionNumber?.ToString(CultureInfo.InvariantCulture)),
        ("Result", result.Message),
        ("Create partition code", result.CreateReturnCode.ToString(CultureInfo.InvariantCulture)),
        ("Format code", result.FormatReturnCode?.ToString(CultureInfo.InvariantCulture)),
        ("Drive letter", result.DriveLetter),
        ("Label", FormatEmptyLabel(result.Label)),
        ("File system", result.FileSystem),
        ("Offset", FormatBytes(result.OffsetBytes)),
        ("Size", FormatBytes(result.SizeBytes)),
        ("Detail", result.Detail),
        ("Extended status", result.ExtendedStatus));

    private static string FormatVolumeManagerActionResult(VolumeManagerActionResult result) => FormatActionResultLines(
        ("Operation", result.Operation),
        ("Volume", result.VolumePath),
        ("Result", $"{result.Message} (code {result.ReturnCode})"),
        ("Drive letter", result.DriveLetter),
        ("Label", FormatEmptyLabel(result.Label)),
        ("File system", result.FileSystem),
        ("Operational status", result.OperationalStatus),
        ("Detail", result.Detail),
        ("Extended status", result.ExtendedStatus));

    private static string FormatActionResultLines(params (string Label, string? Value)[] lines) =>
        string.Join(Environment.NewLine, lines
            .Where(line => !string.IsNullOrWhiteSpace(line.Value))
            .Select(line => $"{line.Label}: {line.Value}"));

    private static SolidColorBrush GetStorageHealthBrush(string health) => health switch
    {
        "Healthy" or "OK" or "Good" => HealthyBrush,
        "Warning" or "Caution" or "Degraded" => WarningBrush,
        "" or "Unknown" => MutedBrush,
        _ => CriticalBrush
    };

    private static SolidColorBrush GetStorageSeverityBrush(string severity) => severity switch
    {
        "Critical" or "Error" => CriticalBrush,
        "Warning" => WarningBrush,
        _ => AccentBrush
    };

    private static SolidColorBrush GetStorageTemperatureBrush(int? celsius) => celsius switch
    {
        null => MutedBrush,
        >= 70 => CriticalBrush,
        >= 55 => WarningBrush,
        _ => HealthyBrush
    };
}
