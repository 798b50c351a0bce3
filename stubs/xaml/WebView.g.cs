// Stand-in for the WinUI XAML compiler's output for Sources/Views/WebView.xaml, compiled only off Windows (see README.md).
#pragma warning disable CS0414 // InfoBarStackPanel is named in the XAML but not used by the code
using Microsoft.UI.Xaml.Controls;

namespace visio_win.Sources.Views;

public sealed partial class WebView
{
    private Page Page = null!;
    private Grid InfoBarStackPanel = null!;
    private ProgressBar MyProgressBar = null!;
    private WebView2 MyWebView = null!;
    private InfoBar CameraInfoBar = null!;
    private InfoBar MicroInfoBar = null!;
    private InfoBar UpdateAvailableInfoBar = null!;
    private InfoBar ErrorInfoBar = null!;

    public void InitializeComponent()
    {
    }
}
