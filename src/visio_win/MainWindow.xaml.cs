using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Newtonsoft.Json;
using System;
using visio_win.Sources.Datas;
using visio_win.Sources.Logic;
using visio_win.Sources.Views;
using Windows.System;

namespace visio_win;

public sealed partial class MainWindow : Window
{
    private readonly string? _updateLink;
    private bool _isForeground;

    /// <summary>
    /// La page WebView affichée (null quand la page d'erreur est affichée)
    /// </summary>
    public WebView? WebView { get; private set; }

    private bool IsMinimized => AppWindow.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Minimized };

    /// <summary>
    /// Ouvre la WebView dans la fenêtre
    /// </summary>
    /// <param name="webViewParameter">paramètres de la WebView</param>
    /// <param name="updateLink">lien de la mise à jour disponible, ou null</param>
    public MainWindow(WebViewParameter webViewParameter, string? updateLink)
    {
        InitializeComponent();

        _updateLink = updateLink;

        Logger.Instance.Debug(this, "MainWindow");

        Activated += MainWindow_Activated;
        Closed += MainWindow_Closed;
        MainFrame.Navigated += MainFrame_Navigated;

        MainFrame.Navigate(typeof(WebView), JsonConvert.SerializeObject(webViewParameter));
    }

    /// <summary>
    /// Ramène la fenêtre au premier plan
    /// </summary>
    public void BringToFront()
    {
        Logger.Instance.Debug(this, nameof(BringToFront));

        if (IsMinimized)
        {
            ((OverlappedPresenter)AppWindow.Presenter).Restore();
        }

        Activate();
    }

    /// <summary>
    /// S'abonne aux événements de chaque nouvelle page WebView (au lancement, puis après "réessayer" de la page d'erreur)
    /// </summary>
    private void MainFrame_Navigated(object sender, NavigationEventArgs e)
    {
        Logger.Instance.Debug(this, $"MainFrame_Navigated: {e.SourcePageType}");

        WebView = e.Content as WebView;

        if (WebView != null)
        {
            WebView.GoFullScreen += (_, args) => AppWindow.SetPresenter(args.GoFullScreen ? AppWindowPresenterKind.FullScreen : AppWindowPresenterKind.Default);
            WebView.IsWindowVisible += (_, args) => args.WindowVisible = AppWindow.IsVisible && !IsMinimized;
            WebView.IsWindowForeground += (_, args) => args.WindowForeground = _isForeground;
            WebView.ShowUpdate += WebView_ShowUpdate;
        }
    }

    /// <summary>
    /// Ouvre le lien de la mise à jour
    /// </summary>
    private async void WebView_ShowUpdate(object? sender, EventArgs e)
    {
        Logger.Instance.Debug(this, $"WebView_ShowUpdate: {_updateLink}");

        try
        {
            await Launcher.LaunchUriAsync(new Uri(_updateLink!));
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(WebView_ShowUpdate), exception);
        }
    }

    /// <summary>
    /// Suit le premier plan ; à chaque activation, vérifie l'accès à la caméra et au micro
    /// </summary>
    private void MainWindow_Activated(object sender, WindowActivatedEventArgs args)
    {
        _isForeground = args.WindowActivationState != WindowActivationState.Deactivated;

        Logger.Instance.Debug(this, $"MainWindow_Activated: {args.WindowActivationState}");

        if (_isForeground)
        {
            WebView?.CheckCameraAccessStatus();
            WebView?.CheckMicrophoneAccessStatus();
        }
    }

    /// <summary>
    /// Vide les notifications et ferme la WebView
    /// </summary>
    private void MainWindow_Closed(object sender, WindowEventArgs args)
    {
        Logger.Instance.Debug(this, nameof(MainWindow_Closed));

        WebView?.DoClearToastHistory();
        WebView?.Close();
    }

    /// <summary>
    /// Commandes clavier : Ctrl+Maj+I outils de développement, Ctrl+Maj+Suppr vider le cache, Ctrl+Maj+R recharger le portail
    /// </summary>
    private async void KeyboardAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        Logger.Instance.Debug(this, $"KeyboardAccelerator_Invoked: {sender.Key}");

        args.Handled = true;

        try
        {
            switch (sender.Key)
            {
                case VirtualKey.I:
                    WebView?.EnableDevTools();
                    break;
                case VirtualKey.Delete when WebView != null:
                    await WebView.ClearWebViewCacheAsync();
                    break;
                case VirtualKey.R when WebView != null:
                    await WebView.ClientOriginChangedAsync();
                    break;
            }
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(KeyboardAccelerator_Invoked), exception);
        }
    }
}
