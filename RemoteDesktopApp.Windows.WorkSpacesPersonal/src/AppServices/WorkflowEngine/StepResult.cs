namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;

/// <summary>
/// What a step hands back: the trigger name (from <see cref="Triggers"/>) to fire next, and an
/// optional payload. A payload of key/value pairs is written into the workflow context before the
/// trigger fires.
/// </summary>
public sealed class StepResult
{
    public StepResult(string trigger, object? payload = null)
    {
        Trigger = trigger;
        Payload = payload;
    }

    public string Trigger { get; }
    public object? Payload { get; }

    public static StepResult Success(string trigger) => new(trigger);
    public static StepResult Failure(string trigger) => new(trigger);
}
