/*
 * Single-method asynchronous contract whose instances come from
 * IServiceFactory.CreateCustomizationService, which takes an optional logger.
 */
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using System.Threading.Tasks;

namespace EUCRemoteDesktopLib.Services
{
    public interface CustomizationService
    {
        Task<GetClientCustomizationResult> GetClientCustomization(GetClientCustomizationRequest request);
    }
}
