/*
 * Declares the document states Draft, RolledOut and Completed, numbered 0 to 2, and a two-member
 * signature class enum. That enum shares its name with the six-member enum in the commands
 * namespace, so imports decide which one a file gets.
 */
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace.Package;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using DalsalixBlocks.Genesis.Framework.Definitions.ModelProperty;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;

public enum DocumentStatus
{
    Draft,
    RolledOut,
    Completed
}

public enum SignatureClass
{
    EsigWithCoordinates, Advanced
}
