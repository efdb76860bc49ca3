/*
 * Gives a time zone as its Windows-equivalent ID.
 */
namespace WorkSpacesClient.Common.Infrastructure
{
    public interface ITimeZoneService
    {
        string GetWindowsEquivalentTimeZoneId();
    }
}
