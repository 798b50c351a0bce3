/*
 * Checks the settings round trip, the base-domain comparison, the JSON sent back after a toast
 * click, and that MSIX removal reports a failure rather than throwing; the Settings collection
 * keeps these from running alongside the other tests that write the same configuration file.
 */
using System.Threading.Tasks;
using visio_win.Sources.Datas;
using visio_win.Sources.Utils;
using Xunit;

namespace visio_win.Tests;

[Collection("Settings")]
public class UtilsTests
{
    [Fact]
    public void AppSettings_RoundTripOfEnableDevTools()
    {
        // The value is stored as its ToString, "True" or "False", which bool.TryParse reads back;
        // "yes" does not parse, so the read gives null.
        MyUtils.AddUpdateAppSettings(nameof(SettingsKeys.EnableDevTools), true);
        Assert.True(MyUtils.ReadSettingAsBool(nameof(SettingsKeys.EnableDevTools)));

        MyUtils.AddUpdateAppSettings(nameof(SettingsKeys.EnableDevTools), false);
        Assert.False(MyUtils.ReadSettingAsBool(nameof(SettingsKeys.EnableDevTools)));

        MyUtils.AddUpdateAppSettings(nameof(SettingsKeys.EnableDevTools), "yes");
        Assert.Null(MyUtils.ReadSettingAsBool(nameof(SettingsKeys.EnableDevTools)));
    }

    /// <summary>
    /// VISIO still matches because the comparison ignores case, evil-example.fr is one label unlike
    /// example.fr, and the ms-appx url has no host.
    /// </summary>
    [Theory]
    [InlineData("https://portail.example.fr/login", "https://VISIO.example.fr/api/1", true)]
    [InlineData("https://portail.example.fr", "https://portail.other.fr", false)]
    [InlineData("https://example.fr", "https://evil-example.fr", false)]
    [InlineData("ms-appx:///Ressources/ErrorPage.html", "about:blank", false)]
    public void IsSameBaseDomain_ComparesTheLastTwoLabels(string url1, string url2, bool expected)
    {
        Assert.Equal(expected, NetworkUtils.IsSameBaseDomain(url1, url2));
    }

    [Fact]
    public void PostMessageDataToJSON_UsesTheToastArgumentNames()
    {
        var postMessageData = new PostMessageData { UserId = 7, NotifyType = "call", Action = "join", Url = "https://visio.example.fr/api/1" };

        Assert.Equal("""{"user_id":7,"notify_type":"call","action":"join","url":"https://visio.example.fr/api/1"}""",
            WebViewEventsUtils.PostMessageDataToJSON(postMessageData));
        // Reading the null argument throws inside the try, which turns the failure into null.
        Assert.Null(WebViewEventsUtils.PostMessageDataToJSON(null!));
    }

    [Fact]
    public async Task MsixMigration_NeverThrowsWithoutPackageManager()
    {
        var (ok, error) = await MsixMigration.TryKillAndUninstallAsync("OldVisio", "visio-win-test-not-running");

        Assert.False(ok);
        Assert.False(string.IsNullOrEmpty(error));
    }
}
