/*
 * Builds the signatory details shown for an email address by combining a person record with a lead
 * record from the caller's organization, with the phone always masked. A person created by the
 * caller wins outright and is editable. With no person, it returns the lead's data or an empty
 * editable result. When someone else created the person, it returns the person's name and email,
 * and the lead only decides which phone to show and whether it may be edited.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Utilities;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Domain.CommandHandlers
{
    public class GetSpecificSignetoryCommandHandler : ICommandHandler<GetSpecificSignetoryCommand, GetSpecificSignetoryResponse>
    {
        private readonly IESingatureRepository _eSingatureRepository;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly ILogger<GetSpecificSignetoryCommandHandler> _logger;

        public GetSpecificSignetoryCommandHandler(ISecurityContextProvider securityContextProvider, IESingatureRepository eSingatureRepository, ILogger<GetSpecificSignetoryCommandHandler> logger)
        {
            _eSingatureRepository = eSingatureRepository;
            _logger = logger;
            _securityContextProvider = securityContextProvider;
        }

        public GetSpecificSignetoryResponse Handle(GetSpecificSignetoryCommand command)
        {
            throw new System.NotSupportedException();
        }
        public async Task<GetSpecificSignetoryResponse> HandleAsync(GetSpecificSignetoryCommand command)
        {

            string masknumber=string.Empty;
            var person = await _eSingatureRepository.GetPersonByEmail(command.Email);
            // The lead lookup is limited to the caller's organization, while the person lookup is
            // by email alone.
            var lead = await _eSingatureRepository.GetLeadByEmail(command.Email, _securityContextProvider.GetSecurityContext().OrganizationId);
            bool editable=false;
            if(person!=null)
            {
                // Ownership check: only the user who created the person gets it back as fully
                // editable.
                if(_securityContextProvider.GetSecurityContext().UserId==person.CreatedBy)
                {
                    return new GetSpecificSignetoryResponse()
                    {
                        Email = person.Email,
                        FirstName = person.FirstName,
                        LastName = person.LastName,
                        Phone = PhoneNumberMasker.MaskPhoneNumber(person.PhoneNumber),
                        Editable = true,
                    };
                }
                
            }
            
            if (person==null && lead==null)
            {   
                return new GetSpecificSignetoryResponse() { Editable = true };
            }
            else if (person==null && lead!=null)
            {
                return new GetSpecificSignetoryResponse()
                {
                    Email = lead.Email,
                    FirstName = lead.FirstName,
                    LastName = lead.LastName,
                    Phone=PhoneNumberMasker.MaskPhoneNumber(lead.Phone),
                    Editable = true,
                };
            }
            // From here a person exists that the caller did not create, so the result is read-only
            // unless the lead supplies a phone the person lacks.
            if (person!=null && lead==null)
            {
                masknumber = PhoneNumberMasker.MaskPhoneNumber(person.PhoneNumber);
            }
            
            else if (!string.IsNullOrEmpty(lead.Phone)&& !string.IsNullOrEmpty(person.PhoneNumber) && lead.Phone.Equals(person.PhoneNumber))
            {
               masknumber=PhoneNumberMasker.MaskPhoneNumber(person.PhoneNumber);
            }
            else if(!string.IsNullOrEmpty(lead.Phone) && string.IsNullOrEmpty(person.PhoneNumber))
            {
                // Reached when the lead has a phone and the person has none: the lead's masked
                // phone is shown, and this is the only case with a person that stays editable.
                masknumber = PhoneNumberMasker.MaskPhoneNumber(lead.Phone);
                editable = true;
            }
            else
            {
                // Covers differing phones and a lead without a phone; the person's number is
                // preferred.
                masknumber = PhoneNumberMasker.MaskPhoneNumber(person.PhoneNumber);
            }
            return new GetSpecificSignetoryResponse()
            {
                Email = person.Email,
                FirstName = person.FirstName,
                LastName = person.LastName,
                Phone = masknumber,
                Editable = editable
                
            };
        }
    }
}
