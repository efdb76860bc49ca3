/*
 * Adds no members, so success or failure is read only from the ResponseBase fields.
 */
using System;
using EUCRemoteDesktopLib.Models.Errors;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class RegionalSettingsResponse : ResponseBase
    {
        public RegionalSettingsResponse() { }
        public RegionalSettingsResponse(ErrorCode errorCode, Exception ex) : base(errorCode, ex) { }

    }
}
