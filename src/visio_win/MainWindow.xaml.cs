using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using visio_win.Sources.Datas;
using visio_win.Sources.Logic;
using visio_win.Sources.Views;

namespace visio_win;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Ouvre la WebView dans la fenêtre
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();

        Logger.Instance.Debug(this, "MainWindow");

        MainFrame.Navigate(typeof(WebView), JsonConvert.SerializeObject(new WebViewParameter()));
    }
}
