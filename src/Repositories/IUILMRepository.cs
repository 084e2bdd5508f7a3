/*
 * Defines asynchronous create, read, update, delete and list operations for ArcUILMConfig records.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface IUILMRepository
    {
        Task<bool> CreateUILMConfig(ArcUILMConfig command);
        /// <summary>
        /// Update takes a command, while create takes the ArcUILMConfig itself.
        /// </summary>
        Task<bool> UpdateUILMConfig(UpdateUILMConfigCommand command);
        Task<ArcUILMConfig> GetArcUILMConfig(string itemId);
        Task<bool> DeleteUILMConfig(string itemId);
        Task<List<ArcUILMConfig>> GetArcUILMConfigs(GetUILMConfigsCommand command);
    }
}
