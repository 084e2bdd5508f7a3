/*
 * Asks, by file id, for columns and their mapped properties; the response extends CommandResponse
 * with a string-to-string map that is null until set.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.Infrastructure.ExportHelpers;
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class GetColumnsWithMappedPropertiesCommand
    {
        public string FileId { get; set; }
    }

    public class GetColumnsWithMappedPropertiesResponse : CommandResponse
    {
        public Dictionary<string, string> Properties { get; set; }
    }
}
