using ObleVex.Core.Models.Responses;

public interface IServiceErrorHandler
{
    bool IsTechnicalError(ServiceOperationResult result);
    Task<bool> HandleTechnicalErrorAsync(ServiceOperationResult result);
}
