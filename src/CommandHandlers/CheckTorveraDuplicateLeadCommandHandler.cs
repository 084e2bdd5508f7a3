/*
 * Checks for a duplicate lead through CheckDuplicateLeadService.CheckTorveraDuplicate. It uses the
 * same CheckDuplicateLeadCommandValidator as the plain duplicate check. An invalid command returns
 * false with no service call.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class CheckTorveraDuplicateLeadCommandHandler : ICommandHandler<CheckTorveraDuplicateLeadCommand, bool>
    {
        private readonly CheckDuplicateLeadCommandValidator _validator;
        private readonly CheckDuplicateLeadService service;

        public CheckTorveraDuplicateLeadCommandHandler(CheckDuplicateLeadCommandValidator validator, CheckDuplicateLeadService service)
        {
            _validator = validator;
            this.service = service;
        }

        /// <summary>
        /// Always throws; only HandleAsync is supported.
        /// </summary>
        public bool Handle(CheckTorveraDuplicateLeadCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<bool> HandleAsync(CheckTorveraDuplicateLeadCommand command)
        {
            var validationResult = _validator.Validate(command);
            if (!validationResult.IsValid)
                return false;
            else
            {
                // Any non-empty string from the service is read as a match, and null or empty
                // gives false. Callers therefore cannot tell a failed validation from a missing
                // match.
                var response = await service.CheckTorveraDuplicate(command);
                if (!string.IsNullOrEmpty(response))
                    return true;
                else
                    return false;
            }

        }
    }
}
