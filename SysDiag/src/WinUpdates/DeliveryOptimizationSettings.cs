namespace WinUpdates
{
    public class DeliveryOptimizationSettings
    {
        public int? DownloadMode { get; private set; }

        public DeliveryOptimizationSettings(int? downloadMode) { DownloadMode = downloadMode; }
    }
}
