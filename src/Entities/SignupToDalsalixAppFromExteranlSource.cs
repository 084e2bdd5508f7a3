using MongoDB.Bson.Serialization.Attributes;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

/// <summary>
/// Entity for handling the signup process from an external source.
/// </summary>
[BsonIgnoreExtraElements]
public class SignupToDalsalixAppFromExteranlSource : DalsalixBlocks.Genesis.Framework.PDS.Entity.BlocksRootEntityBase
{
    
    /// <inheritdoc/>
    public override DateTime CreateDate { get; set; } = DateTime.Now;
    /// <summary>
    /// Gets or sets the command for the external signup.
    /// </summary>
    public ExternalSignupCommand Command { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether organization creation is completed.
    /// </summary>
    public bool IsOrganizationCreationCompleted { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether payment is completed.
    /// </summary>
    public bool IsPaymentCompleted { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the user has declined.
    /// </summary>
    public bool IsDeclainedByUser { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the signup has expired.
    /// </summary>
    public bool IsDeclainedByExpiration { get; set; }

    /// <summary>
    /// Gets or sets the organization ID.
    /// </summary>
    public string OrganizationId { get; set; }

    /// <summary>
    /// Gets or sets the email address.
    /// </summary>
    public string Email { get; set; }

    /// <summary>
    /// Gets or sets the source of the external application.
    /// </summary>
    public string Source { get; set; }
}
