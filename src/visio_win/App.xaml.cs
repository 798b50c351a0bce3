using Microsoft.UI.Xaml;
using System;
using visio_win.Sources.Logic;
using WinRT.Interop;

namespace visio_win;

public partial class App : Application
{
    private MainWindow? _mainWindow;

    /// <summary>
    /// Handle de la fenêtre principale (pour les pickers de la WebView)
    /// </summary>
    public static IntPtr MainWindowHandle { get; private set; }

    /// <summary>
    /// Initialise l'application
    /// </summary>
    public App()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Ouvre la fenêtre principale
    /// </summary>
    /// <param name="args">données du lancement</param>
    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        Logger.Instance.Debug(this, nameof(OnLaunched));

        _mainWindow = new MainWindow();
        MainWindowHandle = WindowNative.GetWindowHandle(_mainWindow);
        _mainWindow.Activate();
    }
}
