using System;

namespace visio_win.Sources.Datas;

/// <summary>
/// Paramètre de navigation vers la page d'erreur
/// </summary>
public class ErrorNavParam(Uri uri, string message)
{
    public Uri Uri { get; } = uri;
    public string Message { get; } = message;
}
