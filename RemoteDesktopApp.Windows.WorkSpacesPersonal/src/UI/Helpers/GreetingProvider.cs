using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Helpers;

public static class GreetingProvider
{
    // Pad each boundary by 1s so the refresh timer fires just after a band flips.
    private static readonly TimeSpan BoundaryBuffer = TimeSpan.FromSeconds(1);

    public static string Get(ILocalizationManager localization, DateTime localTime)
    {
        if (localization == null)
        {
            throw new ArgumentNullException(nameof(localization));
        }

        string key;

        // Bands are morning 0-11, afternoon 12-15, evening 16-23; TimeUntilNextChange must use the
        // same boundaries.
        switch (localTime.Hour)
        {
            case < 12:
                key = "GREETING_MORNING";
                break;
            case >= 12 and < 16:
                key = "GREETING_AFTERNOON";
                break;
            default: // 16 through 23
                key = "GREETING_EVENING";
                break;
        }

        return localization.GetString(key);
    }

    /// <summary>
    ///     Time until the next day-part boundary crossing, padded by
    ///     <see cref="BoundaryBuffer"/> so the refresh timer fires just after
    ///     the band actually flips.
    /// </summary>
    public static TimeSpan TimeUntilNextChange(DateTime localTime)
    {
        // Example: 15:30 gives 16:00, so 30 minutes plus the 1s buffer; 20:00 gives midnight, 4
        // hours plus 1s.
        DateTime boundary;

        switch (localTime.Hour)
        {
            case < 12:
                boundary = localTime.Date.AddHours(12);
                break;
            case >= 12 and < 16:
                boundary = localTime.Date.AddHours(16);
                break;
            default:
                // After 16:00 today.
                boundary = localTime.Date.AddDays(1);
                break;
        }

        return boundary - localTime + BoundaryBuffer;
    }
}
