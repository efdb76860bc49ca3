/*
 * Holds typed values under string keys for one workflow run, identified by ExecutionId. TryGet
 * returns a bool and a nullable value for keys that may be absent.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;

public interface IWorkflowContext
{
    string ExecutionId { get; }

    T Get<T>(string key);
    bool TryGet<T>(string key, out T? value);
    void Set<T>(string key, T value);
    void Remove(string key);
}
