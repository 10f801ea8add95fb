namespace VELLENODeviceAdapter
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Net;
    using System.Threading;

    using VELLENOCommon;
    using VELLENODataBase;

    /// <summary>
    /// Base class for the adapters that process data coming from a device.
    /// </summary>
    public abstract class DeviceDataAdapter
    {
        /// <summary>
        /// Writes Data to disk.
        /// </summary>
        public abstract event WriteDataEvent WriteDataToDisk;

        /// <summary>
        /// WriteData event for a Verified Range
        /// </summary>
        public abstract event DeleteDataEvent DeleteDataFromDisk;

        /// <summary>
        /// Sends messages back to Application for messagebox display
        /// </summary>
        public abstract event ApplicationMessage ApplicationMessageEvent;

        /// <summary>
        /// Indicates a new batch has started
        /// </summary>
        public abstract event BatchStartHandler BatchStartEvent;

        protected bool confirmDocuments;
        protected VELLENODatabase Database;
        protected string sDeviceDirPath;
        protected string sDeviceInformationFilePath;
        protected string DeviceID;
        protected string DeviceType;
        protected long i64CurrentBatch;
        protected long i64CurrentSubBatch;
        protected DateTime SignedOn;
        protected DateTime SignedOff;
        protected OperatingMode CurrentMode;
        protected OperatingMode SavedMode;

        protected List<IPAddress> IPAddresses = new List<IPAddress>();
        protected List<BatchInProcess> Batches = new List<BatchInProcess>();

        public DeviceDataAdapter()
        {
        }

        /// <summary>
        /// Tests the input if this class is applicable file type.
        /// </summary>
        public abstract bool IsThisDeviceType(string sFilePath);

        /// <summary>
        /// Tests to see if this is the class to handle passed data stream
        /// </summary>
        public abstract bool IsThisDeviceType(byte[] byDeviceInfoPacket);

        /// <summary>
        /// Loads the passed file and writes parsed date to disk.
        /// </summary>
        public abstract bool LoadFile(string sFilePath);

        /// <summary>
        /// Processes a message received from the device.
        /// </summary>
        public abstract byte[] ProcessMessage(byte[] messageBytesIn);

        /// <summary>
        /// Sets the base IP address of the adapter.
        /// </summary>
        public abstract void SetBaseIPAddress(IPAddress IPAddressIn);

        /// <summary>
        /// Perform recovery steps from previous application execution in process... e.g. Finalize a file
        /// </summary>
        public abstract bool PerformRecovery();

        /// <summary>
        /// Flag if device is in batch processing
        /// </summary>
        public abstract bool InBatch();

        /// <summary>
        /// Flag if device is in sub-batch processing
        /// </summary>
        public abstract bool InSubBatch();

        /// <summary>
        /// Process the File data sent to the WatchFile class
        /// </summary>
        public abstract bool FinalizeFile(string sFilePath);

        /// <summary>
        /// Return the length of the socket header message for this device
        /// </summary>
        public abstract int GetSocketMessageHeaderLength();

        /// <summary>
        /// Return the length of the message based on the information in the socket header for this device
        /// </summary>
        public abstract int GetMessageLengthFromSocketHeader(byte[] btSocketHeader);

        /// <summary>
        /// Send a socket ping appropriate for this device
        /// </summary>
        public abstract byte[] SocketMsgPing();

        /// <summary>
        /// Respond to  GetCaptureImage message
        /// </summary>
        public abstract byte[] GetImageAck();

        /// <summary>
        /// Write info to Database to indicate proper shutdown of process
        /// </summary>
        public abstract bool WriteShutDownInfo();

        /// <summary>
        /// Flag if documents need to be confirmed
        /// </summary>
        public bool ConfirmDocuments
        {
            get
            {
                return confirmDocuments;
            }
        }

        /// <summary>
        /// The batch waiting to be processed, if any
        /// </summary>
        protected BatchInProcess WaitingBatch
        {
            get
            {
                return Batches.Find(BIP => BIP.BatchWaiting);
            }
        }

        /// <summary>
        /// The batch currently active, if any
        /// </summary>
        protected BatchInProcess ActiveBatch
        {
            get
            {
                return Batches.Find(BIP => BIP.BatchActive);
            }
        }

        /// <summary>
        /// Removes finished batches from the batch list
        /// </summary>
        protected void TrimBatchList()
        {
            // More than one entry here means batches are piling up, so this is logged as critical
            // even though trimming still proceeds.
            if (Batches.Count > 1)
            {
                FlexLog.WriteLine("TrimBatchList " + DeviceID + " has " + Batches.Count + " Waiting Batches", FlexLog.LogLevel.CRITICAL, DeviceID);
            }

            // Removals are collected first and applied after the loop, because removing from
            // Batches while enumerating it would throw.
            List<BatchInProcess> finished = new List<BatchInProcess>();
            foreach (BatchInProcess batch in Batches)
            {
                // A batch is dropped only when it is neither active nor waiting and its own
                // sub-batch list trims down to finished; TrimSubbatchList is called for its
                // result, so it must stay last in the condition to run only for idle batches.
                if (!batch.BatchActive && !batch.BatchWaiting && batch.TrimSubbatchList())
                {
                    finished.Add(batch);
                    FlexLog.WriteLine(DeviceID + " Removing batch from batch list", FlexLog.LogLevel.WARNING, DeviceID);
                }
            }

            foreach (BatchInProcess batch in finished)
            {
                Batches.Remove(batch);
            }
        }

        /// <summary>
        /// Writes the DataSet to file, retrying a few times before falling back to the error file
        /// </summary>
        protected void WriteXMLDataToFile(DataSet dsXMLData, string sFilePath, string sErrorFilePath)
        {
            // Tries the main path five times in all (nRetries 1 to 5), then makes one attempt at
            // the error path and stops whether or not that succeeds.
            bool bDone = false;
            int nRetries = 0;
            while (!bDone)
            {
                try
                {
                    dsXMLData.WriteXml(sFilePath);
                    bDone = true;
                }
                catch (Exception ex)
                {
                    FlexLog.WriteLine("Error writing XML File : " + ex.Message, FlexLog.LogLevel.DEBUG, DeviceID);
                    nRetries++;
                    // The check runs after the increment, so the fallback starts on the fifth
                    // failure, not the fourth.
                    if (nRetries > 4)
                    {
                        FlexLog.WriteLine("Writing XML_Error File : " + ex.Message, FlexLog.LogLevel.CRITICAL, DeviceID);
                        try
                        {
                            dsXMLData.WriteXml(sErrorFilePath);
                        }
                        catch (Exception exError)
                        {
                            FlexLog.WriteLine("Error writing XML_Error File : " + exError.Message, FlexLog.LogLevel.CRITICAL, DeviceID);
                        }
                        bDone = true;
                    }
                    // The 10 ms pause also runs after the fallback attempt, just before the loop
                    // exits.
                    Thread.Sleep(10);
                }
            }
        }

        public void StartLearnMode()
        {
            // Only the first call saves the mode; a repeated call while already in LEARN would
            // otherwise overwrite SavedMode with LEARN and StopLearnMode could never leave it.
            if (CurrentMode != OperatingMode.LEARN)
            {
                SavedMode = CurrentMode;
                CurrentMode = OperatingMode.LEARN;
            }
        }

        public void StopLearnMode()
        {
            // Restores whatever was saved, even if StartLearnMode was never called, in which case
            // SavedMode still holds its default of NORMAL.
            CurrentMode = SavedMode;
        }

        public bool IsMe(IPAddress IPAddressIn)
        {
            return IPAddresses.Contains(IPAddressIn);
        }

        /// <summary>
        /// An unknown address returns 0, the same as the first entry, so callers cannot tell a miss
        /// from index 0; use IsMe to check first.
        /// </summary>
        public int IPIndex(IPAddress IPAddressIn)
        {
            if (IPAddresses.Contains(IPAddressIn))
            {
                return IPAddresses.IndexOf(IPAddressIn);
            }
            return 0;
        }

        public string GetDeviceName()
        {
            return DeviceID;
        }

        public string GetDeviceInfoFilePath()
        {
            return sDeviceInformationFilePath;
        }

        public virtual bool ProcessAppMessage(byte[] msg, ref CAControlComms.CAMessage outMsg)
        {
            return false;
        }

        /// <summary>
        /// Opens the database connection, retrying until connected
        /// </summary>
        public bool OpenDatabaseConnection()
        {
            // A connection that exists but has dropped is discarded so that a fresh one is
            // requested below.
            if (Database != null)
            {
                if (Database.Connected)
                {
                    return true;
                }
                Database = null;
            }

            // This loop has no retry limit or delay, so it blocks the calling thread until the
            // arbitrator hands back a connected database; the method never returns false.
            do
            {
                try
                {
                    Database = DatabaseArbitrator.GetDatabaseConnection();
                }
                catch (Exception ex)
                {
                    FlexLog.WriteLine("Failed to open Database connection " + ex.Message, FlexLog.LogLevel.ERROR, DeviceID);
                }
            } while (Database == null || !Database.Connected);

            return true;
        }

        public void FlushBatchInfo()
        {
            // ActiveBatch is looked up by flag, so if no batch is active this throws before the
            // list is trimmed. End must run before TrimBatchList, because only batches no longer
            // active can be removed.
            i64CurrentBatch = 0;
            Database.BatchComplete();
            ActiveBatch.End();
            TrimBatchList();
        }

        public void FlushSubBatchInfo()
        {
            // The sub-batch is ended before trimming for the same reason: only ended sub-batches
            // can be removed from the list.
            i64CurrentSubBatch = 0;
            ActiveBatch.ActiveSubBatch.End();
            ActiveBatch.TrimSubbatchList();
        }

        protected enum BatchMode
        {
            COUNT = 0,
            NORMAL = 1,
        }

        protected enum OperatingMode
        {
            NORMAL = 0,
            VERIFY = 1,
            LEARN = 2,
        }
    }
}
