/*
 * Creates a WorkflowExecution, starts it without awaiting and returns it at once, so callers
 * observe the outcome through the execution's Completed task. A continuation on the default
 * scheduler forwards a fault or cancellation of the start call into that task.
 */
using System.Threading.Tasks;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using Amazon.CalmeNix;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;

internal class WorkflowEngine : IWorkflowEngine
{
    private readonly ILogger _logger;

    public WorkflowEngine(ILogger logger)
    {
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        _logger = logger;
    }

    public IWorkflowExecution Start(IWorkflowDefinition definition, IWorkflowContext context = null)
    {
        ThrowIf.Argument.IsNull(definition, nameof(definition));

            // A null context gets a new empty WorkflowContext, so each such execution has its own
            // data and ExecutionId.
            if (context == null)
                context = new WorkflowContext();

        var execution = new WorkflowExecution(definition, context, _logger);

        execution.Begin().ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                _logger.Error($"[{definition.Name}] Workflow execution faulted: {t.Exception?.GetBaseException().Message}");
                execution.Fault(t.Exception.GetBaseException());
            }
            else if (t.IsCanceled)
            {
                execution.Cancel();
            }
        }, TaskScheduler.Default);

        return execution;
    }
}
