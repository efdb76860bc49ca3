using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Startup;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

namespace RemoteDesktopApp.Tests.Background;

[Collection(ProgramContainerCollection.Name)]
public sealed class FeedbackTests(StandInServer standIn)
{
    [Fact]
    public async Task Survey_TemplateIsFetchedForTheLocale_AndTheFilledFormIsSubmittedWithItsMetadata()
    {
        using var s = new ProgramServices(standIn);
        // With the pre-session context the main window submits with.
        var client = s.Get<IApertureClient>();
        var feedback = s.Get<IFeedbackService>();
        var context = s.Get<IFeedbackContextProvider>().BuildContext();

        // The template is requested for de_DE and is expected to come back with locale de.
        var template = await client.GetFormTemplateAsync("Springboard", "SpringboardUserFeedback", "2.0.0", "de_DE");
        Assert.Equal("de", template.Locale);
        // Single requires the template to hold exactly one text-area question.
        var comment = template.Questions.Single(q => q.Response is TextAreaResponse);
        var form = new Form
        {
            Category = template.Category, Name = template.Name, Version = template.Version, Locale = template.Locale,
            CustomerResponses = new[]
            {
                new CustomerResponse
                {
                    Question = comment.QuestionText, Pii = comment.Pii,
                    Response = (TextAreaResponse)comment.Response with { ProvidedValue = s.Session.SessionId },
                },
            },
        };

        Assert.True(await feedback.SubmitFeedbackAsync(form, context));

        var submitted = (await standIn.ReceivedAsync("Feedback"))
            .Single(f => f!["customerResponses"]!.ToJsonString().Contains(s.Session.SessionId!))!;
        // Turns the metadata key/value list into a dictionary; a repeated key would throw here.
        var metadata = submitted["metadataList"]!.AsArray().ToDictionary(m => (string)m!["key"]!, m => (string?)m!["value"]);
        Assert.Equal(ClientVersionHelper.GetClientVersion(), metadata["ClientVersion"]);
        Assert.Equal("Windows", metadata["Platform"]);
        // SLbeta matches the region of the registration that ProgramServices saves.
        Assert.Equal("SLbeta", metadata["Region"]);
    }
}
