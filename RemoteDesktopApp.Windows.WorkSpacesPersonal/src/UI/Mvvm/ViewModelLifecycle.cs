namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Kept as an explicit helper rather than baking the FROM→TO ordering into
/// <see cref="NavigationViewModelBase"/> so nested child view model swaps (e.g. the
/// <c>PostRegistrationShellViewModel</c> content host) can drive the same strict
/// ordering contract without re-deriving it at every call site.
/// </summary>
internal static class ViewModelLifecycle {
    /// <summary>
    /// Awaits FROM fully before TO starts, so the incoming view model never runs alongside a
    /// half-closed outgoing one.
    /// </summary>
    public static async Task TransitionAsync(
        NavigationViewModelBase? outgoing,
        NavigationViewModelBase incoming,
        Dictionary<string, object>? parameters) {
        if (outgoing != null) {
            await outgoing.OnNavigatedFrom().ConfigureAwait(true);
        }

        // A null parameter set is passed through as null here, unlike NavigationService, which
        // substitutes an empty dictionary.
        await incoming.OnNavigatedTo(parameters!).ConfigureAwait(true);
    }
}
