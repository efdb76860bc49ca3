using System.Windows;
using System.Windows.Controls;

using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Controls
{
    /// <summary>
    /// Selects a <see cref="DataTemplate"/> for a <see cref="QuestionViewModel"/> based on the
    /// runtime <see cref="Response"/> variant. The question intake form renderer
    /// dispatches every parser-supported <see cref="ResponseType"/> to a distinct visual
    /// element type — no fallback to a generic "unsupported" placeholder is permitted.
    /// </summary>
    public sealed class ApertureResponseTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? TextTemplate { get; set; }

        public DataTemplate? TextAreaTemplate { get; set; }

        public DataTemplate? SelectResponseTemplate { get; set; }

        public DataTemplate? MultiSelectTemplate { get; set; }

        public DataTemplate? RadioTemplate { get; set; }

        public DataTemplate? CheckBoxTemplate { get; set; }

        public DataTemplate? RatingTemplate { get; set; }

        public DataTemplate? FileUploadTemplate { get; set; }

        /// <summary>
        /// Anything that is not a QuestionViewModel, or an unrecognised response type, falls back
        /// to the base selector. A template property left unset returns null for its response type.
        /// </summary>
        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            if (item is not QuestionViewModel vm)
            {
                return base.SelectTemplate(item, container);
            }

            // Match is on runtime type, so a subtype of a listed response gets its base type's
            // template, depending on arm order.
            return vm.Response switch
            {
                TextResponse  => TextTemplate,
                TextAreaResponse => TextAreaTemplate,
                SelectResponse => SelectResponseTemplate,
                MultiSelectResponse => MultiSelectTemplate,
                RadioResponse => RadioTemplate,
                CheckBoxResponse => CheckBoxTemplate,
                RatingResponse => RatingTemplate,
                FileUploadResponse => FileUploadTemplate,
                _ => base.SelectTemplate(item, container),
            };
        }
    }
}
