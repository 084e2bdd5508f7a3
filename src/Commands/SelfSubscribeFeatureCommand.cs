/*
 * Declares a command type with no members, so it marks a request by its type alone and carries no
 * input.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Extensions;
using Dalsalix.Blocks.Business.Signature.Services.Services;
using DalsalixBlocks.Genesis.Framework;
using DalsalixBlocks.Genesis.Framework.Attributes;
using DalsalixBlocks.Genesis.Framework.Constants.Constants;
using DalsalixBlocks.Genesis.Framework.Extensions;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.Messaging.Contract;
using DalsalixBlocks.Genesis.Framework.Repositories;
using DalsalixBlocks.Genesis.Framework.Tenants;
using Arc.Licensing.Management.Contracts;
using Arc.Licensing.Management.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Entities;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    /// <summary>
    /// Any JSON fields sent with this command have no property to bind to and are dropped on
    /// deserialization.
    /// </summary>
    public class SelfSubscribeFeatureCommand
    {

    }
}
