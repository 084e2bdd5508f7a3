/*
 * Stores an incoming SAML response in the key store under a newly generated GUID and returns that
 * GUID, so later steps can fetch the response by id; an empty string signals that the store did
 * not accept it.
 */
using System;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.DraraVan;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.DraraVan
{
    public class SamlCommandHandler : ICommandHandler<SamlCommand, string>
    {
        private readonly IDraravanDomainService inventexDomainService;
        private readonly ILogger<SamlCommandHandler> logger;    
        private readonly IIdentityHelperService identityHelperService;
        private readonly IKeyStore keyStore;


        public SamlCommandHandler(IDraravanDomainService inventexDomainService,
            ILogger<SamlCommandHandler> logger,
            IIdentityHelperService identityHelperService,
            IKeyStore keyStore)
        {
            this.inventexDomainService = inventexDomainService;
            this.logger = logger;
            this.identityHelperService = identityHelperService;
            this.keyStore = keyStore;
        }

        public string Handle(SamlCommand command)
        {
            // Synchronous entry point that blocks on HandleAsync until the key store call has
            // finished.
            return HandleAsync(command).Result;
        }

        public async Task<string> HandleAsync(SamlCommand command)
        {
            // A fresh GUID is made on each call, so submitting the same response twice yields two
            // separate keys.
            var saml_tokenId = Guid.NewGuid().ToString();
            bool r = await keyStore.AddKeyAsync(saml_tokenId, command.SAMLRespose);
            logger.LogInformation("SAML token ******* received");
            logger.LogInformation("SAML Token ID ******* " + saml_tokenId);
            // Logging runs before this check, so the id is logged even when AddKeyAsync reports
            // failure; callers must treat the empty string as no token.
            if (!r)
            {
                return "";
            }

            return saml_tokenId;
        }

    }
}
