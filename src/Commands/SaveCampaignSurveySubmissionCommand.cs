/*
 * Data shapes for recording a survey submission: the save command carries the JSON answers and the
 * source URL, and its response succeeds when Error is null, empty or whitespace. The other classes
 * carry the ids linking a submission to campaign, form and lead, an event record whose time is
 * held as text, and the campaign and survey details for a lead timeline description.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class SaveCampaignSurveySubmissionCommand {
  public string? JsonResponseData { get; set; }
  public string? FromUrl { get; set; }
}

public class SaveCampaignSurveySubmissionResponse {
  public bool Success => string.IsNullOrWhiteSpace(Error);
  public string? Error { get; set; }
}

public class CampaignSurveySubmissionCommand {
  public string? CampaignId { get; set; }
  public string? CampaignSurveyFormId { get; set; }
  public string? LeadId { get; set; }
}

public class AddEventCommand {
  public string? Email { get; set; }
  public string? EventName { get; set; }
  public string? EventSource { get; set; }
  public string? EventUrl { get; set; }
  public string? EventDescription { get; set; }
  public string? EventTime { get; set; }

}
public class CampaignSurveySubmissionLeadTimelineDescriptionCommand {
  public string? CampaignId { get; set; }
  public string? CampaignName { get; set; }
  public string? CampaignType { get; set; }
  public string? CampaignActionType { get; set; }
  public DateTime DatePublished { get; set; }
  public DateTime StartDate { get; set; }
  public DateTime EndDate { get; set; }
  public string? CampaignSurveyFormId { get; set; }
  public string? CampaignSurveyName { get; set; }
}
