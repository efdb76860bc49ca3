/*
 * Returns the local time-zone Id as the runtime reports it, with no conversion. It falls back to
 * "Pacific Standard Time" when the Id is blank or when reading it throws, and logs which path it
 * took.
 */
using System;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.Infrastructure
{
    public class WindowsTimeZoneService : ITimeZoneService
    {
        public string GetWindowsEquivalentTimeZoneId()
        {
            try
            {
                string currentTimeZoneId = TimeZoneInfo.Local.Id;
                // A blank Id is replaced rather than returned, so callers never receive an empty
                // zone.
                if (String.IsNullOrWhiteSpace(currentTimeZoneId))
                {
                    Log.Warning("Found null or empty timezone, using default of Pacific Standard Time");
                    return "Pacific Standard Time";
                }
                else
                {
                    Log.Info("Found Timezone of " + currentTimeZoneId);
                    return currentTimeZoneId;
                }
            }
            catch (Exception ex)
            {
                // This is the same fallback literal as the blank-Id branch; change both together.
                String defaultTimeZone = "Pacific Standard Time";
                Log.Warning($"Exception during retrieving timezone of type {ex.GetType()}, message {ex.Message}, using default of {defaultTimeZone}");
                return defaultTimeZone;
            }
        }
    }
}
