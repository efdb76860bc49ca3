using System;
using System.ComponentModel;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Services.Localization.LocalizedStrings;
using WorkSpacesClient.Common.UseCases.BaseTransitionPageUseCase;

namespace WorkSpacesClient.Windows.Infrastructure.Dialog
{
    public abstract class DialogViewModelBase<TPresenterInput> : WindowsViewModelBase<TPresenterInput>
        where TPresenterInput : class
    {
        /// <summary>
        /// Null until SetDialogWindow is called; the title and close calls below need it set first.
        /// </summary>
        private IDialogWindow _dialogWindow;
        public abstract string DialogTitle { get; }

        public event EventHandler? OnDialogWindowClosed;

        protected DialogViewModelBase()
        {
            // Subscribes to a static event, so the manager keeps this instance referenced for as
            // long as the subscription remains.
            LocalizationManager.PropertyChanged += OnLanguageChanged;
        }
        protected virtual void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
        {
            // Refreshes the title in the current language; a language change before
            // SetDialogWindow is skipped.
            _dialogWindow?.SetTitle(DialogTitle);
        }
        /// <summary>
        /// Injected with the generic dialog view and on load
        /// we subscribe to the window's Closed event. This
        /// allows us to dispatch an event.
        /// 
        /// This is how we alert the parent dialog service that this
        /// dialog has closed.
        /// </summary>
        /// <param name="window"></param>
        public virtual void SetDialogWindow(IDialogWindow window)
        {
            _dialogWindow = window;

            LocalizationManager.PropertyChanged -= OnLanguageChanged;
            LocalizationManager.PropertyChanged += OnLanguageChanged;

            if (window is DialogWindow fullWindow)
            {
                // Removing before adding keeps a repeated SetDialogWindow call from attaching the
                // handler twice.
                fullWindow.Closed -= DialogWindow_Closed;
                fullWindow.Closed += DialogWindow_Closed;
            }
        }

        /// <summary>
        /// Event handler that simply fires an event so the
        /// dialog service can dispose of the instance
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DialogWindow_Closed(object? sender, EventArgs e)
        {
            LocalizationManager.PropertyChanged -= OnLanguageChanged;

            //alert the parent dialog service we are done
            if (OnDialogWindowClosed != null)
                OnDialogWindowClosed.Invoke(sender, e);
        }

        protected void CloseDialog()
        {
            // Requires SetDialogWindow to have run first.
            _dialogWindow.CloseWindow();
        }
    }
}
