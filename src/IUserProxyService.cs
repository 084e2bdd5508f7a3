using Dalsalix.Blocks.Business.Signature.Services.Commands.UserProxy;
using DalsalixBlocks.Genesis.Framework;

namespace Dalsalix.Blocks.Business.Signature.Services
{
    public interface IUserProxyService
    {
        Task<bool> GetUserProfile(GetUserProfileCommand command);
        Task<(bool IsSucceed, bool IsAlreadyExists, User User)> GetNexudUserByEmail(GetNexusUserByEmailCommand command);
        Task<bool> CreateUser(CreateUserCommand command);
    }
}
