/*
 * Chooses the WPF data template for a survey question by the runtime type of its response:
 * multi-select, rating, text-area or text. Each type maps to one of the settable template
 * properties. Items that are not question view models, and unmatched response types, fall back to
 * the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using WorkSpacesClient.Common.Services.Aperture.Models;
using WorkSpacesClient.Windows.UseCases.SwitchBackSurveyUseCase.ViewModels;

namespace WorkSpacesClient.Windows.UseCases.SwitchBackSurveyUseCase.Controls;

public sealed class ApertureResponseTemplateSelector : DataTemplateSelector
{
    public DataTemplate MultiSelectTemplate { get; set; }

    public DataTemplate RatingTemplate { get; set; }

    public DataTemplate TextAreaTemplate { get; set; }

    public DataTemplate TextTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is not QuestionViewModel questionViewModel) return base.SelectTemplate(item, container);

        // Type patterns are tried top to bottom, and a null Response matches none of them, so it
        // reaches the base fallback.
        return questionViewModel.Response switch
        {
            MultiSelectResponse => MultiSelectTemplate,
            RatingResponse => RatingTemplate,
            TextAreaResponse => TextAreaTemplate,
            TextResponse => TextTemplate,
            _ => base.SelectTemplate(item, container)
        };
    }
}
