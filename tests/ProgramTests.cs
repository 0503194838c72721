/*
 * Starts IPSOPC.exe as its own process for each test and drives it as a controller on the network
 * port and as an OPC client. Each test checks the process's log file, registry values or fired
 * events. Each Server waits for the start line in the log before the test goes on, and Fields
 * drops the timestamp so that events compare exactly.
 */
using Xunit;

namespace IPSOPC.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartRecordsTheStartAndLogsTheVersion()
        {
            using (Server server = new Server())
            {
                Assert.Contains(" : Information: OPC Start Ver 1.0 : - 1.0.0", server.Log());
                // The registry value may lag the start log line, so it is polled rather than read
                // once.
                Server.WaitFor(() => server.Registry().Contains("\"OPC_Start\""));
                Assert.False(server.Process.HasExited);
            }
        }

        [Fact]
        public void ControllerLogMessageReachesTheLogFile()
        {
            using (Server server = new Server())
            using (Peer controller = server.Controller())
            {
                // The fields are node path, severity, source and message, and the log file line
                // joins them as path : Severity: source: - message.
                controller.Send("log|Station1/Robot1|Warning|Paint|Flow low");
                Server.WaitFor(() => server.Log().Contains("Station1/Robot1 : Warning: Paint: - Flow low"));
            }
        }

        [Fact]
        public void ElogMessageReachesOpcClientsAsTitledEvent()
        {
            using (Server server = new Server())
            using (Peer client = server.OpcClient())
            using (Peer controller = server.Controller())
            {
                controller.Send("elog|Station1/Robot2|Error|Elog [12] [Msg: 4140] [2] text");
                // The test expects category 600 for Error, and an event text made of the message
                // number and the second bracketed number followed by the title.
                Assert.Equal(new[] { "event", "600", "Station1/Robot2", "4140 2 Paint process signal out of range" }, Fields(client.Receive()));
            }
        }

        [Fact]
        public void ElogErrorPaths()
        {
            using (Server server = new Server())
            using (Peer client = server.OpcClient())
            using (Peer controller = server.Controller())
            {
                controller.Send("elog|Station1/Robot2|Warning|garbled text");
                // Text not in the Elog form is expected to come out with :elog added to the source
                // and an Unknown Message prefix.
                Assert.Equal(new[] { "event", "800", "Station1/Robot2:elog", "Unknown Message: garbled text" }, Fields(client.Receive()));

                controller.Send("elog|Station1/Robot2|Emergency|Elog [12] [Msg: 9999] [2] text");
                // An unknown message number still fires an event with an empty title and sends the
                // controller a log line naming KeyNotFoundException.
                Assert.Equal(new[] { "event", "0", "Station1/Robot2", "9999 2 " }, Fields(client.Receive()));
                string[] exception = controller.Receive();
                Assert.Equal(new[] { "log", "Error", "KeyNotFoundException" }, new[] { exception[0], exception[1], exception[2] });
                Assert.Contains("9999", exception[3]);
            }
        }

        [Fact]
        public void ElogTitleFollowsTheLanguage()
        {
            // LANG de_DE is expected to give German titles.
            using (Server server = new Server("de_DE.UTF-8"))
            using (Peer client = server.OpcClient())
            using (Peer controller = server.Controller())
            {
                controller.Send("elog|Station1/Robot2|Error|Elog [12] [Msg: 4140] [2] text");
                Assert.Equal("4140 2 Signal des Lackierprozesses außerhalb des Bereichs", client.Receive()[4]);
            }
        }

        [Fact]
        public void LastOpcClientGoneStopsTheServer()
        {
            using (Server server = new Server())
            using (Peer controller = server.Controller())
            {
                // Connecting and dropping the only OPC client leaves none, which should make the
                // server exit within 20 seconds and record the end.
                server.OpcClient().Dispose();
                Assert.True(server.Process.WaitForExit(20000));
                Assert.Equal(new[] { "log", "Information", "OPC End ", "1.0.0" }, controller.Receive());
                Assert.Contains(" : Information: OPC End : - 1.0.0", server.Log());
                Assert.Contains("\"OPC_End\"", server.Registry());
            }
        }

        // An event's fields without its timestamp.
        static string[] Fields(string[] received)
        {
            // Index 1 is the timestamp, which is skipped.
            return new[] { received[0], received[2], received[3], received[4] };
        }
    }
}
