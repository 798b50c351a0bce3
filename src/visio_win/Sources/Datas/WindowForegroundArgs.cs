using System;

namespace visio_win.Sources.Datas;

/// <summary>
/// La fenêtre renseigne si elle est au premier plan
/// </summary>
public class WindowForegroundArgs : EventArgs
{
    public bool WindowForeground { get; set; }
}
