/*
 * Code-behind for a WPF user control that displays a list of form questions: anything bound to its
 * ItemsSource property is handed straight to the QuestionsList element declared in the control's
 * XAML.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.SwitchBackSurveyUseCase.Controls
{
    public partial class ApertureFormControl : UserControl
    {
        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty ItemsSourceProperty =
            System.Windows.DependencyProperty.Register(
                nameof(ItemsSource),
                typeof(System.Collections.IEnumerable),
                typeof(ApertureFormControl),
                new System.Windows.FrameworkPropertyMetadata(null, OnItemsSourceChanged));

        public ApertureFormControl()
        {
            InitializeComponent();
        }

        private static void OnItemsSourceChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var control = (ApertureFormControl)d;
            // This runs only when the value actually changes (the default is null), so
            // QuestionsList always holds whatever ItemsSource holds, including null.
            control.QuestionsList.ItemsSource = control.ItemsSource;
        }
    }
}
