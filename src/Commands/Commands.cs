/*
 * Request and response shapes for many unrelated operations: campaign filtering, feature-role
 * mapping, workflow skipping, contact undo-delete, organization language, email templates,
 * external signup, single sign-on, user role updates and UILM configuration. Every type here holds
 * only data except SsoLoginResponse, whose Success is computed from ErrorMessage. Several types
 * reuse another by inheritance, so a property added to DeleteContactsCommand, ArcUILMConfig or
 * CreateUILMConfigResponse also appears in the type derived from it.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using MongoDB.Bson.Serialization.Attributes;
using DalsalixBlocks.Entities.Series.Two.BaseEntity;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.TwoFactorAuthentication.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.DTO;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Folder;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Token;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Entities.Integration;
using static Dalsalix.Blocks.Business.Signature.Services.Utilities.Constants;
using static Dalsalix.Blocks.Business.Signature.Services.Utilities.UAMConstants;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    /// <summary>
    /// TotalCount is set independently of Data, so it need not equal the number of items in Data.
    /// </summary>
    public class RunCampaignFilterCommandResponse
    {
        public long TotalCount { get; set; }
        public IEnumerable<ArcLeadAndTimeLineProjected> Data { get; set; }

    }

    /// <summary>
    /// BsonIgnoreExtraElements lets the MongoDB driver read a stored document that has fields not
    /// declared here without throwing, so this projection can read a subset of a larger record.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ArcLeadAndTimeLineProjected
    {
        /// <summary>
        /// BsonId maps ItemId to the document's _id field.
        /// </summary>
        [BsonId]
        public string? ItemId { get; set; }
        public string? ProposedUserId { get; set; }
        public string? DisplayName { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public BaseImage? ProfileImage { get; set; }
        public bool IsCampaignSubscribed { get; set; }
        public string? Email { get; set; }
        /// <summary>
        /// The null! initializer leaves the value null; it only silences the compiler's nullable
        /// warning. OrganizationId below does the same.
        /// </summary>
        public string? Phone { get; set; } = null!;
        public List<EmailDetail>? Emails { get; set; }
        public List<PhoneDetail>? PhoneNumbers { get; set; }
        public string? OrganizationId { get; set; } = null!;
        public string? MaritalStatus { get; set; }
        public string? Sex { get; set; }
        public List<BaseAddress>? Addresses { get; set; }
        public List<BaseNationality>? Nationality { get; set; }
        public List<string>? MetaTags { get; set; }
        public List<string>? Tags { get; set; }
    }

    public class SaveFeatureRoleMapCommand
    {
        public string? RoleName { get; set; }

        /// <summary>
        /// Two separate id lists for RoleName, one to add and one to remove; either may be null.
        /// </summary>
        public IEnumerable<string>? NewFeatureIds { get; set; }
        public IEnumerable<string>? FeatureIdsToBeRemoved { get; set; }
    }

    public class SkipWorkFlowCommand
    {
        public string? WorkFlowInstanceId { get; set; }
        public string? WorkFlowId { get; set; }
    }
    /// <summary>
    /// Adds nothing to SkipWorkFlowCommand, so the response has the same two workflow ids as the
    /// request.
    /// </summary>
    public class SkipWorkFlowResponse : SkipWorkFlowCommand
    {

    }

    /// <summary>
    /// Adds nothing to DeleteContactsCommand; it has exactly the fields of the delete command.
    /// </summary>
    public class UndoDeleteContactsCommand : DeleteContactsCommand
    {
    }

    public class UpdateLanguageForOrganizationCommand
    {
        public string ItemId { get; set; }
        public string Language { get; set; }
    }

    public class GetEmailTemplateByIdCommand
    {
        public string ItemId { get; set; }
    }
    public class GetEmailTemplateByIdResponse
    {
        public string ItemId { get; set; }
        public string? Name { get; set; }
        public string? ImageId { get; set; }
        public string? TemplateSubject { get; set; }
        public string? TemplateBody { get; set; }
        public string ImageUrl { get; set; }
    }

    public class GetEmailTempletCommand
    {
        public string? Name { get; set; }
        public string? OrganizationId { get; set; }
        public string? Language { get; set; }
    }
    /// <summary>
    /// Same fields as GetEmailTemplateByIdResponse plus JsonContent.
    /// </summary>
    public class GetEmailTempletResponse
    {
        public string ItemId { get; set; }
        public string? Name { get; set; }
        public string? ImageId { get; set; }
        public string? TemplateSubject { get; set; }
        public string? TemplateBody { get; set; }
        public string ImageUrl { get; set; }
        public string? JsonContent { get; set; }
    }

    /// <summary>
    /// Carries the template fields without ItemId and adds OrganizationId and Language, the
    /// selectors GetEmailTempletCommand carries alongside Name; the resulting id comes back in
    /// SetEmailTempletResponse.
    /// </summary>
    public class SetEmailTempletCommand
    {
        public string? Name { get; set; }
        public string? OrganizationId { get; set; }
        public string? ImageId { get; set; }
        public string? TemplateSubject { get; set; }
        public string? TemplateBody { get; set; }
        public string ImageUrl { get; set; }
        public string? JsonContent { get; set; }
        public string? Language { get; set; }
    }
    public class SetEmailTempletResponse
    {
        public string ItemId { get; set; }
    }

    public class ExternalSignupCommand
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string OrganizationName { get; set; }
        public string UserEmail { get; set; }
        public string PhoneNumber { get; set; }
        public string Period { get; set; }
        public ExternalSignupRegion Region { get; set; }
        public List<ExternalPackageDetail> PackageDetails { get; set; }
        public string Source { get; set; }
    }

    public class GetIgb2bSpecificCommand
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
    }

    public class GetIgb2bSpecificResponse
    {
        public string OrganizationId { get; set; }
    }

    /// <summary>
    /// Carries the live ASP.NET Core HttpRequest instead of parsed fields, so the command is tied
    /// to the request in progress and is not meant for storing or serializing.
    /// </summary>
    public class SsoLoginCommand
    {
        public HttpRequest Request { get; set; }
        public string ConfigId { get; set; }
    }

    public class SsoLoginResponse
    {
        /// <summary>
        /// Success is computed, not stored: it is true when ErrorMessage is null, empty or
        /// whitespace, so any non-blank message marks failure. Example: ErrorMessage = " " still
        /// gives Success true.
        /// </summary>
        public bool Success => string.IsNullOrWhiteSpace(ErrorMessage);
        public string ErrorMessage { get; set; }
        public bool IsReturnAsResponse { get; set; }
        public string RedirectUrl { get; set; }
    }

    public class AccessTokenType
    {
        public string AccessToken { get; set; }

    }
    public class UpdateUserRoleCommand
    {
        public string UserId { get; set; }
        public bool IsAdmin { get; set; }
    }

    /// <summary>
    /// Inherits every member of ArcUILMConfig, so the create command has the same fields as a
    /// stored config.
    /// </summary>
    public class CreateUILMConfigCommand : ArcUILMConfig
    {
    }

    public class DeleteUILMConfigCommand
    {
        public string ItemId { get; set; }
    }

    /// <summary>
    /// Adds nothing to CreateUILMConfigResponse, so create, update and delete return the same
    /// shape.
    /// </summary>
    public class DeleteUILMConfigResponse : CreateUILMConfigResponse
    {
    }

    public class ExternalUILMCommand
    {
        public VERB Verb { get; set; }
        /// <summary>
        /// Payload is a raw string rather than a typed body.
        /// </summary>
        public string Payload { get; set; }
        public string Path { get; set; }
        public string ConfigId { get; set; }
    }

    public class GetUILMConfigsCommand
    {
        public UILMFilter Filter { get; set; }
        public string Sort { get; set; }
    }

    public class UILMFilter
    {
        public string Name { get; set; }
        public string SiteName { get; set; }
    }

    public class GetUILMConfigsResponse
    {
        public int TotalCount { get; set; }
        /// <summary>
        /// ArcUILMConfigs starts as an empty list, so it can be enumerated without a null check;
        /// TotalCount here is an int, where other responses use long.
        /// </summary>
        public List<ArcUILMConfig> ArcUILMConfigs { get; set; } = new List<ArcUILMConfig>();
    }

    public class GetUILMConfigCommand
    {
        public string ItemId { get; set; }
    }

    public class GetUILMConfigResponse
    {
        public ArcUILMConfig ArcUILMConfig { get; set; }
    }

    /// <summary>
    /// Declares its fields itself instead of inheriting ArcUILMConfig as the create command does,
    /// so a field added to ArcUILMConfig is not carried by an update until it is added here too.
    /// </summary>
    public class UpdateUILMConfigCommand
    {
        public string ItemId { get; set; }
        public string TokenUrl { get; set; }
        public string SiteName { get; set; }
        public string Name { get; set; }
        public string LogoId { get; set; }
        public string LogoUrl { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public WebhookConfig Webhook { get; set; }

        public string OrganizationId { get; set; }
    }
    public class UpdateUILMConfigResponse : CreateUILMConfigResponse
    {

    }
}
