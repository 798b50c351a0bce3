using System;

namespace visio_win.Sources.Datas;

/// <summary>
/// Paramètre de navigation vers la WebView (sérialisé en JSON par la fenêtre principale)
/// </summary>
public class WebViewParameter
{
    public bool UpdateAvailable;
    public Uri? LaunchedUri;
}
