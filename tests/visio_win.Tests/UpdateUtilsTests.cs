/*
 * Runs UpdateUtils.CheckForUpdateAsync against a one-shot local HTTP server, so each case feeds it
 * a chosen JSON body and checks the link it returns.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using visio_win.Sources.Utils;
using Xunit;

namespace visio_win.Tests;

public class UpdateUtilsTests
{
    // Serves the body once on 127.0.0.1 and runs the update check against it
    private static async Task<string?> CheckForUpdateAgainst(string body, string currentVersion)
    {
        // Binding port 0 lets the system pick a free port, which is released at once so
        // HttpListener can take it.
        var portFinder = new TcpListener(IPAddress.Loopback, 0);
        portFinder.Start();
        var port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
        portFinder.Stop();

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var serve = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
            context.Response.Close();
        });

        var updateLink = await UpdateUtils.CheckForUpdateAsync($"http://127.0.0.1:{port}/update.json", currentVersion);
        // Awaiting the serving task lets the request finish before the listener is disposed and
        // brings up any error from serving.
        await serve;
        return updateLink;
    }

    [Theory]
    [InlineData("""{"version":"1.2.0","url":"https://example.fr/setup.exe"}""", "1.1.9.0", "https://example.fr/setup.exe")]
    [InlineData("""{"version":"1.2.0","url":"https://example.fr/setup.exe"}""", "1.2.0", null)]
    [InlineData("""{"version":"1.2.0",""", "1.0.0.0", null)]
    public async Task CheckForUpdate_GivesTheLinkOnlyForANewerVersion(string body, string currentVersion, string? expected)
    {
        Assert.Equal(expected, await CheckForUpdateAgainst(body, currentVersion));
    }
}
