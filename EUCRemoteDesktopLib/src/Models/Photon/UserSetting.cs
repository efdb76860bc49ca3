/*
 * A user setting with action, permission and maximum text length; Clone returns a new instance
 * with the same values, keeping null strings null.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class UserSetting : ICloneable
    {
        public string Action { get; set; } = null!;
        public string Permission { get; set; } = null!;
        public int MaximumTextLength { get; set; }

        public object Clone()
        {
            return new UserSetting()
            {
                Action = (string)this.Action?.Clone()!,
                Permission = (string)this.Permission?.Clone()!,
                MaximumTextLength = this.MaximumTextLength
            };
        }
    }
}
