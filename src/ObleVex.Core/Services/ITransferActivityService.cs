/*
 * Marks the start and end of a transfer.
 */
namespace ObleVex.Core.Services;

public interface ITransferActivityService
{
    void BeginTransfer();
    void EndTransfer();
}
