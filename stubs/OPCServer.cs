// Stand-in for the OPC alarms-and-events runtime, a COM host that is not here. OPC clients connect
// on loopback port OPC_PORT (default 6002); a client is sent "ready" once ready() has been called
// (at once if it connects later) and event|<timestamp>|<category>|<source>|<message> for every
// FireEvents. As an out-of-process COM server does, it raises LastClientGone when its last
// connected client disconnects.
using System;
using Stubs;

namespace OPCAE
{
    public class OPCServer
    {
        readonly LineServer clients;
        bool isReady;

        public event EventHandler LastClientGone;

        public OPCServer(string startupPath, Version version, string company, string product)
        {
            clients = new LineServer("OPC_PORT", 6002);
            clients.Connected += peer => { if (isReady) LineServer.Write(peer, "ready"); };
            clients.LastPeerGone += () => { if (LastClientGone != null) LastClientGone(this, EventArgs.Empty); };
        }

        public void ready()
        {
            lock (clients.SyncRoot)
            {
                isReady = true;
                clients.Send("ready");
            }
        }

        public void FireEvents(DateTime time, uint category, string source, string message)
        {
            clients.Send("event|" + time.ToString("o") + "|" + category + "|" + source + "|" + message);
        }

        public void Stop()
        {
            clients.Stop();
        }
    }
}
