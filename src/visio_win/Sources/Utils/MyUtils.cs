using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Reflection;
using visio_win.Sources.Logic;

namespace visio_win.Sources.Utils;

/// <summary>
/// Lecture et écriture des settings de l'application (appSettings du fichier de configuration)
/// </summary>
public static class MyUtils
{
    /// <summary>
    /// Lire un setting
    /// </summary>
    /// <param name="key">clé du setting</param>
    /// <returns>la valeur ou null si absent</returns>
    public static string? ReadSettingAsString(string key)
    {
        try
        {
            return ConfigurationManager.AppSettings[key];
        }
        catch (ConfigurationErrorsException exception)
        {
            Logger.Instance.Error(nameof(MyUtils), nameof(ReadSettingAsString), exception);
            return null;
        }
    }

    /// <summary>
    /// Lire un setting booléen
    /// </summary>
    /// <param name="key">clé du setting</param>
    /// <returns>la valeur ou null si absent ou pas un booléen</returns>
    public static bool? ReadSettingAsBool(string key)
    {
        return bool.TryParse(ReadSettingAsString(key), out bool value) ? value : null;
    }

    /// <summary>
    /// Lire un setting écrit en JSON
    /// </summary>
    /// <param name="key">clé du setting</param>
    /// <returns>l'objet ou null si absent ou invalide</returns>
    public static T? ReadSettingAs<T>(string key) where T : class
    {
        var json = ReadSettingAsString(key);
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }

        try
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(nameof(MyUtils), $"{nameof(ReadSettingAs)}: {key}", exception);
            return null;
        }
    }

    /// <summary>
    /// Ajouter ou mettre à jour un setting, puis enregistrer le fichier de configuration
    /// </summary>
    /// <param name="key">clé du setting</param>
    /// <param name="value">valeur</param>
    public static void AddUpdateAppSettings(string key, object value)
    {
        Logger.Instance.Debug(nameof(MyUtils), $"{nameof(AddUpdateAppSettings)}: {key} = {value}");

        try
        {
            var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var settings = configFile.AppSettings.Settings;
            if (settings[key] == null)
            {
                settings.Add(key, value.ToString());
            }
            else
            {
                settings[key].Value = value.ToString();
            }

            configFile.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
        }
        catch (ConfigurationErrorsException exception)
        {
            Logger.Instance.Error(nameof(MyUtils), nameof(AddUpdateAppSettings), exception);
        }
    }

    /// <summary>
    /// Version de l'application
    /// </summary>
    public static string GetAppVersion()
    {
        return Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? string.Empty;
    }
}
