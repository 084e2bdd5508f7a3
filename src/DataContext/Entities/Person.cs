/*
 * Holds a person's display name, first and last name, email, phone, language and tags.
 * Signatory.Person and DocumentS.DocumentOwner refer to it.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;

public class Person : ESignatureEntityBase
{
    /// <summary>
    /// DocumentS.IsSigned and CanSign compare this value against the person id they are given.
    /// </summary>
    public override string ItemId { get; set; }
    public override string CreatedBy { get; set; }
    public override DateTime CreateDate { get; set; }
    public string DisplayName { get; set; }
    public string Email { get; set; }
    public string Language { get; set; }
    public string[] Tags { get; set; }
    
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string PhoneNumber { get; set; }
    
    public string ProposedUserId { get; set; }
}
