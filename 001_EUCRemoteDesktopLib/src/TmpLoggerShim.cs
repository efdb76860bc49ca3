// TEMPORARY: stands in for 005's Amazon.CalmeNix.ILogger until branch h005 lands.
namespace Amazon.CalmeNix;
public interface ILogger
{
    void Verbose(string template, params object?[] args);
    void Debug(string template, params object?[] args);
    void Info(string template, params object?[] args);
    void Warning(string template, params object?[] args);
    void Error(string template, params object?[] args);
}
public static class LogManager
{
    public static ILogger GetNullLogger() => new NullLogger();
    private sealed class NullLogger : ILogger
    {
        public void Verbose(string t, params object?[] a) { }
        public void Debug(string t, params object?[] a) { }
        public void Info(string t, params object?[] a) { }
        public void Warning(string t, params object?[] a) { }
        public void Error(string t, params object?[] a) { }
    }
}
