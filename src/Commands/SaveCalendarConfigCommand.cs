/*
 * Saves a default duration for one calendar configuration by item id and reports success as a
 * flag.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class SaveCalendarConfigCommand {
    public string? ItemId { get; set; }
    public int DefaultDuration { get; set; }
 } 

public class SaveCalendarConfigResponse {
    public bool Success { get; set; }
 } 
