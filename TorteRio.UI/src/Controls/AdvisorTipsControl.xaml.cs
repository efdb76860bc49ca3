/*
 * Scrolls a chat list so a newly added entry's top lines up with the top of the viewport. On each
 * DataContext change the control unhooks from the previous collection, then uses reflection to
 * find a ChatHistory property raising collection changes and subscribes to it. An add notification
 * queues the scroll on the dispatcher, where the item's position inside ChatScroller fixes the
 * target offset.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TorteRio.UI.Controls
{
    public partial class AdvisorTipsControl : UserControl
    {
        public static readonly DependencyProperty EmptyStateTitleProperty =
            DependencyProperty.Register(nameof(EmptyStateTitle), typeof(string), typeof(AdvisorTipsControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty EmptyStateDescriptionProperty =
            DependencyProperty.Register(nameof(EmptyStateDescription), typeof(string), typeof(AdvisorTipsControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty QuestionLabelProperty =
            DependencyProperty.Register(nameof(QuestionLabel), typeof(string), typeof(AdvisorTipsControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty AnswerLabelProperty =
            DependencyProperty.Register(nameof(AnswerLabel), typeof(string), typeof(AdvisorTipsControl),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// The collection currently subscribed to, or null; kept so its handler can be removed
        /// later.
        /// </summary>
        private INotifyCollectionChanged _chatHistoryCollection;

        public string EmptyStateTitle
        {
            get => (string)GetValue(EmptyStateTitleProperty);
            set => SetValue(EmptyStateTitleProperty, value);
        }

        public string EmptyStateDescription
        {
            get => (string)GetValue(EmptyStateDescriptionProperty);
            set => SetValue(EmptyStateDescriptionProperty, value);
        }

        public string QuestionLabel
        {
            get => (string)GetValue(QuestionLabelProperty);
            set => SetValue(QuestionLabelProperty, value);
        }

        public string AnswerLabel
        {
            get => (string)GetValue(AnswerLabelProperty);
            set => SetValue(AnswerLabelProperty, value);
        }

        public AdvisorTipsControl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching first keeps at most one subscription, and the old collection stops holding
            // this control through its handler.
            DetachCollectionHandler();
            AttachCollectionHandler(e.NewValue);
        }

        private void AttachCollectionHandler(object viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            // Matched by name only; if the property is missing or its value raises no collection
            // changes, no handler is attached and auto-scroll stays off.
            var prop = viewModel.GetType().GetProperty("ChatHistory");
            if (prop?.GetValue(viewModel) is INotifyCollectionChanged notifyCollection)
            {
                _chatHistoryCollection = notifyCollection;
                _chatHistoryCollection.CollectionChanged += OnChatHistoryChanged;
            }
        }

        private void DetachCollectionHandler()
        {
            if (_chatHistoryCollection != null)
            {
                _chatHistoryCollection.CollectionChanged -= OnChatHistoryChanged;
                _chatHistoryCollection = null;
            }
        }

        private void OnChatHistoryChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions with a known index scroll; for a batch add, only the first new item,
            // at NewStartingIndex, is targeted.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0)
            {
                var newItemIndex = e.NewStartingIndex;
                // Loaded priority runs after layout and rendering work, so the new item's
                // container normally exists by then.
                Dispatcher.InvokeAsync(() => ScrollItemToTop(newItemIndex), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        private void ScrollItemToTop(int index)
        {
            var container = ChatItems.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
            if (container == null)
            {
                // With no container, for example an item not yet generated, the list scrolls to
                // its end instead.
                ChatScroller.ScrollToEnd();
                return;
            }

            var point = container.TransformToAncestor(ChatScroller).Transform(new Point(0, 0));
            double currentOffset = ChatScroller.VerticalOffset;
            // The transformed point is the item's top relative to the visible top, so adding the
            // current offset gives an absolute one. Example: offset 300 and item 120 below give
            // 420.
            double targetOffset = currentOffset + point.Y;
            
            ChatScroller.ScrollToVerticalOffset(targetOffset);
        }
    }
}
