// The stand-in for the app's backend server: a plain stand-in: it keeps what the app posts and
// answers from it. This file is the host: Kestrel on 127.0.0.1 only, serving on its own threads,
// so a test can start it in-process and drive the app while requests are answered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace StandIn
{
    public sealed class StandInServer : IDisposable
    {
        readonly Routes m_Routes;
        WebApplication m_App;

        public int Port { get; private set; }
        /// <summary>The site address the app's settings name, e.g. "http://127.0.0.1:8080/".</summary>
        public string SiteURL => "http://127.0.0.1:" + Port + "/";
        public ServerStore Store { get; }
        /// <summary>Called with one line per request (method, path, status, answer length); null for silence.</summary>
        public Action<string> Log { get; set; }

        StandInServer(ServerStore store, Routes routes)
        {
            Store = store;
            m_Routes = routes;
        }

        /// <summary>
        /// Starts serving on 127.0.0.1:port (0 picks a free port) from the data file (created if
        /// missing). resourcesFolder holds ServerSettings.json and Text/; by default the
        /// ServerResources folder copied beside this assembly.
        /// </summary>
        public static StandInServer Start(int port, string dataFile, string resourcesFolder = null)
        {
            resourcesFolder ??= Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location) ?? AppContext.BaseDirectory, "ServerResources");
            var store = new ServerStore(dataFile);
            var server = new StandInServer(store, new Routes(store, resourcesFolder));

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            // Ctrl+C and SIGTERM are left to the caller (Program, or the test that owns the process).
            builder.Services.AddSingleton<IHostLifetime, CallerLifetime>();
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Listen(IPAddress.Loopback, port);
                options.Limits.MaxRequestBodySize = 64 * 1024 * 1024;
            });
            builder.Services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(options => options.ValueLengthLimit = 64 * 1024 * 1024);
            WebApplication app = builder.Build();

            app.Run(server.Serve);
            app.StartAsync().GetAwaiter().GetResult();

            string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            server.m_App = app;
            server.Port = new Uri(address).Port;
            return server;
        }

        async Task Serve(HttpContext context)
        {
            var form = new Dictionary<string, string>();
            if (context.Request.HasFormContentType)
            {
                IFormCollection posted = await context.Request.ReadFormAsync();
                // A field sent twice keeps its last value, as PHP's $_POST does.
                foreach (var field in posted) form[field.Key] = field.Value.Count > 0 ? field.Value[field.Value.Count - 1] : "";
            }

            string path = context.Request.Path.Value ?? "";
            (int status, string body) = m_Routes.Answer(context.Request.Method, path, form);
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength = bytes.Length;
            await context.Response.Body.WriteAsync(bytes);
            Log?.Invoke(context.Request.Method + " " + path + " -> " + status + ", " + bytes.Length + " bytes");
        }

        public void Dispose()
        {
            m_App.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)m_App).Dispose();
        }

        sealed class CallerLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(System.Threading.CancellationToken cancellationToken) => Task.CompletedTask;
            public Task StopAsync(System.Threading.CancellationToken cancellationToken) => Task.CompletedTask;
        }
    }
}
