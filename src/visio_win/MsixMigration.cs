/*
 * Stops an old app's process and removes its MSIX package for the current user, returning success
 * or an error message. A second helper lists and logs every package the package manager reports.
 * The uninstall path force-kills the process by image name first, waits briefly, then looks up the
 * package by name and asks the package manager to remove it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Windows.Management.Deployment;

public static class MsixMigration
{
    public static async Task<(bool ok, string error)> TryKillAndUninstallAsync(string oldPackageName, string oldProcessName)
    {
        // 1) Kill running old app (desktop MSI version is NOT a package so kill may still matter)
        if (!string.IsNullOrWhiteSpace(oldProcessName))
        {
            TryTaskKill(oldProcessName);
            // The half-second pause gives the killed process time to exit before removal, because
            // taskkill itself is never awaited.
            await Task.Delay(500);
        }
        // 2) Remove MSIX package for current user
        try
        {

            var pm = new PackageManager();
            // The first package whose name matches oldPackageName, ignoring case, is picked. If
            // none matches, a not-found error is returned.
            var pkg = pm.FindPackagesForUser(string.Empty)
                        .FirstOrDefault(p => string.Equals(p.Id.Name, oldPackageName, StringComparison.OrdinalIgnoreCase));
            if (pkg is null)
                return (false, "Package not found (not installed for this user).");

            var op = pm.RemovePackageAsync(pkg.Id.FullName);
            await op.AsTask();

            // Removal counts as success only when the final status is Completed; otherwise the
            // status and error code are returned together.
            return op.Status == Windows.Foundation.AsyncStatus.Completed
                ? (true, null)
                : (false, $"{op.Status} - {op.ErrorCode}");
        }
        catch (Exception e)
        {
            return (false, e.ToString());
        }
    }

    public static string[] ListInstalledPackages()
    {
        var packs = new PackageManager().FindPackagesForUser(string.Empty)
        .Select(p => $"{p.Id.FamilyName} | {p.Id.FullName} | {p.Id.Name}")
        .ToArray();
        foreach(var pa in packs)
        {
            visio_win.Sources.Logic.Logger.Instance?.Info(nameof(MsixMigration), $"package: {pa}");
        }
        return packs;
    }
    private static void TryTaskKill(string processNameOrExe)
    {
        // accept "visio-win" or "visio-win.exe"
        var exe = processNameOrExe.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
            ? processNameOrExe
            : processNameOrExe + ".exe";

        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = "taskkill.exe",
                CreateNoWindow = true,
                UseShellExecute = false
            };
            psi.ArgumentList.Add("/F");
            psi.ArgumentList.Add("/IM");
            psi.ArgumentList.Add(exe);
            // The process handle is disposed without waiting for taskkill to exit, and any start
            // failure is swallowed.
            Process.Start(psi)?.Dispose();
        }
        catch { /* ignore */ }
    }
}
