/*
 * Extends BaseDialogService by storing three collaborators supplied through the constructor (an
 * Autofac lifetime scope, the view-model-to-view mapper and the main window) in readonly fields
 * that are set once and never reassigned.
 */
using Autofac;
using System.Windows;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.Infrastructure.Dialog
{
    public class DialogService : BaseDialogService
    {
        readonly ILifetimeScope _lifetimeScope;
        private readonly ViewToViewModelMapper _viewToViewModelMapper;
        private readonly IMainWindow _mainWindow;

        public DialogService(ILifetimeScope lifetimeScope, ViewToViewModelMapper viewToViewModelMapper, IMainWindow mainWindow) 
        {
            _lifetimeScope = lifetimeScope;
            _viewToViewModelMapper = viewToViewModelMapper;
            _mainWindow = mainWindow;
        }

    }
}
