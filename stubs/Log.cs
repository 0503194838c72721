// Stand-in for the logging library (ABB.Robotics.Paint.Logging): Log is the base of log views.
// Each Log made is a view; Log.Exception hands one Error message to every view's Show.
using System;
using System.Collections.Generic;

namespace ABB.Robotics.Paint.Logging
{
    public abstract class Log
    {
        public enum Severity { Emergency, Alert, Critical, Error, Warning, Notice, Information, Debug }

        public class MsgType
        {
            public DateTime timestamp;
            public Severity severity;
            public string source;
            public string message;
        }

        static readonly List<Log> views = new List<Log>();

        protected Log()
        {
            lock (views) views.Add(this);
        }

        public abstract void Show(List<MsgType> messages);

        public static void Exception(Exception exp)
        {
            MsgType msg = new MsgType();
            msg.timestamp = DateTime.Now;
            msg.severity = Severity.Error;
            msg.source = exp.GetType().Name;
            msg.message = exp.Message;
            Log[] all;
            lock (views) all = views.ToArray();
            foreach (Log view in all)
                view.Show(new List<MsgType> { msg });
        }
    }
}
