/*
 * Carries client customization: branding, configuration and add-ins. AddIns has no initializer and
 * stays null until set, and the error constructor only forwards to ResponseBase.
 */
using EUCRemoteDesktopLib.Models.ClientCustomization;
using EUCRemoteDesktopLib.Models.Errors;
using System;
using System.Collections.Generic;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class GetClientCustomizationResult : ResponseBase
    {
        public ClientBranding Branding {  get; set; }
        public ClientConfiguration Configuration { get; set; }
        public List<ClientAddIn> AddIns { get; set; }

        public GetClientCustomizationResult() { }

        public GetClientCustomizationResult(ErrorCode errorCode, Exception exp) : base(errorCode, exp)
        {

        }

    }
}
