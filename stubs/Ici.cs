// Stand-in for the controller network client (namespace ici), a network of devices that is not
// here. The network is a loopback TCP listener on ICI_PORT (default 6001); each line a peer sends
// is one message:
//   log|<node path>|<Severity>|<source>|<message>   raises OnLogMessage
//   elog|<node path>|<Severity>|<elog text>          raises OnElogMessage
// and any other line is answered error|<the line>. LogMessage.Distribute sends
// log|<Severity>|<source>|<message> to every peer.
using System;
using System.IO;
using ABB.Robotics.Paint.Logging;
using Stubs;

namespace ici
{
    public class IciNode
    {
        public IciNode(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public class LogMessage
    {
        public DateTime TimeStamp;
        public Log.Severity Severity;
        public string Source;
        public string Message;

        public static void Distribute(Log.MsgType msg)
        {
            IciClientNode.Instance.network.Send("log|" + msg.severity + "|" + msg.source + "|" + msg.message);
        }
    }

    public class ElogMessage
    {
        public DateTime TimeStamp;
        public Log.Severity Severity;
        internal string Text;

        public override string ToString()
        {
            return Text;
        }
    }

    public delegate void LogMessageHandler(IciNode node, LogMessage msg);
    public delegate void ElogMessageHandler(IciNode node, ElogMessage msg);

    public class IciClientNode
    {
        static readonly object started = new object();
        static IciClientNode instance;
        internal readonly LineServer network;

        public event LogMessageHandler OnLogMessage;
        public event ElogMessageHandler OnElogMessage;

        IciClientNode()
        {
            network = new LineServer("ICI_PORT", 6001);
            network.LineReceived += Receive;
        }

        public static IciClientNode Instance
        {
            get
            {
                lock (started)
                {
                    if (instance == null) instance = new IciClientNode();
                    return instance;
                }
            }
        }

        void Receive(StreamWriter peer, string line)
        {
            string[] f = line.Split(new char[] { '|' }, line.StartsWith("log|") ? 5 : 4);
            Log.Severity severity = Log.Severity.Emergency;
            bool known = f.Length >= 4 && Enum.TryParse(f[2], out severity);
            if (known && f[0] == "log" && f.Length == 5)
            {
                if (OnLogMessage != null)
                    OnLogMessage(new IciNode(f[1]), new LogMessage { TimeStamp = DateTime.Now, Severity = severity, Source = f[3], Message = f[4] });
            }
            else if (known && f[0] == "elog")
            {
                if (OnElogMessage != null)
                    OnElogMessage(new IciNode(f[1]), new ElogMessage { TimeStamp = DateTime.Now, Severity = severity, Text = f[3] });
            }
            else
                LineServer.Write(peer, "error|" + line);
        }
    }
}
