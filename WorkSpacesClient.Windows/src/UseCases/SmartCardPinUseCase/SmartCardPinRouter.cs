/*
 * Routes the smart-card PIN screen back to the registration screen. Its navigation method asks the
 * navigation service for the registration view model and presenter pair. Both constructor
 * dependencies are stored for the router's lifetime.
 */
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Windows.InSession;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;

namespace WorkSpacesClient.Windows.UseCases.SmartCardPinUseCase;

public class SmartCardPinRouter : ISmartCardPinRouter
{
    private readonly INavigationService _navigationService;
    private readonly WindowsSessionFactory _sessionFactory;

    public SmartCardPinRouter(INavigationService navigationService, WindowsSessionFactory sessionFactory)
    {
        _navigationService = navigationService;
        _sessionFactory = sessionFactory;
    }

    /// <summary>
    /// Opens registration with no startup configuration passed to the presenter.
    /// </summary>
    public void NavigateToRegisterUsecase()
    {
        _navigationService
            .NavigateTo<RegistrationViewModel, RegistrationPresenter, IRegistrationPresenterInput,
                IRegistrationPresenterOutput>();
    }
}
