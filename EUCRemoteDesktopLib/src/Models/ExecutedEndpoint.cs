/*
 * Records one call to a GenericEndpoint with how long it took in milliseconds and, when the call
 * failed, the exception it raised.
 */
using System;

namespace EUCRemoteDesktopLib.Models;

public class ExecutedEndpoint
{
    public ExecutedEndpoint(GenericEndpoint endpoint, long elapsedMilliseconds)
    {
        this.Endpoint = endpoint;
        this.ElapsedMilliseconds = elapsedMilliseconds;
    }
    
    public ExecutedEndpoint(GenericEndpoint endpoint, long elapsedMilliseconds, Exception ex)
    {
        this.Endpoint = endpoint;
        this.ElapsedMilliseconds = elapsedMilliseconds;
        Exception = ex;
    }
    
    public GenericEndpoint Endpoint { get; }
    public long ElapsedMilliseconds { get; }
    /// <summary>
    /// Null when the two-argument constructor was used.
    /// </summary>
    public Exception Exception { get; }
}
