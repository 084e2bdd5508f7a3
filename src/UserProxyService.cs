/*
 * Hands each user-proxy request straight to the injected IUserProxyRepository and returns its task
 * unchanged, adding no validation, logic or error handling of its own.
 */
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UserProxy;
using Dalsalix.Blocks.Business.Signature.Services.DataContext;
using DalsalixBlocks.Genesis.Framework;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services
{
    public class UserProxyService : IUserProxyService
    {
        private readonly IUserProxyRepository _replayEventRepository;

        public UserProxyService(IUserProxyRepository replayEventRepository)
        {
            _replayEventRepository = replayEventRepository;
        }

        /// <summary>
        /// Returns the repository's task directly, without async, so no extra state machine wraps
        /// the call.
        /// </summary>
        public Task<bool> GetUserProfile(GetUserProfileCommand command)
        {
            return _replayEventRepository.GetUserProfile(command);
        }

        /// <summary>
        /// Passes back the repository's tuple of IsSucceed, IsAlreadyExists and User without
        /// inspecting any of the three values.
        /// </summary>
        public Task<(bool IsSucceed, bool IsAlreadyExists, User User)> GetNexudUserByEmail(GetNexusUserByEmailCommand command)
        {
            return _replayEventRepository.GetNexudUserByEmail(command);
        }

        public Task<bool> CreateUser(CreateUserCommand command)
        {
            return _replayEventRepository.CreateUser(command);
        }
    }
}
