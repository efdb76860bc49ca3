/*
 * Gives out loggers whose output goes through the native logger factory. Each NativeLogger renders
 * a brace template with its arguments into a finished string before passing it on, and the null
 * logger drops everything without rendering.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Amazon.CalmeNix.Generated;

namespace Amazon.CalmeNix
{
    /// <summary>
    /// Hands out loggers kept by the native logger factory, keyed by logger id. The factory is
    /// reached on first use, so the null logger works before (and without) the native library.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// The Lazy's default mode builds the factory at most once even when first calls race. If
        /// the factory method throws, that exception is cached and rethrown on each later use.
        /// </summary>
        private static readonly Lazy<LoggerFactory> Factory = new(PeldatraCalmeNixMethods.LoggerFactoryInstance);
        private static readonly ILogger NullLogger = new NullLoggerImpl();

        public static ILogger GetNullLogger() => NullLogger;

        /// <summary>
        /// Each call makes a new wrapper. Wrappers are not cached, but wrappers for the same id
        /// share the logger the factory keeps for it.
        /// </summary>
        public static ILogger GetOrCreate(string id, LoggerContext context) =>
            new NativeLogger(Factory.Value.GetOrCreate(id, context));

        public static ILogger? Get(string id)
        {
            var logger = Factory.Value.Get(id);
            // Looks up only; it never creates a logger, and an unknown id gives null.
            return logger == null ? null : new NativeLogger(logger);
        }

        /// <summary>Flushes and closes every logger the factory holds; nothing to do if none was made.</summary>
        public static void DisposeAll()
        {
            // Checking IsValueCreated keeps DisposeAll from building the factory just to dispose
            // it.
            if (Factory.IsValueCreated)
            {
                Factory.Value.DisposeAll();
            }
        }

        /// <summary>
        /// Matches an escaped {{ or }}, or a placeholder whose group 1 is a name or index and whose
        /// optional group 2 is an alignment or format suffix starting with a comma or colon.
        /// </summary>
        private static readonly Regex Placeholder = new(@"\{\{|\}\}|\{([^{}:,]+)([,:][^{}]*)?\}", RegexOptions.Compiled);

        /// <summary>Fills placeholders from args: a number names its index, a name takes the next arg.</summary>
        internal static string Render(string template, object?[] args)
        {
            if (args == null || args.Length == 0)
            {
                // With no arguments the template is returned untouched, so {{ and }} stay doubled.
                return template;
            }
            var position = 0;
            return Placeholder.Replace(template, match =>
            {
                if (match.Value == "{{") return "{";
                if (match.Value == "}}") return "}";
                // Only named placeholders advance position. Example: "{User} {0} {Id}" with args a
                // and b renders as "a a b", because User takes index 0, {0} is explicit, and Id
                // takes index 1.
                var index = int.TryParse(match.Groups[1].Value, out var number) ? number : position++;
                // A placeholder with no matching argument, including a negative number, is left in
                // the output as written.
                if (index < 0 || index >= args.Length) return match.Value;
                // The index is swapped for 0 and the suffix kept, then invariant culture is
                // applied. Example: "{Count:N0}" with 1234 gives "1,234".
                return string.Format(CultureInfo.InvariantCulture, "{0" + match.Groups[2].Value + "}", args[index]);
            });
        }

        private sealed class NativeLogger : ILogger
        {
            private readonly Logger _logger;

            public NativeLogger(Logger logger)
            {
                _logger = logger;
            }

            /// <summary>
            /// Rendering happens in the wrapper, so the native logger only ever receives finished
            /// strings.
            /// </summary>
            public void Verbose(string template, params object?[] args) => _logger.Verbose(Render(template, args));
            public void Debug(string template, params object?[] args) => _logger.Debug(Render(template, args));
            public void Info(string template, params object?[] args) => _logger.Info(Render(template, args));
            public void Warning(string template, params object?[] args) => _logger.Warning(Render(template, args));
            public void Error(string template, params object?[] args) => _logger.Error(Render(template, args));
            public void ChangeLevel(LogLevel level) => _logger.ChangeLevel(level);
        }

        private sealed class NullLoggerImpl : ILogger
        {
            public void Verbose(string template, params object?[] args) { }
            public void Debug(string template, params object?[] args) { }
            public void Info(string template, params object?[] args) { }
            public void Warning(string template, params object?[] args) { }
            public void Error(string template, params object?[] args) { }
            public void ChangeLevel(LogLevel level) { }
        }
    }
}
