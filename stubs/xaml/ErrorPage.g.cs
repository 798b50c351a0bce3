// Stand-in for the WinUI XAML compiler's output for Sources/Views/ErrorPage.xaml, compiled only off Windows (see README.md).
using Microsoft.UI.Xaml.Controls;

namespace visio_win.Sources.Views;

public sealed partial class ErrorPage
{
    private TextBlock MessageTextBlock = null!;
    private TextBlock UriTextBlock = null!;

    public void InitializeComponent()
    {
    }
}
