/*
 * Runs four connectivity probes and reports each one as a HealthCheckResult that holds either
 * IsHealthy or an error code. The broker ping goes through the WorkSpaces broker gateway, while
 * the internet, TCP and UDP checks go through the health-check gateway. Every method follows one
 * sequence: log, null-check and validate the request inside a try, await the gateway, and map any
 * exception to an error result. Unlike the other service implementations, these methods open no
 * MetricScope.
 */
using EUCRemoteDesktopLib.Internal.CloudServices.HealthCheck;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker;
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Internal.Exceptions;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;

namespace EUCRemoteDesktopLib.Services.Impl;

/// <summary>
/// "internal" implementation of HealthCheckService
/// </summary>
internal class HealthCheckServiceImpl : HealthCheckService
{
	private readonly IWorkSpacesBrokerGateway _workSpacesBrokerGateway;
	private readonly IHealthCheckGateway _healthCheckGateway;
	private readonly ILogger _logger;

	/// <summary>
	/// Initializes the "internal" class
	/// </summary>
	public HealthCheckServiceImpl(
		IWorkSpacesBrokerGateway workSpacesBrokerGateway,
		IHealthCheckGateway healthCheckGateway,
		ILogger logger)
	{
		// Both gateways are required because the broker ping uses one and the other three probes
		// use the other; the logger is stored without a check.
		ThrowIf.Argument.IsNull(workSpacesBrokerGateway, nameof(workSpacesBrokerGateway));
		ThrowIf.Argument.IsNull(healthCheckGateway, nameof(healthCheckGateway));

		_workSpacesBrokerGateway = workSpacesBrokerGateway;
		_healthCheckGateway = healthCheckGateway;
		_logger = logger;
	}

	/// <inheritdoc />
	public async Task<HealthCheckResult> PingBroker(HealthCheckBrokerPingRequest request)
	{
		// Declared nullable, but both the try and the catch assign it, so a value is always
		// returned.
		HealthCheckResult? response;
		try
		{
			_logger.Verbose("PingBroker({0}) called.", request);
			ThrowIf.Argument.IsNull(request, nameof(request));

			request.Validate();
			bool isHealthy = await _workSpacesBrokerGateway.Ping(
				request.EndpointUrls,
				request.ProxySettings,
				request.TimeoutMillis).ConfigureAwait(false);
			// RoundTripTimeMillis stays at its default here; of the four probes, only the UDP
			// check fills it.
			response = new HealthCheckResult { IsHealthy = isHealthy };
		}
		catch (Exception e)
		{
			// Each check maps exceptions the same way: a WorkspacesClientException keeps its code,
			// anything else becomes UnExpectedError.
			var errorCode = (e is WorkspacesClientException workspacesClientException)
				? workspacesClientException.ErrorCode
				: Models.Errors.ErrorCode.UnExpectedError;
			response = new HealthCheckResult(errorCode, e);
			_logger.Error("Error while calling PingBroker({0}): (errorCode: {1}, errorMessage: {2})",
				request, errorCode, e.Message);
		}

		return response;
	}

	/// <inheritdoc />
	public async Task<HealthCheckResult> CheckInternetConnectivity(HealthCheckInternetRequest request)
	{
		HealthCheckResult response;
		try
		{
			_logger.Verbose("CheckInternetConnectivity({0}) called.", request);
			ThrowIf.Argument.IsNull(request, nameof(request));

			request.Validate();
			// The argument order differs from the TCP and UDP calls: URL first, then timeout, then
			// proxy settings.
			bool isHealthy = await _healthCheckGateway.CheckInternetConnectivity(
				request.InternetIndicatorUrl,
				request.TimeoutMillis,
				request.ProxySettings).ConfigureAwait(false);
			response = new HealthCheckResult { IsHealthy = isHealthy };
		}
		catch (Exception e)
		{
			var errorCode = (e is WorkspacesClientException workspacesClientException)
				? workspacesClientException.ErrorCode
				: Models.Errors.ErrorCode.UnExpectedError;
			response = new HealthCheckResult(errorCode, e);
			_logger.Error("Error while calling CheckInternetConnectivity({0}): (errorCode: {1}, errorMessage: {2})",
				request, errorCode, e.Message);
		}

		return response;
	}

	/// <inheritdoc />
	public async Task<HealthCheckResult> CheckTcpConnectivity(HealthCheckTcpRequest request)
	{
		HealthCheckResult response;
		try
		{
			// Logs only the port, and request?. covers the null case because the null check comes
			// on the next line.
			_logger.Verbose("CheckTcpConnectivity called on port {0}.", request?.Port);
			ThrowIf.Argument.IsNull(request, nameof(request));

			request.Validate();
			bool isHealthy = await _healthCheckGateway.CheckTcpConnectivity(
				request.Endpoints,
				request.Port,
				request.TimeoutMillis).ConfigureAwait(false);
			response = new HealthCheckResult { IsHealthy = isHealthy };
		}
		catch (Exception e)
		{
			var errorCode = (e is WorkspacesClientException workspacesClientException)
				? workspacesClientException.ErrorCode
				: Models.Errors.ErrorCode.UnExpectedError;
			response = new HealthCheckResult(errorCode, e);
			// Unlike PingBroker and CheckInternetConnectivity, the error log leaves the request
			// out and writes only the code and the message.
			_logger.Error("Error while calling CheckTcpConnectivity: (errorCode: {0}, errorMessage: {1})",
				errorCode, e.Message);
		}

		return response;
	}

	/// <inheritdoc />
	public async Task<HealthCheckResult> CheckUdpConnectivity(HealthCheckUdpRequest request)
	{
		HealthCheckResult response;
		try
		{
			_logger.Verbose("CheckUdpConnectivity called on port {0}.", request?.Port);
			ThrowIf.Argument.IsNull(request, nameof(request));

			request.Validate();
			(bool isHealthy, int roundTripTimeMillis) = await _healthCheckGateway.CheckUdpConnectivity(
				request.Endpoints,
				request.Port,
				request.TimeoutMillis).ConfigureAwait(false);
			// The UDP gateway returns a tuple, and its round-trip time is the only timing value
			// any of these probes places on the result.
			response = new HealthCheckResult { IsHealthy = isHealthy, RoundTripTimeMillis = roundTripTimeMillis };
		}
		catch (Exception e)
		{
			var errorCode = (e is WorkspacesClientException workspacesClientException)
				? workspacesClientException.ErrorCode
				: Models.Errors.ErrorCode.UnExpectedError;
			response = new HealthCheckResult(errorCode, e);
			_logger.Error("Error while calling CheckUdpConnectivity: (errorCode: {0}, errorMessage: {1})",
				errorCode, e.Message);
		}

		return response;
	}
}
