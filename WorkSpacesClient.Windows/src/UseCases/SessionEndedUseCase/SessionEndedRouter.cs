/*
 * Routes the session-ended screen to its next step. Reconnect goes to the authentication manager.
 * Login and registration go to the navigation service, which opens the pre-session or registration
 * screen.
 */
using WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.SessionEndedUseCase;
using WorkSpacesClient.Common.UseCases.Authenticate;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;

namespace WorkSpacesClient.Windows.UseCases.SessionEndedUseCase;

public class SessionEndedRouter : ISessionEndedRouter
{
    private readonly INavigationService _navigationService;
    private readonly IAuthenticateManager _authManager;

    public SessionEndedRouter(INavigationService navigationService, IAuthenticateManager authManager)
    {
        _navigationService = navigationService;
        _authManager = authManager;
    }

    /// <summary>
    /// Reconnect does not call the navigation service; it only asks the authentication manager to
    /// begin reauthentication.
    /// </summary>
    public void NavigateToReconnect()
    {
        _authManager.BeginReauthenticate();
    }

    /// <summary>
    /// Opens the pre-session screen, identified by its view model, presenter and presenter input
    /// and output interfaces.
    /// </summary>
    public void NavigateToLogin()
    {
        _navigationService
            .NavigateTo<BeginPreSessionViewModel, BeginPreSessionPresenter, IBeginPreSessionPresenterInput,
                IBeginPreSessionPresenterOutput>();
    }

    public void NavigateToRegistration()
    {
        _navigationService
            .NavigateTo<RegistrationViewModel, RegistrationPresenter, IRegistrationPresenterInput,
                IRegistrationPresenterOutput>();
    }
}
