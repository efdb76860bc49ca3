/*
 * Handle to a running workflow: its current state, the shared context, a Completed task to await,
 * Cancel, and Dispose.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;

public interface IWorkflowExecution : IDisposable
{
    string ExecutionId { get; }
    string CurrentState { get; }
    IWorkflowContext Context { get; }
    Task Completed { get; }
    void Cancel();
}
