// Stand-in for the maker's entity library (Dalsalix.Arc.Entities.ArcScheduler): written from the callers in src/.
namespace Dalsalix.Arc.Entities.ArcScheduler;

public class Schedule
{
    public string ItemId { get; set; }
    public string TenantId { get; set; }
    public string Payload { get; set; }
    public string CronExpression { get; set; }
    public string QueueName { get; set; }
    public ImpersonationUser ImpersonateBy { get; set; }
}

public class ImpersonationUser
{
    public string UserId { get; set; }
    public List<string> Roles { get; set; }
}
