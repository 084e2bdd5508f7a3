namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    /// <summary>
    /// A person who signs a document; registered as a signatory by email.
    /// </summary>
    public class Signetory
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>
    /// The owner of an aggregated e-signature document, registered before its signatories.
    /// </summary>
    public class DocumentOwnerPerson : Signetory
    {
    }

    /// <summary>
    /// A signatory with the places where the signature goes; Order is the signing order.
    /// </summary>
    public class SignatoryWithCoordinate : Signetory
    {
        public string EnterpriseRole { get; set; }
        public int Order { get; set; }
        public IEnumerable<SignatoryCoordinate> SignatoryCoordinates { get; set; }
    }

    /// <summary>
    /// A signature box on page PageNumber of file FileId.
    /// </summary>
    public class SignatoryCoordinate
    {
        public string FileId { get; set; }
        public string CoordinateId { get; set; }
        public int PageNumber { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }
}
