using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.ClientCustomization;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CalmeNix.Metrics;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps;

/// <summary>
/// Workflow step that calls the DescribeClientCustomization API to retrieve
/// branding and configuration for the organization.
/// 
/// Execution:
/// 1. Read OrgName from GetAuthInfoResult context
/// 2. Resolve customization endpoints via RegistrationCodeParser + IEndpointBuilder
/// 3. Call DescribeClientCustomization API
/// 4. On success: store result in context and persist the admin settings
/// 5. On failure or no data: continue with defaults (non-blocking)
/// 
/// This step is non-blocking — DescribeClientCustomization failures never fail
/// the step. The client proceeds with defaults and no custom branding.
/// </summary>
public class DescribeClientCustomizationStep : IWorkflowStep
{
    private readonly IServiceFactory _serviceFactory;
    private readonly IEndpointBuilder _endpointBuilder;
    private readonly ISettingsService _settingsService;
    private readonly IRegistrationStore _registrationStore;
    private readonly ILogger _logger;
    private readonly IMetricsSink? _metricsSink;
    private readonly IClientExperienceCoordinator? _experienceCoordinator;
    private readonly IMessenger? _messenger;

    /// <summary>
    /// Enum value the service uses to signal that Reconnect should be disabled for the tenant.
    /// Any other value (or a missing value) is treated as Reconnect enabled.
    /// </summary>
    private const string ReconnectDisabledValue = "DISABLED";

    public DescribeClientCustomizationStep(
        IServiceFactory serviceFactory,
        IEndpointBuilder endpointBuilder,
        ISettingsService settingsService,
        IRegistrationStore registrationStore,
        ILogger logger,
        IMetricsSink? metricsSink = null,
        IClientExperienceCoordinator? experienceCoordinator = null,
        IMessenger? messenger = null)
    {
        ThrowIf.Argument.IsNull(serviceFactory, nameof(serviceFactory));
        ThrowIf.Argument.IsNull(endpointBuilder, nameof(endpointBuilder));
        ThrowIf.Argument.IsNull(settingsService, nameof(settingsService));
        ThrowIf.Argument.IsNull(registrationStore, nameof(registrationStore));
        ThrowIf.Argument.IsNull(logger, nameof(logger));

        _serviceFactory = serviceFactory;
        _endpointBuilder = endpointBuilder;
        _settingsService = settingsService;
        _registrationStore = registrationStore;
        _logger = logger;
        _metricsSink = metricsSink;
        _experienceCoordinator = experienceCoordinator;
        _messenger = messenger;
    }

    public string Name => "DescribeClientCustomization";

