/*
 * Builds one aggregated e-signature command from a request and places it on a service queue. The
 * document owner and each signatory are first registered through the injected SetSignatories
 * handler. The owner's returned PersonId becomes the document's owner, and each signatory's
 * PersonId goes into an AddSignatoryCommand. Every signatory's coordinates are flattened into one
 * list and tied to a generated signatory id. The document, signatory, coordinate and rollout parts
 * are then sent together as a single queue message. Success is reported only from the status of
 * the queue reply.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcEsignature;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class PerformAggregatedEsignatureCommandHandler : ICommandHandler<PerformAggregatedEsignatureCommand, PerformAggregatedEsignatureCommandResponse>
    {
        private readonly ICommandHandler<SetSignatoriesCommand, SetSignatoriesRespose> _setSignatoriesCommandHandler;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly ILogger<PerformAggregatedEsignatureCommandHandler> _logger;
        private readonly IServiceClient _serviceClient;
        private readonly AccessTokenProvider _accessTokenProvider;

        public PerformAggregatedEsignatureCommandHandler(
            ICommandHandler<SetSignatoriesCommand, SetSignatoriesRespose> setSignatoriesCommandHandler,
            ISecurityContextProvider securityContextProvider,
            IServiceClient serviceClient,
            ILogger<PerformAggregatedEsignatureCommandHandler> logger,
            AccessTokenProvider accessTokenProvider
            )
        {
            _setSignatoriesCommandHandler = setSignatoriesCommandHandler;
            _securityContextProvider = securityContextProvider;
            _logger = logger;
            _accessTokenProvider = accessTokenProvider;
            _serviceClient = serviceClient;

        }

        /// <summary>
        /// Synchronous entry point that blocks on HandleAsync and returns its result.
        /// </summary>
        public PerformAggregatedEsignatureCommandResponse Handle(PerformAggregatedEsignatureCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<PerformAggregatedEsignatureCommandResponse> HandleAsync(PerformAggregatedEsignatureCommand command)
        {
            // Logs the full serialized incoming command together with the declaring type and
            // method name.
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            
            var aggregatedESignatureCommand = new AggregatedESignatureCommand();
            // Lists the four sub-commands in the order document, signatories, coordinates,
            // rollout; each listed entry gets its matching property filled further down.
            aggregatedESignatureCommand.ExecutableCommands = new AggregatedESignatureExecutableCommand[]
            {
                AggregatedESignatureExecutableCommand.AddDocumentWithOwner,
                AggregatedESignatureExecutableCommand.AddSignatories,
                AggregatedESignatureExecutableCommand.SetSignatureCoordinates,
                AggregatedESignatureExecutableCommand.RolloutDocument,
            };

            #region Configure SetOnwerCommand
            var setSignatoryPayload = new SetSignatoriesCommand
                {
                    Email = command.DocumentOwner.Email,
                    FirstName = command.DocumentOwner.FirstName,
                    LastName = command.DocumentOwner.LastName,
                    Phone = command.DocumentOwner.Phone
                };

           // The owner is registered before any signatory, and its returned PersonId becomes
           // OwnerPersonId on the document command.
           var setOnwerResponse = await _setSignatoriesCommandHandler.HandleAsync(setSignatoryPayload);
            _logger.LogInformation($"++SetSignatoriesCommand executed for DocumentOwner - {Environment.NewLine}{JsonConvert.SerializeObject(setSignatoryPayload, Formatting.Indented)} - Time {DateTime.Now}.");

            aggregatedESignatureCommand.AddDocumentWithOwner = new AddDocumentWithOwnerCommand
            {
                DocumentId= command.DocumentId,
                Title=command.Title,
                SignatureClass=command.SignatureClass,
                FilesToBeSigned= command.FilesToBeSigned.Select(file => new DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcEsignature.FileToBeSigned
                {
                    Order = file.Order,
                    ItemId = file.ItemId,
                    Name = file.Name,
                    FileSize = file.FileSize,
                    FileType = default
                }),
                OwnerPersonId= setOnwerResponse.PersonId,
                SequentialSignatureEnabled= command.SequentialSignatureEnabled
            };

            _logger.LogInformation($"++AddDocumentWithOwnerCommand initialized- {Environment.NewLine}{JsonConvert.SerializeObject(aggregatedESignatureCommand.AddDocumentWithOwner, Formatting.Indented)} - Time {DateTime.Now}.");
            #endregion

            #region Configure AddSignatoryCommand and SetSignatureCoordinatesCommand
            var addSignatories = new List<AddSignatoryCommand>();
            var stampCoordinates = new List<StampCoordinate>();

            // Signatories are registered one at a time, awaiting each call before starting the
            // next.
            foreach (var signatory in command.SignatoryWithCoordinates)
            {
                 setSignatoryPayload = new SetSignatoriesCommand
                    {
                        Email = signatory.Email,
                        FirstName = signatory.FirstName,
                        LastName = signatory.LastName,
                        Phone = signatory.Phone
                    };

               var setSignatoryResponse = await _setSignatoriesCommandHandler.HandleAsync(setSignatoryPayload);
                _logger.LogInformation($"++SetSignatoriesCommand executed for Signatory - {Environment.NewLine}{JsonConvert.SerializeObject(setSignatoryPayload, Formatting.Indented)} - Time {DateTime.Now}.");

                // A signatory whose registration returns null is skipped entirely, so neither it
                // nor any of its coordinates reach the aggregated command.
                if (setSignatoryResponse != null)
                {
                    // A fresh GUID links each signatory to its stamps; for example, a signatory
                    // with two coordinates yields one AddSignatoryCommand and two StampCoordinates
                    // sharing that id.
                    var signatoryId = Guid.NewGuid().ToString();

                    addSignatories.Add(new AddSignatoryCommand()
                    {
                        DocumentId = command.DocumentId,
                        PersonId = setSignatoryResponse.PersonId,
                        SignatoryId = signatoryId,
                        EnterpriseRole = signatory.EnterpriseRole
                    });

                    foreach (var item in signatory.SignatoryCoordinates)
                    {
                        stampCoordinates.Add(new StampCoordinate
                        {
                            CoordinateId = item.CoordinateId,
                            FileId = item.FileId,
                            Height = item.Height,
                            Width = item.Width,
                            Order = signatory.Order,
                            PageNumber = item.PageNumber,
                            X = item.X,
                            Y = item.Y,
                            SignatoryId = signatoryId
                        });
                    }
                }
            }

            aggregatedESignatureCommand.AddSignatories = addSignatories.ToArray();
            aggregatedESignatureCommand.SetSignatureCoordinates = new SetSignatureCoordinatesCommand
            {
                DocumentId = command.DocumentId,
                StampCoordinates = stampCoordinates.ToArray()
            };

            _logger.LogInformation($"++AddSignatories set: {Environment.NewLine}{JsonConvert.SerializeObject(aggregatedESignatureCommand.AddSignatories, Formatting.Indented)} - Time {DateTime.Now}.");
            _logger.LogInformation($"++SetSignatureCoordinates set: {Environment.NewLine}{JsonConvert.SerializeObject(aggregatedESignatureCommand.SetSignatureCoordinates, Formatting.Indented)} - Time {DateTime.Now}.");
            #endregion

            #region Configure RolloutDocumentCommand
            aggregatedESignatureCommand.RolloutDocument = new RolloutDocumentCommand
            {
                DocumentId = command.DocumentId,
                TemplateName = command.RolloutDocumentTemplateName
            };
            _logger.LogInformation($"++RolloutDocumentCommand set: {JsonConvert.SerializeObject(aggregatedESignatureCommand.RolloutDocument, Formatting.Indented)} - Time {DateTime.Now}.");
            #endregion

            // The aggregated command is sent as a single message, and SendToQueue is called
            // without awaiting. IsSuccess is true only for a non-null reply with status OK; a null
            // reply gives IsSuccess false and null Content.
            var response = _serviceClient.SendToQueue<CommandResponse>("EcapEsignatureServiceQueue", aggregatedESignatureCommand);
            var performAggregatedEsignatureResponse = new PerformAggregatedEsignatureCommandResponse
            {
                IsSuccess = response?.HttpStatusCode == HttpStatusCode.OK,
                Content = response?.ToJsonString()
            };

            // Logged after sending, so this entry records the exact payload that was queued.
            _logger.LogInformation($"++Command offloaded to Queue: {"EcapEsignatureServiceQueue"} with payload:{JsonConvert.SerializeObject(aggregatedESignatureCommand, Formatting.Indented)} - Time {DateTime.Now}.");
            
            return performAggregatedEsignatureResponse;

        }
    }
}
