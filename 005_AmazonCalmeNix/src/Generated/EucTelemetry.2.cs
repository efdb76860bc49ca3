namespace Amazon.CalmeNix.Generated;

using System.Collections.Generic; // Needed for Lists


    // Public interface members begin here.

      public interface ILogger {
        void ChangeLevel(LogLevel level);
        LogLevel CurrentLevel();
        void Debug(string message);
        void Error(string message);
        void Fatal(string message);
        void Flush();
        void Info(string message);
        string LoggerId();
        void Verbose(string message);
        void Warning(string message);
    }
      public interface ILoggerFactory {
        void Dispose(string loggerId);
        void DisposeAll();
        Logger Get(string loggerId);
        Logger GetOrCreate(string loggerId, LoggerContext context);
    }
  /// <summary>
  /// The declaration order fixes the wire value (ordinal plus one), so members must not be
  /// reordered or inserted in the middle.
  /// </summary>
  public enum LogLevel
  {
    
    Verbose,
    Debug,
    Info,
    Warning,
    Error,
    Fatal
}

      public interface IMetricsManager {
        void Dispose(string recorderId);
        void DisposeAll();
        void FlushAll();
        MetricsRecorder Get(string recorderId);
        MetricsRecorder GetOrCreate(string recorderId, MetricsRecorderContext context);
    }
  /// <summary>
  /// Order defines the encoded value; reordering changes what the native side receives.
  /// </summary>
  public enum MetricOutcome
  {
    
    Success,
    Error,
    Fault
}

  /// <summary>
  /// Order defines the encoded value; reordering changes what the native side receives.
  /// </summary>
  public enum MetricType
  {
    
    Counter,
    Timer,
    Gauge,
    Event
}

  /// <summary>
  /// Order defines the encoded value; reordering changes what the native side receives.
  /// </summary>
  public enum MetricUnit
  {
    
    Count,
    Milliseconds,
    Bytes,
    Percent
}

      public interface IMetricsRecorder {
        void ClearConnection();
        void EmitCounter(string name, long value, Dictionary<string, string> dimensions);
        /// <summary>
        /// A null outcome is sent as absent, not as a default outcome.
        /// </summary>
        void EmitEvent(string name, MetricOutcome? outcome, Dictionary<string, string> dimensions);
        void EmitGauge(string name, double value, MetricUnit unit, Dictionary<string, string> dimensions);
        void EmitTimer(string name, double durationMs, MetricOutcome? outcome, Dictionary<string, string> dimensions);
        void Flush();
        string RecorderId();
        void SetConnection(ConnectionInfo connection);
        TimerHandle StartTimer(string name);
    }
      public interface ITimerHandle {
        void AddDimension(string key, string value);
        void Pause();
        void Resume();
        void SetOutcome(MetricOutcome outcome);
        void StopAndEmit();
    }

// Public interface members end here.
