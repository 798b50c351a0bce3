/*
 * Exercises the page's url logic: GetUrlFromProtocol turns app links into portal or visio urls,
 * and the private GetUrl is reached by reflection to check which setting supplies each url.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using visio_win.Sources.Datas;
using visio_win.Sources.Utils;
using visio_win.Sources.Views;
using Xunit;

namespace visio_win.Tests;

// The page's own logic, on an instance that WinUI did not build (no WinUI runtime off Windows)
[Collection("Settings")]
public class WebViewTests
{
    /// <summary>
    /// GetUninitializedObject skips the constructor, so InitializeComponent never runs and every
    /// field keeps its default value.
    /// </summary>
    private readonly WebView _webView = (WebView)RuntimeHelpers.GetUninitializedObject(typeof(WebView));

    private string GetUrl(UrlType urlType) =>
        (string)typeof(WebView).GetMethod("GetUrl", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(_webView, [urlType])!;

    [Fact]
    public void GetUrlFromProtocol_MapsAppLinksToPortalAndMsVisio()
    {
        // A room link goes under the portal's visio/room path, and a uuid link becomes the visio
        // base plus api and the id, with or without a trailing slash on the base.
        Assert.Equal(new Uri("https://portail.example.fr/visio/room"),
            _webView.GetUrlFromProtocol(new Uri("gardedex-visio://my-visio-room"), "https://portail.example.fr/", "https://visio.example.fr"));
        Assert.Equal(new Uri("https://visio.example.fr/api/1234-abcd"),
            _webView.GetUrlFromProtocol(new Uri("gardedex-visio://uuid/1234-abcd"), "https://portail.example.fr", "https://visio.example.fr/"));
    }

    [Fact]
    public void GetUrlFromProtocol_RejectsOtherSchemesHostsAndMissingId()
    {
        Assert.Null(_webView.GetUrlFromProtocol(new Uri("https://my-visio-room"), "https://portail.example.fr", "https://visio.example.fr"));
        Assert.Null(_webView.GetUrlFromProtocol(new Uri("gardedex-visio://other"), "https://portail.example.fr", "https://visio.example.fr"));
        Assert.Null(_webView.GetUrlFromProtocol(new Uri("gardedex-visio://uuid/"), "https://portail.example.fr", "https://visio.example.fr"));
        // a base that makes no url: logged, no url
        Assert.Null(_webView.GetUrlFromProtocol(new Uri("gardedex-visio://uuid/1234"), "https://portail.example.fr", "not an url"));
    }

    [Fact]
    public void GetUrl_ReadsVisioUrlThenDefaultThenErrorPage()
    {
        // The portail entry in VisioUrl wins over Default_portail; with no ms_visio entry and an
        // empty Default_ms_visio, MS_VISIO falls to the local error page; once VisioUrl stops
        // parsing, the portal falls back to Default_portail.
        MyUtils.AddUpdateAppSettings("Default_portail", "https://default.example.fr");
        MyUtils.AddUpdateAppSettings("Default_ms_visio", "");
        MyUtils.AddUpdateAppSettings(nameof(SettingsKeys.VisioUrl),
            """{"Urls":[{"Name":"portail","Link":"https://portail.example.fr"}]}""");

        Assert.Equal("https://portail.example.fr", GetUrl(UrlType.PORTAIL));
        Assert.Equal("ms-appx:///Ressources/ErrorPage.html", GetUrl(UrlType.MS_VISIO));

        // invalid JSON in VisioUrl: the default is used
        MyUtils.AddUpdateAppSettings(nameof(SettingsKeys.VisioUrl), "{not json");
        Assert.Equal("https://default.example.fr", GetUrl(UrlType.PORTAIL));
    }
}
