/*
 * Defines an abstract store for device, batch, sub-batch, image and per-document records (notes,
 * checks, tickets and unknown documents), along with corrections, notifications and configuration
 * values. The base class also loads two paths from the registry into protected fields and finds
 * image encoders by MIME type. The single concrete subclass hands almost every call to a web
 * service proxy, whose URL and NTLM credentials Connect reads from the registry, so Connect has to
 * succeed before other calls go to that URL with those credentials. The document inserts take
 * front and rear image IDs and a sub-batch ID as longs, the same type InsertImage and the
 * sub-batch methods return.
 */
using System;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.IO;
using System.Drawing.Imaging;

namespace VELLENODataBase
{
    public abstract class VELLENODatabase
    {
        #region MemberVariables
        /// <summary>
        /// Assigned in the shown code only by RetrieveDocumentStorageDirPath, so it stays null
        /// until that method succeeds.
        /// </summary>
        protected string sDocumentStorageDirPath = null;
        /// <summary>
        /// Assigned in the shown code only by RetrieveDocumentReferencePath, so it stays null until
        /// that method succeeds.
        /// </summary>
        protected string sDocumentReferencePath = null;
        #endregion
        
        /// <summary>
        /// Subclasses decide what being connected means; the web subclass reports true whether or
        /// not Connect has run or succeeded.
        /// </summary>
        public abstract bool Connected
        {
            get;
        }

        public abstract bool Connect(string ConnectionString);

        public abstract bool FindDevice(string DeviceID);

        public abstract bool SetDeviceInfo(bool DevicePresentInDatabase, string DeviceID, string DeviceType, long i64CurrentBatch,
                    DateTime SignedOn, DateTime SignedOff);

        public abstract long FindBatch(string DeviceID, string BatchNumber, string BatchStartTime);

        public abstract long SetBatchInfo(string DeviceID, long i64CurrentBatch, string BatchNumber,
                    string BatchStartTime, string BatchEndTime, string BatchSubBatchCount, string[] BatchTextField);

        public abstract long FindSubBatch(string DeviceID, string SubBatchNumber, long i64CurrentBatch);

        public abstract long SetSubBatchInfo(string DeviceID, long i64CurrentBatch, long i64CurrentSubBatch
                                        , string BatchNumber, string SubBatchStartTime, string SubBatchEndTime
                                        , string SubBatchDocumentCount, string[] SubBatchTextField);

        /// <summary>
        /// Takes a stored file path together with a separate reference path, matching the two
        /// registry paths this base class loads.
        /// </summary>
        public abstract long InsertImage(int height, int width, string sFinalFilePath, string sReferencePath);

        public abstract long InsertNote(string Currency, long noteID, long i64FrontImageID, long i64RearImageID
                , long i64CurrentSubBatch, string SerialNumber, string Denomination, int SequenceNumber, int Series);

        public abstract long InsertCheck(string MicrNumber, long checkID, long i64FrontImageID, long i64RearImageID
            , long i64CurrentSubBatch, int SequenceNumber, string Currency, float amount, bool modified);

        public abstract long InsertTicket(string TicketNumber, long ticketID, long i64FrontImageID, long i64RearImageID
            , long i64CurrentSubBatch, int SequenceNumber);

        public abstract long InsertUnknown(long unknownID, long i64FrontImageID, long i64RearImageID
            , long i64CurrentSubBatch, int SequenceNumber);

        public abstract bool SetNoteValid(long i64CurrentSubBatch, int DocumentNumber, string SerialNumber);
        
        public abstract bool SetSerialNumber(long i64CurrentSubBatch, int DocumentNumber, string SerialNumber);

        public abstract bool CorrectNoteSerialNumber(long i64CurrentSubBatch, string SerialNumber, int DocumentNumber);

        public abstract bool CorrectCheckMicrNumber(long i64CurrentSubBatch, string SerialNumber, int DocumentNumber);
   
        public abstract bool CorrectTicketNumber(long i64CurrentSubBatch, string TicketNumber, int DocumentNumber);

        public abstract bool CorrectDenomination(long i64CurrentSubBatch, int DocumentNumber, string CurrencyCode, string Denomination);

