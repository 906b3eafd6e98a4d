namespace LanmeRix.Startup;

public class StartupEntryInfo
{
    public string Category { get; private set; }
    public string Name { get; private set; }
    public string Location { get; private set; }
    public string Command { get; private set; }
    public bool Enabled { get; private set; }

    public StartupEntryInfo(string category, string name, string location, string command, bool enabled)
    {
        Category = category;
        Name = name;
        Location = location;
        Command = command;
        Enabled = enabled;
    }
}

public class StartupEntryControlResult
{
    public bool Success { get; private set; }
    public string Operation { get; private set; }
    public string Target { get; private set; }
    public string Message { get; private set; }

    public StartupEntryControlResult(bool success, string operation, string target, string message)
    {
        Success = success;
        Operation = operation;
        Target = target;
        Message = message;
    }
}
