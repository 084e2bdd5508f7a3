/*
 * Searches people by a key within one organization and returns them a page at a time. HandleAsync
 * validates the command and, on failure, returns a response carrying the validation result.
 * Otherwise it fetches persons from the repository with a fixed page size of 10. Each person maps
 * to a UserMatched with email, display name, CreatedBy as the user id, and a user type for the
 * organization. A null or empty result sets ExternalError rather than throwing.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetUsersBySearchKeyCommandHandler : ICommandHandler<GetUsersBySearchKeyCommand, GetUsersBySearchKeyCommandResponse>
    {
        private readonly IRequestRepository _requestRepository;
        private readonly ILogger<GetUsersBySearchKeyCommandHandler> _logger;
        private readonly GetUsersBySearchKeyCommandValidator _validator;

        public GetUsersBySearchKeyCommandHandler(IRequestRepository requestRepository, ILogger<GetUsersBySearchKeyCommandHandler> logger, GetUsersBySearchKeyCommandValidator validator)
        {
            _requestRepository = requestRepository;
            _logger = logger;
            _validator = validator;
        }

        public GetUsersBySearchKeyCommandResponse Handle(GetUsersBySearchKeyCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<GetUsersBySearchKeyCommandResponse> HandleAsync(GetUsersBySearchKeyCommand command)
        {
            var pageSize = 10;
            // Pages are zero-based. PageNumber 0 skips 0 and asks for the first 10 persons;
            // PageNumber 3 skips 30 and asks for persons 31 to 40.
            var skip = command.PageNumber * pageSize;

            var response = new GetUsersBySearchKeyCommandResponse();
            var validationResponse = _validator.Validate(command);
            if (!validationResponse.IsValid)
            {
                response.Errors = validationResponse;
                return response;
            }

            var persons = await _requestRepository.GetPersonsBySearchKey(command.SearchKey, command.SearchByName, command.OrganizationId, skip, pageSize,command.Role);
            // Both a null result and an empty list lead to the same ExternalError message, with
            // UsersMatched left empty.
            if (persons == null || !persons.Any())
            {
                response.ExternalError = "No users found with the provided search key";
                return response;
            }

            foreach (var person in persons)
            {
                response.UsersMatched.Add(new UserMatched
                {
                    Email = person.Email,
                    Name = person.DisplayName,
                    UserId = person.CreatedBy,
                    UserType = GetUserType(person,command.OrganizationId)
                });
            }

            return response;
        }

        /// <summary>
        /// Derives the role label from role strings that embed the organization id. With
        /// organizationId "org1", "admin_org1" gives "admin", "user_org1" gives "user", and
        /// anything else gives an empty string. The admin check runs first, so a person holding
        /// both roles is reported as "admin". Roles for other organizations never match, since
        /// Contains needs the exact string.
        /// </summary>
        private string GetUserType(Person person,string organizationId)
        {
            List<string> memberOf = person.OrganizationList.Select(x => { return x.OrganizationId; }).ToList();
            string[] roles = person.Roles;

            if (roles.Contains($"admin_{organizationId}"))
            {
                return "admin";
            }

            if (roles.Contains($"user_{organizationId}"))
            {
                return "user";
            }

            return string.Empty;
        }
    }
}
