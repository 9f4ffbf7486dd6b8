// Replacement for the LanveRix application server, which can't be had here: ASP.NET Core on
// 127.0.0.1 answering every call the client makes (api/App/..., DownloadData.ashx, the GETs),
// doing the work behind them against a SQLite database and the menus and forms of Data/app.json.
// Usage: LanveRixServer --port PORT --data FOLDER
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Stubs.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Option(string name, string fallback) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;
            var port = int.Parse(Option("--port", "5080"));
            var data = Path.GetFullPath(Option("--data", Path.Combine(Path.GetTempPath(), "lanverix-server")));

            var server = new LanveRix(new Store(data), AppData.Load(Path.Combine(AppContext.BaseDirectory, "Data", "app.json")), data);

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            app.Run(server.HandleAsync);
            Console.WriteLine($"LanveRix server on http://127.0.0.1:{port} with data in {data}");
            app.Run();
        }
    }
}
