/*
 * Records marketplace subscription events for a customer and brings the customer organization's
 * feature licenses in line with them. CreateSubscription inserts or overwrites the stored
 * subscription record. It then either queues organization creation, when no company exists for the
 * customer, or goes straight to feature changes. UpdateSubscription copies the fields for one
 * event onto an existing record, saves it and applies feature changes. AlterFeatures takes
 * features from the plan name and uses the recorded action to decide whether to license them,
 * unlicense them or leave them; MakeArcFeatureLicensesPayload fetches their current specifications
 * with a tenant-admin token, and EnableForArcFeatureLicensing submits them all in one command.
 */
using Arc.Licensing.Management.Contracts;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Token;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Licensing.Management.Driver;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices;

public class OnboardingSubscriptionService
{
    private readonly ILogger<OnboardingSubscriptionService> _logger;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly IArcBusinessRepository _arcBusinessRepository;
    private readonly IServiceClient _serviceClient;
    private readonly CommandHandler _commandHandler;
    private readonly AccessTokenProvider _accessTokenProvider;
    /// <summary>
    /// Licensing specifications are read through this client, while license changes are submitted
    /// through _commandHandler.
    /// </summary>
    private readonly ILicensingServiceClient _licensingServiceClient;

    public OnboardingSubscriptionService(
        IArcBusinessRepository arcBusinessRepository,
        ISecurityContextProvider securityContextProvider,
        IServiceClient serviceClient,
        ILogger<OnboardingSubscriptionService> logger,
        CommandHandler commandHandler,
        AccessTokenProvider accessTokenProvider,
        ILicensingServiceClient licensingServiceClient)
    {
        _logger = logger;
        _securityContextProvider = securityContextProvider;
        _arcBusinessRepository = arcBusinessRepository;
        _serviceClient = serviceClient;
        _commandHandler = commandHandler;
        _accessTokenProvider = accessTokenProvider;
        _licensingServiceClient = licensingServiceClient;
    }

