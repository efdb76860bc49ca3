/*
 * Wires the pre-session workflow to services from the program's container and to a scripted user,
 * then runs it through WorkflowEngine with a registration code and waits for it to finish.
 * StandInUser takes the router's place, so the routes the workflow chooses can be checked
 * afterwards. Dispose releases the container.
 */
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Startup;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;

namespace RemoteDesktopApp.Tests.Workflow;

/// <summary>
/// The pre-session workflow built as MainWindowViewModel builds it, from the program's container
/// (AppBootstrap.ConfigureServices, endpoints at the stand-in). The user at the sign-in pages plays
/// the WPF views and the router.
/// </summary>
internal sealed class PreSession : IDisposable
{
    /// <summary>
    /// Program and User are set first because the workflow is built from both; User is passed as
    /// its router.
    /// </summary>
    public PreSession(StandInServer standIn, string userName, string password)
    {
        Program = new ProgramContainer(standIn);
        User = new StandInUser(userName, password);
        var p = Program;
        Workflow = new WorkSpacesPreSessionWorkflow(User, p.Get<IServiceFactory>(), p.Endpoints, p.Get<IMessenger>(),
            p.Get<ISettingsService>(), p.Logger, p.Get<IDeviceCertificateSigner>(), p.Get<ILocalizationManager>(),
            p.Get<IRegistrationStore>(), p.Get<LogUploaderOrchestrator>(), p.Get<IMetricsSink>(), p.Get<MetricsSessionState>(),
            p.Get<WorkSpacesMetricsTransport>(), p.Get<IRememberedUsernameService>(), p.Get<IDomainResolver>(),
            p.Get<IDeviceIdentity>(), p.Get<IClientExperienceCoordinator>());
    }

    public ProgramContainer Program { get; }
    public StandInUser User { get; }
    /// <summary>
    /// Resolved from the container on each access.
    /// </summary>
    public ILocalizationManager Localization => Program.Get<ILocalizationManager>();
    private WorkSpacesPreSessionWorkflow Workflow { get; }

    /// <summary>Runs the workflow as MainWindowViewModel does for a code entered or launched with.</summary>
    public async Task<IWorkflowExecution> RunAsync(string registrationCode)
    {
        var context = new WorkflowContext();
        context.Set("RegistrationCode", registrationCode);
        // A fresh context and engine on each call, so runs share no state through them.
        var execution = new WorkflowEngine(Program.Logger).Start(Workflow, context);
        // WaitAsync throws TimeoutException after 60 seconds, failing the test instead of hanging
        // it; the finished execution is returned for the caller to inspect.
        await execution.Completed.WaitAsync(TimeSpan.FromSeconds(60));
        return execution;
    }

    public void Dispose() => Program.Dispose();
}
