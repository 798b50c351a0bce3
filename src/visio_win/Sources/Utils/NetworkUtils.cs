using System;

namespace visio_win.Sources.Utils;

public static class NetworkUtils
{
    /// <summary>
    /// Vérifie si deux urls ont le même domaine de base (les deux derniers labels de l'hôte : portail.example.fr et visio.example.fr)
    /// </summary>
    public static bool IsSameBaseDomain(string url1, string url2)
    {
        var baseDomain1 = GetBaseDomain(url1);

        return baseDomain1 != null && string.Equals(baseDomain1, GetBaseDomain(url2), StringComparison.OrdinalIgnoreCase);
    }

    private static string? GetBaseDomain(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri) || string.IsNullOrEmpty(uri.Host))
        {
            return null;
        }

        var labels = uri.Host.Split('.');

        return string.Join('.', labels[Math.Max(0, labels.Length - 2)..]);
    }
}
