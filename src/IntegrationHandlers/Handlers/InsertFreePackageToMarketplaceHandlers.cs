/*
 * Turns a self sign-up integration message into a marketplace free-package command. The JSON is
 * read as SelfSignUpMessageCommand, and its OrganizationId and UserId are copied into
 * InsertMarketplaceFreePackageCommand. That command is then submitted through CommandHandler.
 */
using System.Text.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO;
using Dalsalix.Blocks.Business.Signature.Services.IntegrationHandlers.Contracts;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.IntegrationHandlers.Handlers;

public class InsertFreePackageToMarketplaceHandlers:IIntegrationHandler
{
    private readonly CommandHandler _commandHandler;


    public InsertFreePackageToMarketplaceHandlers( CommandHandler commandHandler)
    {
        _commandHandler = commandHandler;
    }


    public async Task Handle(string integrationHandlerCommand)
    {
        // System.Text.Json matches property names case-sensitively by default; a JSON null message
        // leaves command null, and the next statement throws.
        var command = JsonSerializer.Deserialize<SelfSignUpMessageCommand>(integrationHandlerCommand);

        var command1 = new InsertMarketplaceFreePackageCommand()
        {
            OrganizationId = command.OrganizationId,
            UserId = command.UserId
        };

        await _commandHandler.SubmitAsync<InsertMarketplaceFreePackageCommand,InsertMarketplaceFreePackageResponse>(command1);
    }
}
