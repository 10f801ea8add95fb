using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using VELLENOCommon;

namespace DataReceiver
{
    /// <summary>
    /// Asks whether a device with this id is already registered.
    /// </summary>
    public delegate bool DeviceExists(string deviceID);

    /// <summary>
    /// Raised after each write of the data writer.
    /// </summary>
    public delegate void DoneMessage();

    /// <summary>
    /// Writes one device's batch data to disk on a background thread, in the order it was asked
    /// for: files (their folders created as needed; raw image packets, which have no extension,
    /// as .dat files for the loader) and deletions of batch folders.
    /// </summary>
    class DeviceDataWriter
    {
        private readonly string deviceID;
        private readonly BlockingCollection<Tuple<string, byte[]>> queue = new BlockingCollection<Tuple<string, byte[]>>();

        public event DoneMessage WriterDone;

        public DeviceDataWriter(string deviceID)
        {
            this.deviceID = deviceID;
            Thread writerThread = new Thread(WriterThread);
            writerThread.Name = "WRT" + deviceID;
            writerThread.IsBackground = true;
            writerThread.Start();
        }

        public int FilesBacklogged
        {
            get { return queue.Count; }
        }

        public void WriteBatchData(string path, byte[] data)
        {
            queue.Add(Tuple.Create(path, data));
        }

        /// <summary>
        /// A queued item without data deletes the folder.
        /// </summary>
        public void DeleteBatchData(string batchDir)
        {
            queue.Add(Tuple.Create(batchDir, (byte[])null));
        }

        public void StopWriterThread()
        {
            queue.CompleteAdding();
        }

        private void WriterThread()
        {
            foreach (Tuple<string, byte[]> item in queue.GetConsumingEnumerable())
            {
                try
                {
                    // The adapters join paths with backslashes.
                    string path = item.Item1.Replace('\\', Path.DirectorySeparatorChar);
                    if (item.Item2 == null)
                    {
                        if (Directory.Exists(path))
                        {
                            Directory.Delete(path, true);
                        }
                        continue;
                    }
                    if (!Path.HasExtension(path))
                    {
                        path += ".dat";
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, item.Item2);
                    if (WriterDone != null)
                    {
                        WriterDone();
                    }
                }
                catch (Exception ex)
                {
                    FlexLog.WriteLine("Writing " + item.Item1 + " failed : " + ex.Message, FlexLog.LogLevel.Error, deviceID);
                }
            }
        }
    }
}
