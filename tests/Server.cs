using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPSOPC.Tests
{
    // IPSOPC.exe started as the README starts it, on free loopback ports, with its own home (so its
    // own registry) and no standard input.
    public class Server : IDisposable
    {
        public static readonly string LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IPSOPC", "IPSOPC", "IPS OPC Server.log");
        public readonly Process Process;
        public readonly string Home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly int iciPort = FreePort(), opcPort = FreePort();
        readonly long logStart = File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;

        public Server(string lang = "en_US.UTF-8")
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IPSOPC.exe") + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.EnvironmentVariables["ICI_PORT"] = iciPort.ToString();
            info.EnvironmentVariables["OPC_PORT"] = opcPort.ToString();
            info.EnvironmentVariables["HOME"] = Home;
            info.EnvironmentVariables["LANG"] = lang;
            Process = Process.Start(info);
            Process.StandardInput.Close();
            WaitFor(() => Log().Contains("OPC Start Ver 1.0"));
        }

        // What the server has written to its log file since it started.
        public string Log()
        {
            if (!File.Exists(LogPath)) return "";
            using (FileStream file = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                file.Position = Math.Min(logStart, file.Length);
                return new StreamReader(file).ReadToEnd();
            }
        }

        public string Registry()
        {
            string values = Path.Combine(Home, ".mono/registry/CurrentUser/software/abb industrial it/robotics it/ips opc server/values.xml");
            return File.Exists(values) ? File.ReadAllText(values) : "";
        }

        public Peer Controller() { return new Peer(iciPort); }
        // The runtime takes in a client on a thread of its own once the connection is made: give it
        // that moment, so that no event is fired before the client is there to be sent it.
        public Peer OpcClient()
        {
            Peer client = new Peer(opcPort);
            Thread.Sleep(300);
            return client;
        }

        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < 20, "timed out");
                Thread.Sleep(100);
            }
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (!Process.HasExited) Process.Kill();
            Process.WaitForExit();
        }
    }

    // A peer on one of the loopback ports: a controller on the network, or an OPC client.
    public class Peer : IDisposable
    {
        readonly TcpClient client = new TcpClient();
        readonly StreamReader reader;

        public Peer(int port)
        {
            Server.WaitFor(() =>
            {
                try { client.Connect(IPAddress.Loopback, port); return true; }
                catch (SocketException) { return false; }
            });
            client.ReceiveTimeout = 20000;
            reader = new StreamReader(client.GetStream());
        }

        public void Send(string line)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(line + "\n");
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public string[] Receive()
        {
            return reader.ReadLine().Split('|');
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
