/*
 * A named workflow step runs against the shared context and yields a StepResult. Triggers holds
 * trigger names as plain strings, matching the trigger type of StateMachine<string, string>.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;

public interface IWorkflowStep
{
    string Name { get; }
    Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct);
}

public static class Triggers
{
    public const string Succeeded = "Succeeded";
    public const string Failed = "Failed";
    public const string Back = "Back";
    public const string Cancel = "Cancel";
}
