using System.Collections.Generic;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;

/// <summary>
/// 登録リスト永続化モデルです。
/// </summary>
public class RegistrationListEnvelope
{
    /// <summary>
    /// レジストリファイルのスキーマバージョンを取得または設定します。
    /// </summary>
    public int SchemaVersion { get; set; } = 1;

    /// <summary>
    /// 登録リスト保存設定を取得または設定します。
    /// </summary>
    public bool SaveRegistrationList { get; set; } = true;

    /// <summary>
    /// デフォルト接続先の登録コードを取得または設定します。
    /// </summary>
    public string? DefaultRegistrationCode { get; set; }

    /// <summary>
    /// 次に採番するアバター色インデックスを取得または設定します。
    /// </summary>
    public int NextColorIndex { get; set; }

    /// <summary>
    /// 接続先の登録情報一覧を取得または設定します。
    /// </summary>
    public List<RegistrationCodePersistenceEntity> Registrations { get; set; } = [];
}
