/*
 * Builds the dependency-injection setup for the application. One extension method passes open
 * generic query, event and command handler interfaces, together with assemblies, to
 * RegisterCollection. It then registers repositories, service clients, domain services, helpers
 * and FluentValidation validators. Every direct registration uses AddSingleton, so each of those
 * services is created once by the root provider and shared by all consumers. The remaining calls
 * hand registration to extension methods from the referenced framework and driver packages. The
 * method must run on the collection before the provider is built, because descriptors added
 * afterwards are not seen by that provider.
 */
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.CommandHandlers;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.External;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.DataContext;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices.Campaign;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices.DraraVan;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount;
using Dalsalix.Blocks.Business.Signature.Services.IntegrationHandlers;
using Dalsalix.Blocks.Business.Signature.Services.IntegrationHandlers.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.JobHandlers;
using Dalsalix.Blocks.Business.Signature.Services.QueryHandlers;
using Dalsalix.Blocks.Business.Signature.Services.QueryHandlers.RestIntegration;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using Dalsalix.Blocks.Business.Signature.Services.Validator.DraraVan;
using Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Validator.TenDays;
using Dalsalix.Blocks.Business.Signature.Services.Validator.UAM;
using Dalsalix.Blocks.Business.Signature.Services.WorkflowCopy;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.Worker.Infrastructure;
using Dalsalix.Ecap.RestIntegration.Driver;
using DalsalixBlocks.Licensing.Management.Driver;
using DalsalixBlocks.Licensing.Service.Driver;
using DalsalixBlocks.MailService.Driver;
using DalsalixBlocks.Uam.Commands;
using DalsalixBlocks.Uam.Driver;
using Dalsalix.Blocks.Business.Signature.Services.EventHandlers;
using DalsalixBlocks.URLShortener.Driver;
using DalsalixBlocks.TwoFactorAuthentication.Driver;
using Dalsalix.Arc.Core;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Campaign;
using Dalsalix.Blocks.Business.Signature.Services.EmailScannerService;
using DalsalixBlocks.Genesis.Framework.RowLevelSecurity.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Services.MeetingConsent;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Services;

