namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UserProxy;

/// <summary>
/// Commands passed through IUserProxyService to IUserProxyRepository unchanged.
/// </summary>
public class GetUserProfileCommand
{
}

public class GetNexusUserByEmailCommand
{
}

public class CreateUserCommand
{
}

public class User
{
}
