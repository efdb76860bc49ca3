/*
 * Holds the catalog list from a catalog call. Response starts as an empty list, so callers can
 * enumerate it without a null check unless it is reassigned.
 */
using System;
using System.Collections.Generic;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Photon;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class GetCatalogResult : ResponseBase
    {
        public GetCatalogResult() { }
        public GetCatalogResult(ErrorCode errorCode, Exception exp) : base(errorCode, exp) { }  

        public List<CatalogModel> Response { get; set; } = new List<CatalogModel>();

    }
}
