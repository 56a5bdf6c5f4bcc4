/*
 * Downloads a zip package into a temporary file beside the install folder, empties the install
 * folder, extracts the archive into it and writes the version string to version.txt.
 * TryDownloadAsync runs the whole sequence and reports a progress fraction with status text
 * through an optional callback. Any exception is logged to the console and ends it with false.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace ZenteRa.Utility;

class Downloader : IDisposable
{
    internal string Url { get; init; }
    internal string SavePath { get; init; }
    internal VersionInfo Version { get; init; }
    internal int ExpectedSize { get; init; } = 1;

    internal DirectoryInfo? DirectoryInfo { get; private set; }

    // metadata
    private string DownloadPath { get; init; }

    internal Downloader(string url, string atPath, VersionInfo version, int expectedSize = 1)
    {
        Url = url;
        SavePath = atPath;
        // get first parent, assume is custom folder
        DownloadPath = new DirectoryInfo(atPath).Parent?.ToString() + "/tmp.zip";
        Version = version;
        ExpectedSize = expectedSize;
    }

    internal async Task<bool> TryDownloadAsync(Action<double, string>? progressCallback)
    {
        progressCallback?.Invoke(0, "Preparazione...");
        using HttpClient client = new HttpClient();

        try
        {
            progressCallback?.Invoke(0.25, "Scaricamento...");
            // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed
            // in 8192-byte chunks instead of being buffered whole.
            using var response = await client.GetAsync(Url, HttpCompletionOption.ResponseHeadersRead);
            if (!response.IsSuccessStatusCode)
            {
                Console.WriteLine(response.StatusCode);
                progressCallback?.Invoke(1, "Scaricamento fallito");
                return false;
            }

            using var zipFileStream = File.Open(DownloadPath, FileMode.Create, FileAccess.ReadWrite);

            long totalBytesRead = 0;

            using (var contentStream = await response.Content.ReadAsStreamAsync())
            {
                var buffer = new byte[8192];
                int bytesRead;

                long totalBytes = response.Content.Headers.ContentLength ?? -1L;

                while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    totalBytesRead += bytesRead;

                    double p = (double)totalBytesRead / totalBytes;
                    // Progress is reported only when the server sent a Content-Length; for
                    // example, 409600 of 819200 bytes gives p = 0.5 and the text shows 50%.
                    if (totalBytes > 0) progressCallback?.Invoke(p, $"Scaricando ({Math.Floor(p * 100)}%)");

                    await zipFileStream.WriteAsync(buffer, 0, bytesRead);
                }
            }

            // The write handle was opened without sharing, so it has to be closed before
            // File.OpenRead below can open the same file.
            zipFileStream.Close();
            zipFileStream.Dispose();

            var tmpFileStream = File.OpenRead(DownloadPath);
            using (ZipArchive zip = new ZipArchive(tmpFileStream, ZipArchiveMode.Read))
            {
                progressCallback?.Invoke(0.5, "Pulendo installazione precedente...");
                DirectoryInfo = new DirectoryInfo(SavePath);
                // The folder is emptied before extraction so that files from the previous install
                // do not remain, since overwriting only replaces entries with matching names.
                await ClearDirectoryAsync(DirectoryInfo);

                progressCallback?.Invoke(0.75, "Estrazione pacchetto...");
                zip.ExtractToDirectory(SavePath, true);

                // Save ver
                string verStr = $"{Version.Version}";
                await File.WriteAllTextAsync(Path.Combine(SavePath, "version.txt"), verStr);


                // The read handle is closed before File.Delete, because an open handle would block
                // deleting the temp zip.
                tmpFileStream.Close();
                tmpFileStream.Dispose();
                File.Delete(DownloadPath);

                progressCallback?.Invoke(1, "Installazione completata!");
                await Task.Delay(500);
            }
        }
        catch (Exception ex)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(ex.Message);
            Console.ResetColor();
            return false;
        }

        return true;
    }

    private async Task ClearDirectoryAsync(DirectoryInfo directory)
    {
        // Top-level files are deleted one by one and subfolders recursively, while the folder
        // itself stays. Task.Yield between deletions lets the caller's context run, for example to
        // show progress.
        FileInfo[] files = directory.GetFiles();
        DirectoryInfo[] dirs = directory.GetDirectories();
        foreach (FileInfo file in files)
        {
            File.Delete(file.FullName);
            await Task.Yield();
        }
        foreach (DirectoryInfo dir in dirs)
        {
            Directory.Delete(dir.FullName, true);
            await Task.Yield();

        }
    }

    public void Dispose()
    {
    }
}
