// Stand-in backend for the BraneNix Web API: host start-up (command line and in-process for tests) and the access key check.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace BraneNixServer
{
    public static class Program
    {
        public const string Header = "BRANENIX-ACCESS-KEY";
        public const string DefaultApiKey = "YOUR_API_KEY";
        public const string DefaultUrl = "http://127.0.0.1:5000";

        public static void Main(string[] args)
        {
            var app = Build(args);
            app.Run();
        }

        /// <summary>
        /// Builds the server. Options: --urls URL (default http://127.0.0.1:5000), --apikey KEY
        /// (else BRANENIX_APIKEY, else "YOUR_API_KEY"), --seed PATH (else seed.json beside the assembly).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(DefaultUrl);
            }

            var apiKey = builder.Configuration["apikey"];
            if (string.IsNullOrEmpty(apiKey)) apiKey = Environment.GetEnvironmentVariable("BRANENIX_APIKEY");
            if (string.IsNullOrEmpty(apiKey)) apiKey = DefaultApiKey;
            var seedPath = builder.Configuration["seed"];
            if (string.IsNullOrEmpty(seedPath))
            {
                seedPath = Path.Combine(AppContext.BaseDirectory, "seed.json");
                if (!File.Exists(seedPath))
                {
                    seedPath = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location) ?? "", "seed.json");
                }
            }

            var store = new ServerStore(SeedData.Load(seedPath), apiKey);
            builder.Services.AddSingleton(store);
            var app = builder.Build();

            // The app's base address may end in "/api"; both forms reach the same endpoints.
            app.UsePathBase("/api");
            app.Use(async (HttpContext ctx, Func<Task> next) =>
            {
                // Photo files are fetched by image loaders through the address /Photo/Request hands out, without the key.
                if (!ctx.Request.Path.StartsWithSegments("/Photo/File")
                    && ctx.Request.Headers[Header].ToString() != store.ApiKey)
                {
                    ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    await ctx.Response.WriteAsync("access key missing or wrong");
                    return;
                }
                await next();
            });
            Endpoints.Map(app, store);
            Endpoints.MapRequest(app, store);
            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"[server] listening on {string.Join(", ", app.Urls)}"));
            return app;
        }

        /// <summary>Starts the server in-process (e.g. url "http://127.0.0.1:0" picks a free port: read app.Urls).</summary>
        public static WebApplication Start(string url, string apiKey = null, string seedPath = null)
        {
            var args = new System.Collections.Generic.List<string> { "--urls", url };
            if (apiKey != null) { args.Add("--apikey"); args.Add(apiKey); }
            if (seedPath != null) { args.Add("--seed"); args.Add(seedPath); }
            var app = Build(args.ToArray());
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>The state of a server built here (accounts, mails, requests, uploads).</summary>
        public static ServerStore StoreOf(WebApplication app) => app.Services.GetRequiredService<ServerStore>();
    }
}
