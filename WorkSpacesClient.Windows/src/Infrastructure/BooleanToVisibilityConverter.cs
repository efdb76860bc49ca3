/*
 * Binding converter where true shows an element and false collapses it, taking no layout space.
 */
using System.Windows;

namespace WorkSpacesClient.Windows.Infrastructure
{
    public sealed class BooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public BooleanToVisibilityConverter() : 
            base(Visibility.Visible, Visibility.Collapsed) { }
    }
}
