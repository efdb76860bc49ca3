namespace Amazon.CalmeNix.Generated;

using System.Collections.Generic; // Needed for Lists


    // Public interface members begin here.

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


// Public interface members end here.
