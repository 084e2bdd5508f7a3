/*
 * One test sends an activity consent update for a seeded meeting. It checks that the command
 * answers 200 with no validation errors and that the stored MeetingStatus changes from Pending to
 * Accepted.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class ActivityConsentTests : JobTestBase
{
    public ActivityConsentTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task ActivityConsentUpdate_sets_the_meeting_status()
    {
        // A fresh GUID id lets the Find below match exactly this meeting document.
        var meetingId = Guid.NewGuid().ToString();
        await Coll("MeetingDetails").InsertOneAsync(new BsonDocument { { "_id", meetingId }, { "CreatedBy", UserId }, { "MeetingStatus", "Pending" } });

        var (status, body) = await Send("ActivityConsentUpdateCommand", new { MeetingDetailId = meetingId, MeetingStatus = "Accepted" });

        Assert.Equal(200, status);
        Assert.Empty(body["Errors"]["Errors"]);
        Assert.Equal("Accepted", (await Coll("MeetingDetails").Find(new BsonDocument("_id", meetingId)).SingleAsync())["MeetingStatus"].AsString);
    }
}
