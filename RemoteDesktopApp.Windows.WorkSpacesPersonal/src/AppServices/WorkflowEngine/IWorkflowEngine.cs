/*
 * Starts a definition and returns its execution handle; the context argument may be null.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;

public interface IWorkflowEngine
{
    IWorkflowExecution Start(IWorkflowDefinition definition, IWorkflowContext? context = null);
}
