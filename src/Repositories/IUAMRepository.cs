/*
 * Defines asynchronous user group storage, the group ids kept on persons, the users of a group and
 * the salutations list.
 */
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using Dalsalix.Blocks.Business.Signature.Services.Utilities;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface IUAMRepository
    {
        Task AddUserGroup(UserGroup userGroup);
        Task<bool> AddUserGroupIdsToPersons(CreateUserGroupCommand command, string userGroupId);
        /// <summary>
        /// Returns the MongoDB driver's DeleteResult, while UpdateUserGroup returns its
        /// ReplaceOneResult.
        /// </summary>
        Task<DeleteResult> DeleteUserGroup(string itemId);
        /// <summary>
        /// The emails argument is nullable and defaults to null.
        /// </summary>
        Task<bool> RemoveUserGroupIdsFromPersons(string userGroupId, List<string>? emails = null);
        Task<UserGroup> GetUserGroup(string itemId);
        Task<(List<UserGroup>, long)> GetUserGroups();
        Task<ReplaceOneResult> UpdateUserGroup(UserGroup group);
        /// <summary>
        /// Returns the users with a long count.
        /// </summary>
        Task<(List<UserResponse>, long)> GetUsersByGroupId(GetUserGroupDetailsCommand command);
        Task<List<Salutation>> GetSalutations();
    }
}
