/*
 * Maps each view model type to the view type NavigationService instantiates for it. Lookups match
 * the exact runtime type, so an unregistered type, including a subclass of a registered view
 * model, throws KeyNotFoundException.
 */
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

    public Type GetViewType(Type viewModelType) {
        if (!this._mappings.TryGetValue(viewModelType, out var viewType)) {
            throw new KeyNotFoundException($"No view mapping registered for ViewModel type: {viewModelType.Name}");
        }

        return viewType;
    }

    private void PopulateMapper() {
        // Dictionary.Add throws on a duplicate key, so registering the same view model twice fails
        // when the mappings are constructed.
        this._mappings.Add(typeof(RegistrationViewModel), typeof(RegistrationView));
        this._mappings.Add(typeof(PostRegistrationShellViewModel), typeof(PostRegistrationShellView));
    }
}
