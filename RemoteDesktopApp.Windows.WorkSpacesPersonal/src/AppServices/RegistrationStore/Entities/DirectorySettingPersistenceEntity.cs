namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;

/// <summary>
/// ディレクトリ設定のディスク格納用エンティティ
/// </summary>
/// <typeparam name="T">設定値の型</typeparam>
public class DirectorySettingPersistenceEntity<T>
{
    /// <summary>
    /// ローカル設定値
    /// </summary>
    public T? LocalSetting;

    /// <summary>
    /// 管理者設定値（既定は true）
    /// </summary>
    public bool AdminSetting = true;
}
