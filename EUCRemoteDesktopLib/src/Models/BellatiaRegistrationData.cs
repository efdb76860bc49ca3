/*
 * Immutable types that pair a registration code with the region it belongs to and its registration
 * type. Every property is set once in a constructor and has only a getter.
 */
using System;

namespace EUCRemoteDesktopLib.Models
{
    public class BellatiaRegion
    {
        /// <summary>
        /// Stores the four strings exactly as given; none of them is checked for null or empty.
        /// </summary>
        public BellatiaRegion(string name, string realm, string marketplaceId, string endpointRegion )
        {
            this.Name = name;
            this.Realm = realm;
            this.MarketplaceId = marketplaceId;
            this.EndpointRegion = endpointRegion;
        }
        public string Name { get; }
        public string Realm { get; }
        public string MarketplaceId { get; }
        public string EndpointRegion { get; }
    }
        
    public class BellatiaRegistrationData
    {
        public BellatiaRegion Region { get; }
        public string FullRegistrationCode { get; }
        public RegistrationType Type { get; }

        public BellatiaRegistrationData(string registrationCode, BellatiaRegion region, RegistrationType type)
        {
            FullRegistrationCode = registrationCode;
            Region = region;
            Type = type;
        }
    }
}