        public abstract bool InsertSDNotification(long i64CurrentSubBatch, int DocumentNumber, string SDCode, bool UserAction);

        public abstract string GetConfigurationValue(string Parameter);

        public abstract bool SetConfigurationValue(string Parameter, string Value);

        public abstract int GetDeviceCount();

        /// <summary>
        /// Takes the image as a stream rather than a file path; the web subclass sends the stream's
        /// full contents as a byte array.
        /// </summary>
        public abstract long WriteCompleteImageRecord(int height, int width, System.IO.MemoryStream ms, string filetype,
                string DeviceID, string BatchNumber, string SubBatchNumber, string FileName);

        /// <summary>
        /// Does nothing by default, and the web subclass keeps that default, so callers can always
        /// call it without a check.
        /// </summary>
        public virtual void Disconnect()
        {
        }

        /// <summary>
        /// Also a no-op by default and not overridden by the web subclass.
        /// </summary>
        public virtual void BatchComplete()
        {
        }

        /// <summary>
        /// Returns "JPEG" for every document type, since sDocType is not read here.
        /// </summary>
        public virtual string GetImageFileFormat(string sDocType)
        {
            return "JPEG";
        }
   
        /// <summary>
        /// Returns true once the storage path field is set and false on any exception, in which
        /// case the field keeps its earlier value.
        /// </summary>
        public bool RetrieveDocumentStorageDirPath()
        {
            try
            {
                // Opens the key for writing, so the call can fail on access rights as well as on a
                // missing key; a missing key gives null and the next line throws, which the catch
                // turns into false.
                RegistryKey rgkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Inserter\StoragePath", true);
                // Falls back to C:\temp when the value is missing.
                sDocumentStorageDirPath = (string)rgkey.GetValue("DocumentStoragePath", "C:\\temp");
                // Writes the value back, so a fallback used once is stored and read as a real
                // value from then on.
                rgkey.SetValue("DocumentStoragePath",sDocumentStorageDirPath);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public bool RetrieveDocumentReferencePath()
        {
            try
            {
                RegistryKey rgkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Inserter\StoragePath", true);
                sDocumentReferencePath = (string)rgkey.GetValue("DocumentReferencePath", "http://" + System.Environment.MachineName + "/images/");
                rgkey.SetValue("DocumentReferencePath", sDocumentReferencePath);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Walks the installed GDI+ encoders and returns the first one whose MIME type matches
        /// exactly; the comparison is case-sensitive, so "image/jpeg" matches the JPEG encoder and
        /// "image/JPEG" does not.
        /// </summary>
        protected ImageCodecInfo GetCodec(string mimeType)
        {
            foreach (ImageCodecInfo info in ImageCodecInfo.GetImageEncoders())
            {
                if (info.MimeType.Equals(mimeType))
                    return info;
            }

            // Throws a plain Exception rather than returning null, so callers that cannot afford
            // to fail need their own catch.
            throw new Exception(mimeType + " mime type not found in ImageCodecInfo");
        }
    }
    
    /// <summary>
    /// Database interface for the Web Database (IPUSH).
    /// </summary>
    class VELLENOWebDB : VELLENODatabase
    {
        /// <summary>
        /// Created with the object, so calls made before Connect use whatever URL and credentials
        /// the proxy has by default.
        /// </summary>
        private VELLENODataBase.IMSDBWebService.VELLENODataService ipush = new VELLENODataBase.IMSDBWebService.VELLENODataService();

        public VELLENOWebDB()
        {
            // Sets the proxy timeout to -1 before any call is made.
            ipush.Timeout = -1;
        }
	
        public override bool Connected
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Ignores ConnectionString; every setting comes from the registry key opened read-only
        /// below.
        /// </summary>
        public override bool Connect(string ConnectionString)
        {
            Microsoft.Win32.RegistryKey rgkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                "SOFTWARE\\LanviTo\\VELLENO\\Inserter\\Database");
            // A missing key or URL value returns false before the proxy is touched.
            if (rgkey == null)
            {
                return false;
            }

            string url = (string)rgkey.GetValue("URL");
            if (url == null)
            {
                return false;
            }
            // The URL is set before the credential values are checked, so a false return from the
            // next check still leaves the proxy pointing at the new URL, without credentials.
            ipush.Url = url;
            string username = (string)rgkey.GetValue("username");
            string password = (string)rgkey.GetValue("password");
            string domainname = (string)rgkey.GetValue("domainname");
            // All three values must be present, though an empty string passes this check.
            if (username == null || password == null || domainname == null)
            {
                return false;
            }
            System.Net.NetworkCredential nc = new System.Net.NetworkCredential(username, password, domainname);
            System.Net.CredentialCache cc = new System.Net.CredentialCache();
            // The cache binds the credentials to this exact URL under the NTLM scheme only; a URL
            // that is not a valid absolute URI makes the Uri constructor throw, and that exception
            // is not caught here.
            cc.Add(new Uri(ipush.Url), "NTLM", nc);

            // Replaces any earlier credentials, so calling Connect again with new registry values
            // takes full effect.
            ipush.Credentials = cc;

            return true;
        }

        public override bool FindDevice(string DeviceID)
        {
            // Every override below passes its arguments straight to the service, with no local
            // checks, and returns its result as is; only GetConfigurationValue and
            // SetConfigurationValue catch the service's failure.
            return ipush.FindDevice(DeviceID);
        }

        public override bool SetDeviceInfo(bool DevicePresentInDatabase, string DeviceID, string DeviceType, long i64CurrentBatch,
                    DateTime SignedOn, DateTime SignedOff)
        {
            return ipush.SetDeviceInfo(DevicePresentInDatabase,DeviceID,DeviceType,i64CurrentBatch,SignedOn,SignedOff);
        }

        public override long FindBatch(string DeviceID, string BatchNumber, string BatchStartTime)
        {
            return ipush.FindBatch(DeviceID, BatchNumber, BatchStartTime);
        }

        public override long SetBatchInfo(string DeviceID, long i64CurrentBatch, string BatchNumber,
                string BatchStartTime, string BatchEndTime, string BatchSubBatchCount, string[] BatchTextField)
        {
            return ipush.SetBatchInfo(DeviceID, i64CurrentBatch, BatchNumber, BatchStartTime, BatchEndTime
                    , BatchSubBatchCount, BatchTextField);
        }

        public override long FindSubBatch(string DeviceID, string SubBatchNumber, long i64CurrentBatch)
        {
            return ipush.FindSubBatch(DeviceID, SubBatchNumber, i64CurrentBatch);
        }

        public override long SetSubBatchInfo(string DeviceID, long i64CurrentBatch, long i64CurrentSubBatch
                                        , string BatchNumber, string SubBatchStartTime, string SubBatchEndTime
                                        , string SubBatchDocumentCount, string[] SubBatchTextField)
        {
            return ipush.SetSubBatchInfo(DeviceID, i64CurrentBatch, i64CurrentSubBatch, BatchNumber,
                SubBatchStartTime, SubBatchEndTime, SubBatchDocumentCount, SubBatchTextField);
        }

        public override long InsertImage(int height, int width, string sFinalFilePath, string sReferencePath)
        {
            return ipush.InsertImage(height, width, sFinalFilePath, sReferencePath);
        }

        public override long InsertNote(string Currency, long NoteID, long i64FrontImageID, long i64RearImageID
                                        , long i64CurrentSubBatch, string SerialNumber, string Denomination
                                        , int SequenceNumber, int Series)
        {
            return ipush.InsertNote(Currency, NoteID, i64FrontImageID, i64RearImageID
                                        , i64CurrentSubBatch, SerialNumber, Denomination
                                        , SequenceNumber, Series);
        }

        public override long InsertCheck(string MicrNumber, long CheckID, long i64FrontImageID, long i64RearImageID,
            long i64CurrentSubBatch, int SequenceNumber, string Currency, float amount, bool modified)
        {
            return ipush.InsertCheck(MicrNumber, CheckID, i64FrontImageID, i64RearImageID,
            i64CurrentSubBatch, SequenceNumber, Currency, amount, modified);
        }

        public override long InsertTicket(string TicketNumber, long TicketID, long i64FrontImageID, long i64RearImageID
            , long i64CurrentSubBatch, int SequenceNumber)
        {
            return ipush.InsertTicket(TicketNumber, TicketID, i64FrontImageID, i64RearImageID
            , i64CurrentSubBatch, SequenceNumber);
        }

        public override long InsertUnknown(long unknownID, long i64FrontImageID, long i64RearImageID,
            long i64CurrentSubBatch, int SequenceNumber)
        {
            return ipush.InsertUnknown(unknownID, i64FrontImageID, i64RearImageID,i64CurrentSubBatch, SequenceNumber);
        }
        
        public override bool SetNoteValid(long i64CurrentSubBatch, int DocumentNumber, string SerialNumber)
        {
            return ipush.SetNoteValid(i64CurrentSubBatch, DocumentNumber, SerialNumber);
        }        

        public override bool SetSerialNumber(long i64CurrentSubBatch, int DocumentNumber, string SerialNumber)
        {
            return ipush.SetSerialNumber(i64CurrentSubBatch, DocumentNumber, SerialNumber);
        }

        public override bool CorrectNoteSerialNumber(long i64CurrentSubBatch, string SerialNumber, int DocumentNumber)
        {
            return ipush.CorrectNoteSerialNumber(i64CurrentSubBatch, SerialNumber, DocumentNumber);
        }

        public override bool CorrectCheckMicrNumber(long i64CurrentSubBatch, string MicrNumber, int DocumentNumber)
        {
            return ipush.CorrectCheckMicrNumber(i64CurrentSubBatch, MicrNumber, DocumentNumber);
        }

        public override bool CorrectTicketNumber(long i64CurrentSubBatch, string TicketNumber, int DocumentNumber)
        {
            return ipush.CorrectTicketNumber(i64CurrentSubBatch, TicketNumber, DocumentNumber);
        }

        public override bool CorrectDenomination(long i64CurrentSubBatch, int DocumentNumber, string CurrencyCode, string Denomination)
        {
            // Forwards to a service method with a different name, CorrectNoteDenomination, and
            // keeps this method's argument order.
            return ipush.CorrectNoteDenomination(i64CurrentSubBatch, DocumentNumber, CurrencyCode, Denomination);
        }

        public override bool InsertSDNotification(long i64CurrentSubBatch, int DocumentNumber, string SDCode, bool UserAction)
        {
            return ipush.InsertSDNotification(i64CurrentSubBatch, DocumentNumber, SDCode, UserAction);
        }
  
        /// <summary>
        /// Returns null whenever the service call throws, so a null result covers any error raised
        /// here.
        /// </summary>
        public override string GetConfigurationValue(string Parameter)
        {
            try
            {
                return ipush.GetConfigurationValue(Parameter);
            }
            catch (Exception)
            {
                // The exception is dropped, so the cause of the failure is not reported to the
                // caller.
                return null;
            }
        }

        /// <summary>
        /// Returns true once the service call returns without throwing; the service returns no
        /// result that is checked here.
        /// </summary>
        public override bool SetConfigurationValue(string Parameter, string Value)
        {
            try
            {
                ipush.SetConfigurationValue(Parameter, Value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 0 without calling the service.
        /// </summary>
        public override int GetDeviceCount()
        {
            return 0;
        }
        public override long WriteCompleteImageRecord(int height, int width, System.IO.MemoryStream ms, string filetype,
                string DeviceID, string BatchNumber, string SubBatchNumber, string FileName)
        {
            // ToArray copies the entire stream contents regardless of the current Position, so the
            // caller does not need to rewind the stream first.
            byte[] image = ms.ToArray();
            // The stream's byte copy goes in the same call as the device, batch, sub-batch and
            // file names, so this one request replaces the separate image and batch calls above
            // for callers that use it.
            long returnvalue =  ipush.WriteCompleteImageRecord(height, width, image, filetype,
                    DeviceID, BatchNumber, SubBatchNumber, FileName);
            return returnvalue;
        }

    }
}
