/*
 * Runs the loader executable end to end against the no-database backend and inspects what it
 * writes. RunLoader seeds a private registry through ReceiverProcess.Seed and starts the loader
 * under Mono. StoreBatch plays a scripted batch through the device adapter, so its data-writer
 * event leaves real stored files; DbmFolder instead lays out a device folder of XML and TIFFs. The
 * tests then read the loader's XML and image output, checking batch numbers, serial and MICR
 * numbers, validity flags, file counts and where rejected input is moved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using VELLENODeviceAdapter;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The loader example as its user runs it: stored device files into the no-database backend.
    /// </summary>
    public class LoaderTests
    {
        /// <summary>Runs the loader with a registry that chooses IMSDBFREE; returns its exit code and the root folder.</summary>
        internal static int RunLoader(string arguments, out string root, params string[] database)
        {
            // The root holds the interim, out and images folders named in the settings below; only
            // out is created here, and the DBM test later reads interim and images folders under
            // it.
            root = DatabaseTests.NewFolder();
            string registry = DatabaseTests.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "out"));
            // Caller settings are appended after the defaults and Seed sets values in order, so a
            // caller value with the same subkey and name is set last and replaces the default.
            ReceiverProcess.Seed(registry, new[] {
                @"Inserter\Database|DatabaseType|IMSDBFREE", @"Inserter\Database|DatabaseConnection|",
                @"Inserter\Database|OUTFileType|IMSXMLOUT",
                @"Inserter\Database|DBFreeInterimPath|" + Path.Combine(root, "interim"),
                @"Inserter\Database|DBFreeOutputRoot|" + Path.Combine(root, "out"),
                @"Inserter\StoragePath|DocumentStoragePath|" + Path.Combine(root, "images") }.Concat(database));
            // A null sink discards the loader's standard output.
            var loader = ReceiverProcess.Start("mono", "Loader.exe " + arguments, registry, null);
            loader.WaitForExit(60000);
            return loader.ExitCode;
        }

        /// <summary>What the receiver stores for a batch: the adapter's files written as its data writer does.</summary>
        internal static string StoreBatch()
        {
            // The new folder is registered as StoragePath0 before the adapter is built, and it is
            // returned as the loader's argument.
            string storage = DatabaseTests.NewFolder();
            DatabaseTests.SetValues(@"SOFTWARE\LanviTo\VELLENO\Receiver\StoragePaths", "StoragePath0", storage);
            string init = "CONTROL,DEVINIT,DEV08,LCS,127.0.0.1,127.0.0.1,127.0.0.1;";
            DeviceDataAdapter adapter = new DeviceArbitrator().GetDeviceClass(Encoding.ASCII.GetBytes(init));
            // Backslashes become slashes so the adapter's paths work on a Unix file system,
            // missing directories are created, and a path with no extension is saved with ".dat"
            // added.
            adapter.WriteDataToDisk += (path, data) =>
            {
                path = path.Replace('\\', '/');
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(Path.HasExtension(path) ? path : path + ".dat", data);
            };
            // The other events get handlers that do nothing, and each batch start is answered with
            // OK.
            adapter.DeleteDataFromDisk += path => { };
            adapter.ApplicationMessageEvent += msg => { };
            adapter.BatchStartEvent += () => BatchRejection.OK;
            // The white front and grey back PNGs are reused for every document, so three documents
            // give the six image files the first test counts.
            byte[] front = DatabaseTests.PngImage(Color.White).ToArray(), back = DatabaseTests.PngImage(Color.Gray).ToArray();
            var frames = new List<byte[]>();
            foreach (string m in new[] { init, "CONTROL,STARTBATCH,,12/01/2026 10:00:00,7,Teller;", "CONTROL,STARTSUB,,12/01/2026 10:00:01,7,1;" })
                frames.Add(Encoding.ASCII.GetBytes(m));
            // Documents 1 and 2 are notes with serials SN1 and SN2 and amount 20; document 3 is a
            // check with MICR C1:021:99< and amount 0.
            for (uint seq = 1; seq <= 3; seq++)
                for (int side = 0; side < 2; side++)
                    frames.Add(AdapterTests.Packet(seq, side, seq == 3 ? 1 : 0, "USD", seq == 3 ? "0" : "20", seq == 3 ? "C1:021:99<" : "SN" + seq, seq == 3 ? "Check" : "Note", side == 0 ? front : back));
            // VALDOC lists documents 1 and 3, and the correction turns document 2's serial into
            // SN2X; the first test accordingly expects SN1 valid, SN2X not valid and the check
            // valid.
            foreach (string m in new[] { "CONTROL,VALDOC,,1,3;", "CONTROL,OCRCorrection,SerialNumber,2,SN2X;", "CONTROL,ENDSUB,,12/01/2026 10:01:00,7,1,3;", "CONTROL,ENDBATCH,,12/01/2026 10:02:00,7,1;" })
                frames.Add(Encoding.ASCII.GetBytes(m));
            foreach (byte[] frame in frames)
            {
                adapter.ProcessMessage(frame);
                System.Threading.Thread.Sleep(2);
            }
            return storage;
        }

        /// <summary>
        /// Single fails the test unless exactly one XML file lands in the out folder.
        /// </summary>
        [Fact]
        public void StoredBatchLoadsIntoTheOutputFile()
        {
            string storage = StoreBatch(), root;
            Assert.Equal(0, RunLoader(storage, out root));
            XElement batch = XDocument.Load(Directory.GetFiles(Path.Combine(root, "out"), "*.xml").Single()).Root;
            Assert.Contains(batch.Elements("Batch"), e => (string)e.Element("Parameter") == "BatchNumber" && (string)e.Element("Value") == "7");
            Assert.Equal("3", (string)batch.Element("Subbatch").Element("SubBatchDocumentCount"));
            var notes = batch.Elements("Notes").ToList();
            Assert.Equal(new[] { "SN1", "SN2X" }, notes.Select(n => (string)n.Element("SerialNumber")));
            Assert.Equal(new[] { "1", "0" }, notes.Select(n => (string)n.Element("valid")));
            XElement check = batch.Element("Checks");
            Assert.Equal(new[] { "C1:021:99<", "1" }, new[] { (string)check.Element("MicrNumber"), (string)check.Element("valid") });
            var images = batch.Elements("Images").Select(i => ((string)i.Element("ImageFilePath")).Replace('\\', '/')).ToList();
            Assert.Equal(6, images.Count);
            Assert.All(images, p => Assert.True(File.Exists(p), p));
        }

        /// <summary>
        /// Builds a device folder DBM01 with device.xml and batch1, whose batch.xml lists one
        /// deposit slip and two checks, each with a 60x30 front and back TIFF; only the slip's
        /// amount varies, so callers can make a batch that parses or one that does not.
        /// </summary>
        static string DbmFolder(string slipAmount)
        {
            string device = Path.Combine(DatabaseTests.NewFolder(), "DBM01"), batch = Path.Combine(device, "batch1");
            Directory.CreateDirectory(batch);
            File.WriteAllText(Path.Combine(device, "device.xml"),
                "<root><Device><DeviceID>DBM01</DeviceID><DeviceType>DBM</DeviceType><SignOnDate>12/01/2026 10:00:00</SignOnDate></Device></root>");
            var xml = new StringBuilder("<root><Batch><BatchID>B100</BatchID><TimeStamp>12/01/2026 10:00:00</TimeStamp></Batch>");
            string[] items = { "DepositSlip|1|" + slipAmount + "|SLIP1|slip", "Check|2|100.00|C2:021000021:111|c2", "Check|3|50.00|C3:021000021:222|c3" };
            foreach (string item in items)
            {
                string[] f = item.Split('|');
                // Item fields are element name, sequence number, amount, MICR and image base name,
                // so "slip" gives slip_f.tif and slip_b.tif.
                xml.Append("<" + f[0] + "><SequenceNumber>" + f[1] + "</SequenceNumber><Amount>" + f[2] + "</Amount><Confidence>90</Confidence><Modified>False</Modified><Micr>"
                    + f[3] + "</Micr><FrontImageFile>" + f[4] + "_f.tif</FrontImageFile><BackImageFile>" + f[4] + "_b.tif</BackImageFile></" + f[0] + ">");
                foreach (string side in new[] { "_f", "_b" })
                    using (var bmp = new Bitmap(60, 30)) bmp.Save(Path.Combine(batch, f[4] + side + ".tif"), ImageFormat.Tiff);
            }
            File.WriteAllText(Path.Combine(batch, "batch.xml"), xml + "</root>");
            return device;
        }

        [Fact]
        public void DbmBatchFolderLoadsItsSlipAndCheques()
        {
            // the slip's amount in the currency format of the cheques
            string device = DbmFolder(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol + "1,150.00"), root;
            // For this device folder the XML is read from interim/DBM01 rather than out, and the
            // slip appears as a Checks entry carrying MICR SLIP1.
            Assert.Equal(0, RunLoader("--dbm " + device, out root));
            XElement batch = XDocument.Load(Directory.GetFiles(Path.Combine(root, "interim", "DBM01"), "*.xml").Single()).Root;
            var checks = batch.Elements("Checks").ToList();
            Assert.Equal(new[] { "SLIP1", "C2:021000021:111", "C3:021000021:222" }, checks.Select(c => (string)c.Element("MicrNumber")));
            Assert.All(checks, c => Assert.Equal("1", (string)c.Element("valid")));
            // Two images for each of three items make six JPEGs under images/DBM01/B100/1, and the
            // source TIFFs must be gone from batch1.
            Assert.Equal(6, Directory.GetFiles(Path.Combine(root, "images", "DBM01", "B100", "1"), "*.jpg").Length);
            Assert.Empty(Directory.GetFiles(Path.Combine(device, "batch1"), "*.tif"));
        }

        [Fact]
        public void UnclaimedFileAndBadBatchAreSetAside()
        {
            string text = Path.Combine(DatabaseTests.NewFolder(), "notes.txt");
            File.WriteAllText(text, "not a device file");
            // A plain text file is not claimed by any device class, so GetDeviceClass returns
            // null.
            Assert.Null(new DeviceArbitrator().GetDeviceClass(text));

            string device = DbmFolder("not a number"), root;
            // The loader still exits 0 when a batch amount cannot be parsed.
            Assert.Equal(0, RunLoader("--dbm " + device, out root));
            Assert.False(Directory.Exists(Path.Combine(device, "batch1")));
            // Folder is the test assembly's directory, so the set-aside copy is expected under
            // BadDBMFiles/DBM01/batch1 in its parent directory.
            string setAside = Path.Combine(Path.GetDirectoryName(ReceiverProcess.Folder), "BadDBMFiles", "DBM01", "batch1");
            Assert.True(File.Exists(Path.Combine(setAside, "batch.xml")));
        }
    }
}
