/*
 * Records a session's user, refresh token id, IP address and issue time. Signature.IsEmpty treats
 * a signature whose Session is set as not empty.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;
public class Session : ESignatureEntityBase
{
    public string UserId { get; set; }
    public string RefreshTokenId { get; set; }
    public string IpAddress { get; set; }
    public DateTime IssuedUtc { get; set; }
    public override string ItemId { get; set; }
    public override string CreatedBy { get; set; }
    public override DateTime CreateDate { get; set; }
}
