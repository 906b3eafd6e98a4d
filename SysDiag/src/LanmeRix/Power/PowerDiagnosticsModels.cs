using System;

namespace LanmeRix.Power
{
    public class PowerPlanInfo
    {
        public string Guid { get; private set; }
        public string Name { get; private set; }
        public bool IsActive { get; private set; }

        public PowerPlanInfo(string guid, string name, bool isActive)
        {
            Guid = guid;
            Name = name;
            IsActive = isActive;
        }
    }

    public class PowerSleepStateInfo
    {
        public string Name { get; private set; }
        public bool Available { get; private set; }
        public string Reason { get; private set; }

        public PowerSleepStateInfo(string name, bool available, string reason)
        {
            Name = name;
            Available = available;
            Reason = reason;
        }
    }

    public class PowerWakeTimerInfo
    {
        public string Owner { get; private set; }
        public string Expires { get; private set; }
        public string Reason { get; private set; }

        public PowerWakeTimerInfo(string owner, string expires, string reason)
        {
            Owner = owner;
            Expires = expires;
            Reason = reason;
        }
    }

    public class PowerRequestInfo
    {
        public string Category { get; private set; }
        public string Requester { get; private set; }
        public string Detail { get; private set; }

        public PowerRequestInfo(string category, string requester, string detail)
        {
            Category = category;
            Requester = requester;
            Detail = detail;
        }
    }

    public class PowerBatteryInfo
    {
        public string Name { get; private set; }
        public int? ChargePercent { get; private set; }
        public string Status { get; private set; }
        public uint? DesignCapacityMilliwattHours { get; private set; }
        public uint? FullChargeCapacityMilliwattHours { get; private set; }
        public uint? CycleCount { get; private set; }

        public double? HealthPercent =>
            DesignCapacityMilliwattHours is > 0 && FullChargeCapacityMilliwattHours.HasValue
                ? Math.Round(FullChargeCapacityMilliwattHours.Value * 100.0 / DesignCapacityMilliwattHours.Value, 1)
                : null;

        public PowerBatteryInfo(
            string name,
            int? chargePercent,
            string status,
            uint? designCapacityMilliwattHours,
            uint? fullChargeCapacityMilliwattHours,
            uint? cycleCount)
        {
            Name = name;
            ChargePercent = chargePercent;
            Status = status;
            DesignCapacityMilliwattHours = designCapacityMilliwattHours;
            FullChargeCapacityMilliwattHours = fullChargeCapacityMilliwattHours;
            CycleCount = cycleCount;
        }
    }

    public class PowerEventInfo
    {
        public DateTime TimeCreated { get; private set; }
        public string Severity { get; private set; }
        public string Provider { get; private set; }
        public int Id { get; private set; }
        public string Description { get; private set; }

        public PowerEventInfo(DateTime timeCreated, string severity, string provider, int id, string description)
        {
            TimeCreated = timeCreated;
            Severity = severity;
            Provider = provider;
            Id = id;
            Description = description;
        }
    }

    public class PowerFinding
    {
        public string Severity { get; private set; }
        public string Area { get; private set; }
        public string Title { get; private set; }
        public string Detail { get; private set; }
        public string Recommendation { get; private set; }

        public PowerFinding(string severity, string area, string title, string detail, string recommendation)
        {
            Severity = severity;
            Area = area;
            Title = title;
            Detail = detail;
            Recommendation = recommendation;
        }
    }
}
