using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;
using System;
using System.Threading.Tasks;
using visio_win.Sources.Datas;
using visio_win.Sources.Logic;
using visio_win.Sources.Utils;
using WinRT.Interop;
using IProtocolActivatedEventArgs = Windows.ApplicationModel.Activation.IProtocolActivatedEventArgs;

namespace visio_win;

public partial class App : Application
{
    private const string AppLinkScheme = "gardedex-visio";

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
    /// Une seule instance : un second lancement passe son activation à la première et se ferme.
    /// Sinon, enregistre le protocol app et les clicks sur les notifications, lance la migration depuis l'ancienne app MSIX,
    /// vérifie s'il existe une mise à jour, puis ouvre la fenêtre principale
    /// </summary>
    /// <param name="args">données du lancement</param>
    protected override async void OnLaunched(LaunchActivatedEventArgs args)
    {
        Logger.Instance.Debug(this, nameof(OnLaunched));

        try
        {
            var activatedEventArgs = AppInstance.GetCurrent().GetActivatedEventArgs();
            var mainInstance = AppInstance.FindOrRegisterForKey("main");
            if (!mainInstance.IsCurrent)
            {
                Logger.Instance.Debug(this, $"OnLaunched: redirecting {activatedEventArgs.Kind} to the running instance");

                await mainInstance.RedirectActivationToAsync(activatedEventArgs);
                Exit();
                return;
            }

            mainInstance.Activated += MainInstance_Activated;
            ActivationRegistrationManager.RegisterForProtocolActivation(AppLinkScheme, $"{Environment.ProcessPath},0", "Visio", string.Empty);
            ToastNotificationManagerCompat.OnActivated += ToastNotificationManagerCompat_OnActivated;

            var msixOldPackageName = MyUtils.ReadSettingAsString(nameof(SettingsKeys.MsixOldPackageName));
            if (!string.IsNullOrEmpty(msixOldPackageName))
            {
                // without holding the window back
                _ = Task.Run(() => MigrateFromMsixAsync(msixOldPackageName));
            }

            var updateUrl = MyUtils.ReadSettingAsString(nameof(SettingsKeys.UpdateUrl));
            var updateLink = string.IsNullOrEmpty(updateUrl) ? null : await UpdateUtils.CheckForUpdateAsync(updateUrl, MyUtils.GetAppVersion());

            var webViewParameter = new WebViewParameter()
            {
                UpdateAvailable = updateLink != null,
                LaunchedUri = (activatedEventArgs.Data as IProtocolActivatedEventArgs)?.Uri,
            };

            _mainWindow = new MainWindow(webViewParameter, updateLink);
            MainWindowHandle = WindowNative.GetWindowHandle(_mainWindow);
            _mainWindow.Activate();
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(OnLaunched), exception);
        }
    }

    /// <summary>
    /// Supprime l'ancienne app MSIX : arrête son processus, puis retire son package
    /// </summary>
    /// <param name="oldPackageName">nom du package de l'ancienne app</param>
    private async Task MigrateFromMsixAsync(string oldPackageName)
    {
        Logger.Instance.Debug(this, $"{nameof(MigrateFromMsixAsync)}: {oldPackageName}");

        try
        {
            MsixMigration.ListInstalledPackages();

            var (ok, error) = await MsixMigration.TryKillAndUninstallAsync(oldPackageName, MyUtils.ReadSettingAsString(nameof(SettingsKeys.MsixOldProcessName)) ?? string.Empty);
            if (ok)
            {
                Logger.Instance.Info(this, $"{nameof(MigrateFromMsixAsync)}: {oldPackageName} removed");
            }
            else
            {
                Logger.Instance.Error(this, $"{nameof(MigrateFromMsixAsync)}: {error}");
            }
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(MigrateFromMsixAsync), exception);
        }
    }

    /// <summary>
    /// S'exécute quand un lancement par le protocol app est redirigé vers cette instance
    /// </summary>
    private void MainInstance_Activated(object? sender, AppActivationArguments args)
    {
        Logger.Instance.Debug(this, $"MainInstance_Activated: {args.Kind}");

        if (args.Kind == ExtendedActivationKind.Protocol && args.Data is IProtocolActivatedEventArgs protocolArgs)
        {
            _mainWindow?.DispatcherQueue.TryEnqueue(() =>
            {
                _mainWindow.BringToFront();
                _mainWindow.WebView?.ProtocolEvent(protocolArgs.Uri);
            });
        }
    }

    /// <summary>
    /// S'exécute quand l'utilisateur clique sur une notification toast ou l'un de ses boutons
    /// </summary>
    private void ToastNotificationManagerCompat_OnActivated(ToastNotificationActivatedEventArgsCompat e)
    {
        Logger.Instance.Debug(this, $"ToastNotificationManagerCompat_OnActivated: {e.Argument}");

        var toastArguments = ToastArguments.Parse(e.Argument);
        var forceShowApp = toastArguments.Contains(nameof(MessageData.force_show_app)) && toastArguments.GetBool(nameof(MessageData.force_show_app));

        _mainWindow?.DispatcherQueue.TryEnqueue(() =>
        {
            if (forceShowApp)
            {
                _mainWindow.BringToFront();
            }

            _mainWindow.WebView?.OnToastNotificationActivated(toastArguments);
        });
    }
}
