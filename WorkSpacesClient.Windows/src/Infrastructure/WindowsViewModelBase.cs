/*
 * Base class for Windows view models. It holds a presenter reference, a close-permission hook that
 * allows closing by default, and the standard dispose pattern, which runs OnDispose once.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Windows.Infrastructure
{
    public class WindowsViewModelBase<TPresenterInput> : ObservableObject, IPresenterOutputBase, IDisposable where TPresenterInput : class
    {
        protected TPresenterInput? Presenter;

        private bool disposedValue;

        public virtual void SetPresenter(TPresenterInput? input)
        {
            this.Presenter = input;
        }

        public virtual bool WindowShouldClose()
        {
            return true;
        }

        public virtual void OnDispose()
        {
            // Clears the presenter reference; an override that does not call base keeps it.
            if (Presenter != null)
                Presenter = null;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposedValue flag makes repeated Dispose calls no-ops after the first.
            if (!disposedValue)
            {
                // OnDispose runs only on an explicit Dispose call, never when disposing is false.
                if (disposing)
                {
                    OnDispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
