/*
 * Builds HTTP workers from proxy settings, either with fallback, where retry is off by default, or
 * without it.
 */
using System.Net.Http;
using EUCRemoteDesktopLib.Models;

namespace EUCRemoteDesktopLib.Internal.HttpWorker;

internal interface IHttpClientWorkerFactory
{
    IHttpClientWorkerWithFallback Create(
        ProxySettings proxySetting,
        bool retryEnabled = false);

    IHttpClientWorker CreateWithoutFallback(
        ProxySettings proxySetting,
        bool retryEnabled);
}
