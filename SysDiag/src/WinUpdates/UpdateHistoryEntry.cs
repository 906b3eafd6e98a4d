namespace WinUpdates;

/// <summary>
/// Represents a parsed Windows Update history entry.
/// </summary>
public class UpdateHistoryEntry
{
    /// <summary>
    /// Gets the install date.
    /// </summary>
    public DateTime Date { get; private set; }

    /// <summary>
    /// Gets the display title.
    /// </summary>
    public string Title { get; private set; }

    /// <summary>
    /// Gets the descriptive body.
    /// </summary>
    public string Description { get; private set; }

    /// <summary>
    /// Gets the operation type name.
    /// </summary>
    public string Operation { get; private set; }

    /// <summary>
    /// Gets the result code name.
    /// </summary>
    public string Result { get; private set; }

    /// <summary>
    /// Gets the HRESULT value.
    /// </summary>
    public int HResult { get; private set; }

    /// <summary>
    /// Gets the client application id.
    /// </summary>
    public string ClientApplicationId { get; private set; }

    /// <summary>
    /// Gets the support link.
    /// </summary>
    public string SupportUrl { get; private set; }

    /// <summary>
    /// Initializes a new history entry model.
    /// </summary>
    public UpdateHistoryEntry(
        DateTime date,
        string title,
        string description,
        string operation,
        string result,
        int hResult,
        string clientApplicationId,
        string supportUrl)
    {
        // Values are stored exactly as passed. Nothing is checked or defaulted here, so callers
        // decide how null or empty text is represented.
        Date = date;
        Title = title;
        Description = description;
        Operation = operation;
        Result = result;
        // This is the raw signed HRESULT. Failure codes are negative because their high bit is
        // set.
        HResult = hResult;
        ClientApplicationId = clientApplicationId;
        SupportUrl = supportUrl;
    }
}
