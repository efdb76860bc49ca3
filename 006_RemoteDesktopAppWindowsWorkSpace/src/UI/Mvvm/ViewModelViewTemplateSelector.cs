namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Shows a view model held as content (the shell's active content and overlay) in the view
/// <see cref="ViewModelViewMappings"/> maps it to; the view takes the view model as DataContext.
/// </summary>
public class ViewModelViewTemplateSelector : DataTemplateSelector {
    private readonly ViewModelViewMappings _mappings = new();

    public override DataTemplate? SelectTemplate(object? item, DependencyObject container) {
        if (item is null) {
            return null;
        }

        return new DataTemplate { VisualTree = new FrameworkElementFactory(this._mappings.GetViewType(item.GetType())) };
    }
}
