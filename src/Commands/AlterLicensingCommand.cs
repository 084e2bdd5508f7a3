/*
 * Carries a request to turn licensing on or off for one feature of one app in one organization,
 * and a response holding only a success flag.
 */
using Dalsalix.Blocks.Business.Signature.Services.Extensions;
using DalsalixBlocks.Genesis.Framework;
using DalsalixBlocks.Genesis.Framework.Constants.Constants;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.Repositories;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DalsalixBlocks.Genesis.Framework.Attributes;
using DalsalixBlocks.Genesis.Framework.Extensions;
using DalsalixBlocks.Genesis.Framework.Messaging.Contract;
using DalsalixBlocks.Genesis.Framework.Worker.Contract;
using Arc.Licensing.Management.Extensions;
using Arc.Licensing.Management.Consumers;
using Arc.Licensing.Management.Common;
using MongoDB.Driver;
using MongoDB.Bson;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    /// <summary>
    /// IsLicensingEnable gives the requested state for the feature named by AppName, FeatureId and
    /// OrganizationId together.
    /// </summary>
    public class AlterLicensingCommand
    {
        public string AppName { get; set; }
        public string FeatureId { get; set; }
        public string OrganizationId { get; set; }
        public bool IsLicensingEnable { get; set; }
    }

    public class AlterLicensingResponse
    {
        public bool Success { get; set; }
    }
}
