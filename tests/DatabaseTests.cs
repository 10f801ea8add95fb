/*
 * Tests the database layer through DatabaseArbitrator, which picks a backend from values written
 * under HKLM before each GetDatabaseConnection call. Small helpers make unique temp folders, write
 * registry name/value pairs, draw PNG images in memory and poll for files. UseDbFree combines them
 * to point the no-database backend at a fresh root with interim, out and images folders. The first
 * test runs a batch from device lookup through notes and images to BatchComplete, across a second
 * connection, and checks the XML it writes. The second test checks which backend type comes back
 * for a given DatabaseType value.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using System.Linq;
using Microsoft.Win32;
using VELLENODataBase;
using Xunit;

namespace Tests
{
    public class DatabaseTests
    {
        const string DatabaseKey = @"SOFTWARE\LanviTo\VELLENO\Inserter\Database";

        internal static string NewFolder()
        {
            // The GUID in "N" format is 32 hex digits with no dashes, so each call gets its own
            // folder under the temp path.
            string dir = Path.Combine(Path.GetTempPath(), "suite-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static void SetValues(string key, params string[] nameValues)
        {
            // CreateSubKey opens the key if it exists and creates it otherwise, so repeated calls
            // overwrite earlier values; writing under LocalMachine needs rights to that hive.
            RegistryKey k = Registry.LocalMachine.CreateSubKey(key);
            // Arguments are read in pairs, name at the even index and value at the odd one, so
            // they must come in name, value order.
            for (int i = 0; i < nameValues.Length; i += 2) k.SetValue(nameValues[i], nameValues[i + 1]);
        }

        internal static MemoryStream PngImage(Color color)
        {
            var ms = new MemoryStream();
            // A 40 by 20 pixel bitmap filled with one colour keeps each image small and distinct
            // by colour.
            using (var bmp = new Bitmap(40, 20))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(color);
                bmp.Save(ms, ImageFormat.Png);
            }
            // Save leaves the stream at its end; rewinding lets readers start at the PNG header.
            ms.Position = 0;
            return ms;
        }

        internal static string WaitForFile(string path)
        {
            // Polls at most 100 times at 100 ms, about ten seconds; if the file never appears,
            // ReadAllText throws FileNotFoundException.
            for (int i = 0; i < 100 && !File.Exists(path); i++) Thread.Sleep(100);
            // The extra 200 ms after the file appears gives its writer time to finish before the
            // whole text is read.
            Thread.Sleep(200);
            return File.ReadAllText(path);
        }

        /// <summary>Points the no-database backend and its output at fresh folders; returns the root.</summary>
        internal static string UseDbFree(string outFileType)
        {
            string root = NewFolder();
            SetValues(DatabaseKey, "DatabaseType", "IMSDBFREE", "DatabaseConnection", "", "OUTFileType", outFileType,
                "DBFreeInterimPath", Path.Combine(root, "interim"), "DBFreeOutputRoot", Path.Combine(root, "out"));
            SetValues(@"SOFTWARE\LanviTo\VELLENO\Inserter\StoragePath", "DocumentStoragePath", Path.Combine(root, "images"));
            // Only the out folder is created here; interim and images are just named in the
            // registry.
            Directory.CreateDirectory(Path.Combine(root, "out"));
            return root;
        }

        [Fact]
        public void DbFreeBatchEndsInOutputFileWithImages()
        {
            string root = UseDbFree("IMSXMLOUT");
            // DeleteValue with false does not throw when the value is absent, so the test always
            // starts without a reference path and can see a default written back.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LanviTo\VELLENO\Inserter\StoragePath").DeleteValue("DocumentReferencePath", false);
            VELLENODatabase db = DatabaseArbitrator.GetDatabaseConnection();
            // The registry holds "IMSDBFREE" while the backend class is named "IMSDBFree".
            Assert.Equal("IMSDBFree", db.GetType().Name);
            // the reference path's default is stored for the next start
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Inserter\StoragePath").GetValue("DocumentReferencePath"));

            Assert.True(db.FindDevice("DEV1"));
            long batch = db.SetBatchInfo("DEV1", 0, "7", "12/01/2026 10:00:00", "", "1", new[] { "A", "B" });
            long sub = db.SetSubBatchInfo("DEV1", batch, 0, "1", "12/01/2026 10:00:01", "", "2", new string[0]);
            for (int seq = 1; seq <= 2; seq++)
            {
                long front = db.WriteCompleteImageRecord(20, 40, PngImage(Color.White), "Note", "DEV1", "7", "1", "F" + seq);
                long back = db.WriteCompleteImageRecord(20, 40, PngImage(Color.Gray), "Note", "DEV1", "7", "1", "B" + seq);
                Assert.True(front > 0 && back > 0);
                db.InsertNote("USD", -1, front, back, sub, "SN" + seq, "20", seq, 0);
            }
            // the same sequence number in a second sub-batch is a note of its own
            long sub2 = db.SetSubBatchInfo("DEV1", batch, 0, "2", "12/01/2026 10:00:05", "", "1", new string[0]);
            // This note passes -1 for both image ids, which is why the output later holds four
            // image paths for three notes.
            db.InsertNote("USD", 77, -1, -1, sub2, "SN9", "50", 1, 0);
            // Marks sequence 2 of the first sub-batch valid; this shows up as valid "1" for SN2 in
            // the output.
            Assert.True(db.SetNoteValid(sub, 2, "SN2"));
            Assert.Equal(batch, db.FindBatch("DEV1", "7", "12/01/2026 10:00:00"));
            Assert.Equal(sub, db.FindSubBatch("DEV1", "1", batch));
            // Interim files are kept per device and named after the batch id.
            string interim = Path.Combine(root, "interim", "DEV1", batch + ".xml");
            Assert.True(File.Exists(interim));

            // after a restart the batch is found again in its interim file and its ending is kept
            VELLENODatabase again = DatabaseArbitrator.GetDatabaseConnection();
            Assert.True(again.FindDevice("DEV1"));
            Assert.Equal(batch, again.FindBatch("DEV1", "7", "12/01/2026 10:00:00"));
            // Passing the existing batch id along with an end time returns that same id rather
            // than a new one.
            Assert.Equal(batch, again.SetBatchInfo("DEV1", batch, "7", "12/01/2026 10:00:00", "12/01/2026 10:09:00", "3", new string[0]));
            Assert.NotEqual(0, again.SetSubBatchInfo("DEV1", batch, 0, "3", "12/01/2026 10:08:00", "", "0", new string[0]));
            // The interim file must now hold both the new sub-batch's start time and the batch's
            // end time.
            Assert.Contains("12/01/2026 10:08:00", File.ReadAllText(interim));
            Assert.Contains("12/01/2026 10:09:00", File.ReadAllText(interim));

            // BatchComplete is called on the first connection; the output file is awaited by
            // polling.
            db.BatchComplete();
            XDocument output = XDocument.Parse(WaitForFile(Path.Combine(root, "out", batch + ".xml")));
            var notes = output.Root.Elements("Notes").ToList();
            Assert.Equal(new[] { "SN1", "SN2", "SN9" }, notes.Select(n => (string)n.Element("SerialNumber")));
            Assert.Equal(new[] { "0", "1", "0" }, notes.Select(n => (string)n.Element("valid")));
            // The image path is read from the last child element of each Images element.
            var images = output.Root.Elements("Images").Select(i => (string)i.Elements().Last()).ToList();
            Assert.Equal(4, images.Count);
            // Backslashes are turned into '/' so the existence check also works where '/' is the
            // separator.
            Assert.All(images, p => Assert.True(File.Exists(p.Replace('\\', '/')), p));
            Assert.StartsWith(Path.Combine(root, "images"), images[0].Replace('\\', '/'));
            // Completing the batch removes its interim file.
            Assert.False(File.Exists(interim));
        }

        [Fact]
        public void ArbitratorChoosesBackendByDatabaseType()
        {
            UseDbFree("IMSXMLOUT");
            // Only DatabaseType is overwritten; the other values from UseDbFree stay in place.
            SetValues(DatabaseKey, "DatabaseType", "IMSWEBDB");
            Assert.Equal("VELLENOWebDB", DatabaseArbitrator.GetDatabaseConnection().GetType().Name);
            // An unknown name falls back to SQL Server, which is not there, so no backend comes back.
            SetValues(DatabaseKey, "DatabaseType", "NoSuchBackend", "DatabaseConnection", "Server=127.0.0.1,1;Connect Timeout=1");
            Assert.Null(DatabaseArbitrator.GetDatabaseConnection());
        }
    }
}
