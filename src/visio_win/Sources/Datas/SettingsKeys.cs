namespace visio_win.Sources.Datas;

/// <summary>
/// Clés des settings de l'application (App.config, appSettings)
/// </summary>
public enum SettingsKeys
{
    EnableDevTools,
    VisioUrl,
    UpdateUrl,
    MsixOldPackageName,
    MsixOldProcessName
}
