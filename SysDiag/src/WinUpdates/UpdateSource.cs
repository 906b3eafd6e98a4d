namespace WinUpdates;

/// <summary>
/// A Windows Update service registration (Windows Update, Microsoft Update, WSUS, Store, ...).
/// </summary>
public class UpdateSource
{
    public string Name { get; private set; }
    public string ServiceId { get; private set; }
    public bool IsDefaultAutomaticUpdatesService { get; private set; }
    public bool IsManaged { get; private set; }
    public bool IsRegisteredWithAutomaticUpdates { get; private set; }
    public bool CanRegisterWithAutomaticUpdates { get; private set; }
    public bool IsScanPackageService { get; private set; }

    public UpdateSource(string name, string serviceId, bool isDefaultAutomaticUpdatesService, bool isManaged,
        bool isRegisteredWithAutomaticUpdates, bool canRegisterWithAutomaticUpdates, bool isScanPackageService)
    {
        Name = name;
        ServiceId = serviceId;
        IsDefaultAutomaticUpdatesService = isDefaultAutomaticUpdatesService;
        IsManaged = isManaged;
        IsRegisteredWithAutomaticUpdates = isRegisteredWithAutomaticUpdates;
        CanRegisterWithAutomaticUpdates = canRegisterWithAutomaticUpdates;
        IsScanPackageService = isScanPackageService;
    }
}

public class UpdateSourceState
{
    public IReadOnlyList<UpdateSource> Sources { get; private set; }
    public bool MicrosoftUpdateEnabled { get; private set; }

    public UpdateSourceState(List<UpdateSource> sources, bool microsoftUpdateEnabled)
    {
        Sources = sources;
        MicrosoftUpdateEnabled = microsoftUpdateEnabled;
    }
}
