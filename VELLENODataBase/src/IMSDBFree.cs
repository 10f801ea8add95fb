/*
 * Keeps batch, sub-batch and document records in memory and in per-batch XML files instead of a
 * database server, and hands each finished batch to an output module. SetBatchInfo creates a batch
 * and makes it current. The insert and correction calls act on that current batch and rewrite its
 * interim file after each change. FindDevice appends the device ID to the interim folder and
 * reloads unfinished batches from it. BatchComplete writes the current batch out, deletes its
 * interim file and clears it. Images are written into a device/batch/sub-batch folder before being
 * recorded, and configuration values live in a separate XML file.
 */
namespace VELLENODataBase
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Drawing;
    using System.Drawing.Imaging;
    using VELLENOCommon;
    using SelviZo;
    using Microsoft.Win32;

    #region IMSDBFree

    /// <summary>
    /// The call order the code relies on is Connect, FindDevice, SetBatchInfo, SetSubBatchInfo,
    /// then inserts and corrections, then BatchComplete; inserts made with no current batch return
    /// their failure value.
    /// </summary>
    public class IMSDBFree : VELLENODatabase
    {

        /// <summary>
        /// This is the batch that inserts and corrections act on. It is set only when SetBatchInfo
        /// creates a new batch and is cleared by BatchComplete, so updating an existing batch does
        /// not make it current.
        /// </summary>
        private BatchData CurrentBatchData;
        /// <summary>
        /// Folder for interim batch files. It starts as the registry setting and gets the device ID
        /// appended by FindDevice.
        /// </summary>
        private String InterimFilePath;
        /// <summary>
        /// Holds batches reloaded from interim files and newly created ones; BatchComplete does not
        /// remove completed batches from it.
        /// </summary>
        private List<BatchData> BatchList = new List<BatchData>();
        /// <summary>
        /// Output module that receives the finished batch dataset in BatchComplete and supplies the
        /// image file format name.
        /// </summary>
        private global::SelviZo.SelviZo Output = SelviZoArbitrator.GetDirectOut();
        /// <summary>
        /// Supplies the batch, sub-batch, image, note, check and ticket IDs. Random.Next yields 0
        /// to Int32.MaxValue - 1, and nothing here checks for repeats.
        /// </summary>
        Random BatchIDGenerator = new Random();

        public IMSDBFree()
        {
            // CreateSubKey opens the key or creates it when absent; a missing DBFreeInterimPath
            // value gives c:\Temp.
            RegistryKey reginfo = Registry.LocalMachine.CreateSubKey("SOFTWARE\\LanviTo\\VELLENO\\Inserter\\Database");
            InterimFilePath = reginfo.GetValue("DBFreeInterimPath","c:\\Temp").ToString();
            Output.initializeOutput();
        }

        public override Boolean Connected
        {
            // Always reports a connection, so DatabaseArbitrator returns this back end even when
            // no connection string is configured.
            get { return true;}
        }
        #region Connect to the database
        /// <summary>
        /// The connection string is not used. The call only loads the document paths that
        /// WriteCompleteImageRecord builds on, so it has to run before image writes.
        /// </summary>
        public override Boolean Connect(String ConnectionString)
        {
            // Read the path for saved document files from the registry
            RetrieveDocumentStorageDirPath();

            // Read the path for document referencing from the registry
            RetrieveDocumentReferencePath();

            return true;

        }
        #endregion
        public override Boolean FindDevice(String DeviceID)
        {
            // This is a substring test: the ID is appended only if the path doesn't already
            // contain it, so repeat calls neither nest folders nor reload files. For example,
            // c:\Temp with D1 becomes c:\Temp\D1 and the .xml files there are loaded; a second
            // call with D1 does nothing.
            if (!InterimFilePath.Contains(DeviceID))
            {
                InterimFilePath = Path.Combine(InterimFilePath, DeviceID);
                LoadInProcFiles();


            }


            return true;
        }
       


        public override Boolean SetDeviceInfo(Boolean DevicePresentInDatabase, String DeviceID, String DeviceType, Int64 i64CurrentBatch, DateTime SignedOn, DateTime SignedOff)
        {
            // Device details are not stored by this back end.
            return true;

        }



        public override Int64 FindBatch(String DeviceID, String BatchNumber, String BatchStartTime)
        {
            // Batches are matched by number and start time together, not by device; 0 means no
            // match.
            BatchData data = BatchList.Find(adata => adata.getInfo("BatchNumber").Equals(BatchNumber) && adata.getInfo("BatchStartTime").Equals(BatchStartTime));
            if (data != null)
            {
                return data.BatchID;
            }
            return 0;

        }

        public override Int64 SetBatchInfo(String DeviceID, Int64 i64CurrentBatch, String BatchNumber, String BatchStartTime, String BatchEndTime, String BatchSubBatchCount, String[] BatchTextField)
        {
            // An existing batch only gets its end time and sub-batch count updated; its labels
            // stay as first stored, and it does not become current.
            BatchData data = BatchList.Find(adata => adata.getInfo("BatchNumber").Equals(BatchNumber) && adata.getInfo("BatchStartTime").Equals(BatchStartTime));

            if (data != null)
            {
                data.SetInfo("BatchEndTime", BatchEndTime);
                data.SetInfo("BatchSubBatchCount", BatchSubBatchCount);

            }
            else
            {
                // A new batch takes a random ID and becomes the current batch for later insert and
                // correction calls.
                CurrentBatchData = data = new BatchData(BatchIDGenerator.Next().ToString());
                BatchList.Add(data);
                data.SetInfo("BatchNumber",BatchNumber);
                data.SetInfo("BatchStartTime",BatchStartTime);
                data.SetInfo("BatchEndTime",BatchEndTime);
                data.SetInfo("BatchSubBatchCount",BatchSubBatchCount);
                // Text fields are stored as Label0, Label1 and so on in array order; for {"A","B"}
                // that gives Label0=A and Label1=B.
                int i = 0;
                foreach (String s in BatchTextField)
                {
                    data.SetInfo("Label" + i,s);
                    i++;
                }
                
            }

            // The matched or created batch is rewritten to its interim file, where it stays until
            // BatchComplete deletes it.
            SaveInProcFile(data);
            
            return data.BatchID;

        }

        public override Int64 FindSubBatch(String DeviceID, String SubBatchNumber, Int64 i64CurrentBatch)
        {
            // Looks up the batch by its ID rather than using the current batch; returns 0 when
            // either the batch or the sub-batch is unknown.
            BatchData data = BatchList.Find(adata => adata.BatchID == i64CurrentBatch);
            if (data != null)
            {
                return data.FindSubbatch(SubBatchNumber);
            }
            return 0;

        }

        public override Int64 SetSubBatchInfo(String DeviceID, Int64 i64CurrentBatch, Int64 i64CurrentSubBatch, String SubBatchNumber, String SubBatchStartTime, String SubBatchEndTime, String SubBatchDocumentCount, String[] SubBatchTextField)
        {
            try
            {
                BatchData data = BatchList.Find(adata => adata.BatchID == i64CurrentBatch);
                if (data != null)
                {
                    long subbatchid = data.FindSubbatch(SubBatchNumber);
                    // A result of 0 means no sub-batch with that number exists yet, so one is
                    // created with a random ID; an existing one has its fields overwritten in
                    // place.
                    if (0 == subbatchid)
                    {
                        subbatchid = data.CreateSubbatch(BatchIDGenerator.Next());
                    }
                    data.SetSubBatchInfo(subbatchid, "SubBatchNumber", SubBatchNumber);
                    data.SetSubBatchInfo(subbatchid, "SubBatchStartTime", SubBatchStartTime);
                    data.SetSubBatchInfo(subbatchid, "SubBatchEndTime", SubBatchEndTime);
                    data.SetSubBatchInfo(subbatchid, "SubBatchDocumentCount", SubBatchDocumentCount);

                    // Saves the batch that owns the sub-batch, which may differ from the current
                    // batch.
                    SaveInProcFile(data);
                    return subbatchid;
                }
                // A return of 0 covers both an unknown batch ID and any exception.
                return 0;
            }
            catch
            {
                return 0;
            }
        }
        #region Learn New Images
        public override Int64 InsertImage(Int32 height, Int32 width, String sFinalFilePath, String sReferencePath)
        {
            try
            {
                // Images always go to the current batch; with no current batch the call throws and
                // 0 is returned. Height, width and sReferencePath are not stored.
                Int64 imageid = CurrentBatchData.AddImage(BatchIDGenerator.Next(), sFinalFilePath);
                SaveInProcFile();
                return imageid;
            }
            catch
            {
                return 0;
            }

        }

        public override Int64 InsertNote(String Currency, Int64 NoteID, Int64 i64FrontImageID, Int64 i64RearImageID, Int64 i64CurrentSubBatch, String SerialNumber, String Denomination, Int32 SequenceNumber, Int32 Series)
        {
            try
            {
                // Notes are added to the current batch under the given sub-batch, and Series is
                // not passed on. A return of -1 signals failure, including when no batch is
                // current.
                Int64 storedNoteID = CurrentBatchData.AddNote(NoteID, BatchIDGenerator.Next(), i64CurrentSubBatch, i64FrontImageID, i64RearImageID, SerialNumber, Denomination, Currency, SequenceNumber);
                SaveInProcFile();
                return storedNoteID;
            }
            catch
            {
                return -1;
            }

        }

        public override Int64 InsertCheck(String MicrNumber, Int64 CheckID, Int64 i64FrontImageID, Int64 i64RearImageID, Int64 i64CurrentSubBatch, Int32 SequenceNumber, String Currency, float amount, Boolean modified)
        {
            try
            {
                // Follows the same pattern as InsertNote: the check goes to the current batch, and
                // -1 signals failure.
                Int64 storedCheckID = CurrentBatchData.AddCheck(CheckID, BatchIDGenerator.Next(), i64CurrentSubBatch, i64FrontImageID, i64RearImageID, MicrNumber, Currency, SequenceNumber, amount,modified);
                SaveInProcFile();
                return storedCheckID;
            }
            catch
            {
                return -1;
            }

        }

        public override Int64 InsertTicket(String TicketNumber, Int64 TicketID, Int64 i64FrontImageID, Int64 i64RearImageID, Int64 i64CurrentSubBatch, Int32 SequenceNumber)
        {
            try
            {
                CurrentBatchData.AddTicket(TicketID, BatchIDGenerator.Next(), i64CurrentSubBatch, i64FrontImageID, i64RearImageID, TicketNumber, SequenceNumber);
                SaveInProcFile();
                // Success returns 0 rather than a stored ticket ID; -1 means failure.
                return 0;
            }
            catch
            {
                return -1;
            }

        }

        public override Int64 InsertUnknown(Int64 UnknownID, Int64 i64FrontImageID, Int64 i64RearImageID, Int64 i64CurrentSubBatch, Int32 SequenceNumber)
        {
            // Unknown documents are not recorded.
            return 0;
        }
        #endregion
        public override Boolean SetNoteValid(Int64 i64CurrentSubBatch, Int32 DocumentNumber, String SerialNumber)
        {
            try
            {
                // Validation and the corrections below address a document by sub-batch ID and
                // document number within the current batch, then rewrite its interim file; any
                // exception gives false.
                CurrentBatchData.SetValid(i64CurrentSubBatch,DocumentNumber,SerialNumber);
                SaveInProcFile();
                return true;
            }
            catch
            {
                return false;
            }

        }

        public override Boolean SetSerialNumber(Int64 i64CurrentSubBatch, Int32 DocumentNumber, String SerialNumber)
        {
            // Accepted without storing anything.
            return true;

        }

        public override Boolean CorrectNoteSerialNumber(Int64 i64CurrentSubBatch, String SerialNumber, Int32 DocumentNumber)
        {
            try
            {
                CurrentBatchData.SetNoteValue(i64CurrentSubBatch,DocumentNumber,"SerialNumber",SerialNumber);
                SaveInProcFile();
                return true;
            }
            catch
            {
                return false;
            }

        }

        public override Boolean CorrectCheckMicrNumber(Int64 i64CurrentSubBatch, String SerialNumber, Int32 DocumentNumber)
        {
             try
            {
                // The SerialNumber argument is written to the check's MicrNumber field.
                CurrentBatchData.SetCheckValue(i64CurrentSubBatch,DocumentNumber,"MicrNumber",SerialNumber);
                SaveInProcFile();
                return true;
            }
            catch
            {
                return false;
            }

        }

        public override Boolean CorrectTicketNumber(Int64 i64CurrentSubBatch, String TicketNumber, Int32 DocumentNumber)
        {
            try
            {
                CurrentBatchData.SetTicketValue(i64CurrentSubBatch, DocumentNumber, "TicketNumber", TicketNumber);
                SaveInProcFile();
                return true;
            }
            catch
            {
                return false;
            }

        }

        public override Boolean CorrectDenomination(Int64 i64CurrentSubBatch, Int32 DocumentNumber, String CurrencyCode, String Denomination)
        {
            try
            {
                // Only the denomination is written; CurrencyCode is not stored.
                CurrentBatchData.SetNoteValue(i64CurrentSubBatch,DocumentNumber,"Denomination",Denomination);
                SaveInProcFile();
                return true;
            }
            catch
            {
                return false;
            }

        }

        public override Boolean InsertSDNotification(Int64 i64CurrentSubBatch, Int32 DocumentNumber, String SDCode, Boolean UserAction)
        {
            // Notifications are accepted and discarded.
            return true;

        }



        #region Database Configuration Routines
        public override String GetConfigurationValue(String Parameter)
        {
            try
            {
                DataSet configds = new DataSet();
                // The path is relative, so the file is looked up in the process's current
                // directory.
                configds.ReadXml("DBFreeConfig.xml");

                DataTable table = configds.Tables["Configuration"];
                // Single quotes are doubled for the filter expression, so O'Neil becomes
                // 'O''Neil'; a null parameter is matched as an empty name.
                DataRow[] keyvalues = table.Select("Parameter = '" + (Parameter ?? "").Replace("'", "''") + "'");
                return keyvalues[0]["Value"].ToString();
            }
            catch
            {
                 // A missing file, table or parameter all end up here, because keyvalues[0] throws
                 // on an empty match.
                 return "";   //not found
            }


        }

        public override Boolean SetConfigurationValue(String Parameter, String Value)
        {
            DataSet configds = new DataSet();
            DataTable table;
            try
            {
                configds.ReadXml("DBFreeConfig.xml");
                table = configds.Tables["Configuration"];

            }
            catch
            {
                // create a new one
                configds = new DataSet("IMSDBFREE");

                // When the file can't be read, a new dataset with a two-column Configuration table
                // takes its place.
                table = new DataTable("Configuration");
                table.Columns.Add("Parameter");
                table.Columns.Add("Value");
                configds.Tables.Add(table);
            }
            // Existing rows for the parameter are removed before the new row is added, keeping one
            // row per name.
            DataRow[] keyvalues = table.Select("parameter = '" + (Parameter ?? "").Replace("'", "''") + "'");
            foreach (DataRow keyvalue in keyvalues)
            {
                table.Rows.Remove(keyvalue);
            }
            table.Rows.Add(new object[] { Parameter, Value });
            // The whole dataset is rewritten; write errors are not caught and reach the caller.
            configds.WriteXml("DBFreeConfig.xml");

            return true;

        }
        #endregion

        public override Int32 GetDeviceCount()
        {
            // Always reports one device.
            return 1;

        }

        public override void BatchComplete()
        {
            try
            {
                FlexLog.WriteLine("Batch Complete, Writing Output", FlexLog.LogLevel.INFO, "IMSDBFree");
                // Order matters: the output is written first, then the interim file is deleted,
                // then the current batch is cleared. If the output write throws, the file and the
                // current batch are kept and the exception is only logged.
                Output.Write(CurrentBatchData.BatchDS);
                DeleteInProcFile();
                // After this, inserts fail until SetBatchInfo creates a new batch.
                CurrentBatchData = null;
                
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("Batch Complete exception " + e.Message, FlexLog.LogLevel.INFO, "IMSDBFree");

            }
           
        }

        /// <summary>
        /// Writes the given batch, or the current one, to its interim file.
        /// </summary>
        private void SaveInProcFile(BatchData batch = null)
        {
            // Callers pass a batch when it may not be the current one, as SetBatchInfo and
            // SetSubBatchInfo do.
            batch = batch ?? CurrentBatchData;

            if (!Directory.Exists(InterimFilePath))
            {
                Directory.CreateDirectory(InterimFilePath);
            }
            // Each batch has its own file, named by TempFile, which is overwritten on every save.
            batch.BatchDS.WriteXml(Path.Combine(InterimFilePath, batch.TempFile));

        }

        private void LoadInProcFiles()
        {
            try
            {
                // Only top-level .xml files are read. A missing folder is logged and leaves the
                // list unchanged, and a bad file stops loading of the files after it.
                string[] files = Directory.GetFiles(InterimFilePath, "*.xml");
                foreach (String s in files)
                {
                    BatchData bd = new BatchData();
                    bd.LoadFromFile(s);
                    BatchList.Add(bd);
                }
            }
            catch (Exception e)
            {

                FlexLog.WriteLine("Failed to load inproc files " + e.Message,FlexLog.LogLevel.INFO,"IMSDBFree");
            }
        }
            private void DeleteInProcFile()
            {
                // Deletes the current batch's file; File.Delete raises no error for an absent
                // file, though the folder must exist.
                System.IO.File.Delete(Path.Combine(InterimFilePath, CurrentBatchData.TempFile));
            }

            /// <summary>
            /// Returns the file type for saved images of the given device type,
            /// as reported by the output module.
            /// </summary>
        public override String GetImageFileFormat(String sDpcType)
        {
            // This name also decides which branch WriteImageFile takes.
            return Output.GetImageFileFormat(sDpcType);


        }
      public override Int64 WriteCompleteImageRecord(Int32 height, Int32 width, MemoryStream ms, string filetype, String DeviceID, String BatchNumber, String SubBatchNumber, String FileName)
      {
          // Depends on the storage path loaded in Connect. For example, storage D:\Docs, device 7,
          // batch 12, sub-batch 3 and file f give D:\Docs\7\12\3\f.jpg for JPEG, and the reference
          // path gets 7/12/3/f.jpg appended.
          String sFinalFilePath = sDocumentStorageDirPath;

          try
          {
              // Calculate reference path
              String sDocumentReferencePath = this.sDocumentReferencePath + DeviceID + "/" + BatchNumber + "/" + SubBatchNumber + "/";

              // Calculate file name
              if (!sFinalFilePath.EndsWith("\\"))
              {
                  // The separator is added only when missing, so the device folder is not joined
                  // onto the last folder name.
                  sFinalFilePath += "\\";
              }

              sFinalFilePath += DeviceID + "\\" + BatchNumber + "\\" + SubBatchNumber + "\\";

              // Create user impersonation object
              CaUserImpersonation objUserImpersonation = new CaUserImpersonation();

              // Impersonate the account if necessary
              if (objUserImpersonation.ImpersonationRequired == true)
              {
                  // If - we are running as a service under LocalSystem, we need to impersonate
                  objUserImpersonation.BeginImpersonation();
              }

              // Impersonation here covers only folder creation; WriteImageFile begins its own for
              // the file write.
              try
              {
                  if (!Directory.Exists(sFinalFilePath))
                  {
                      // The directory does not exist, create it
                      FlexLog.WriteLine("Creating " + sFinalFilePath,FlexLog.LogLevel.DEBUG,DeviceID);
                
                      Directory.CreateDirectory(sFinalFilePath);
                  }
              }
              finally
              {
                  // End impersonation, also when the folder cannot be made
                  if (objUserImpersonation.ImpersonationRequired == true)
                  {
                      objUserImpersonation.EndImpersonation();
                  }
              }

              FlexLog.WriteLine("Writing file to disk",FlexLog.LogLevel.TRACE,DeviceID);
              // Write the image to our document storage drive
              string ext = WriteImageFile(ms, Path.Combine(sFinalFilePath, FileName), filetype);
              // When ext is null, FileName + null is just FileName, so these lines don't throw
              // before the check below.
              sFinalFilePath = Path.Combine(sFinalFilePath, FileName + ext);
              sDocumentReferencePath = sDocumentReferencePath + FileName + ext;

              // Check if the image file has been successfully written or moved
              if (ext == null)
              {
                  // An unsupported format or a failed write records nothing and returns 0.
                  return 0;
              }
              FlexLog.WriteLine("Image file written or moved! inserting image",FlexLog.LogLevel.TRACE,DeviceID);
              // Learn the new image in the database
              return InsertImage(height, width, sFinalFilePath, sDocumentReferencePath);
          }
          catch (Exception)
          {
               return 0;
          }

      }



      private string WriteImageFile(MemoryStream ms, String sFinalFilePath,String filetype)
      {
          // Holds the extension, not a path; it stays null when the format matches neither case,
          // which the caller treats as failure.
          string sNewFinalFilePath = null;
          Image img = null;
          CaUserImpersonation objUserImpersonation = null;
          try
          {
              // Write the image to the disk
              img = Image.FromStream(ms);

              // Create user impersonation object
              objUserImpersonation = new CaUserImpersonation();

              // Impersonate the account if necessary
              if (objUserImpersonation.ImpersonationRequired == true)
              {
                  // If - we are running as a service under LocalSystem, we need to impersonate
                  objUserImpersonation.BeginImpersonation();

              }



              // The format name comes from the output module for the given device type; values
              // other than JPEG and G4TIFF write no file.
              switch (GetImageFileFormat(filetype))
              {

                  case "JPEG":
                      // The extension is appended here, so the caller passes the file name without
                      // one.
                      using (FileStream fs = File.Create(sFinalFilePath + ".jpg")) img.Save(fs, ImageFormat.Jpeg);
                      sNewFinalFilePath = ".jpg";
                      break;

                  // Saves with the TIFF codec and a Compression parameter of 4, the GDI+ value for
                  // CCITT Group 4.
                  case "G4TIFF":
                      ImageCodecInfo myImageCodecInfo;
                      Encoder myEncoder;
                      EncoderParameters myEncoderParameters;

                      // Set the encoder to TIFF
                      myImageCodecInfo = GetCodec("image/tiff");
                      // Create an Encoder object based on the GUID 
                      // for the Compression parameter category.
                      myEncoder = System.Drawing.Imaging.Encoder.Compression;

                      // Create an EncoderParameters object.
                      // An EncoderParameters object contains an array of 
                      // EncoderParameter objects. 
                      myEncoderParameters = new EncoderParameters();

                      // Save the bitmap as a TIFF file 
                      // with Group4 compression.
                      myEncoderParameters.Param[0] = new EncoderParameter(myEncoder, (long)4);

                      // Write the image
                      using (FileStream fs = File.Create(sFinalFilePath + ".tif")) img.Save(fs, myImageCodecInfo, myEncoderParameters);

                      sNewFinalFilePath = ".tif";
                      break;

                     

              } // end switch

              // End impersonation
              if (objUserImpersonation.ImpersonationRequired == true)
              {
                  // Ends impersonation on the success path; the catch ends it on failure.
                  objUserImpersonation.EndImpersonation();
              }


          }
          catch (Exception e)
          {
              // A failed save still ends the impersonation begun above
              if (objUserImpersonation != null && objUserImpersonation.ImpersonationRequired == true)
              {
                  objUserImpersonation.EndImpersonation();
              }
              FlexLog.WriteLine("Error writing to image file " + e.Message, 
                  FlexLog.LogLevel.FATAL,
                  "DBFREE");
              // Null tells WriteCompleteImageRecord that nothing was written.
              return null;
          }
          finally
          {
              // The image is disposed on both the success and the failure path.
              if (img != null)
                  img.Dispose();
          }

          return sNewFinalFilePath;

      }
    }
    #endregion IMSDBFree
}
