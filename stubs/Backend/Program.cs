// Replacement for the M3P servers: starts the backend API (/api/), the static download site (/dl/) and the document server (/datakit/) on 127.0.0.1.
// Usage: dotnet Backend.dll [--urls http://127.0.0.1:5080] [--data <seed folder>] [--site <site folder>]
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

namespace Backend {
    public static class Program {
        public static void Main(string[] args) {
            Build(args).Run();
        }

        // The app, ready to run: tests start it with StartAsync on --urls http://127.0.0.1:0 and read app.Urls.
        public static WebApplication Build(string[] args) {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            string dataDir = Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "seed"));
            string siteDir = Path.GetFullPath(builder.Configuration["site"] ?? Path.Combine(AppContext.BaseDirectory, "site"));

            var app = builder.Build();
            var store = new Store();
            var seed = store.Load(dataDir);
            var documents = new DocumentServer();
            documents.Load(dataDir, seed);

            var types = new FileExtensionContentTypeProvider();
            app.UseStaticFiles(new StaticFileOptions {
                FileProvider = new PhysicalFileProvider(siteDir), RequestPath = "/dl",
                ContentTypeProvider = types, ServeUnknownFileTypes = true
            });
            M3pApi.Map(app, store);
            documents.Map(app);
            return app;
        }
    }
}
