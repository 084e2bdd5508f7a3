// Stand-in for the maker's framework library (DalsalixBlocks.Genesis.Framework): handler contracts and the command response, written from the callers in src/.
using System.Net;
using FluentValidation.Results;
using Newtonsoft.Json;

namespace DalsalixBlocks.Genesis.Framework.Infrastructure;

public interface ICommandHandler
{
}

public interface ICommandHandler<TCommand, TResponse>
{
    Task<TResponse> HandleAsync(TCommand command);
}

public interface IQueryHandler<TQuery, TResponse>
{
    TResponse Handle(TQuery query);
    Task<TResponse> HandleAsync(TQuery query);
}

public interface IEventHandler<TEvent, TResponse>
{
    TResponse Handle(TEvent @event);
    Task<TResponse> HandleAsync(TEvent @event);
}

/// <summary>The values of CommandResponse.StatusCode; callers compare it with these and with plain 0.</summary>
public static class CommandStatusEnum
{
    public const int Success = 0;
    public const int Failed = 1;
}

public class CommandResponse
{
    public CommandResponse()
    {
        Errors = new ValidationResult();
    }

    public CommandResponse(ValidationResult errors)
    {
        Errors = errors ?? new ValidationResult();
    }

    public ValidationResult Errors { get; set; }
    public HttpStatusCode HttpStatusCode { get; set; } = HttpStatusCode.OK;
    private int? _statusCode;

    /// <summary>Failed while the response carries errors, unless a status was set.</summary>
    public int StatusCode
    {
        get => _statusCode ?? (Errors?.IsValid == false ? CommandStatusEnum.Failed : CommandStatusEnum.Success);
        set => _statusCode = value;
    }
    public string ExternalError { get; set; }
    public string RequestUri { get; set; }

    public IEnumerable<string> ErrorMessages => Errors?.Errors.Select(x => x.ErrorMessage) ?? Enumerable.Empty<string>();

    public void SetError(string propertyName, string errorMessage) => Errors.Errors.Add(new ValidationFailure(propertyName, errorMessage));

    public string ToJsonString() => JsonConvert.SerializeObject(this);
}
