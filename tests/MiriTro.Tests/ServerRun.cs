using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace MiriTro.Tests
{
    /// <summary>
    /// The server replacement started as the README starts it, on a free loopback port with a
    /// data folder of its own; stopped when disposed.
    /// </summary>
    public sealed class ServerRun : IDisposable
    {
        private readonly Process _process;

        /// <summary>A new server; given the port of an earlier one, a server that took over its address.</summary>
        public ServerRun(int port = 0)
        {
            if (port == 0)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }
            Port = port;
            Url = $"http://127.0.0.1:{port}";
            DataFolder = AndroidHostRun.NewDataFolder();
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{AndroidHostRun.Built("Server", "LanveRixServer.dll")}\" --port {port} --data \"{DataFolder}\"")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            while (_process.StandardOutput.ReadLine() is string line && !line.StartsWith("LanveRix server on"))
            {
            }
            System.Threading.Tasks.Task.Run(() =>
            {
                while (_process.StandardOutput.ReadLine() is string line)
                    lock (Console)
                        Console.Add(line);
            });
        }

        public int Port { get; }

        public string Url { get; }

        public string DataFolder { get; }

        /// <summary>What the server wrote to its console (calls, and the mail it stands in for).</summary>
        public System.Collections.Generic.List<string> Console { get; } = new();

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
