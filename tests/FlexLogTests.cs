/*
 * Checks FlexLog's level filter by sending its output to a loopback TCP listener and reading back
 * what arrives. The assembly attribute turns off parallel test runs for the whole assembly, so
 * tests sharing the registry, fixed ports and receiver processes never overlap.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using VELLENOCommon;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class FlexLogTests
    {
        [Fact]
        public void LevelFilterPassesOnlyMoreImportantLines()
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                FlexLog.EnableSocket("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    FlexLog.SetLogLevel("Level3");
                    FlexLog.WriteLine("[fatal]", FlexLog.LogLevel.FATAL, "test");
                    FlexLog.WriteLine("[error]", FlexLog.LogLevel.Error, "test");
                    FlexLog.WriteLine("[info]", FlexLog.LogLevel.INFO, "test");
                    FlexLog.WriteLine("[debug]", FlexLog.LogLevel.DEBUG, "test");
                    FlexLog.WriteLine("[trace]", FlexLog.LogLevel.TRACE, "test");
                    // The read loop below stops only when Read returns 0, i.e. once the logger
                    // side has closed the connection.
                    FlexLog.DisableSocket();
                    var text = new StringBuilder();
                    var buf = new byte[256];
                    int n;
                    while ((n = peer.GetStream().Read(buf, 0, buf.Length)) > 0) text.Append(Encoding.ASCII.GetString(buf, 0, n));
                    // Level3 passes FATAL, Error and INFO but drops DEBUG and TRACE; the lines
                    // arrive back to back with no separator.
                    Assert.Equal("[fatal][error][info]", text.ToString());
                    Assert.Equal("Level3", FlexLog.LoggingLevel);
                    // The chosen level is also written to HKLM as LogLevel.
                    Assert.Equal("Level3", Registry.LocalMachine.OpenSubKey(@"software\lanvito\inserter\logging").GetValue("LogLevel"));
                }
            }
            finally
            {
                // Resetting to "Always" keeps the level from filtering later tests.
                FlexLog.SetLogLevel("Always");
                listener.Stop();
            }
        }
    }
}
