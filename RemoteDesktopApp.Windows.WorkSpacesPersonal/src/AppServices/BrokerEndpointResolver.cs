/*
 * Turns a registration code into the broker endpoints for its region and packages that list with
 * authentication details into self-service request contexts and typed requests. Resolve is the
 * shared lookup; CreateSelfServiceRequestFactory wraps it in a deferred factory, and CreateRequest
 * calls such a factory and copies the context's fields onto a new request of the requested type.
 */
using System;
using System.Collections.Generic;
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    internal static class BrokerEndpointResolver
    {
        public static List<GenericEndpoint>? Resolve(
            string registrationCode,
            IEndpointBuilder endpointBuilder,
            Amazon.CalmeNix.ILogger logger,
            string stepName,
            string? resolvedRegionKey = null)
        {
            // The optional resolved region key is handed to the parser together with the
            // registration code.
            Region? region = RegistrationCodeParser.ResolveRegion(registrationCode, resolvedRegionKey);
            if (region == null)
            {
                logger.Error("[{StepName}] Cannot resolve region from registration code", stepName);
                return null;
            }

            var endpoints = endpointBuilder.BuildWsBrokerEndpoints(region);
            // A null list and an empty list are both treated as failure and reported as null,
            // tagged with the caller's step name.
            if (endpoints == null || endpoints.Count == 0)
            {
                logger.Error("[{StepName}] No broker endpoints for region: {Region}", stepName, region.Name);
                return null;
            }

            return endpoints;
        }

        public static Func<WorkSpaceSelfServiceRequestContext> CreateSelfServiceRequestFactory(
            StreamableResource resource,
            AuthenticateResult authenticateResult,
            string registrationCode,
            IEndpointBuilder endpointBuilder,
            Amazon.CalmeNix.ILogger logger,
            string? resolvedRegionKey = null)
        {
            // Nothing is resolved until the returned delegate runs, and each run resolves
            // endpoints again and reads SuccessDetails from the captured result at that moment.
            return () =>
            {
                var endpoints = Resolve(registrationCode, endpointBuilder, logger, "SelfService", resolvedRegionKey)
                               ?? new List<GenericEndpoint>();

                var authSuccess = authenticateResult.SuccessDetails;
                return new WorkSpaceSelfServiceRequestContext(
                    resource.ResourceId,
                    authSuccess?.Value ?? "",
                    ResolveExpiry(authSuccess?.ExpirationTimestamp),
                    authSuccess?.SessionContext,
                    endpoints,
                    ProxySettings.SystemProxy,
                    GetProductVersion<WorkSpaceSelfServiceRequestContext>(),
                    Environment.OSVersion.Version.ToString());
            };
        }

        /// <summary>
        /// Each call invokes the factory once, so every request built this way triggers a fresh
        /// endpoint resolution.
        /// </summary>
        public static T CreateRequest<T>(Func<WorkSpaceSelfServiceRequestContext> contextFactory)
            where T : WorkspaceSelfServiceRequest, new()
        {
            var context = contextFactory();
            return new T
            {
                ResourceId = context.ResourceId,
                AuthToken = context.AuthToken,
                Expiry = context.Expiry,
                SessionContext = context.SessionContext,
                EndpointUrls = context.EndpointUrls,
                ProxySettings = context.ProxySettings,
                ClientVersion = context.ClientVersion,
                PlatformVersion = context.PlatformVersion
            };
        }

        public static string GetProductVersion<T>()
        {
            // Returns "0.0.0" when the assembly that defines T carries no version.
            return typeof(T).Assembly.GetName().Version?.ToString() ?? "0.0.0";
        }

        private static string? ResolveExpiry(long? expirationTimestamp)
        {
            // Example: null, 0 or a negative value gives null; 12345 gives "12345".
            return expirationTimestamp.HasValue && expirationTimestamp.Value > 0
                ? expirationTimestamp.Value.ToString()
                : null;
        }
    }
}
