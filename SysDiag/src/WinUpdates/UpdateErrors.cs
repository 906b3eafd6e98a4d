/*
 * Holds the details of the most recent error; Capture and Record each overwrite all five fields
 * and set HasError, and Clear returns them to false, empty and zero.
 */
namespace WinUpdates;

public class UpdateErrors
{
    public bool HasError { get; private set; }
    public string Operation { get; private set; } = string.Empty;
    public string Message { get; private set; } = string.Empty;
    public string ExceptionType { get; private set; } = string.Empty;
    public int HResult { get; private set; }

    public void Clear()
    {
        HasError = false;
        Operation = string.Empty;
        Message = string.Empty;
        ExceptionType = string.Empty;
        HResult = 0;
    }

    public void Capture(string operation, Exception exception)
    {
        HasError = true;
        Operation = operation;
        Message = exception.Message;
        // Short type name only, without the namespace.
        ExceptionType = exception.GetType().Name;
        HResult = exception.HResult;
    }

    public void Record(string operation, string message, int hResult)
    {
        HasError = true;
        Operation = operation;
        Message = message;
        // A fixed label marks errors reported as a message and HResult rather than as a thrown
        // exception.
        ExceptionType = "WindowsUpdateError";
        HResult = hResult;
    }
}
