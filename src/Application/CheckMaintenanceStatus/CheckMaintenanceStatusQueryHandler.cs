/*
 * Reports whether the site is live by reading the maintenance marker from the key store. A
 * non-blank value means maintenance is on, and that stored note is returned with Live set to
 * false. A missing, empty or whitespace-only value gives the standard live response. Handle blocks
 * on HandleAsync.
 */
using System.Threading.Tasks;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Application.CheckMaintenanceStatus;

public class CheckMaintenanceStatusQueryHandler : IQueryHandler<CheckMaintenanceStatusQuery, MaintenanceStatusResponse>
{
    private readonly IKeyStore _keyStore;

    public CheckMaintenanceStatusQueryHandler(IKeyStore keyStore)
    {
        _keyStore = keyStore;
    }
    public MaintenanceStatusResponse Handle(CheckMaintenanceStatusQuery query)
    {
        return HandleAsync(query).Result;
    }

    public async Task<MaintenanceStatusResponse> HandleAsync(CheckMaintenanceStatusQuery query)
    {
        var siteStatus = await _keyStore.GetValueAsync(ApplicationConstants.MAINTENANCE_KEY);
        var notActive = !string.IsNullOrWhiteSpace(siteStatus);

        // For example, a stored value of "Upgrade" gives Live false with the note "Upgrade".
        return notActive ? MaintenanceStatusResponse.Down(false, siteStatus) : MaintenanceStatusResponse.Up();
    }
}
