/*
 * Runs the launcher's Versioning and Downloader against a local AppServer on a free loopback port,
 * with the install and data folders redirected into a temporary directory. The static constructor
 * sets up the environment and the server once. The instance constructor empties the release folder
 * and the install folder before each test. Each test publishes zips through Publish, fetches the
 * newest version through LatestAsync and installs it through InstallAsync.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using ZenteRa.Utility;

namespace ZenteRa.Tests;

/// <summary>
/// Versioning is static, so all its tests stay in this one class, which xunit runs one test at a time,
/// against one AppServer over a folder of zips that each test fills anew.
/// </summary>
public class LauncherTests
{
    private static readonly string s_root = Directory.CreateTempSubdirectory("launcher-tests").FullName;
    private static readonly string s_releases = Directory.CreateDirectory(Path.Combine(s_root, "releases")).FullName;
    private static readonly string s_dataHome = Directory.CreateDirectory(Path.Combine(s_root, "data")).FullName;
    private static readonly string s_prefix;
    private static AppServer s_server;

    static LauncherTests()
    {
        // Binding to port 0 lets the OS pick a free port; the listener is stopped at once so
        // AppServer can claim the same port through its HTTP prefix.
        TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        s_prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/service/";
        probe.Stop();

        // Both variables are set before Versioning.Initialize so that what it reads from the
        // environment already points at the test server and the temporary data folder.
        Environment.SetEnvironmentVariable("LAUNCHER_SERVER", s_prefix);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", s_dataHome);
        Versioning.Initialize();

        s_server = new AppServer(s_releases, s_prefix);
        s_server.Start();
    }

    public LauncherTests()
    {
        // Runs before every test, so no zip or installed file from an earlier test can change
        // which version is newest or whether one is installed.
        foreach (string zip in Directory.GetFiles(s_releases)) File.Delete(zip);
        Directory.Delete(Versioning.GetInstallFolder()!, true);
        Directory.CreateDirectory(Versioning.GetInstallFolder()!);
    }

    private static void Publish(string version, params string[] files)
    {
        using ZipArchive zip = ZipFile.Open(Path.Combine(s_releases, version + ".zip"), ZipArchiveMode.Create);
        foreach (string file in files)
        {
            using StreamWriter writer = new(zip.CreateEntry(file).Open());
            // Each entry's content is the version string, so a file's text shows which release
            // wrote it. The zip name must parse as a Version, since AppServer sorts by it.
            writer.Write(version);
        }
    }

    private static async Task<VersionInfo> LatestAsync()
    {
        // Passing true forces a fresh request, so zips published in this test are seen despite any
        // cached list.
        await Versioning.GetOnlineVersionsAsync(true);
        Versioning.GetLatestVersion(out VersionInfo latest);
        return latest;
    }

    // As MainWindow.DownloadAsync does.
    private static async Task<bool> InstallAsync(VersionInfo version, Action<double, string>? progressCallback = null)
    {
        using Downloader downloader = new(Versioning.GetRequestForVersion(version), Versioning.GetInstallFolder()!, version);
        return await downloader.TryDownloadAsync(progressCallback);
    }

    [Fact]
    public async Task InstallsTheNewestPublishedVersion()
    {
        Publish("1.0.0", "Game.exe", "data.txt");
        Publish("1.2.0", "Game.exe", "data.txt");
        (double Progress, string Info) last = default;

        // The callback keeps only the most recent call, so `last` ends as the final progress
        // report. With 1.0.0 and 1.2.0 published, the latest is 1.2.0.
        Assert.True(await InstallAsync(await LatestAsync(), (p, i) => last = (p, i)));

        Assert.True(Versioning.IsInstalled(out Version? installed));
        Assert.Equal(new Version(1, 2, 0), installed);
        // The download's temporary zip must be gone once installation has finished.
        Assert.False(File.Exists(Path.Combine(s_dataHome, "Zenroro", "tmp.zip")));
        Assert.Equal((1d, "Installazione completata!"), last);
    }

    [Fact]
    public async Task UpdateReplacesTheInstalledVersion()
    {
        Publish("1.0.0", "Game.exe", "old.txt");
        Assert.True(await InstallAsync(await LatestAsync()));
        Publish("1.1.0", "Game.exe", "new.txt");

        Assert.True(await InstallAsync(await LatestAsync()));

        Assert.True(Versioning.IsInstalled(out Version? installed));
        Assert.Equal(new Version(1, 1, 0), installed);
        // old.txt exists only in 1.0.0, so its absence shows that an update replaces the folder
        // rather than unpacking over it.
        Assert.False(File.Exists(Path.Combine(Versioning.GetInstallFolder()!, "old.txt")));
        Assert.True(File.Exists(Path.Combine(Versioning.GetInstallFolder()!, "new.txt")));
    }

    [Fact]
    public async Task DownloadOfAFileTheServerLacksInstallsNothing()
    {
        VersionInfo missing = new() { Version = new Version(9, 0, 0), FileName = "9.0.0.zip" };

        // The server has no 9.0.0.zip, so it answers 404 and the download reports failure instead
        // of throwing.
        Assert.False(await InstallAsync(missing));

        Assert.False(Versioning.IsInstalled(out _));
    }

    [Fact]
    public void IsInstalledWantsAnExeAndItsVersionFile()
    {
        string folder = Versioning.GetInstallFolder()!;
        File.WriteAllText(Path.Combine(folder, "version.txt"), "1.0.0");
        // Either file on its own is not enough to count as installed.
        Assert.False(Versioning.IsInstalled(out _));

        File.Delete(Path.Combine(folder, "version.txt"));
        File.WriteAllText(Path.Combine(folder, "Game.exe"), "");
        Assert.False(Versioning.IsInstalled(out _));
    }

    [Fact]
    public async Task OnlineVersionsStayCachedUntilForced()
    {
        Publish("1.0.0", "Game.exe");
        Assert.Single((await Versioning.GetOnlineVersionsAsync(true))!);
        Publish("2.0.0", "Game.exe");

        // Without forcing, the one-entry list cached before 2.0.0 was published is still returned.
        Assert.Single((await Versioning.GetOnlineVersionsAsync())!);
        Assert.Equal(2, (await Versioning.GetOnlineVersionsAsync(true))!.Length);
    }

    [Fact]
    public async Task AMissingVersionListIsReportedNotThrown()
    {
        // An empty release folder gives an empty array, not null, and then there is no latest
        // version.
        Assert.Empty((await Versioning.GetOnlineVersionsAsync(true))!);
        Assert.False(Versioning.GetLatestVersion(out _));

        s_server.Dispose();
        try
        {
            // With the listener closed the request fails, and this failure shows up as null.
            Assert.Null(await Versioning.GetOnlineVersionsAsync(true));
        }
        finally
        {
            // A new server on the same prefix replaces the disposed one, so the tests that follow
            // still have a server. This is why s_server is not readonly.
            s_server = new AppServer(s_releases, s_prefix);
            s_server.Start();
        }
    }
}
