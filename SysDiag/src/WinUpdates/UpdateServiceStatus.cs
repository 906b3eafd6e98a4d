namespace WinUpdates;

/// <summary>
/// State of one service Windows Update depends on, and what SysDiag changed on it.
/// </summary>
public class UpdateServiceStatus
{
    public string Name { get; private set; }
    public string State { get; private set; }
    public string StartMode { get; private set; }
    public bool Started { get; private set; }
    public bool StartModeChanged { get; private set; }
    public bool Required { get; private set; }
    public string Details { get; private set; }

    public UpdateServiceStatus(string name, string state, string startMode, bool StartedByDoctor, bool ChangedStartMode, bool Required, string Details)
    {
        Name = name;
        State = state;
        StartMode = startMode;
        Started = StartedByDoctor;
        StartModeChanged = ChangedStartMode;
        this.Required = Required;
        this.Details = Details;
    }
}
