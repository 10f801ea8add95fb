/*
 * Runs the loader against the IMSWEBDB backend, served by WebDbService under mono on a free local
 * port, and reads back the XML store the service writes into its folder. A second test points the
 * database arbitrator at the same settings through the registry. It then checks how the proxy
 * reports failure, first with nothing listening and then with a service whose store folder has
 * been removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using VELLENODataBase;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The web database backend (IMSWEBDB) through its SOAP proxy, against the service stand-in.
    /// </summary>
    public class WebDatabaseTests
    {
        /// <summary>
        /// Each entry holds a registry subkey, a value name and a value, separated by '|'; only the
        /// URL depends on the port.
        /// </summary>
        static string[] WebDb(int port)
        {
            return new[] { @"Inserter\Database|DatabaseType|IMSWEBDB", @"Inserter\Database|URL|http://127.0.0.1:" + port + "/VELLENODataService.asmx",
                @"Inserter\Database|username|loader", @"Inserter\Database|password|secret", @"Inserter\Database|domainname|LOCAL" };
        }

        [Fact]
        public void LoadedBatchIsKeptByTheService()
        {
            int port = MessagingTests.FreePort();
            string folder = DatabaseTests.NewFolder(), root;
            // The service takes its port and store folder as arguments, and it is killed in the
            // finally block.
            var service = ReceiverProcess.Start("mono", "WebDbService.exe " + port + " " + folder, DatabaseTests.NewFolder(), null);
            try
            {
                System.Threading.Thread.Sleep(1500);
                string storage = LoaderTests.StoreBatch();
                Assert.Equal(0, LoaderTests.RunLoader(storage, out root, WebDb(port)));
                // A second run over the same batch must still leave one Batch record and one
                // SubBatch record in the store.
                Assert.Equal(0, LoaderTests.RunLoader(storage, out root, WebDb(port)));
                XElement store = XDocument.Load(Path.Combine(folder, "store.xml")).Root;
                Assert.Equal("7", (string)store.Elements("Batch").Single().Element("BatchNumber"));
                Assert.Equal("3", (string)store.Elements("SubBatch").Single().Element("DocumentCount"));
                var notes = store.Elements("Notes").Take(2).ToList();
                // Of the first two notes, SN1 is stored as valid (1) and SN2X as invalid (0).
                Assert.Equal(new[] { "SN1", "SN2X" }, notes.Select(n => (string)n.Element("SerialNumber")));
                Assert.Equal(new[] { "1", "0" }, notes.Select(n => (string)n.Element("Valid")));
                Assert.Equal("1", (string)store.Element("Checks").Element("Valid"));
                Assert.All(store.Elements("Images"), i => Assert.True(File.Exists((string)i.Element("ImageFilePath"))));
                Assert.Equal(12, store.Elements("Images").Count());
            }
            finally { service.Kill(); }
        }

        [Fact]
        public void ProxyFailsPlainlyWithoutTheService()
        {
            int port = MessagingTests.FreePort();
            foreach (string setting in WebDb(port))
            {
                string[] p = setting.Split('|');
                DatabaseTests.SetValues(@"SOFTWARE\LanviTo\VELLENO\" + p[0], p[1], p[2]);
            }
            DatabaseTests.SetValues(@"SOFTWARE\LanviTo\VELLENO\Inserter\Database", "DatabaseConnection", "");
            VELLENODatabase db = DatabaseArbitrator.GetDatabaseConnection();
            // With nothing listening, a batch lookup throws a WebException, while configuration
            // reads return null and writes return false.
            Assert.Throws<WebException>(() => db.FindBatch("DEV01", "7", "12/01/2026 10:00:00"));
            Assert.Null(db.GetConfigurationValue("Key"));
            Assert.False(db.SetConfigurationValue("Key", "value"));

            // a service that answers with a fault (it cannot keep its store) is no success either
            string folder = DatabaseTests.NewFolder();
            var service = ReceiverProcess.Start("mono", "WebDbService.exe " + port + " " + folder, DatabaseTests.NewFolder(), null);
            try
            {
                System.Threading.Thread.Sleep(1500);
                // Removing the store folder after start-up makes the service answer with a fault,
                // which the write reports as false.
                Directory.Delete(folder, true);
                Assert.False(db.SetConfigurationValue("Key", "value"));
            }
            finally { service.Kill(); }
        }
    }
}
