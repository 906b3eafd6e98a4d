namespace WinUpdates;

/// <summary>
/// An update found by a Windows Update search.
/// </summary>
public class AvailableUpdate
{
    public string Identity { get; private set; }
    public string Title { get; private set; }
    public string Description { get; private set; }
    public string KbArticleIds { get; private set; }
    public string Categories { get; private set; }
    public string UpdateType { get; private set; }
    public bool BrowseOnly { get; private set; }
    public bool IsDownloaded { get; private set; }
    public bool IsMandatory { get; private set; }
    public bool IsHidden { get; private set; }
    public bool IsInstalled { get; private set; }
    public bool IsUninstallable { get; private set; }
    public string MsrcSeverity { get; private set; }
    public ulong MaxDownloadSize { get; private set; }
    public string RebootBehavior { get; private set; }
    public string SupportUrl { get; private set; }
    public DateTime? LastDeploymentChangeTime { get; private set; }

    /// <summary>
    /// Browse-only updates are offered but not installed automatically.
    /// </summary>
    public bool IsOptional => BrowseOnly;

    public AvailableUpdate(
        string identity,
        string title,
        string description,
        string kbArticleIds,
        string categories,
        string updateType,
        bool browseOnly,
        bool isDownloaded,
        bool isMandatory,
        bool isHidden,
        bool isInstalled,
        bool isUninstallable,
        string msrcSeverity,
        ulong maxDownloadSize,
        string rebootBehavior,
        string supportUrl,
        DateTime? lastDeploymentChangeTime)
    {
        Identity = identity;
        Title = title;
        Description = description;
        KbArticleIds = kbArticleIds;
        Categories = categories;
        UpdateType = updateType;
        BrowseOnly = browseOnly;
        IsDownloaded = isDownloaded;
        IsMandatory = isMandatory;
        IsHidden = isHidden;
        IsInstalled = isInstalled;
        IsUninstallable = isUninstallable;
        MsrcSeverity = msrcSeverity;
        MaxDownloadSize = maxDownloadSize;
        RebootBehavior = rebootBehavior;
        SupportUrl = supportUrl;
        LastDeploymentChangeTime = lastDeploymentChangeTime;
    }
}
