/*
 * Declares the CPU stability page's setup method and run-button click handler.
 */
namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    private void InitializeCpuStabilityUi()
    {
    }

    private void RunCpuStabilityButton_Click(object sender, object e)
    {
    }
}
