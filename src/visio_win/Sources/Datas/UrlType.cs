namespace visio_win.Sources.Datas;

/// <summary>
/// Types d'url que l'application ouvre
/// </summary>
public enum UrlType
{
    PORTAIL,
    MS_VISIO
}

public static class UrlTypeExtensions
{
    /// <summary>
    /// Nom de l'url dans les settings : portail, ms_visio
    /// </summary>
    public static string ToValue(this UrlType urlType) => urlType.ToString().ToLowerInvariant();
}
