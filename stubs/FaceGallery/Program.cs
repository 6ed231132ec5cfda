// A plain stand-in for the web server www.facegallery.example (the ad setting page, the face gallery,
// the sign-up service and the upload service), not the real site.
namespace FaceGallery
{
    public static class GalleryServer
    {
        public static WebApplication Start(int port, string marker, string uploadFolder)
        {
            var b = WebApplication.CreateSlimBuilder();
            b.Configuration.Sources.Clear();
            b.Logging.ClearProviders().AddConsole().SetMinimumLevel(LogLevel.Warning);
            var app = b.Build();
            app.Urls.Add($"http://127.0.0.1:{port}");
            var faces = Path.Combine(AppContext.BaseDirectory, "GifFace");

            // Route templates already match whatever the letter case; file names are matched here.
            static string Find(string dir, string name) => Directory.Exists(dir)
                ? Directory.EnumerateFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase))
                : null;

            app.MapGet("/myoindex.php", () => Results.Content($"<html><head><title>{marker}</title></head><body></body></html>", "text/html"));
            app.MapGet("/testing/GifFaceText/giffaceoffmaker.txt", () =>
            {
                var names = Directory.Exists(faces) ? Directory.GetFiles(faces, "*.jpg").Select(Path.GetFileNameWithoutExtension).ToList() : [];
                names.Sort(StringComparer.Ordinal);
                return Results.Text(string.Concat(names.Select(n => n + "\r\n")), "text/plain");
            });
            app.MapGet("/testing/GifFace/{name}", (string name) => Find(faces, name) is string f ? Results.File(f, "image/jpeg") : Results.NotFound());
            app.MapPost("/testing/signup.php", async (HttpRequest r) =>
            {
                var f = r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;
                return string.IsNullOrEmpty(f["name"]) || string.IsNullOrEmpty(f["password"]) ? "ERROR" : "OK";
            });
            app.MapPost("/testing/upload.php", async (HttpRequest r, string name) =>
            {
                name = Path.GetFileName(name);
                Directory.CreateDirectory(uploadFolder);
                using (var s = File.Create(Path.Combine(uploadFolder, name + ".gif")))
                {
                    await r.Body.CopyToAsync(s);
                }
                return $"http://www.facegallery.example/testing/Upload/{name}.gif";
            });
            app.MapGet("/testing/Upload/{name}", (string name) => Find(uploadFolder, name) is string f ? Results.File(f, "image/gif") : Results.NotFound());
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static void Stop(WebApplication app)
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            string Arg(string key, string value)
            {
                var i = Array.IndexOf(args, key);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : value;
            }
            var port = int.Parse(Arg("--port", "8780"));
            var app = GalleryServer.Start(port, Arg("--marker", "ALROLOR0"), Arg("--upload", Path.Combine(AppContext.BaseDirectory, "Upload")));
            Console.WriteLine($"FaceGallery listening on http://127.0.0.1:{port}");
            app.WaitForShutdown();
            GalleryServer.Stop(app);
        }
    }
}
