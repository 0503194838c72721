/*
 * Writes server log lines to an appended text file and turns controller log and event-log messages
 * into either file entries or OPC events. LogHub's static constructor subscribes to the client
 * node's two message events, and both handlers pass their message to distribute. distribute sends
 * "elog" messages to the OPC server as events and every other source to LogFile. LanguageSupport
 * holds the code-to-title table from a per-language XML file, which Init reloads, and
 * GetErrorTitle reads it to give event-log events a readable title. LogFile keeps one shared
 * writer behind a lock and rolls the file over once it passes about 3 MB.
 */
using System;
using System.Collections.Generic;
using ici;
using ABB.Robotics.Paint.Logging;
using System.Resources;
using System.Reflection;


namespace IPSOPC
{
  public class LogFile
    {
 

        /// <summary>
        /// Full path of the active log file, set once by the static constructor and reused on every
        /// rollover.
        /// </summary>
        static string _path;
        /// <summary>
        /// The only writer for the file, opened in append mode. It is replaced during rollover, so
        /// use it only while holding _lock.
        /// </summary>
        static System.IO.StreamWriter _logFile;
        static readonly object _lock = new object();

      

        /// <summary>
        /// Runs on first use of LogFile, so the file exists before the first ShowMsg call writes to
        /// it.
        /// </summary>
        static LogFile()
        {

           _path =  System.IO.Path.Combine(IPSOPCServer.strIPSAppDataPath, "IPS OPC Server" + ".log");
           CreateFile();
        }


        static void CreateFile()
        {
            _logFile = new System.IO.StreamWriter(_path, true);
        }


        public static void ShowMsg(string nodePath, DateTime logTimestamp, Log.Severity logSeverity, string logSource, String logMessage)
        {
            if (nodePath == null) nodePath = string.Empty;
            // Builds "node : severity: source: - message", and AppendToLog then puts the timestamp
            // in front.
            AppendToLog(logTimestamp, String.Format("{0} : {1}: {2}: - {3}", nodePath, logSeverity, logSource, logMessage));
        }

        static void AppendToLog(DateTime ts, String msg)
        {
            // Any write or rollover failure is swallowed, so logging never throws into the caller.
            try
            {

                if (_logFile != null)
                {

                    lock (_lock)
                    {
                        // The rollover runs under the same lock, so no write meets a closed writer.
                        DeleteFileIfMaximumSizeReached();
                        // Uses a 12-hour clock with AM/PM, for example "03/07/2024 02:05:09.120
                        // PM: ...".
                        _logFile.WriteLine(ts.ToString("MM/dd/yyyy hh:mm:ss.fff tt") + ": " + msg);
                        // Flushing every line keeps BaseStream.Length current, which the next size
                        // check depends on.
                        _logFile.Flush();
                    }
                }

            }
            catch (Exception)
            {
            }

        }

        static void DeleteFileIfMaximumSizeReached()
        {
            // The size is checked before each write, so a file can go just past 3000000 bytes by
            // one line before it rolls over.
            if (_logFile != null && _logFile.BaseStream.Length > 3000000)
            {
                _logFile.Close();

                //Copy the log file in the same directory and then delete this file

                try
                {
                    // DateTime.Now.ToString uses the current culture's format. The '/' and ':'
                    // characters are replaced because they cannot appear in a file name.
                    String TimeNow = DateTime.Now.ToString();
                    TimeNow = TimeNow.Replace('/', '-');
                    TimeNow = TimeNow.Replace(':', '-');


                    string newFileName = System.IO.Path.Combine(IPSOPCServer.strIPSAppDataPath, "IPS OPC Server-" + TimeNow + ".log");
                    // If the copy fails, for example because a backup with the same
                    // second-precision name already exists, the error is ignored and the active
                    // file is still deleted below.
                    System.IO.File.Copy(_path, newFileName);
                }
                catch (Exception)
                {

                }


                System.IO.File.Delete(_path);
                CreateFile();
                // This re-enters AppendToLog while _lock is already held. C# locks are reentrant,
                // so it does not deadlock, and the new file is small enough that the size check
                // does not fire again.
                AppendToLog(DateTime.Now, "Log file was truncated as the file size was > 3 MB");
            }
        }

    }



