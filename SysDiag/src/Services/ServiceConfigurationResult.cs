namespace Services;

public sealed class ServiceConfigurationResult
{
    public bool Success { get; private set; }
    public uint ReturnCode { get; private set; }
    public string Message { get; private set; }

    public ServiceConfigurationResult(bool success, uint returnCode, string message)
    {
        Success = success;
        ReturnCode = returnCode;
        Message = message;
    }
}
