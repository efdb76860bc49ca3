/*
 * Holds one saved registration entry: its code, region key, display details, last-use time and
 * three nested setting objects. The three setting properties ignore null assignments, so each
 * always returns an object, either the last non-null value set or the default created in the
 * private fields at the end.
 */
using System;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;

/// <summary>
/// 登録コード情報のディスク格納用エンティティ
/// </summary>
public class RegistrationCodePersistenceEntity
{
    /// <summary>
    /// ディスク保存用の登録コード
    /// </summary>
    public string RegistrationCode { get; set; } = string.Empty;

    /// <summary>
    /// カスタム説明
    /// </summary>
    public string? CustomDescription { get; set; }

    /// <summary>
    /// 組織名
    /// </summary>
    public string? OrgName { get; set; }

    /// <summary>
    /// 暗号化されたユーザー名
    /// </summary>
    public string? EncryptedUsername { get; set; }

    /// <summary>
    /// クライアント体験ポリシー
    /// </summary>
    public string? ClientExperiencePolicy { get; set; }

    /// <summary>
    /// リージョンキー
    /// </summary>
    public string RegionKey { get; set; } = string.Empty;

    /// <summary>
    /// 色
    /// </summary>
    public string? Color { get; set; }

    /// <summary>
    /// 最後に使用した日時
    /// </summary>
    public DateTime? LastUsed { get; set; }

    /// <summary>
    /// この接続先のログイン情報を記憶する設定
    /// </summary>
    public DirectorySettingPersistenceEntity<bool> RememberMeSetting
    {
        get => _rememberMeSetting;
        set
        {
            // A null assignment is skipped, so the previous object stays in place and readers of
            // this property never get null.
            if (value != null)
            {
                _rememberMeSetting = value;
            }
        }
    }

    /// <summary>
    /// WorkSpaces Personal ログレベル設定
    /// </summary>
    public DirectorySettingPersistenceEntity<int> LogLevelSetting
    {
        get => _logLevelSetting;
        set
        {
            // Same null guard as the remember-me setting: the log level object keeps its prior or
            // default value.
            if (value != null)
            {
                _logLevelSetting = value;
            }
        }
    }

    /// <summary>
    /// 自動ログアップロード設定
    /// </summary>
    public AutoLogUploadPersistenceEntity DiagnosticUploadSetting
    {
        get => _diagnosticUploadSetting;
        set
        {
            // Null is ignored here too, keeping the default upload object with both flags true.
            if (value != null)
            {
                _diagnosticUploadSetting = value;
            }
        }
    }

    /// <summary>
    /// By default, remember-me is off locally while the admin setting is true.
    /// </summary>
    private DirectorySettingPersistenceEntity<bool> _rememberMeSetting = new() { LocalSetting = false, AdminSetting = true };
    /// <summary>
    /// The local log level starts at 2, with the admin setting true.
    /// </summary>
    private DirectorySettingPersistenceEntity<int> _logLevelSetting = new() { LocalSetting = 2, AdminSetting = true };
    private AutoLogUploadPersistenceEntity _diagnosticUploadSetting = new();
}
