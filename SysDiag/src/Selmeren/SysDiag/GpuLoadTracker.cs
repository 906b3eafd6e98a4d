namespace Selmeren.SysDiag;

public sealed partial class GpuPerformanceSnapshot
{
    public const double LoadCeilingPercent = 100;
}

/// <summary>
/// Remembers the GPU load ceiling that live GPU load readings are measured against.
/// </summary>
internal sealed class GpuLoadTracker
{
    public double CeilingPercent { get; private set; } = GpuPerformanceSnapshot.LoadCeilingPercent;

    public void ResetWithCeiling(double ceilingPercent)
    {
        CeilingPercent = ceilingPercent;
    }
}
