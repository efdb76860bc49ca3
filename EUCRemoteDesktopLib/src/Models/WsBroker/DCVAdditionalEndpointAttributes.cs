/*
 * Carries an endpoint routing path and renders it as "{ routingPath: value }", which
 * ExtendedDCVEndpoint.ToString embeds.
 */
namespace EUCRemoteDesktopLib.Models.WsBroker
{
    public class DCVAdditionalEndpointAttributes
    {
        public string routingPath { get; set; }

        public override string ToString()
        {
            return $"{{ {nameof(routingPath)}: {routingPath} }}";
        }
    }
}
