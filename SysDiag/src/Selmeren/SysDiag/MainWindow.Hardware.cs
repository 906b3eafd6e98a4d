using System.Collections.ObjectModel;
using System.Globalization;
using System.Management;
using Hardware;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Vortice.DXGI;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private static readonly TimeSpan TemperatureRefreshInterval = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan TemperatureMonitorIdleStopDelay = TimeSpan.FromSeconds(30);

    private readonly ObservableCollection<LiveTelemetryRow> liveCpuRows = new();
    private readonly ObservableCollection<LiveTelemetryRow> liveGpuRows = new();
    private readonly ObservableCollection<CpuCoreFrequencyRow> cpuCoreFrequencyRows = new();

    // ---- Hardware identity and graphics adapters ----

    private async Task LoadHardwareAsync()
    {
        if (isWindowClosing)
        {
            return;
        }

        SetPageLoading(HardwarePage, "Hardware", true, "Reading hardware...", "Processor, motherboard, BIOS, memory, TPM, and Secure Boot.", AssistantPoseExplain);
        SetPageLoading(GpuPage, "GPU", true, "Reading graphics adapters...", "Adapters, driver versions, and graphics memory.", AssistantPoseExplain);

        try
        {
            var hardware = await RunShutdownTrackedAsync(() => (
                Cpu: new CpuInfo(),
                Board: new MotherboardInfo(),
                Ram: new RamInfo(),
                Tpm: new TpmInfo(),
                Gpus: ReadGpuAdapters()));

            if (isWindowClosing)
            {
                return;
            }

            ApplyHardwareIdentity(hardware.Cpu, hardware.Board, hardware.Ram, hardware.Tpm);
            ApplyGpuAdapters(hardware.Gpus.Adapters, hardware.Gpus.Memory);
            SetLastUpdatedForPage($"Hardware updated {DateTime.Now:HH:mm:ss}", "Hardware");
            SetLastUpdatedForPage($"GPU updated {DateTime.Now:HH:mm:ss}", "Gpu");
        }
        catch (Exception ex)
        {
            App.LogException("LoadHardwareAsync", ex);
            if (isWindowClosing)
            {
                return;
            }

            CpuNameText.Text = "Hardware scan failed: " + ex.Message;
            GpuAdapterIdentityHeader.Text = "Graphics adapter scan failed: " + ex.Message;

            if (ShouldShowLoadFailureDialog("Hardware") || ShouldShowLoadFailureDialog("Gpu"))
            {
                var dialog = new ContentDialog
                {
                    XamlRoot = RootGrid.XamlRoot,
                    Title = "Hardware scan failed",
                    Content = ex.Message,
                    CloseButtonText = "Close"
                };

                await dialog.ShowAsync();
            }
        }
        finally
        {
            if (!isWindowClosing)
            {
                SetPageLoading(HardwarePage, "Hardware", false, "", "", AssistantPoseExplain);
                SetPageLoading(GpuPage, "GPU", false, "", "", AssistantPoseExplain);
            }
        }
    }

    private void ApplyHardwareIdentity(CpuInfo cpu, MotherboardInfo board, RamInfo ram, TpmInfo tpm)
    {
        CpuNameText.Text = cpu.Name;
        CpuManufacturerText.Text = "Manufacturer: " + cpu.Manufacturer;
        CpuArchitectureText.Text = "Architecture: " + cpu.Architecture;
        CpuCoreText.Text = $"{cpu.Cores} cores, {cpu.LogicalProcessors} threads";
        CpuFeatureText.Text = $"SMT {cpu.SMT} | Virtualization {cpu.Virtualization}";
        CpuPartNumberText.Text = "Part number: " + cpu.PartNumber;
        CpuL1CacheText.Text = "L1 cache: " + cpu.L1Cache;
        CpuL2CacheText.Text = "L2 cache: " + cpu.L2Cache;
        CpuL3CacheText.Text = "L3 cache: " + cpu.L3Cache;

        BoardModelText.Text = board.Model;
        BoardManufacturerText.Text = board.Manufacturer;
        BoardVersionText.Text = board.Version;
        BoardSerialText.Text = board.SerialNumber;
        BoardBiosText.Text = board.BiosVersion;
        BoardBiosDateText.Text = board.BiosReleaseDate;
        SecureBootText.Text = "Secure Boot: " + board.SecureBoot;

        RamList.ItemsSource = ram.RamModules
            .Select(stick => new RamRow(stick.Module, stick.Slot, stick.Manufacturer, stick.Type, stick.Capacity, stick.Speed, stick.PartNumber, stick.serialnumber))
            .ToList();
        RamTotalText.Text = ram.Capacity;

        var profile = new MemoryProfileInfo(ram.RamModules);
        MemoryProfileStatusText.Text = profile.Status;
        MemoryProfileEvidenceText.Text = profile.Evidence;
        MemoryProfileConfidenceText.Text = profile.Confidence;
        MemoryProfileSpeedText.Text = profile.ConfiguredSpeed > 0
            ? $"{profile.MemoryType} configured at {profile.ConfiguredSpeed} MT/s"
            : "Configured memory speed not reported";

        TpmSpecVersionText.Text = tpm.SpecificationSummary;
        TpmSpecDetailsText.Text = tpm.SpecificationDetails;
        TpmManufacturerVersionText.Text = $"Manufacturer {tpm.Manufacturer} | Firmware {tpm.FirmwareVersion}";
        TpmPhysicalPresenceText.Text = "Physical presence interface " + tpm.PhysicalPresenceInterfaceVersion;
        TpmReadyText.Text = "Ready: " + FormatYesNo(tpm.IsReady);
        TpmEnabledText.Text = "Enabled: " + FormatYesNo(tpm.IsEnabled);
        TpmActivatedText.Text = "Activated: " + FormatYesNo(tpm.IsActivated);
        TpmOwnedText.Text = "Owned: " + FormatYesNo(tpm.IsOwned);
        TpmReadinessDetailText.Text = tpm.ReadinessDetails;

        OverviewCpuValue.Text = cpu.Name;
        OverviewCpuMeta.Text = $"{cpu.Cores} cores, {cpu.LogicalProcessors} threads | {cpu.Architecture}";
        OverviewMemoryValue.Text = ram.Capacity.Replace("TotalCapacity: ", "", StringComparison.Ordinal);
        OverviewMemoryMeta.Text = $"{ram.RamModules.Count} module(s) | {profile.Status}";
        OverviewTpmValue.Text = tpm.SpecificationSummary + (tpm.IsPresent ? tpm.IsReady ? ", ready" : ", not ready" : "");
        OverviewSecureBootValue.Text = board.SecureBoot;
        OverviewBoardValue.Text = board.Model.Replace("Model: ", "", StringComparison.Ordinal);
        OverviewBiosValue.Text = board.BiosVersion.Replace("BIOS Version: ", "", StringComparison.Ordinal)
            + " | " + board.BiosReleaseDate.Replace("BIOS Release Date: ", "", StringComparison.Ordinal);
    }

    private void ApplyGpuAdapters(IReadOnlyList<GpuRow> adapters, IReadOnlyList<GpuMemoryRow> memory)
    {
        GpuGrid.ItemsSource = adapters;
        GpuMemoryList.ItemsSource = memory;
        GpuAdapterIdentityHeader.Text = adapters.Count == 0
            ? "Windows reported no hardware graphics adapter."
            : $"{adapters.Count} graphics adapter(s)";
        GpuMemoryHeader.Text = "Graphics memory: dedicated VRAM, shared system memory, and the live budget Windows gives each adapter.";

        OverviewGpuItemsPanel.Children.Clear();
        foreach (var adapter in adapters)
        {
            OverviewGpuItemsPanel.Children.Add(new TextBlock { Text = adapter.ToString(), TextWrapping = TextWrapping.Wrap });
        }

        if (adapters.Count == 0)
        {
            OverviewGpuItemsPanel.Children.Add(new TextBlock { Text = "No graphics adapter reported", Foreground = MutedBrush });
        }
    }

    // Adapters come from DXGI (the ones Windows actually renders with); driver version and date from Win32_VideoController.
    private static (List<GpuRow> Adapters, List<GpuMemoryRow> Memory) ReadGpuAdapters()
    {
        var drivers = ReadVideoControllerDrivers();
        var adapters = new List<GpuRow>();
        var memory = new List<GpuMemoryRow>();

        using var factory = DXGI.CreateDXGIFactory1<IDXGIFactory1>();
        for (uint index = 0; factory.EnumAdapters1(index, out var adapter).Success; index++)
        {
            using (adapter)
            {
                var description = adapter.Description1;
                if ((description.Flags & AdapterFlags.Software) != 0)
                {
                    continue;
                }

                var dedicatedVideo = (ulong)description.DedicatedVideoMemory;
                var memoryClass = dedicatedVideo >= 512UL * 1024 * 1024
                    ? "Dedicated video memory"
                    : "Shared system memory (integrated graphics)";
                drivers.TryGetValue(description.Description, out var driver);

                adapters.Add(new GpuRow(
                    description.Description,
                    FormatBytes(dedicatedVideo) + " VRAM",
                    driver.Version ?? "Not reported",
                    driver.Date ?? "Not reported",
                    memoryClass));

                var (localBudget, nonLocalBudget) = ReadVideoMemoryBudget(adapter);
                memory.Add(new GpuMemoryRow(
                    description.Description,
                    FormatBytes(dedicatedVideo),
                    FormatBytes((ulong)description.SharedSystemMemory),
                    FormatBytes((ulong)description.DedicatedSystemMemory),
                    localBudget,
                    nonLocalBudget,
                    memoryClass,
                    "GDDR/HBM type not exposed by Windows",
                    "DXGI adapter description and video memory budget",
                    "Dedicated memory sits on the graphics card; shared memory is system RAM the GPU can borrow. The budget is what Windows lets apps use right now."));
            }
        }

        return (adapters, memory);
    }

    private static (string Local, string NonLocal) ReadVideoMemoryBudget(IDXGIAdapter1 adapter)
    {
        using var adapter3 = adapter.QueryInterfaceOrNull<IDXGIAdapter3>();
        if (adapter3 is null)
        {
            return ("Not reported", "Not reported");
        }

        var local = adapter3.QueryVideoMemoryInfo(0, MemorySegmentGroup.Local);
        var nonLocal = adapter3.QueryVideoMemoryInfo(0, MemorySegmentGroup.NonLocal);
        return (
            $"{FormatBytes(local.CurrentUsage)} used of {FormatBytes(local.Budget)} budget",
            $"{FormatBytes(nonLocal.CurrentUsage)} used of {FormatBytes(nonLocal.Budget)} budget");
    }

    private static Dictionary<string, (string? Version, string? Date)> ReadVideoControllerDrivers()
    {
        var drivers = new Dictionary<string, (string? Version, string? Date)>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Name, DriverVersion, DriverDate FROM Win32_VideoController");
            foreach (ManagementObject controller in searcher.Get())
            {
                using (controller)
                {
                    var name = controller["Name"]?.ToString();
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        continue;
                    }

                    var rawDate = controller["DriverDate"]?.ToString();
                    drivers[name.Trim()] = (
                        controller["DriverVersion"]?.ToString(),
                        string.IsNullOrWhiteSpace(rawDate) ? null : ManagementDateTimeConverter.ToDateTime(rawDate).ToString("d", CultureInfo.CurrentCulture));
                }
            }
        }
        catch (ManagementException)
        {
            // The adapters still come from DXGI; only the driver columns stay "Not reported".
        }

        return drivers;
    }

    // ---- Live CPU and GPU readings (Hardware.TemperatureMonitor) ----

    private async Task StartTemperatureMonitoringAsync()
    {
        if (isWindowClosing)
        {
            return;
        }

        LiveCpuTelemetryList.ItemsSource = liveCpuRows;
        LiveGpuTelemetryList.ItemsSource = liveGpuRows;
        GpuLiveTelemetryList.ItemsSource = liveGpuRows;
        CpuCoreFrequencyList.ItemsSource = cpuCoreFrequencyRows;

        if (temperatureTimer is null)
        {
            temperatureTimer = DispatcherQueue.CreateTimer();
            temperatureTimer.Interval = TemperatureRefreshInterval;
            temperatureTimer.Tick += (_, _) => _ = RefreshTemperaturesAsync();
        }

        temperatureTimer.Start();
        await RefreshTemperaturesAsync();
    }

    private bool IsTemperatureReadingNeeded() =>
        temperatureOverlayWindow is not null || GetCurrentNavigationTag() is "Overview" or "Hardware" or "Gpu";

    private async Task RefreshTemperaturesAsync()
    {
        if (isWindowClosing)
        {
            return;
        }

        if (!IsTemperatureReadingNeeded())
        {
            ScheduleTemperatureMonitorStop();
            return;
        }

        temperatureStopTimer?.Stop();
        if (isReadingTemperatures || isOpeningTemperatureMonitor)
        {
            pendingTemperatureRefresh = true;
            return;
        }

        isReadingTemperatures = true;
        try
        {
            var monitor = await OpenTemperatureMonitorAsync();
            if (monitor is null || isWindowClosing)
            {
                return;
            }

            var session = temperatureMonitorSession;
            temperatureRefreshCancellation ??= new CancellationTokenSource();
            var cancellationToken = temperatureRefreshCancellation.Token;
            var readTask = Task.Run(() => monitor.Read(cancellationToken), cancellationToken);
            activeTemperatureReadTask = readTask;
            var snapshot = await readTask;

            if (isWindowClosing || session != temperatureMonitorSession)
            {
                return;
            }

            latestTemperatureSnapshot = snapshot;
            ApplyTemperatureSnapshot(snapshot);
            temperatureOverlayWindow?.ApplyTemperatures(snapshot);
        }
        catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException)
        {
        }
        catch (Exception ex)
        {
            App.LogException("RefreshTemperaturesAsync", ex);
            if (!isWindowClosing)
            {
                LiveTemperatureUpdatedText.Text = "Live sensors unavailable: " + ex.Message;
                LiveTemperatureUpdatedPanelText.Text = LiveTemperatureUpdatedText.Text;
                GpuLiveTelemetryStatusText.Text = LiveTemperatureUpdatedText.Text;
            }
        }
        finally
        {
            isReadingTemperatures = false;
            if (pendingTemperatureRefresh && !isWindowClosing)
            {
                pendingTemperatureRefresh = false;
                _ = RefreshTemperaturesAsync();
            }
        }
    }

    private async Task<TemperatureMonitor?> OpenTemperatureMonitorAsync()
    {
        if (temperatureMonitor is not null)
        {
            return temperatureMonitor;
        }

        isOpeningTemperatureMonitor = true;
        try
        {
            var openingTask = Task.Run(() => new TemperatureMonitor());
            temperatureMonitorOpeningTask = openingTask;
            var monitor = await openingTask;
            if (isWindowClosing)
            {
                monitor.Dispose();
                return null;
            }

            temperatureMonitorSession++;
            temperatureMonitor = monitor;
            return monitor;
        }
        finally
        {
            isOpeningTemperatureMonitor = false;
        }
    }

    // The sensor library stays open only while a page or the overlay shows live readings.
    private void ScheduleTemperatureMonitorStop()
    {
        if (temperatureMonitor is null || temperatureStopTimer?.IsRunning == true)
        {
            return;
        }

        if (temperatureStopTimer is null)
        {
            temperatureStopTimer = DispatcherQueue.CreateTimer();
            temperatureStopTimer.Interval = TemperatureMonitorIdleStopDelay;
            temperatureStopTimer.IsRepeating = false;
            temperatureStopTimer.Tick += (_, _) => StopTemperatureMonitor();
        }

        temperatureStopTimer.Start();
    }

    private void StopTemperatureMonitor()
    {
        if (isWindowClosing || IsTemperatureReadingNeeded() || temperatureMonitor is null)
        {
            return;
        }

        var monitor = temperatureMonitor;
        var pendingRead = activeTemperatureReadTask ?? Task.CompletedTask;
        temperatureMonitor = null;
        temperatureMonitorSession++;
        _ = Task.Run(async () =>
        {
            try
            {
                await pendingRead;
            }
            catch
            {
                // A failed read must not keep the monitor open.
            }

            monitor.Dispose();
        });
    }

    private void ApplyTemperatureSnapshot(TemperatureSnapshot snapshot)
    {
        var updatedText = $"Live {snapshot.Timestamp:HH:mm:ss}";
        LiveTemperatureUpdatedText.Text = updatedText;
        LiveTemperatureUpdatedPanelText.Text = updatedText;
        GpuLiveTelemetryStatusText.Text = snapshot.GpuReadings.Count == 0 ? "No live GPU readings reported" : updatedText;
        GpuLiveTelemetryHeader.Text = $"Live telemetry ({snapshot.GpuReadings.Count} GPU(s))";

        var cpu = snapshot.CpuTelemetry.FirstOrDefault();
        var cpuTemperature = FormatLiveTemperature(cpu?.TemperatureCelsius);
        var cpuTemperatureMeta = cpu is null ? "No CPU sensor reported" : cpu.Name;
        var cpuClock = FormatLiveClock(cpu?.DisplayClockMhz);
        var cpuClockMeta = cpu is null ? "" : $"Max {FormatLiveClock(cpu.MaxClockMhz)} | Load {FormatLivePercent(cpu.LoadPercent)} | Bus {FormatLiveClock(cpu.BusClockMhz)}";
        LiveCpuTempText.Text = cpuTemperature;
        LiveCpuTempPanelText.Text = cpuTemperature;
        LiveCpuTempMetaText.Text = cpuTemperatureMeta;
        LiveCpuTempPanelMetaText.Text = cpuTemperatureMeta;
        LiveCpuClockText.Text = cpuClock;
        LiveCpuClockPanelText.Text = cpuClock;
        LiveCpuClockMetaText.Text = cpuClockMeta;
        LiveCpuClockPanelMetaText.Text = cpuClockMeta;
        LiveCpuTempText.Foreground = GetTemperatureBrush(cpu?.TemperatureCelsius, 80, 90);
        LiveCpuTempPanelText.Foreground = LiveCpuTempText.Foreground;
        OverviewCpuTemperatureText.Text = cpu?.TemperatureCelsius is null ? "CPU temperature not reported" : "CPU " + cpuTemperature;

        UpdateLiveRows(liveCpuRows, snapshot.CpuTelemetry.Select(CreateCpuTelemetryRow).ToList(), (row, update) => row.UpdateFrom(update));
        UpdateLiveRows(liveGpuRows, snapshot.GpuReadings.Select(CreateGpuTelemetryRow).ToList(), (row, update) => row.UpdateFrom(update));
        ApplyCpuCoreFrequencies(cpu);

        var gpu = snapshot.GpuReadings.OrderByDescending(reading => reading.LoadPercent ?? -1).FirstOrDefault();
        LiveGpuNameText.Text = gpu?.Name ?? "No GPU reading";
        LiveGpuNamePanelText.Text = LiveGpuNameText.Text;
        LiveGpuTemperatureText.Text = FormatLiveTemperature(gpu?.CoreCelsius);
        LiveGpuTempPanelText.Text = LiveGpuTemperatureText.Text;
        LiveGpuTemperatureText.Foreground = GetTemperatureBrush(gpu?.CoreCelsius, 75, 85);
        LiveGpuTempPanelText.Foreground = LiveGpuTemperatureText.Foreground;
        LiveGpuHotSpotText.Text = "Hotspot " + FormatLiveTemperature(gpu?.HotSpotCelsius);
        LiveGpuHotSpotPanelText.Text = LiveGpuHotSpotText.Text;
        LiveGpuClockPanelText.Text = "Clock " + FormatLiveClock(gpu?.CoreClockMhz) + " | Load " + FormatLivePercent(gpu?.LoadPercent);
    }

    private void ApplyCpuCoreFrequencies(CpuTelemetryReading? cpu)
    {
        var coreClocks = cpu?.ClockSensors
            .Where(sensor => !sensor.Name.Contains("Bus", StringComparison.OrdinalIgnoreCase))
            .ToList() ?? new List<SensorReading>();
        var highest = coreClocks.Count == 0 ? 0 : coreClocks.Max(sensor => sensor.Value);
        var rows = coreClocks
            .Select(sensor => new CpuCoreFrequencyRow(
                sensor.Name,
                FormatLiveClock(sensor.Value),
                cpu!.Name,
                sensor.Value < highest / 2 ? MutedBrush : AccentBrush))
            .ToList();
        UpdateLiveRows(cpuCoreFrequencyRows, rows, (row, update) => row.UpdateFrom(update));

        CpuCoreFrequencyCountText.Text = $"{rows.Count} clock reading(s)";
        CpuCoreFrequencySummaryText.Text = rows.Count == 0
            ? "Per-core clocks not reported"
            : $"Lowest {FormatLiveClock(coreClocks.Min(sensor => sensor.Value))} | highest {FormatLiveClock(highest)}";
        CpuCoreFrequencyDetailText.Text = rows.Count == 0
            ? "The sensor library did not report per-core clocks on this machine."
            : "Cores far below the highest clock are idle or parked; that is normal when the CPU is not busy.";
    }

    private static LiveTelemetryRow CreateCpuTelemetryRow(CpuTelemetryReading cpu)
    {
        return new LiveTelemetryRow(
            cpu.Name,
            FormatLiveTemperature(cpu.TemperatureCelsius),
            "Clock " + FormatLiveClock(cpu.DisplayClockMhz),
            "Load " + FormatLivePercent(cpu.LoadPercent),
            FormatLiveSensors(cpu.TemperatureSensors, "C"),
            GetTemperatureBrush(cpu.TemperatureCelsius, 80, 90));
    }

    private static LiveTelemetryRow CreateGpuTelemetryRow(GpuTemperatureReading gpu)
    {
        var row = new LiveTelemetryRow(
            gpu.Name,
            FormatLiveTemperature(gpu.CoreCelsius),
            "Clock " + FormatLiveClock(gpu.CoreClockMhz),
            gpu.Vendor,
            gpu.SensorName,
            GetTemperatureBrush(gpu.CoreCelsius, 75, 85));
        row.UpdateGpuDetails(
            FormatLiveTemperature(gpu.CoreCelsius),
            "Core clock " + FormatLiveClock(gpu.CoreClockMhz) + " | Memory clock " + FormatLiveClock(gpu.MemoryClockMhz),
            gpu.Vendor + " | " + gpu.SensorName,
            FormatLivePercent(gpu.LoadPercent),
            FormatLiveTemperature(gpu.HotSpotCelsius),
            FormatLiveTemperature(gpu.MemoryCelsius),
            gpu.DedicatedMemoryUsedBytes is null && gpu.SharedMemoryUsedBytes is null
                ? "Memory use not reported"
                : $"Dedicated {FormatBytes(gpu.DedicatedMemoryUsedBytes ?? 0)} | Shared {FormatBytes(gpu.SharedMemoryUsedBytes ?? 0)} in use",
            FormatLiveSensors(gpu.TemperatureSensors, "C"),
            FormatLiveSensors(gpu.ClockSensors, "MHz"));
        return row;
    }

    // Rows are updated in place so the lists keep their scroll position and expanded GPU details.
    private static void UpdateLiveRows<T>(ObservableCollection<T> rows, IReadOnlyList<T> updates, Action<T, T> update)
    {
        if (rows.Count != updates.Count)
        {
            rows.Clear();
            foreach (var row in updates)
            {
                rows.Add(row);
            }

            return;
        }

        for (var index = 0; index < updates.Count; index++)
        {
            update(rows[index], updates[index]);
        }
    }

    internal static string FormatLiveTemperature(float? celsius) =>
        celsius is null ? "Not reported" : celsius.Value.ToString("0", CultureInfo.CurrentCulture) + " °C";

    internal static string FormatLiveClock(float? megahertz) =>
        megahertz is null ? "not reported" : megahertz.Value.ToString("N0", CultureInfo.CurrentCulture) + " MHz";

    internal static string FormatLivePercent(float? percent) =>
        percent is null ? "not reported" : percent.Value.ToString("0", CultureInfo.CurrentCulture) + "%";

    private static string FormatLiveSensors(IReadOnlyList<SensorReading>? sensors, string unit) =>
        sensors is null || sensors.Count == 0
            ? "not reported"
            : string.Join(", ", sensors.Select(sensor => $"{sensor.Name} {sensor.Value.ToString("0", CultureInfo.CurrentCulture)} {unit}"));

    private static SolidColorBrush GetTemperatureBrush(float? celsius, float warningAt, float criticalAt) =>
        celsius is null ? MutedBrush
        : celsius >= criticalAt ? CriticalBrush
        : celsius >= warningAt ? WarningBrush
        : HealthyBrush;

    // ---- Hardware page handlers ----

    private void CpuCoreFrequencyToggle_Click(object sender, RoutedEventArgs e)
    {
        var isExpanded = CpuCoreFrequencyToggle.IsChecked == true;
        CpuCoreFrequencyPanel.Visibility = isExpanded ? Visibility.Visible : Visibility.Collapsed;
        CpuCoreFrequencyList.Visibility = CpuCoreFrequencyPanel.Visibility;
        CpuCoreFrequencyChevron.Glyph = isExpanded ? "\uE70E" : "\uE70D";
    }

    private void GpuTelemetryToggle_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: LiveTelemetryRow row } button)
        {
            return;
        }

        row.SetGpuDetailsExpanded(!row.IsGpuDetailsExpanded);
        if (button.Parent is Panel itemPanel)
        {
            foreach (var details in itemPanel.Children.OfType<FrameworkElement>().Where(child => Equals(child.Tag, "GpuDetails")))
            {
                details.Visibility = row.IsGpuDetailsExpanded ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }

    private void OpenTemperatureOverlayButton_Click(object sender, RoutedEventArgs e)
    {
        if (temperatureOverlayWindow is not null)
        {
            temperatureOverlayWindow.Activate();
            return;
        }

        temperatureOverlayWindow = new TemperatureOverlayWindow();
        temperatureOverlayWindow.Closed += (_, _) => temperatureOverlayWindow = null;
        if (latestTemperatureSnapshot is not null)
        {
            temperatureOverlayWindow.ApplyTemperatures(latestTemperatureSnapshot);
        }

        temperatureOverlayWindow.Activate();
        _ = RefreshTemperaturesAsync();
    }
}
