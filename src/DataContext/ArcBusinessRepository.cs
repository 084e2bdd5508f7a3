/*
 * Reads and updates MongoDB data for leads, campaign analytics, files, configuration and persons,
 * scoped to the current tenant. Each method that touches the database gets its collection through
 * GetTenantDataContext on the data context provider, so the database used is whichever one that
 * provider resolves for the current call. Lead changes are built with driver update builders that
 * push an event or conversation onto an array and, in some cases, set scalar fields in the same
 * single-document update. The fields are assigned once in the constructor, and the methods share
 * no other state.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Ecap.Campaign.Service.Entity;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext;

public partial class ArcBusinessRepository : IArcBusinessRepository
{
    private readonly CommandHandler _commandHandler;
    private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
    private readonly IConfiguration _configuration;
    private readonly string _sendingQueName;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly AccessTokenProvider _accessTokenProvider;
    private readonly ImpersonationContextProvider impersonationContextProvider;
    private readonly IServiceClient _serviceClient;
    private readonly ILogger<ArcBusinessRepository> _logger;
    private readonly IRowLevelSecurityHandler _rowLevelSecurityHandler;
    private readonly IntegrationService _integrationService;
    private readonly IClientSecretGenerator _clientSecretGenerator;


    public ArcBusinessRepository(IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider,
        IConfiguration configuration, ISecurityContextProvider securityContextProvider,
        AccessTokenProvider accessTokenProvider,
        ImpersonationContextProvider impersonationContextProvider,
        ILogger<ArcBusinessRepository> logger, IServiceClient serviceClient,
        IRowLevelSecurityHandler rowLevelSecurityHandler, IClientSecretGenerator clientSecretGenerator,CommandHandler commandHandler,
        IntegrationService integrationService)
    {
        _commandHandler = commandHandler;
        _rowLevelSecurityHandler = rowLevelSecurityHandler;
        _logger = logger;
        _serviceClient = serviceClient;
        // The null-forgiving operator only silences the compiler warning: if the
        // ApiConfiguration:SendingQueName key is missing, the field is simply null.
        _sendingQueName = configuration.GetSection("ApiConfiguration:SendingQueName").Value!;
        _securityContextProvider = securityContextProvider;
        _accessTokenProvider = accessTokenProvider;
        _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
        _configuration = configuration;
        this.impersonationContextProvider = impersonationContextProvider;
        _integrationService = integrationService;
        _clientSecretGenerator = clientSecretGenerator;
    }

    public  Task<bool> FileExistsAsync(string fileId)
    {
        // Matches on the raw "_id" field of the untyped "Files" collection, so the stored id must
        // equal this string exactly.
        var filterDef = Builders<BsonDocument>.Filter.Eq("_id", fileId);

        // The Task is returned without awaiting, so any driver exception surfaces when the caller
        // awaits it.
        return  _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<BsonDocument>("Files").Find(filterDef).AnyAsync();
    }

    public async Task<ArcLead> GetTheLead(string leadId)
    {
        // The collection name is built as "ArcLead" + "s", giving "ArcLeads". The other lead
        // methods use the same name, so renaming the type changes which collection every one of
        // them reads. Returns null when no lead has this ItemId.
        return await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcLead>(nameof(ArcLead) + "s")
            .Find(x => x.ItemId == leadId).FirstOrDefaultAsync();
    }

    public async Task<bool> UpdateTheLeadStatus(string leadId, LeadEventSummary campaignLeadAnalytics)
    {
        var filter =Builders<ArcLead>.Filter.Eq(x => x.ItemId, leadId);
        // This default is replaced in every branch of the switch below, so it only documents the
        // baseline behaviour.
        var update = Builders<ArcLead>.Update.Push(x => x.LeadEventSummaries,campaignLeadAnalytics);
        
        // Action types are matched case-sensitively. Every branch pushes the event onto
        // LeadEventSummaries, so the history is kept whatever the action, and the branches differ
        // only in which scalar fields they set in the same update.
        switch (campaignLeadAnalytics.ActionType)
        {
            case "subscribe":
            {
                update = Builders<ArcLead>.Update.Set(x => x.IsCampaignSubscribed,true).Push(x => x.LeadEventSummaries,
                    campaignLeadAnalytics);
                break;
            }
            case "unsubscribe":
            {
                update = Builders<ArcLead>.Update.Set(x => x.IsCampaignSubscribed,false).Push(x => x.LeadEventSummaries,
                    campaignLeadAnalytics);
                break;
            }
            case "profile":
            {
                update = Builders<ArcLead>.Update.Set(x => x.FirstName,campaignLeadAnalytics.FirstName).Set(x => x.LastName,campaignLeadAnalytics.LastName)
                    .Push(x => x.LeadEventSummaries,
                        campaignLeadAnalytics);
                break;
            }
            case "upemail":
            {
                // Writes only the first element of the Emails array, for example Emails.0.Email,
                // so any other addresses on the lead are left unchanged.
                update = Builders<ArcLead>.Update.Set(x => x.Emails[0].Email,campaignLeadAnalytics.NewEmail)
                    .Push(x => x.LeadEventSummaries,
                        campaignLeadAnalytics);
                break;
            }
            // "cleaned" is handled the same way as "unsubscribe": the lead is marked unsubscribed.
            case "cleaned":
            {
                update = Builders<ArcLead>.Update.Set(x => x.IsCampaignSubscribed,false).Push(x => x.LeadEventSummaries,
                    campaignLeadAnalytics);
                break;
            }
            default:
                update = Builders<ArcLead>.Update.Push(x => x.LeadEventSummaries,
                    campaignLeadAnalytics);
                break;
        }

        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcLead>(nameof(ArcLead) + "s").UpdateOneAsync(filter,update);
        // Returns true whether or not a lead with this id was matched, because the UpdateResult is
        // not inspected.
        return true;
    }

    public async Task<string> GetTheOrganizationId(string fromEmail)
    {
        // The organization comes from the caller's security context, not from the fromEmail
        // argument.
        var org = _securityContextProvider.GetSecurityContext().OrganizationId;
        _logger.LogInformation("Organization Id -- "+org);
        return org;
    }

    public async Task<string> GetLeadId(string leadEmail, string organizationId)
    {
        var lead =  await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcLead>(nameof(ArcLead) + "s")
            .Find(x=>x.OrganizationId == organizationId && x.Emails.Any(t=>t.Email.ToLower()==leadEmail.ToLower()) ).FirstOrDefaultAsync();
        // An empty string, not null, tells the caller that no lead was found.
        var leadId = lead == null ? string.Empty : lead.ItemId;
        _logger.LogInformation("Lead Id -- " + leadId);
        return leadId;
    }

    public async Task SaveLeadConversation(List<string> existingLeadsId, EmailReceivingCommand command)
    {
        // Only leads whose ItemId is in the list are matched, so an empty list updates nothing.
        var filter =Builders<ArcLead>.Filter.Where(x => existingLeadsId.Contains(x.ItemId));
        var update = Builders<ArcLead>.Update.Push(x => x.Coversations, new Coversation
        {
            DateTime = DateTime.Now,
            To = command.To,
            Cc = command.Cc,
            Bcc = command.Bcc,
            From = command.From,
            Subject = command.Subject,
            BodyHtml = command.BodyHtml,
            BodyText = command.BodyText,
        });
        
        // One identical conversation entry is appended to every matched lead.
        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcLead>(nameof(ArcLead) + "s").UpdateManyAsync(filter,update);
    }

    public async Task<bool> UpdateTheCampaignStatus(string campaignId,AnalyticsDetails analyticsDetails)
    {
        // The incoming details are copied field by field into a new summary, and the summary
        // replaces the stored AnalyticsSummary as a whole rather than being merged into it.
        var analytics = new AnalyticsSummary()
        {
            EmailSent =analyticsDetails.EmailSent,
            UnSubscriber = analyticsDetails.UnSubscriber,
            BounceHard = analyticsDetails.BounceHard,
            BounceSoft = analyticsDetails.BounceSoft,
            ClickRate = analyticsDetails.ClickRate,
            ClickTotal = analyticsDetails.ClickTotal,
            ClickUnique = analyticsDetails.ClickUnique,
            ClickUniqueSubscriber = analyticsDetails.ClickUniqueSubscriber,
            ForwardCount = analyticsDetails.ForwardCount,
            ForwardOpen = analyticsDetails.ForwardOpen,
            OpenRate = analyticsDetails.OpenRate,
            OpenTotal = analyticsDetails.OpenTotal,
            OpenUnique = analyticsDetails.OpenUnique,
            ReportingTime = analyticsDetails.ReportingTime,
            SyntaxErrors = analyticsDetails.SyntaxErrors
        };

        // The campaign analytics methods match on ItemId, while GetTheOrganizationIdFromACampaign
        // matches on the CampaignId field.
        var filter=Builders<ArcCampaignAnalytics>.Filter.Eq(x => x.ItemId, campaignId);
        var update = Builders<ArcCampaignAnalytics>.Update
            .Set(x => x.AnalyticsSummary, analytics);

        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcCampaignAnalytics>(nameof(ArcCampaignAnalytics) + "s")
            .UpdateOneAsync(filter, update);
        return true;
    }

    public async Task<bool> UpdateTheCampaignStatusDomain(string campaignId,
        CampaignAnalyticsDomainWise campaignAnalyticsDomainWise)
    {
        var filter = Builders<ArcCampaignAnalytics>.Filter.Eq(x => x.ItemId, campaignId);
        var update = Builders<ArcCampaignAnalytics>.Update
            .Set(x => x.AnalyticsDomainWise, campaignAnalyticsDomainWise);

        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcCampaignAnalytics>(nameof(ArcCampaignAnalytics) + "s")
            .UpdateOneAsync(filter, update);
        return true;
    }

    public async Task<bool> UpdateTheCampaignStatusLocation(string campaignId,
        CampaignAnalyticsLocationWise campaignAnalyticsLocationWise)
    {
        var filter = Builders<ArcCampaignAnalytics>.Filter.Eq(x => x.ItemId, campaignId);
        var update = Builders<ArcCampaignAnalytics>.Update
            .Set(x => x.AnalyticsLocationWise, campaignAnalyticsLocationWise);

        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcCampaignAnalytics>(nameof(ArcCampaignAnalytics) + "s")
            .UpdateOneAsync(filter, update);
        return true;
    }

    public async Task<bool> SaveLeadCampaignOpenEventIfNotExists(string organizationId,string campaignId, string email, string openedTime)
    {
        // If openedTime cannot be parsed, res keeps default(DateTime), which is DateTime.MinValue,
        // and that value is stored as FiredAt.
        DateTime.TryParse(openedTime, out var res);
        // Only the organization filter runs in MongoDB. The email check, an exact case-sensitive
        // comparison, and the duplicate check run in memory over every lead of the organization. A
        // lead counts as already recorded when one of its summaries has ActionType + CampaignId
        // equal to "CampaignOpened" + campaignId; for campaign "c1" the key is "CampaignOpenedc1".
        var leads =  _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcLead>(nameof(ArcLead) + "s")
            .Find(x=>x.OrganizationId == organizationId).ToEnumerable().Where(x => x.Emails.Select(y=>y.Email).Contains(email))
            .Where(x => !x.LeadEventSummaries.Select(y=>y.ActionType+y.CampaignId).Contains("CampaignOpened"+campaignId));
        // leads is a deferred sequence, so Count() runs the Find, and enumerating leads.Select for
        // the In filter runs it again.
        var res1 = leads.Count();
        if (res1 > 0)
        {
            // Every qualifying lead gets the same open event in a single UpdateManyAsync call.
            var filter = Builders<ArcLead>.Filter.In(x=>x.ItemId,leads.Select(x=>x.ItemId));
            var update = Builders<ArcLead>.Update.Push(x => x.LeadEventSummaries, new LeadEventSummary()
            {
                ActionType = "CampaignOpened",
                CampaignId = campaignId,
                FiredAt = res,
            });

            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcLead>(nameof(ArcLead) + "s").UpdateManyAsync(filter, update);
        }
        return false;
    }

    public async Task<string> GetTheOrganizationIdFromACampaign(string campaignId)
    {
        var doc = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcCampaignAnalytics>(nameof(ArcCampaignAnalytics) + "s").Find(x => x.CampaignId == campaignId)
            .FirstOrDefaultAsync();
        // Returns null when no analytics document exists for the campaign.
        return doc?.OrganizationId;
    }

     public Task<ArcConfiguration> GetArcConfigurationAsync()
    {
        // Matches any document and applies no sort, so when the collection holds several
        // configurations, the query does not decide which one is returned.
        return _blocksMongoDbDataContextProvider
            .GetTenantDataContext()
            .GetCollection<ArcConfiguration>("ArcConfigurations")
            .Find(_ => true)
            .FirstOrDefaultAsync();
    }

    public Task<Person> GetPersonByEmailAsync(string fromEmail)
    {
        // The field name is taken from nameof(Person.Email), and the email must match exactly.
        // Returns null when no person is found.
        var filter=Builders<Person>.Filter.Eq(nameof(Person.Email),fromEmail);
        return _blocksMongoDbDataContextProvider
            .GetTenantDataContext()
            .GetCollection<Person>("Persons")
            .Find(filter)
            .FirstOrDefaultAsync();
    }

   
}
