/*
 * Backs the shell window with two commands: one asks the presenter to open registration
 * management, the other forwards clicks to the experience-switch presenter. The switch link's
 * visibility and text are read live from that presenter. Its property-change notifications are
 * re-raised here under the same names, so bindings refresh.
 */
using System.ComponentModel;
using WorkSpacesClient.Common.UseCases.ShellUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.Windows.UseCases.ClientExperiencePolicyUseCase;

namespace WorkSpacesClient.Windows.UseCases.ShellUseCase;

public class ShellViewModel : WindowsViewModelBase<IShellPresenterInput>, IShellPresenterOutput
{
    private readonly IExperienceSwitchPresenter _experienceSwitch;

    public ShellViewModel(IExperienceSwitchPresenter experienceSwitch)
    {
        ManageRegistrationsCommand = new RelayCommand(NavigateToManageRegistrations);
        // The lambda reads _experienceSwitch only when the command runs, so assigning the field
        // after this line is fine.
        SwitchExperienceCommand = new RelayCommand(() => _experienceSwitch.OnUserClickedSwitch());

        _experienceSwitch = experienceSwitch;
        _experienceSwitch.PropertyChanged += OnExperienceSwitchPropertyChanged;
    }

    private void NavigateToManageRegistrations()
    {
        Presenter.NavigateToManageRegistrations();
    }

    public RelayCommand ManageRegistrationsCommand { get; set; }

    public RelayCommand SwitchExperienceCommand { get; }

    /// <summary>
    /// False when _experienceSwitch is null or its flag is false.
    /// </summary>
    public bool ShowExperienceLink => _experienceSwitch is { ShowExperienceLink: true };

    public string ExperienceLinkText => _experienceSwitch?.ExperienceLinkText;

    private void OnExperienceSwitchPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Relies on the switch presenter using the same property names as this view model; other
        // names are ignored.
        if (e.PropertyName == nameof(ShowExperienceLink))
        {
            OnPropertyChanged(nameof(ShowExperienceLink));
        }
        else if (e.PropertyName == nameof(ExperienceLinkText))
        {
            OnPropertyChanged(nameof(ExperienceLinkText));
        }
    }
}
