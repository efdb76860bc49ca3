/*
 * Contract for a registry of metrics recorders keyed by recorder id, covering lookup, creation,
 * disposal by id or all together, and flushing.
 */
using Amazon.CalmeNix.Generated;


namespace Amazon.CalmeNix
{

    public interface IMetricsManager
    {
        public IMetricsRecorder GetOrCreate(string recorderId, MetricsRecorderContext context);
        public IMetricsRecorder Get(string recorderId);
        public void Dispose(string recorderId);
        public void DisposeAll();
        public void FlushAll();
    
    }
}
