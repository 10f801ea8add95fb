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

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class CorrectCheckMicrNumberCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal CorrectCheckMicrNumberCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public bool Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class CorrectNoteDenominationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal CorrectNoteDenominationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public bool Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class CorrectNoteSerialNumberCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal CorrectNoteSerialNumberCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public bool Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class CorrectTicketNumberCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal CorrectTicketNumberCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public bool Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class FindBatchCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal FindBatchCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public long Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((long)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class FindDeviceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal FindDeviceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public bool Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class FindSubBatchCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal FindSubBatchCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public long Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((long)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class InsertCheckCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal InsertCheckCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public long Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((long)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class InsertImageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal InsertImageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public long Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((long)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class InsertNoteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal InsertNoteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public long Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((long)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class InsertSDNotificationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal InsertSDNotificationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public bool Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class InsertTicketCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal InsertTicketCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public long Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((long)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class InsertUnknownCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal InsertUnknownCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public long Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((long)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class SetBatchInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal SetBatchInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public long Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((long)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class SetDeviceInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal SetDeviceInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public bool Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class SetNoteValidCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal SetNoteValidCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public bool Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class SetSerialNumberCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal SetSerialNumberCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public bool Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class SetSubBatchInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal SetSubBatchInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public long Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((long)(this.results[0])); }
           }
       }

       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       public partial class WriteCompleteImageRecordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
       {
           private object[] results;

           internal WriteCompleteImageRecordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
               : base(exception, cancelled, userState)
           {
               this.results = results;
           }

           public long Result
           {
               get { this.RaiseExceptionIfNecessary(); return ((long)(this.results[0])); }
           }
       }

       /// <summary>
       /// Client of the web database service (SOAP 1.1, document/literal). Url and Credentials are set by
       /// VELLENOWebDB.Connect from the registry.
       /// </summary>
       [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
       [System.Web.Services.WebServiceBindingAttribute(Name = "VELLENODataServiceSoap", Namespace = "http://tempuri.org/")]
       public partial class VELLENODataService : System.Web.Services.Protocols.SoapHttpClientProtocol
       {
           public VELLENODataService()
           {
               this.Url = "http://localhost/VELLENODataService.asmx";
           }


           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CorrectCheckMicrNumber", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public bool CorrectCheckMicrNumber(long i64CurrentSubBatch, string SerialNumber, int DocumentNumber)
           {
               object[] results = this.Invoke("CorrectCheckMicrNumber", new object[] { i64CurrentSubBatch, SerialNumber, DocumentNumber });
               return ((bool)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CorrectNoteDenomination", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public bool CorrectNoteDenomination(long i64CurrentSubBatch, int DocumentNumber, string CurrencyCode, string Denomination)
           {
               object[] results = this.Invoke("CorrectNoteDenomination", new object[] { i64CurrentSubBatch, DocumentNumber, CurrencyCode, Denomination });
               return ((bool)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CorrectNoteSerialNumber", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public bool CorrectNoteSerialNumber(long i64CurrentSubBatch, string SerialNumber, int DocumentNumber)
           {
               object[] results = this.Invoke("CorrectNoteSerialNumber", new object[] { i64CurrentSubBatch, SerialNumber, DocumentNumber });
               return ((bool)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CorrectTicketNumber", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public bool CorrectTicketNumber(long i64CurrentSubBatch, string TicketNumber, int DocumentNumber)
           {
               object[] results = this.Invoke("CorrectTicketNumber", new object[] { i64CurrentSubBatch, TicketNumber, DocumentNumber });
               return ((bool)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/FindBatch", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public long FindBatch(string DeviceID, string BatchNumber, string BatchStartTime)
           {
               object[] results = this.Invoke("FindBatch", new object[] { DeviceID, BatchNumber, BatchStartTime });
               return ((long)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/FindDevice", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public bool FindDevice(string DeviceID)
           {
               object[] results = this.Invoke("FindDevice", new object[] { DeviceID });
               return ((bool)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/FindSubBatch", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public long FindSubBatch(string DeviceID, string SubBatchNumber, long i64CurrentBatch)
           {
               object[] results = this.Invoke("FindSubBatch", new object[] { DeviceID, SubBatchNumber, i64CurrentBatch });
               return ((long)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetConfigurationValue", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public string GetConfigurationValue(string Parameter)
           {
               object[] results = this.Invoke("GetConfigurationValue", new object[] { Parameter });
               return ((string)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/InsertCheck", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public long InsertCheck(string MicrNumber, long checkID, long i64FrontImageID, long i64RearImageID, long i64CurrentSubBatch, int SequenceNumber, string Currency, float amount, bool modified)
           {
               object[] results = this.Invoke("InsertCheck", new object[] { MicrNumber, checkID, i64FrontImageID, i64RearImageID, i64CurrentSubBatch, SequenceNumber, Currency, amount, modified });
               return ((long)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/InsertImage", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public long InsertImage(int height, int width, string sFinalFilePath, string sReferencePath)
           {
               object[] results = this.Invoke("InsertImage", new object[] { height, width, sFinalFilePath, sReferencePath });
               return ((long)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/InsertNote", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public long InsertNote(string Currency, long noteID, long i64FrontImageID, long i64RearImageID, long i64CurrentSubBatch, string SerialNumber, string Denomination, int SequenceNumber, int Series)
           {
               object[] results = this.Invoke("InsertNote", new object[] { Currency, noteID, i64FrontImageID, i64RearImageID, i64CurrentSubBatch, SerialNumber, Denomination, SequenceNumber, Series });
               return ((long)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/InsertSDNotification", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public bool InsertSDNotification(long i64CurrentSubBatch, int DocumentNumber, string SDCode, bool UserAction)
           {
               object[] results = this.Invoke("InsertSDNotification", new object[] { i64CurrentSubBatch, DocumentNumber, SDCode, UserAction });
               return ((bool)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/InsertTicket", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public long InsertTicket(string TicketNumber, long ticketID, long i64FrontImageID, long i64RearImageID, long i64CurrentSubBatch, int SequenceNumber)
           {
               object[] results = this.Invoke("InsertTicket", new object[] { TicketNumber, ticketID, i64FrontImageID, i64RearImageID, i64CurrentSubBatch, SequenceNumber });
               return ((long)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/InsertUnknown", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public long InsertUnknown(long unknownID, long i64FrontImageID, long i64RearImageID, long i64CurrentSubBatch, int SequenceNumber)
           {
               object[] results = this.Invoke("InsertUnknown", new object[] { unknownID, i64FrontImageID, i64RearImageID, i64CurrentSubBatch, SequenceNumber });
               return ((long)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetBatchInfo", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public long SetBatchInfo(string DeviceID, long i64CurrentBatch, string BatchNumber, string BatchStartTime, string BatchEndTime, string BatchSubBatchCount, string[] BatchTextField)
           {
               object[] results = this.Invoke("SetBatchInfo", new object[] { DeviceID, i64CurrentBatch, BatchNumber, BatchStartTime, BatchEndTime, BatchSubBatchCount, BatchTextField });
               return ((long)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetConfigurationValue", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public void SetConfigurationValue(string Parameter, string Value)
           {
               this.Invoke("SetConfigurationValue", new object[] { Parameter, Value });
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetDeviceInfo", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public bool SetDeviceInfo(bool DevicePresentInDatabase, string DeviceID, string DeviceType, long i64CurrentBatch, System.DateTime SignedOn, System.DateTime SignedOff)
           {
               object[] results = this.Invoke("SetDeviceInfo", new object[] { DevicePresentInDatabase, DeviceID, DeviceType, i64CurrentBatch, SignedOn, SignedOff });
               return ((bool)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetNoteValid", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public bool SetNoteValid(long i64CurrentSubBatch, int DocumentNumber, string SerialNumber)
           {
               object[] results = this.Invoke("SetNoteValid", new object[] { i64CurrentSubBatch, DocumentNumber, SerialNumber });
               return ((bool)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetSerialNumber", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public bool SetSerialNumber(long i64CurrentSubBatch, int DocumentNumber, string SerialNumber)
           {
               object[] results = this.Invoke("SetSerialNumber", new object[] { i64CurrentSubBatch, DocumentNumber, SerialNumber });
               return ((bool)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetSubBatchInfo", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public long SetSubBatchInfo(string DeviceID, long i64CurrentBatch, long i64CurrentSubBatch, string BatchNumber, string SubBatchStartTime, string SubBatchEndTime, string SubBatchDocumentCount, string[] SubBatchTextField)
           {
               object[] results = this.Invoke("SetSubBatchInfo", new object[] { DeviceID, i64CurrentBatch, i64CurrentSubBatch, BatchNumber, SubBatchStartTime, SubBatchEndTime, SubBatchDocumentCount, SubBatchTextField });
               return ((long)(results[0]));
           }

           [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/WriteCompleteImageRecord", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
           public long WriteCompleteImageRecord(int height, int width, byte[] image, string filetype, string DeviceID, string BatchNumber, string SubBatchNumber, string FileName)
           {
               object[] results = this.Invoke("WriteCompleteImageRecord", new object[] { height, width, image, filetype, DeviceID, BatchNumber, SubBatchNumber, FileName });
               return ((long)(results[0]));
           }
       }
   }
}
