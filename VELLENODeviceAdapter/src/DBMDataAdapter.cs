namespace VELLENODeviceAdapter
{
    using System;
    using System.Data;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Xml.Linq;
    using System.Globalization;
    using System.Reflection;

    using VELLENOCommon;
    using VELLENODataBase;

    /// <summary>
    /// Device Data Adapter for processing data coming from the
    /// capture database.
    /// </summary>
    internal class DBMDataAdapter : DeviceDataAdapter
    {
        /// <summary>
        /// Writes Data to disk.
        /// </summary>
        public override event WriteDataEvent WriteDataToDisk;

        /// <summary>
        /// Sends messages back to Application for messagebox display
        /// </summary>
        public override event ApplicationMessage ApplicationMessageEvent;

        /// <summary>
        /// Indicates a new batch has started
        /// </summary>
        public override event BatchStartHandler BatchStartEvent;
        /// <summary>
        /// WriteData event for a Verified Range
        /// </summary>
        public override event DeleteDataEvent DeleteDataFromDisk;

        public DBMDataAdapter()
        {
            DeviceType = "DBM";
        }

        /// <summary>
        /// Tests the input if this class is applicable file type.
        /// </summary>
        /// <param name="sFilePath">File to test.</param>
        /// <returns>Boolean, true if applicable.</returns>
        public override bool IsThisDeviceType(string sFilePath)
        {
            // Load throws on a missing or malformed file; any DeviceType element anywhere in the
            // document matching this adapter's type is enough.
            XDocument xmlDoc = XDocument.Load(sFilePath);

            IEnumerable<string> deviceTypeList = from devices in xmlDoc.Descendants("DeviceType")
                                                 select devices.Value;

            foreach (string s in deviceTypeList)
            {
                if (s.Equals(DeviceType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the passed file and writes parsed date to disk.
        /// </summary>
        /// <param name="sFilePath">File to load.</param>
        /// <returns>Boolean, true if process succeeds.</returns>
        public override bool LoadFile(string sFilePath)
        {
            // Blocks here until the database is reachable, because both the device and batch
            // branches write to it.
            OpenDatabaseConnection();

            // This load expects a data file so DataSet is needed for Database write
            bool bWorked = false;
            try
            {
                // This is a substring test, so any path containing ".xml" anywhere passes, not
                // only names ending in it.
                if (sFilePath.Contains(".xml"))
                {
                    DataSet dataSet = new DataSet();
                    dataSet.ReadXml(sFilePath);

                    // A file with a Device table is the device information file; any other XML is
                    // treated as a batch file.
                    if (dataSet.Tables.Contains("Device"))
                    {
                        if (ParseDeviceXml(dataSet))
                        {
                            // The path is recorded only after the header parsed, so a broken
                            // device file leaves the previous path in place.
                            sDeviceInformationFilePath = sFilePath;
                            bWorked = UpdateDeviceInformation();
                        }
                    }
                    else
                    {
                        bWorked = ParseBatchXml(dataSet, sFilePath);
                    }
                }
            }
            catch
            {
            }

            return bWorked;
        }

        /// <summary>
        /// Parse the device information file into the proper header items.
        /// </summary>
        /// <param name="ds">DataSet with the contents of the file.</param>
        /// <returns>Boolean, true if parsing succeeds.</returns>
        private bool ParseDeviceXml(DataSet ds)
        {
            //This is to parse out the "header" info
            // such as deviceID, deviceType, signon and socket lost dates
            try
            {
                // Update Device ID from file
                System.Data.DataTable deviceInfoTable = ds.Tables["Device"];
                // Only the first row of the Device table is read; missing columns keep the values
                // already held.
                if (deviceInfoTable.Columns.Contains("DeviceID"))
                {
                    DeviceID = deviceInfoTable.Rows[0].ItemArray[deviceInfoTable.Columns.IndexOf("DeviceID")].ToString();
                }

                if (deviceInfoTable.Columns.Contains("DeviceType"))
                {
                    DeviceType = deviceInfoTable.Rows[0].ItemArray[deviceInfoTable.Columns.IndexOf("DeviceType")].ToString();
                }

                // The date is parsed with the current culture's format, and a value that cannot be
                // parsed sends control to the catch, which reports the whole header as failed.
                if (deviceInfoTable.Columns.Contains("SignOnDate"))
                {
                    //Get SignOnDate (if Null, get value assigned during construction)
                    SignedOn = DateTime.Parse(deviceInfoTable.Rows[0].ItemArray[deviceInfoTable.Columns.IndexOf("SignOnDate")].ToString());
                }

                if (deviceInfoTable.Columns.Contains("SocketLostDate"))
                {
                    SignedOff = DateTime.Parse(deviceInfoTable.Rows[0].ItemArray[deviceInfoTable.Columns.IndexOf("SocketLostDate")].ToString());
                }

                return true;
            }
            //No info? no big, it's only used for record keeping
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Update the Database with the parsed information
        /// </summary>
        /// <returns>Boolean, false if update fails</returns>
        private bool UpdateDeviceInformation()
        {
            bool bWorked = false;

            try
            {
                // Passes the current batch number along with the header, so the stored device
                // record reflects the most recent batch processed.
                bWorked = Database.SetDeviceInfo(Database.FindDevice(DeviceID), DeviceID, DeviceType, i64CurrentBatch, SignedOn, SignedOff);

                return bWorked;
            }
            //No info? no big, it's only used for record keeping
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Parse a device file into Device Header information in the Database.
        /// </summary>
        /// <param name="ds">DataSet holding the contents of the file from the device.</param>
        /// <returns>Boolean, true if parsing succeeds.</returns>
        private bool ParseBatchXml(DataSet ds, string batchfile)
        {
            try
            {
                string batchdir = Path.GetDirectoryName(batchfile);
                // Each scanned item has a front and a back image, so two .tif files count as one
                // item.
                string[] images = Directory.GetFiles(batchdir, "*.tif");
                int imagecount = images.Count() / 2;
                if (!ds.Tables.Contains("Check"))
                {
                    // no checks in the batch, discard the directory
                    Directory.Delete(batchdir, true);
                    return false;
                }
                // Needs one image pair for every check plus one for the deposit slip. For example,
                // 3 checks require at least 4 pairs, which is 8 .tif files. With fewer, the folder
                // is left in place and false is returned so it can be picked up again later.
                if (imagecount < ds.Tables["Check"].Rows.Count + 1)
                {
                    // directory is incomplete, or not fully transferred yet
                    return false;
                }

                // A missing Batch or DepositSlip table, or a missing column, throws here and sends
                // the folder to the bad-batch handling below.
                String sBatchTimeStamp = ds.Tables["Batch"].Rows[0].ItemArray[ds.Tables["Batch"].Columns.IndexOf("TimeStamp")].ToString();
                String sBatchID = ds.Tables["Batch"].Rows[0].ItemArray[ds.Tables["Batch"].Columns.IndexOf("BatchID")].ToString();

                DataRow depositslipinfo = ds.Tables["DepositSlip"].Rows[0];
                // The slip's SequenceNumber is stored under this name and is later parsed as the
                // note number for the record.
                string sBankRoutingNumber = depositslipinfo["SequenceNumber"].ToString();
                string sAmount2 = depositslipinfo["Amount"].ToString();
                string sConfidence = depositslipinfo["Confidence"].ToString();
                string sModified = depositslipinfo["Modified"].ToString();
                string sMICR = depositslipinfo["Micr"].ToString();
                string sFrontImageFile = depositslipinfo["FrontImageFile"].ToString();
                string sBackImageFile = depositslipinfo["BackImageFile"].ToString();

                // Every image name goes through ResolveBatchFile, so a name that resolves outside
                // the batch folder throws instead of opening that file.
                byte[] imgDataFront = File.ReadAllBytes(ResolveBatchFile(batchdir, sFrontImageFile));
                byte[] imgDataBack = File.ReadAllBytes(ResolveBatchFile(batchdir, sBackImageFile));

                MemoryStream streamFront = new MemoryStream();
                MemoryStream streamBack = new MemoryStream();
                streamFront.Write(imgDataFront, 0, imgDataFront.Length);
                streamBack.Write(imgDataBack, 0, imgDataBack.Length);
                long nImageFrontID, nImageBackID;

                // A batch id of 0 creates the records. The same calls are repeated with the
                // returned ids once all checks are written, which updates them.
                i64CurrentBatch = Database.SetBatchInfo(DeviceID, 0, sBatchID, sBatchTimeStamp, sBatchTimeStamp, "1", new string[6]);

                i64CurrentSubBatch = Database.SetSubBatchInfo(DeviceID, i64CurrentBatch, 0, "1", sBatchTimeStamp, sBatchTimeStamp, ds.Tables["Check"].Rows.Count.ToString(), new string[6]);

                //Insert the deposit slip
                nImageFrontID = Database.WriteCompleteImageRecord(0, 0, streamFront, "JPEG", DeviceID, sBatchID, "1", sFrontImageFile);
                // The back image name gets a "b" prefix here, but the check rows below store
                // theirs unchanged.
                nImageBackID = Database.WriteCompleteImageRecord(0, 0, streamBack, "JPEG", DeviceID, sBatchID, "1", "b" + sBackImageFile);

                // The deposit slip is stored through InsertCheck like a check, its amount parsed
                // in the same currency format.
                Database.InsertCheck(sMICR, -1, nImageFrontID, nImageBackID, i64CurrentSubBatch, int.Parse(sBankRoutingNumber), "USD", float.Parse(sAmount2, NumberStyles.Currency), bool.Parse(sModified));

                // Sequence numbers are collected so that every note is marked valid only after all
                // inserts have finished.
                List<int> notes = new List<int>();
                notes.Add(int.Parse(sBankRoutingNumber));
                foreach (DataRow row in ds.Tables["Check"].Rows)
                {
                    sBankRoutingNumber = row["SequenceNumber"].ToString();
                    sAmount2 = row["Amount"].ToString();
                    sConfidence = row["Confidence"].ToString();
                    sModified = row["Modified"].ToString();
                    sMICR = row["Micr"].ToString();
                    sFrontImageFile = row["FrontImageFile"].ToString();   // FrontImagePath
                    sBackImageFile = row["BackImageFile"].ToString();    // BackImagePath

                    imgDataFront = File.ReadAllBytes(ResolveBatchFile(batchdir, sFrontImageFile));
                    imgDataBack = File.ReadAllBytes(ResolveBatchFile(batchdir, sBackImageFile));

                    streamFront = new MemoryStream();
                    streamBack = new MemoryStream();
                    streamFront.Write(imgDataFront, 0, imgDataFront.Length);
                    streamBack.Write(imgDataBack, 0, imgDataBack.Length);

                    // Write the Front and Back image files
                    nImageFrontID = Database.WriteCompleteImageRecord(0, 0, streamFront, "JPEG", DeviceID, sBatchID, "1", row["FrontImageFile"].ToString());
                    nImageBackID = Database.WriteCompleteImageRecord(0, 0, streamBack, "JPEG", DeviceID, sBatchID, "1", row["BackImageFile"].ToString());

                    // Write the actual check information
                    Database.InsertCheck(sMICR, -1, nImageFrontID, nImageBackID, i64CurrentSubBatch, int.Parse(sBankRoutingNumber), "USD", float.Parse(sAmount2, NumberStyles.Currency), bool.Parse(sModified));

                    notes.Add(int.Parse(sBankRoutingNumber));
                }

                // Set the valid checks when all checks are in ... need to enable/disable database constraints for NOLOCK performance
                foreach (int n in notes)
                {
                    // No ordering information is passed, so each note is validated on its sequence
                    // number alone.
                    Database.SetNoteValid(i64CurrentSubBatch, n, null);   // no ordering info from auto-prr... re-scans
                }

                i64CurrentSubBatch = Database.SetSubBatchInfo(DeviceID, i64CurrentBatch, i64CurrentSubBatch, "1", sBatchTimeStamp, sBatchTimeStamp, ds.Tables["Check"].Rows.Count.ToString(), new string[6]);
                i64CurrentBatch = Database.SetBatchInfo(DeviceID, i64CurrentBatch, sBatchID, sBatchTimeStamp, sBatchTimeStamp, "1", new string[6]);

                //Delete the batch images
                foreach (string image in images)
                {
                    // Images are deleted only after every database write has succeeded. The XML
                    // file itself is not matched by "*.tif" and stays in the folder.
                    File.Delete(image);
                }

            }
            // If one Batch fails to process, we don't want to disable processing for the device.
            // If it's that badly corrupted, move it out of the way.
            catch (Exception ex)
            {
                try
                {
                    FlexLog.WriteLine("Error Processing DBM batch file " + ex, FlexLog.LogLevel.ERROR, DeviceID);
                    FlexLog.WriteLine("sFilePath = " + batchfile, FlexLog.LogLevel.ERROR, DeviceID);
                    // Working backwards:
                    //D:\Backup\DBM\8070_d1931166-3a5d-45de-a010-3abb3779ed4e
                    String sBatchDirectory = Path.GetDirectoryName(batchfile);
                    //D:\Backup\DBM
                    String sParentDirectory = Path.GetDirectoryName(sBatchDirectory);
                    //DBM
                    String sDBMDirBadBat = Path.GetFileName(sParentDirectory);
                    // The holding folder is BadDBMFiles, one level above the executable's folder,
                    // with a subfolder named after the batch's parent folder.
                    String sWorkingDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    sWorkingDirectory = Path.GetDirectoryName(sWorkingDirectory);
                    sWorkingDirectory = Path.Combine(sWorkingDirectory, "BadDBMFiles");
                    sWorkingDirectory = Path.Combine(sWorkingDirectory, sDBMDirBadBat);
                    String sFullBadBatchLoc = Path.Combine(sWorkingDirectory, Path.GetFileName(sBatchDirectory));
                    FlexLog.WriteLine("Moving bad DBM batch to " + sFullBadBatchLoc, FlexLog.LogLevel.ERROR, DeviceID);
                    if (!Directory.Exists(sWorkingDirectory))
                    {
                        Directory.CreateDirectory(sWorkingDirectory);
                    }
                    // copy the files
                    string[] files = Directory.GetFiles(sParentDirectory);
                    foreach (string s in files)
                    {
                        File.Copy(s, sWorkingDirectory + s.Substring(sParentDirectory.Length), true);
                    }


                    if (!Directory.Exists(sFullBadBatchLoc))
                    {
                        Directory.CreateDirectory(sFullBadBatchLoc);
                    }
                    // copy the Batch contents
                    files = Directory.GetFiles(sBatchDirectory, "*.*", SearchOption.AllDirectories);
                    foreach (string s in files)
                    {
                        // Every target path is rebuilt relative to the parent folder, so files
                        // land under the holding folder's batch subfolder. A file in a nested
                        // subfolder fails the copy, because only the top batch folder is created.
                        File.Copy(s, sWorkingDirectory + s.Substring(sParentDirectory.Length), true);
                    }
                    // The source is deleted only after every copy has succeeded. If a copy fails,
                    // the inner catch leaves the batch folder where it is.
                    Directory.Delete(sBatchDirectory, true);
                    // Returns true even for a failed batch, so the caller treats it as handled and
                    // does not retry.
                    return true;
                }
                catch (Exception exInner)
                {
                    FlexLog.WriteLine("Failed to recover from errors in a DBM batch. Error message = " + exInner, FlexLog.LogLevel.ERROR, DeviceID);
                    // Also true, so a batch that could not be moved is not retried by the caller;
                    // it stays in place and is only logged.
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves a file named in the batch XML to a full path inside the batch directory.
        /// </summary>
        private static string ResolveBatchFile(string batchdir, string fileName)
        {
            string baseDir = Path.GetFullPath(batchdir);
            // The trailing separator keeps the prefix test below from accepting a sibling folder
            // whose name begins the same way, such as "batch1" against "batch10".
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            // GetFullPath collapses ".." segments and a rooted fileName replaces baseDir, so the
            // result is checked after normalising, not before.
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Image file is outside the batch directory: " + fileName);
            }
            return fullPath;
        }


        /// <summary>
        /// Tests to see if this is the class to handle passed data stream
        /// </summary>
        /// <param name="byDeviceInfoPacket">Passed data.</param>
        /// <returns></returns>
        public override bool IsThisDeviceType(byte[] byDeviceInfoPacket)
        {
            return false;
        }

        /// <summary>
        /// Process the File data sent to the WatchFile class
        /// 
        /// This device does not generate files that need to be processed, so the 
        /// default response is just to return true
        /// </summary>
        /// <param name="sFilePath">Path to file to process</param>
        /// <returns>Boolean, true if data processed.</returns>
        public override bool FinalizeFile(string sFilePath)
        {
            return true;
        }

        /// <summary>
        /// Processes the message...included as a placeholder for future devices.
        /// </summary>
        /// <param name="messageBytesIn">Message bytes received from device.</param>
        /// <returns>Always null.</returns>
        public override byte[] ProcessMessage(byte[] messageBytesIn)
        {
            return null;
        }

        /// <summary>
        /// SOcket interface not supported... 
        /// </summary>
        /// <param name="IPAddressIn"></param>
        public override void SetBaseIPAddress(IPAddress IPAddressIn)
        {
            // The socket interface for this device is not supported at this time...
        }

        /// <summary>
        /// Flag if device is in batch processing
        /// </summary>
        /// <returns></returns>
        public override bool InBatch()
        {
            return false;
        }

        /// <summary>
        /// Flag if device is in sub-batch processing
        /// </summary>
        /// <returns></returns>
        public override bool InSubBatch()
        {
            return false;
        }

        /// <summary>
        /// Perform recovery steps from previous application execution in process... e.g. Finalize a file
        /// </summary>
        /// <returns></returns>
        public override bool PerformRecovery()
        {
            return false;
        }

        /// <summary>
        /// Return the length of the socket header message fo rthis device
        /// </summary>
        /// <returns></returns>
        public override int GetSocketMessageHeaderLength()
        {
            return 0;
        }

        /// <summary>
        /// Return the length of the message based on the information in the socket header for this device
        /// </summary>
        /// <param name="btSocketHeader"></param>
        /// <returns></returns>
        public override int GetMessageLengthFromSocketHeader(byte[] btSocketHeader)
        {
            return 0;
        }

        /// <summary>
        /// Send a socket ping appropriate for this device
        /// </summary>
        /// <returns></returns>
        public override byte[] SocketMsgPing()
        {
            return null;
        }

        /// <summary>
        /// Respond to  GetCaptureImage message
        /// </summary>
        /// <returns></returns>
        public override byte[] GetImageAck()
        {
            return null;
        }

        /// <summary>
        /// Write info to Database to indicate proper shutdown of process
        /// </summary>
        /// <returns></returns>
        public override bool WriteShutDownInfo()
        {
            return false;
        }
    }
}
