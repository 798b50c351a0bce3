using System;

namespace visio_win.Sources.Datas;

/// <summary>
/// Demande de passage en plein écran (true) ou de retour au mode normal (false)
/// </summary>
public class GoFullScreenArgs(bool goFullScreen) : EventArgs
{
    public bool GoFullScreen { get; } = goFullScreen;
}
