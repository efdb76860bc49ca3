/*
 * Fetches client customization settings for an organization through the customization gateway and
 * returns either that result or an error result. The call is timed and reported through a
 * MetricScope with only network codes listed as known. Failures are mapped to an ErrorCode the
 * same way as in the other service implementations.
 */
using EUCRemoteDesktopLib.Internal.CloudServices.ClientCustomization;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using EUCRemoteDesktopLib.Internal.Exceptions;
using EUCRemoteDesktopLib.Internal.Telemetry;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;

namespace EUCRemoteDesktopLib.Services.Impl;

/// <summary>
/// "internal" implementation of CustomizationService
/// </summary>
internal class CustomizationServiceImpl : CustomizationService
{
	/// <summary>
	/// Only the five HTTP client network codes; no customization-specific failure codes are listed
	/// for this call.
	/// </summary>
	private static readonly Models.Errors.ErrorCode[] KnownErrors =
	[
		Models.Errors.ErrorCode.HttpClient3xxNetworkError,
		Models.Errors.ErrorCode.HttpClient4xxNetworkError,
		Models.Errors.ErrorCode.HttpClientSocketNetworkError,
		Models.Errors.ErrorCode.HttpClientTimeoutError,
		Models.Errors.ErrorCode.HttpClientUnknownNetworkError
	];

	private readonly IClientCustomizationGateway _customizationGateway;
	private readonly ILogger _logger;
	private readonly IMetricsSink _metrics;

	/// <summary>
	/// Initializes the "internal" class
	/// </summary>
	public CustomizationServiceImpl(IClientCustomizationGateway customizationGateway, ILogger logger, IMetricsSink? metrics = null)
	{
		ThrowIf.Argument.IsNull(customizationGateway, nameof(customizationGateway));
		_customizationGateway = customizationGateway;
		_logger = logger;
		_metrics = metrics;
	}

	/// <inheritdoc />
	public async Task<GetClientCustomizationResult> GetClientCustomization(GetClientCustomizationRequest request)
	{
		// The scope name differs from the method name, so this call is reported as
		// DescribeClientCustomization rather than GetClientCustomization.
		using var scope = new MetricScope(_metrics, "DescribeClientCustomization", KnownErrors);

		GetClientCustomizationResult response;
		try
		{
			_logger.Verbose("GetClientCustomization({0}) called.", request);
			// The check is inside the try, so a null request becomes an error result; the Verbose
			// call above has already formatted the null request.
			ThrowIf.Argument.IsNull(request, nameof(request));

			request.Validate();
			// ConfigureAwait(false) lets the rest of the method resume on any thread instead of
			// the caller's captured context.
			response = await _customizationGateway.GetClientCustomization(
				request.OrgName,
				request.ClientPlatform,
				request.ClientVersion,
				request.MaxResults,
				request.EndpointUrls,
				request.ProxySettings).ConfigureAwait(false);
			scope.SetSuccess();
		}
		catch (Exception ex)
		{
			scope.SetException(ex);
			// Exceptions of any other type map to UnExpectedError, while the original exception still
			// travels in the result.
			var errorCode = (ex is WorkspacesClientException workspacesClientException)
				? workspacesClientException.ErrorCode
				: Models.Errors.ErrorCode.UnExpectedError;
			response = new GetClientCustomizationResult(errorCode, ex);
			_logger.Error("Error while calling GetClientCustomization({0}): (errorCode: {1}, errorMessage: {2})",
				request, errorCode, ex.Message);
		}

		return response;
	}
}
