namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

using System;
using System.Collections.Generic;

using ViewModels;
using ViewModels.InSession;
using Views;
using Views.InSession;

public class ViewModelViewMappings {
    private readonly Dictionary<Type, Type> _mappings = new();

    public ViewModelViewMappings() {
        PopulateMapper();
    }

    /// <summary>
    /// Lookups are by exact type; a subclass of a registered view model is not matched and throws.
    /// </summary>
    public Type GetViewType(Type viewModelType) {
        if (!this._mappings.TryGetValue(viewModelType, out var viewType)) {
            throw new KeyNotFoundException($"No view mapping registered for ViewModel type: {viewModelType.Name}");
        }

        return viewType;
    }

    /// <summary>
    /// The top-level views, then the content and overlays the shell shows (resolved through
    /// <see cref="ViewModelViewTemplateSelector"/>). A second Add for the same type throws.
    /// </summary>
    private void PopulateMapper() {
        this._mappings.Add(typeof(RegistrationViewModel), typeof(RegistrationView));
        this._mappings.Add(typeof(PostRegistrationShellViewModel), typeof(PostRegistrationShellView));
        this._mappings.Add(typeof(SsoAuthViewModel), typeof(SsoAuthView));
        this._mappings.Add(typeof(WebViewAuthViewModel), typeof(WebViewAuthView));
        this._mappings.Add(typeof(ConnectionProgressViewModel), typeof(ConnectionProgressView));
        this._mappings.Add(typeof(PostAuthErrorViewModel), typeof(PostAuthErrorView));
        this._mappings.Add(typeof(DisconnectedViewModel), typeof(DisconnectedView));
        this._mappings.Add(typeof(WorkspaceSwitchingViewModel), typeof(WorkspaceSwitchingView));
        this._mappings.Add(typeof(WorkspaceSelectorViewModel), typeof(WorkspaceSelectorView));
        this._mappings.Add(typeof(AddWorkspaceViewModel), typeof(AddWorkspaceView));
    }
}
