using System;

namespace visio_win.Sources.Datas;

/// <summary>
/// La fenêtre renseigne si elle est affichée (ni cachée, ni réduite)
/// </summary>
public class WindowVisibleArgs : EventArgs
{
    public bool WindowVisible { get; set; }
}