    public async Task<OnboardingSubscriptionResponse> CreateSubscription(OnboardingSubscriptionCommand command)
    {
        _logger.LogInformation($"IGB2B Subscription Onboarding Create - {MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
        var context = _securityContextProvider.GetSecurityContext();
        // The lookup is given customer, subscription, plan name and plan id, whereas
        // UpdateSubscription passes null for both plan values.
        var sub = await _arcBusinessRepository.GetRalnovoMarketplaceSubscription(command.customerId, command.subscriptionId, command.planName, command.planId);

        // Reusing the found ItemId makes the update write over the same record, and a new record
        // gets a fresh GUID string; creation and last-update dates both come from the event
        // timestamp, and OrganizationId is set to the customer id, which later steps treat as the
        // organization to license.
        var subscription = new RalnovoMarketplaceAction
        {
            ItemId = sub == null ? Guid.NewGuid().ToString() : sub.ItemId,
            OrganizationId = command.customerId,
            TenantId = context.TenantId,
            
            CreateDate = command.timeStamp,
            LastUpdateDate = command.timeStamp,
            ActivityId = command.activityId,
            SubscriptionId = command.subscriptionId,
            CustomerId = command.customerId,
            CustomerName = command.customerName,
            InitiatedById = command.initiatedById,
            InitiatedByName = command.initiatedByName,
            InitiatedByEmail = command.initiatedByEmail,
            PublisherId = command.publisherId,
            PublisherName = command.publisherName,
            ProductId = command.productId,
            ProductSlug = command.productSlug,
            ProductName = command.productName,
            PlanId = command.planId,
            PlanName = command.planName,
            Seats = command.seats,
            BillingPeriod = command.billingPeriod,
            TimeStamp = command.timeStamp,
            Action = command.action
        };

        var result = false;
        // A new record leads to organization setup only when the save reports success.
        if(sub == null)
        {
            result = await _arcBusinessRepository.SaveRalnovoMarketplaceSubscription(subscription);

            if (result)
            {
                await CreateOrganizationForNewSubscription(subscription);
            }
        }
        else
        {
            // An existing record goes on to organization setup whatever the update returns, while
            // Success in the response still reflects that update result.
            result = await _arcBusinessRepository.UpdateRalnovoMarketplaceSubscription(subscription);
            await CreateOrganizationForNewSubscription(subscription);
        }

        return new OnboardingSubscriptionResponse() { Success = result };
    }

    /// <summary>
    /// Applies a lifecycle event to a stored subscription that is found by customer id and
    /// subscription id alone, without plan values.
    /// </summary>
    public async Task<OnboardingSubscriptionResponse> UpdateSubscription(OnboardingSubscriptionCommand command)
    {
        _logger.LogInformation($"IGB2B Subscription Onboarding Update - {MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

        var subscription = await _arcBusinessRepository.GetRalnovoMarketplaceSubscription(command.customerId, command.subscriptionId, null, null);
        if (subscription != null)
        {
            // Only the fields for the event named in action are copied. An action not listed here
            // changes none of them, but its timestamp and action are still saved below.
            switch (command.action)
            {
                case "SubscriptionUpgraded":
                case "SubscriptionDowngraded":

                    subscription.OldPlanId = command.oldPlanId;
                    subscription.OldPlanName = command.oldPlanName;
                    subscription.NewPlanId = command.newPlanId;
                    subscription.NewPlanName = command.newPlanName;

                    break;
                case "SubscriptionCancelled":
                    subscription.CancelledAt = command.cancelledAt;
                    break;
                case "SubscriptionSuspended":
                    subscription.SuspendedAt = command.suspendedAt;
                    break;
                case "SubscriptionReactivated":
                    subscription.ReactivatedAt = command.reactivatedAt;
                    break;
                case "SubscriptionTerminated":
                    subscription.TerminatedAt = command.terminatedAt;
                    subscription.TerminationReason = command.terminationReason;
                    break;
                case "SubscriptionCancelationInitiated":
                    subscription.CancellationInitiatedAt = command.cancellationInitiatedAt;
                    break;
            }
            
            // Action must be set before AlterFeatures runs, because AlterFeatures switches on the
            // record's action rather than on the command.
            subscription.TimeStamp = command.timeStamp;
            subscription.Action = command.action;
            var result = await _arcBusinessRepository.UpdateRalnovoMarketplaceSubscription(subscription);

            // Feature changes run whether or not the update returned true.
            await AlterFeatures(subscription);
            return new OnboardingSubscriptionResponse() { Success = result };
        }

        // A missing record is reported as a single validation failure on customerId with Success
        // false, and nothing is saved or licensed.
        var failure = new List<ValidationFailure>
                        {
                            new ValidationFailure("customerId", "Subscription not found")
                        };
        return new OnboardingSubscriptionResponse() { Success = false, Errors = new ValidationResult(failure) };
    }

    /// <summary>
    /// Chooses between creating the organization and adjusting its features. With no company for
    /// the record's organization id, it queues an org-creation command carrying the record's ItemId
    /// and whether a person with the initiator's email already exists. Otherwise the organization
    /// already exists and AlterFeatures is called directly.
    /// </summary>
    private async Task CreateOrganizationForNewSubscription(RalnovoMarketplaceAction subscription)
    {
        _logger.LogInformation("Send to queue to create org for IGB2B marketplace subscription");
        var company = await _arcBusinessRepository.GetArcCompanyForLead(subscription.OrganizationId);
        if (company == null)
        {
            Person person = await _arcBusinessRepository.GetPersonByEmailAsync(subscription.InitiatedByEmail);
            // SendToQueue is not awaited, and this branch never touches features; the named
            // listener receives the creation request.
            _serviceClient.SendToQueue<bool>("Arc.Organization.Listener",
                new Igb2bOrgCreationCommand() { SubscriptionId = subscription.ItemId, IsAnExistingUser = person != null }
            );
        }
        else
        {
            await AlterFeatures(subscription);
        }
    }

    /// <summary>
    /// Features are derived from the single plan name. For example, SubscriptionCancelled,
    /// Suspended or Terminated yields entries with IsLicensed false, and SubscriptionCreated or
    /// Reactivated yields IsLicensed true. Upgrades, downgrades and any unlisted action leave the
    /// list empty.
    /// </summary>
    private async Task AlterFeatures(RalnovoMarketplaceAction subscription)
    {
        _logger.LogInformation("Enable features for "+ subscription.OrganizationId);
        List<ArcFeatureLicensing> arcFeatureLicensing = new List<ArcFeatureLicensing>();
        List<string> features = Contacts.Constants.GetIgb2bFeatures(new List<string>(){subscription.PlanName});

        switch (subscription.Action)
        {
            case "SubscriptionTerminated":
            case "SubscriptionCancelled":
            case "SubscriptionSuspended":

                arcFeatureLicensing = await MakeArcFeatureLicensesPayload(features, subscription.OrganizationId);
                break;
            case "SubscriptionReactivated":

                arcFeatureLicensing = await MakeArcFeatureLicensesPayload(features, subscription.OrganizationId, true);
                break;
            case "SubscriptionCreated":
                
                arcFeatureLicensing = await MakeArcFeatureLicensesPayload(features, subscription.OrganizationId, true);
                break;
            case "SubscriptionUpgraded":

                break;
            case "SubscriptionDowngraded":

                break;
        }

        // An empty list, whether from those actions or because no specifications came back, skips
        // the command entirely.
        if (arcFeatureLicensing.Count > 0)
        {
            bool res = await EnableForArcFeatureLicensing(arcFeatureLicensing);
            _logger.LogInformation($"Result of AlterFeatures {res}");
        }
    }

    /// <summary>
    /// Wraps every license entry in one command that also sets EnableForAllUser, and passes back
    /// only the response's Success flag.
    /// </summary>
    private async Task<bool> EnableForArcFeatureLicensing(List<ArcFeatureLicensing> featureLicenses)
    {
        var payload = new AlterOrganizationSubscriptionCommand()
        {
            ArcFeatureLicensing = featureLicenses,
            EnableForAllUser = true
        };

        var response = await _commandHandler.SubmitAsync<AlterOrganizationSubscriptionCommand,
                                                                  AlterOrganizationSubscriptionResponse>(payload);

        return response.Success;
    }

    /// <summary>
    /// Builds one license entry for each specification returned for the given features and
    /// organization; isLicensed defaults to false, which is the revoking case.
    /// </summary>
    private async Task<List<ArcFeatureLicensing>> MakeArcFeatureLicensesPayload(List<string> featureIds,
                                                                               string orgId, bool isLicensed = false)
    {
        var payload = new GetLicensingSpecificationsCommand()
        {
            FeatureIds = featureIds,
            OrganizationId = orgId
        };

        List<ArcFeatureLicensing> arcFeatureLicensing = new List<ArcFeatureLicensing>();
        // The access token is created for the tenant admin of the current security context's
        // tenant and is awaited before the specification request is made.
        var responses = await _licensingServiceClient.GetLicensingSpecifications(payload,
            await _accessTokenProvider.CreateForTenantAdminAsync(
                _securityContextProvider.GetSecurityContext().TenantId
            )
        );
        foreach(var response in responses)
        {
            var expiryDate = response.ExpiryDate;
            var usageLimit = response.UsageLimit;
            // Expiry date, usage and usage limit are carried over from the specification. Role and
            // user restrictions are emptied and their permission checks turned off, and overuse is
            // disabled with a limit of zero. Expiry and usage limits are marked as enforced.
            arcFeatureLicensing.Add(new ArcFeatureLicensing
            {
                AllowedRoleIds = new List<string>(),
                AllowedUserIds = new List<string>(),
                FeatureId = response.FeatureId,
                ItemId = response.ItemId,
                OrganizationId = response.OrganizationId,
                RolePermissionRequired = false,
                UserPermissionRequired = false,
                Usage = response.Usage,
                CanOverUse = false,
                ExpiryDate = expiryDate,
                HasExpiryDate = true,
                IsLicensed = isLicensed,
                IsLimitEnable = true,
                OverUseLimit = 0,
                UsageLimit = usageLimit,
                IsLicensingEnable = false
            });
        }

        return arcFeatureLicensing;
    }
}
