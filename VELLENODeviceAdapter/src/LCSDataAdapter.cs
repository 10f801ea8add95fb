/*
 * Turns one device connection's socket traffic and saved data files into batch state,
 * notifications and database rows. ProcessMessage sends CONTROL text to HandleControlMessage,
 * which keeps the batch and sub-batch state in step with the device. That handler writes Device,
 * Batch and SubBatch XML snapshots through WriteDataToDisk, raises ApplicationMessageEvent
 * notifications, and returns an ACK, NAK or other reply, which ProcessMessage sends back behind a
 * four-byte length prefix. Any other packet is matched by its sequence number to a waiting or
 * active sub-batch and saved as a raw file. LoadFile and FinalizeFile later read those XML and
 * .dat files back into ActiveBatch and its ActiveSubBatch, and push batch, sub-batch, image and
 * document rows through Database. A batch must be open before a sub-batch can start, and the
 * sub-batch must be closed before the batch can end, because the handlers answer NAK otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

using CAControlComms;
using VELLENOCommon;

namespace VELLENODeviceAdapter
{
    /// <summary>
    /// Batch state lives in inherited members: ActiveBatch, WaitingBatch, Batches, DeviceID,
    /// sDeviceDirPath, i64CurrentBatch and i64CurrentSubBatch. The methods here read those members
    /// and replace them rather than keep copies, so a value set by one handler is what the next
    /// handler or file loader sees.
    /// </summary>
    class LCSDataAdapter : DeviceDataAdapter
    {
        /// <summary>
        /// ProcessAppMessage increments this for each learn-mode packet that matches none of its
        /// text tags and is passed on as density data.
        /// </summary>
        int numberOfDspPackets = 0;
        /// <summary>
        /// WriteLearnDatXML writes the member name both into the Type column and into the output
        /// file name, so renaming a member changes the files it produces.
        /// </summary>
        enum LearnData { DENSITY, ACF, MAG };

        #region event declarations

        /// <summary>
        /// Receives a full path and the bytes to store. Every XML snapshot and raw image in this
        /// class goes out through it, and it is raised without a null check, so a handler must be
        /// attached before the first CONTROL message or image arrives.
        /// </summary>
        public override event WriteDataEvent WriteDataToDisk;
        /// <summary>
        /// Every Send helper below checks this event for null before raising it, so leaving it
        /// unattached only drops the notifications.
        /// </summary>
        public override event ApplicationMessage ApplicationMessageEvent;
        /// <summary>
        /// Raised synchronously while STARTBATCH is handled, and without a null check. The
        /// BatchRejection it returns decides whether the batch is created, and any value other than
        /// OK is sent back as a number in the NAK.
        /// </summary>
        public override event BatchStartHandler BatchStartEvent;
        /// <summary>
        /// Raised by ENDBATCH with the finished batch's directory path, after the batch and device
        /// XML files are written and before ActiveBatch.End().
        /// </summary>
        public override event DeleteDataEvent DeleteDataFromDisk;

        #endregion
        #region implementation

        /// <summary>
        /// Sets DeviceType before anything is read, so even a false result or a failed load leaves
        /// DeviceType at this adapter's value. Load or parse errors are logged and reported as
        /// false.
        /// </summary>
        public override bool IsThisDeviceType(string sFilePath)
        {
            try
            {
                DeviceType = "LCS";
                XDocument xdoc = XDocument.Load(sFilePath);
                // Descendants searches at every depth. The first DeviceType element whose text
                // exactly equals DeviceType, compared case-sensitively, makes the result true; no
                // match gives false.
                var deviceTypes = from devices in xdoc.Descendants("DeviceType")
                                          select devices.Value;
                foreach (var value in deviceTypes)
                {
                    if (value.Equals(DeviceType))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                FlexLog.WriteLine(e.Message, FlexLog.LogLevel.ERROR, DeviceID);
                return false;
            }
        }

        /// <summary>
        /// Checks the device-information packet rather than a file, and on a match also sets
        /// DeviceID from the packet. A packet with fewer than four comma fields throws inside the
        /// try, which is logged, and the method returns false.
        /// </summary>
        public override bool IsThisDeviceType(byte[] byDeviceInfoPacket)
        {
            try
            {
                DeviceType = "LCS";
                // The whole packet is decoded as UTF-8 and split on commas, with no trimming. For
                // example "a,b,D7,<type>" has "D7" at index 2 and the type at index 3, so a match
                // makes DeviceID "D7".
                var strMsg = Encoding.UTF8.GetString(byDeviceInfoPacket, 0, byDeviceInfoPacket.Length);
                var msgElements = strMsg.Split(',');
                if (msgElements[3] == DeviceType)
                {
                    DeviceID = msgElements[2];
                    return true;
                }
            }
            catch (Exception e)
            {
                FlexLog.WriteLine(e.Message, FlexLog.LogLevel.ERROR, DeviceID);
            }
            return false;
        }

        /// <summary>
        /// Opens the database connection before anything else, because every branch can end in a
        /// Database call. Any exception from reading or parsing is caught below and reported as
        /// false.
        /// </summary>
        public override bool LoadFile(string sFilePath)
        {
            // The file kind is chosen by whether the path contains ".xml" or ".dat" anywhere,
            // tested in that order, so a path containing both is treated as XML.
            OpenDatabaseConnection();
            bool retVal = false;

            try
            {
                // Figure out what type of file this is
                if (sFilePath.Contains(".xml"))
                {
                    // Load the xml file
                    DataSet ds = new DataSet();
                    // ReadXml infers one table per repeated element name. The table that is
                    // present decides the file kind, tested in the order Device, Batch, SubBatch,
                    // then the correction and notification kinds, so a file holding several of
                    // these takes the first branch that matches.
                    ds.ReadXml(sFilePath);

                    // A Device file updates the database only when ParseDeviceXml succeeds. A
                    // parse failure leaves retVal false and the device path unchanged.
                    if (ds.Tables.Contains("Device"))   // Device File
                    {
                        if (ParseDeviceXml(ds))
                        {
                            sDeviceInformationFilePath = sFilePath;
                            retVal = (UpdateDeviceInformation());
                        }
                    }
                    else if (ds.Tables.Contains("Batch"))  // Batch File
                    {
                        // The path is stored on ActiveBatch before the update runs.
                        // UpdateBatchInformation returns true only when the parsed batch has an
                        // end time, so a file of a batch that is still open loads with a false
                        // result.
                        if (ParseBatchXml(ds))
                        {
                            ActiveBatch.sBatchInformationFilePath = sFilePath;
                            retVal = (UpdateBatchInformation());
                        }
                    }
                    else if (ds.Tables.Contains("SubBatch"))   // SubBatch File
                    {
                        // ParseSubBatchXml needs an ActiveBatch, so the batch file has to be
                        // loaded first. The same end-time rule decides the result, through
                        // UpdateSubBatchInformation.
                        if (ParseSubBatchXml(ds))
                        {
                            ActiveBatch.ActiveSubBatch.sSubBatchInformationFilePath = sFilePath;
                            retVal = (UpdateSubBatchInformation());
                        }
                    }
                    else if (ds.Tables.Contains("ValidDocuments")) // ValidDocuments File
                    {
                        // These four processors return the processor's own result directly, and
                        // each of them returns true even when a row fails, after logging the
                        // error.
                        return (ProcessValidDocumentsXML(ds));
                    }
                    else if (ds.Tables.Contains("OCRCorrection"))   // OCRCorrection File
                    {
                        return (ProcessOCRCorrectionXML(ds));
                    }
                    else if (ds.Tables.Contains("DENOMCorrection"))   // DENOMCorrection File
                    {
                        return (ProcessDENOMCorrectionXML(ds));
                    }
                    else if (ds.Tables.Contains("SDNotification"))    // SDNotification File
                    {
                        return (ProcessSDNotificationXML(ds));
                    }
                    else
                    {
                        // An XML file with none of the known tables is logged as a warning and
                        // reported as handled (true). A path that is neither XML nor .dat returns
                        // false instead.
                        FlexLog.WriteLine(sFilePath + " File Type not identified!",
                            FlexLog.LogLevel.WARNING, DeviceID);
                        return true;
                    }
                }
                else if (sFilePath.Contains(".dat"))
                {
                    // A .dat file is one document image. ProcessDocumentFile returns true even for
                    // files it skips or cannot parse, so false here means a database insert
                    // failed.
                    retVal = ProcessDocumentFile(sFilePath);
                }
                else
                {
                    // Neither ".xml" nor ".dat" appears in the path, so the file is refused.
                    FlexLog.WriteLine(sFilePath + " File Type not identified!",
                        FlexLog.LogLevel.WARNING, DeviceID);
                    return false;
                }

                return retVal;
            }
            catch (Exception e)
            {
                FlexLog.WriteLine(e.Message, FlexLog.LogLevel.ERROR, DeviceID);
                return false;
            }
        }

        /// <summary>
        /// Mirrors LoadFile for closing files, with three differences. It does not call
        /// OpenDatabaseConnection. It stamps the current time as the end time. It knows only the
        /// Device, Batch and SubBatch tables, so correction and notification files fall into the
        /// unidentified branch and return true.
        /// </summary>
        public override bool FinalizeFile(string sFilePath)
        {
            bool retVal = false;

            try
            {
                // Figure out what type of file this is
                if (sFilePath.Contains(".xml"))
                {
                    // Table detection follows the same order as in LoadFile, so a file with both a
                    // Batch and a SubBatch table is finalized as a batch.
                    DataSet ds = new DataSet();
                    ds.ReadXml(sFilePath);

                    if (ds.Tables.Contains("Device"))   // Device File
                    {
                        if (ParseDeviceXml(ds))
                        {
                            sDeviceInformationFilePath = sFilePath;
                            retVal = (UpdateDeviceInformation());
                        }
                    }
                    else if (ds.Tables.Contains("Batch"))  // Batch File
                    {
                        if (ParseBatchXml(ds))
                        {
                            ActiveBatch.sBatchInformationFilePath = sFilePath;
                            // Replacing the parsed end time with now, formatted with en-US rules,
                            // makes BatchEndTime non-null. UpdateBatchInformation therefore
                            // reports true unless it throws, even when the batch is canceled and
                            // no database write happens.
                            ActiveBatch.BatchEndTime = DateTime.Now.ToString(new CultureInfo("en-US"));
                            retVal = (UpdateBatchInformation());
                        }
                    }
                    else if (ds.Tables.Contains("SubBatch"))   // SubBatch File
                    {
                        if (ParseSubBatchXml(ds))
                        {
                            ActiveBatch.ActiveSubBatch.sSubBatchInformationFilePath = sFilePath;
                            // Same stamping for the sub-batch, so UpdateSubBatchInformation
                            // reports true unless it throws.
                            ActiveBatch.ActiveSubBatch.SubBatchEndTime = DateTime.Now.ToString(new CultureInfo("en-US"));
                            retVal = (UpdateSubBatchInformation());
                        }
                    }
                    else
                    {
                        // Any other XML table counts as handled, so correction files passed here
                        // are neither processed nor reported as failures.
                        FlexLog.WriteLine(sFilePath + " File Type not identified!",
                            FlexLog.LogLevel.WARNING, DeviceID);
                        return true;
                    }
                }
                else if (sFilePath.Contains(".dat"))
                {
                    // .dat files are processed exactly as in LoadFile. Finalizing an image makes
                    // the same database inserts as loading it.
                    retVal = ProcessDocumentFile(sFilePath);
                }
                else
                {
                    FlexLog.WriteLine(sFilePath + " File Type not identified!",
                        FlexLog.LogLevel.WARNING, DeviceID);
                    return false;
                }
                return retVal;
            }
            catch (Exception e)
            {
                FlexLog.WriteLine(e.Message, FlexLog.LogLevel.ERROR, DeviceID);
                return false;
            }
        }

        /// <summary>
        /// Works only in LEARN mode. In any other mode it returns false and leaves outMsg
        /// untouched. In LEARN mode every packet except a CONTROL one produces an outMsg and a true
        /// result.
        /// </summary>
        public override bool ProcessAppMessage(byte[] msg, ref CAMessage outMsg)
        {
            if (CurrentMode == OperatingMode.LEARN)
            {
                int length = 20;
                // Limits the sniffed text to at most 20 bytes. A 12-byte packet is decoded in
                // full, while a 300-byte packet has only bytes 0 to 19 decoded, so a tag has to
                // appear within the first 20 bytes to be recognized.
                if (msg.Length <= 20)  // check to make sure that the our message is not to say 20 bytes.
                {
                    length = msg.Length;
                }
                string s = Encoding.ASCII.GetString(msg, 0, length);   // convert the first 20 bytes into a string
                
                // now sniff the string to see what data type is sent.
                if (s.Contains("CONTROL"))
                {
                    // A CONTROL packet in learn mode produces no outMsg. The caller gets false, as
                    // if the adapter were not in learn mode.
                    return false;
                }
                else if (s.Contains("COLLECTION_READY"))  // DSP is ready to send learn data
                {
                    // The "0" and 0 are passed to the ready message as they stand; nothing in the
                    // packet is read for them.
                    outMsg = new CACollectionReadyMessage(OperationMode.LEARN, GetDeviceName(), "0", 0);
                    return true;
                }
                else if (s.Contains("DENSITY_DATA") || s.Contains("ACF_DATA") || s.Contains("MAG_DATA"))  // Density data or ACF data sent
                {
                    // For these three kinds the whole packet, not only the 20-byte window, is
                    // decoded and split on commas. The first field must exactly equal one of the
                    // three tags, and the rest are positional fields read by the helper for that
                    // tag.
                    string msg2 = System.Text.Encoding.ASCII.GetString(msg);  // convert the 148 bytes of density data or 76 byte of ACF data to a String.
                    var msgElements = msg2.Split(',');
                    var type = msgElements[0];

                    switch (type)
                    {
                        case "DENSITY_DATA":
                            outMsg = ProcessDensityData(msgElements);
                            break;

                        case "ACF_DATA":
                            outMsg = ProcessAcfData(msgElements);
                            break;

                        case "MAG_DATA":
                            outMsg = ProcessMagData(msgElements);
                            break;
                    }
                    // The result is true whichever helper ran, so the caller should check outMsg.
                    return true;
                }
                else if(s.Contains("COLLECTION_PROCESS"))
                {
                    // Each COLLECTION_* control word maps to its own message type. Only the device
                    // name goes with it, and the packet carries no other fields for these.
                    outMsg = new CACollectionProcessMessage(OperationMode.LEARN, GetDeviceName());
                    return true;
                }
                else if(s.Contains("COLLECTION_DELETE"))
                {
                    outMsg = new CACollectionDeleteMessage(OperationMode.LEARN, GetDeviceName());
                    return true;
                }
                else if(s.Contains("COLLECTION_START"))
                {
                    outMsg = new CACollectionStartMessage(OperationMode.LEARN, GetDeviceName());
                    return true;
                }
                else if(s.Contains("COLLECTION_DONE"))
                {
                    outMsg = new CACollectionFinishedMessage(OperationMode.LEARN, GetDeviceName());
                    return true;
                }
                else                        // assume that it must be a primary image and write it to disk
                {
                    // Any learn-mode packet that is not one of the text tags is treated as binary
                    // image data. The sequence number is read from its header through
                    // PickDocumentNumber, and the raw bytes are forwarded unchanged as DENSITY
                    // data.
                    numberOfDspPackets++;
                    outMsg = new CACollectionDataMessage(OperationMode.LEARN, LearnDataType.DENSITY, PickDocumentNumber(msg).ToString(), GetDeviceName(),
                    msg);
                    return true;
                }
            }
            return (false); // return true if we want to use the LearnDataReceived event and process it in Non UI thread
        }

        #region process app message helpers
        /// <summary>
        /// Expects at least seven comma fields: the tag, the sequence number, then five values in
        /// the order the constructor below takes them. Fewer fields throw IndexOutOfRangeException,
        /// which is not caught here or in ProcessAppMessage.
        /// </summary>
        private CAMessage ProcessDensityData(string[] data)
        {
            string docNumber = data[1]; // second element in string array should be the sequence number
            // Worked example: "DENSITY_DATA,12,c,l,d2,d4,d5;" gives document "12", and the last
            // value "d5" once TrimEnd has removed the trailing semicolon.
            return new CACollectionDensityMessage(
                OperationMode.LEARN,
                    docNumber,
                    GetDeviceName(),
                    data[2],        // Currency
                    data[3],        // LengthOffset
                    data[4],        // Drag2
                    data[5],        // Drag4
                    data[6].TrimEnd(';'));   // Drag 5 
        }

        /// <summary>
        /// Uses only the sequence number and the third comma field. Any further comma fields are
        /// dropped, and the kept field is re-encoded to ASCII bytes for the data message.
        /// </summary>
        private CAMessage ProcessMagData(string[] data)
        {
            string docNumber = data[1]; // second element in string array should be the sequence number
            // TrimEnd removes every trailing ';', so "1;2;3;;" becomes "1;2;3" while the inner
            // separators stay.
            string magString = data[2].TrimEnd(';');  // data points are last and separated with a ";"
            return new CACollectionDataMessage(
                OperationMode.LEARN,
                LearnDataType.MAG,
                docNumber,
                GetDeviceName(),
                Encoding.ASCII.GetBytes(magString));
        }

        /// <summary>
        /// Needs 29 comma fields (indices 0 to 28): the tag, the sequence number, eleven named
        /// values, then sixteen mag-zone values. A shorter packet throws IndexOutOfRangeException
        /// out of ProcessAppMessage.
        /// </summary>
        private CAMessage ProcessAcfData(string[] data)
        {
            CACollectionACFMessage.ACFDataStr theAcfData = new CACollectionACFMessage.ACFDataStr();
            string docnumber = data[1];
            theAcfData.leftRUV = data[2];
            theAcfData.leftRFL = data[3];
            theAcfData.leftTUV = data[4];
            theAcfData.rightRUV = data[5];
            theAcfData.rightRLF = data[6];
            theAcfData.rightTUV = data[7];
            theAcfData.topIrDiff = data[8];
            theAcfData.bottomIrDiff = data[9];
            theAcfData.bitMap = data[10];
            theAcfData.leftZMag = data[11];
            theAcfData.rightZMag = data[12];
            // Zone n takes four consecutive fields starting at index 13 + 4n. For example,
            // MagZones[2] reads indices 21 to 24, and MagZones[3].fourthZone reads index 28, which
            // ends with the terminating semicolon.
            theAcfData.MagZones[0].firstZone = data[13];
            theAcfData.MagZones[0].secondZone = data[14];
            theAcfData.MagZones[0].thirdZone = data[15];
            theAcfData.MagZones[0].fourthZone = data[16];
            theAcfData.MagZones[1].firstZone = data[17];
            theAcfData.MagZones[1].secondZone = data[18];
            theAcfData.MagZones[1].thirdZone = data[19];
            theAcfData.MagZones[1].fourthZone = data[20];
            theAcfData.MagZones[2].firstZone = data[21];
            theAcfData.MagZones[2].secondZone = data[22];
            theAcfData.MagZones[2].thirdZone = data[23];
            theAcfData.MagZones[2].fourthZone = data[24];
            theAcfData.MagZones[3].firstZone = data[25];
            theAcfData.MagZones[3].secondZone = data[26];
            theAcfData.MagZones[3].thirdZone = data[27];
            // last item has a ";" at the end.
            theAcfData.MagZones[3].fourthZone = data[28].TrimEnd(';');


            // The filled struct is passed as it is with the document number, and the packet's tag
            // field is not forwarded.
            return new CACollectionACFMessage(OperationMode.LEARN, docnumber, GetDeviceName(), theAcfData);
        }
        #endregion

        /// <summary>
        /// Ignores its argument and always returns null. Learn-mode packets are converted in
        /// ProcessAppMessage.
        /// </summary>
        public CAMessage ProcessLearnModeMessage(byte[] msg)
        {
            return (null);
        }


        /// <summary>
        /// Handles normal-mode socket messages and returns bytes to send back, or null for no
        /// reply. Only CONTROL messages ever produce a reply, and every image path returns null.
        /// </summary>
        public override byte[] ProcessMessage(byte[] messageBytesIn)
        {
            int len = messageBytesIn.Length;
            // The first seven bytes are decoded to test for "CONTROL", so control text must start
            // with that word. A message shorter than seven bytes makes GetString throw, and
            // nothing in this method catches it.
            string m = System.Text.Encoding.UTF8.GetString(messageBytesIn, 0, 7);
            if (m.Contains("CONTROL"))
            {
                FlexLog.WriteLine("ProcessMessage : CONTROL Message Received : " + System.Text.Encoding.UTF8.GetString(messageBytesIn),
                    FlexLog.LogLevel.WARNING, "New Device");

                // The full message is decoded again for the handler. A null reply, for example
                // after COUNTVALUES or DEVCFG, means nothing goes back to the device.
                string message = HandleControlMessage(System.Text.Encoding.UTF8.GetString(messageBytesIn));
                if (message == null)
                    return null;

                // The reply is framed as a four-byte length followed by the UTF-8 text. For
                // example "ACK;" becomes 8 bytes: the Int32 value 4, then the four ASCII
                // characters.
                byte[] byteout = System.Text.Encoding.UTF8.GetBytes(message);
                byte[] bytes1 = new byte[4 + byteout.Length];

                // BitConverter writes the length in the machine's native byte order, which is
                // little-endian on x86 and x64.
                BitConverter.GetBytes(byteout.Length).CopyTo(bytes1, 0);
                byteout.CopyTo(bytes1, 4);

                return (bytes1);
            }

            // first figure out if this image is for the Active Batch or a waiting batch, or just doesn't belong.
            SubBatchInProcess sb = null;      // Waiting batch Primary/Secondary pair that this document belongs to
            // Every routing check below uses this sequence number from the packet header, read
            // through a new LCSDataFileParsing instance.
            uint seqNum = PickDocumentNumber(messageBytesIn);

            // this is the waiting batch
            if (WaitingBatch != null)
            {
                // Routing tries four places in order: the waiting batch's waiting sub-batch, that
                // batch's active sub-batch (only when it has no waiting sub-batch), then the same
                // two for the active batch. A waiting sub-batch that refuses the sequence number
                // is dropped to null, so the document falls through to the active batch.
                sb = WaitingBatch.WaitingSubBatch;
                if (sb == null)     // the waitingbatch does not have a waiting subbatch
                {
                    // need to make sure that we want to write the image to disk if there is not a waiting subbatch.
                    FlexLog.WriteLine(DeviceID + " Writing Image to Waiting Batch", FlexLog.LogLevel.DEBUG, DeviceID);

                    // but only if the document belongs to the next subbatch
                    if ( WaitingBatch.ActiveSubBatch.DocumentBelongs(seqNum) )
                    {
                        sb = WaitingBatch.ActiveSubBatch;
                    }
                }
                else
                {
                    // if the document doesn't belong to this waitingsubbatch
                    // then set it to null and see if the activesubbatch can handle it (below)
                    if (!sb.DocumentBelongs(seqNum))
                        sb = null;
                }
            }

            // this is the active batch
            if (sb == null && ActiveBatch != null)
            {
                // Reached only when the waiting batch did not take the document, or when there is
                // no waiting batch. For example, with no WaitingBatch and an ActiveBatch whose
                // active sub-batch accepts seq 40, sb becomes that active sub-batch.
                sb = ActiveBatch.WaitingSubBatch;
                if (sb == null)     // activebatch does not have a waiting subbatch
                {
                    FlexLog.WriteLine(DeviceID + " Writing Image to Active Batch", FlexLog.LogLevel.DEBUG, DeviceID);

                    // but only if the documents belongs to the active subbatch
                    if (ActiveBatch.ActiveSubBatch.DocumentBelongs(seqNum))
                    {
                        sb = ActiveBatch.ActiveSubBatch;
                    }
                }
                else
                {
                    // if the document doesn't belong to this waitingsubbatch
                    // then set it to null
                    if (!sb.DocumentBelongs(seqNum))
                        sb = null;
                }
            }

            // else we don't have a subbatch to put this image into!
            if (sb == null)
            {
                // A document that no sub-batch accepts is dropped: it is not written, counted or
                // forwarded, and no reply is sent.
                FlexLog.WriteLine("No Subbatch for image file", FlexLog.LogLevel.DEBUG, DeviceID);
                return null;
            }

            // The VERIFY check comes after routing but before counting, so in VERIFY mode a routed
            // document is neither recorded, written nor raised. STARTVERIFY and ENDVERIFY in
            // HandleControlMessage switch this mode.
            if (CurrentMode == OperatingMode.VERIFY)
            {
                FlexLog.WriteLine("ProcessMessage : Currently in Verify Mode", FlexLog.LogLevel.DEBUG, DeviceID);
                return null;
            }

            // update and keep track of what we are getting.
            sb.AddDocumentReceived(seqNum);
            // The document has already been counted against the chosen sub-batch. Next it is
            // logged, saved under the sub-batch directory with the current DateTime.Now.Ticks as
            // its name and no extension, and then raised as a RawDocument notification. Having no
            // extension keeps these files out of the *.xml searches made during DEVINIT recovery.
            FlexLog.WriteComms("Received image from DSP.  Sequence Number: " + seqNum);

            // write the image data to disk!
            WriteDataToDisk(sb.sSubBatchDirPath + DateTime.Now.Ticks.ToString(), messageBytesIn);
            SendRawDocument(messageBytesIn, seqNum);        // if they want the raw image data.

            // Images are not acknowledged on the socket, which matches GetImageAck returning null.
            return null;
        }

        /// <summary>
        /// The adapter's addresses are collected from DEVINIT fields instead, so the value passed
        /// here is ignored.
        /// </summary>
        public override void SetBaseIPAddress(IPAddress IPAddressIn)
        {
            // nothing to do here...
        }

        /// <summary>
        /// Always reports that no recovery was done. State after a reconnect is rebuilt in the
        /// DEVINIT handler.
        /// </summary>
        public override bool PerformRecovery()
        {
            return false;
        }

        /// <summary>
        /// A batch counts as open whenever ActiveBatch is non-null, whatever its end time.
        /// </summary>
        public override bool InBatch()
        {
            return ActiveBatch != null;
        }

        /// <summary>
        /// With no ActiveBatch the property access throws, and the catch turns that into false.
        /// </summary>
        public override bool InSubBatch()
        {
            try
            {
                return ActiveBatch.ActiveSubBatch != null;
            }
            catch { return false; }
        }

        #region XMLWriting

        /// <summary>
        /// Processes every ';'-separated command in a CONTROL string in order, taking each
        /// command's verb from comma field 1. A NAK, null or special reply returns at once and
        /// skips the commands after it. Commands marked "falls on" continue to the next one, and if
        /// every command falls on, the reply is "ACK;". FORCEBATCH, FORCESUB and CANCELBATCH call
        /// this method recursively with built command strings and ignore those replies.
        /// </summary>
        private string HandleControlMessage(string incomingMessage)
        {
            // clean it up!
            incomingMessage = ScrubMessage(incomingMessage);

            //"CONTROL,DEVINIT,DeviceId,ActivationId,IpAddress
            // pull this control out of the incoming message
            string[] msgs = incomingMessage.Split(';');
            // Scratch outputs for TryParse. Only the success flag is used, and the parsed values
            // are thrown away.
            DateTime thisDate;
            int thisInt;
            foreach (var msg in msgs)
            {
                // A trailing ';' leaves an empty last element, for example "CONTROL,PING,x;"
                // splits into "CONTROL,PING,x" and "". Empty elements are skipped so they do not
                // produce a bad-message NAK.
                if (msg.Length <= 0)
                    continue;
                var msgElements = msg.Split(',');
                // Any command without a verb field rejects the whole message, including commands
                // after it that have not run yet. Commands before it have already taken effect.
                if (msgElements.Length < 2)
                {
                    FlexLog.WriteLine("HandleControlMessage : Bad Message : " + msg,
                        FlexLog.LogLevel.ERROR, DeviceID);
                    return ("NAK,Bad Message : " + msg + ";");
                }

                // DEVINIT needs at least seven fields. Index 2 is the device ID, and indices 4, 5
                // and 6 are dotted IPv4 addresses; index 3 is not read.
                if (msgElements[1].Equals("DEVINIT"))  // Device message
                {
                    if (msgElements.Length < 7)
                    {
                        FlexLog.WriteLine("HandleControlMessage : DEVINIT : Bad Message : " + msg,
                            FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,DEVINIT : Bad Message : " + msg + ";");
                    }
                    // The device ID becomes a directory name, so it must not be "." or ".." and
                    // must contain no invalid file-name characters, which include path separators.
                    if (!IsSinglePathSegment(msgElements[2]))
                    {
                        FlexLog.WriteLine("HandleControlMessage : DEVINIT : Bad Device ID : " + msg,
                            FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,DEVINIT : Bad Device ID : " + msg + ";");
                    }
                    DeviceID = msgElements[2];
                    FlexLog.WriteLine("HandleControlMessage : DEVINIT : " + DeviceID, FlexLog.LogLevel.INFO, DeviceID);

                    // DeviceID is set before the path is built. The device directory is the
                    // storage root, then a backslash, then the device ID, then another backslash;
                    // a root of "D:\data" and ID "D7" give "D:\data\D7\". DeviceID and this path
                    // are already changed if an address check below sends a NAK.
                    sDeviceDirPath = DetermineOutputPath();
                    if (!sDeviceDirPath.EndsWith("\\"))
                        sDeviceDirPath += "\\";
                    sDeviceDirPath += DeviceID;
                    sDeviceDirPath += "\\";
                    FlexLog.WriteLine("File outpath will be " + sDeviceDirPath, FlexLog.LogLevel.INFO, DeviceID);


                    // gather our own IP address that was used for this connection
                    // for later sending
                    string[] strs1 = msgElements[4].Split('.');
                    // Each address must split into at least four dot-separated parts. "10.0.0" is
                    // refused, and "10.0.0.5.9" keeps only its first four parts. A non-numeric
                    // part or a value above 255 makes byte.Parse throw, and that exception leaves
                    // this method.
                    if (strs1.Length < 4)
                    {
                        FlexLog.WriteLine("HandleControlMessage : DEVINIT : Bad IP Address 1 : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,DEVINIT : Bad IP Address 1 : " + msg + ";");
                    }

                    Byte[] bytes1 = new byte[4];
                    bytes1[0] = byte.Parse(strs1[0]);
                    bytes1[1] = byte.Parse(strs1[1]);
                    bytes1[2] = byte.Parse(strs1[2]);
                    bytes1[3] = byte.Parse(strs1[3]);

                    IPAddress tempIPAddress = new IPAddress(bytes1);
                    // IPAddress compares by value, so a device that sends DEVINIT again with the
                    // same addresses does not add duplicates to IPAddresses.
                    if (!IPAddresses.Contains(tempIPAddress))
                    {
                        IPAddresses.Add(tempIPAddress);
                    }

                    string[] strs2 = msgElements[5].Split('.');
                    if (strs2.Length < 4)
                    {
                        FlexLog.WriteLine("HandleControlMessage : DEVINIT : Bad IP Address 2 : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,DEVINIT : Bad IP Address 2 : " + msg + ";");
                    }
                    Byte[] bytes2 = new byte[4];
                    bytes2[0] = byte.Parse(strs2[0]);
                    bytes2[1] = byte.Parse(strs2[1]);
                    bytes2[2] = byte.Parse(strs2[2]);
                    bytes2[3] = byte.Parse(strs2[3]);

                    tempIPAddress = new IPAddress(bytes2);
                    if (!IPAddresses.Contains(tempIPAddress))
                    {
                        IPAddresses.Add(tempIPAddress);
                    }

                    string[] strs3 = msgElements[6].Split('.');
                    if (strs3.Length < 4)
                    {
                        FlexLog.WriteLine("HandleControlMessage : DEVINIT : Bad IP Address 3 : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,DEVINIT : Bad IP Address 3 : " + msg + ";");
                    }

                    Byte[] bytes3 = new byte[4];
                    bytes3[0] = byte.Parse(strs3[0]);
                    bytes3[1] = byte.Parse(strs3[1]);
                    bytes3[2] = byte.Parse(strs3[2]);
                    bytes3[3] = byte.Parse(strs3[3]);

                    tempIPAddress = new IPAddress(bytes3);
                    if (!IPAddresses.Contains(tempIPAddress))
                    {
                        IPAddresses.Add(tempIPAddress);
                    }


                    // Whether the device directory exists decides between a first sign-on and a
                    // reconnect. Only a reconnect tries to restore the last batch and sub-batch
                    // from their XML files.
                    DirectoryInfo deviceDirInfo = new DirectoryInfo(sDeviceDirPath);

                    // if the Device Directory doesn't exist, create it
                    if (!deviceDirInfo.Exists)
                    {
                        try
                        {
                            // If the directory cannot be created, the reply is a NAK. Nothing is
                            // written and SignedOn is left unchanged.
                            deviceDirInfo.Create();
                        }
                        catch (Exception e)
                        {
                            FlexLog.WriteLine("Error HandleControlMessage : DEVINIT : dir create : " + e.Message,
                             FlexLog.LogLevel.ERROR, DeviceID);
                            return ("NAK,DEVINIT : Cannot create directory;");
                        }
                        // For a new device the sign-on time is recorded first, so the device XML
                        // written next carries it. No batch columns are written unless a batch
                        // happens to be active.
                        SignedOn = DateTime.Now;
                        WriteDeviceDatXML();
                        Thread.Sleep(10); // adding this because we were having some issues writing the file after just creating the directory
                    }
                    else  // the folder is there, this is reconnect to an existing directory
                    {
                        // lets see if we can recover the batch that we were in (if any) so that we can write to it. and subbatch
                        bool bAllGood = true;

                        // there may be multiple files in here
                        // we need to parse the xml batch file for the ID and attach it to the proper property
                        try
                        {
                            // The newest batch directory is chosen by creation time. If the
                            // directories were created at 09:00 and at 10:00, the 10:00 one is
                            // taken. An empty device directory leaves ActiveBatch as it was.
                            string[] fileArray = Directory.GetDirectories(sDeviceDirPath);
                            if (fileArray.Count() > 0) // no files, no batch
                            {
                                var query2 = fileArray.OrderBy(dir => Directory.GetCreationTime(dir));
                                string actualBatchDir = query2.Last<string>(); // get the last one
                                // Takes the first *.xml file in whatever order GetFiles returns. A
                                // batch directory holds only BatchNumber.xml plus sub-batch
                                // folders, so that is normally the batch file.
                                string[] batchArray = Directory.GetFiles(actualBatchDir, "*.xml");
                                if (batchArray.Count() > 0) // no files, no batch
                                {
                                    DataSet ds = new DataSet();
                                    ds.ReadXml(batchArray[0]);
                                    // ParseBatchXml reuses ActiveBatch or adds a new one to
                                    // Batches. A batch whose file has an end time is ended at
                                    // once. An open one gets its directory and file path back, so
                                    // later writes go to the same place.
                                    this.ParseBatchXml(ds);
                                    // only a batch that has not ended resumes
                                    if (ActiveBatch.BatchEndTime != null)
                                        ActiveBatch.End();
                                    else
                                    {
                                    ActiveBatch.sBatchDirPath = actualBatchDir + "\\";
                                    ActiveBatch.sBatchInformationFilePath = batchArray[0];
                                    FlexLog.WriteLine(DeviceID + " :  Batch ReStarted : " + actualBatchDir,
                                     FlexLog.LogLevel.INFO, DeviceID);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            bAllGood = false;
                            FlexLog.WriteLine(DeviceID + " : Cannot retrieve Last Batch Info",
                             FlexLog.LogLevel.INFO, DeviceID);
                        }

                        // Search for the last subBatch, grab the xml and then
                        // grab the ID from the XML Subbatch file!
                        try
                        {
                            // Sub-batch recovery runs only when the batch step did not throw and a
                            // batch is active.
                            if (bAllGood && ActiveBatch != null)
                            {
                                string[] fileArray = Directory.GetDirectories(ActiveBatch.sBatchDirPath);
                                if (fileArray.Count() > 0) // no files, no subbatch
                                {
                                    // grab the last one
                                    var query2 = fileArray.OrderBy(dir => Directory.GetCreationTime(dir));
                                    // The sub-batch directory is also chosen by newest creation
                                    // time.
                                    string actSubBatchDir = query2.Last<string>();

                                    // get the first xml file that there should be only 1
                                    string[] xmlFileArray = Directory.GetFiles(actSubBatchDir, "*.xml");
                                    if (xmlFileArray.Count() > 0) // no files, no subbatch
                                    {
                                        // Sorting by creation time and taking the first file picks
                                        // the sub-batch file. STARTSUB writes SubBatchNumber.xml
                                        // before any valid, correction or notification XML can
                                        // exist in that directory, and raw images have no .xml
                                        // extension.
                                        var query = xmlFileArray.OrderBy(file => File.GetCreationTime(file));
                                        string actualSubBatchXmlFile = query.First<string>();

                                        DataSet ds = new DataSet();
                                        ds.ReadXml(actualSubBatchXmlFile);
                                        this.ParseSubBatchXml(ds);

                                        // Restoring both paths lets later images, valid-document
                                        // files and the ENDSUB snapshot land in the recovered
                                        // directory.
                                        ActiveBatch.ActiveSubBatch.sSubBatchDirPath = actSubBatchDir + "\\";
                                        ActiveBatch.ActiveSubBatch.sSubBatchInformationFilePath = actualSubBatchXmlFile;
                                        FlexLog.WriteLine(DeviceID + " : SubBatch ReStarted : " + actSubBatchDir,
                                            FlexLog.LogLevel.INFO, DeviceID);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            bAllGood = false;
                            FlexLog.WriteLine(DeviceID + " : Cannot retrieve Last subBatch Info",
                              FlexLog.LogLevel.INFO, DeviceID);
                        }

                        // The device file is rewritten after recovery, so its LastBatch and
                        // LastSubBatch columns reflect what was restored. This happens even when a
                        // recovery step logged a failure.
                        SignedOn = DateTime.Now;
                        WriteDeviceDatXML();
                    }
                    FlexLog.WriteLine("Device Connected : " + DeviceID, FlexLog.LogLevel.INFO, DeviceID);
                }
                else if (msgElements[1].Equals("COUNTVALUES"))
                {
                    // Both COUNTVALUES and DEVCFG return null. They send no reply, and any
                    // commands after them in the same string are skipped.
                    SendBatchTotals(msgElements);       // send the CAControlComms CountValues Message
                    return null;                        // because we don't want to send a response back to the machine
                }
                else if (msgElements[1].Equals("COUNTINGSTOPPED"))
                {
                    // The "falls on" handlers only raise a notification and then continue to the
                    // next command. The device gets "ACK;" if nothing later fails.
                    SendCountingStopped();              // send the CAControlComms CountingStopped Message
                    // falls on
                }
                else if (msgElements[1].Equals("COUNTINGSTARTED"))
                {
                    SendCountingStarted();              // send the CAControlComms CountingStarted Message
                    // falls on
                }
                else if (msgElements[1].Equals("MACHINESTATUS"))
                {
                    SendMachineStatus(msgElements);     // send the CAControlComms MachineStatus Message
                    // falls on
                }
                else if (msgElements[1].Equals("DEVCFG") ||
                        msgElements[1].Equals("DEVCFGEX"))
                {
                    // SendMachineCfg reads fixed field positions, so a short DEVCFG or DEVCFGEX
                    // throws IndexOutOfRangeException out of this method.
                    SendMachineCfg(msgElements);        // send the CAControlComms DevCfg or DevCfgEx Message
                    return null;                        // because we don't want to send a response back to the machine
                }
                else if (msgElements[1].Equals("READYTOFEEDSTATUS"))
                {
                    SendFeedStatusError(msgElements);   // send the CAControlComms ReadyToFeedStatus Message
                    // falls on
                }
                else if (msgElements[1].Equals("ERROR"))
                {
                    SendError(msgElements);             // send the CAControlComms Error Message
                    // falls on
                }
                else if (msgElements[1].Equals("ERRORCLEARED"))
                {
                    SendErrorCleared();                 // send the CAControlComms ErrorCleared Message
                    // falls on
                }
                else if (msgElements[1].Equals("POCKETCANCELLED"))
                {
                    SendPocketCancelled(msgElements);   // send the CAControlComms PocketCancelled Message
                    // falls on
                }
                else if (msgElements[1].Equals("DOCACCEPTED"))
                {
                    // SendDocumentConfirmation parses fields 2 and 6 as numbers. A non-numeric
                    // value throws, and no reply is sent either way.
                    SendDocumentConfirmation(msgElements);// send the CAControlComms DocumentConfirmation Message
                    return null;
                }
                else if (msgElements[1].Equals("DOCCONFIRMATION"))
                {
                    // Field 3 must be exactly "Enable", compared case-sensitively, to turn
                    // confirmation on. Any other text turns it off, and fewer than four fields
                    // throws.
                    if (msgElements[3] == "Enable")
                        this.confirmDocuments = true;
                    else
                        this.confirmDocuments = false;
                    // falls on
                }
                else if (msgElements[1].Equals("ACK", StringComparison.OrdinalIgnoreCase))
                {
                    // A device ACK or NAK gets no reply, and commands after it in the same string
                    // are skipped.
                    return null;
                }
                else if (msgElements[1].Equals("NAK", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                else if (msgElements[1].Equals("GETTIME"))
                {
                    // The reply uses local time in the pattern MM/dd/yyyy HH:mm:ss, wrapped as
                    // "SETTIME,<time>;". It is returned at once, so any command after GETTIME is
                    // skipped.
                    string tmpMsg = "SETTIME" + "," + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + ";";
                    FlexLog.WriteLine("GETTIME response = " + tmpMsg, FlexLog.LogLevel.VERBOSE, DeviceID);
                    return tmpMsg;
                }
                else if (msgElements[1].Equals("STARTBATCH") ||
                    msgElements[1].Equals("FORCEBATCH"))
                {
                    // make sure the batch list is in good shape anytime we craete a new one
                    this.TrimBatchList();

                    // The batch is captured after TrimBatchList has run. FORCEBATCH re-reads it
                    // after closing things, so the already-in-batch check sees the state left
                    // after the forced close.
                    BatchInProcess active = ActiveBatch;

                    // FORCEBATCH first closes an open sub-batch and then the batch, through
                    // recursive calls. Their replies are ignored and any exception is only logged.
                    // With no batch open, reading active.ActiveSubBatch throws into the first
                    // catch, and the ENDBATCH call then returns a NAK that is ignored.
                    if (msgElements[1].Equals("FORCEBATCH"))
                    {
                        FlexLog.WriteLine("HandleControlMessage : FORCEBATCH : " + DeviceID,
                         FlexLog.LogLevel.INFO, DeviceID);
                        try
                        {
                            if (active.ActiveSubBatch != null)
                            {
                                // "CONTROL,ENDSUB,,,,,-1" splits into seven fields. The empty
                                // field 3 makes the end time now, and field 6, "-1", parses as the
                                // document count, so the ENDSUB checks pass.
                                HandleControlMessage("CONTROL,ENDSUB,,,,,-1");
                            }
                        }
                        catch (Exception e)
                        {
                            FlexLog.WriteLine("Error forcing subbatch closed: " + e.Message,
                             FlexLog.LogLevel.ERROR, DeviceID);
                        }
                        try
                        {
                            // "CONTROL,ENDBATCH,,,,-1" splits into six fields, enough for
                            // ENDBATCH. Field 5, "-1", is the sub-batch count. This path also
                            // raises DeleteDataFromDisk for the forced batch's directory.
                            HandleControlMessage("CONTROL,ENDBATCH,,,,-1");
                            this.TrimBatchList();
                            active = ActiveBatch;
                        }
                        catch (Exception e)
                        {
                            FlexLog.WriteLine("Error forcing batch closed: " + e.Message,
                             FlexLog.LogLevel.ERROR, DeviceID);
                        }
                    }


                    FlexLog.WriteLine("HandleControlMessage : STARTBATCH : " + DeviceID,
                     FlexLog.LogLevel.INFO, DeviceID);

                    // The already-in-batch check comes before the length check, so even a
                    // malformed STARTBATCH gets ALREADYINBATCH while a batch is open.
                    if (active != null)
                    {
                        FlexLog.WriteLine("HandleControlMessage : STARTBATCH : already in batch : " + DeviceID,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,STARTBATCH," + (int)BatchRejection.ALREADYINBATCH + ";");
                    }

                    // STARTBATCH needs at least five fields: index 3 is the start time and index 4
                    // the batch number. Indices 5 to 8 are optional text fields, and index 9 is an
                    // optional integer flag.
                    if (msgElements.Length < 5)
                    {
                        FlexLog.WriteLine("HandleControlMessage : STARTBATCH : Bad Message : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,STARTBATCH," + (int)BatchRejection.BADMESSAGE + ";");
                    }

                    // let the client app decide if this batch should start, or not.
                    BatchRejection rsn = BatchStartEvent();
                    // The client's decision comes before any batch is created. A rejection goes
                    // back as "NAK,STARTBATCH,<numeric reason>;" and changes no state.
                    if (rsn != BatchRejection.OK)
                    {
                        return ("NAK,STARTBATCH," + (int)rsn + ";");
                    }

                    FlexLog.WriteLine(DeviceID + " Creating new batch", FlexLog.LogLevel.DEBUG, DeviceID);
                    // The batch is added to Batches before its fields are checked. The writes
                    // below go through ActiveBatch rather than this local, so they depend on
                    // ActiveBatch returning this new entry.
                    active = new BatchInProcess();
                    this.Batches.Add(active);

                    // get our fields out of the incoming xml elements
                    active.BatchStartTime = msgElements[3];
                    // An empty start time, or one that en-US rules cannot parse (for example
                    // "soon"), is replaced by the current time formatted with en-US rules.
                    if (active.BatchStartTime.Length == 0)
                        active.BatchStartTime = DateTime.Now.ToString(new CultureInfo("en-US"));
                    if (!DateTime.TryParse(active.BatchStartTime, new CultureInfo("en-US"), DateTimeStyles.None, out thisDate))
                        active.BatchStartTime = DateTime.Now.ToString(new CultureInfo("en-US"));

                    active.BatchNumber = msgElements[4];
                    // The batch number becomes the batch XML file name (BatchNumber + ".xml"), so
                    // it must be a non-empty single path segment. A bad number clears the start
                    // time and sends a NAK with INVALIDBATCHINFO.
                    if (active.BatchNumber.Length == 0 || !IsSinglePathSegment(active.BatchNumber))
                    {
                        active.BatchStartTime = "";
                        FlexLog.WriteLine("HandleControlMessage : STARTBATCH : Bad Batch Number : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,STARTBATCH," + (int)BatchRejection.INVALIDBATCHINFO + ";");
                    }
                    // Empty end time and count mark the batch as open. For an open batch
                    // WriteBatchDatXML writes the start time as LastUpdate.
                    active.BatchEndTime = "";
                    active.BatchSubBatchCount = "";

                    // An empty DeviceID is rejected as XCONNECTIONLOST, and the fields just set
                    // are cleared again.
                    if (DeviceID == "")
                    {
                        active.BatchNumber = "";
                        active.BatchStartTime = "";
                        FlexLog.WriteLine("HandleControlMessage : STARTBATCH : No Device ID",
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,STARTBATCH," + (int)BatchRejection.XCONNECTIONLOST + ";");
                    }

                    // The batch directory sits under the device directory, named by the current
                    // tick count with a trailing backslash, so each batch gets a new folder.
                    active.sBatchDirPath = sDeviceDirPath + DateTime.Now.Ticks + "\\";

                    // Optional text fields are taken only when the message is long enough; missing
                    // ones keep whatever value BatchInProcess starts with.
                    if (msgElements.Length > 5)
                        active.BatchTextFieldA = msgElements[5];

                    if (msgElements.Length > 6)
                        active.BatchTextFieldB = msgElements[6];

                    if (msgElements.Length > 7)
                        active.BatchTextFieldC = msgElements[7];

                    if (msgElements.Length > 8)
                        active.BatchTextFieldD = msgElements[8];

                    // Only an integer 0 in field 9 acts. Any other integer, or text that does not
                    // parse, is ignored.
                    if (msgElements.Length > 9 && Int32.TryParse(msgElements[9], out thisInt))
                    {
                        switch (thisInt)
                        {
                            case 0: active.Cancel(); break;     // for testing to cause devices to cancel batches instead of close.
                        }
                    }
                    // The batch file is written before the client hears of the batch, and the
                    // device file last, so the device file's LastBatch column names the new batch.
                    WriteBatchDatXML();
                    SendStartBatch(ActiveBatch.BatchNumber);            // send the START Batch Message up to the client app.
                    FlexLog.WriteLine(DeviceID + " : Starting Batch : " + active.BatchNumber,
                     FlexLog.LogLevel.INFO, DeviceID);
                    WriteDeviceDatXML();
                }
                else if (msgElements[1].Equals("STARTSUB") ||
                    msgElements[1].Equals("FORCESUB"))
                {
                    // when we force a sub, we really just want to close the existing one.
                    // we don't want to force a new batch to be created!

                    SubBatchInProcess active = null;
                    // Without an active batch this stays null, and the NOTINBATCH check below
                    // rejects the command.
                    if (ActiveBatch != null)
                        active = ActiveBatch.ActiveSubBatch;

                    // FORCESUB only closes an open sub-batch, through a synthetic ENDSUB with
                    // count -1, and then goes on as STARTSUB. With nothing open it behaves exactly
                    // like STARTSUB.
                    if (msgElements[1].Equals("FORCESUB"))
                    {
                        if (active != null)
                        {
                            FlexLog.WriteLine("HandleControlMessage : FORCESUB : " + DeviceID,
                             FlexLog.LogLevel.INFO, DeviceID);

                            // issue a endsub
                            HandleControlMessage("CONTROL,ENDSUB,,,,,-1");
                            active = ActiveBatch.ActiveSubBatch;
                        }
                    }


                    FlexLog.WriteLine("HandleControlMessage : STARTSUB : " + DeviceID,
                     FlexLog.LogLevel.INFO, DeviceID);

                    // Checks run in this order: already in a sub-batch, no batch, then too few
                    // fields. A malformed STARTSUB inside an open sub-batch therefore gets
                    // INSUBBATCH.
                    if (active != null)
                    {
                        FlexLog.WriteLine("HandleControlMessage : STARTSUB : already in subbatch : " + DeviceID,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,STARTSUB,INSUBBATCH;");
                    }

                    if (ActiveBatch == null)
                    {
                        FlexLog.WriteLine("HandleControlMessage : STARTSUB : not in batch : " + DeviceID,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,STARTSUB,NOTINBATCH;");
                    }

                    // STARTSUB needs at least six fields: index 3 is the start time and index 5
                    // the sub-batch number, while index 4 is not read. Indices 6 to 9 are optional
                    // text fields.
                    if (msgElements.Length < 6)
                    {
                        FlexLog.WriteLine("HandleControlMessage : STARTSUB : Bad Message : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,STARTSUB : Bad Message : " + msg + ";");
                    }

                    // StartNewSubBatch creates the sub-batch before its number is checked. The
                    // writes below reach it through ActiveBatch.ActiveSubBatch.
                    active = ActiveBatch.StartNewSubBatch();

                    // get our fields out of the incoming xml elements
                    active.SubBatchStartTime = msgElements[3];
                    // The start time uses the same fallback as for batches: an empty or
                    // unparseable value becomes the current en-US time.
                    if (active.SubBatchStartTime.Length == 0)
                        active.SubBatchStartTime = DateTime.Now.ToString(new CultureInfo("en-US"));
                    if (!DateTime.TryParse(active.SubBatchStartTime, new CultureInfo("en-US"), DateTimeStyles.None, out thisDate))
                        active.SubBatchStartTime = DateTime.Now.ToString(new CultureInfo("en-US"));

                    active.SubBatchNumber = msgElements[5];
                    // The sub-batch number names SubBatchNumber.xml in the sub-batch directory, so
                    // the same single-segment rule applies as for batch numbers.
                    if (active.SubBatchNumber.Length == 0 || !IsSinglePathSegment(active.SubBatchNumber))
                    {
                        active.SubBatchStartTime = "";
                        FlexLog.WriteLine("HandleControlMessage : STARTSUB : Bad SubBatch Number : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,STARTSUB : Bad SubBatch Number : " + msg + ";");
                    }
                    // Empty end time and count mark the sub-batch as open; WriteSubBatchDatXML
                    // then writes the start time as LastUpdate.
                    active.SubBatchEndTime = "";
                    active.SubBatchDocumentCount = "";

                    // make our file/directory names based on epoch time
                    active.sSubBatchDirPath = ActiveBatch.sBatchDirPath + DateTime.Now.Ticks + "\\";

                    // Text fields A to D come from indices 6 to 9 when present; fields E and F are
                    // not set from the message.
                    if (msgElements.Length > 6)
                        active.SubBatchTextFieldA = msgElements[6];

                    if (msgElements.Length > 7)
                        active.SubBatchTextFieldB = msgElements[7];

                    if (msgElements.Length > 8)
                        active.SubBatchTextFieldC = msgElements[8];

                    if (msgElements.Length > 9)
                        active.SubBatchTextFieldD = msgElements[9];

                    // The sub-batch file is written first, then the batch file. The client is
                    // notified next, and the device file, written last, gains its LastSubBatch
                    // column.
                    WriteSubBatchDatXML();
                    FlexLog.WriteLine(DeviceID + " : Starting SubBatch : " + active.SubBatchNumber,
                     FlexLog.LogLevel.INFO, DeviceID);
                    WriteBatchDatXML();
                    SendStartSub(ActiveBatch.BatchNumber, ActiveBatch.ActiveSubBatch.SubBatchNumber);
                    WriteDeviceDatXML();
                }
                else if (msgElements[1].Equals("ENDSUB"))
                {
                    // ENDSUB needs an open batch and an open sub-batch, in that order of checks,
                    // and at least seven fields. Index 3 is the end time and index 6 the document
                    // count; indices 4 and 5 are not read.
                    FlexLog.WriteLine("HandleControlMessage : ENDSUB : " + DeviceID,
                     FlexLog.LogLevel.INFO, DeviceID);

                    if (ActiveBatch == null)
                    {
                        FlexLog.WriteLine("HandleControlMessage : ENDSUB : not in Batch : " + DeviceID,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,ENDSUB,NOTINBATCH;");
                    }

                    if (ActiveBatch.ActiveSubBatch == null)
                    {
                        FlexLog.WriteLine("HandleControlMessage : ENDSUB : not in subbatch : " + DeviceID,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,ENDSUB,NOTINSUBBATCH;");
                    }

                    // Only the field count is checked here. Both used fields may be empty, since
                    // the end time falls back to now and an empty count is refused below.
                    if (msgElements.Length < 7)
                    {
                        FlexLog.WriteLine("HandleControlMessage : ENDSUB : Bad Message : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,ENDSUB : Bad Message : " + msg + ";");
                    }

                    ActiveBatch.ActiveSubBatch.SubBatchEndTime = msgElements[3];
                    if (ActiveBatch.ActiveSubBatch.SubBatchEndTime == null)
                        ActiveBatch.ActiveSubBatch.SubBatchEndTime = DateTime.Now.ToString(new CultureInfo("en-US"));

                    // An empty or unparseable end time is replaced by the current en-US time, so a
                    // sub-batch that passes these checks always gets a usable end time.
                    if (ActiveBatch.ActiveSubBatch.SubBatchEndTime.Length == 0)
                        ActiveBatch.ActiveSubBatch.SubBatchEndTime = DateTime.Now.ToString(new CultureInfo("en-US"));
                    if (!DateTime.TryParse(ActiveBatch.ActiveSubBatch.SubBatchEndTime, new CultureInfo("en-US"), DateTimeStyles.None, out thisDate))
                        ActiveBatch.ActiveSubBatch.SubBatchEndTime = DateTime.Now.ToString(new CultureInfo("en-US"));

                    // The count must be a non-empty integer; negative values such as the -1 from
                    // FORCESUB are accepted. A bad count resets the end time to "" so the
                    // sub-batch stays open, and the reply is a NAK.
                    ActiveBatch.ActiveSubBatch.SubBatchDocumentCount = msgElements[6];
                    if (ActiveBatch.ActiveSubBatch.SubBatchDocumentCount == null)
                    {
                        ActiveBatch.ActiveSubBatch.SubBatchEndTime = "";
                        FlexLog.WriteLine("HandleControlMessage : ENDSUB : Bad SubBatch Document Count : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,ENDSUB : Bad SubBatch Document Count : " + msg + ";");
                    }
                    if (ActiveBatch.ActiveSubBatch.SubBatchDocumentCount.Length == 0)
                    {
                        ActiveBatch.ActiveSubBatch.SubBatchEndTime = "";
                        FlexLog.WriteLine("HandleControlMessage : ENDSUB : Bad SubBatch Document Count : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,ENDSUB : Bad SubBatch Document Count : " + msg + ";");
                    }
                    if (!Int32.TryParse(ActiveBatch.ActiveSubBatch.SubBatchDocumentCount, out thisInt))
                    {
                        ActiveBatch.ActiveSubBatch.SubBatchEndTime = "";
                        FlexLog.WriteLine("HandleControlMessage : ENDSUB : Bad SubBatch Document Count : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,ENDSUB : Bad SubBatch Document Count : " + msg + ";");
                    }

                    // The sub-batch file is written with its end time, then the client is
                    // notified, then the batch and device files are written. All of this happens
                    // before End(), so the device file still names this sub-batch as LastSubBatch.
                    WriteSubBatchDatXML();
                    SendEndSub(ActiveBatch.BatchNumber, ActiveBatch.ActiveSubBatch.SubBatchNumber);
                    WriteBatchDatXML();
                    WriteDeviceDatXML();
                    // End() runs last, after every write that reads ActiveBatch.ActiveSubBatch, so
                    // those reads still find the sub-batch being closed.
                    ActiveBatch.ActiveSubBatch.End();
                }
                else if (msgElements[1].Equals("ENDBATCH"))
                {
                    // ENDBATCH is refused with no batch open and also while a sub-batch is open,
                    // so the device must send ENDSUB first. CANCELBATCH instead closes an open
                    // sub-batch itself.
                    FlexLog.WriteLine("HandleControlMessage : ENDBATCH : " + DeviceID,
                     FlexLog.LogLevel.INFO, DeviceID);

                    if (ActiveBatch == null)
                    {
                        FlexLog.WriteLine("HandleControlMessage : ENDBATCH : not in batch : " + DeviceID,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,ENDBATCH,NOTINBATCH;");
                    }

                    // An open sub-batch blocks ENDBATCH without closing it. Only FORCEBATCH sends
                    // the ENDSUB on the device's behalf.
                    if (ActiveBatch.ActiveSubBatch != null)
                    {
                        FlexLog.WriteLine("HandleControlMessage : ENDBATCH : still in subbatch : " + DeviceID,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,ENDBATCH,INSUBBATCH;");
                    }

                    // ENDBATCH needs at least six fields: index 3 is the end time and index 5 the
                    // sub-batch count; index 4 is not read.
                    if (msgElements.Length < 6)
                    {
                        FlexLog.WriteLine("HandleControlMessage : ENDBATCH : Bad Message : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,ENDBATCH : Bad Message : " + msg + ";");
                    }

                    ActiveBatch.BatchEndTime = msgElements[3];
                    if (ActiveBatch.BatchEndTime == null)
                        ActiveBatch.BatchEndTime = DateTime.Now.ToString(new CultureInfo("en-US"));

                    if (ActiveBatch.BatchEndTime.Length == 0)
                        ActiveBatch.BatchEndTime = DateTime.Now.ToString(new CultureInfo("en-US"));
                    if (!DateTime.TryParse(ActiveBatch.BatchEndTime, new CultureInfo("en-US"), DateTimeStyles.None, out thisDate))
                        ActiveBatch.BatchEndTime = DateTime.Now.ToString(new CultureInfo("en-US"));

                    // The sub-batch count follows the same rule as the ENDSUB document count: it
                    // must be a non-empty integer, and a failure clears the end time so the batch
                    // stays open.
                    ActiveBatch.BatchSubBatchCount = msgElements[5];
                    if (ActiveBatch.BatchSubBatchCount == null)
                    {
                        ActiveBatch.BatchEndTime = "";
                        FlexLog.WriteLine("HandleControlMessage : ENDBATCH : Bad SubBatch Count : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,ENDBATCH : Bad SubBatch Count : " + msg + ";");
                    }
                    if (ActiveBatch.BatchSubBatchCount.Length == 0)
                    {
                        ActiveBatch.BatchEndTime = "";
                        FlexLog.WriteLine("HandleControlMessage : ENDBATCH : Bad SubBatch Count : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,ENDBATCH : Bad SubBatch Count : " + msg + ";");
                    }
                    if (!Int32.TryParse(ActiveBatch.BatchSubBatchCount, out thisInt))
                    {
                        ActiveBatch.BatchEndTime = "";
                        FlexLog.WriteLine("HandleControlMessage : ENDBATCH : Bad SubBatch Count : " + msg,
                         FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,ENDBATCH : Bad SubBatch Count : " + msg + ";");
                    }

                    // The batch file gets its end time before the client is told. The device file
                    // is written while the batch is still active, so LastBatch keeps this batch's
                    // number.
                    WriteBatchDatXML();
                    SendEndBatch(ActiveBatch.BatchNumber);
                    WriteDeviceDatXML();
                    // The batch directory path is handed to DeleteDataFromDisk after its files are
                    // written and before End().
                    DeleteDataFromDisk(ActiveBatch.sBatchDirPath);
                    ActiveBatch.End();

                }// ping handler
                else if (msgElements[1].Equals("PING"))
                {
                    // PING only logs field 2 when it is present, and falls on to the ACK.
                    if (msgElements.Length > 2)
                    {
                        FlexLog.WriteLine("HandleControlMessage : PING : " + msgElements[2],
                         FlexLog.LogLevel.INFO, DeviceID);
                    }
                }
                else if (msgElements[1].Equals("VALDOC") ||
                    msgElements[1].Equals("VALDOCEX"))
                {
                    // The valid-documents file is written before the notification. Both use the
                    // same fields from index 3 on, which for VALDOCEX alternate between document
                    // number and serial number.
                    WriteValidDocumentsXML(msg);
                    SendValDoc(msgElements);                    // send the CAControlComms ValDoc Message
                }
                else if (msgElements[1].Equals("OCRCorrection"))
                {
                    WriteOCRCorrectionXML(msg);
                }
                else if (msgElements[1].Equals("DENOMCorrection"))
                {
                    WriteDENOMCorrectionXML(msg);
                }
                else if (msgElements[1].Equals("STARTVERIFY"))
                {
                    // VERIFY mode makes ProcessMessage drop routed images, and ENDVERIFY restores
                    // NORMAL mode. Neither command checks batch state.
                    CurrentMode = OperatingMode.VERIFY;
                }
                else if (msgElements[1].Equals("ENDVERIFY"))
                {
                    CurrentMode = OperatingMode.NORMAL;
                }
                else
                {
                    // ConfigChange is accepted with an ACK and changes nothing.
                    if (msgElements[1].Equals("ConfigChange"))
                    {
                        // nothing to do here
                    }
                    else if (msgElements[1].Equals("RESUMESUB"))
                    {
                        // RESUMESUB only checks that a batch and a sub-batch are open. It answers
                        // a bare "NAK;" when either is missing, and otherwise changes no state
                        // before the ACK.
                        if (ActiveBatch == null)
                            return ("NAK;");

                        if (ActiveBatch.ActiveSubBatch == null)
                            return ("NAK;");
                    }
                    else if (msgElements[1].Equals("SD_DETECTED"))
                    {
                        // SD_DETECTED is stored as an SDNotification file in the sub-batch
                        // directory, and no client notification is raised.
                        WriteSDNotificationXML(msg);
                    }
                    else if (msgElements[1].Equals("CANCELSUB"))
                    {
                        // CANCELSUB needs an open batch and sub-batch and at least three fields,
                        // and reads nothing from them. The sub-batch is closed with the current
                        // time, a document count of "0" and its canceled flag set.
                        FlexLog.WriteLine("HandleControlMessage : CANCELSUB : " + DeviceID,
                         FlexLog.LogLevel.INFO, DeviceID);

                        if (ActiveBatch == null)
                        {
                            FlexLog.WriteLine("HandleControlMessage : CANCELSUB : not in Batch : " + DeviceID,
                             FlexLog.LogLevel.ERROR, DeviceID);
                            return ("NAK,CANCELSUB,NOTINBATCH;");
                        }

                        if (ActiveBatch.ActiveSubBatch == null)
                        {
                            FlexLog.WriteLine("HandleControlMessage : CANCELSUB : not in subbatch : " + DeviceID,
                             FlexLog.LogLevel.ERROR, DeviceID);
                            return ("NAK,CANCELSUB,NOTINSUBBATCH;");
                        }

                        if (msgElements.Length < 3)
                        {
                            FlexLog.WriteLine("HandleControlMessage : CANCELSUB : Bad Message : " + msg,
                             FlexLog.LogLevel.ERROR, DeviceID);
                            return ("NAK,CANCELSUB : Bad Message : " + msg + ";");
                        }

                        // With the canceled flag written into the sub-batch file,
                        // ProcessDocumentFile and the XML processors later skip this sub-batch's
                        // data.
                        ActiveBatch.ActiveSubBatch.SubBatchEndTime =
                            DateTime.Now.ToString(new CultureInfo("en-US"));
                        ActiveBatch.ActiveSubBatch.SubBatchDocumentCount = "0";
                        ActiveBatch.ActiveSubBatch.Cancel();

                        // The write and notify order matches ENDSUB, including End() last, so the
                        // client sees an EndSub notification for a canceled sub-batch too.
                        this.WriteSubBatchDatXML();
                        this.SendEndSub(this.ActiveBatch.BatchNumber, this.ActiveBatch.ActiveSubBatch.SubBatchNumber);
                        this.WriteBatchDatXML();
                        this.WriteDeviceDatXML();
                        ActiveBatch.ActiveSubBatch.End();
                    }
                    else if (msgElements[1].Equals("CANCELBATCH"))
                    {
                        // CANCELBATCH closes an open sub-batch itself by issuing
                        // "CONTROL,CANCELSUB,," (four fields, enough for CANCELSUB). That
                        // recursive reply is ignored.
                        FlexLog.WriteLine("HandleControlMessage : CANCELBATCH : " + DeviceID,
                         FlexLog.LogLevel.INFO, DeviceID);

                        if (ActiveBatch == null)
                        {
                            FlexLog.WriteLine("HandleControlMessage : CANCELBATCH : not in batch : " + DeviceID,
                             FlexLog.LogLevel.ERROR, DeviceID);
                            return ("NAK,CANCELBATCH,NOTINBATCH;");
                        }


                        // The open sub-batch is logged as an error but still canceled. This runs
                        // before the length check, so even a malformed CANCELBATCH cancels the
                        // sub-batch.
                        if (ActiveBatch.ActiveSubBatch != null)
                        {
                            FlexLog.WriteLine("HandleControlMessage : CANCELBATCH : still in subbatch : " + DeviceID,
                             FlexLog.LogLevel.ERROR, DeviceID);
                            // issue a cancelsub implicitly
                            this.HandleControlMessage("CONTROL,CANCELSUB,,");
                        }

                        // Like CANCELSUB, only the field count is checked and no field is read.
                        if (msgElements.Length < 3)
                        {
                            FlexLog.WriteLine("HandleControlMessage : CANCELBATCH : Bad Message : " + msg,
                             FlexLog.LogLevel.ERROR, DeviceID);
                            return ("NAK,CANCELBATCH : Bad Message : " + msg + ";");
                        }

                        // The batch gets the current time, a sub-batch count of "0" and the
                        // canceled flag. UpdateBatchInformation later skips the database write for
                        // a canceled batch.
                        ActiveBatch.BatchEndTime = DateTime.Now.ToString(new CultureInfo("en-US"));
                        ActiveBatch.BatchSubBatchCount = "0";
                        ActiveBatch.Cancel();


                        // Same order as ENDBATCH, but DeleteDataFromDisk is not raised, so a
                        // canceled batch keeps its directory.
                        this.WriteBatchDatXML();
                        this.SendEndBatch(this.ActiveBatch.BatchNumber);
                        this.WriteDeviceDatXML();
                        ActiveBatch.End();
                    }
                    else
                    {
                        // Any verb not listed above rejects the message. Commands earlier in the
                        // same string have already taken effect.
                        FlexLog.WriteLine("HandleControlMessage : Unknown Message : " + msg,
                        FlexLog.LogLevel.ERROR, DeviceID);
                        return ("NAK,Bad Message : " + msg + ";");
                    }
                }
            }

            // Reached only when every command fell on, including an input made of empty segments
            // only.
            return ("ACK;");
        }

        /// <summary>
        /// Writes DeviceID.xml into the device directory. The table's columns change with state:
        /// LastBatch exists only when a batch is active, and LastSubBatch only when a sub-batch is
        /// too.
        /// </summary>
        private void WriteDeviceDatXML()
        {
            DataSet ds = new DataSet();

            try
            {
                // build a dataset of data and write it out to our xml file!
                // name the dataset.table
                ds.DataSetName = "root";

                DataTable dtDevice = new DataTable("Device");
                dtDevice.Columns.Add("DeviceID");
                // Adding the batch columns only when there is state keeps the row from holding
                // empty LastBatch or LastSubBatch values. ParseDeviceXml does not read either
                // column.
                if (ActiveBatch != null)
                {
                    dtDevice.Columns.Add("LastBatch");
                    if (ActiveBatch.ActiveSubBatch != null)
                        dtDevice.Columns.Add("LastSubBatch");
                }
                dtDevice.Columns.Add("DeviceType");
                dtDevice.Columns.Add("SignOnDate");
                dtDevice.Columns.Add("SocketLostDate");

                DataRow newRow = dtDevice.NewRow();
                newRow["DeviceID"] = DeviceID;
                if (ActiveBatch != null)
                {
                    newRow["LastBatch"] = ActiveBatch.BatchNumber;
                    if (ActiveBatch.ActiveSubBatch != null)
                        newRow["LastSubBatch"] = ActiveBatch.ActiveSubBatch.SubBatchNumber;
                }
                    
                newRow["DeviceType"] = DeviceType;
                // DateTime values go into string columns that were added without a type, so
                // DataTable stores their string form.
                newRow["SignOnDate"] = SignedOn;
                newRow["SocketLostDate"] = SignedOff;
                dtDevice.Rows.Add(newRow);


                ds.Tables.Add(dtDevice);
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("Error Creating Device XML Data : " + e.Message,
                 FlexLog.LogLevel.ERROR, DeviceID);
                return;
            }

            // write this dataset as a memory array through a stream, and send back the byte array.
            Stream xmlStream = new MemoryStream();
            // The dataset is serialized into memory, rewound, and copied into an array of exactly
            // the stream's length. A MemoryStream returns all its bytes in this single Read.
            ds.WriteXml(xmlStream);
            byte[] byteTemp = new byte[xmlStream.Length];
            xmlStream.Position = 0;
            xmlStream.Read(byteTemp, 0, byteTemp.Length);

            // Errors while building the dataset are logged and stop the write. Serialization or a
            // failing WriteDataToDisk handler is outside the try and would throw to the caller.
            WriteDataToDisk(sDeviceDirPath + DeviceID + ".xml", byteTemp);
        }

        /// <summary>
        /// Writes a one-row LearnData table: the kind, the document ID and the text data. The file
        /// name is path + kind name + tick count + ".xml", for example "...ACF&lt;ticks&gt;.xml".
        /// </summary>
        private void WriteLearnDatXML(string path, LearnData type, UInt32 id, string data)
        {
            DataSet ds = new DataSet();

            // build a dataset of data and write it out to our xml file!
            // name the dataset.table
            ds.DataSetName = "root";

            switch (type)
            {
                case LearnData.DENSITY:
                case LearnData.ACF:
                case LearnData.MAG:
                    break;
            }


            // The three columns have no type, so the enum and the UInt32 are stored as strings.
            DataTable dtLearn = new DataTable("LearnData");
            dtLearn.Columns.Add("Type");
            dtLearn.Columns.Add("ID");
            dtLearn.Columns.Add("Data");

            DataRow newRow = dtLearn.NewRow();
            newRow["Type"] = type;
            newRow["ID"] = id;
            newRow["Data"] = data;
            dtLearn.Rows.Add(newRow);

            ds.Tables.Add(dtLearn);

            // write this dataset as a memory array through a stream, and send back the byte array.
            Stream xmlStream = new MemoryStream();
            ds.WriteXml(xmlStream);
            byte[] byteTemp = new byte[xmlStream.Length];
            xmlStream.Position = 0;
            xmlStream.Read(byteTemp, 0, byteTemp.Length);
            // The path argument is concatenated directly, so it must end with a separator to put
            // the file inside that directory.
            WriteDataToDisk(path + Enum.GetName(typeof(LearnData), type) + DateTime.Now.Ticks.ToString() + ".xml", byteTemp);
        }

        /// <summary>
        /// Writes the active batch's current state to BatchNumber.xml in its directory. It is
        /// rewritten at start, at each sub-batch start and end, and at batch end or cancel, always
        /// under the same name.
        /// </summary>
        private void WriteBatchDatXML()
        {
            DataSet ds = new DataSet();

            try
            {
                // build a dataset of data and write it out to our xml file!
                // name the dataset.table
                ds.DataSetName = "root";

                DataTable dtBatch = new DataTable("Batch");
                dtBatch.Columns.Add("DeviceID");
                dtBatch.Columns.Add("StartTime");
                dtBatch.Columns.Add("EndTime");
                dtBatch.Columns.Add("SubBatchCount");
                dtBatch.Columns.Add("TextFieldA");
                dtBatch.Columns.Add("TextFieldB");
                dtBatch.Columns.Add("TextFieldC");
                dtBatch.Columns.Add("TextFieldD");
                dtBatch.Columns.Add("TextFieldE");
                dtBatch.Columns.Add("TextFieldF");
                dtBatch.Columns.Add("BatchNumber");
                dtBatch.Columns.Add("LastUpdate");
                dtBatch.Columns.Add("Canceled");

                DataRow newRow = dtBatch.NewRow();
                newRow["DeviceID"] = DeviceID;
                newRow["StartTime"] = ActiveBatch.BatchStartTime;
                newRow["EndTime"] = ActiveBatch.BatchEndTime;
                newRow["SubBatchCount"] = ActiveBatch.BatchSubBatchCount;
                newRow["TextFieldA"] = ActiveBatch.BatchTextFieldA;
                newRow["TextFieldB"] = ActiveBatch.BatchTextFieldB;
                newRow["TextFieldC"] = ActiveBatch.BatchTextFieldC;
                newRow["TextFieldD"] = ActiveBatch.BatchTextFieldD;
                newRow["TextFieldE"] = "";
                newRow["TextFieldF"] = "";
                newRow["BatchNumber"] = ActiveBatch.BatchNumber;
                // LastUpdate is the end time when one is set and otherwise the start time. Null
                // and "" both count as not set, so an open batch reports when it started.
                if (ActiveBatch.BatchEndTime == null)
                    newRow["LastUpdate"] = ActiveBatch.BatchStartTime;
                else if (ActiveBatch.BatchEndTime.Equals(""))
                    newRow["LastUpdate"] = ActiveBatch.BatchStartTime;
                else
                    newRow["LastUpdate"] = ActiveBatch.BatchEndTime;
                // The bool is written as "True" or "False", which Boolean.Parse in ParseBatchXml
                // reads back when the file is loaded or recovered.
                newRow["Canceled"] = ActiveBatch.IsCanceled;
 
                dtBatch.Rows.Add(newRow);


                ds.Tables.Add(dtBatch);
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("Error Creating Batch XML Data : " + e.Message,
                 FlexLog.LogLevel.ERROR, DeviceID);
                return;
            }

            // write this dataset as a memory array through a stream, and send back the byte array.
            Stream xmlStream = new MemoryStream();
            ds.WriteXml(xmlStream);
            byte[] byteTemp = new byte[xmlStream.Length];
            xmlStream.Position = 0;
            xmlStream.Read(byteTemp, 0, byteTemp.Length);

            // The file name is the batch number plus ".xml". DEVINIT recovery finds this file as
            // the *.xml in the newest batch directory.
            WriteDataToDisk(ActiveBatch.sBatchDirPath + ActiveBatch.BatchNumber + ".xml", byteTemp);
        }

        /// <summary>
        /// Field 2 is the batch number, 3 the unsorted count and 4 the check count. After those
        /// come currency and tally pairs. For example "CONTROL,COUNTVALUES,B1,3,2,USD,10,EUR,4"
        /// gives currencies [USD, EUR] and tallies [10, 4].
        /// </summary>
        private void SendBatchTotals(string[] msgElements)
        {
            string batchNumber = msgElements[2];
            string unsorted = msgElements[3];
            string checkCount = msgElements[4];
            List<string> currency = new List<string>();
            List<string> tally = new List<string>();
            // The loop steps by two from index 5. A trailing currency without its tally makes
            // msgElements[i + 1] throw IndexOutOfRangeException out of HandleControlMessage.
            for (var i = 5; i < msgElements.Length; i += 2)
            {
                currency.Add(msgElements[i]);
                tally.Add(msgElements[i + 1]);
            }

            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new CountValues(OperationMode.READY_TO_PROCESS, batchNumber, unsorted, checkCount, currency, tally));
            }
        }

        /// <summary>
        /// Fields 2, 3 and 4 are passed through as text in that order; fewer than five fields
        /// throws.
        /// </summary>
        private void SendMachineStatus(string[] msgElements)
        {
            string mode = msgElements[2];
            string errorType = msgElements[3];
            string errorCode = msgElements[4];
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new MachineStatus(OperationMode.READY, mode, errorType, errorCode));
            }
        }

        /// <summary>
        /// DEVCFG passes indices 2 to 10 and needs at least 11 fields. DEVCFGEX needs at least 33.
        /// </summary>
        private void SendMachineCfg(string[] msgElements)
        {
            if (msgElements[1].Equals("DEVCFG"))
            {
                if (ApplicationMessageEvent != null)
                {
                    ApplicationMessageEvent(new DevCfg(OperationMode.READY,
                                                        msgElements[2],
                                                        msgElements[3],
                                                        msgElements[4],
                                                        msgElements[5],
                                                        msgElements[6],
                                                        msgElements[7],
                                                        msgElements[8],
                                                        msgElements[9],
                                                        msgElements[10]));
                }
            }
            else if (msgElements[1].Equals("DEVCFGEX"))
            {
                if (ApplicationMessageEvent != null)
                {
                    // DEVCFGEX passes 26 values: indices 2 to 6, 8 to 12, 14 to 18, 20 to 24 and
                    // 26 to 30, then 32. Indices 7, 13, 19, 25 and 31 are skipped, so adding a
                    // constructor argument means keeping this pattern in step.
                    ApplicationMessageEvent(new DevCfgEx(OperationMode.READY,
                                                            msgElements[2],
                                                            msgElements[3],
                                                            msgElements[4],
                                                            msgElements[5],
                                                            msgElements[6],
                                                            msgElements[8],
                                                            msgElements[9],
                                                            msgElements[10],
                                                            msgElements[11],
                                                            msgElements[12],
                                                            msgElements[14],
                                                            msgElements[15],
                                                            msgElements[16],
                                                            msgElements[17],
                                                            msgElements[18],
                                                            msgElements[20],
                                                            msgElements[21],
                                                            msgElements[22],
                                                            msgElements[23],
                                                            msgElements[24],
                                                            msgElements[26],
                                                            msgElements[27],
                                                            msgElements[28],
                                                            msgElements[29],
                                                            msgElements[30],
                                                            msgElements[32]));
                }
            }
        }

        /// <summary>
        /// Only field 2 is forwarded; any further error fields are ignored.
        /// </summary>
        private void SendError(string[] msgElements)
        {
            string errCode = msgElements[2];
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new Error(OperationMode.READY, errCode));
            }
        }

        /// <summary>
        /// Fields 2 and 3 are forwarded as the error type and code.
        /// </summary>
        private void SendFeedStatusError(string[] msgElements)
        {
            string errType = msgElements[2];
            string errCode = msgElements[3];
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new ReadyToFeedStatus(OperationMode.READY, errType, errCode));
            }
        }

        private void SendErrorCleared()
        {
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new ErrorCleared(OperationMode.READY));
            }
        }

        /// <summary>
        /// Field 2 is forwarded as text; no check is made that it is a number.
        /// </summary>
        private void SendPocketCancelled(string[] msgElements)
        {
            string pocketNum = msgElements[2];
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new PocketCancelled(OperationMode.READY, pocketNum));
            }
        }

        /// <summary>
        /// Field 2 must parse as a UInt32 and field 6 as an Int32. A failed parse throws before any
        /// event is raised. Field 3 is not read.
        /// </summary>
        private void SendDocumentConfirmation(string[] msgElements)
        {
            uint seqNum = UInt32.Parse(msgElements[2]);
            string action = msgElements[4];
            string code = msgElements[5];
            int confThresh = Int32.Parse(msgElements[6]);
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new DocumentConfirmation(seqNum, action, code, confThresh));
            }
        }

        /// <summary>
        /// Copies every field from index 3 on. For VALDOCEX the list therefore holds document
        /// numbers and serial numbers alternating, as WriteValidDocumentsXML pairs them.
        /// </summary>
        private void SendValDoc(string[] msgElements)
        {
            List<string> docInfo = new List<string>();
            for (int i = 3; i < msgElements.Length; i++)
            {
                docInfo.Add(msgElements[i]);
            }
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new ValDoc(OperationMode.READY_TO_PROCESS, docInfo));
            }
        }

        /// <summary>
        /// The batch, sub-batch and count notifications are raised with READY_TO_PROCESS, while the
        /// status, error and raw-image ones use READY.
        /// </summary>
        private void SendStartBatch(string batchNumber)
        {
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new StartBatch(OperationMode.READY_TO_PROCESS, batchNumber));
            }
        }

        private void SendCountingStarted()
        {
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new CountingStarted(OperationMode.READY));
            }
        }

        private void SendCountingStopped()
        {
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new CountingStopped(OperationMode.READY_TO_PROCESS));
            }
        }

        private void SendEndBatch(string batchNumber)
        {
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new EndBatch(OperationMode.READY_TO_PROCESS, batchNumber));
            }
        }

        private void SendEndSub(string batchNumber, string subBatchNumber)
        {
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new EndSub(OperationMode.READY_TO_PROCESS, batchNumber, subBatchNumber));
            }
        }

        private void SendStartSub(string batchNumber, string subBatchNumber)
        {
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new StartSub(OperationMode.READY_TO_PROCESS, batchNumber, subBatchNumber));
            }
        }

        /// <summary>
        /// The same byte array that was written to disk is forwarded, header included, with the
        /// sequence number already read from it.
        /// </summary>
        private void SendRawDocument(byte[] image, UInt32 seqNum)
        {
            if (ApplicationMessageEvent != null)
            {
                ApplicationMessageEvent(new RawDocument(OperationMode.READY, image, seqNum));
            }
        }

        /// <summary>
        /// Writes the active sub-batch's state to SubBatchNumber.xml in its directory, with the
        /// parent batch number in the BatchID column. The column layout mirrors the batch file,
        /// with DocumentCount in place of SubBatchCount.
        /// </summary>
        private void WriteSubBatchDatXML()
        {
            DataSet ds = new DataSet();

            try
            {
                // build a dataset of data and write it out to our xml file!
                // name the dataset.table
                ds.DataSetName = "root";

                DataTable dtBatch = new DataTable("SubBatch");
                dtBatch.Columns.Add("DeviceID");
                dtBatch.Columns.Add("BatchID");
                dtBatch.Columns.Add("StartTime");
                dtBatch.Columns.Add("EndTime");
                dtBatch.Columns.Add("DocumentCount");
                dtBatch.Columns.Add("TextFieldA");
                dtBatch.Columns.Add("TextFieldB");
                dtBatch.Columns.Add("TextFieldC");
                dtBatch.Columns.Add("TextFieldD");
                dtBatch.Columns.Add("TextFieldE");
                dtBatch.Columns.Add("TextFieldF");
                dtBatch.Columns.Add("SubBatchNumber");
                dtBatch.Columns.Add("LastUpdate");
                dtBatch.Columns.Add("Canceled");

                DataRow newRow = dtBatch.NewRow();
                newRow["DeviceID"] = DeviceID;
                newRow["BatchID"] = ActiveBatch.BatchNumber;
                newRow["StartTime"] = ActiveBatch.ActiveSubBatch.SubBatchStartTime;
                newRow["EndTime"] = ActiveBatch.ActiveSubBatch.SubBatchEndTime;
                newRow["DocumentCount"] = ActiveBatch.ActiveSubBatch.SubBatchDocumentCount;
                newRow["TextFieldA"] = ActiveBatch.ActiveSubBatch.SubBatchTextFieldA;
                newRow["TextFieldB"] = ActiveBatch.ActiveSubBatch.SubBatchTextFieldB;
                newRow["TextFieldC"] = ActiveBatch.ActiveSubBatch.SubBatchTextFieldC;
                newRow["TextFieldD"] = ActiveBatch.ActiveSubBatch.SubBatchTextFieldD;
                newRow["TextFieldE"] = "";
                newRow["TextFieldF"] = "";
                newRow["SubBatchNumber"] = ActiveBatch.ActiveSubBatch.SubBatchNumber;
                // SubBatchEndTime must be non-null here. A null value throws inside the try, which
                // is logged, and no file is written; every control path shown sets it to "" or to
                // a time first.
                if (ActiveBatch.ActiveSubBatch.SubBatchEndTime.Equals(""))
                    newRow["LastUpdate"] = ActiveBatch.ActiveSubBatch.SubBatchStartTime;
                else
                    newRow["LastUpdate"] = ActiveBatch.ActiveSubBatch.SubBatchEndTime;
                newRow["Canceled"] = ActiveBatch.ActiveSubBatch.IsCanceled;

                dtBatch.Rows.Add(newRow);


                ds.Tables.Add(dtBatch);
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("Error writing SubBatch Data XML File : " + e.Message,
                 FlexLog.LogLevel.ERROR, DeviceID);
                return;
            }

            // write this dataset as a memory array through a stream, and send back the byte array.
            Stream xmlStream = new MemoryStream();
            ds.WriteXml(xmlStream);
            byte[] byteTemp = new byte[xmlStream.Length];
            xmlStream.Position = 0;
            xmlStream.Read(byteTemp, 0, byteTemp.Length);
            
            // The name repeats on each rewrite, which lets DEVINIT recovery find this as the
            // oldest XML file in the sub-batch directory.
            WriteDataToDisk(ActiveBatch.ActiveSubBatch.sSubBatchDirPath + 
                                ActiveBatch.ActiveSubBatch.SubBatchNumber + ".xml", byteTemp);
        }

        /// <summary>
        /// Builds one row per document number from field 3 onward and marks each one as validated
        /// on the active sub-batch. The message has already been scrubbed by HandleControlMessage,
        /// and field 2 is not read.
        /// </summary>
        private void WriteValidDocumentsXML(string messageIn)
        {
            var msgs = messageIn.Split(',');
            bool withSN = false;

            // HandleControlMessage has already checked that there are at least two fields, so
            // msgs[1] exists before the length check below.
            if(msgs[1].Equals("VALDOCEX"))
                withSN = true;

            if (msgs.Length < 4)
            {
                FlexLog.WriteLine("WriteValidDocumentsXML : Bad Message : " + messageIn,
                 FlexLog.LogLevel.ERROR, DeviceID);
                return;
            }
            try
            {
                DataSet ds = new DataSet();

                // build a dataset of data and write it out to our xml file!
                // name the dataset.table
                ds.DataSetName = "root";

                DataTable dtValDocs = new DataTable("ValidDocuments");
                dtValDocs.Columns.Add("DeviceID");
                dtValDocs.Columns.Add("BatchNumber");
                dtValDocs.Columns.Add("SubbatchNumber");
                dtValDocs.Columns.Add("DocumentNumber");

                if (withSN)
                    dtValDocs.Columns.Add("SerialNumber");

                // VALDOC: "CONTROL,VALDOC,x,12,13,14" gives rows 12, 13 and 14. VALDOCEX pairs
                // each number with the next field, so "CONTROL,VALDOCEX,x,12,SN1,13," gives row 12
                // with "SN1" and row 13 with an empty serial.
                for (int i = 3; i < msgs.Length; i++)
                {
                    DataRow newRow = dtValDocs.NewRow();
                    newRow["DeviceID"] = DeviceID;
                    newRow["BatchNumber"] = ActiveBatch.BatchNumber.ToString();
                    newRow["SubBatchNumber"] = ActiveBatch.ActiveSubBatch.SubBatchNumber.ToString();
                    newRow["DocumentNumber"] = msgs[i];

                    string documentNumber = msgs[i];
                    if (withSN)
                    {
                        newRow["SerialNumber"] = String.Empty;
                        // Moving i inside the loop consumes the serial field, so the next pass
                        // starts at the following document number. A missing last serial leaves
                        // String.Empty.
                        i++;
                        if (i < msgs.Length && msgs[i].Length > 0)
                        {
                            newRow["SerialNumber"] = msgs[i];
                        }
                    }

                    dtValDocs.Rows.Add(newRow);

                    // Each number must parse as a UInt32. A bad one throws into the catch, after
                    // earlier rows have already been marked validated, and then no file is
                    // written.
                    ActiveBatch.ActiveSubBatch.AddDocumentValidated(UInt32.Parse(documentNumber));
                }

                ds.Tables.Add(dtValDocs);

                // write this dataset as a memory array through a stream, and send back the byte array.
                Stream xmlStream = new MemoryStream();
                ds.WriteXml(xmlStream);
                byte[] byteTemp = new byte[xmlStream.Length];
                xmlStream.Position = 0;
                xmlStream.Read(byteTemp, 0, byteTemp.Length);

                // The file name is "valid" plus the tick count, so each VALDOC message adds a new
                // file. LoadFile later recognizes it by its ValidDocuments table.
                WriteDataToDisk(ActiveBatch.ActiveSubBatch.sSubBatchDirPath + "valid" + DateTime.Now.Ticks.ToString() + ".xml", byteTemp);
            }
            catch (Exception)
            {
                FlexLog.WriteLine("WriteValidDocumentsXML : FAILED : " + messageIn,
                 FlexLog.LogLevel.ERROR, DeviceID);
                return;
            }
        }


        /// <summary>
        /// Returns the storage root for device directories, read from the value StoragePath0 under
        /// a fixed HKLM key. The result is "c:\temp" when the value is missing or empty, or when
        /// the key cannot be opened.
        /// </summary>
        private string DetermineOutputPath()
        {
            string path = "";

            //Check the registry for the storage path
            try
            {
                // OpenSubKey returns null for a missing key, and the next line then throws into
                // the catch, leaving path "". GetValue's default covers only a missing value, and
                // a non-string value makes the cast throw.
                Microsoft.Win32.RegistryKey StoragePathKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\LanviTo\\VELLENO\\Receiver\\StoragePaths");
                path = (string)StoragePathKey.GetValue("StoragePath0", "c:\\temp");
                FlexLog.WriteLine("output path is " + path,
                    FlexLog.LogLevel.VERBOSE, DeviceID);
            }
            catch (Exception e)
            {
                string message = string.Format("Registry Key StoragePath Missing: {0}", e);
                FlexLog.WriteLine(message,
                 FlexLog.LogLevel.VERBOSE, DeviceID);
            }

            // Both the catch path and an empty registry string end here, so the caller always gets
            // a non-empty root.
            if (path.Length == 0)
            {
                path = "c:\\temp";
                FlexLog.WriteLine("The \"StoragePath\" Registry Key is Missing. Output will be " + path,
                    FlexLog.LogLevel.ERROR, DeviceID);
            }
            return (path);
        }

        #endregion

        #region XMLParsing

        /// <summary>
        /// Reads only the first row of the Device table. Each column that is present replaces the
        /// current field, and missing columns leave the fields as they were.
        /// </summary>
        private bool ParseDeviceXml(DataSet ds)
        {
            try
            {
                DataTable dtDevice = ds.Tables["Device"];

                if (dtDevice.Columns.Contains("DeviceID"))
                {
                    // Rows[0] throws when the table has no rows; the catch reports that as false.
                    DeviceID = dtDevice.Rows[0].ItemArray[dtDevice.Columns.IndexOf("DeviceID")].ToString();
                }

                if (dtDevice.Columns.Contains("DeviceType"))
                {
                    DeviceType = dtDevice.Rows[0].ItemArray[dtDevice.Columns.IndexOf("DeviceType")].ToString();
                }

                if (dtDevice.Columns.Contains("SignOnDate"))
                {
                    // DateTime.Parse uses the current culture, and a date it cannot read fails the
                    // whole parse. DeviceID and DeviceType may already have been replaced by then.
                    SignedOn = DateTime.Parse(dtDevice.Rows[0].ItemArray[dtDevice.Columns.IndexOf("SignOnDate")].ToString());
                }

                if (dtDevice.Columns.Contains("SocketLostDate"))
                {
                    SignedOff = DateTime.Parse(dtDevice.Rows[0].ItemArray[dtDevice.Columns.IndexOf("SocketLostDate")].ToString());
                }
                return (true);
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("failed parsing device XML " + e.Message,
                 FlexLog.LogLevel.ERROR, DeviceID);
                return (false);
            }
        }

        /// <summary>
        /// Looks up the device row by DeviceID and writes the device fields with the current batch
        /// ID. The database call's result is the method's result, and an exception gives false.
        /// </summary>
        private bool UpdateDeviceInformation()
        {
            try
            {
                return (Database.SetDeviceInfo(Database.FindDevice(DeviceID), DeviceID, DeviceType, i64CurrentBatch, SignedOn, SignedOff));
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("Error Processing device info file " + e.Message,
                 FlexLog.LogLevel.WARNING, DeviceID);
                return false;
            }
        }

        /// <summary>
        /// Fills ActiveBatch from the first Batch row, creating and adding a new batch when none is
        /// active. Fields are copied only when the row's DeviceID equals the adapter's, but a
        /// mismatch still returns true.
        /// </summary>
        private bool ParseBatchXml(DataSet ds)
        {
            try
            {
                // TrimBatchList runs before ActiveBatch is read, as it does in STARTBATCH, so
                // ActiveBatch is taken from the trimmed list.
                this.TrimBatchList();
                BatchInProcess batch = ActiveBatch;

                // if not then create a new one!
                if (batch == null)
                {
                    batch = new BatchInProcess();
                    this.Batches.Add(batch);
                }

                DataTable dtBatch = ds.Tables["Batch"];
                string readDevice = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("DeviceID")].ToString();
                // A file with no DeviceID column gives IndexOf -1 on the line above, which throws
                // and returns false.
                if (readDevice.Equals(DeviceID))
                {
                    if (dtBatch.Columns.Contains("StartTime"))
                    {
                        batch.BatchStartTime = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("StartTime")].ToString();
                    }
                    if (dtBatch.Columns.Contains("EndTime"))
                    {
                        string tmpEndTime = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("EndTime")].ToString();
                        FlexLog.WriteLine("EndTime = ->" + tmpEndTime + "<-", FlexLog.LogLevel.DEBUG, this.DeviceID);
                        // An end time of length 0 or 1 becomes null, meaning open. Both "" and a
                        // single stray character count as no end time, and UpdateBatchInformation
                        // then returns false.
                        if (tmpEndTime.Length > 1)
                            batch.BatchEndTime = tmpEndTime;
                        else
                            batch.BatchEndTime = null;
                    }
                    if (dtBatch.Columns.Contains("BatchNumber"))
                    {
                        batch.BatchNumber = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("BatchNumber")].ToString();
                    }
                    if (dtBatch.Columns.Contains("SubBatchCount"))
                    {
                        batch.BatchSubBatchCount = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("SubBatchCount")].ToString();
                    }
                    if (dtBatch.Columns.Contains("TextFieldA"))
                    {
                        batch.BatchTextFieldA = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("TextFieldA")].ToString();
                    }
                    if (dtBatch.Columns.Contains("TextFieldB"))
                    {
                        batch.BatchTextFieldB = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("TextFieldB")].ToString();
                    }
                    if (dtBatch.Columns.Contains("TextFieldC"))
                    {
                        batch.BatchTextFieldC = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("TextFieldC")].ToString();
                    }
                    if (dtBatch.Columns.Contains("TextFieldD"))
                    {
                        batch.BatchTextFieldD = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("TextFieldD")].ToString();
                    }
                    if (dtBatch.Columns.Contains("TextFieldE"))
                    {
                        batch.BatchTextFieldE = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("TextFieldE")].ToString();
                    }
                    if (dtBatch.Columns.Contains("TextFieldF"))
                    {
                        batch.BatchTextFieldF = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("TextFieldF")].ToString();
                    }
                    if (dtBatch.Columns.Contains("Canceled"))
                    {
                        // Canceled must read "True" or "False" in any letter case. Anything else
                        // throws, and the catch returns false after the earlier fields were
                        // already copied.
                        batch.SetCancelState = Boolean.Parse(dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("Canceled")].ToString());
                    }
                }
                return (true);
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("failed parsing batch XML " + e.Message,
                 FlexLog.LogLevel.ERROR, DeviceID);
                return false;
            }
        }

        /// <summary>
        /// Writes a batch that is not canceled to the database and keeps the returned ID in
        /// i64CurrentBatch. The result says whether the batch has an end time, not whether the
        /// write succeeded; only an exception gives false.
        /// </summary>
        private bool UpdateBatchInformation()
        {
            try
            {
                // if the batch isn't canceled then update it.
                if (!ActiveBatch.IsCanceled)
                {
                    // The ID is looked up only while i64CurrentBatch is 0. After that the cached
                    // value is passed to SetBatchInfo and replaced by its return value.
                    if (i64CurrentBatch == 0)
                        i64CurrentBatch = Database.FindBatch(DeviceID, ActiveBatch.BatchNumber, ActiveBatch.BatchStartTime);

                    string[] bfields = { ActiveBatch.BatchTextFieldA, ActiveBatch.BatchTextFieldB, ActiveBatch.BatchTextFieldC, ActiveBatch.BatchTextFieldD, ActiveBatch.BatchTextFieldE, ActiveBatch.BatchTextFieldF };
                    i64CurrentBatch = Database.SetBatchInfo(DeviceID, i64CurrentBatch, ActiveBatch.BatchNumber, ActiveBatch.BatchStartTime, ActiveBatch.BatchEndTime,
                        ActiveBatch.BatchSubBatchCount, bfields);
                    FlexLog.WriteLine("Batch data set batchid = " + i64CurrentBatch, FlexLog.LogLevel.INFO, DeviceID);
                }

                // Canceled batches skip the database, yet still report true once they have an end
                // time.
                return ActiveBatch.BatchEndTime != null;
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("Error Processing batch information " + e.Message,
                 FlexLog.LogLevel.WARNING, DeviceID);
                return false;
            }
        }

        /// <summary>
        /// Same pattern as ParseBatchXml for the first SubBatch row. An ActiveBatch must exist,
        /// because a null one throws and gives false.
        /// </summary>
        private bool ParseSubBatchXml(DataSet ds)
        {
            try
            {
                DataTable dtBatch = ds.Tables["SubBatch"];
                // Reuses the open sub-batch, or starts one through StartNewSubBatch, so loading a
                // sub-batch file can itself open a sub-batch.
                SubBatchInProcess subBatch = ActiveBatch.ActiveSubBatch;

                // if not then create a new one!
                if (subBatch == null)
                {
                    subBatch = ActiveBatch.StartNewSubBatch();
                }

                string readDevice = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("DeviceID")].ToString();
                if (readDevice.Equals(DeviceID))
                {
                    if (dtBatch.Columns.Contains("StartTime"))
                    {
                        subBatch.SubBatchStartTime = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("StartTime")].ToString();
                    }
                    if (dtBatch.Columns.Contains("EndTime"))
                    {
                        string tmpEndTime = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("EndTime")].ToString();
                        // End times of length 0 or 1 become null, and UpdateSubBatchInformation
                        // then returns false.
                        if (tmpEndTime.Length > 1)
                            subBatch.SubBatchEndTime = tmpEndTime;
                        else
                            subBatch.SubBatchEndTime = null;
                    }
                    if (dtBatch.Columns.Contains("SubBatchNumber"))
                    {
                        subBatch.SubBatchNumber = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("SubBatchNumber")].ToString();
                    }
                    if (dtBatch.Columns.Contains("DocumentCount"))
                    {
                        subBatch.SubBatchDocumentCount = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("DocumentCount")].ToString();
                    }
                    if (dtBatch.Columns.Contains("TextFieldA"))
                    {
                        subBatch.SubBatchTextFieldA = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("TextFieldA")].ToString();
                    }
                    if (dtBatch.Columns.Contains("TextFieldB"))
                    {
                        subBatch.SubBatchTextFieldB = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("TextFieldB")].ToString();
                    }
                    if (dtBatch.Columns.Contains("TextFieldC"))
                    {
                        subBatch.SubBatchTextFieldC = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("TextFieldC")].ToString();
                    }
                    if (dtBatch.Columns.Contains("TextFieldD"))
                    {
                        subBatch.SubBatchTextFieldD = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("TextFieldD")].ToString();
                    }
                    if (dtBatch.Columns.Contains("TextFieldE"))
                    {
                        subBatch.SubBatchTextFieldE = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("TextFieldE")].ToString();
                    }
                    if (dtBatch.Columns.Contains("TextFieldF"))
                    {
                        subBatch.SubBatchTextFieldF = dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("TextFieldF")].ToString();
                    }
                    if (dtBatch.Columns.Contains("Canceled"))
                    {
                        subBatch.SetCancelState = Boolean.Parse(dtBatch.Rows[0].ItemArray[dtBatch.Columns.IndexOf("Canceled")].ToString());
                    }
                }

                return (true);
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("Failed Parsing SubBatch information file " + e.Message,
                 FlexLog.LogLevel.ERROR, DeviceID);
                return false;
            }
        }

        /// <summary>
        /// Writes a sub-batch that is not canceled under i64CurrentBatch and caches its ID in
        /// i64CurrentSubBatch. The batch file must be processed first so that i64CurrentBatch holds
        /// its ID.
        /// </summary>
        private bool UpdateSubBatchInformation()
        {
            try
            {
                // if the batch isn't canceled then put it in the database.
                if (!ActiveBatch.ActiveSubBatch.IsCanceled)
                {
                    // The lookup runs only while the cached ID is 0, mirroring the batch step;
                    // SetSubBatchInfo's return value replaces it.
                    if (i64CurrentSubBatch == 0)
                        i64CurrentSubBatch = Database.FindSubBatch(DeviceID, ActiveBatch.ActiveSubBatch.SubBatchNumber, i64CurrentBatch);

                    string[] fields = { ActiveBatch.ActiveSubBatch.SubBatchTextFieldA,
                                      ActiveBatch.ActiveSubBatch.SubBatchTextFieldB,
                                      ActiveBatch.ActiveSubBatch.SubBatchTextFieldC,
                                      ActiveBatch.ActiveSubBatch.SubBatchTextFieldD,
                                      ActiveBatch.ActiveSubBatch.SubBatchTextFieldE,
                                      ActiveBatch.ActiveSubBatch.SubBatchTextFieldF };
                    i64CurrentSubBatch = Database.SetSubBatchInfo(DeviceID, i64CurrentBatch,
                        i64CurrentSubBatch, ActiveBatch.ActiveSubBatch.SubBatchNumber,
                        ActiveBatch.ActiveSubBatch.SubBatchStartTime, ActiveBatch.ActiveSubBatch.SubBatchEndTime,
                        ActiveBatch.ActiveSubBatch.SubBatchDocumentCount, fields);
                }
                // The result says whether the sub-batch has an end time; a canceled sub-batch
                // still returns true once it is closed.
                return ActiveBatch.ActiveSubBatch.SubBatchEndTime != null;
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("Error Processing subbatch information " + e.Message,
                 FlexLog.LogLevel.WARNING, DeviceID);
                return false;
            }
        }

        /// <summary>
        /// Stores one document image and links it to a document row. After parsing, it writes the
        /// image record, then inserts or completes a check, ticket, note or unknown row. The row is
        /// keyed by the sequence number so the front and back images join one document. The image
        /// record is written before the document type is known.
        /// </summary>
        private bool ProcessDocumentFile(string sFilePath)
        {
            // new version uses LCSDataFileParsing to parse the doc file.
            try
            {
                // Files for a canceled sub-batch are reported as handled without touching the
                // database. An ActiveBatch or ActiveSubBatch that is null throws into the catch
                // and takes the bad-file path.
                if (ActiveBatch.ActiveSubBatch.IsCanceled)
                {
                    return (true);          // this is a file we will never want, so just return true...
                }

                LCSDataFileParsing dataStruct = new LCSDataFileParsing();
                // A file that the parser refuses also counts as handled (true), so the caller does
                // not retry it.
                if (!dataStruct.LoadRawDataFile(sFilePath))
                {
                    return (true);          // we don't want a file that can't parse either!
                }

                // this we actually need to put into SQL
                string filename = System.IO.Path.GetFileNameWithoutExtension(sFilePath);

                // LCS writes intersting images as JPG inside Tiff.. yuk!
                MemoryStream strmFront = WriteImageFile(dataStruct);

                // The image is stored first. Its ID is what the document insert below places in
                // the front or back image slot.
                long returnedID = Database.WriteCompleteImageRecord(0, 0, strmFront, dataStruct.DocType, DeviceID, ActiveBatch.BatchNumber,
                    ActiveBatch.ActiveSubBatch.SubBatchNumber, filename);

                FlexLog.WriteLine("Inserted an image, ImageID is " + returnedID.ToString(), FlexLog.LogLevel.INFO, DeviceID);
                // An ID of 0 is treated as a failed insert and is the only image-level false. It
                // is logged before this check.
                if (returnedID == 0)
                {
                    return false;
                }


                long docid = -1;

                // Need to check Insert doc table maybe. looking for a front image and back image that match this sequence number.
                InsertedDocData newDoc = ActiveBatch.ActiveSubBatch.CheckInsertedDocs(dataStruct.sequenceNumber);
                // A DocID of -1 means the sequence number has not been seen yet. A placeholder
                // entry with ID 0 is added for it, and the document insert below then records the
                // real ID with the side just stored.
                if (newDoc.DocID == -1)  // then this is a new doc! Is it always front side or back side??
                {
                    ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, 0, false, false);
                }

                // now that we have stored the image in the database, insert the appropriate document record.
                if (dataStruct.denomination.Equals("0"))  // zero dollar
                {
                    // A zero denomination with a serial of "UNKNOWN" or "N/A" goes to the unknown
                    // table, whatever documentType says, and returns straight after. A zero
                    // denomination with any other serial continues to the type switch.
                    if (dataStruct.SnMCnTn.Equals("UNKNOWN") || dataStruct.SnMCnTn.Equals("N/A"))  // Absolutely cannot tell anything about this.
                    {
                        // In the unknown, check and ticket branches the front image ID goes in the
                        // first image argument and the back image ID in the second, with 0 in the
                        // empty slot. Each recorded entry is flagged front or back the same way.
                        if (newDoc.DocID != -1)// a unknown doc! insert a doc record!
                        {
                            if (dataStruct.documentFacing == LCSDataFileParsing.Facing.FRONT_SIDE)
                            {
                                docid = Database.InsertUnknown(newDoc.DocID, returnedID, 0, i64CurrentSubBatch,
                                    (Int32)dataStruct.sequenceNumber);
                                if (docid == -1)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, true, false);
                            }
                            // DATA IS BACKSIDE
                            else if (dataStruct.documentFacing == LCSDataFileParsing.Facing.BACK_SIDE)
                            {
                                docid = Database.InsertUnknown(newDoc.DocID, 0, returnedID, i64CurrentSubBatch,
                                    (Int32)dataStruct.sequenceNumber);
                                if (docid == -1)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, false, true);
                            }
                        }
                        else  // the first time we have seen this sequence, just write it.
                        {
                            // DATA IS FRONTSIDE
                            if (dataStruct.documentFacing == LCSDataFileParsing.Facing.FRONT_SIDE)
                            {
                                docid = Database.InsertUnknown(newDoc.DocID, returnedID, 0, i64CurrentSubBatch,
                                    (Int32)dataStruct.sequenceNumber);
                                if (docid == -1)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, true, false);
                            }
                            // DATA IS BACKSIDE
                            else if (dataStruct.documentFacing == LCSDataFileParsing.Facing.BACK_SIDE)
                            {
                                docid = Database.InsertUnknown(newDoc.DocID, 0, returnedID, i64CurrentSubBatch,
                                    (Int32)dataStruct.sequenceNumber);
                                if (docid == -1)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, false, true);
                            }
                        }
                        FlexLog.WriteLine("image written to unkown folder, now writing to unknown table",
                         FlexLog.LogLevel.INFO, DeviceID);
                        return true;        // we are all done with this one.
                    }
                }

                // write to the database
                switch (dataStruct.documentType)
                {
                    // The check insert takes the same arguments for a first or a repeated sequence
                    // number. Only -1 counts as failure, and the returned ID is recorded against
                    // the side that arrived.
                    case LCSDataFileParsing.DOCTYPE.DOC_CHECK:
                        if (newDoc.DocID != -1)
                        {
                            if (dataStruct.documentFacing == LCSDataFileParsing.Facing.FRONT_SIDE)
                            {
                                docid = Database.InsertCheck(dataStruct.SnMCnTn, newDoc.DocID, returnedID, 0, i64CurrentSubBatch,
                                     (Int32)dataStruct.sequenceNumber, dataStruct.Currency, 0, false);
                                if (docid == -1)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, true, false);
                            }
                            // DATA IS BACKSIDE
                            else if (dataStruct.documentFacing == LCSDataFileParsing.Facing.BACK_SIDE)
                            {
                                docid = Database.InsertCheck(dataStruct.SnMCnTn, newDoc.DocID, 0, returnedID, i64CurrentSubBatch,
                                    (Int32)dataStruct.sequenceNumber, dataStruct.Currency, 0, false);
                                if (docid == -1)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, false, true);
                            }
                        }
                        else  // the first time we have seen this sequence, just write it.
                        {
                            // DATA IS FRONTSIDE
                            if (dataStruct.documentFacing == LCSDataFileParsing.Facing.FRONT_SIDE)
                            {
                                docid = Database.InsertCheck(dataStruct.SnMCnTn, newDoc.DocID, returnedID, 0, i64CurrentSubBatch,
                                     (Int32)dataStruct.sequenceNumber, dataStruct.Currency, 0, false);
                                if (docid == -1)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, true, false);
                            }
                            // DATA IS BACKSIDE
                            else if (dataStruct.documentFacing == LCSDataFileParsing.Facing.BACK_SIDE)
                            {
                                docid = Database.InsertCheck(dataStruct.SnMCnTn, newDoc.DocID, 0, returnedID, i64CurrentSubBatch,
                                    (Int32)dataStruct.sequenceNumber, dataStruct.Currency, 0, false);
                                if (docid == -1)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, false, true);
                            }
                        }
                        FlexLog.WriteLine("image written to checks folder, now writing to checks table",
                         FlexLog.LogLevel.INFO, DeviceID);
                        break;


                    // For a repeated sequence number the ticket insert must return the existing
                    // DocID. Any other value, not only -1, fails the file.
                    case LCSDataFileParsing.DOCTYPE.DOC_TICKET:
                        if (newDoc.DocID != -1)
                        {
                            if (dataStruct.documentFacing == LCSDataFileParsing.Facing.FRONT_SIDE)
                            {
                                // Worked example: the front of seq 5 arrived first and was stored
                                // as document 88. The back of seq 5 then calls InsertTicket with
                                // DocID 88, and the call must return 88 for the back side to be
                                // recorded.
                                if ((docid = Database.InsertTicket(dataStruct.SnMCnTn, newDoc.DocID, returnedID, 0, i64CurrentSubBatch,
                                    (Int32)dataStruct.sequenceNumber)) != newDoc.DocID)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, true, false);
                            }
                            // DATA IS BACKSIDE
                            else if (dataStruct.documentFacing == LCSDataFileParsing.Facing.BACK_SIDE)
                            {
                                if ((docid = Database.InsertTicket(dataStruct.SnMCnTn, newDoc.DocID, 0, returnedID, i64CurrentSubBatch,
                                                (Int32)dataStruct.sequenceNumber)) != newDoc.DocID)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, false, true);
                            }
                        }
                        else  // the first time we have seen this sequence, just write it.
                        {
                            // DATA IS FRONTSIDE
                            if (dataStruct.documentFacing == LCSDataFileParsing.Facing.FRONT_SIDE)
                            {
                                // For a new sequence number the DocID passed is -1, and only a -1
                                // result counts as failure.
                                if ((docid = Database.InsertTicket(dataStruct.SnMCnTn, newDoc.DocID, returnedID, 0, i64CurrentSubBatch,
                                    (Int32)dataStruct.sequenceNumber)) == -1)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, true, false);
                            }
                            // DATA IS BACKSIDE
                            else if (dataStruct.documentFacing == LCSDataFileParsing.Facing.BACK_SIDE)
                            {
                                if ((docid = Database.InsertTicket(dataStruct.SnMCnTn, newDoc.DocID, 0, returnedID, i64CurrentSubBatch,
                                                (Int32)dataStruct.sequenceNumber)) == -1)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, false, true);
                            }
                        }
                        FlexLog.WriteLine("image written to tickets folder, now writing to tickets table",
                         FlexLog.LogLevel.INFO, DeviceID);
                        break;

                    // Notes follow the ticket rule: a repeated sequence number must get its
                    // existing DocID back. Currency, serial, denomination and series are sent with
                    // either side.
                    case LCSDataFileParsing.DOCTYPE.DOC_NOTE:
                        if (newDoc.DocID != -1)// a note after a ticket,.. insert a note record!
                        {
                            if (dataStruct.documentFacing == LCSDataFileParsing.Facing.FRONT_SIDE)
                            {
                                if ((docid = Database.InsertNote(dataStruct.Currency, newDoc.DocID, returnedID, 0, i64CurrentSubBatch,
                                        dataStruct.SnMCnTn, dataStruct.denomination, (Int32)dataStruct.sequenceNumber,
                                        dataStruct.series)) != newDoc.DocID)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, true, false);
                            }
                            // DATA IS BACKSIDE
                            else if (dataStruct.documentFacing == LCSDataFileParsing.Facing.BACK_SIDE)
                            {
                                if ((docid = Database.InsertNote(dataStruct.Currency, newDoc.DocID, 0, returnedID, i64CurrentSubBatch,
                                        dataStruct.SnMCnTn, dataStruct.denomination, (Int32)dataStruct.sequenceNumber,
                                        dataStruct.series)) != newDoc.DocID)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, false, true);
                            }
                        }
                        else  // the first time we have seen this sequence, just write it.
                        {
                            // DATA IS FRONTSIDE
                            if (dataStruct.documentFacing == LCSDataFileParsing.Facing.FRONT_SIDE)
                            {
                                if ((docid = Database.InsertNote(dataStruct.Currency, newDoc.DocID, returnedID, 0, i64CurrentSubBatch,
                                        dataStruct.SnMCnTn, dataStruct.denomination, (Int32)dataStruct.sequenceNumber,
                                        dataStruct.series)) == -1)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, true, false);
                            }
                            // DATA IS BACKSIDE
                            else if (dataStruct.documentFacing == LCSDataFileParsing.Facing.BACK_SIDE)
                            {
                                if ((docid = Database.InsertNote(dataStruct.Currency, newDoc.DocID, 0, returnedID, i64CurrentSubBatch,
                                        dataStruct.SnMCnTn, dataStruct.denomination, (Int32)dataStruct.sequenceNumber,
                                        dataStruct.series)) == -1)
                                    return false;

                                ActiveBatch.ActiveSubBatch.AddToInsertedDocs(dataStruct.sequenceNumber, docid, false, true);
                            }
                        }
                        FlexLog.WriteLine("image written to notes folder, now writing to notes table",
                         FlexLog.LogLevel.INFO, DeviceID);
                        break;

                    // LCS only detect and sends notes, checks, tickets. Nothing else...
                    default:
                        // Other document types are only logged. The image record has already been
                        // written, and the file still counts as handled.
                        FlexLog.WriteLine("Unknown Document type encountered!",
                         FlexLog.LogLevel.VERBOSE, "LCSDataAdapter");
                        break;
                }

                // Every path that completes its inserts returns true. False comes only from a zero
                // image ID or a failed document insert.
                return (true);
            }
            catch (Exception te)
            {
                // Any exception is logged with the file path, and the file is then copied aside.
                // Whether or not the copy works, the file is reported as handled.
                FlexLog.WriteLine("Error Processing a data file " + te, FlexLog.LogLevel.WARNING, DeviceID);
                FlexLog.WriteLine("sFilePath = " + sFilePath, FlexLog.LogLevel.WARNING, DeviceID);

                // File is corrupt, or something really nasty happened.  Lets move the file to the BadDataFiles folder
                // so the engineers can check it out
                try
                {
                    string fName = System.IO.Path.GetFileName(sFilePath);
                    // The folder is the entry assembly's directory's parent plus "BadDataFiles".
                    // For "C:\app\bin\x.exe" that gives "C:\app\BadDataFiles".
                    string path = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);     // move up 1 level, cause we are in the BIN!
                    path = System.IO.Path.GetDirectoryName(path);
                    path = System.IO.Path.Combine(path, "BadDataFiles");
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    // if the file already exists, add a time stamp to the name
                    if (System.IO.File.Exists(System.IO.Path.Combine(path, fName)))
                    {
                        // When a file of the same name is already there, the local time is
                        // inserted before the extension in the pattern _dd.MM.yyyy_HH.mm.ss.
                        fName = System.IO.Path.GetFileNameWithoutExtension(sFilePath) + DateTime.Now.ToString("_dd.MM.yyyy_HH.mm.ss") + System.IO.Path.GetExtension(sFilePath);
                    }

                    // File.Copy leaves the source where it is, and it throws if the target name
                    // already exists. A second failure within the same second therefore lands in
                    // the inner catch.
                    System.IO.File.Copy(sFilePath, System.IO.Path.Combine(path, fName));
                    return (true);
                }
                catch (Exception e)
                {
                    FlexLog.WriteLine("Failed to recover from bad file!" + e, FlexLog.LogLevel.WARNING, DeviceID);
                    // Even a failed copy returns true, so the caller never retries the file.
                    return (true);       // we can't read the file?? this shouldn't happen
                }
            }
        }

        /// <summary>
        /// Wraps the parsed TiffImage in a MemoryStream through a BinaryWriter. The returned
        /// stream's Position is left at the end of the written bytes.
        /// </summary>
        private MemoryStream WriteImageFile(LCSDataFileParsing dfp)

        {
            MemoryStream writtenStream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(writtenStream);
            w.Write(dfp.TiffImage);
            return writtenStream;
        }


        #endregion

        #region ACS Socket Protocol Support


        /// <summary>
        /// Gets the message header length for the device, which depends on the device adapter.
        /// </summary>
        /// <returns>Header length as integer.</returns>
        public override int GetSocketMessageHeaderLength()
        {
            // Each call makes a new LCSDataFileParsing, so the header size comes entirely from
            // that class and no state is kept between calls.
            var lcsmsg = new LCSDataFileParsing();
            return lcsmsg.GetSocketMSGSize();
        }

        /// <summary>
        /// Returns the message payload length for the message on the socket, which depends on the device data adapter.
        /// </summary>
        /// <param name="btSocketHeader"></param>
        /// <returns></returns>
        public override int GetMessageLengthFromSocketHeader(byte[] btSocketHeader)
        {
            // The payload length is decoded by a new parser instance from the header bytes alone.
            var msg = new LCSDataFileParsing();
            return msg.GetMessageLength(btSocketHeader);
        }

        /// <summary>
        /// Returns the message for sending socket ping to the device, which depends on the device adapter.
        /// </summary>
        /// <returns></returns>
        public override byte[] SocketMsgPing()
        {
            var msg = new LCSDataFileParsing();
            return msg.SocketMessagePing();
        }

        /// <summary>
        /// Returning null means no per-image acknowledgement is sent, matching ProcessMessage,
        /// which returns null for every image.
        /// </summary>
        public override byte[] GetImageAck()
        {
            return null;
        }
        #endregion


        /// <summary>
        /// Records the sign-off time and rewrites the device file with it. The result is true even
        /// if WriteDeviceDatXML logged a failure.
        /// </summary>
        public override bool WriteShutDownInfo()
        {
            SignedOff = System.DateTime.Now;
            WriteDeviceDatXML();

            return true;
        }


        /// <summary>
        /// Stores an OCR correction as a one-row file in the active sub-batch directory. It needs
        /// at least five fields: index 2 is the value type, 3 the document number and 4 the value.
        /// </summary>
        private void WriteOCRCorrectionXML(string messageIn)
        {
            var msgs = messageIn.Split(',');

            if (msgs.Length < 5)
            {
                FlexLog.WriteLine("WriteOCRCorrectionXML : Bad Message : " + messageIn, FlexLog.LogLevel.ERROR, DeviceID);
                return;
            }
            try
            {
                DataSet ds = new DataSet();

                // build a dataset of data and write it out to our xml file!
                // name the dataset.table
                ds.DataSetName = "root";

                DataTable dtOcrCorrection = new DataTable("OCRCorrection");
                dtOcrCorrection.Columns.Add("DeviceID");
                dtOcrCorrection.Columns.Add("BatchNumber");
                dtOcrCorrection.Columns.Add("SubbatchNumber");
                dtOcrCorrection.Columns.Add("DocumentNumber");
                dtOcrCorrection.Columns.Add("ValueType");
                dtOcrCorrection.Columns.Add("Value");

                DataRow newRow = dtOcrCorrection.NewRow();
                newRow["DeviceID"] = DeviceID;
                newRow["BatchNumber"] = ActiveBatch.BatchNumber;
                newRow["SubbatchNumber"] = ActiveBatch.ActiveSubBatch.SubBatchNumber;
                // The file's field order differs from the message: DocumentNumber comes from index
                // 3 and ValueType from index 2. ProcessOCRCorrectionXML reads them back by column
                // name.
                newRow["DocumentNumber"] = msgs[3];
                newRow["ValueType"] = msgs[2];
                newRow["Value"] = msgs[4];

                dtOcrCorrection.Rows.Add(newRow);

                ds.Tables.Add(dtOcrCorrection);

                // write this dataset as a memory array through a stream, and send back the byte array.
                Stream xmlStream = new MemoryStream();
                ds.WriteXml(xmlStream);
                byte[] byteTemp = new byte[xmlStream.Length];
                xmlStream.Position = 0;
                xmlStream.Read(byteTemp, 0, byteTemp.Length);

                // Each correction adds a new "OCRCorrection<ticks>.xml" file. With no active batch
                // or sub-batch the property access throws into the catch, and nothing is written.
                WriteDataToDisk(ActiveBatch.ActiveSubBatch.sSubBatchDirPath + "OCRCorrection" + DateTime.Now.Ticks.ToString() + ".xml",
                                 byteTemp);
            }
            catch (Exception)
            {
                FlexLog.WriteLine("WriteOCRCorrectionXML : FAILED : " + messageIn, FlexLog.LogLevel.ERROR, DeviceID);
                return;
            }
        }

        /// <summary>
        /// Same layout as the OCR file, but the fields run in order: index 2 the document number, 3
        /// the currency code and 4 the denomination.
        /// </summary>
        private void WriteDENOMCorrectionXML(string messageIn)
        {
            var msgs = messageIn.Split(',');

            if (msgs.Length < 5)
            {
                FlexLog.WriteLine("WriteDENOMCorrectionXML : Bad Message : " + messageIn, FlexLog.LogLevel.ERROR, DeviceID);
                return;
            }
            try
            {
                DataSet ds = new DataSet();

                // build a dataset of data and write it out to our xml file!
                // name the dataset.table
                ds.DataSetName = "root";

                DataTable dtDenomCorrection = new DataTable("DENOMCorrection");
                dtDenomCorrection.Columns.Add("DeviceID");
                dtDenomCorrection.Columns.Add("BatchNumber");
                dtDenomCorrection.Columns.Add("SubbatchNumber");
                dtDenomCorrection.Columns.Add("DocumentNumber");
                dtDenomCorrection.Columns.Add("CurrencyCode");
                dtDenomCorrection.Columns.Add("Denomination");

                DataRow newRow = dtDenomCorrection.NewRow();
                newRow["DeviceID"] = DeviceID;
                newRow["BatchNumber"] = ActiveBatch.BatchNumber;
                newRow["SubbatchNumber"] = ActiveBatch.ActiveSubBatch.SubBatchNumber;
                // ProcessDENOMCorrectionXML reads these three columns back by name from the first
                // row.
                newRow["DocumentNumber"] = msgs[2];
                newRow["CurrencyCode"] = msgs[3];
                newRow["Denomination"] = msgs[4];

                dtDenomCorrection.Rows.Add(newRow);

                ds.Tables.Add(dtDenomCorrection);

                // write this dataset as a memory array through a stream, and send back the byte array.
                Stream xmlStream = new MemoryStream();
                ds.WriteXml(xmlStream);
                byte[] byteTemp = new byte[xmlStream.Length];
                xmlStream.Position = 0;
                xmlStream.Read(byteTemp, 0, byteTemp.Length);

                WriteDataToDisk(ActiveBatch.ActiveSubBatch.sSubBatchDirPath + "DENOMCorrection" + DateTime.Now.Ticks.ToString() + ".xml",
                                 byteTemp);
            }
            catch (Exception)
            {
                FlexLog.WriteLine("WriteDENOMCorrectionXML : FAILED : " + messageIn, FlexLog.LogLevel.ERROR, DeviceID);
                return;
            }
        }


        /// <summary>
        /// Marks each listed document as valid in the current sub-batch's database records. A
        /// serial number is passed when one is present, and it is also written with
        /// SetSerialNumber. Errors are logged, rows already processed stay applied, and the result
        /// is always true.
        /// </summary>
        private bool ProcessValidDocumentsXML(DataSet ds)
        {
            try
            {
                if (ActiveBatch.ActiveSubBatch.IsCanceled)
                {
                    return (true);          // this is a file we will never want, so just return true...
                }

                FlexLog.WriteLine("Processing Val Doc xml file", FlexLog.LogLevel.VERBOSE, DeviceID);

                DataTable dtValDoc = ds.Tables["ValidDocuments"];

                foreach (DataRow row in dtValDoc.Rows)
                {
                    
                    string sn = null;
                    // The serial is used only when the column exists and holds a non-empty string,
                    // so plain VALDOC files pass null.
                    if (row.Table.Columns.Contains("SerialNumber") && (string)row["SerialNumber"] != String.Empty)
                        sn = (string)row["SerialNumber"];
                    // Rows are matched by i64CurrentSubBatch, so the sub-batch file must have been
                    // processed first to set that ID.
                    Database.SetNoteValid(this.i64CurrentSubBatch, Int32.Parse((string)row["DocumentNumber"]), sn);

                    if (row.Table.Columns.Contains("SerialNumber") && (string)row["SerialNumber"] != String.Empty)
                        Database.SetSerialNumber(this.i64CurrentSubBatch, Int32.Parse((string)row["DocumentNumber"]), (string)row["SerialNumber"]);

                }

            }
            catch (Exception e)
            {
                FlexLog.WriteLine("error processing valdoc xml file " + e.Message,
                 FlexLog.LogLevel.ERROR, DeviceID);
            }
            return (true);
        }


        /// <summary>
        /// Applies one correction from the first row, chosen by the exact ValueType text
        /// "SerialNumber", "Check" or "BarCode". Any other type does nothing, and the method still
        /// returns true.
        /// </summary>
        private bool ProcessOCRCorrectionXML(DataSet ds)
        {
            try
            {
                if (ActiveBatch.ActiveSubBatch.IsCanceled)
                {
                    return (true);          // this is a file we will never want, so just return true...
                }

                FlexLog.WriteLine("Processing OCR Correction XML file", FlexLog.LogLevel.VERBOSE, DeviceID);

                DataTable dtOcrCorrection = ds.Tables["OCRCorrection"];
                // Only row 0 is read, so each file carries one correction, as
                // WriteOCRCorrectionXML writes it.
                string tmpValue = (string)dtOcrCorrection.Rows[0]["Value"];
                // Due to Database being ntext column and not nvarchar,
                // there can be no empty string.  We'll substitute '?' for
                // empty string if it's xml contains empty string.
                if (tmpValue.Equals("") || tmpValue.Length == 0)
                    tmpValue = "?";

                string type = (string)dtOcrCorrection.Rows[0]["ValueType"];

                // The three tests are separate ifs rather than else-ifs, but a ValueType can equal
                // only one of them, so at most one database call runs.
                if (type.Equals("SerialNumber"))
                {
                    Database.CorrectNoteSerialNumber(this.i64CurrentSubBatch, tmpValue,
                                 Int32.Parse((string)dtOcrCorrection.Rows[0]["DocumentNumber"]));
                }

                if (type.Equals("Check"))
                {
                    Database.CorrectCheckMicrNumber(this.i64CurrentSubBatch, tmpValue,
                                 Int32.Parse((string)dtOcrCorrection.Rows[0]["DocumentNumber"]));
                }

                if (type.Equals("BarCode"))
                {
                    Database.CorrectTicketNumber(this.i64CurrentSubBatch, tmpValue,
                                 Int32.Parse((string)dtOcrCorrection.Rows[0]["DocumentNumber"]));
                }
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("error processing OCR Correction xml file " + e.Message,
                 FlexLog.LogLevel.ERROR, DeviceID);
            }
            return (true);
        }

        /// <summary>
        /// Applies the first row's currency and denomination to the document in the current
        /// sub-batch. Errors are logged and the result is always true.
        /// </summary>
        private bool ProcessDENOMCorrectionXML(DataSet ds)
        {
            try
            {
                if (ActiveBatch.ActiveSubBatch.IsCanceled)
                {
                    return (true);          // this is a file we will never want, so just return true...
                }

                FlexLog.WriteLine("Processing DENOM Correction XML file", FlexLog.LogLevel.VERBOSE, DeviceID);
                DataTable dtDENOMCorrection = ds.Tables["DENOMCorrection"];

                // The document number must parse as an Int32, or the call is skipped through the
                // catch.
                Database.CorrectDenomination(this.i64CurrentSubBatch,
                    Int32.Parse((string)dtDENOMCorrection.Rows[0]["DocumentNumber"]),
                    (string)dtDENOMCorrection.Rows[0]["CurrencyCode"],
                    (string)dtDENOMCorrection.Rows[0]["Denomination"]);
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("error processing DENOM Correction xml file " + e.Message,
                 FlexLog.LogLevel.ERROR, DeviceID);
            }
            return (true);
        }

        /// <summary>
        /// Records a detection notice and the user's response for one document of the current
        /// sub-batch. The result is always true.
        /// </summary>
        private bool ProcessSDNotificationXML(DataSet ds)
        {
            try
            {
                if (ActiveBatch.ActiveSubBatch.IsCanceled)
                {
                    return (true);          // this is a file we will never want, so just return true...
                }

                FlexLog.WriteLine("Processing SD Notification XML file", FlexLog.LogLevel.VERBOSE, DeviceID);
                DataTable dtSdNotification = ds.Tables["SDNotification"];

                var action = (string)dtSdNotification.Rows[0]["UserAction"];
                // action should be either ACCEPTED or REJECTED.
                // since action can only be ACCEPTED or REJECTED, we will use UserAccepted or UserRejected lable in database.
                bool userAccepted = action.Equals("ACCEPTED");

                // Only the exact text "ACCEPTED" gives true. Lower case, "REJECTED" or anything
                // else is stored as not accepted.
                Database.InsertSDNotification(this.i64CurrentSubBatch,
                    Int32.Parse((string)dtSdNotification.Rows[0]["DocumentNumber"]),
                    (string)dtSdNotification.Rows[0]["SDCode"],
                    userAccepted);
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("error processing SD Notification xml file " + e.Message,
                 FlexLog.LogLevel.ERROR, DeviceID);
            }
            return (true);
        }

        /// <summary>
        /// Stores an SD_DETECTED command as a one-row SDNotification file. It needs at least five
        /// fields: index 2 is the document number, 3 the code and 4 the user action.
        /// </summary>
        private void WriteSDNotificationXML (string messageIn)
        {
            var msgs = messageIn.Split(',');

            if (msgs.Length < 5)
            {
                FlexLog.WriteLine("WriteSDNotificationXML : Bad Message : " + messageIn, FlexLog.LogLevel.ERROR, DeviceID);
                return;
            }
            try
            {
                DataSet ds = new DataSet();

                // build a dataset of data and write it out to our xml file!
                // name the dataset.table
                ds.DataSetName = "root";

                DataTable dtSdNotification = new DataTable("SDNotification");
                dtSdNotification.Columns.Add("DeviceID");
                dtSdNotification.Columns.Add("BatchNumber");
                dtSdNotification.Columns.Add("SubbatchNumber");
                dtSdNotification.Columns.Add("DocumentNumber");
                dtSdNotification.Columns.Add("SDCode");
                dtSdNotification.Columns.Add("UserAction");

                DataRow newRow = dtSdNotification.NewRow();
                newRow["DeviceID"] = DeviceID;
                newRow["BatchNumber"] = ActiveBatch.BatchNumber;
                newRow["SubbatchNumber"] = ActiveBatch.ActiveSubBatch.SubBatchNumber;
                // The column names here are the ones ProcessSDNotificationXML reads back, so
                // renaming one needs the same change there.
                newRow["DocumentNumber"] = msgs[2];
                newRow["SDCode"] = msgs[3];
                newRow["UserAction"] = msgs[4];

                dtSdNotification.Rows.Add(newRow);

                ds.Tables.Add(dtSdNotification);

                // write this dataset as a memory array through a stream, and send back the byte array.
                Stream xmlStream = new MemoryStream();
                ds.WriteXml(xmlStream);
                byte[] byteTemp = new byte[xmlStream.Length];
                xmlStream.Position = 0;
                xmlStream.Read(byteTemp, 0, byteTemp.Length);

                WriteDataToDisk(ActiveBatch.ActiveSubBatch.sSubBatchDirPath + "SDNotification" + DateTime.Now.Ticks.ToString() + ".xml",
                                 byteTemp);
            }
            catch (Exception)
            {
                FlexLog.WriteLine("WriteSDNotificationXML : FAILED : " + messageIn, FlexLog.LogLevel.ERROR, DeviceID);
                return;
            }
        }
        #region Helpers

        /// <summary>
        /// Scrubs a message
        /// </summary>
        /// <param name="messageIn"></param>
        /// <returns></returns>
        protected string ScrubMessage(string messageIn)
        {
            // if no " in the string, just return it.
            if (!messageIn.Contains('"'))
            {
                // Most messages have no quotes and are returned unchanged, without building a new
                // string.
                return (messageIn);
            }

            // otherwise, we need a pass at the string
            string[] sarray = messageIn.Split('"');
            // After splitting on the quote character, the odd-indexed pieces are the quoted parts
            // and only those are scrubbed, while the quotes themselves are dropped.
            // "CONTROL,X,\"a,b;c's\"" becomes "CONTROL,X,a.b:c''s". With an unmatched quote,
            // everything after it is scrubbed.
            bool end = false;
            StringBuilder sb = new StringBuilder();

            foreach (string s in sarray)
            {
                if (!end)
                {
                    sb.Append(s);
                }
                else
                {
                    sb.Append(ScrubString(s));
                }
                end = !end;
            }

            return (sb.ToString());      // output the new string
        }

        /// <summary>
        /// Remove some characters we don't want...
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        protected string ScrubString(string s)
        {
            // Apostrophes are doubled, then commas become periods and semicolons become colons.
            // After this, quoted text cannot add fields or commands when HandleControlMessage
            // splits the message.
            s = s.Replace("'", "''");
            s = s.Replace(',', '.');
            s = s.Replace(';', ':');

            return (s);
        }

        /// <summary>
        /// Rejects "." and ".." and any name containing a character from GetInvalidFileNameChars,
        /// which includes the path separators. An empty string passes, so STARTBATCH and STARTSUB
        /// check Length == 0 themselves.
        /// </summary>
        private static bool IsSinglePathSegment(string name)
        {
            return name != "." && name != ".." &&
                   name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// The sequence number is read from the packet header by a new LCSDataFileParsing each
        /// time. ProcessMessage and the learn-mode image path both rely on it.
        /// </summary>
        private uint PickDocumentNumber(byte[] messagein)
        {
            var hdr = new LCSDataFileParsing();
            return hdr.GetSequenceNumber(messagein);
        }
        #endregion  // helpers
        #endregion // implementation
    }
}