    public async Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct)
    {
        ThrowIf.Argument.IsNull(context, nameof(context));
        ct.ThrowIfCancellationRequested();

        var authInfo = context.Get<GetAuthInfoResult>("GetAuthInfoResult");
        var registrationCode = context.Get<string>("RegistrationCode");

        // OrgName comes from GetAuthInfoResult
        var orgName = authInfo.OrgName;
        if (string.IsNullOrWhiteSpace(orgName))
        {
            _logger.Warning("[{StepName}] OrgName is not available from GetAuthInfo — skipping customization fetch", Name);
            // Missing OrgName still counts as success so sign-in continues; nothing is stored and
            // the UI is not notified.
            return StepResult.Success("Succeeded");
        }

        // Resolve customization endpoints
        var endpointUrls = ResolveEndpoints(context, registrationCode);
        // Null means the region could not be resolved; an empty list means the builder returned no
        // endpoints. Both skip the call and keep defaults.
        if (endpointUrls == null || endpointUrls.Count == 0)
        {
            _logger.Warning("[{StepName}] Unable to resolve client customization endpoints — proceeding with defaults", Name);
            return StepResult.Success("Succeeded");
        }

        try
        {
            var result = await CallDescribeClientCustomizationAsync(orgName, endpointUrls, ct).ConfigureAwait(false);

            // An API error is logged but still yields success, so a failing customization service
            // never blocks sign-in.
            if (!result.Succeeded)
            {
                _logger.Warning(
                    "[{StepName}] DescribeClientCustomization API returned error — " +
                    "ErrorCode: {ErrorCode}, Message: {Message}. Proceeding with defaults",
                    Name, result.ErrorCode, result.ErrorMessage);
                return StepResult.Success("Succeeded");
            }

            // A successful response with no branding, configuration or add-ins is not stored in
            // context. Reconnect and experience policy are still persisted from the null
            // configuration, so they reset to their defaults (Reconnect enabled, policy unset)
            // rather than keeping older stored values.
            if (!HasCustomizationData(result))
            {
                _logger.Info("[{StepName}] No customization configured for OrgName: {OrgName} — proceeding with defaults", Name, orgName);
                // Log upload is not persisted on this path, so a previously stored log upload
                // setting stays as it was.
                await PersistReconnectAdminSettingAsync(registrationCode, result.Configuration)
                    .ConfigureAwait(false);
                await PersistClientExperiencePolicyAsync(registrationCode, result.Configuration)
                    .ConfigureAwait(false);
                return StepResult.Success("Succeeded");
            }

            _logger.Info("[{StepName}] DescribeClientCustomization succeeded for OrgName: {OrgName}", Name, orgName);

            // Store customization result in the workflow context
            context.Set("ClientCustomizationResult", result);

            // The metric counts only responses that carry branding; configuration-only responses
            // are not recorded.
            if (result.Branding != null)
            {
                _metricsSink?.Record(
                    "Application",
                    "CobrandingCustomizationServicesCalled",
                    1,
                    null);
            }

            // Each persist method catches its own exceptions, so one failed write does not stop
            // the later ones.
            await PersistReconnectAdminSettingAsync(registrationCode, result.Configuration)
                .ConfigureAwait(false);

            await PersistLogUploadAdminSetting(registrationCode, result)
                .ConfigureAwait(false);

            await PersistClientExperiencePolicyAsync(registrationCode, result.Configuration)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.Warning("[{StepName}] DescribeClientCustomization threw an unexpected exception — proceeding with defaults. Error: {Error}", Name, ex.Message);
        }

        return StepResult.Success("Succeeded");
    }

    private List<GenericEndpoint>? ResolveEndpoints(IWorkflowContext context, string registrationCode)
    {
        // A missing key leaves resolvedRegionKey null; the parser then works from the registration
        // code alone.
        context.TryGet<string>("ResolvedRegionKey", out var resolvedRegionKey);
        var region = RegistrationCodeParser.ResolveRegion(registrationCode, resolvedRegionKey);
        if (region == null)
        {
            _logger.Warning("[{StepName}] Cannot resolve region from registration code for customization endpoints", Name);
            return null;
        }

        return _endpointBuilder.BuildClientCustomizationEndpoints(region);
    }

    private async Task<GetClientCustomizationResult> CallDescribeClientCustomizationAsync(
        string orgName, List<GenericEndpoint> endpointUrls, CancellationToken ct)
    {
        var clientVersion = BrokerEndpointResolver.GetProductVersion<DescribeClientCustomizationStep>();
        var customizationService = _serviceFactory.CreateCustomizationService(_logger);

        var request = new GetClientCustomizationRequest
        {
            OrgName = orgName,
            ClientPlatform = "Windows",
            ClientVersion = clientVersion,
            EndpointUrls = endpointUrls,
            ProxySettings = _settingsService.GetConnectionSettings()
        };

        _logger.Info("[{StepName}] Calling DescribeClientCustomization API — OrgName: {OrgName}", Name, orgName);

        // This is checked again just before the network call because the service call takes no
        // token and cannot be cancelled once started.
        ct.ThrowIfCancellationRequested();
        return await customizationService.GetClientCustomization(request).ConfigureAwait(false);
    }

    private static bool HasCustomizationData(GetClientCustomizationResult result)
    {
        // An empty add-in list counts as no data, the same as a null list.
        return result.Branding != null || result.Configuration != null ||
               (result.AddIns != null && result.AddIns.Count > 0);
    }

    /// <summary>
    /// Persists the admin Reconnect policy (from ClientConfiguration.ReconnectEnabled) in
    /// the registration store. Reconnect is only allowed when the value is absent or something
    /// other than "DISABLED".
    /// </summary>
    private async Task PersistReconnectAdminSettingAsync(
        string registrationCode,
        ClientConfiguration? configuration)
    {
        // Without a registration code there is no record to write to, so the policy is not stored.
        if (string.IsNullOrWhiteSpace(registrationCode))
        {
            return;
        }

        // Null configuration or a null value parses as enabled. For example, "disabled" gives
        // false and "ENABLED" gives true.
        bool reconnectEnabled = ParseReconnectEnabled(configuration?.ReconnectEnabled);

        try
        {
            await _registrationStore.SetRememberMeAdminSettingAsync(registrationCode, reconnectEnabled)
                .ConfigureAwait(false);
            _logger.Info(
                "[{StepName}] Persisted ReconnectEnabled={ReconnectEnabled} for RegCode={RegCode}",
                Name, reconnectEnabled, registrationCode);
        }
        catch (Exception ex)
        {
            _logger.Warning(
                "[{StepName}] Failed to persist Reconnect admin setting — Error: {Error}",
                Name, ex.Message);
        }
    }

    /// <summary>
    /// Interprets a raw customization value as a Reconnect policy.
    /// Only the explicit "DISABLED" value (case-insensitive) disables Reconnect;
    /// a missing, empty, or any other value leaves Reconnect enabled.
    /// </summary>
    internal static bool ParseReconnectEnabled(string? raw)
    {
        // Whitespace-only values are treated like missing ones, so "  " leaves Reconnect enabled.
        if (string.IsNullOrWhiteSpace(raw))
        {
            return true;
        }

        return !raw.Equals(ReconnectDisabledValue, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Parses the customization API's LogUploadEnabled and persists the platform-level decision.
    /// Parse rules for the raw value live in <see cref="WorkflowContextExtensions.ParseLogUploadAdminEnabled"/>.
    /// </summary>
    private async Task PersistLogUploadAdminSetting(
        string regCode,
        GetClientCustomizationResult result)
    {
        try
        {
            // A null configuration passes null to the parser, whose default decides adminEnabled.
            var raw = result.Configuration?.LogUploadEnabled;
            bool adminEnabled = raw.ParseLogUploadAdminEnabled();
            _logger.Info("[{StepName}] LogUploadEnabled={RawValue}, adminEnabled={Parsed}",
                Name, raw ?? "(null)", adminEnabled);

            // Unlike the other persist methods, this one does not guard against a blank regCode;
            // the store call sees it as given and any throw is caught below.
            await _registrationStore.SetLogUploadAdminSettingAsync(regCode, adminEnabled).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.Warning("[{StepName}] Failed to persist admin log upload setting: {Error}", Name, ex.Message);
        }
    }

    /// <summary>
    /// Persists the raw <c>ClientConfiguration.ClientExperiencePolicy</c> value on the
    /// registration, then, when a coordinator and messenger are available, resolves the
    /// policy and sends a <see cref="ClientExperienceResolvedMessage"/>.
    ///
    /// Safe to call when the configuration is null or the policy string is missing.
    /// </summary>
    private async Task PersistClientExperiencePolicyAsync(
        string regCode,
        ClientConfiguration? configuration)
    {
        if (string.IsNullOrWhiteSpace(regCode))
        {
            return;
        }

        var raw = configuration?.ClientExperiencePolicy;

        try
        {
            // The raw value is stored even when null, so a missing policy overwrites a previously
            // stored one.
            await _registrationStore
                .SetClientExperiencePolicyAsync(regCode, raw)
                .ConfigureAwait(false);
            _logger.Info(
                "[{StepName}] Persisted ClientExperiencePolicy={Policy} for RegCode={RegCode}",
                Name, raw ?? "(unset)", regCode);
        }
        catch (Exception ex)
        {
            _logger.Warning(
                "[{StepName}] Failed to persist ClientExperiencePolicy — Error: {Error}",
                Name, ex.Message);
        }

        // Without a coordinator and messenger the policy is only persisted.
        if (_experienceCoordinator == null || _messenger == null)
        {
            return;
        }

        try
        {
            // Resolve is keyed by regCode, so it must run after the write above to see the new
            // value.
            var resolution = _experienceCoordinator.Resolve(regCode);
            _messenger.Send(new ClientExperienceResolvedMessage(resolution));
        }
        catch (Exception ex)
        {
            _logger.Warning(
                "[{StepName}] Failed to resolve / publish ClientExperiencePolicy — Error: {Error}",
                Name, ex.Message);
        }
    }
}
