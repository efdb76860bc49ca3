using System;
using EUCRemoteDesktopLib.Models.Errors;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public abstract class ResponseBase
    {

        public ResponseBase() { }

        /// <summary>
        /// ex must not be null, because its message is read straight away. HttpStatusCode is not
        /// set here.
        /// </summary>
        public ResponseBase(ErrorCode errorCode, Exception ex)
        {
            ErrorCode = errorCode;
            ErrorMessage = ex.Message;
            FullErrorMessage = ex.ToString();
        }

        /// <summary>
        /// If the response was a failure, an error code will be returned
        /// to indicate what occurred
        /// </summary>
        public ErrorCode? ErrorCode { get; set; }

        /// <summary>
        /// If the response was a failure, additional details will be returned
        /// through this property. Typically this data is used for telemetry
        /// and not presented to UI
        /// </summary>
        public string ErrorMessage { get; set; }

        public string FullErrorMessage { get; set; }

        public int? HttpStatusCode { get; set; }

        /// <summary>
        /// Success is defined only by ErrorCode being null; ErrorMessage and HttpStatusCode are not
        /// checked.
        /// </summary>
        public bool Succeeded => !ErrorCode.HasValue;
    }
}
