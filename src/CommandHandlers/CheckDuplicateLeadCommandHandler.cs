/*
 * Reports whether a lead already exists. CheckDuplicateLeadCommandValidator checks the command
 * first, and an invalid command yields false without any lookup. A valid command goes to
 * CheckDuplicateLeadService.CheckDuplicate, and any non-empty string it returns counts as a
 * duplicate.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class CheckDuplicateLeadCommandHandler : ICommandHandler<CheckDuplicateLeadCommand, bool>
    {
        private readonly CheckDuplicateLeadCommandValidator _validator;
        private readonly CheckDuplicateLeadService service;

        public CheckDuplicateLeadCommandHandler(CheckDuplicateLeadCommandValidator validator, CheckDuplicateLeadService service)
        {
            _validator = validator;
            this.service = service;
        }

        public bool Handle(CheckDuplicateLeadCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<bool> HandleAsync(CheckDuplicateLeadCommand command)
        {
            var validationResult = _validator.Validate(command);
            if (!validationResult.IsValid)
                return false;
            else
            {
                // Both null and "" give false. A false result can therefore mean invalid input or
                // no match, and callers cannot tell which.
                var response = await service.CheckDuplicate(command);
                if (!string.IsNullOrEmpty(response))
                    return true;
                else
                    return false;
            }

        }
    }
}
