// Stand-in for the WinUI XAML compiler's output for MainWindow.xaml, compiled only off Windows (see README.md).
using Microsoft.UI.Xaml.Controls;

namespace visio_win;

public sealed partial class MainWindow
{
    private Frame MainFrame = null!;

    public void InitializeComponent()
    {
    }
}
