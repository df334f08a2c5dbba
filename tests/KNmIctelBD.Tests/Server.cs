using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace KNmIctelBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server under mono on a free loopback port.
    /// </summary>
    public sealed class Server : IDisposable
    {
        /// <summary>
        /// Walks up from the test binary's folder to the one holding KNmIctelBD.sln, once per run.
        /// </summary>
        private static readonly string Exe = FindExe();

        public string Port { get; }
        private Process process;

        private static string FindExe()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "KNmIctelBD.sln")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            return Path.Combine(root, "stubs/AppServer/bin/Debug/net48/AppServer.exe");
        }

        public Server()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        /// <summary>A proxy connected to this server and logged in as ana.</summary>
        public KNmIctel Login()
        {
            var proxy = new KNmIctel();
            proxy.Set_Appserver("localhost", Port);
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana" }, out _, out _));
            return proxy;
        }

        /// <summary>Kills the server and starts it again on the same port, cutting every session.</summary>
        public void Restart()
        {
            Dispose();
            Start();
        }

        private void Start()
        {
            process = Process.Start(new ProcessStartInfo("mono", Exe + " " + Port) { RedirectStandardOutput = true });
            process.BeginOutputReadLine();
            // Polls every 100 ms. The when filter stops retrying once 30 seconds pass or mono has
            // exited, and then the SocketException propagates out of Start.
            var deadline = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", int.Parse(Port)))
                        return;
                }
                catch (SocketException) when (DateTime.Now < deadline && !process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // Kills the whole process tree and waits, so the old server is gone before Restart
            // starts the next one on the same port.
            process.Kill(true);
            process.WaitForExit();
        }
    }
}
