using System;
using System.Web.Services.Protocols;
using System.Web.Services;
using System.IO;
using System.Drawing;
using System.Threading;



namespace VELLENODataBase
{
namespace IMSDBWebService
   {
       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void CorrectCheckMicrNumberCompletedEventHandler(object sender, CorrectCheckMicrNumberCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void CorrectNoteDenominationCompletedEventHandler(object sender, CorrectNoteDenominationCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void CorrectNoteSerialNumberCompletedEventHandler(object sender, CorrectNoteSerialNumberCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void CorrectTicketNumberCompletedEventHandler(object sender, CorrectTicketNumberCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void FindBatchCompletedEventHandler(object sender, FindBatchCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void FindDeviceCompletedEventHandler(object sender, FindDeviceCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void FindSubBatchCompletedEventHandler(object sender, FindSubBatchCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void InsertCheckCompletedEventHandler(object sender, InsertCheckCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void InsertImageCompletedEventHandler(object sender, InsertImageCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void InsertNoteCompletedEventHandler(object sender, InsertNoteCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void InsertSDNotificationCompletedEventHandler(object sender, InsertSDNotificationCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void InsertTicketCompletedEventHandler(object sender, InsertTicketCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void InsertUnknownCompletedEventHandler(object sender, InsertUnknownCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void SetBatchInfoCompletedEventHandler(object sender, SetBatchInfoCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void SetDeviceInfoCompletedEventHandler(object sender, SetDeviceInfoCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void SetNoteValidCompletedEventHandler(object sender, SetNoteValidCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void SetSerialNumberCompletedEventHandler(object sender, SetSerialNumberCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void SetSubBatchInfoCompletedEventHandler(object sender, SetSubBatchInfoCompletedEventArgs e);

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public delegate void WriteCompleteImageRecordCompletedEventHandler(object sender, WriteCompleteImageRecordCompletedEventArgs e);
   }

    public class VELLENOWebDB : VELLENODataBase.VELLENODatabase
    {



        IMSDBWebService.IMSDBWebService webService;
        public VELLENOWebDB()
        {
            // Create a web service object
            webService = new IMSDBWebService.IMSDBWebService();

            webService.Timeout = -1;
        }

        #region Connect to the database
        public override Boolean Connect(String ConnectionString)
        {
            // Read the path for saved document files from the registry
            RetrieveDocumentStorageDirPath();

            return true;

        }
        #endregion Connect to the database
        #region Check the device
        public override Boolean FindDevice(String DeviceID)
        {
            return true;
        }
        #endregion

        #region Record Device Information




        public override Boolean SetDeviceInfo(Boolean DevicePresentInDatabase, String DeviceID, String DeviceType, Int64 i64CurrentBatch, DateTime SignedOn, DateTime SignedOff)
        {
            return true;
        }
        #endregion Record Device Information

        #region Record Batch Information

        public override Int64 FindBatch(String DeviceID, String BatchNumber, String BatchStartTime)
        {
            try
            {
                
                return webService.FindBatch(DeviceID, BatchNumber, BatchStartTime);
            }

            catch (Exception)
            {
                return 0;
            }
        }

        public override Int64 SetBatchInfo(String DeviceID, Int64 i64CurrentBatch, String BatchNumber, String BatchStartTime, String BatchEndTime, String BatchSubBatchCount, String[] BatchTextField)
        {

            try
            {
                webService.SetBatchInfo(DeviceID, i64CurrentBatch, BatchNumber, BatchStartTime, BatchEndTime, BatchSubBatchCount, BatchTextField);

            }

            catch (Exception)
            {

                return 0;
            }

            return 0;
        }
        #endregion Record Batch Information

        #region Record Sub Batch Information

        public override Int64 FindSubBatch(String DeviceID, String SubBatchNumber, Int64 i64CurrentBatch)
        {
            try
            {
                return webService.FindSubBatch(DeviceID, SubBatchNumber, i64CurrentBatch);
            }

            catch (Exception)
            {
                return 0;

            }
        }

        public override Int64 SetSubBatchInfo(String DeviceID, Int64 i64CurrentBatch, Int64 i64CurrentSubBatch, String SubBatchNumber, String SubBatchStartTime, String SubBatchEndTime, String SubBatchDocumentCount, String[] SubBatchTextField)
        {

            try
            {
                webService.SetSubBatchInfo(DeviceID, i64CurrentBatch, i64CurrentSubBatch, SubBatchNumber, SubBatchStartTime, SubBatchEndTime, SubBatchDocumentCount, SubBatchTextField);
            }
            catch (Exception)
            {
                return 0;
            }
            return 0;
        }
        #endregion Record Sub Batch Information

        #region Record Document Information

        #region Learn New Images
        public override Int64 InsertImage(Int32 height, Int32 width, String sFinalFilePath, String sReferencePath)
        {
            try
            {
                return webService.InsertImage(height, width, sFinalFilePath, sReferencePath);
            }
            catch
            {
            }
            return 0;

        }

        public override Int64 InsertNote(String Currency, Int64 NoteID, Int64 i64FrontImageID, Int64 i64RearImageID, Int64 i64CurrentSubBatch, String SerialNumber, String Denomination, Int32 SequenceNumber, Int32 Series)
        {

            try
            {
                return webService.InsertNote(Currency, NoteID, i64FrontImageID, i64RearImageID, i64CurrentSubBatch, SerialNumber, Denomination, SequenceNumber, Series);
            }
            catch (SoapException e)
            {
                string costr = e.Code.ToString();
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;

        }


        public override Int64 InsertCheck(String MicrNumber, Int64 CheckID, Int64 i64FrontImageID, Int64 i64RearImageID, Int64 i64CurrentSubBatch, Int32 SequenceNumber, String Currency, float amount, Boolean modified)
        {
            try
            {
                return webService.InsertCheck(MicrNumber, CheckID, i64FrontImageID, i64RearImageID, i64CurrentSubBatch, SequenceNumber, Currency, amount,modified);
            }
            catch (SoapException e)
            {
                string costr = e.Code.ToString();
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;

        }


        public override Int64 InsertTicket(String TicketNumber, Int64 TicketID, Int64 i64FrontImageID, Int64 i64RearImageID, Int64 i64CurrentSubBatch, Int32 SequenceNumber)
        {
            try
            {
                webService.InsertTicket(TicketNumber, TicketID, i64FrontImageID, i64RearImageID, i64CurrentSubBatch, SequenceNumber);
            }
            catch (SoapException e)
            {
                string costr = e.Code.ToString();
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;

        }


        public override Int64 InsertUnknown(Int64 UnknownID, Int64 i64FrontImageID, Int64 i64RearImageID, Int64 i64CurrentSubBatch, Int32 SequenceNumber)
        {
            return 0;
        }
        #endregion Learn New Images

        #region Update Document Problems, Validation status, Serial Number, Sent for Processing
        public override Boolean SetNoteValid(Int64 i64CurrentSubBatch, Int32 DocumentNumber, String SerialNumber)
        {
            try
            {
                webService.SetNoteValid(i64CurrentSubBatch, DocumentNumber, SerialNumber);
            }
            catch (SoapException)
            {
                return false;
            }

            return true;
        }

        public override Boolean SetSerialNumber(Int64 i64CurrentSubBatch, Int32 DocumentNumber, String SerialNumber)
        {
            return true;
        }


        #endregion Update Document Validation status, Serial Number
        #region Update Document Problems

        public override Boolean CorrectNoteSerialNumber(Int64 i64CurrentSubBatch, String SerialNumber, Int32 DocumentNumber)
        {
            try
            {
                webService.CorrectNoteSerialNumber(i64CurrentSubBatch, SerialNumber, DocumentNumber);
            }
            catch (SoapException)
            {
            }
            return true;
        }

        public override Boolean CorrectCheckMicrNumber(Int64 i64CurrentSubBatch, String SerialNumber, Int32 DocumentNumber)
        {
            try
            {
                webService.CorrectCheckMicrNumber(i64CurrentSubBatch, SerialNumber, DocumentNumber);
            }
            catch (SoapException)
            {
               
            }

            return true;
        }

        public override Boolean CorrectTicketNumber(Int64 i64CurrentSubBatch, String TicketNumber, Int32 DocumentNumber)
        {
            try
            {
                webService.CorrectTicketNumber(i64CurrentSubBatch, TicketNumber, DocumentNumber);
            }
            catch (SoapException)
            {
            }

            return true;
        }

        public override Boolean CorrectDenomination(Int64 i64CurrentSubBatch, Int32 DocumentNumber, String CurrencyCode, String Denomination)
        {
            try
            {
                webService.CorrectNoteDenomination(i64CurrentSubBatch, DocumentNumber, CurrencyCode, Denomination);
            }
            catch (SoapException)
            {
            }

            return true;
        }



        #endregion Update document problems

        #region Record Serial Dispensing Information
        public override Boolean InsertSDNotification(Int64 i64CurrentSubBatch, Int32 DocumentNumber, String SDCode, Boolean UserAction)
        {
            return true;
        }

        #endregion Record Serial Dispensing Information

        #endregion Record Document Information

        #region Database Configuration Routines
        public override String GetConfigurationValue(String Parameter)
        {
            try
            {
                return webService.GetConfigurationValue(Parameter);
            }
            catch (Exception)
            {
                return null;
            }

        }

        public override Boolean SetConfigurationValue(String Parameter, String Value)
        {
            try
            {

                webService.SetConfigurationValue(Parameter, Value);
                return true;
            }
            catch (Exception err)
            {
                if (err.InnerException != null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        #endregion Database Configuration Routines

        public override Int32 GetDeviceCount()
        {
            return 1;

        }


      public override String GetImageFileFormat(String sDpcType)
        {
            return VELLENODataBase.VELLENOImageFileFormats.GetImageFileFormat(sDpcType);
        }

      public override Int64 WriteCompleteImageRecord(Int32 height, Int32 width, MemoryStream ms, String filetype, String DeviceID, String BatchNumber, String SubBatchNumber, String FileName)
      {
          String sFinalFilePath = "";

          try
          {
              // Calculate reference path
              String sDocumentReferencePath = this.sDocumentReferencePath + DeviceID + "/" + BatchNumber + "/" + SubBatchNumber + "/";

              // Calculate file name
              if (!sFinalFilePath.EndsWith("\\"))
              {
                  sFinalFilePath += "\\";
              }
              sFinalFilePath += DeviceID + "\\" + BatchNumber + "\\" + SubBatchNumber + "\\";

              if (!System.IO.Directory.Exists(sFinalFilePath))
              {
                  // The directory does not exist, create it
                  System.IO.Directory.CreateDirectory(sFinalFilePath);
              }

              // Write the image to our document storage drive
              string ext = WriteImageFile(ms, Path.Combine(sFinalFilePath, FileName), filetype);
              sFinalFilePath = Path.Combine(sFinalFilePath, FileName + ext);
              sDocumentReferencePath = sDocumentReferencePath + FileName + ext;

              // Check if the image file has been successfully written or moved
              if (ext == null)
              {
                  return 0;
              }

              // Learn the new image in the database
              return InsertImage(height, width, sFinalFilePath, sDocumentReferencePath);
          }
          catch (Exception)
          {
              return 0;
          }

      }

      private string WriteImageFile(MemoryStream ms, String sFinalFilePath, String filetype)
      {
          string sNewFinalFilePath = null;
          try
          {
              // Write the image to the disk
              Image img = Image.FromStream(ms);


              switch (GetImageFileFormat(filetype))
              {

                  case VELLENODataBase.VELLENOImageFileFormats.JPEGType:
                      img.Save(sFinalFilePath + ".jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                      sNewFinalFilePath = ".jpg";
                      break;

                  case VELLENODataBase.VELLENOImageFileFormats.G4TIFFType:
                      System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo;
                      System.Drawing.Imaging.Encoder myEncoder;
                      System.Drawing.Imaging.EncoderParameters myEncoderParameters;

                      // Set the encoder to TIFF
                      myImageCodecInfo = GetCodec("image/tiff");
                      // Create an Encoder object based on the GUID 
                      // for the Compression parameter category.
                      myEncoder = System.Drawing.Imaging.Encoder.Compression;

                      // Create an EncoderParameters object.
                      // An EncoderParameters object contains an array of 
                      // EncoderParameter objects. 
                      myEncoderParameters = new System.Drawing.Imaging.EncoderParameters();

                      // Save the bitmap as a TIFF file 
                      // with Group4 compression.
                      myEncoderParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(myEncoder, (long)4);

                      // Write the image
                      img.Save(sFinalFilePath + ".tif", myImageCodecInfo, myEncoderParameters);

                      sNewFinalFilePath = ".tif";
                      break;
              }
          }
          catch (Exception)
          {
              return null;
          }
          
          return sNewFinalFilePath;

      }

    }
}
