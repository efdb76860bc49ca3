namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;

/// <summary>
/// 自動ログアップロード設定のディスク格納用エンティティ
/// </summary>
public class AutoLogUploadPersistenceEntity
{
    /// <summary>
    /// 自動ログアップロード設定
    /// </summary>
    public DirectorySettingPersistenceEntity<bool> AutoLogUploadSetting = new() { LocalSetting = true, AdminSetting = true };
}
