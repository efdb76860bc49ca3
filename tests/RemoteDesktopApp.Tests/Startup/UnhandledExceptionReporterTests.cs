using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

namespace RemoteDesktopApp.Tests.Startup;

public class UnhandledExceptionReporterTests
{
    [Fact]
    public void ATerminatingExceptionCountsAsACrashAndIsUploadedAnObservedOneIsOnlyCounted()
    {
        var sink = new RecordingSink();
        var uploader = new RecordingUploader();

        UnhandledExceptionReporter.Report(sink, LogManager.GetNullLogger(), uploader, new InvalidOperationException("{0} boom"), isTerminating: true);
        UnhandledExceptionReporter.Report(sink, LogManager.GetNullLogger(), uploader, new TimeoutException(), isTerminating: false);

        Assert.Equal(["UnhandledException", "Crash", "UnhandledExceptionNoCrash"], sink.Names);
        Assert.Equal(1, sink.Flushes);
        Assert.Equal(["System.InvalidOperationException"], uploader.Domains);
    }

    private sealed class RecordingUploader : ICrashReportUploader
    {
        public List<string> Domains { get; } = [];
        public void Upload(Exception exception, string errorDomain) => Domains.Add(errorDomain);
    }

    private sealed class RecordingSink : IMetricsSink
    {
        public List<string> Names { get; } = [];
        public int Flushes { get; private set; }
        public void Record(string operation, string metricName, double value, Dictionary<string, string>? dimensions = null) => Names.Add(metricName);
        public void Flush() => Flushes++;
        public ITimedOperation Time(string operation) => throw new NotSupportedException();
        public ITimedOperation TimeManual(string operation) => throw new NotSupportedException();
        public void Dispose() { }
    }
}
