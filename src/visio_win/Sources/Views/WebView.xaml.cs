/*
 * Hosts the app's web client in a WebView2 control and connects it to the native window. It loads
 * the portal, or a page chosen from a launch protocol URI, and grants camera, microphone and
 * clipboard access to the app's own domains. It sends downloads through a save picker and turns
 * web messages into toast notifications when the window is hidden or not in front. OnNavigatedTo
 * stores the navigation parameters. The Loaded handler then attaches the WebView events and
 * creates the WebView2 environment, and only once CoreWebView2Initialized fires are settings, core
 * handlers, permissions and the start URL applied. A toast click returns through
 * OnToastNotificationActivated and reaches the page through PostMessageData, while the public
 * events let the hosting window supply visibility and focus and react to fullscreen and update
 * requests.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using visio_win.Sources.Datas;
using visio_win.Sources.Logic;
using visio_win.Sources.Utils;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Security.Authorization.AppCapabilityAccess;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI.Input.Core;
using Windows.UI.Notifications;
using WinRT.Interop;

namespace visio_win.Sources.Views;

public sealed partial class WebView : Page
{
    /// <summary>
    /// Copied from the navigation parameter and read on every Loaded, so the update info bar opens
    /// again each time the page is loaded while this is true.
    /// </summary>
    private bool _updateAvailable;
    /// <summary>
    /// Protocol URI the app was launched with. It is read only once, when CoreWebView2 finishes
    /// initializing; null, or a URI that maps to no page, means the portal is loaded.
    /// </summary>
    private Uri? _launchedUri;
    /// <summary>
    /// Created on the first web message that produces a toast and reused after that. While it is
    /// null, DoClearToastHistory clears nothing.
    /// </summary>
    private ToastNotifierCompat? _toastNotifierCompat;
    /// <summary>
    /// Loaded can be raised again for the same page, so this flag keeps the handlers from being
    /// attached twice and the environment from being created twice.
    /// </summary>
    private bool _webViewInitialized;

    /// <summary>
    /// Initialise les événements de la page
    /// </summary>
    public WebView()
    {
        InitializeComponent();

        // Only the update bar check runs on every load; the WebView setup is guarded by
        // _webViewInitialized.
        Page.Loaded += async (sender, e) =>
        {
            Logger.Instance.Debug(this, "WebView: Page.Loaded");

            if (_updateAvailable)
            {
                Logger.Instance.Debug(this, $"WebView: _updateAvailable[{_updateAvailable}]");

                UpdateAvailableInfoBar.IsOpen = true;
            }

            if (!_webViewInitialized)
            {
                // Set before the await below, so a second Loaded arriving while the environment is
                // still being created does not start a second setup.
                _webViewInitialized = true;

                // Attaches CoreWebView2Initialized before SetupWebViewEnv calls
                // EnsureCoreWebView2Async, so that event, which carries the rest of the
                // configuration, cannot be missed.
                InitializeWebView();

                // setup webview env
                await SetupWebViewEnv();
            }
        };
    }

    /// <summary>
    /// Récupère les paramètres de navigation
    /// </summary>
    /// <param name="navigationEventArgs">données de navigation</param>
    protected override void OnNavigatedTo(NavigationEventArgs navigationEventArgs)
    {
        Logger.Instance.Debug(this, $"OnNavigatedTo: {navigationEventArgs.Parameter}");

        if (navigationEventArgs.Parameter != null)
        {
            // Only a non-empty JSON string is handled; any other parameter type leaves both fields
            // unchanged.
            if (navigationEventArgs.Parameter is string parameterAsJson && !string.IsNullOrEmpty(parameterAsJson))
            {
                WebViewParameter? webViewParameter = null;

                try
                {
                    // Malformed JSON is logged and leaves the fields as they were, and so does a
                    // JSON literal null, which deserializes to null.
                    webViewParameter = JsonConvert.DeserializeObject<WebViewParameter>(parameterAsJson);
                }
                catch (Exception exception)
                {
                    Logger.Instance.Error(this, nameof(OnNavigatedTo), exception);
                }

                if (webViewParameter != null)
                {
                    _updateAvailable = webViewParameter.UpdateAvailable;
                    _launchedUri = webViewParameter.LaunchedUri;
                }
            }
        }
    }

    /// <summary>
    /// True from the start of a download until it is cancelled, completes, is interrupted or fails
    /// in setup. MyWebView_NavigationCompleted reads it to hide the ConnectionAborted error that a
    /// download produces.
    /// </summary>
    private Boolean _downloadInProgress;

    /// <summary>
    /// S'exécute au démarrage de chaque téléchargement dans le moteur CoreWebView2.
    /// - On propose à l'utilisateur un File Save Picker
    /// - Si le picker échoue, le fichier est enregistré dans %USERPROFILE%\Downloads
    /// </summary>
    private async void CoreWebView2_DownloadStarting(Microsoft.Web.WebView2.Core.CoreWebView2 sender, CoreWebView2DownloadStartingEventArgs args)
    {
      // The deferral makes WebView2 wait for the ResultFilePath or Cancel set below while the
      // picker is awaited. It is completed in finally, so the download is released on every path.
      var deferral = args.GetDeferral();
      try
      {
        var op = args.DownloadOperation;
        _downloadInProgress = true;

        // Uses the file name from the path WebView2 proposes; the random GUID name applies only
        // when GetFileName returns null.
        string defaultFileName = System.IO.Path.GetFileName(op.ResultFilePath) ?? $"download_{Guid.NewGuid()}";

        try
        {
          var picker = new FileSavePicker();
          picker.SuggestedStartLocation = PickerLocationId.Downloads;
          picker.SuggestedFileName = defaultFileName;

          // Add common file type choices based on MIME/extension
          var defaultExt = System.IO.Path.GetExtension(op.ResultFilePath) ?? string.Empty;
          if (string.IsNullOrEmpty(defaultExt))
          {
            // Hard mapping for common Visio downloads
            defaultExt = op.MimeType switch
            {
              "text/calendar" => ".ics",
              "application/pdf" => ".pdf",
              "application/zip" => ".zip",
              "application/octet-stream" => ".bin",
              _ => string.Empty
            };
          }

          if (string.IsNullOrEmpty(defaultExt)) {
            defaultExt = ".bin";
          }

          // Offers a single file type choice labelled with the resolved extension, for example
          // ".pdf files" for ".pdf".
          var friendly = defaultExt + " files";
          picker.FileTypeChoices.Add(friendly, new System.Collections.Generic.List<string>() { defaultExt });
          try
          {
            // A desktop WinUI picker needs an owner window handle. When the handle is not set,
            // this step is skipped; if the picker then throws, the outer catch saves to the
            // Downloads fallback.
            if (App.MainWindowHandle != IntPtr.Zero)
            {
              try
              {
                InitializeWithWindow.Initialize(picker, App.MainWindowHandle);
              }
              catch (Exception exception)
              {
                Logger.Instance.Error(this, "CoreWebView2_DownloadStarting: InitializeWithWindow", exception);
              }
            }
          }
          catch
          {
            // ignore - best-effort
          }
          // A null file means the user dismissed the picker.
          StorageFile file = await picker.PickSaveFileAsync();
          if (file != null)
          {
            var path = file.Path;
            if (!string.IsNullOrEmpty(path))
            {
              // An empty path keeps the path WebView2 proposed.
              args.ResultFilePath = path;
            }
          }
          else
          {
            // Cancelling clears the flag here because no StateChanged handler is attached on this
            // path. The return still runs finally, so the deferral is completed.
            args.Cancel = true;
            _downloadInProgress = false;
            return;
          }
        }
        catch (Exception exception)
        {
          // Any picker failure saves the file without asking, under %USERPROFILE%\Downloads with
          // the default name, for example C:\Users\name\Downloads\report.pdf.
          Logger.Instance.Error(this, "CoreWebView2_DownloadStarting: picker", exception);
          // fallback to Downloads
          var fallback = System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"), defaultFileName);
          args.ResultFilePath = fallback;
        }

        Logger.Instance.Debug(this, $"CoreWebView2_DownloadStarting: {op.Uri} -> {args.ResultFilePath} ({op.MimeType})");

        // Progress reporting
        op.BytesReceivedChanged += (s, __) =>
        {
          try
          {
            Logger.Instance.Debug(this, $"Download progress: {op.BytesReceived}/{op.TotalBytesToReceive}");
          }
          catch
          {
            /* ignore */
          }
        };

        // Final state handling
        op.StateChanged += (s, __) =>
        {
          try
          {
            Logger.Instance.Debug(this, $"Download state: {op.State}");
            if (op.State == CoreWebView2DownloadState.Completed)
            {
              Logger.Instance.Debug(this, "Download completed: " + args.ResultFilePath);
              _downloadInProgress = false;

              try
              {
                // Show toast (best-effort)
                new ToastContentBuilder()
                  .AddText(ResourceExtensions.GetLocalized("DownloadCompleteTitle"))
                  .AddText(System.IO.Path.GetFileName(args.ResultFilePath))
                  .Show();
              }
              catch (Exception exception)
              {
                Logger.Instance.Error(this, "CoreWebView2_DownloadStarting: toast", exception);
              }
            }
            else if (op.State == CoreWebView2DownloadState.Interrupted)
            {
              Logger.Instance.Error(this, $"Download interrupted: {op.InterruptReason}");
              _downloadInProgress = false;
            }
          }
          catch
          {
            /* ignore */
          }
        };
      }
      catch (Exception exception)
      {
        // A failure before the handlers are attached would otherwise leave the flag set, and later
        // ConnectionAborted navigation errors would then be hidden.
        Logger.Instance.Error(this, "CoreWebView2_DownloadStarting", exception);
        _downloadInProgress = false;
      }
      finally
      {
        try
        {
          deferral.Complete();
        }
        catch
        {
          // ignore exceptions on completion
        }
      }
    }

    /// <summary>
    /// S'exécute quand l'utilisateur appuie sur le bouton "metter à jour" de la popup d'information de mise à jour
    /// </summary>
    /// <param name="sender">object</param>
    /// <param name="e">données</param>
    private void UpdateButton_Click(object sender, RoutedEventArgs e)
    {
        // The bar is closed first; what happens next is up to the ShowUpdate subscriber.
        UpdateAvailableInfoBar.IsOpen = false;

        ShowUpdate?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// S'exécute quand l'utilisateur appuie sur le bouton "réactualiser" de la popup d'information d'erreur
    /// </summary>
    /// <param name="sender">object</param>
    /// <param name="e">données</param>
    private void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Reload requests the current page again, and a successful navigation closes
            // ErrorInfoBar in MyWebView_NavigationCompleted.
            MyWebView.Reload();
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(RefreshButton_Click), exception);
        }
    }

    /// <summary>
    /// Creates the WebView2 environment with extra Chromium flags. The null browser and user data
    /// folders select the installed runtime and the default data folder. EnsureCoreWebView2Async
    /// then raises CoreWebView2Initialized, where the rest of the setup runs.
    /// </summary>
    private async Task SetupWebViewEnv()
    {
        Logger.Instance.Debug(this, "SetupWebViewEnv");

        // init webview env
        var webView2Options = new CoreWebView2EnvironmentOptions()
        {
            // !!! --restore-last-session restores session faster
            // because it is a recurring crash for webview 130
            // add chrome://flags/#edge-workspaces && edge://flags/#joined-tab-strip && https://developer.microsoft.com/en-us/microsoft-edge/blog/2024/11/20/improving-work-continuity-with-microsoft-edge-workspaces/
            AdditionalBrowserArguments = "--disable-features=msSmartScreenProtection --restore-last-session",
        };
        var webView2Environment = await CoreWebView2Environment.CreateWithOptionsAsync(null, null, webView2Options);
        await MyWebView.EnsureCoreWebView2Async(webView2Environment);
    }

    /// <summary>
    /// Initialise les événements de la WebView
    /// </summary>
    private void InitializeWebView()
    {
        // Attaches only the events that the XAML control raises; handlers on CoreWebView2 have to
        // wait until it exists, in MyWebView_CoreWebView2Initialized.
        Logger.Instance.Debug(this, "InitializeWebView");

        // settings
        MyWebView.NavigationStarting += MyWebView_NavigationStarting;
        MyWebView.WebMessageReceived += MyWebView_WebMessageReceived;
        MyWebView.NavigationCompleted += MyWebView_NavigationCompleted;

        // CoreWebView2Initialize
        MyWebView.CoreWebView2Initialized += MyWebView_CoreWebView2Initialized;
    }

    /// <summary>
    /// Runs once the core is ready. On an init failure it returns before any settings or Source are
    /// set, so the control stays empty.
    /// </summary>
    private async void MyWebView_CoreWebView2Initialized(WebView2 sender, CoreWebView2InitializedEventArgs args)
    {
        Logger.Instance.Debug(this, "MyWebView_CoreWebView2Initialized");

        if (args.Exception != null)
        {
            Logger.Instance.Error(this, "CoreWebView2 init failed", args.Exception);
            return;
        }

        // Adds a token to the engine's default user agent without replacing it, so the server can
        // tell requests from the app apart.
        MyWebView.CoreWebView2.Settings.UserAgent += $" apps-visio/{MyUtils.GetAppVersion()}";

        bool? enableDevTools = MyUtils.ReadSettingAsBool(nameof(SettingsKeys.EnableDevTools));
        // A setting that was never saved reads as null, which turns the dev tools off.
        MyWebView.CoreWebView2.Settings.AreDevToolsEnabled = enableDevTools.HasValue && enableDevTools.Value;
        MyWebView.CoreWebView2.Settings.IsStatusBarEnabled = true;
        MyWebView.CoreWebView2.Settings.IsScriptEnabled = true;
        MyWebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = true;
        MyWebView.CoreWebView2.Settings.IsWebMessageEnabled = true;

        MyWebView.CoreWebView2.ContainsFullScreenElementChanged += CoreWebView2_ContainsFullScreenElementChanged;

        // fired on external link open request
        MyWebView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;

        // fired on download file
        MyWebView.CoreWebView2.DownloadStarting += CoreWebView2_DownloadStarting;

        // fired on ask permission (to use webcam and mic)
        MyWebView.CoreWebView2.PermissionRequested += CoreWebView2_PermissionRequested;

        // handle script dialog
        MyWebView.CoreWebView2.ScriptDialogOpening += CoreWebView2_ScriptDialogOpening;

        // Fix folder download : Select Downloads automatically
        MyWebView.CoreWebView2.Profile.DefaultDownloadFolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

        string portailUrl = GetUrl(UrlType.PORTAIL);

        // change source by app protocol
        string msVisioUrl = GetUrl(UrlType.MS_VISIO);

        // The permissions are stored before Source is set, so the first portal load finds them
        // already granted.
        await SetPermissionAsync(portailUrl);

        // A launch URI that GetUrlFromProtocol does not recognize falls back to the portal, the
        // same as no URI.
        if (_launchedUri != null)
        {
            var url = GetUrlFromProtocol(_launchedUri, portailUrl, msVisioUrl);
            if (url != null)
            {
                MyWebView.Source = url;
            }
            else
            {
                MyWebView.Source = new Uri(portailUrl);
            }
        }
        else
        {
            // by default portail
            MyWebView.Source = new Uri(portailUrl);
        }
    }

    /// <summary>
    /// Stores Allow in the WebView2 profile for the exact origin in url, for clipboard read,
    /// camera, microphone and multiple automatic downloads, then logs every non-default setting.
    /// </summary>
    private async Task SetPermissionAsync(string url)
    {
        Logger.Instance.Debug(this, $"SetPermissionAsync for: {url}");

        await MyWebView.CoreWebView2.Profile.SetPermissionStateAsync(CoreWebView2PermissionKind.ClipboardRead, url, CoreWebView2PermissionState.Allow);
        await MyWebView.CoreWebView2.Profile.SetPermissionStateAsync(CoreWebView2PermissionKind.Camera, url, CoreWebView2PermissionState.Allow);
        await MyWebView.CoreWebView2.Profile.SetPermissionStateAsync(CoreWebView2PermissionKind.Microphone, url, CoreWebView2PermissionState.Allow);

        await MyWebView.CoreWebView2.Profile.SetPermissionStateAsync(CoreWebView2PermissionKind.MultipleAutomaticDownloads, url, CoreWebView2PermissionState.Allow);

        await CheckPermissionAsync();
    }

    /// <summary>
    /// Only logs: it lists every permission setting the profile holds that differs from the
    /// default.
    /// </summary>
    private async Task CheckPermissionAsync()
    {
        IReadOnlyList<CoreWebView2PermissionSetting>? settings = await MyWebView.CoreWebView2.Profile.GetNonDefaultPermissionSettingsAsync();

        foreach (var setting in settings)
        {
            Logger.Instance.Debug(this, $"setting.PermissionOrigin:{setting.PermissionOrigin} / setting.PermissionKind:{setting.PermissionKind} / setting.PermissionState: {setting.PermissionState}");
        }
    }

    /// <summary>
    /// S'exécute quand une navigation est commencée
    /// </summary>
    /// <param name="sender">WebView2</param>
    /// <param name="args">données sur la navigation</param>
    private void MyWebView_NavigationStarting(WebView2 sender, CoreWebView2NavigationStartingEventArgs args)
    {
        Logger.Instance.Debug(this, "MyWebView_NavigationStarting: Uri: " + args.Uri);

        // Stays visible until MyWebView_NavigationCompleted collapses it, whether the navigation
        // succeeds or fails.
        MyProgressBar.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// S'exécute quand une navigation est terminée
    /// </summary>
    /// <param name="sender">WebView2</param>
    /// <param name="args">données sur la navigation</param>
    private async void MyWebView_NavigationCompleted(WebView2 sender, CoreWebView2NavigationCompletedEventArgs args)
    {
        Logger.Instance.Debug(this, $"MyWebView_NavigationCompleted: HttpStatusCode: {args.HttpStatusCode} / WebErrorStatus: {args.WebErrorStatus}");

        // disable progress bar
        MyProgressBar.Visibility = Visibility.Collapsed;

        // Avoid showing error caused by user downloading file
        if (_downloadInProgress && args.WebErrorStatus == CoreWebView2WebErrorStatus.ConnectionAborted)
        {
          Logger.Instance.Debug(this, $"MyWebView_NavigationCompleted: Ignoring ConnectionAborted because download in progress");
          return;
        }

        // The login branch and the success branch both close the error bar and differ only in
        // their log line.
        if (args.IsSuccess && MyWebView.Source.ToString().Contains("login"))
        {
            Logger.Instance.Debug(this, "MyWebView_NavigationCompleted: LOGIN PAGE");

            // hide infobar error
            ErrorInfoBar.IsOpen = false;
        }
        else if (args.IsSuccess)
        {
            Logger.Instance.Debug(this, "MyWebView_NavigationCompleted: SUCCESS");

            // hide infobar error
            ErrorInfoBar.IsOpen = false;
        }
        else
        {
          Logger.Instance.Debug(this, $"MyWebView_NavigationCompleted: ERROR: {args.WebErrorStatus}");

          // Ne pas afficher le message d'erreur lors d'un téléchargement (scénario iCal/autre)
          if (args.WebErrorStatus != CoreWebView2WebErrorStatus.ConnectionAborted)
          {
            // The localized text holds an ERROR_MSG placeholder, which is replaced by the status
            // name, for example CannotConnect.
            ErrorInfoBar.Message = "MyWebViewError".GetLocalized().Replace("ERROR_MSG", $"{args.WebErrorStatus}");
            ErrorInfoBar.IsOpen = true;
          }
          else
          {
            ErrorInfoBar.Message = "";
            ErrorInfoBar.IsOpen = false;
          }

          // For timeouts, resets and failed connections, the page is left for ErrorPage, which
          // gets the portal URI and the same message. Other errors stay on this page with the info
          // bar.
          if (IsPrivateNetworkUnreachable(args.WebErrorStatus))
          {
            Uri uri = new Uri(GetUrl(UrlType.PORTAIL));
            string msg = "MyWebViewError".GetLocalized().Replace("ERROR_MSG", $"{args.WebErrorStatus}");

            Frame.Navigate(typeof(ErrorPage), new ErrorNavParam(uri, msg));
          }
        }
    }

    /// <summary>
    /// True for exactly three statuses: Timeout, ConnectionReset and CannotConnect. Every other
    /// failure keeps the user on this page.
    /// </summary>
    private static Boolean IsPrivateNetworkUnreachable(CoreWebView2WebErrorStatus status)
    {
      return (
          status == CoreWebView2WebErrorStatus.Timeout
          || status == CoreWebView2WebErrorStatus.ConnectionReset
          || status == CoreWebView2WebErrorStatus.CannotConnect
          );
    }

    /// <summary>
    /// S'exécute quand un message est arrivé via la WebView (les messages par les notifications sont gérés par la page principale)
    /// </summary>
    /// <param name="sender">WebView2</param>
    /// <param name="args">données sur le message</param>
    private void MyWebView_WebMessageReceived(WebView2 sender, CoreWebView2WebMessageReceivedEventArgs args)
    {
        string jsonMessage = args.TryGetWebMessageAsString();

        Logger.Instance.Debug(this, "MyWebView_WebMessageReceived: " + jsonMessage);

        // Asks the hosting window for its state through events that fill in the args
        // synchronously. If no handler is attached, each args object keeps its initial value.
        var windowVisibleArgs = new WindowVisibleArgs();
        IsWindowVisible?.Invoke(this, windowVisibleArgs);

        var windowForegroundArgs = new WindowForegroundArgs();
        IsWindowForeground?.Invoke(this, windowForegroundArgs);

        Logger.Instance.Debug(this, $"MyWebView_WebMessageReceived: windowVisible[{windowVisibleArgs.WindowVisible}]");
        Logger.Instance.Debug(this, $"MyWebView_WebMessageReceived: isInForeground[{windowForegroundArgs.WindowForeground}]");

        // A toast is shown only when the window is hidden or not in front; a focused, visible
        // window gets the message in the page alone.
        if (windowVisibleArgs.WindowVisible && windowForegroundArgs.WindowForeground)
        {
            Logger.Instance.Debug(this, $"MyWebView_WebMessageReceived: not showing the toast, the app is focused and visible !");
            return;
        }

        MessageDatasV2? wsMessage = null;
        try
        {
            // A message that cannot be parsed is logged and shows no toast.
            wsMessage = JsonConvert.DeserializeObject<MessageDatasV2>(jsonMessage);
        }
        catch (Exception e)
        {
            Logger.Instance.Error(this, "MyWebView_WebMessageReceived", e);
        }

        // Both data and user are required, because the toast arguments below carry the user id and
        // the notification type.
        if (wsMessage != null && wsMessage.data != null && wsMessage.user != null)
        {
            if (_toastNotifierCompat == null)
            {
                _toastNotifierCompat = ToastNotificationManagerCompat.CreateToastNotifier();
            }

            // These arguments come back in OnToastNotificationActivated when the toast is clicked:
            // user_id and notify_type are required there to rebuild the message. The logo uses
            // from_avatar when it is an absolute URI and the packaged image otherwise.
            var builder = new ToastContentBuilder()
                .AddArgument("user_id", wsMessage.user.id)
                .AddArgument(nameof(MessageData.notify_type), wsMessage.data.notify_type)
                .AddArgument(nameof(MessageData.force_show_app), wsMessage.data.force_show_app)
                .SetToastDuration(ToastDuration.Long)
                .AddText(wsMessage.data.title)
                .AddText(wsMessage.data.body)
                .AddAppLogoOverride(Uri.TryCreate(wsMessage.data.from_avatar, UriKind.Absolute, out Uri? avatarUri) ? avatarUri : new Uri("ms-appx:///Images/visioconference.png"));

            // The button argument uses the action name as its key and the URL as its value.
            // OnToastNotificationActivated treats any non-reserved key whose value is an absolute
            // URI as the action.
            if (!string.IsNullOrEmpty(wsMessage.data.url))
            {
                builder.AddButton(new ToastButton()
                .AddArgument(wsMessage.data.action, wsMessage.data.url)
                .SetContent(wsMessage.data.action_label));
            }

            // A new tag for each toast, so a later toast never replaces an earlier one that has
            // the same tag.
            string uniqueTag = Guid.NewGuid().ToString();

            // Create the toast notification
            var toastNotification = new ToastNotification(builder.GetXml())
            {
                Priority = ToastNotificationPriority.High,
                Tag = uniqueTag
            };

            _toastNotifierCompat.Show(toastNotification);
        }
    }

    /// <summary>
    /// Vider le cache sur la WebView et recharger la WebView
    /// </summary>
    public async Task ClearWebViewCacheAsync()
    {
        // ClearBrowsingDataAsync without arguments clears all browsing data kinds from the
        // profile; the page is then reloaded.
        Logger.Instance.Debug(this, nameof(ClearWebViewCacheAsync));

        await MyWebView.CoreWebView2.Profile.ClearBrowsingDataAsync();

        MyWebView.Reload();
    }

    /// <summary>
    /// Quand l'origine du client change (mode dev <=> production)
    /// </summary>
    public async Task ClientOriginChangedAsync()
    {
        Logger.Instance.Debug(this, nameof(ClientOriginChangedAsync));

        // Navigates to the portal URL as it now resolves, then grants that origin the same
        // permissions as at startup.
        var url = GetUrl(UrlType.PORTAIL);

        MyWebView.Source = new Uri(url);

        await SetPermissionAsync(url);
    }

    /// <summary>
    /// Activer ou désactiver les outils de développement
    /// </summary>
    public void EnableDevTools()
    {
        Logger.Instance.Debug(this, nameof(EnableDevTools));

        if (MyWebView != null && MyWebView.CoreWebView2 != null)
        {
            // Flips the current state and saves it, so the next CoreWebView2Initialized applies
            // the same value. When the core is not ready yet, nothing is changed or saved.
            MyWebView.CoreWebView2.Settings.AreDevToolsEnabled = !MyWebView.CoreWebView2.Settings.AreDevToolsEnabled;

            MyUtils.AddUpdateAppSettings(nameof(SettingsKeys.EnableDevTools), MyWebView.CoreWebView2.Settings.AreDevToolsEnabled);
        }
    }

    /// <summary>
    /// Un click sur une notification toast
    /// </summary>
    /// <param name="args">Args</param>
    public void OnToastNotificationActivated(ToastArguments args)
    {
        Logger.Instance.Debug(this, $"OnToastNotificationActivated ARGS: {args}");

        // Rebuilds the message from the toast arguments; user_id and notify_type are both needed
        // before anything is posted.
        int? userId = null;
        string? notifyType = null;
        string? action = null;
        string? url = null;

        foreach (var arg in args)
        {
            Logger.Instance.Debug(this, $"arg: {arg.Key} / {arg.Value}");

            switch (arg.Key)
            {
                case "user_id":
                    // A value that is not a number, for example "abc", leaves userId null, so
                    // nothing is posted and an error is logged.
                    bool userIdResult = int.TryParse(arg.Value, out int userIdOut);
                    if (userIdResult)
                    {
                        userId = userIdOut;
                    }

                    break;
                case nameof(MessageData.notify_type):
                    notifyType = arg.Value;
                    break;
                default:
                    // if a key is not reserved than it's the action (expects the url)
                    if (Uri.IsWellFormedUriString(arg.Value, UriKind.Absolute))
                    {
                        action = arg.Key;
                        url = arg.Value;
                    }

                    break;
            }
        }

        if (userId != null && notifyType != null)
        {
            PostMessageData msgData = new PostMessageData()
            {
                UserId = userId.Value,
                NotifyType = notifyType,
                Action = action,
                Url = url,
            };

            Logger.Instance.Debug(this, $"OnToastNotificationActivated: Reconstructed PostMessageData: {JsonConvert.SerializeObject(msgData)}");

            PostMessageData(msgData);
        }
        else
        {
            Logger.Instance.Error(this, $"OnToastNotificationActivated: missing data to build PostMessageData");
        }
    }

    /// <summary>
    /// Vider l'historique des notifications toast
    /// </summary>
    public void DoClearToastHistory()
    {
        Logger.Instance.Debug(this, nameof(DoClearToastHistory));

        try
        {

            // Only runs after this page has created its notifier. History.Clear removes this app's
            // delivered toasts, then each scheduled toast is taken out of the schedule.
            if (_toastNotifierCompat != null)
            {
                // don't show older toast
                ToastNotificationManagerCompat.History.Clear();

                // cancel all scheduled toast
                var scheduled = _toastNotifierCompat.GetScheduledToastNotifications();
                foreach (var toast in scheduled)
                {
                    _toastNotifierCompat.RemoveFromSchedule(toast);
                }
            }
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(DoClearToastHistory), exception);
        }
    }

    /// <summary>
    /// Envoie les données d'un message à la page web de la WebView
    /// </summary>
    /// <param name="postMessageData">Données du message</param>
    public void PostMessageData(PostMessageData postMessageData)
    {
        Logger.Instance.Debug(this, nameof(PostMessageData));

        try
        {
            // The script is queued on the page's dispatcher, so this method can be called from a
            // thread other than the UI thread.
            DispatcherQueue.TryEnqueue(() =>
            {
                string? json = WebViewEventsUtils.PostMessageDataToJSON(postMessageData);

                Logger.Instance.Debug(this, $"{nameof(PostMessageData)} : json[{json}]");

                // The JSON is serialized a second time so that it reaches the page as a JavaScript
                // string literal. For example, {"a":1} becomes AppsActionResult("{\"a\":1}"), and
                // a null result is passed as "".
                MyWebView.ExecuteScriptAsync($"AppsActionResult({JsonConvert.SerializeObject(json ?? string.Empty)})");
            });
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(PostMessageData), exception);
        }
    }

    /// <summary>
    /// S'exécute quand la page principale reçoit le lancement du protocol app (signal la navigation à la WebView)
    /// </summary>
    /// <param name="eventsUri">Action devant être réalisée</param>
    public void ProtocolEvent(Uri? eventsUri)
    {
        // At launch an unrecognized URI falls back to the portal, but here it leaves the current
        // page as it is.
        if (eventsUri != null)
        {
            Logger.Instance.Debug(this, $"{nameof(ProtocolEvent)} : eventsUri[{eventsUri}]");

            var portailUrl = GetUrl(UrlType.PORTAIL);

            var msVisioUrl = GetUrl(UrlType.MS_VISIO);

            var url = GetUrlFromProtocol(eventsUri, portailUrl, msVisioUrl);
            if (url != null)
            {
                MyWebView.Source = url;
            }
        }
        else
        {
            Logger.Instance.Debug(this, "ProtocolEvent: eventsUri is null ignoring !");
        }
    }

    /// <summary>
    /// S'exécute pour activer les permissions auprès de CoreWebView
    /// </summary>
    private async Task PermissionRequests()
    {
        // Makes sure the core exists, then attaches the permission and dialog handlers. The "*"
        // filter with All makes WebResourceRequested fire for every request.
        Logger.Instance.Debug(this, nameof(PermissionRequests));

        await MyWebView.EnsureCoreWebView2Async();

        // microphone/camera
        MyWebView.CoreWebView2.PermissionRequested += CoreWebView2_PermissionRequested;
        MyWebView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);

        // messagebox/javascript alert
        MyWebView.CoreWebView2.ScriptDialogOpening += CoreWebView2_ScriptDialogOpening;
    }

    private void CoreWebView2_ScriptDialogOpening(CoreWebView2 sender, CoreWebView2ScriptDialogOpeningEventArgs args)
    {
        Logger.Instance.Debug(this, $"CoreWebView2_ScriptDialogOpening: kind: {args.Kind} / Message: {args.Message}");
    }

    private void CoreWebView2_PermissionRequested(CoreWebView2 sender, CoreWebView2PermissionRequestedEventArgs args)
    {
        Logger.Instance.Debug(this, nameof(CoreWebView2_PermissionRequested));

        var deferral = args.GetDeferral();
        // The decision is posted to the current synchronization context, and leaving the using
        // block completes the deferral after the state is set.
        SynchronizationContext.Current?.Post((_) =>
        {
            using (deferral)
            {
                Logger.Instance.Debug(this, $"CoreWebView2_PermissionRequested: {args.PermissionKind} / {args.Uri}");

                // Only origins on the portal or MS Visio base domain are allowed automatically,
                // and the choice is saved to the profile. Other requests keep the default
                // handling.
                if (IsAppDomain(args.Uri))
                {
                    args.State = CoreWebView2PermissionState.Allow;
                    args.SavesInProfile = true;
                    args.Handled = true;
                }
            }
        }, null);
    }

    /// <summary>
    /// True when uri shares the base domain of the portal or MS Visio URL; any exception during the
    /// check gives false.
    /// </summary>
    private bool IsAppDomain(string uri)
    {
        try
        {
            return NetworkUtils.IsSameBaseDomain(GetUrl(UrlType.PORTAIL), uri)
                || NetworkUtils.IsSameBaseDomain(GetUrl(UrlType.MS_VISIO), uri);
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(IsAppDomain), exception);
            return false;
        }
    }

    /// <summary>
    /// Récupère vers quelle url un bouton Portail ou Mon Visio Room doit pointer
    /// </summary>
    /// <param name="urlType">type d'url à rechercher</param>
    /// <returns>l'url trouvée soit en base, soit celle par défaut</returns>
    private string GetUrl(UrlType urlType)
    {
        // Returns the Link of the first stored entry whose Name matches the type's value.
        // Otherwise it uses the "Default_" + value setting, and when that is empty too it returns
        // the packaged error page.
        var getVisioUrlResult = MyUtils.ReadSettingAs<GetUrlResult>(nameof(SettingsKeys.VisioUrl));
        if (getVisioUrlResult != null && getVisioUrlResult.Urls != null && getVisioUrlResult.Urls.Count > 0)
        {
            // search in UrlEntries
            foreach (var urlEntry in getVisioUrlResult.Urls)
            {
                if (urlEntry.Name == urlType.ToValue())
                {
                    Logger.Instance.Debug(this, $"GetUrl {urlType}: {urlEntry.Link}");

                    return urlEntry.Link!;
                }
            }
        }

        var url = MyUtils.ReadSettingAsString($"Default_{urlType.ToValue()}");

        Logger.Instance.Debug(this, $"GetUrl for key {urlType} is Empty or NULL using default: {url}");

        return !string.IsNullOrEmpty(url) ? url : "ms-appx:///Ressources/ErrorPage.html";
    }

    /// <summary>
    /// Récupérer l'url à partir du lancement du protocol App
    /// Meet Lobby: gardedex-visio://my-visio-room
    /// MeetById: gardedex-visio://uuid/[uuid]
    /// </summary>
    /// <param name="uri">uri du protocol app</param>
    /// <param name="portailUrl">url du portail par défaut</param>
    /// <param name="msVisioUrl">urli de MS Visio par défaut</param>
    /// <returns>une url ou null</returns>
    public Uri? GetUrlFromProtocol(Uri uri, string portailUrl, string msVisioUrl)
    {
        // Only the app's custom scheme is handled; any other URI returns null.
        if (uri.Scheme != "gardedex-visio")
        {
            return null;
        }

        var host = uri.Host.ToLower();
        var path = uri.AbsolutePath.Trim('/');

        Logger.Instance.Debug(this, $"GetUrlFromProtocol: host = {host}, path = {path}");

        Uri? url = null;

        try
        {
            // For example, host "uuid" with path "abc-123" gives msVisioUrl + "/api/abc-123", and
            // host "my-visio-room" gives portailUrl + "/visio/room", ignoring the path. Trailing
            // slashes on the base URLs are removed first, so no double slash appears.
            var urlString = host switch
            {
                "my-visio-room" => $"{portailUrl.TrimEnd('/')}/visio/room",
                "uuid" when !string.IsNullOrEmpty(path) => $"{msVisioUrl.TrimEnd('/')}/api/{path}",
                _ => null
            };

            if (urlString != null)
            {
                // An invalid base URL makes new Uri throw; the catch logs it and null is returned.
                url = new Uri(urlString);
            }
            else
            {
                Logger.Instance.Error(this, $"GetUrlFromProtocol: Uri does not match = {uri}");
            }
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(GetUrlFromProtocol), exception);
        }

        return url;
    }

    /// <summary>
    /// S'exécute quand webview passe en mode plein ecran grace au javascript
    /// Fonctionne alors l'utilisateur appuie F11
    /// </summary>
    /// <param name="sender">webview</param>
    /// <param name="args">données</param>
    private void CoreWebView2_ContainsFullScreenElementChanged(CoreWebView2 sender, object args)
    {
        // Passes the page's fullscreen state to the hosting window, which resizes itself through
        // GoFullScreen.
        Logger.Instance.Debug(this, $"CoreWebView2_ContainsFullScreenElementChanged: FULLSCREEN[{MyWebView.CoreWebView2.ContainsFullScreenElement}]");

        GoFullScreenArgs goFullscreenArgs = new GoFullScreenArgs(MyWebView.CoreWebView2.ContainsFullScreenElement);

        GoFullScreen?.Invoke(this, goFullscreenArgs);
    }

    /// <summary>
    /// S'exécute pour ouvrir les liens dans une nouvelle fenêtre
    /// </summary>
    /// <param name="sender">webview</param>
    /// <param name="args">données</param>
    private void CoreWebView2_NewWindowRequested(CoreWebView2 sender, CoreWebView2NewWindowRequestedEventArgs args)
    {
        Logger.Instance.Debug(this, $"CoreWebView2_NewWindowRequested: [{args.Name} / {args.Uri} / {args.WindowFeatures}]");

        try
        {
            // Marked handled first, so WebView2 never opens its own popup window, even when the
            // code below throws.
            args.Handled = true;

            // Open the same base domain url in the MyWebView
            if (NetworkUtils.IsSameBaseDomain(GetUrl(UrlType.PORTAIL), args.Uri)
                || NetworkUtils.IsSameBaseDomain(GetUrl(UrlType.MS_VISIO), args.Uri))
            {
                // Links on the app's domains replace the current page instead of opening a new
                // window.
                sender.Navigate(args.Uri);
            }
            else
            {
                // the others domain urls, open in the external browser of the system (chrome, ff, edge etc): web addresses only
                var uri = new System.Uri(args.Uri);
                // Only http and https links are passed to the system browser; any other scheme is
                // dropped.
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    Windows.System.Launcher.LaunchUriAsync(uri);
                }
            }
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(CoreWebView2_NewWindowRequested), exception);
        }
    }

    /// <summary>
    /// Fermer la WebView
    /// </summary>
    public void Close()
    {
        Logger.Instance.Debug(this, "Close: trying to closing webView...");

        try
        {
            // Close releases the WebView2 control's resources.
            if (MyWebView != null)
            {
                // Fermer la webview permet de libérer un peu plus les ressources (PSS)
                // Certainement parce que fait quitter la page avec [beforeunload]
                MyWebView.Close();
            }
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(Close), exception);
        }
    }

    /// <summary>
    /// Vérifier si l'utilisateur a accepter l'accès à la caméra
    /// </summary>
    [SupportedOSPlatform("windows10.0.18362")]
    public void CheckCameraAccessStatus()
    {
        try
        {
            // Any status other than Allowed, such as denied by the user or by the system, opens
            // the camera info bar.
            var appCap = AppCapability.Create("Webcam");
            var access = appCap.CheckAccess();
            Logger.Instance.Debug(this, $"CheckCameraAccessStatus: {access}");

            if (access == AppCapabilityAccessStatus.Allowed)
            {
                CameraInfoBar.IsOpen = false;
            }
            else
            {
                // si non, montrer l'info barre
                CameraInfoBar.IsOpen = true;
            }
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(CheckCameraAccessStatus), exception);
        }
    }

    /// <summary>
    /// Vérifier si l'utilisateur a accepter l'accès au micro
    /// </summary>
    [SupportedOSPlatform("windows10.0.18362")]
    public void CheckMicrophoneAccessStatus()
    {
        try
        {
            // Same check as the camera, for the microphone capability and its own info bar.
            var appCap = AppCapability.Create("Microphone");
            var access = appCap.CheckAccess();
            Logger.Instance.Debug(this, $"CheckMicrophoneAccessStatus: {access}");

            if (access == AppCapabilityAccessStatus.Allowed)
            {
                MicroInfoBar.IsOpen = false;
            }
            else
            {
                // si non, montrer l'info barre
                MicroInfoBar.IsOpen = true;
            }
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(CheckMicrophoneAccessStatus), exception);
        }
    }

    private void CameraButton_Click(object sender, RoutedEventArgs e)
    {
        // Opens the system camera privacy page from the info bar, so the user can grant access
        // there.
        Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:privacy-webcam")); // camera
    }

    private void MicroButton_Click(object sender, RoutedEventArgs e)
    {
        // Opens the system microphone privacy page from the info bar.
        Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:privacy-microphone")); // micro
    }

    /// <summary>
    /// ShowUpdate is raised by the update button, and GoFullScreen by changes to the fullscreen
    /// element. IsWindowForeground and IsWindowVisible are queried synchronously, and their
    /// handlers fill in the args.
    /// </summary>
    public event EventHandler? ShowUpdate;
    public event EventHandler<GoFullScreenArgs>? GoFullScreen;
    public event EventHandler<WindowForegroundArgs>? IsWindowForeground;
    public event EventHandler<WindowVisibleArgs>? IsWindowVisible;

    private enum CALL_KIND
    {
        SIP,
        WEBRTC
    }

    private enum PHONE
    {
        AUDIO,
        VIDEO
    }
}
