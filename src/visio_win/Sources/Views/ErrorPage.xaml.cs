using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using visio_win.Sources.Datas;
using visio_win.Sources.Logic;

namespace visio_win.Sources.Views;

public sealed partial class ErrorPage : Page
{
    /// <summary>
    /// Page affichée quand le portail est injoignable
    /// </summary>
    public ErrorPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Affiche le message et l'url en erreur
    /// </summary>
    /// <param name="navigationEventArgs">données de navigation (ErrorNavParam)</param>
    protected override void OnNavigatedTo(NavigationEventArgs navigationEventArgs)
    {
        Logger.Instance.Debug(this, $"OnNavigatedTo: {navigationEventArgs.Parameter}");

        if (navigationEventArgs.Parameter is ErrorNavParam errorNavParam)
        {
            MessageTextBlock.Text = errorNavParam.Message;
            UriTextBlock.Text = errorNavParam.Uri.ToString();
        }
    }

    /// <summary>
    /// Revient à la WebView, qui recharge le portail
    /// </summary>
    private void RetryButton_Click(object sender, RoutedEventArgs e)
    {
        Logger.Instance.Debug(this, nameof(RetryButton_Click));

        if (Frame.CanGoBack)
        {
            Frame.GoBack();
        }
    }
}
