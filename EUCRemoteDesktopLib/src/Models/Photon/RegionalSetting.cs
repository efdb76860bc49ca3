/*
 * One named regional setting value; Clone builds a new instance from the same name and value,
 * keeping null for a field that is null.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class RegionalSetting : ICloneable
    {
        public string RegionalSettingName { get; set; } = null!;
        public string RegionalSettingValue { get; set; } = null!;

        public object Clone()
        {
            return new RegionalSetting()
            {
                RegionalSettingName = (string)this.RegionalSettingName?.Clone()!,
                RegionalSettingValue = (string)this.RegionalSettingValue?.Clone()!,
            };
        }
    }
}