    /// <summary>
    /// Subclasses the paint logging Log so that messages given to Show are passed on to
    /// LogMessage.Distribute.
    /// </summary>
    class LogHub : ABB.Robotics.Paint.Logging.Log
    {
        /// <summary>
        /// Single instance created in the static constructor. Send uses it to call Show.
        /// </summary>
        static LogHub _loghub;

        /// <summary>
        /// Wraps one message with the current time and hands it to the instance's Show as a
        /// one-item list.
        /// </summary>
        public static void Send(Severity sev,string source, string message)
        {
            MsgType m = new MsgType();
            m.timestamp = DateTime.Now;
            m.severity = sev;
            m.source = source;
            m.message = message;
            _loghub.Show(new List<MsgType> { m });
        }


        static LogHub()
        {
            _loghub = new LogHub();
            // The subscriptions are made only once, because a static constructor runs a single
            // time. This happens on the first use of LogHub, such as a Send call.
            IciClientNode.Instance.OnLogMessage += ici_OnLogMessage;
            IciClientNode.Instance.OnElogMessage += ici_OnElogMessage;
        }

        public override void Show(List<MsgType> messages)
        {
            foreach (MsgType msg in messages)
            {
                LogMessage.Distribute(msg);
            }

        }


        static void distribute(IciNode node, DateTime timestamp, Log.Severity severity, string source, string message)
        {
            try
            {

                string nodePath = IPSOPCServer.GetFriendlyNodePath(node);

                // Emergency maps to category 0. Any other severity is multiplied by 200, so a
                // severity with numeric value 3 gives category 600.
                uint eventCategory = severity == Log.Severity.Emergency ? 0 : (uint)severity * 200;

                if (source != "elog")
                {
                    LogFile.ShowMsg(nodePath, timestamp, severity, source,  message + " : Test");
                }

                // Event-log messages are never written to the log file here. They reach clients
                // only as OPC events.
                if (source == "elog")
                {

                    string elogmessage = "";
                    try
                     {
                        // Failures from GetErrorTitle propagate here, including a message with too
                        // few '[' parts. The catch then sends the raw text marked "Unknown
                        // Message" with ":elog" added to the node path.
                        elogmessage = LanguageSupport.GetErrorTitle(message);
                       
                        IPSOPCServer.OPCServer.FireEvents(timestamp, eventCategory, nodePath,     elogmessage);
                    }
                    catch (Exception)
                    {
                        IPSOPCServer.OPCServer.FireEvents(timestamp, eventCategory, nodePath + ":" + source, "Unknown Message: " + message);
                    }
                }

            }
            catch (Exception exp)
            {
                Log.Exception(exp);
            }
           
        }

        static void ici_OnLogMessage(IciNode node, LogMessage msg)
        {
            distribute(node, msg.TimeStamp, msg.Severity, msg.Source, msg.Message);
        }

        static void ici_OnElogMessage(IciNode node, ElogMessage msg)
        {
            // Tags the message with the source "elog" so that distribute sends it to the OPC event
            // path instead of the file.
            distribute(node, msg.TimeStamp, msg.Severity, "elog", msg.ToString());
        }

    }

    public class LanguageSupport
    {
        /// <summary>
        /// Maps a message code string to its title text in the chosen language. It is empty until
        /// Init or UpdateCollection fills it.
        /// </summary>
        static Dictionary<string, string> dElogCollection = new Dictionary<string, String>();
        static String lang = "";

        static LanguageSupport()
        {
            lang = "";
             dElogCollection.Clear();

        }

        /// <summary>
        /// The table is cleared before reloading, so switching languages leaves no entries from the
        /// previous language.
        /// </summary>
        public static void Init(String strLanguage)
        {
            lang = strLanguage;

            dElogCollection.Clear();
            UpdateCollection();
        }


