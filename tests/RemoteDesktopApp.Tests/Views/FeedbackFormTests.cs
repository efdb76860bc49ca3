/*
 * Drives QuestionViewModel for each response type the way a user would (stars, picks, text,
 * checkboxes) and checks the values BuildSubmissionResponse yields. It also checks radio
 * exclusivity, dropping a multi-select option, rating stars with their required flag, and the text
 * length counter.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Controls;

namespace RemoteDesktopApp.Tests.Views;

/// <summary>
/// The feedback form's renderer keeps one <see cref="QuestionViewModel"/> per question; on submit
/// each answered question's <see cref="QuestionViewModel.BuildSubmissionResponse"/> goes into the form.
/// </summary>
public class FeedbackFormTests
{
    /// <summary>
    /// Wraps one question with Pii false; the response type decides which input the view model
    /// offers.
    /// </summary>
    private static QuestionViewModel Question(string text, Response response) =>
        new(new Question { QuestionText = text, Response = response, Pii = false });

    /// <summary>
    /// Labels are the upper-cased values so Label and Value differ; the submitted answers carry the
    /// Value ("b", not "B").
    /// </summary>
    private static List<Option> Options(params string[] values) =>
        values.Select(v => new Option { Label = v.ToUpperInvariant(), Value = v }).ToList();

    [Fact]
    public void AnswersBecomeTheSubmittedResponses()
    {
        var rating = Question("rating", new RatingResponse { ColumnLabels = new[] { "1", "2", "3", "4", "5" } });
        var category = Question("category", new SelectResponse { Options = Options("bug", "idea") });
        var details = Question("details", new TextAreaResponse());
        var radio = Question("radio", new RadioResponse { Options = Options("a", "b") });
        var multi = Question("multi", new MultiSelectResponse { Options = Options("x", "y", "z") });
        var skipped = Question("skipped", new TextResponse());

        // Star 4 on a five-column scale is submitted as the string "4".
        rating.SetStarCommand.Execute(4);
        category.StringValue = "idea";
        details.StringValue = "slow start";
        radio.Options[1].IsSelected = true;
        multi.Options[0].IsSelected = true;
        multi.Options[2].IsSelected = true;

        // HasUserValue drops skipped, the TextResponse nobody touched, the same way the form
        // leaves out unanswered questions.
        var answered = new[] { rating, category, details, radio, multi, skipped }.Where(q => q.HasUserValue).ToList();

        Assert.DoesNotContain(skipped, answered);
        Assert.Equal(new[] { "4" }, ((RatingResponse)rating.BuildSubmissionResponse()).ProvidedValues);
        Assert.Equal("idea", ((SelectResponse)category.BuildSubmissionResponse()).ProvidedValue);
        Assert.Equal("slow start", ((TextAreaResponse)details.BuildSubmissionResponse()).ProvidedValue);
        Assert.Equal("b", ((RadioResponse)radio.BuildSubmissionResponse()).ProvidedValue);
        // Options are submitted in their own order: selecting x and z gives [x, z].
        Assert.Equal(new[] { "x", "z" }, ((MultiSelectResponse)multi.BuildSubmissionResponse()).ProvidedValues);
    }

    [Fact]
    public void RadioIsExclusiveAndUncheckingAMultiSelectOptionDropsIt()
    {
        var radio = Question("radio", new RadioResponse { Options = Options("a", "b") });
        radio.Options[0].IsSelected = true;
        // Selecting b clears a, so StringValue follows the last radio choice.
        radio.Options[1].IsSelected = true;
        Assert.False(radio.Options[0].IsSelected);
        Assert.Equal("b", radio.StringValue);

        var multi = Question("multi", new MultiSelectResponse { Options = Options("x", "y") });
        multi.Options[0].IsSelected = true;
        multi.Options[1].IsSelected = true;
        // Unchecking x after checking x and y leaves only y.
        multi.Options[0].IsSelected = false;
        Assert.Equal(new[] { "y" }, multi.StringValues);
    }

    [Fact]
    public void RatingIsRequiredAndFillsItsStars()
    {
        // A RatingResponse with no ColumnLabels still shows five stars and counts as required
        // while unanswered.
        var rating = Question("rating", new RatingResponse());
        Assert.True(rating.HasMissingRequired);

        // PreviewStars(2) marks the first two of the five stars as preview, as when the pointer
        // hovers over star 2.
        rating.PreviewStars(2);
        Assert.Equal(new[] { true, true, false, false, false }, rating.Stars.Select(s => s.IsPreview));

        rating.SetStarCommand.Execute(3);
        Assert.False(rating.HasMissingRequired);
        Assert.Equal(new[] { true, true, true, false, false }, rating.Stars.Select(s => s.IsFilled));
    }

    [Fact]
    public void TextAreaOverItsLimitIsFlagged()
    {
        var details = Question("details", new TextAreaResponse { MaxLength = 5 });
        // Six characters against MaxLength 5 is one over, so the counter shows OverLimit.
        details.StringValue = "123456";
        Assert.True(details.IsOverTextLimit);
        Assert.Equal(CounterState.OverLimit, details.CounterDisplayState);
    }
}
