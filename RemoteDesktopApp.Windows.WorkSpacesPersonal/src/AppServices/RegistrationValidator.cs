using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
/// Service-backed registration validation. Calls GetAuthInfo on the authentication service
/// created via <see cref="IServiceFactory.CreateAuthenticationService"/>.
/// Keeps HTTP, auth, and response shape in one place; a platform-ACL rejection is inferred
/// from an <c>ACCESS_DENIED</c> in the response.
/// </summary>
public class RegistrationValidator(
    IServiceFactory serviceFactory,
    IEndpointBuilder endpointBuilder,
    IDomainResolver domainResolver,
    ILogger logger)
    : IRegistrationValidator
{
    private readonly IServiceFactory _serviceFactory = ThrowIf.Argument.IsNull(serviceFactory);
    private readonly IEndpointBuilder _endpointBuilder = ThrowIf.Argument.IsNull(endpointBuilder);
    private readonly IDomainResolver _domainResolver = ThrowIf.Argument.IsNull(domainResolver);
    private readonly ILogger _logger = ThrowIf.Argument.IsNull(logger);

    /// <summary>
    /// Validates the supplied registration input — either a registration code
    /// (<c>&lt;prefix&gt;+&lt;code&gt;</c>) or a connection alias (FQDN).
    /// For an alias, the region key is resolved via DNS first and then the call
    /// proceeds exactly like a registration code with <c>regionKey</c> as the prefix.
    /// </summary>
    public async Task<ValidateRegistrationResult> ValidateAsync(string registrationCode, CancellationToken cancellationToken)
    {
        ThrowIf.Argument.IsNull(registrationCode);

        // Each failure path sets an override error; the InvalidFormat fallback below covers a null
        // pair without one.
        var (wireRegCode, regType, regionKey, errorOverride) = await ResolveRegistrationAsync(
            registrationCode,
            cancellationToken).ConfigureAwait(false);

        if (wireRegCode is null || regionKey is null)
        {
            return ValidateRegistrationResult.Invalid(errorOverride ?? ValidateRegistrationError.InvalidFormat);
        }

        // For codes regionKey equals the parsed prefix, so both paths resolve the same way;
        // aliases rely entirely on the DNS key.
        var region = RegistrationCodeParser.ResolveRegion(wireRegCode, regionKey);
        if (region is null)
        {
            _logger.Error("[RegistrationValidator] Region '{Region}' is not known to this client", regionKey);
            return ValidateRegistrationResult.Invalid(ValidateRegistrationError.InvalidFormat);
        }

        var endpoints = _endpointBuilder.BuildWsBrokerEndpoints(region);
        if (endpoints is null || endpoints.Count == 0)
        {
            _logger.Error("[RegistrationValidator] No broker endpoints for region: {Region}", region.Name);
            return ValidateRegistrationResult.Invalid(ValidateRegistrationError.NoEndpoints);
        }

        // ClientVersion and ProductVersion both come from the assembly version, or "0.0.0" when it
        // has none.
        var clientVersion = typeof(RegistrationValidator).Assembly.GetName().Version?.ToString() ?? "0.0.0";
        var authService = _serviceFactory.CreateAuthenticationService(_logger);
        var request = new GetAuthInfoRequest
        {
            ClientVersion = clientVersion,
            EndpointUrls = endpoints,
            ProxySettings = ProxySettings.SystemProxy,
            RegCode = wireRegCode,
            RegType = regType,
            ProductVersion = clientVersion,
            Platform = "Windows",
        };

        try
        {
            // Checked once before the call only; the request itself receives no token, so
            // cancellation cannot interrupt it.
            cancellationToken.ThrowIfCancellationRequested();
            _logger.Info("[RegistrationValidator] Calling GetAuthInfo for {Region} (RegType={RegType})", region.Name, regType);
            var result = await authService.GetAuthInfo(request).ConfigureAwait(false);

            if (!result.Succeeded)
            {
                // A message containing ACCESS_DENIED overrides whatever the error code says.
                var mapped = ClassifyAuthInfoError(result);
                _logger.Error(
                    "[RegistrationValidator] GetAuthInfo failed — ErrorCode: {Code}, Message: {Message}, Mapped: {Mapped}",
                    result.ErrorCode, result.ErrorMessage, mapped);
                return ValidateRegistrationResult.Invalid(mapped, result.ErrorMessage);
            }

            _logger.Info("[RegistrationValidator] GetAuthInfo succeeded — OrgName: {Org}", result.OrgName ?? "(none)");
            return ValidateRegistrationResult.Valid(regionKey, result.OrgName);
        }
        catch (OperationCanceledException)
        {
            // Rethrown before the general catch so cancellation is not reported as a network
            // error.
            throw;
        }
        catch (Exception ex)
        {
            _logger.Error("[RegistrationValidator] GetAuthInfo threw — {Message}", ex.Message);
            // Any other exception, including ones unrelated to the network, is reported as
            // NetworkError.
            return ValidateRegistrationResult.Invalid(ValidateRegistrationError.NetworkError, ex.Message);
        }
    }

    /// <summary>
    /// Maps a non-success <see cref="GetAuthInfoResult"/> to the appropriate
    /// <see cref="ValidateRegistrationError"/>. <c>ACCESS_DENIED</c> in the
    /// message is treated as the platform-ACL rejection marker.
    /// </summary>
    private static ValidateRegistrationError ClassifyAuthInfoError(GetAuthInfoResult result)
    {
        if (!string.IsNullOrEmpty(result.ErrorMessage) &&
            result.ErrorMessage.Contains("ACCESS_DENIED", StringComparison.OrdinalIgnoreCase))
        {
            return ValidateRegistrationError.PlatformNotAuthorized;
        }

        return result.ErrorCode switch
        {
            ErrorCode.InvalidInput                    => ValidateRegistrationError.InvalidFormat,
            ErrorCode.AuthInfoNotFound                => ValidateRegistrationError.NotFound,
            ErrorCode.RegCodeFormatInvalid            => ValidateRegistrationError.NotFound,
            ErrorCode.AuthServerFailure               => ValidateRegistrationError.NetworkError,
            ErrorCode.AuthInfoRegCodeInvalid          => ValidateRegistrationError.NetworkError,
            ErrorCode.RegistrationCodeAlreadyUsed     => ValidateRegistrationError.NetworkError,
            ErrorCode.AuthInfoServiceUnavailable      => ValidateRegistrationError.NetworkError,
            ErrorCode.AuthInfoServerError             => ValidateRegistrationError.NetworkError,
            _ => ValidateRegistrationError.Unknown,
        };
    }

    /// <summary>
    /// Resolves the user's typed registration input into the (prefix, type, regionKey)
    /// triple needed by the service layer. A registration code: wire = full code,
    /// type = Registration Code, and the region key is the substring before the
    /// '+'. A connection alias (FQDN): the region key is fetched from the
    /// DNS TXT lookup; the alias is sent on the wire with type = Connection Alias.
    /// </summary>
    private async Task<(string? WireRegCode, RegistrationType RegType, string? RegionKey, ValidateRegistrationError? ErrorOverride)>
        ResolveRegistrationAsync(string registrationInput, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(registrationInput))
        {
            _logger.Error("[RegistrationValidator] Registration input is empty");
            return (null, RegistrationType.RegistrationCode, null, ValidateRegistrationError.InvalidFormat);
        }

        if (RegistrationCodeParser.IsConnectionAlias(registrationInput))
        {
            // The alias is lower-cased before the lookup and on the wire, so case variants of one
            // alias behave identically.
            var @alias = registrationInput.Trim().ToLowerInvariant();
            _logger.Info("[RegistrationValidator] Resolving region for connection alias: {Alias}", @alias);

            string? regionKey;
            try
            {
                regionKey = await _domainResolver.ResolveRegionKeyAsync(@alias, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error("[RegistrationValidator] DNS lookup threw for alias {Alias}: {Message}", @alias, ex.Message);
                // A lookup exception is NetworkError, while a successful lookup with no key is
                // NotFound below.
                return (null, RegistrationType.RegistrationCode, null, ValidateRegistrationError.NetworkError);
            }

            if (string.IsNullOrWhiteSpace(regionKey))
            {
                _logger.Error("[RegistrationValidator] DNS TXT lookup returned no region key for alias: {Alias}", @alias);
                return (null, RegistrationType.RegistrationCode, null, ValidateRegistrationError.NotFound);
            }

            _logger.Info("[RegistrationValidator] Region Key obtained from alias: {RegionKey}", regionKey);
            return (@alias, RegistrationType.ConnectionAlias, regionKey, null);
        }

        var regionPrefix = RegistrationCodeParser.GetRegionKey(registrationInput);
        _logger.Info("[RegistrationValidator] Validating registration code with region prefix: {Region}", regionPrefix ?? "(invalid)");

        if (string.IsNullOrEmpty(regionPrefix))
        {
            _logger.Error("[RegistrationValidator] Cannot resolve region from registration code");
            return (null, RegistrationType.RegistrationCode, null, ValidateRegistrationError.InvalidFormat);
        }

        // The code is sent trimmed but with its original case; only aliases are lower-cased.
        return (registrationInput.Trim(), RegistrationType.RegistrationCode, regionPrefix, null);
    }
}
