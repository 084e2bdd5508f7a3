/*
 * Tells how a deactivated user is treated. Values start at 1, so a default of 0 matches no member.
 */
using System.Linq.Expressions;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Dalsalix.Blocks.Business.Signature.Services.DataContext;
using Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;
using DalsalixBlocks.Genesis.Framework.Definitions.ModelProperty;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

public enum DeactivatedUserFlag
{
    Inactivate = 1,
    Dekete = 2,
}
