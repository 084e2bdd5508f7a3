namespace Dalsalix.Blocks.Business.Signature.Services.Commands.ESignature;

/// <summary>
/// A fair visitor asking for the participation contract; Language is "en-US" or "de-DE".
/// </summary>
public class CcwFairParticipateCommand
{
    public string Name { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string Language { get; set; }
}

/// <summary>
/// Queued to the e-signature service: prepares a contract from the files and sends it for signing.
/// </summary>
public class PrepareAndSendContractCommand
{
    public Preparecommand PrepareCommand { get; set; }
    public Sendcommand SendCommand { get; set; }
}

public class Preparecommand
{
    public string TrackingId { get; set; }
    public bool ReceiveRolloutEmail { get; set; }
    public Signatureclass SignatureClass { get; set; }
    public string Title { get; set; }
    public string[] FileIds { get; set; }
    public string Language { get; set; }
    public Addsignatorycommand[] AddSignatoryCommands { get; set; }
}

public enum Signatureclass
{
    ADVANCED
}

public class Addsignatorycommand
{
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Phone { get; set; }
    public Contractrole ContractRole { get; set; }
    public bool RequireAcknowledgement { get; set; }
}

public enum Contractrole
{
    Initiator,
    Signer
}

public class Sendcommand
{
    public Stampcoordinate[] StampCoordinates { get; set; }
    public Textfieldcoordinate[] TextFieldCoordinates { get; set; }
}

/// <summary>
/// Position and size on a page of the file, in the units of the file's page.
/// </summary>
public class Stampcoordinate
{
    public string FileId { get; set; }
    public string SignatoryEmail { get; set; }
    public int PageNumber { get; set; }
    public float X { get; set; }
    public float Y { get; set; }
    public float Width { get; set; }
    public float Height { get; set; }
}

public class Textfieldcoordinate : Stampcoordinate
{
    public string Value { get; set; }
}
