using System;
using System.IO;

namespace visio_win.Sources.Logic;

/// <summary>
/// Journal de l'application : chaque ligne va dans le fichier de log (dossier local de l'utilisateur, sous visio_win)
/// et dans la sortie de débogage
/// </summary>
public sealed class Logger
{
    private static readonly Lazy<Logger> _instance = new(() => new Logger());

    private readonly object _lock = new();
    private readonly string _logFilePath;

    /// <summary>
    /// Instance unique, créée à la première utilisation
    /// </summary>
    public static Logger Instance => _instance.Value;

    private Logger()
    {
        var logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "visio_win");
        Directory.CreateDirectory(logFolder);
        _logFilePath = Path.Combine(logFolder, "visio_win.log");
    }

    /// <summary>
    /// Trace de débogage
    /// </summary>
    public void Debug(object sender, string message) => Write("DEBUG", sender, message, null);

    /// <summary>
    /// Information
    /// </summary>
    public void Info(object sender, string message) => Write("INFO", sender, message, null);

    /// <summary>
    /// Erreur, avec l'exception si elle existe
    /// </summary>
    public void Error(object sender, string message, Exception? exception = null) => Write("ERROR", sender, message, exception);

    private void Write(string level, object sender, string message, Exception? exception)
    {
        // a string sender is already a name (static classes pass nameof)
        var senderName = sender as string ?? sender.GetType().Name;
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {senderName}: {message}{(exception != null ? $" {exception}" : string.Empty)}";

        System.Diagnostics.Debug.WriteLine(line);

        try
        {
            lock (_lock)
            {
                File.AppendAllText(_logFilePath, line + Environment.NewLine);
            }
        }
        catch (Exception fileException)
        {
            // logging must never break the app
            System.Diagnostics.Debug.WriteLine(fileException);
        }
    }
}
