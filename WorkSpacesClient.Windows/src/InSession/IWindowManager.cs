/*
 * Lets callers run an action on the main thread.
 */
using System;

namespace WorkSpacesClient.Common.InSession
{
    public interface IWindowManager
    {
        void ExecuteOnMainThread(Action action);
    }
}
