/*
 * Carries the live flag and note for a maintenance status check. Up always sets Live to true with
 * a fixed message. Down passes both arguments through unchanged, so its caller chooses the flag.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Application.CheckMaintenanceStatus;

public class MaintenanceStatusResponse
{
    public MaintenanceStatusResponse(bool live, string note)
    {
        Live = live;
        Note = note;
    }
    public bool Live { get; set; }

    public string Note { get; set; }
    public static MaintenanceStatusResponse Down(bool live, string note)
    {
        return new MaintenanceStatusResponse(live, note);
    }

    public static MaintenanceStatusResponse Up()
    {
        return new MaintenanceStatusResponse(true, "Site is active");
    }
}
