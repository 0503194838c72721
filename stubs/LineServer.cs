// Part of the stand-ins: the loopback TCP listener behind the controller network (ici) and the
// OPC runtime stand-ins. Each line a peer sends is one message; Send writes a line to every peer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    public class LineServer
    {
        readonly TcpListener listener;
        readonly List<StreamWriter> peers = new List<StreamWriter>();

        // Raised under SyncRoot, so that nothing sent under SyncRoot falls between it and the peer's join.
        public event Action<StreamWriter> Connected;
        public event Action<StreamWriter, string> LineReceived;
        public event Action LastPeerGone;

        public object SyncRoot
        {
            get { return peers; }
        }

        public LineServer(string portVariable, int defaultPort)
        {
            string port = Environment.GetEnvironmentVariable(portVariable);
            listener = new TcpListener(IPAddress.Loopback, string.IsNullOrEmpty(port) ? defaultPort : int.Parse(port));
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            StreamWriter peer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
            lock (peers)
            {
                peers.Add(peer);
                if (Connected != null) Connected(peer);
            }
            try
            {
                StreamReader reader = new StreamReader(stream);
                string line;
                while ((line = reader.ReadLine()) != null)
                    if (LineReceived != null) LineReceived(peer, line.TrimEnd('\r'));
            }
            catch (Exception)
            {
                // The peer went away.
            }
            int left;
            lock (peers)
            {
                peers.Remove(peer);
                left = peers.Count;
            }
            client.Close();
            if (left == 0 && LastPeerGone != null) LastPeerGone();
        }

        public void Send(string line)
        {
            lock (peers)
            {
                foreach (StreamWriter peer in peers)
                    Write(peer, line);
            }
        }

        public static void Write(StreamWriter peer, string line)
        {
            try
            {
                lock (peer) peer.WriteLine(line);
            }
            catch (Exception)
            {
                // The peer went away; Serve drops it.
            }
        }

        public void Stop()
        {
            listener.Stop();
        }
    }
}
