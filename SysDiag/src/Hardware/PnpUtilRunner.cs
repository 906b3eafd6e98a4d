using System.Threading.Tasks;
using LanmeRix.Power;

namespace Hardware;

public sealed record PnpUtilResult(bool Success, int ExitCode, string Output, string Error, string Command);

public static class PnpUtilRunner
{
    private const string PnpUtilFileName = "pnputil.exe";
    private const int SuccessRebootRequired = 3010;

    public static async Task<PnpUtilResult> RunAsync(params string[] arguments)
    {
        var result = await Task.Run(() => CommandRunner.Run(PnpUtilFileName, arguments));
        return new PnpUtilResult(
            result.ExitCode is 0 or SuccessRebootRequired,
            result.ExitCode,
            result.Output,
            result.Error,
            result.Command);
    }
}
