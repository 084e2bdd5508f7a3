/*
 * States of a deletion request: requested, completed or cancelled.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

public enum DeletionStatus
{
    Requested,
    Completed,
    Cancelled
}
