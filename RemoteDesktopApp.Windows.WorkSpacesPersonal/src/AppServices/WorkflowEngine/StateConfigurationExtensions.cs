using Stateless;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;

public static class StateConfigurationExtensions
{
    /// <summary>
    /// On entering the state, runs the step, copies a key/value payload into the context and fires
    /// the step's trigger. The machine queues a trigger fired during a transition, so the next
    /// state is entered once this entry action has finished. A step's exception ends the run
    /// through the execution's Completed task.
    /// </summary>
    public static StateMachine<string, string>.StateConfiguration ExecuteStep(
        this StateMachine<string, string>.StateConfiguration configuration,
        IWorkflowStep step,
        IWorkflowContext context,
        StateMachine<string, string> machine,
        CancellationToken ct)
    {
        return configuration.OnEntryAsync(async () =>
        {
            var result = await step.ExecuteAsync(context, ct).ConfigureAwait(false);
            if (result.Payload is IEnumerable<KeyValuePair<string, object>> values)
            {
                foreach (var (key, value) in values)
                    context.Set(key, value);
            }
            await machine.FireAsync(result.Trigger).ConfigureAwait(false);
        }, step.Name);
    }
}
