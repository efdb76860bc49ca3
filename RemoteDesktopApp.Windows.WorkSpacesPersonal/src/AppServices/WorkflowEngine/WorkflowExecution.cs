/*
 * Runs one workflow definition on a Stateless state machine whose current state lives in the
 * shared context under a reserved key. On Begin, a hidden pre-start state moves to the
 * definition's initial state. After each later transition, reaching a state with no permitted
 * triggers completes the Completed task. Cancel, Fault and Dispose can end that task early, and
 * they also cancel the token handed to the definition.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Stateless;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using Amazon.CalmeNix;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;

internal class WorkflowExecution : IWorkflowExecution, IDisposable
{
    internal const string CurrentStateKey = "__currentState";
    internal const string PreStartState = "__PreStart";
    internal const string StartTrigger = "__Start";

    /// <summary>
    /// Continuations run asynchronously, so code awaiting Completed does not run inside the state
    /// machine's transition callback.
    /// </summary>
    private readonly TaskCompletionSource _completionSource = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly IWorkflowContext _context;
    private readonly CancellationTokenSource _cts = new();
    private readonly ILogger _logger;
    private readonly StateMachine<string, string> _machine;
    private int _disposed;

    public WorkflowExecution(IWorkflowDefinition definition, IWorkflowContext context, ILogger logger)
    {
        _context = context;
        _logger = logger;

        // Must come before the machine is created, because the machine's state reader calls Get
        // and would throw KeyNotFoundException on a missing key. It also resets the state of a
        // reused context.
        _context.Set(CurrentStateKey, PreStartState);

        _machine = new StateMachine<string, string>(
            () => _context.Get<string>(CurrentStateKey),
            s => _context.Set(CurrentStateKey, s));

        _machine.Configure(PreStartState).Permit(StartTrigger, definition.InitialState);

        definition.Configure(_machine, _context, _cts.Token);

        _machine.OnTransitionedAsync(transition =>
        {
            if (transition.Source == PreStartState)
                return Task.CompletedTask;

            _logger.Info($"[{definition.Name}] Workflow transition: {transition.Source} -> {transition.Destination} " +
                         $"[{transition.Trigger}] (ExecutionId={_context.ExecutionId})");
            return Task.CompletedTask;
        });

        _machine.OnTransitionCompletedAsync(async transition =>
        {
            if (transition.Source == PreStartState)
                return;

            // A state from which no trigger is permitted is treated as final.
            var permitted = await _machine.GetPermittedTriggersAsync();
            if (!permitted.Any())
                _completionSource.TrySetResult();
        });
    }

    public string ExecutionId => _context.ExecutionId;
    public string CurrentState => _context.Get<string>(CurrentStateKey);
    public IWorkflowContext Context => _context;

    public Task Completed => _completionSource.Task;

    public async Task Begin()
    {
        await _machine.ActivateAsync();
        await _machine.FireAsync(StartTrigger);
    }

    public void Cancel()
    {
        try { _cts.Cancel(); }
        catch (ObjectDisposedException) { }
        // TrySetCanceled does nothing if the task has already finished, so a completed or faulted
        // execution keeps its outcome.
        _completionSource.TrySetCanceled();
    }

    internal void Fault(Exception ex) => _completionSource.TrySetException(ex);

    public void Dispose()
    {
        // Only the first call goes on; later or concurrent calls return at once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;

        Cancel();
        _cts.Dispose();
    }
}
