// Stand-in for the feedback survey service: GET /form/template answers the template of the data file
// chosen by the category, name, version and locale headers (a locale such as en_US falls back to its
// language, en); POST /form takes a filled form for a known template, keeps it (GET /standin/received,
// "Feedback") and answers its id.
using System.Text.Json.Nodes;

namespace ServiceStandIn;

internal static class FeedbackEndpoints
{
    public static void Map(WebApplication app, StandInState state)
    {
        app.MapGet("/form/template", (HttpRequest request) =>
        {
            var headers = request.Headers;
            var locale = headers["locale"].ToString();
            lock (state.Gate)
            {
                var candidates = state.Data.FeedbackTemplates.Where(t =>
                    t.Category == headers["category"].ToString() &&
                    t.Name == headers["name"].ToString() &&
                    t.Version == headers["version"].ToString()).ToList();
                var language = locale.Split('_', '-')[0];
                var found = candidates.FirstOrDefault(t => string.Equals(t.Locale, locale, StringComparison.OrdinalIgnoreCase))
                    ?? candidates.FirstOrDefault(t => string.Equals(t.Locale, language, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                {
                    return Results.NotFound(new { message = "No such form template" });
                }
                var template = (JsonObject)found.Template.DeepClone();
                template["category"] = found.Category;
                template["name"] = found.Name;
                template["version"] = found.Version;
                template["locale"] = found.Locale;
                return Results.Content(template.ToJsonString(), "application/json");
            }
        });

        app.MapPost("/form", async (HttpRequest request) =>
        {
            var form = await Wire.ReadJson(request);
            lock (state.Gate)
            {
                var known = form != null && state.Data.FeedbackTemplates.Any(t =>
                    t.Category == Wire.Str(form, "category") &&
                    t.Name == Wire.Str(form, "name") &&
                    t.Version == Wire.Str(form, "version"));
                if (!known || form!["customerResponses"] is not JsonArray)
                {
                    return Results.BadRequest(new { message = "Unknown form or no customerResponses" });
                }
                var id = Guid.NewGuid().ToString();
                var kept = (JsonObject)form.DeepClone();
                kept["id"] = id;
                state.Feedback.Add(kept);
                return Wire.Json(new { id });
            }
        });
    }
}
