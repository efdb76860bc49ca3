/*
 * Action results come in two shapes. The generic one pairs ResultType with typed ResultValues, and
 * the non-generic one carries only ResultType for responses without values.
 */
namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common
{
    internal class WsBrokerDoActionResponse<T> : WsBrokerResponse where T : class
    {
        public WsBrokerDoActionResult<T> ActionResult { get; set; }
    }

    internal class WsBrokerDoActionResult<T>
    {
        public string ResultType { get; set; }
        public T ResultValues { get; set; }
    }

    internal class WsBrokerDoActionResult
    {
        public string ResultType { get; set; }
    }
}
