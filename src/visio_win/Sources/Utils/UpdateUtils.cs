using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using visio_win.Sources.Logic;

namespace visio_win.Sources.Utils;

public static class UpdateUtils
{
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>
    /// Vérifie s'il existe une mise à jour : lit le JSON {"version":"1.2.0","url":"lien de l'installeur"} de updateUrl
    /// </summary>
    /// <param name="updateUrl">url du JSON de la dernière version</param>
    /// <param name="currentVersion">version de l'application</param>
    /// <returns>le lien de la mise à jour si sa version est plus récente, sinon null</returns>
    public static async Task<string?> CheckForUpdateAsync(string updateUrl, string currentVersion)
    {
        Logger.Instance.Debug(nameof(UpdateUtils), $"{nameof(CheckForUpdateAsync)}: {updateUrl} / current version {currentVersion}");

        try
        {
            var latest = JObject.Parse(await _httpClient.GetStringAsync(updateUrl));
            var latestVersion = Version.Parse((string?)latest["version"] ?? string.Empty);

            return latestVersion > Version.Parse(currentVersion) ? (string?)latest["url"] : null;
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(nameof(UpdateUtils), nameof(CheckForUpdateAsync), exception);
            return null;
        }
    }
}
