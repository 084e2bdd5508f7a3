using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Extensions;
using Dalsalix.Blocks.Business.Signature.Services.Services;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Uam;
using DalsalixBlocks.Genesis.Framework;
using DalsalixBlocks.Genesis.Framework.Attributes;
using DalsalixBlocks.Genesis.Framework.Constants.Constants;
using DalsalixBlocks.Genesis.Framework.Esb.Contracts;
using DalsalixBlocks.Genesis.Framework.Messaging.Contract;
using DalsalixBlocks.Genesis.Framework.Repositories;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Bson.Serialization;
using Newtonsoft.Json;
using DalsalixBlocks.Genesis.Framework.Extensions;
using DalsalixBlocks.Genesis.Framework.HttpClientService.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.Infrastructure.ExportHelpers;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    /// <summary>
    /// Adds no members; its shape comes entirely from UserDratatiaInsurance.
    /// </summary>
    public class GenerateUserRoleMapCommand : UserDratatiaInsurance
    {
    }
}
