/*
 * Updates a campaign survey form's per-option answer tallies from one submitted response.
 * HandleAsync validates the command and loads the response by ItemId, then loads the form by the
 * response's CampaignSurveyFormId; it stops with an Error message if either is missing. It then
 * merges the response's answers into the form's OptionResponses and saves the form.
 * GetOptionResponses checks the form's JSON definition to decide which answers count, and the two
 * private helpers either increment existing tallies or create new ones.
 */
#region Using Directives
using System.Linq;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using Microsoft.Extensions.Logging;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

#endregion

namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{    
    public class UpdateCampaignSurveyOptionResponsesCountCommandHandler : ICommandHandler<UpdateCampaignSurveyOptionResponsesCountCommand, UpdateCampaignSurveyOptionResponsesCountResponse>
    {
        private readonly ILogger<UpdateCampaignSurveyOptionResponsesCountCommandHandler> _logger;
        private readonly ICampaignRepository _campaignRepository;
        private readonly UpdateCampaignSurveyOptionResponsesCountValidator _validator;

        public UpdateCampaignSurveyOptionResponsesCountCommandHandler(ILogger<UpdateCampaignSurveyOptionResponsesCountCommandHandler> logger, ICampaignRepository campaignRepository,UpdateCampaignSurveyOptionResponsesCountValidator validator)
        {
            _logger = logger;
            _campaignRepository = campaignRepository;
            _validator = validator;
        }

        public UpdateCampaignSurveyOptionResponsesCountResponse Handle(UpdateCampaignSurveyOptionResponsesCountCommand command)
        {
            throw new NotImplementedException();
        }

        public async Task<UpdateCampaignSurveyOptionResponsesCountResponse> HandleAsync(UpdateCampaignSurveyOptionResponsesCountCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}", MethodBase.GetCurrentMethod()!.DeclaringType!.FullName, MethodBase.GetCurrentMethod()!.Name, DateTime.Now, JsonConvert.SerializeObject(command));

            var validationResult = _validator.Validate(command);
            // Validation failures are joined with "; " into the single Error string, and nothing
            // is loaded or saved.
            if (!validationResult.IsValid) return new UpdateCampaignSurveyOptionResponsesCountResponse { Error = string.Join("; ", validationResult.Errors) };
            _logger.LogInformation("Validated - {validationResult}", JsonConvert.SerializeObject(validationResult));

            //get campaign survey form response
            var campaignSurveyFormResponse = await _campaignRepository.GetCampaignSurveyFormResponseById(command.ItemId);
            // A missing response or form ends the command with an Error and no write.
            if (campaignSurveyFormResponse == null) return new UpdateCampaignSurveyOptionResponsesCountResponse { Error = "Response is not found." };

            //get campaign survey form
            var campaignSurveyForm = await _campaignRepository.GetCampaignSurveyForm(campaignSurveyFormResponse.CampaignSurveyFormId);
            if (campaignSurveyForm == null) return new UpdateCampaignSurveyOptionResponsesCountResponse { Error = "Campaign Survey Form is not found." };

            var optionResponsesList = GetOptionResponses(campaignSurveyForm, campaignSurveyFormResponse);

            // The merged list replaces the form's OptionResponses before the repository write, so
            // the saved form carries the old tallies plus this response.
            campaignSurveyForm.OptionResponses = optionResponsesList;

            await _campaignRepository.UpdateCampaignSurveyFormOptionResponses(campaignSurveyForm);

            return new UpdateCampaignSurveyOptionResponsesCountResponse();
        }

        /// <summary>
        /// Works on a new list holding the form's existing OptionResponses objects, so
        /// UpdateOptionResponse changes those objects in place; a null OptionResponses starts an
        /// empty list. Example: form tallies {q1: yes=2} and response {"q1":"yes","q2":["a","b"]},
        /// with q1 a radiogroup and q2 a checkbox, give q1 yes=3 and a new q2 entry with a=1 and
        /// b=1.
        /// </summary>
        public static List<OptionResponses> GetOptionResponses(CampaignSurveyForm campaignSurveyForm, CampaignSurveyFormResponse campaignSurveyFormResponse)
        {
            var optionResponsesList = new List<OptionResponses>();
            if (campaignSurveyForm.OptionResponses != null)
            {
                optionResponsesList = new List<OptionResponses>(campaignSurveyForm.OptionResponses);
            }
            // JsonResponseData must deserialize to a JSON object. Newtonsoft yields strings as
            // string, integers as long, decimals as double and arrays as JArray, which are the
            // shapes the helpers below test for.
            foreach (var campaignSurveyFormJsonResponse in JsonConvert.DeserializeObject<Dictionary<string, object>>(campaignSurveyFormResponse.JsonResponseData))
            {
                // Matching on Name is exact and case-sensitive, and the first entry with that name
                // is the one updated.
                var optionResponse = optionResponsesList.FirstOrDefault(x => x.Name == campaignSurveyFormJsonResponse.Key);
                List<string >allowedTypes=new List<string>{"radiogroup","rating","checkbox","dropdown","imagepicker"};
                // An answer counts only if the form definition has a "name" property equal to the
                // answer key, and the object holding that property has a "type" in the allowed
                // list. Answers to other question types, and keys absent from the form, are
                // skipped. The form JSON is parsed again for every answer key.
                if (JObject.Parse(campaignSurveyForm.JsonFormData).Descendants()
                    .Any(t => t.Type == JTokenType.Property && ((JProperty)t).Name == "name" && ((JProperty)t).Value.ToString() == campaignSurveyFormJsonResponse.Key && allowedTypes.Contains( ((JProperty)t).Parent?["type"]?.ToString())))
                {
                    if (optionResponse != null)
                    {
                        // Select swaps the matching entry for UpdateOptionResponse's result, which
                        // is the same object after its counts are bumped.
                        optionResponsesList = optionResponsesList.Select(x =>
                        {
                            if (x.Name == campaignSurveyFormJsonResponse.Key)
                            {

                                x = UpdateOptionResponse(optionResponse, campaignSurveyFormJsonResponse);
                            }

                            return x;
                        }).ToList();
                    }
                    else
                    {
                        // A question with no prior entry gets a new one whose counts come only
                        // from this response.
                        var optionResponsesCount = UpdateOptionResponseCount(campaignSurveyFormJsonResponse);
                        optionResponsesList.Add(new OptionResponses
                        {
                            Name = campaignSurveyFormJsonResponse.Key,
                            OptionResponsesCount = optionResponsesCount
                        });
                    }
                }
            }

            return optionResponsesList;
        }

        /// <summary>
        /// Scalar answers are compared by their ToString form, so a numeric answer 5 tallies under
        /// "5". An array answer, as from a checkbox, bumps or adds one count per element. Other
        /// types, such as booleans or nested objects, change nothing, and Value must not be null
        /// because GetType is called on it.
        /// </summary>
        private static OptionResponses UpdateOptionResponse(OptionResponses optionResponse, KeyValuePair<string, object> campaignSurveyFormJsonResponse)
        {
            if (campaignSurveyFormJsonResponse.Value is string || IsNumericType(campaignSurveyFormJsonResponse.Value.GetType()))
            {
                var optionResponseCount = optionResponse.OptionResponsesCount.FirstOrDefault(x => x.Value == campaignSurveyFormJsonResponse.Value.ToString());
                if (optionResponseCount != null)
                {
                    optionResponseCount.Count = optionResponseCount.Count + 1;
                }
                else
                {
                    optionResponse.OptionResponsesCount.Add(new()
                    {
                        Value = campaignSurveyFormJsonResponse.Value.ToString(),
                        Count = 1
                    });
                }
            }
            else if (campaignSurveyFormJsonResponse.Value.GetType() == typeof(JArray))
            {
                foreach (var option in (JArray)campaignSurveyFormJsonResponse.Value)
                {
                    var optionResponseCount = optionResponse.OptionResponsesCount.FirstOrDefault(x => x.Value == option.ToString());
                    if (optionResponseCount != null)
                    {
                        optionResponseCount.Count = optionResponseCount.Count + 1;
                    }
                    else
                    {
                        optionResponse.OptionResponsesCount.Add(new()
                        {
                            Value = option.ToString(),
                            Count = 1
                        });
                    }
                }
            }
            return optionResponse;
        }

        /// <summary>
        /// Builds first-time counts with the same type rules as UpdateOptionResponse. A string or
        /// numeric answer gives one entry with count 1, an array gives one entry per element, and
        /// any other type gives an empty list.
        /// </summary>
        private static List<OptionResponseCount> UpdateOptionResponseCount(KeyValuePair<string, object> campaignSurveyFormJsonResponse)
        {
            var optionResponseCount = new List<OptionResponseCount>();

            if (campaignSurveyFormJsonResponse.Value is string || IsNumericType(campaignSurveyFormJsonResponse.Value.GetType()))
            {
                optionResponseCount.Add(new OptionResponseCount
                {
                    Value = campaignSurveyFormJsonResponse.Value.ToString(),
                    Count = 1
                });
            }
            else if (campaignSurveyFormJsonResponse.Value.GetType() == typeof(JArray))
            {
                foreach (var option in (JArray)campaignSurveyFormJsonResponse.Value)
                {
                    optionResponseCount.Add(new OptionResponseCount
                    {
                        Value = option.ToString(),
                        Count = 1
                    });
                }
            }
            return optionResponseCount;
        }
        /// <summary>
        /// Recognizes the eleven built-in numeric CLR types by exact type equality, and returns
        /// false for null or any other type, including nullable wrappers and BigInteger.
        /// </summary>
        public static bool IsNumericType(Type type)
        {
            if (type == null)
            {
                return false;
            }

            return type == typeof(byte) ||
                   type == typeof(sbyte) ||
                   type == typeof(short) ||
                   type == typeof(ushort) ||
                   type == typeof(int) ||
                   type == typeof(uint) ||
                   type == typeof(long) ||
                   type == typeof(ulong) ||
                   type == typeof(float) ||
                   type == typeof(double) ||
                   type == typeof(decimal);
        }
    }
}
