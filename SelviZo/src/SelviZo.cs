/*
 * Routes batch DataSets to XML files through a background writer thread, and parses MICR line text
 * into fields. SelviZoArbitrator reads OUTFileType from the machine registry and returns an
 * IMSXMLOUT or its VELLENOElevonOut subclass. Write puts a DataSet on the shared BlockingQueue,
 * and initializeOutput starts the thread that drains it. IMSXMLOUT's loop writes each DataSet to
 * DBFreeOutputRoot as DataSetName plus ".xml". Sets queued before initializeOutput wait in the
 * queue until the thread starts. CAMicr parses its input once, in the constructor, and its
 * properties return empty strings for fields that were not found.
 */
using VELLENOCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace SelviZo
{
    public static class SelviZoArbitrator
    {
        public static SelviZo GetDirectOut()
        {
            // CreateSubKey opens the key or creates it if absent; a missing OUTFileType value
            // defaults to "IMSXMLOUT".
            RegistryKey oRegistrySettings = Registry.LocalMachine.CreateSubKey("SOFTWARE\\LanviTo\\VELLENO\\Inserter\\Database");
            string sDirectOutType = oRegistrySettings.GetValue("OUTFileType", "IMSXMLOUT").ToString();

            switch (sDirectOutType)
            {
                case "IMSELAVONOUT":
                    return new VELLENOElevonOut();
                case "IMSXMLOUT":
                    return new IMSXMLOUT();
            }

            // Any unrecognized type name falls back to the XML writer.
            return new IMSXMLOUT();
        }
    }

    public abstract class SelviZo
    {
        public enum OutputStatus { OUTPUT_SUCCESS, OUTPUT_FAIL, OUTPUT_PENDING };

        protected BlockingQueue<DataSet> WriteQueue = new BlockingQueue<DataSet> ();
        private Thread WriteThread;

        protected abstract void WriteThreadMain ();
        
        /// <summary>
        /// Returns the queue length read right after enqueueing, under a separate lock, so the
        /// writer thread may already have taken items off; -1 means the enqueue threw, for example
        /// when ds is null.
        /// </summary>
        public virtual int Write (DataSet ds)
        {
            try
            {
                FlexLog.WriteLine("enqueuing batch data", FlexLog.LogLevel.ALL, "SelviZo");
                WriteQueue.Enqueue(ds);
                FlexLog.WriteLine("batch data queued " + WriteQueue.Count, FlexLog.LogLevel.ALL, "SelviZo" );
                return WriteQueue.Count;
            }
            catch (Exception ex)
            {
                FlexLog.WriteLine("Error Queueing direct out data " + ex.Message, VELLENOCommon.FlexLog.LogLevel.ERROR, "SelviZo");
                return -1;
            }
        }


        // base implementation must be called first if subclass overrides

        public virtual bool initializeOutput ()
        {
            try
            {
                // The thread is started before initialize runs, and with default settings it is a
                // foreground thread whose loop never exits.
                WriteThread = new Thread (new ThreadStart (WriteThreadMain));
                WriteThread.Start ();
                return this.initialize ();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected virtual bool initialize ()
        {
            return true;
        }

        /// <summary>
        /// Reports OUTPUT_FAIL unless a subclass overrides it.
        /// </summary>
        protected virtual OutputStatus WriteStatus {
            get {
                return OutputStatus.OUTPUT_FAIL; 
            }
        }

        public virtual event OutputComplete Out;
		
		/// <summary>
		/// Returns "JPEG" whatever sDpcType is.
		/// </summary>
		public virtual string GetImageFileFormat(string sDpcType)
		{
			return "JPEG";
		}
    }

    // XMLStyle direct out

    class IMSXMLOUT : SelviZo
    {
        public override event OutputComplete Out;
     

        protected override void WriteThreadMain ()
        {
            while (true)
            {
                try
                {
                    FlexLog.WriteLine ("Write Queue Thread blocking", FlexLog.LogLevel.ALL, "SelviZo");
                    // Blocks on the queue's semaphore until Write adds a DataSet.
                    DataSet ds = WriteQueue.Dequeue ();
                    FlexLog.WriteLine ("Write Queue Thread deuque complete", FlexLog.LogLevel.ALL, "SelviZo");

                     // The registry is read again for every DataSet, so a changed DBFreeOutputRoot
                     // applies from the next write on.
                     RegistryKey keyVELLENORoot = Registry.LocalMachine.CreateSubKey("SOFTWARE\\LanviTo\\VELLENO\\Inserter\\Database");
                    

                    string path = keyVELLENORoot.GetValue("DBFreeOutputRoot", "c:\\Temp").ToString();
                    keyVELLENORoot.Close();
                    // Example: root "c:\Temp" and DataSetName "Batch01" give
                    // "c:\Temp\Batch01.xml"; a later set with the same name writes to the same
                    // path.
                    path = Path.Combine(path, ds.DataSetName + ".xml");
                    ds.WriteXml (path);
                }
                catch (Exception ex)
                {
                    // The failed DataSet is not requeued; the loop goes back to waiting for the
                    // next one.
                    FlexLog.WriteLine ("XML Direct Out Error writing XML " + ex.Message, FlexLog.LogLevel.ERROR, "XMLDirectOut");
                }
            }
        }



    }

    // Elevon direct out: the same one output file per batch DataSet in DBFreeOutputRoot as the XML writer.

    class VELLENOElevonOut : IMSXMLOUT
    {
    }

}



/////////////////
///// MICR /////
////////////////



namespace SelviZo
{
    /// <summary>
    /// Splits a MICR line into routing, account, serial, EPC and aux on-us fields using ':' and
    /// '&lt;' as delimiters.
    /// </summary>
    public class CAMicr
    {
        private string CurrentMICR;
        private string sRouting;
        private string sEPC;
        private string sSerial;
        private string sAccount;
        private string sAuxOnUs;

        #region Properties

        public string RoutingNumber
        {
            get { if (sRouting != null) return sRouting; else return ""; }
        }
        public string EPC
        {
            get { if (sEPC != null) return sEPC; else return ""; }
        }
        public string SerialNumber
        {
            get { if (sSerial != null) return sSerial; else return ""; }
        }
        public string AccountNumber
        {
            get { if (sAccount != null) return sAccount; else return ""; }
        }
        public string BusinessSerialNumber
        {
            get { if (sAuxOnUs != null) return sAuxOnUs; else return ""; }
        }
        #endregion

        #region Constructors/Destructors

        public CAMicr(string MICRIn)
        {
            CurrentMICR = MICRIn;
            Parse();
        }
        #endregion

        #region Parse

        //this function will determine which portion of the MEL line has been read, and calculate accordingly

        private void Parse()
        {

            // With null input every field stays null, so each property returns "".
            if (CurrentMICR != null)
            {

                //save index
                int nIndex = CurrentMICR.IndexOf(':');
                // EPC is the one character just before the first ':'; with no ':' nIndex is -1 and
                // workingMICR is the whole string.
                if (nIndex > 0)
                    sEPC = CurrentMICR.Substring(nIndex - 1, 1);

                string workingMICR = CurrentMICR.Substring(nIndex + 1);

                int i = workingMICR.IndexOf(':');
                if (i > 0)
                    sRouting = workingMICR.Substring(0, i);

                // Example "5:123456789:<98765<1001": EPC "5", routing "123456789", temp
                // "<98765<1001" loses its leading '<', giving account "98765" and serial "1001".
                string temp = workingMICR.Substring(workingMICR.IndexOf(':') + 1); //remove transit plus one character
                if (temp.IndexOf('<') == 0)
                    temp = temp.Substring(1);

                int j = temp.IndexOf('<');
                if (j > 0)
                    sAccount = temp.Substring(0, temp.IndexOf('<'));

                // If temp has no '<', IndexOf gives -1 and the serial becomes all of temp.
                sSerial = temp.Substring(temp.IndexOf('<') + 1);

                // The aux on-us field is read only when the whole line starts with '<', taking the
                // text up to the next '<'.
                int k = CurrentMICR.IndexOf('<');
                if (k == 0)
                {
                    temp = CurrentMICR.Substring(k + 1);
                    int l = temp.IndexOf('<');
                    if (l > 0)
                        sAuxOnUs = temp.Substring(0, l);
                }
            }

        }
        #endregion
    }
}
