/*
 * Replaces the main window's content with a new page for a view-model/presenter pair. It resolves
 * both from the Autofac lifetime scope and creates the UserControl that the mapper pairs with the
 * view model. It then links the view model and presenter to each other, publishes a navigation
 * event and makes the new presenter current. The presenter's use case starts only when the control
 * raises Loaded. The previously current presenter is disposed at the end of each navigation. Both
 * NavigateTo overloads go through one private method, which runs the optional callback after
 * wiring and before the use case begins.
 */
namespace WorkSpacesClient.Windows.Infrastructure
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using Autofac;
    using Common.Events;
    using Common.Infrastructure;
    using Common.Infrastructure.Diagnostics;

    public class NavigationService : INavigationService
    {
        private readonly ViewToViewModelMapper _viewToViewModelMapper;
        private readonly ILifetimeScope _lifetimeScope;
        private readonly IMainWindow _mainWindow;
        private readonly NavigatingEvent _navigatingEvent;
        /// <summary>
        /// Presenter of the page now shown. It is null until the first navigation, replaced on each
        /// navigation, and disposed when the next navigation finishes.
        /// </summary>
        private PresenterBase _currentPresenter;

        public NavigationService(ILifetimeScope lifetimeScope, IMainWindow mainWindow,
            ViewToViewModelMapper viewToViewModelMapper, NavigatingEvent navigatingEvent)
        {
            this._lifetimeScope = lifetimeScope;
            this._mainWindow = mainWindow;
            this._viewToViewModelMapper = viewToViewModelMapper;
            this._navigatingEvent = navigatingEvent;
        }

        public void NavigateTo<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>()
            where TViewModel : WindowsViewModelBase<TPresenterInput>, TPresenterOutput
            where TPresenter : PresenterBase<TPresenterOutput>, TPresenterInput
            where TPresenterInput : class, IPresenterInputBase
            where TPresenterOutput : class, IPresenterOutputBase
        {
            // A null callback means nothing runs between wiring and the start of the use case.
            this.InternalNavigateToAsync<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>(null);
        }

        public void NavigateTo<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>(Action<TViewModel, TPresenter> action)
            where TViewModel : WindowsViewModelBase<TPresenterInput>, TPresenterOutput
            where TPresenter : PresenterBase<TPresenterOutput>, TPresenterInput
            where TPresenterInput : class, IPresenterInputBase
            where TPresenterOutput : class, IPresenterOutputBase
        {
            this.InternalNavigateToAsync<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>(action);
        }

        private void InternalNavigateToAsync<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>(Action<TViewModel, TPresenter> action)
             where TViewModel : WindowsViewModelBase<TPresenterInput>, TPresenterOutput
             where TPresenter : PresenterBase<TPresenterOutput>, TPresenterInput
             where TPresenterInput : class, IPresenterInputBase
             where TPresenterOutput : class, IPresenterOutputBase
        {
            var presenter = this._lifetimeScope.Resolve<TPresenter>();
            var oldPresenter = this._currentPresenter;
            var viewModelType = typeof(TViewModel);
            var pageType = this._viewToViewModelMapper.GetPageTypeForViewModel(viewModelType);
            // An unmapped view model aborts here, before anything is shown, so the current page
            // and presenter stay as they were.
            if (pageType == null)
            {
                throw new Exception($"Mapping type for {viewModelType} is not a usercontrol");
            }
            // Example: a presenter type named LoginPresenter yields the automation id
            // "LoginFrame". Replace removes every occurrence of "Presenter" in the type name, not
            // just a suffix.
            string usecase = $"{typeof(TPresenter).Name.Replace("Presenter", "")}Frame";
            UserControl userControl = Activator.CreateInstance(pageType) as UserControl;
            var viewModel = this._lifetimeScope.Resolve<TViewModel>();
            userControl.DataContext = viewModel;
            userControl.SetValue(AutomationProperties.AutomationIdProperty, usecase);
            this._mainWindow.SetContent(userControl);
            // The view model reaches the presenter through TPresenterInput, and the presenter
            // reaches the view model through TPresenterOutput. The generic constraints guarantee
            // that each side implements the interface the other expects.
            viewModel.SetPresenter(presenter);
            presenter.SetInput(viewModel);
            Log.Info($"Navigating to Use Case {presenter.GetType()}");
            this._navigatingEvent.PublishNavigatingTo(presenter.GetType());
            this._currentPresenter = presenter;
            // The callback runs synchronously and before BeginUseCase, so it can seed state the
            // use case will read.
            if (action != null)
            {
                action(viewModel, presenter);
            }

            // BeginUseCase waits until the control is in the visual tree. ConfigureAwait(true)
            // keeps the continuation on the UI thread. Because the handler is async void, the
            // rethrown exception surfaces on the dispatcher rather than to NavigateTo's caller.
            userControl.Loaded += async (sender, args) =>
            {
                try
                {
                    await presenter.BeginUseCase().ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    Log.Error($"Fatal Error caught in {this.GetType()} - BeginUseCase of Presenter {presenter.GetType()} . {ex}");
                    throw;
                }
            };
            // The old presenter is disposed only after the new one is wired and current. On the
            // first navigation there is none.
            if (oldPresenter != null)
            {
                oldPresenter.Dispose();
            }
        }
    }

}
