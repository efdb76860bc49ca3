using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

namespace RemoteDesktopApp.Tests.Background;

[Collection(StandInCollection.Name)]
public sealed class FeedbackTests(StandInServer standIn)
{
    /// <summary>The feedback service's rendering and ingestion endpoints, on the stand-in.</summary>
    private sealed class StandInFeedbackEndpoints(string baseUrl) : IApertureEndpointConfig
    {
        public ApertureEndpointMode Mode => ApertureEndpointMode.Beta;
        public string IngestionUrl => baseUrl + "/form";
        public string RenderingUrl => baseUrl + "/form/template";
    }

    [Fact]
    public async Task Survey_TemplateIsFetchedForTheLocale_AndTheFilledFormIsSubmittedWithItsMetadata()
    {
        using var s = new BackgroundServices(standIn);
        // As AppBootstrap registers them, with the pre-session context the main window submits with.
        var client = new ApertureClient(s.Logger, new StandInFeedbackEndpoints(standIn.BaseUrl));
        var feedback = new ApertureFeedbackService(s.Logger, client);
        var context = new PreSessionFeedbackContextProvider(s.Store, s.Session).BuildContext();

        var template = await client.GetFormTemplateAsync("Springboard", "SpringboardUserFeedback", "2.0.0", "de_DE");
        Assert.Equal("de", template.Locale);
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
        var metadata = submitted["metadataList"]!.AsArray().ToDictionary(m => (string)m!["key"]!, m => (string?)m!["value"]);
        Assert.Equal(ClientVersionHelper.GetClientVersion(), metadata["ClientVersion"]);
        Assert.Equal("Windows", metadata["Platform"]);
        Assert.Equal("SLbeta", metadata["Region"]);
    }
}
