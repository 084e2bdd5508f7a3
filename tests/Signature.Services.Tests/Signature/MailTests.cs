/*
 * Checks the meeting consent and sign-up confirmation commands by their responses. For the consent
 * mail it also checks the EnqueueMail calls that appear in the fixture's platform services log.
 * Each attendee yields one queued mail, and whether the yes links are carried depends on the
 * purpose.
 */
using Xunit;

namespace Signature.Services.Tests.Signature;

[Collection("service")]
public class MailTests
{
    private readonly ServiceFixture _service;

    public MailTests(ServiceFixture service) => _service = service;

    [Theory]
    [InlineData("EventICS", true)]
    [InlineData("NotifyRemovedGuest", false)]
    public async Task MeetingConsentEmail_enqueues_one_mail_per_attendee(string purpose, bool withLinks)
    {
        var seed = new Seed(_service);
        // A unique subject lets the filter below pick out only this run's mails from a log that
        // other tests on the shared fixture also write to.
        var subject = "Meeting " + Guid.NewGuid();
        var attendees = new[] { new { Email = "a1@acme.test", YesUrl = "http://yes/1" }, new { Email = "a2@acme.test", YesUrl = "http://yes/2" } };
        var (status, body) = await _service.Send("commands", "MeetingConsentEmailCommand", new { Purpose = purpose, MeetingSubject = subject, MeetingLink = "http://meet/1", Attendees = attendees }, seed.Context());
        Assert.Equal(200, status);
        Assert.Empty(body["Errors"]["Errors"]);
        var mails = _service.PlatformServicesLog.Split('\n').Where(l => l.Contains("/MailService/MailCommand/EnqueueMail") && l.Contains(subject)).ToList();
        Assert.Equal(2, mails.Count);
        // Mails are expected in attendee order, each addressed through TemplateObjectKeys to one
        // attendee; the second attendee's yes URL appears only for EventICS.
        Assert.Contains("\"TemplateObjectKeys\":[\"a1@acme.test\"]", mails[0]);
        Assert.Contains($"\"Purpose\":\"{purpose}\"", mails[1]);
        Assert.Equal(withLinks, mails[1].Contains("http://yes/2"));
    }

    [Fact]
    public async Task MeetingConsentEmail_without_attendees_is_not_acceptable()
    {
        var (status, body) = await _service.Send("commands", "MeetingConsentEmailCommand", new { Purpose = "EventICS", Attendees = Array.Empty<object>() }, new Seed(_service).Context());
        Assert.Equal(200, status);
        // The refusal arrives inside a 200 response as HttpStatusCode 406, with the message text
        // kept exactly as the service writes it.
        Assert.Equal(406, (int)body["HttpStatusCode"]);
        Assert.Equal("Maximum number of emails are accept  10", (string)body["Errors"]["Errors"][0]["ErrorMessage"]);
    }

    [Fact]
    public async Task SignUpConfirmation_hands_the_command_to_the_campaign_queue()
    {
        var (status, body) = await _service.Send("commands", "SignUpConfirmationCommand", new { }, new Seed(_service).Context());
        Assert.Equal(200, status);
        Assert.True((bool)body);
    }
}
