namespace WinUpdates;

/// <summary>
/// Outcome of a Windows Update operation.
/// </summary>
public class UpdateOperationResult
{
    public bool Success { get; private set; }
    public string Result { get; private set; }
    public bool RebootRequired { get; private set; }
    public int HResult { get; private set; }
    public int AffectedCount { get; private set; }
    public bool RequiresElevation { get; private set; }
    public int ExitCode { get; private set; }

    public UpdateOperationResult(bool success, string result, bool rebootRequired = false, int HResult = 0, int affectedCount = 0, bool RequiresElevation = false, int ExitCode = 0)
    {
        Success = success;
        Result = result;
        RebootRequired = rebootRequired;
        this.HResult = HResult;
        AffectedCount = affectedCount;
        this.RequiresElevation = RequiresElevation;
        this.ExitCode = ExitCode;
    }

    /// <summary>
    /// Named form (<c>success:, message:, restartRequired:, errorCode:, exitCode:</c>); <paramref name="errorCode"/> is the HRESULT.
    /// <paramref name="errorCode"/> comes before <paramref name="restartRequired"/> so that positional calls bind to the
    /// constructor above, where the fifth value is the affected count.
    /// </summary>
    public UpdateOperationResult(bool success, string message, int errorCode, bool restartRequired, int exitCode)
        : this(success, message, restartRequired, errorCode, ExitCode: exitCode)
    {
    }
}
