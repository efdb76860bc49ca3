using Amazon.CalmeNix.Generated;

namespace Amazon.CalmeNix
{
    /// <summary>
    /// The program's logger. A template's placeholders, numbered ({0}) or named ({StepName}), are
    /// filled from args by position.
    /// </summary>
    public interface ILogger
    {
        void Verbose(string template, params object?[] args);
        void Debug(string template, params object?[] args);
        void Info(string template, params object?[] args);
        void Warning(string template, params object?[] args);
        void Error(string template, params object?[] args);
        void ChangeLevel(LogLevel level);
    }
}
