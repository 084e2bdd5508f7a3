/*
 * Shared names for message queues, exchanges, collections and events, plus lists of notification
 * keys and two helpers that turn plan names into role and feature lists. GetIgb2bUserRoles and
 * GetIgb2bFeatures recognize the same three plan names, each adding one entry per match, so a plan
 * accepted by one is accepted by the other.
 */
using System.Collections.Immutable;

namespace Dalsalix.Blocks.Business.Signature.Services.Contacts;

public class Constants
{
    public const string Authorization_Header_Key           = "Authorization";
    public const string Ecap_Integration_Worker_Queue      = "ECAP-INTEGRATION-WORKER-QUEUE";
    public const string Ecap_Integration_Retry_Exchange    = "ECAP-INTEGRATION-RETRY-EXCHANGE";
    public const string Integration_Service_Email_Recipients_Collection_Name  = "IntegrationServiceEmailRecipients";
    public const string Failed_Message_Log_Collection_Name = "FailedMessageLogs";
    public const string Mail_Server_Configurations_Collection = "MailServerConfigurations";

    public const string EcapEsignatureServiceQueueName = "EcapEsignatureServiceQueue";
    public const string EcapEsignatureServiceStsV1QueueName = "EcapEsignatureServiceQueue.sts.v1";
    public const string Signature_Business_Queue_Name     = "SignatureBusinessQueue";
    public const string Delete_User_Info_Event_Name        = "delete-arc-user-info";
    public const string Marked_For_Scheduled_Deletion      = "marked_scheduled_deletion";
    public const string Notifiction_Exchange = "Dalsalix.AppSuite.Notifier.Events:NotificationEvent";

    public const string Signature_Business_Notifiction_Queue = "Signature.Business.Notification";
    public const string Arc_Signature_Completed_Exchange_Name = "SignatorySignatureCompleted";
    public const string Pdf_From_Html_Exchange_Name = "PdfsFromHtmlCreatedEventExchange";

    public const string Organization_Service_Queue = "Arc.Organization.Listener";

    public const string Signature_Business_Marketplace_Queue_Name = "Signature.Business.Marketplace";

    public const string Arc_Transactional_Campaign_Service_Queue_Name = "Arc.Campaign.Transactional.Listener";

    public const string ArcSchedulerQueue = "ArcSchedulerQueue";

    public const string UAMQueue = "Ecap.Uam.Listener";

    public const string QueNamePostAnalytics = "Signature.Business.Campaign.Post.Analytics";
    /// <summary>
    /// The field reference is fixed, but this and the other List fields can still be changed at run
    /// time, and any change is shared across the process.
    /// </summary>
    public static readonly List<string> Ignored_Notification_Keys = new()
  {
    "NewUnreadNotification", "DocumentAddedEvent", "DocumentUpdatedEvent", "PdfsFromHtmlCreatedEvent", "GenerateCompiledFile", "activitymeetingadditionsuccess"
  };

  public static readonly List<string> Allowed_EsigNotification_Messages = new()
  {
    "SIGNATURE_DONE", "SIGNATORY_INVITE_SUCCESS", "DOCUMENT_ROLLED_OUT", "STAMP_FAILED"
  };

  public static readonly List<string> Organization_AdminSpecific_Notification_Keys = new()
  {
    "ChangingMarketplaceAutoRenewalEvent", "RequestingMarketplacePlanEvent", "ApprovalRequestCountNotification"
  };

  /// <summary>
  /// Holds the fragment "campaignId-" rather than whole keys as in the lists above.
  /// </summary>
  public static readonly List<string> Ignored_Notification_Partial_Keys =
    new()
    {
      "campaignId-"
    };

  public static readonly List<string> Allowed_Tenants_Event =
    new()
    {
      "874A6A2B-F0F5-43EB-A458-47C2C1A21231"
    };

  /// <summary>
  /// Unlike the List fields above, this list is immutable, so its two sources cannot change at run
  /// time.
  /// </summary>
  public static readonly ImmutableList<string> Free_App_Sources = ImmutableList.Create(new[] {"free_app", "wordpress"});
  public const string AccountVerificationTemplateName = "AccountVerificationTemplate";

  /// <summary>
  /// Builds an organization's role list: three fixed roles and nine suffixed with orgId, then one
  /// extra role per recognized plan. Example: orgId "42" with plans [" Advanced (eIDAS) ", "Basic"]
  /// yields the twelve base roles plus esigadvance_42, since trimming makes the first match and
  /// "Basic" matches no case. planNames must not be null, because the loop enumerates it; a null
  /// entry is skipped.
  /// </summary>
  public static List<string> GetIgb2bUserRoles(string orgId, List<string> planNames)
  {
    var roles = new List<string> {"appuser","anonymous","companyuser", $"user_{orgId}", $"company_{orgId}", $"esig_{orgId}", $"docmenu_{orgId}", $"esigsimple_{orgId}", $"contactmenu_{orgId}", $"lead_{orgId}", $"dms_{orgId}", $"organ_{orgId}"};
    foreach (var name in planNames)
    {
      // Matching is exact and case-sensitive after trimming, and a plan listed twice adds its role
      // twice.
      switch (name?.Trim())
      {
        case "Advanced (eIDAS)":
          roles.Add($"esigadvance_{orgId}");
          break;
        case "Advanced (ZertES)":
          roles.Add($"esigadvancedswisscom_{orgId}");
          break;
        case "Qualified (ZertES)":
          roles.Add($"esigqualifiedswisscom_{orgId}");
          break;
      }
    }

    return roles;
  }

  /// <summary>
  /// Always starts with arc-esignature-simple, then adds one feature per plan, matched in the same
  /// trimmed, case-sensitive way as the roles. Example: ["Qualified (ZertES)"] gives
  /// arc-esignature-simple and arc-esignature-qualifiedswisscom; an empty list gives only the
  /// simple feature.
  /// </summary>
  public static List<string> GetIgb2bFeatures(List<string> planNames)
  {
    var features = new List<string> { "arc-esignature-simple" };
    foreach (var name in planNames)
    {
      switch (name?.Trim())
      {
        case "Advanced (eIDAS)":
          features.Add("arc-esignature-advance");
          break;
        case "Advanced (ZertES)":
          features.Add("arc-esignature-advancedswisscom");
          break;
        case "Qualified (ZertES)":
          features.Add("arc-esignature-qualifiedswisscom");
          break;
      }
    }

    return features;
  }
}
