/*
 * Backs the streaming settings dialog, which edits the high-DPI flag. ShowCurrentSettings keeps
 * the presenter's settings as a baseline and copies the flag into the editable property. IsChanged
 * compares the two. Save clones the baseline, applies the edited flag, awaits the presenter's save
 * and closes. Cancel closes without saving.
 */
using System;
using System.Threading.Tasks;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.StreamingSettingsUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.StreamingSetttingsUseCase;

public class StreamingSettingsViewModel : DialogViewModelBase<IStreamingSettingsPresenterInput>,
    IStreamingSettingsPresenterOutput
{
    private bool _isHighDpiMode;
    private string _highDpiHelpUrl;

    public StreamingSettingsViewModel()
    {
        CancelCommand = new RelayCommand(CloseWindow);
        SaveCommand = new RelayCommand(Save);
    }

    private StreamingSettings _currentSettings { get; set; }

    public override string DialogTitle => LocalizedStrings.STREAMING_SETTINGS_DIALOG_TITLE;

    public RelayCommand CancelCommand { get; }

    public RelayCommand SaveCommand { get; }

    public bool IsHighDpiMode
    {
        get => _isHighDpiMode;
        set
        {
            SetProperty(ref _isHighDpiMode, value);
            // IsChanged is computed, so its change must be raised by hand whenever the flag is
            // set.
            OnPropertyChanged(nameof(IsChanged));
        }
    }

    public string HighDpiHelpUrl
    {
        get => _highDpiHelpUrl;
        set => SetProperty(ref _highDpiHelpUrl, value);
    }

    public bool IsChanged
    {
        get
        {
            var currentHighDpiValue = _currentSettings?.IsHighDpiMode;
            // With no settings shown yet, the baseline is a null bool?, which never equals a bool,
            // so IsChanged is true.
            return currentHighDpiValue != IsHighDpiMode;
        }
    }

    public void ShowCurrentSettings(StreamingSettings settings)
    {
        _currentSettings = settings;
        // Writes the field directly and raises both notifications, so the view shows the new
        // baseline with IsChanged false.
        _isHighDpiMode = _currentSettings.IsHighDpiMode;
        OnPropertyChanged(nameof(IsHighDpiMode));
        OnPropertyChanged(nameof(IsChanged));
    }

    public void Close()
    {
        CloseDialog();
    }
    
    private async void Save()
    {
        // Requires ShowCurrentSettings to have run first. Cloning leaves the stored baseline
        // untouched while the edited copy is saved.
        var clonedSettings = _currentSettings.DeepClone();
        clonedSettings.IsHighDpiMode = IsHighDpiMode;

        // ConfigureAwait(true) resumes on the captured UI context, so CloseDialog runs on the
        // dispatcher thread.
        await Presenter.SaveSettings(clonedSettings).ConfigureAwait(true);
        CloseDialog();
    }

    private void CloseWindow()
    {
        CloseDialog();
    }

    public void SetHelpUrl(string url)
    {
        HighDpiHelpUrl = url;
    }
}
