/*
 * Configures a Stateless machine with string states and string triggers for one run, given its
 * context and cancellation token. InitialState names the state the run starts in.
 */
using Stateless;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;

public interface IWorkflowDefinition
{
    string Name { get; }
    string InitialState { get; }

    void Configure(StateMachine<string, string> machine, IWorkflowContext context, CancellationToken ct);
}