namespace Dalsalix.Blocks.Business.Signature.Services.Utilities
{
    /// <summary>
    /// Holds only the extension method below and has no fields, so it keeps no state between calls.
    /// </summary>
    public static class ApplicationServiceCollectionExtensions
    {
        /// <summary>
        /// Extends IServiceCollection so the host can call it on its collection during startup.
        /// Every AddSingleton here uses Add rather than TryAdd, so calling the method twice adds
        /// each descriptor twice. A single resolution still returns the last one, but resolving
        /// IEnumerable&lt;T&gt; would yield two instances.
        /// </summary>
        public static void RegisterAllServices(this IServiceCollection serviceCollection)
        {
            // The open generic IQueryHandler<,> is passed along with the assemblies that declare
            // GetResultQueryHandler and GetCalendarConfigQueryHandler. The anchor types only
            // choose assemblies, so a query handler placed in any other assembly is not part of
            // what this call receives.
            serviceCollection.RegisterCollection(typeof(IQueryHandler<,>), typeof(GetResultQueryHandler).Assembly,
                typeof(GetCalendarConfigQueryHandler).Assembly);
            // Only the assembly that declares PdfFromHtmlCreateHandler is passed for
            // IEventHandler<,>, so it is the sole assembly this call is given for event handlers.
            serviceCollection.RegisterCollection(typeof(IEventHandler<,>), typeof(PdfFromHtmlCreateHandler).Assembly);
            // Each typeof(...).Assembly evaluates to the assembly that declares the named type, so
            // this list is a set of anchors rather than handler registrations. An anchor need not
            // be a command handler itself, as DocumentSignatureCompletedEventHandler shows, and
            // several anchors may name the same assembly. Because only assemblies reach
            // RegisterCollection, a handler in an assembly with no anchor here is not reached by
            // this call.
            serviceCollection.RegisterCollection(typeof(ICommandHandler<,>), typeof(ActivationEmailCommandHandler).Assembly,
                typeof(SaveFeatureRoleMapCommandHandler).Assembly,
                    typeof(SkipWorkFlowCommandHandler).Assembly,
                typeof(UpdateUserCommandHandler).Assembly,
                typeof(CreateUserCommandHandler).Assembly,
                typeof(DeleteContactsCommandHandler).Assembly,
                typeof(AddLabelToLeadsCommandHandler).Assembly,
                typeof(UndoDeleteContactsCommandHandler).Assembly,
                typeof(CreateContactForTorveraCommandHandler).Assembly,
                typeof(SetSignatoriesCommandHandler).Assembly,
                typeof(UserOrgAvailablityCommandHandler).Assembly,
                 typeof(ArcFeatureCommandHandler).Assembly,
                typeof(SizePasswordCommandHandler).Assembly,
                typeof(SizeUserRoleCommandHandler).Assembly,
                typeof(CheckDuplicateLeadCommandHandler).Assembly,
                typeof(AddContactCommandHandler).Assembly,
                typeof(AddTorveraContactCommandHandler).Assembly,
                typeof(AddHouseOfTorveraContactCommandHandler).Assembly,
                typeof(AddFactoryStoreTorveraContactCommandHandler).Assembly,
                typeof(PerformAggregatedEsignatureCommandHandler).Assembly,
                typeof(AddArcBackupCommandHandler).Assembly,
                typeof(AddTorveraTabletConnectionCommandHandler).Assembly,
                typeof(GetUsersBySearchKeyCommandHandler).Assembly,
                typeof(GenerateUserRoleMapCommandHandler).Assembly,
                typeof(DocumentSignatureCompletedEventHandler).Assembly,
                typeof(ActivationEmailCommandHandler).Assembly,
                typeof(SignUpConfirmationCommandHandler).Assembly,
                typeof(CampaignLocationUpdateCommandHandler).Assembly,
                typeof(CampaignDomainUpdateCommandHandler).Assembly,
                typeof(CampaignUpdateCommandHandler).Assembly,
                typeof(LeadUpdateHandler).Assembly,
                typeof(EmailReceivingCommandHandler).Assembly,
                typeof(ActivityConsentUpdateCommandHandler).Assembly,
                typeof(CampaignAnalyticsCommandHandler).Assembly
                );
            // The default container rejects a scoped dependency of a singleton when scope
            // validation is on. Everything these singletons depend on must therefore be resolvable
            // from the root provider.
            serviceCollection.AddSingleton<IEmailService, EmailService>();
            serviceCollection.AddSingleton<IMailServiceClient, MailServiceClient>();
            // Row-level security registration is delegated to the framework extension. Its
            // descriptors join this same collection, so the last-wins rule for a repeated service
            // type applies to them as well.
            serviceCollection.AddRowLevelSecurity();
            // A validator registered by its concrete type, like this one, can only be injected as
            // that class. It is not resolvable as IValidator<T>.
            serviceCollection.AddSingleton<PerformAggregatedEsignatureCommandValidator>();
            serviceCollection.AddSingleton<UnSetSignatoriesValidator>();
            serviceCollection.AddSingleton<UserOrgAvailablityValidator>();
            serviceCollection.AddSingleton<ActivationEmailValidator>();
            // This validator is exposed only through IValidator<ExternalSignupCommand>, the
            // reverse of the concrete registrations above. A constructor that asks for
            // ExternalSignupValidator itself would fail to resolve.
            serviceCollection.AddSingleton<IValidator<ExternalSignupCommand>, ExternalSignupValidator>();
            serviceCollection.AddSingleton<IExternalSignupService, ExternalSignupService>();
            serviceCollection.AddSingleton<IAdjustRepository, AdjustRepository>();
            // ArcBusinessRepository backs this interface and the three below. Each
            // AddSingleton<TService, TImplementation> creates its own instance. For example,
            // resolving IArcBusinessRepository and IExternalRepository returns two different
            // ArcBusinessRepository objects, and state held in one is not visible through the
            // other.
            serviceCollection.AddSingleton<IArcBusinessRepository, ArcBusinessRepository>();
            serviceCollection.AddSingleton<IESingatureRepository, ArcBusinessRepository>();
            serviceCollection.AddSingleton<IExternalIssueRepository, ArcBusinessRepository>();
            serviceCollection.AddSingleton<IExternalRepository, ArcBusinessRepository>();
            serviceCollection.AddSingleton<IFeatureRepository, FeatureRepository>();
            serviceCollection.AddSingleton<IFunctionsRepository, FunctionsRepository>();
            serviceCollection.AddSingleton<IMarketPlaceRepository, MarketPlaceRepository>();
            serviceCollection.AddSingleton<IRequestRepository, RequestRepository>();
            serviceCollection.AddSingleton<ITokenRepository, TokenRepository>();
            serviceCollection.AddSingleton<ITaskBoardRepository, TaskBoardRepository>();
            serviceCollection.AddSingleton<ITemplateRepositoy, TemplateRepositoy>();
            serviceCollection.AddSingleton<IUILMRepository, UILMRepository>();
            serviceCollection.AddSingleton<ICalendarRepository, CalendarRepository>();
            serviceCollection.AddSingleton<ICampaignRepository, CampaignRepository>();
            serviceCollection.AddSingleton<IUAMRepository, UAMRepository>();
            serviceCollection.AddSingleton<IUamServiceClient, UamServiceClient>();
            serviceCollection.AddSingleton<SkipWorkFlowDomainService>();
            // Concrete singletons such as this one are shared by every request and thread that
            // resolves them. Per-call data must be passed in as arguments rather than kept in
            // their fields.
            serviceCollection.AddSingleton<WorkflowInstence>();
            serviceCollection.AddSingleton<WorkflowInstanceActivityLog>();
            serviceCollection.AddSingleton<EmailTempleteStrategy>();
            serviceCollection.AddSingleton<SendEmailForEventICSService>();
            serviceCollection.AddSingleton<SendEmailForNotifyRemovedGuestFromActivityService>();
            serviceCollection.AddSingleton<INotifierService, NotifierService>();
            serviceCollection.AddSingleton<SignatoryCoordinatesValidator>();

            serviceCollection.UseLicensing();
            // AddHttpClient registers IHttpClientFactory, which the singletons in this list can
            // take to create HttpClient instances on demand.
            serviceCollection.AddHttpClient();
            // Like the other concrete validator registrations, ExecuteRestFunctionCommandValidator
            // is injected by its class name only.
            serviceCollection.AddSingleton<ExecuteRestFunctionCommandValidator>();
            serviceCollection.AddSingleton<EventPublisher>();
            serviceCollection.AddSingleton<NotificationHelper>();

            serviceCollection.AddSingleton<DeleteAndUndoDeleteContactsCommandValidator>();
            serviceCollection.AddSingleton<AddTorveraContactCommandValidator>();
            serviceCollection.AddSingleton<CreateContactForTorveraValidator>();
            serviceCollection
                .AddSingleton<AddHouseOfTorveraContactCommandValidator>();
            serviceCollection.AddSingleton<AddFactoryStoreTorveraContactCommandValidator>();
            serviceCollection.AddSingleton<TorveraProductValidator>();
            serviceCollection.AddSingleton<TorveraEventValidator>();
            serviceCollection.AddSingleton<AddTorveraTabletConnectionCommandValidator>();
            serviceCollection.AddSingleton<TorveraParticipantValidator>();
            serviceCollection.AddSingleton<AddContactCommandValidator>();
            serviceCollection.AddSingleton<FileValidator>();
            serviceCollection.AddSingleton<SignatoryWithCoordinatesValidator>();
            serviceCollection.AddSingleton<EntityShareCommandValidator>();
            serviceCollection.AddSingleton<GetUsersBySearchKeyCommandValidator>();
            serviceCollection.AddSingleton<GetShareDetailsCommandValidator>();
            serviceCollection.AddSingleton<CreateContactForTorveraService>();
            serviceCollection.AddSingleton<CreateHouseOfTorveraService>();
            serviceCollection.AddSingleton<CreateFactoryOfficeTorveraService>();
            serviceCollection.AddSingleton<IEcapSyatemIntegrationServiceClient, EcapSyatemIntegrationServiceClient>();

            serviceCollection.AddSingleton<CheckDuplicateLeadCommandValidator>();
            serviceCollection.AddSingleton<CheckDuplicateLeadService>();

            serviceCollection.AddSingleton<ShareEntityService>();
            serviceCollection.AddSingleton<StorageHelper>();
            serviceCollection.AddSingleton<LeadHelperService>();
            serviceCollection.AddSingleton<IntegrationService>();

            serviceCollection.AddSingleton<CreateUILMConfigCommandValidator>();
            serviceCollection.AddSingleton<WebhookConfigCommandValidator>();
            serviceCollection.AddSingleton<UpdateUILMConfigValidator>();
            serviceCollection.AddSingleton<ExternalUILMValidator>();
            serviceCollection.AddSingleton<UpdateTaskListValidator>();
            serviceCollection.AddSingleton<SendEamilToMembersValidator>();
            serviceCollection.AddSingleton<SendEamilToMembersService>();
            serviceCollection.AddSingleton<EmailHelperService>();
            // This is another interface-only validator, so consumers must ask for
            // IValidator<UpdateLanguageForOrganizationCommand>.
            serviceCollection.AddSingleton<IValidator<UpdateLanguageForOrganizationCommand>, UpdateLanguageForOrganizationValidator>();
            serviceCollection.AddSingleton<CheckDiscountsCommandValidator>();
            serviceCollection.AddSingleton<AvailDiscountCommandValidator>();
            serviceCollection.AddSingleton<SendDiscountEmailCommandValidator>();
            serviceCollection.AddSingleton<TurningOnFeaturesService>();
            serviceCollection.AddSingleton<MarketplaceInvoiceGeneratorService>();
            serviceCollection.AddSingleton<MarketplaceMakePaymentValidator>();
            serviceCollection.AddSingleton<MarketplaceValidatePaymentValidator>();
            serviceCollection.AddSingleton<MarketplaceAutoRenewalValidator>();
            serviceCollection.AddSingleton<RequestMarketplacePackageValidator>();
            serviceCollection.AddSingleton<GetMarketplacePackageDetailsValidator>();
            // For a repeated service type the default container returns the last descriptor on
            // single resolution. If an earlier extension call such as UseLicensing also adds
            // ILicensingServiceClient, this ArcLicensingServiceClient mapping is the one returned.
            serviceCollection.AddSingleton<ILicensingServiceClient, ArcLicensingServiceClient>();
            serviceCollection.AddSingleton<IValidator<InsertPackageDetailsCommand>, InsertPackageDetailsValidator>();
            serviceCollection.AddDiscountProviders();

            serviceCollection.AddSingleton<SaveCalendarConfigValidator>();
            serviceCollection.AddSingleton<OnboardingSubscriptionValidator>();
            serviceCollection.AddSingleton<OnboardingSubscriptionService>();
            serviceCollection.AddSingleton<UpdateUserRoleValidator>();
            serviceCollection.AddSingleton<DeactivateUserValidator>();
            serviceCollection.AddSingleton<SamlCommandValidator>();
            // This domain service is bound by interface, so its implementation can be swapped by
            // changing only this line, without touching consumers.
            serviceCollection.AddSingleton<IDraravanDomainService, DraravanDomainService>();
            serviceCollection.AddSingleton<IIdentityHelperService, IdentityHelperService>();

            serviceCollection.AddSingleton<INotificationRepository, NotificationRepository>();
            serviceCollection.AddSingleton<HttpHelperService>();
            // The 300-second value equals five minutes.
            serviceCollection.AddHttpService(300, 5, 2); //timeOutInSeconds, sleepDurationProviderMinInSeconds, sleepDurationProviderMaxInSeconds
            serviceCollection.AddTwoFactorAuthenticationService();
            serviceCollection.AddSingleton<SaveMarketplaceConfigValidator>();
            serviceCollection.AddSingleton<DeleteMarketplaceConfigValidator>();
            serviceCollection.AddSingleton<SaveMarketplacePackageDetailValidator>();
            serviceCollection.AddSingleton<MarketplacePackageFeatureDetailValidator>();
            serviceCollection.AddSingleton<MarketplacePackageConsumptionDetailValidator>();
            serviceCollection.AddSingleton<MarketplaceMakePaymentPackageValidator>();
            serviceCollection.AddSingleton<DeleteMarketplacePackageDetailValidator>();
            serviceCollection.AddSingleton<SamlCommandValidator>();

            
            serviceCollection.AddSingleton<CampaignUpdateDomainService>();
            serviceCollection.AddSingleton<LeadUpdateDomainService>();
            serviceCollection.AddSingleton<EmailReceivingDomainService>();

            // CommandHandler is registered as a concrete type, apart from the generic
            // ICommandHandler<,> collection above. Code that needs it asks for this class
            // directly.
            serviceCollection.AddSingleton<CommandHandler>();
            // The context provider and accessor are singletons too, so one instance of each serves
            // the whole process rather than one per request.
            serviceCollection.AddSingleton<ImpersonationContextProvider>();
            serviceCollection.AddSingleton<LocalContextAccesor>();

            serviceCollection.AddSingleton<IUrlShortenerClient, UrlShortenerClient>();
            // Both factories are resolved through their interfaces and are created once for the
            // provider's lifetime.
            serviceCollection.AddSingleton<IJobHandlerFactory, JobHandlerFactory>();
            serviceCollection.AddSingleton<IIntegrationHandlerFactory, IntegrationHandlerFactory>();
            serviceCollection.AddSingleton<IClientSecretGenerator, ClientSecretGenerator>();
            serviceCollection.AddSingleton<IVerifyUserAccountService, VerifyUserAccountService>();
            serviceCollection.AddSingleton<ArcIntegrationEventValidator>();

            // The campaign validators from here down are concrete registrations and are injected
            // by class name, not as IValidator<T>.
            serviceCollection.AddSingleton<MakeCampaignValidator>();
            serviceCollection.AddSingleton<SendABTestCampaignValidator>();
            serviceCollection.AddSingleton<SendScheduledABTestCampaignValidator>();
            serviceCollection.AddSingleton<SendWinningABTestCampaignValidator>();
            serviceCollection.AddSingleton<GetCampaignCustomEventsCountValidator>();
            serviceCollection.AddSingleton<GetCampaignSurveyValidator>();
            serviceCollection.AddSingleton<SaveCampaignSurveySubmissionValidator>();
            serviceCollection.AddSingleton<CheckCampaignSurveySubmissionValidator>();
            serviceCollection.AddSingleton<GetCampaignSurveySubmissionInfoValidator>();
            serviceCollection.AddSingleton<GetCampaignSurveySubmissionsOverTheTimeValidator>();

            // The user-account command validators use the IValidator<T> form, matching
            // ExternalSignupCommand, so they resolve only through that interface.
            serviceCollection.AddSingleton<IValidator<DeleteAccountCommand>, DeleteAccountCommandValidator>();
            serviceCollection.AddSingleton<IValidator<CreateUserCommand>, CreateUserCommandValidator>();
            serviceCollection.AddSingleton<IValidator<UpdateUserCommand>, UpdateUserCommandValidator>();
            // IValidationHelper is bound to ValidationHelper as a shared singleton alongside the
            // validators it is registered with.
            serviceCollection.AddSingleton<IValidationHelper, ValidationHelper>();

            serviceCollection.AddSingleton<UpdateCampaignSurveyOptionResponsesCountValidator>();
            serviceCollection.AddSingleton<CampaignService>();

            // The global:: prefix is required. Inside this namespace, a bare Services would bind
            // to the enclosing Dalsalix.Blocks.Business.Signature.Services namespace instead of
            // the top-level Services namespace.
            serviceCollection.AddSingleton<global::Services.Validators.ImportUserDataValidator>(); //needed for the 'plugin'->Import Users
            serviceCollection.AddSingleton<global::Services.Validators.ImportUsersFileValidator>(); //needed for the 'plugin'->Import Users
            // Unlike the two lines above, these names need no global:: prefix and resolve through
            // the usual namespace lookup. Both are registered by concrete type.
            serviceCollection.AddSingleton<GetColumnsWithMappedPropertiesValidator>();
            // The position of a registration does not change how a distinct service type is
            // resolved, so a new service can go anywhere in this list. The exception is a repeat
            // of a service type that is already registered, where the later line decides what a
            // single resolution returns.
            serviceCollection.AddSingleton<SaveCampaignTemplatePlaceholdersValidator>();
        }
    }
}
