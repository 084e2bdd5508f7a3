namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UserProxy;

/// <summary>
/// Commands passed through IUserProxyService to IUserProxyRepository unchanged.
/// </summary>
public class GetUserProfileCommand
{
}

public class GetNexusUserByEmailCommand
{
    public string Email { get; set; }
}

public class CreateUserCommand
{
}

public class User
{
    public string Email { get; set; }
}
