namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    /// <summary>
    /// Lead fields compared when looking for duplicates.
    /// </summary>
    public class CheckDuplicateLeadCommand
    {
        public string Phone { get; set; }
        public string Email { get; set; }
        public string JoinedFrom { get; set; }
    }

    /// <summary>
    /// Same fields, as a distinct type for the Torvera duplicate check.
    /// </summary>
    public class CheckTorveraDuplicateLeadCommand : CheckDuplicateLeadCommand
    {
    }
}
