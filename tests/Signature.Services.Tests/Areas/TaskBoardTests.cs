/*
 * Covers the task board commands, checking their results in the stored documents through ctx.Find
 * and in the fixture's ServiceLog. UpdateTaskList is tested both for reordering lists with
 * renumbered serials and for its refusals. The other commands covered are SendEamilToMembers,
 * EnableTaskFeature and GetBoardMembers. List builds a board list entry named "L" plus its serial.
 */
using MongoDB.Bson;
using Xunit;

namespace Signature.Services.Tests.Areas;

[Collection("service")]
public class TaskBoardTests
{
    private readonly ServiceFixture _fx;
    public TaskBoardTests(ServiceFixture fx) => _fx = fx;

    private static object List(string id, int serial) => new { ItemId = id, Name = "L" + serial, Serial = serial, LastUpdateDate = DateTime.UtcNow };

    [Fact]
    public async Task UpdateTaskList_renames_and_moves_the_list()
    {
        var ctx = new AreaContext(_fx);
        ctx.Seed("ArcTaskConfigs", new { _id = "b1", Members = new[] { "u" }, BoardList = new[] { List("l1", 1), List("l2", 2), List("l3", 3) } });

        // Worked example: l1(1), l2(2), l3(3) with l3 moved to serial 1 gives the order l3, l1,
        // l2, with serials renumbered to 1, 2, 3.
        var (status, body) = await _fx.Send("commands", "UpdateTaskListCommand", new { BoardId = "b1", ItemId = "l3", Name = "Done", Serial = 1 }, ctx.Security);

        Assert.Equal(200, status);
        Assert.True((bool)body["Success"], body.ToString());
        var lists = ctx.Find("ArcTaskConfigs", "b1")["BoardList"].AsBsonArray;
        Assert.Equal(new[] { "l3", "l1", "l2" }, lists.Select(x => x["ItemId"].AsString));
        Assert.Equal(new[] { 1, 2, 3 }, lists.Select(x => x["Serial"].AsInt32));
        Assert.Equal("Done", lists[0]["Name"].AsString);
    }

    /// <summary>
    /// Each row is one refusal: an empty name, an unknown board, serial 5 on a board of only one
    /// list, and an unknown list id.
    /// </summary>
    [Theory]
    [InlineData("b1", "l1", "", 1, "'Name' must not be empty.")]
    [InlineData("nope", "l1", "X", 1, "Config not found")]
    [InlineData("b1", "l1", "X", 5, "Serial should not be greater than the board list count")]
    [InlineData("b1", "nope", "X", 1, "List not found")]
    public async Task UpdateTaskList_refuses(string boardId, string itemId, string name, int serial, string error)
    {
        var ctx = new AreaContext(_fx);
        ctx.Seed("ArcTaskConfigs", new { _id = "b1", Members = new[] { "u" }, BoardList = new[] { List("l1", 1) } });

        var (_, body) = await _fx.Send("commands", "UpdateTaskListCommand", new { BoardId = boardId, ItemId = itemId, Name = name, Serial = serial }, ctx.Security);

        Assert.False((bool)body["Success"]);
        // Errors is a flat list of strings, and the test only requires the expected message to be
        // among them.
        Assert.Contains(error, body["Errors"].Select(x => (string)x));
    }

