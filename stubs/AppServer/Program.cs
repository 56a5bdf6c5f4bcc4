// Stand-in for the launcher's update server: answers getAppVersions and getAppFile from a folder of
// release zips named <version>.zip, on the BCL's HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using AppServer server = new(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:5080/service/");
server.Start();
Console.WriteLine($"Serving {args[0]}");
await Task.Delay(Timeout.Infinite);

public sealed class AppServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _folder;

    public AppServer(string folder, string prefix)
    {
        _folder = folder;
        _listener.Prefixes.Add(prefix);
    }

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            Answer(context);
        }
    }

    private void Answer(HttpListenerContext context)
    {
        HttpListenerResponse response = context.Response;
        string filePath = Path.Combine(_folder, Path.GetFileName(context.Request.QueryString["filename"] ?? ""));
        byte[] body = [];
        switch (context.Request.Url!.Segments[^1])
        {
            case "getAppVersions":
                body = JsonSerializer.SerializeToUtf8Bytes(Directory.GetFiles(_folder, "*.zip")
                    .Select(path => new FileInfo(path))
                    .OrderBy(file => Version.Parse(Path.GetFileNameWithoutExtension(file.Name)))
                    .Select(file => new Dictionary<string, object>
                    {
                        ["approx-size"] = file.Length,
                        ["version"] = Path.GetFileNameWithoutExtension(file.Name),
                        ["file-name"] = file.Name,
                    }));
                response.ContentType = "application/json";
                break;
            case "getAppFile" when File.Exists(filePath):
                body = File.ReadAllBytes(filePath);
                break;
            default:
                response.StatusCode = 404;
                break;
        }
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body);
        response.Close();
    }

    public void Dispose() => _listener.Close();
}
