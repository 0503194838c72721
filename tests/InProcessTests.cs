/*
 * Runs the server's parts inside the test process. First use of the class runs Start once, which
 * points the OPC runtime at a free port, sets the ready timer, calls Initialize and deletes old
 * log files. The tests then check when OPC clients are told ready, how the log file rolls over,
 * and what the registry records read back.
 */
using System;
using System.Diagnostics;
using System.IO;
using ABB.Robotics.Paint.Logging;
using Xunit;

namespace IPSOPC.Tests
{
    // The server's parts in this process, set up as Program.Main sets them up, in a folder of its own.
    public class InProcessTests
    {
        static readonly Stopwatch sinceStart = new Stopwatch();
        static readonly int opcPort = Start();

        static int Start()
        {
            int port = Server.FreePort();
            // Set before Initialize, because the OPCServer reads OPC_PORT when it is constructed.
            Environment.SetEnvironmentVariable("OPC_PORT", port.ToString());
            IPSReady.SetTimerInfo("100", "2");
            // Started just before Initialize, so the ready test measures from the timer's start.
            sinceStart.Start();
            IPSOPCServer.Initialize(AppDomain.CurrentDomain.BaseDirectory, new Version(1, 0), "IPSOPC", "Tests");
            // The pattern matches both the live file and rolled ones, so the rollover test counts
            // only the files it writes itself.
            foreach (string old in Directory.GetFiles(IPSOPCServer.strIPSAppDataPath, "IPS OPC Server*.log"))
                File.Delete(old);
            return port;
        }

        [Fact]
        public void ReadyAfterTheTimerCountAndAtOnceForLaterClients()
        {
            using (Peer first = new Peer(opcPort))
            {
                Assert.Equal("ready", first.Receive()[0]);
                // With the timer settings above, ready must not arrive before 300 ms.
                Assert.True(sinceStart.ElapsedMilliseconds >= 300, "ready before the count");
                using (Peer later = new Peer(opcPort))
                    Assert.Equal("ready", later.Receive()[0]);
            }
        }

        [Fact]
        public void LogFileRollsOverPastThreeMillionBytes()
        {
            string message = new string('x', 1000000);
            // Four one-million-character messages pass 3,000,000 bytes once, so exactly one rolled
            // file is expected.
            for (int i = 0; i < 4; i++)
                LogFile.ShowMsg(null, DateTime.Now, Log.Severity.Debug, "Test", message);
            Assert.Single(Directory.GetFiles(IPSOPCServer.strIPSAppDataPath, "IPS OPC Server-*.log"));
            string live = Path.Combine(IPSOPCServer.strIPSAppDataPath, "IPS OPC Server.log");
            using (StreamReader reader = new StreamReader(new FileStream(live, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.EndsWith(": Log file was truncated as the file size was > 3 MB", reader.ReadLine());
        }

        [Fact]
        public void RegistryRecordsReadBackAndStartBlanksThem()
        {
            // Removes the key, without throwing if it is absent, so the reads below start with no
            // values and get empty strings back.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree("Software\\ABB Industrial IT\\Robotics IT\\IPS OPC Server", false);
            Assert.Equal("", RegistryLog.GetOPCEnd());
            Assert.Equal("", RegistryLog.GetLastFreezedSignal());
            RegistryLog.SetLastFreezedSignal("Signal7");
            RegistryLog.SetRegSignal("Signal8", "On");
            RegistryLog.StartOPC("start");
            Assert.Equal("start", RegistryLog.GetOPCStart());
            // StartOPC is expected to blank the last frozen signal to a single space.
            Assert.Equal(" ", RegistryLog.GetLastFreezedSignal());
            RegistryLog.EndOPC("end");
            RegistryLog.SetLastFreezedSignal("Signal9");
            RegistryLog.SetRegRead();
            Assert.Equal("end", RegistryLog.GetOPCEnd());
            Assert.Equal("Signal9", RegistryLog.GetLastFreezedSignal());
            Assert.Equal("0", RegistryLog.GetRegRead());
        }
    }
}