        public static void UpdateCollection()
        {

            try
            {
                System.Xml.XmlTextReader reader = null;
                String value = "";
                bool bShouldBeRead = false;
                String errorcode = "";

                // get the base path and add this to the en path being langugae/en/

                string strExePath = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
                String strPath = System.IO.Path.GetDirectoryName(strExePath);

               // English is the default. Any language other than "fr" or "de", including an empty
               // one, reads the en file.
               reader = new System.Xml.XmlTextReader(strPath + "/language/en/ips_elogtext");

                if (lang == "en")
                {
                    reader = new System.Xml.XmlTextReader(strPath + "/language/en/ips_elogtext");
                }

                if (lang == "fr")
                {
                    reader = new System.Xml.XmlTextReader(strPath + "/language/fr/ips_elogtext");
                }

                if (lang == "de")
                {
                    reader = new System.Xml.XmlTextReader(strPath + "/language/de/ips_elogtext");
                }
              
                  while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case System.Xml.XmlNodeType.Element: // Elements get processed here --> parent
                              if (reader.HasAttributes)
                                    {

                                        for (int i = 0; i < reader.AttributeCount;i++ )
                                        {
                                            // Only elements named Message are used, and because of
                                            // the bShouldBeRead guard only their first attribute
                                            // becomes the code.
                                            if (reader.Name == "Message")
                                            {
                                                
                                                if (bShouldBeRead == false)
                                                {
                                                    errorcode = reader.GetAttribute(i);
                                                }
                                                bShouldBeRead = true;
                                            }
                                        }
                                    }


                                break;
                            case System.Xml.XmlNodeType.Text: //Text nodes sit below elements --> data corresponding to them in the element object
                                if (bShouldBeRead == true)
                                {
                                    value = reader.Value;
                                    bShouldBeRead = false;

                                   // Pairs the pending code with the next text node. A duplicate
                                   // code makes Add throw, which ends the load at the outer catch
                                   // but keeps the entries already read.
                                   if(errorcode != "" && value != "")
                                       dElogCollection.Add(errorcode, value);


                                   errorcode = "";
                                   value="";
                              }
                                  break;
                        }
                    }
                  reader.Close();


            }
            catch (Exception exp)
            {
                Log.Exception(exp);

            }

      }

        
        public static string GetElogCode(string strMessage)
        {
            // Split the message into parts using [ as separator
            string[] references = strMessage.Split(new char[] { '[' });
            
            // get the element at 2 and then replace the 'Msg' with "" --> results in 4140
            string code = references[2];
            // Removes five leading characters and then everything from the first ']'. For example,
            // "Code=4140] x" becomes "4140".
            code = code.Remove(0, 5);
            code = code.Remove(code.IndexOf(']'));
           

            // get the element 3 and find the position of the ] and then remove the ]
            string source =references[3];
            // The fourth part, cut at its ']', becomes the instance, so the result reads like
            // "4140 2".
            source = source.Remove(source.IndexOf(']'));


            string msgcode = code + " " + source;
            Console.WriteLine(msgcode);

            Console.Read();
            return msgcode;
        }


        public static string GetErrorTitle(string strMessage)
        {
            string msgcode = GetElogCode(strMessage);

            // The message has now form of 4140 2. As we are not interested in the instance number, remove the instance id and get 4140
            // but first split it.
            string[] words = msgcode.Split(new char[] { ' ' });


            // default text is empty
            string msgtext = "";
             try
               {
                // A code not in the table throws, which is logged, and msgtext stays empty.
                msgtext = dElogCollection[words[0]];
            }
            catch(Exception exp)
               {
            ABB.Robotics.Paint.Logging.Log.Exception(exp);
               }

            // Returns the code and instance followed by the title. If no title is found, the
            // result ends with a trailing space, as in "4140 2 ".
            return msgcode + " " + msgtext;
        }
    }
}
