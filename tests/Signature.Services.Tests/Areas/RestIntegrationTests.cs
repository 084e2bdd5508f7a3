/*
 * Checks two commands through the fixture. ExecuteRestFunctionCommand is expected to return an
 * empty ErrorMessages list for a function whose RolesAllowedToExecute admits the caller, and a
 * role error otherwise. AddArcBackupCommand is expected to report a wrong password as a failed
 * backup inside a 200 response.
 */
using Xunit;

namespace Signature.Services.Tests.Areas;

[Collection("service")]
public class RestIntegrationTests
{
    private readonly ServiceFixture _fx;
    public RestIntegrationTests(ServiceFixture fx) => _fx = fx;

    [Fact]
    public async Task ExecuteRestFunction_enqueues_a_permitted_function_and_refuses_others()
    {
        var ctx = new AreaContext(_fx);
        // The two functions differ only in their allowed roles (admin versus owner), so the
        // outcome depends on the role check alone.
        ctx.Seed("RestFunctions",
            new { _id = "f-open", RequestUri = "http://127.0.0.1:9/hook", HttpMethod = "POST", RolesAllowedToExecute = new[] { "admin" } },
            new { _id = "f-closed", RequestUri = "http://127.0.0.1:9/hook", HttpMethod = "POST", RolesAllowedToExecute = new[] { "owner" } });
        async Task<string> Run(string functionId)
        {
            var (status, body) = await _fx.Send("commands", "ExecuteRestFunctionCommand",
                new { FunctionId = functionId, Payload = "{\"a\":1}", MessageCoRrelationId = "c-1" }, ctx.Security);
            Assert.True(200 == status, body?.ToString());
            // Run joins the error messages with "|", so no errors gives "" and a single error
            // compares as the whole string.
            return string.Join("|", body["ErrorMessages"].Select(e => (string)e));
        }

        Assert.Equal("", await Run("f-open"));
        Assert.Equal("Current user does not have roles allowed to execute the function", await Run("f-closed"));
    }

    [Fact]
    public async Task AddArcBackup_reports_a_wrong_password_as_a_failed_backup()
    {
        var (status, body) = await _fx.Send("commands", "AddArcBackupCommand", new { Password = "wrong" }, new AreaContext(_fx).Security);

        Assert.Equal(200, status);
        // The failure is reported in ExternalError, not through the HTTP status.
        Assert.EndsWith("Environment was Fail", (string)body["ExternalError"]);
    }
}
