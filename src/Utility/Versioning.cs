/*
 * Locates the local install folder under LocalApplicationData and asks a remote service for the
 * list of published versions. Initialize must run first, because IsInstalled and GetInstallFolder
 * read the paths it sets. GetOnlineVersionsAsync fills a static cache, which GetLatestVersion
 * reads without any network call.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ZenteRa.Utility;

[Serializable]
sealed class VersionInfo
{
    [JsonProperty("approx-size")]
    internal int ApproximateSize { get; set; }

    [JsonProperty("version")]
    internal Version Version { get; set; } = new();

    [JsonProperty("file-name")]
    internal string FileName { get; set; } = string.Empty;
}

static class Versioning
{
    private const string k_appDataLocation = "Zenroro", k_appName = "ZenteRa";
    /// <summary>
    /// The LAUNCHER_SERVER environment variable overrides the default base address; it must end
    /// with a slash because endpoint names are appended directly.
    /// </summary>
    private static readonly string k_remoteServerPath = Environment.GetEnvironmentVariable("LAUNCHER_SERVER") ?? "https://app.educational-service.example/service/";
    private const string k_getAllVersions = "getAppVersions";
    private const string k_getVersionFile = "getAppFile";


    private static string? _appDataPath;
    private static string? _appInstallPath;
    private static VersionInfo[]? _cachedVersions;

    internal static void Initialize()
    {
        _appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), k_appDataLocation);
        _appInstallPath = Path.Combine(_appDataPath, k_appName);

        if (!Directory.Exists(_appDataPath)) Directory.CreateDirectory(_appDataPath);
        if (!Directory.Exists(_appInstallPath)) Directory.CreateDirectory(_appInstallPath);
    }

    internal static bool IsInstalled(out Version? version)
    {
        if (!Directory.Exists(_appInstallPath))
        {
            version = null;
            return false;
        }

        // An install counts only if the folder holds at least one .exe and a version.txt whose
        // text parses as a Version.
        if (!Directory.GetFiles(_appInstallPath, "*.exe").Any())
        {
            version = null;
            return false;
        }

        try
        {
            string verStr = File.ReadAllText(Directory.GetFiles(_appInstallPath, "version.txt")[0]);
            version = Version.Parse(verStr);
        }
        catch (Exception ex)
        {
            // Should probably never happen because the app doesn't install anything else inside the folder
            Console.WriteLine(ex.Message);
            version = null;
            return false;
        }

        return true;
    }

    internal static async Task<VersionInfo[]?> GetOnlineVersionsAsync(bool forceUncached = false)
    {
        // Returns the cached array unless forceUncached is set. A thrown HttpRequestException or a
        // non-success status returns null and leaves any earlier cache as it was.
        if (!forceUncached && _cachedVersions != null) return _cachedVersions;

        using HttpClient client = new HttpClient();

        HttpResponseMessage response;
        try { response = await client.GetAsync(k_remoteServerPath + k_getAllVersions); }
        catch (HttpRequestException) { return null; }
        if (!response.IsSuccessStatusCode) return null;

        return _cachedVersions = JsonConvert.DeserializeObject<VersionInfo[]>(await response.Content.ReadAsStringAsync());
    }

    internal static bool GetLatestVersion([MaybeNullWhen(false)] out VersionInfo version)
    {
        // The last entry of the server's array is taken as the latest, so the order in which the
        // server lists versions decides the result. This returns false before any successful
        // fetch.
        version = _cachedVersions?.LastOrDefault();
        return version != null;
    }

    internal static string GetRequestForVersion(VersionInfo version)
    {
        // For example, a FileName of pkg.zip yields the base address followed by
        // getAppFile?filename=pkg.zip.
        return $"{k_remoteServerPath}{k_getVersionFile}?filename={version.FileName}";
    }

    internal static string? GetInstallFolder() => _appInstallPath;
}
