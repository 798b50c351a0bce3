// Stand-in for the WinUI XAML compiler's output for App.xaml, compiled only off Windows (see README.md):
// an empty InitializeComponent and the Main that starts the app.
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using System;
using System.Threading;

namespace visio_win;

public partial class App
{
    public void InitializeComponent()
    {
    }

    [STAThread]
    private static void Main(string[] args)
    {
        WinRT.ComWrappersSupport.InitializeComWrappers();
        Application.Start(_ =>
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread()));
            new App();
        });
    }
}
