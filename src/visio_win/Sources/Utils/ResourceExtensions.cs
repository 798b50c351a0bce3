using Microsoft.Windows.ApplicationModel.Resources;

namespace visio_win.Sources.Utils;

public static class ResourceExtensions
{
    private static readonly ResourceLoader _resourceLoader = new();

    /// <summary>
    /// Texte localisé d'une clé de Strings/*/Resources.resw
    /// </summary>
    public static string GetLocalized(this string resourceKey) => _resourceLoader.GetString(resourceKey);
}
