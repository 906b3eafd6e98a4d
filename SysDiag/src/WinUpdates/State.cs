namespace WinUpdates;

/// <summary>
/// Progress of the current Windows Update search, download, install or removal.
/// </summary>
public class State
{
    public string Phase { get; private set; } = "Idle";
    public bool IsBusy { get; private set; }
    public bool HasError { get; private set; }
    public int UpdateCount { get; private set; }
    public bool RebootRequired { get; private set; }
    public string LastResult { get; private set; } = string.Empty;

    public void BeginSearch() => Begin("Searching");

    public void CompleteSearch(int updateCount)
    {
        UpdateCount = updateCount;
        Complete("Succeeded");
    }

    public void SetRebootRequired(bool rebootRequired) => RebootRequired = rebootRequired;

    public void SetError()
    {
        IsBusy = false;
        HasError = true;
        Phase = "Error";
    }

    public void BeginDownload() => Begin("Downloading");

    public void CompleteDownload(string result) => Complete(result);

    public void BeginInstall() => Begin("Installing");

    public void BeginUninstall() => Begin("Uninstalling");

    public void CompleteInstall(string result, bool rebootRequired)
    {
        RebootRequired |= rebootRequired;
        Complete(result);
    }

    private void Begin(string phase)
    {
        Phase = phase;
        IsBusy = true;
        HasError = false;
    }

    private void Complete(string result)
    {
        Phase = "Completed";
        IsBusy = false;
        LastResult = result;
    }
}
