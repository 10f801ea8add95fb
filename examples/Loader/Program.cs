// Example: the caller's part of the loader. Loads what the receiver stored for its devices (or a DBM
// batch folder) into the database that the registry chooses, through the device adapters.
//
// Usage: Loader <storage folder of the receiver>   - every device folder in it
//        Loader --dbm <DBM device folder>           - the device XML there, then each batch folder's XML
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using VELLENODeviceAdapter;

namespace Loader
{
    static class Program
    {
        static readonly string[] DocumentFiles = { "valid", "OCRCorrection", "DENOMCorrection", "SDNotification" };

        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--dbm")
            {
                return Exit(LoadDbm(args[1]));
            }
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Loader <receiver storage folder> | Loader --dbm <DBM device folder>");
                return 2;
            }
            bool ok = true;
            foreach (string deviceDir in Directory.GetDirectories(args[0]))
            {
                ok &= LoadDevice(deviceDir);
            }
            return Exit(ok);
        }

        /// <summary>
        /// The no-database backend writes each finished batch on a writer thread of its own that runs
        /// as long as the process: the loader gives it a moment, then ends the process.
        /// </summary>
        static int Exit(bool ok)
        {
            Thread.Sleep(1000);
            Environment.Exit(ok ? 0 : 1);
            return 1;
        }

        /// <summary>
        /// A device folder: its XML, then each batch folder with its sub-batch folders, oldest first.
        /// </summary>
        static bool LoadDevice(string deviceDir)
        {
            string deviceXml = Path.Combine(deviceDir, Path.GetFileName(deviceDir) + ".xml");
            DeviceDataAdapter adapter = SignOn(deviceXml);
            if (adapter == null)
            {
                return false;
            }
            foreach (string batchDir in Ordered(Directory.GetDirectories(deviceDir)))
            {
                string batchXml = Directory.GetFiles(batchDir, "*.xml").Single();
                bool batchEnded = Report(batchXml, adapter.LoadFile(batchXml));
                foreach (string subDir in Ordered(Directory.GetDirectories(batchDir)))
                {
                    string[] xml = Directory.GetFiles(subDir, "*.xml");
                    string subXml = xml.Single(f => !DocumentFiles.Any(Path.GetFileName(f).StartsWith));
                    bool subEnded = Report(subXml, adapter.LoadFile(subXml));
                    // the documents first, then the validations and corrections that name them
                    foreach (string file in Ordered(Directory.GetFiles(subDir, "*.dat")).Concat(Ordered(xml.Where(f => f != subXml))))
                    {
                        Report(file, adapter.LoadFile(file));
                    }
                    if (!subEnded)
                    {
                        Report(subXml, adapter.FinalizeFile(subXml));
                    }
                    adapter.FlushSubBatchInfo();
                }
                if (!batchEnded)
                {
                    Report(batchXml, adapter.FinalizeFile(batchXml));
                }
                adapter.FlushBatchInfo();
            }
            return true;
        }

        /// <summary>
        /// A DBM device folder: the device XML that the DBM adapter claims, then the XML of each batch folder.
        /// </summary>
        static bool LoadDbm(string deviceDir)
        {
            string deviceXml = Directory.GetFiles(deviceDir, "*.xml").Single();
            DeviceDataAdapter adapter = SignOn(deviceXml);
            if (adapter == null)
            {
                return false;
            }
            foreach (string batchDir in Directory.GetDirectories(deviceDir))
            {
                string batchXml = Directory.GetFiles(batchDir, "*.xml").Single();
                // the DBM adapter writes the whole batch from its XML and keeps no batch to flush
                Report(batchXml, adapter.LoadFile(batchXml));
            }
            return true;
        }

        /// <summary>
        /// The adapter that claims the device XML, connected to the database and holding the device.
        /// </summary>
        static DeviceDataAdapter SignOn(string deviceXml)
        {
            DeviceDataAdapter adapter = new DeviceArbitrator().GetDeviceClass(deviceXml);
            if (adapter == null)
            {
                Console.Error.WriteLine("no adapter claims " + deviceXml);
                return null;
            }
            adapter.OpenDatabaseConnection();
            Report(deviceXml, adapter.LoadFile(deviceXml));
            return adapter;
        }

        /// <summary>
        /// Files and folders the receiver names by the time they were made, oldest first.
        /// </summary>
        static string[] Ordered(System.Collections.Generic.IEnumerable<string> paths)
        {
            return paths.OrderBy(p => Regex.Match(Path.GetFileName(p), "[0-9]+").Value.PadLeft(20, '0')).ToArray();
        }

        static bool Report(string file, bool result)
        {
            Console.WriteLine((result ? "done     " : "not done ") + file);
            return result;
        }
    }
}
