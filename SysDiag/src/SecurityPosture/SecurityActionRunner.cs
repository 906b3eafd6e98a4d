using LanmeRix.Repair;

namespace SecurityPosture;

public class SecurityActionRunner
{
    private const string SecurityRepairArea = "Security repair";

    private readonly RepairActionRunner repairActionRunner = new();

    public IReadOnlyList<SecurityActionDefinition> Actions { get; } = RepairActionCatalog.All
        .Where(action => action.Area == SecurityRepairArea)
        .Select(action => new SecurityActionDefinition(
            action.Id,
            action.Area,
            action.Name,
            action.Risk,
            action.Description,
            action.Details,
            action.RequiresAdministrator,
            action.RebootRecommended,
            action.Risk == "High"))
        .ToList();

    public SecurityActionDefinition GetAction(string actionId)
    {
        return Actions.FirstOrDefault(action => action.Id == actionId)
            ?? throw new ArgumentException($"Unknown security action: {actionId}", nameof(actionId));
    }

    public async Task<RepairActionResult> RunAsync(string actionId)
    {
        var action = GetAction(actionId);
        return await repairActionRunner.RunAsync(action.Id);
    }
}

public class SecurityActionDefinition
{
    public string Id { get; private set; }
    public string Category { get; private set; }
    public string Name { get; private set; }
    public string Risk { get; private set; }
    public string Description { get; private set; }
    public string Details { get; private set; }
    public bool RequiresAdministrator { get; private set; }
    public bool RebootRequired { get; private set; }
    public bool HighRiskConfirmation { get; private set; }

    public SecurityActionDefinition(
        string id,
        string category,
        string name,
        string risk,
        string description,
        string details,
        bool requiresAdministrator,
        bool rebootRequired,
        bool highRiskConfirmation)
    {
        Id = id;
        Category = category;
        Name = name;
        Risk = risk;
        Description = description;
        Details = details;
        RequiresAdministrator = requiresAdministrator;
        RebootRequired = rebootRequired;
        HighRiskConfirmation = highRiskConfirmation;
    }
}
