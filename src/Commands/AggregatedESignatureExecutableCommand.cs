/*
 * Enumerations used by signature commands. They cover the executable steps of an aggregated
 * e-signature command, stored as short and each described by its own name, plus signature classes,
 * an HTTP verb and lead request types.
 */
using System.ComponentModel;
using Dalsalix.Blocks.Business.Signature.Services.Entities;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public enum AggregatedESignatureExecutableCommand : short
{
    [Description("AddDocument")]
    AddDocument = 0,

    [Description("AddDocumentWithOwner")]
    AddDocumentWithOwner = 1,

    [Description("AddSignatories")]
    AddSignatories = 2,

    [Description("SetSignatureCoordinates")]
    SetSignatureCoordinates = 3,

    [Description("RolloutDocument")]
    RolloutDocument = 4
}

public enum SignatureClass
{
    EsigWithCoordinates = 0,
    Advanced = 1,
    AdvancedSwisscom = 2,
    QualifiedSwisscom = 3,
    BanglaPhone = 4,
    BlockChainFantom = 5
}

public enum VERB
{
    /// <summary>
    /// Numbering starts at 1, so Post is 2.
    /// </summary>
    Get = 1,
    Post
}

public enum LeadRequestTypeCommandEnum
{
    /// <summary>
    /// Numbering starts at 1, giving Edit 2, Delete 3 and DoNothing 4.
    /// </summary>
    Add = 1,
    Edit,
    Delete,
    DoNothing
}
