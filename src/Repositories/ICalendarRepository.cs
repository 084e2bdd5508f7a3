/*
 * Declares reading one calendar configuration and saving it, with isUpdate supplied by the caller
 * to choose the save mode.
 */
using Dalsalix.Arc.Entities.ArcCalendar;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface ICalendarRepository
    {
        Task<ArcCalendarConfig> GetCalendarConfiguration();
        Task<bool> SaveCalendarConfiguration(ArcCalendarConfig config, bool isUpdate);
    }
}