    [Fact]
    public async Task SendEamilToMembers_invites_the_new_assignees_and_marks_the_current_ones_as_mailed()
    {
        var ctx = new AreaContext(_fx);
        ctx.Seed("ArcTaskConfigs", new { _id = "b1", Members = new[] { "a" }, BoardList = new[] { List("l1", 1) } });
        // Supplies the sign-in URI template, which has four placeholders, and the shortener base.
        // The mail is expected to carry a link under that base.
        ctx.Seed("ArcTaskConfigurations", new { _id = "tc", ClickOnceSignInUriTemplate = "http://127.0.0.1/task/{0}/{1}/{2}/{3}?x=1", UrlShortnerServiceUriWithVersion = "http://127.0.0.1/s" });
        // The assignees are a and b, while c was mailed before. Persons exist for a and c but not
        // for b.
        ctx.Seed("ArcTasks", new { _id = "t1", ListId = "l1", Title = "Task", Assignees = new[] { "a", "b" }, EmailSentAssignees = new[] { "c" } });
        ctx.Seed("Persons", new { _id = "p1", CreatedBy = "a", Email = "a@example.com", FirstName = "A" }, new { _id = "p3", CreatedBy = "c", Email = "c@example.com", FirstName = "C" });

        var (status, body) = await _fx.Send("commands", "SendEamilToMembersCommand", new { TaskId = "t1" }, ctx.Security);

        Assert.Equal(200, status);
        Assert.True((bool)body, body?.ToString());
        // The list {c} becomes exactly {a, b}: c drops out because it is no longer assigned, and b
        // is added even without a Person.
        Assert.Equal(new[] { "a", "b" }, ctx.Find("ArcTasks", "t1")["EmailSentAssignees"].AsBsonArray.Select(x => x.AsString));
        // The mail is seen only in the service log, as an EnqueueMail line with the
        // Task_Invitation purpose, a's address and a shortened link.
        Assert.Contains(_fx.ServiceLog.Split('\n'), line => line.Contains("Mail EnqueueMail") && line.Contains("\"Purpose\":\"Task_Invitation\"") && line.Contains("a@example.com") && line.Contains("http://127.0.0.1/s/"));
    }

    [Fact]
    public async Task EnableTaskFeature_gives_org_users_the_task_role()
    {
        var ctx = new AreaContext(_fx);
        // u2 holds a role of another organization and is expected to stay untouched, as the single
        // role checked below shows.
        ctx.Seed("Users", new { _id = "u1", Roles = new[] { "user_" + ctx.OrgId } }, new { _id = "u2", Roles = new[] { "user_other" } });
        ctx.Seed("Persons", new { _id = "p1", CreatedBy = "u1", Roles = new[] { "user_" + ctx.OrgId } });
        // u1's existing role map is tagged "x" and is expected to gain the org id as a tag.
        ctx.Seed("UserRoleMaps", new { _id = "m1", UserId = "u1", RoleName = "task_" + ctx.OrgId, Tags = new[] { "x" } });

        var (_, body) = await _fx.Send("commands", "EnableTaskFeatureCommand", new { BoradMembers = new[] { "u1", "u2" } }, ctx.Security);

        Assert.True((bool)body["Success"], body.ToString());
        Assert.Contains("task_" + ctx.OrgId, ctx.Find("Users", "u1")["Roles"].AsBsonArray.Select(x => x.AsString));
        Assert.Contains("task_" + ctx.OrgId, ctx.Find("Persons", "p1")["Roles"].AsBsonArray.Select(x => x.AsString));
        Assert.Contains(ctx.OrgId, ctx.Find("UserRoleMaps", "m1")["Tags"].AsBsonArray.Select(x => x.AsString));
        Assert.Single(ctx.Find("Users", "u2")["Roles"].AsBsonArray);
    }

    [Fact]
    public async Task EnableTaskFeature_refuses_without_members()
    {
        // An empty member array is refused with a flat Errors list.
        var (_, body) = await _fx.Send("commands", "EnableTaskFeatureCommand", new { BoradMembers = new string[0] }, new AreaContext(_fx).Security);
        Assert.False((bool)body["Success"]);
        Assert.Equal("Board Members cannot be null or empty", (string)body["Errors"][0]);
    }

    [Fact]
    public async Task GetBoardMembers_lists_the_persons_of_the_board_members()
    {
        var ctx = new AreaContext(_fx);
        ctx.Seed("ArcTaskConfigs", new { _id = "b1", Members = new[] { "u1" }, BoardList = new object[0] });
        // p2 belongs to u9, who is not a board member, so it must not appear in the result.
        ctx.Seed("Persons", new { _id = "p1", CreatedBy = "u1", Email = "u1@example.com", FirstName = "U" }, new { _id = "p2", CreatedBy = "u9", Email = "u9@example.com" });

        var (_, body) = await _fx.Send("commands", "GetBoardMembersCommand", new { BoardIds = new[] { "b1" } }, ctx.Security);

        Assert.True((bool)body["Success"], body.ToString());
        // UserId in the result is taken from the Person's CreatedBy.
        var member = Assert.Single(body["TaskMembers"]);
        Assert.Equal("u1", (string)member["UserId"]);
        Assert.Equal("u1@example.com", (string)member["Email"]);
    }
}
