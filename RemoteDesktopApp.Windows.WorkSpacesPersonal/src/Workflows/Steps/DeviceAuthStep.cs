/*
 * Authenticates the device by signing the nonce carried by the selected authentication method with
 * a local certificate, then recording the signed result in the workflow context. ExecuteAsync
 * reads the method stored under SelectedAuthMethod and checks that it is a device method with a
 * non-blank nonce. It then hands that nonce and the method's certificate list to the signer. Each
 * of the three failure paths stores the same localized message under LastError, adds an
 * AuthorizationFailed WorkflowError and returns a failed StepResult. On success the signer's
 * output is stored under LatestAuthDetails.
 */
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using System.Threading;
using System.Threading.Tasks;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps
{
    /// <summary>
    /// Workflow step that handles device certificate authentication.
    /// Reads the DeviceAuthenticationMethod from context, signs the nonce
    /// via IDeviceCertificateSigner, and stores the result in LatestAuthDetails.
    /// </summary>
    public class DeviceAuthStep : IWorkflowStep
    {
        private readonly ILogger _logger;
        private readonly IDeviceCertificateSigner _certificateSigner;
        private readonly ILocalizationManager _localization;

        public DeviceAuthStep(ILogger logger, IDeviceCertificateSigner certificateSigner, ILocalizationManager localization)
        {
            ThrowIf.Argument.IsNull(logger, nameof(logger));
            ThrowIf.Argument.IsNull(certificateSigner, nameof(certificateSigner));
            ThrowIf.Argument.IsNull(localization, nameof(localization));
            _logger = logger;
            _certificateSigner = certificateSigner;
            _localization = localization;
        }

        public string Name => "DeviceAuth";

        /// <summary>
        /// Runs synchronously and wraps every result in a completed task. Cancellation is checked
        /// only once, at entry, so a token cancelled while signing has no effect on this step.
        /// </summary>
        public Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct)
        {
            ThrowIf.Argument.IsNull(context, nameof(context));
            ct.ThrowIfCancellationRequested();

            // The as cast turns any other authentication method type stored under this key into
            // null, which the next check treats as not authorized.
            var selectedMethod = context.Get<BaseAuthenticationMethod>("SelectedAuthMethod")
                                 as DeviceAuthenticationMethod;
            if (selectedMethod == null)
            {
                _logger.Error("[{StepName}] Selected auth method is not DeviceAuthenticationMethod", Name);
                var errorMessage = _localization.GetString("DEVICE_AUTH_NOT_AUTHORIZED");
                context.Set("LastError", errorMessage);
                context.Set("WorkflowError", new WorkflowError(WorkflowErrorCategory.AuthorizationFailed, null, errorMessage));
                return Task.FromResult(StepResult.Failure("Failed"));
            }

            var nonce = selectedMethod.Nonce;
            var certificates = selectedMethod.Certificates;

            // A null, empty or whitespace-only nonce fails here, before the signer is ever called;
            // for example, a nonce of "  " never reaches TrySign.
            if (string.IsNullOrWhiteSpace(nonce))
            {
                _logger.Error("[{StepName}] DeviceAuthenticationMethod has no nonce (null, empty, or whitespace)", Name);
                var errorMessage = _localization.GetString("DEVICE_AUTH_NOT_AUTHORIZED");
                context.Set("LastError", errorMessage);
                context.Set("WorkflowError", new WorkflowError(WorkflowErrorCategory.AuthorizationFailed, null, errorMessage));
                return Task.FromResult(StepResult.Failure("Failed"));
            }

            _logger.Info("[{StepName}] Signing nonce with device certificate", Name);

            var signResult = _certificateSigner.TrySign(nonce, certificates);
            // A null sign result is the only signer failure this step checks for, and it fails
            // with the same localized message as the checks above.
            if (signResult == null)
            {
                _logger.Error("[{StepName}] Device certificate signing failed — no suitable certificate found", Name);
                var errorMessage = _localization.GetString("DEVICE_AUTH_NOT_AUTHORIZED");
                context.Set("LastError", errorMessage);
                context.Set("WorkflowError", new WorkflowError(WorkflowErrorCategory.AuthorizationFailed, null, errorMessage));
                return Task.FromResult(StepResult.Failure("Failed"));
            }

            _logger.Info("[{StepName}] Device certificate signing succeeded", Name);

            // The signed nonce and PEM certificate chain returned by the signer are stored here,
            // not the method's original nonce and certificate list.
            var authDetails = new DeviceAuthDetails
            {
                Nonce = signResult.SignedNonce,
                Certificates = signResult.CertificateChainPem
            };

            context.Set("LatestAuthDetails", authDetails);

            return Task.FromResult(StepResult.Success("Succeeded"));
        }
    }
}
