/*
 * Keeps an encrypted license record in two copies, a binary registry value under the local machine
 * hive and a length-prefixed key.emk file beside the entry assembly, and turns it into a demo
 * flag, remaining demo days and a connection limit. Each constructor holds the system-wide named
 * mutex while it works, so only one thread or process at a time reads or writes the copies. The
 * parameterless constructor validates through GetKey, which may rewrite or destroy the record. The
 * other constructors only load the record, or install a supplied one first. SaveKey is the only
 * writer, and TrashKey saves a record marked -2 that later checks reject.
 */
using System;
using System.Text;
using CAAssistGroup;
using System.Security.Cryptography;
using VELLENOCommon;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Threading;

namespace DataReceiver
{
    internal class Licensing
    {

        /// <summary>
        /// A named mutex is visible to every process on the machine, so separate instances of the
        /// program share this lock.
        /// </summary>
        public static Mutex MuTexLock = new Mutex(false, "LicLock");
        ulong FeatureMask;
        int iSysKey;
        /// <summary>
        /// Holds a positive number of demo days, -1 for a permanent key, or -2 for a record
        /// destroyed by TrashKey; GetKey treats any other value as invalid.
        /// </summary>
        int iDur;
        DateTime LastExecuteDate;
        DateTime dtKeyOrg;
        int iConnectionLimit;

        /// <summary>
        /// Validates the stored key and installs a fresh demo key whenever GetKey returns false.
        /// </summary>
        public Licensing()
        {
            MuTexLock.WaitOne();

            try

            {
                // Any false result installs a new 120-day demo key, whatever the cause: no key
                // present, a mismatch, expiry or tampering. StartInitialDemoMode leaves
                // iConnectionLimit at 0 in this instance.
                if (!GetKey())
                    StartInitialDemoMode();
            }

            catch (Exception ex)
            {
                FlexLog.WriteLine("License constructor error " + ex.Message, FlexLog.LogLevel.Default, "License validation");
            }
            finally
            {
                // The release sits in finally so that an exception cannot leave the named mutex
                // held by this thread.
                MuTexLock.ReleaseMutex();
            }

        }

        /// <summary>
        /// Only the overload matters here; the ReadOnlyKey value is never read. It loads the stored
        /// key without the checks and rewrites that GetKey performs.
        /// </summary>
        public Licensing(bool ReadOnlyKey)
        {
            
            MuTexLock.WaitOne();

            try
            {
                ReadOnly();
            }

            catch (Exception ex)
            {
                FlexLog.WriteLine("License read constructor error " + ex.Message, FlexLog.LogLevel.Default, "License validation");
            }
            finally
            {
                MuTexLock.ReleaseMutex();
            }

        }

        /// <summary>
        /// Decrypts a supplied key, copies its fields and saves them to both stores. The SysKey it
        /// carries is not compared with this machine here.
        /// </summary>
        public Licensing(byte[] btkey)
        {
            MuTexLock.WaitOne();
            try 
	        {
                byte[] btKeyBase = Encryption.DecryptBlock(btkey);
                string szstrBase = (ASCIIEncoding.ASCII).GetString(btKeyBase);
                NamedValueCollectionEX nc = NamedValueCollectionEX.FromString(szstrBase);

                // The field names must match those SaveKey writes. A missing or malformed field
                // throws, and nothing is saved.
                FeatureMask = UInt64.Parse(nc["FeatureMask"]);
                iSysKey = int.Parse(nc["SysKey"]);
                iDur = int.Parse(nc["DemoDuration"]);
                LastExecuteDate = DateTime.Parse(nc["LastExecuteDate"]);
                dtKeyOrg = DateTime.Parse(nc["AppliedDate"]);
                // SaveKey overwrites the parsed LastExecuteDate with the current time before
                // writing.
                SaveKey();
	        }
	        catch (Exception ex)
	        {
                FlexLog.WriteLine("License byte array constructor error " + ex.Message, FlexLog.LogLevel.Default, "License validation");
	        }
            finally
            {
                // reports the key now in force, whether the supplied one was installed or not
                ReadOnly();
                MuTexLock.ReleaseMutex();
            }
            

        }

        /// <summary>
        /// Creates a 120-day demo record with no feature bits, bound to this machine's CPU value
        /// and starting today.
        /// </summary>
        void StartInitialDemoMode()
        {
            FeatureMask = 0;
            iSysKey = CAAssistGroup.CASysInfo.GetCompositeCPU();
            iDur = 120;
            LastExecuteDate = DateTime.Now;
            dtKeyOrg = DateTime.Now;
            SaveKey();
        }

        public bool DemoMode { get { return (iDur > 0); } }
        /// <summary>
        /// Counts whole days since the key was applied. For example, iDur 120 and dtKeyOrg 30.5
        /// days ago give Days 30, so 90 is returned. On or after day 120 the result is 0.
        /// </summary>
        public int DemoDurationRemaining { get 
        { 
            if(iDur>0)
            {
               TimeSpan ts1 = DateTime.Now - dtKeyOrg;
               if (ts1.Days < iDur)
                   return (iDur - (DateTime.Now - dtKeyOrg).Days);
               return 0;
            }

        return 0;        
        }}

        /// <summary>
        /// Loads the registry copy and sets the connection limit without checking the CPU value or
        /// the file copy, and without writing anything.
        /// </summary>
        void ReadOnly()
        {
            NamedValueCollectionEX nc = null;
            try
            {
                 
                RegistryKey rkLm = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver", true);
                if (rkLm != null)
                {
                    Byte[] btKey = (Byte[])rkLm.GetValue("Key");
                    if (btKey != null)
                    {
                        byte[] btKeyBase = Encryption.DecryptBlock(btKey);
                        string szstrBase = (ASCIIEncoding.ASCII).GetString(btKeyBase);
                        nc = NamedValueCollectionEX.FromString(szstrBase);

                    }
                }
                // When the registry value is absent, nc is still null and this throws. The empty
                // catch then leaves the fields unchanged, which is zero in a new instance, so
                // neither branch below runs and the limit stays 0.
                FeatureMask = UInt64.Parse(nc["FeatureMask"]);
                iSysKey = int.Parse(nc["SysKey"]);
                iDur = int.Parse(nc["DemoDuration"]);
                LastExecuteDate = DateTime.Parse(nc["LastExecuteDate"]);
                dtKeyOrg = DateTime.Parse(nc["AppliedDate"]);
            }
            catch 
            {
                
            }

            try
            {
                if (iDur > 0)
                {
                    FlexLog.WriteLine("Demo key found", FlexLog.LogLevel.Information, "License validation");
                    if ((DateTime.Now - dtKeyOrg).Days < iDur)
                    {
                        // Here a suspected clock rollback is only logged; the limit of 1 is still
                        // granted.
                        if ((DateTime.Now.AddDays(1) < LastExecuteDate) || (DateTime.Now.AddDays(1) < dtKeyOrg))
                        {
                            FlexLog.WriteLine("Demo duration expiring because date time has been tampered with", FlexLog.LogLevel.Default, "License validation");
                        }
                         
                        FlexLog.WriteLine("Demo duration has time remaining", FlexLog.LogLevel.Information, "License validation");
                        iConnectionLimit = 1;                        
                    }
                    else
                    {
                        FlexLog.WriteLine("Demo key expired", FlexLog.LogLevel.Information, "License validation");
                    }
                }
                else if (iDur == -1)
                {
                    FlexLog.WriteLine("permanent key detected.", FlexLog.LogLevel.Information, "License validation");
                    // The highest set bit among the three lowest wins. FeatureMask 3 sets bits 0
                    // and 1, giving 15. FeatureMask 4 gives 30. A mask with none of those bits
                    // gives 0.
                    BitArray ba = new BitArray(BitConverter.GetBytes(FeatureMask));
                    int iLimit = (ba[0] ? 4 : 0);
                    iLimit = ba[1] ? 15 : iLimit;
                    iLimit = ba[2] ? 30 : iLimit;
                    iConnectionLimit = iLimit;
                }
            }
            catch (Exception ex)
            {
                FlexLog.WriteLine("Key exception " + ex.Message, FlexLog.LogLevel.Information, "License validation");
            }
        }

        /// <summary>
        /// Returns true only when the registry record exists, matches the file copy field by field,
        /// carries this machine's CPU value and is either an unexpired demo or a permanent key.
        /// Every failure path through TrashKey ends in a false return.
        /// </summary>
        bool GetKey()
        {
            NamedValueCollectionEX nc = null;
            NamedValueCollectionEX ncRead = null;
            try
            {
                RegistryKey rkLm = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver", true);
                if (rkLm != null)
                {
                    Byte[] btKey = (Byte[])rkLm.GetValue("Key");
                    if (btKey != null)
                    {
                        byte[] btKeyBase = Encryption.DecryptBlock(btKey);
                        string szstrBase = (ASCIIEncoding.ASCII).GetString(btKeyBase);
                        nc = NamedValueCollectionEX.FromString(szstrBase);

                    }
                }

                // Returns null when key.emk is missing. In that case the comparison below throws
                // on ncRead and the key is trashed.
                ncRead = GetKeyFromFile();
                // With no key anywhere and no devices in the database, this returns false without
                // trashing anything. In every other case a null nc makes the parse below throw.
                if (nc == null && ncRead == null)
                {
                    VELLENODataBase.VELLENODatabase db = VELLENODataBase.DatabaseArbitrator.GetDatabaseConnection();
                    if (db != null)
                    {
                        if (db.GetDeviceCount() == 0)//no Devices found -- No App installed
                        {
                            return false;
                        }
                        db.Disconnect();
                    }
                }

                FeatureMask = UInt64.Parse(nc["FeatureMask"]);
                iSysKey = int.Parse(nc["SysKey"]);
                iDur = int.Parse(nc["DemoDuration"]);
                LastExecuteDate = DateTime.Parse(nc["LastExecuteDate"]);
                dtKeyOrg = DateTime.Parse(nc["AppliedDate"]);
            
            } 
            
            catch 
            {
                // TrashKey sets iSysKey to 0 and iDur to -2, so the checks in the third block
                // return false.
                TrashKey();
            }

            try
            {
                // Each field of the registry copy must equal the same field in the file copy. Each
                // mismatch trashes the key again; the loop keeps going.
                string[] CheckKeys = nc.AllKeys;

                foreach (string szItem in CheckKeys)
                {
                    if (!nc[szItem].Equals(ncRead[szItem]))
                    {
                        TrashKey();
                    }
                }
            }
            catch
            {
                TrashKey();
            }

            try
            {

                // The record is tied to the value GetCompositeCPU returns, so a record copied from
                // another machine fails here.
                if (iSysKey != CAAssistGroup.CASysInfo.GetCompositeCPU())
                {
                    TrashKey();            
                    return false;
                }
                else if (iDur == -2)
                {
                    // -2 marks a record that TrashKey has already destroyed.
                    TrashKey();
                    return false;
                }
                else if (iDur > 0)
                {
                    FlexLog.WriteLine("Demo key found", FlexLog.LogLevel.Information, "License validation");
                    if ((DateTime.Now - dtKeyOrg).Days < iDur)
                    {
                        // Treats the clock as set back when the stored last-run or applied date is
                        // more than a day after now. For example, a last run dated the 10th
                        // rejects a clock reading the 8th.
                        if ((DateTime.Now.AddDays(1) < LastExecuteDate) || (DateTime.Now.AddDays(1) < dtKeyOrg))
                        {
                            TrashKey();
                            FlexLog.WriteLine("Demo duration expiring because date time has been tampered with", FlexLog.LogLevel.Default, "License validation");
                            return false;
                        }

                        FlexLog.WriteLine("Demo duration has time remaining", FlexLog.LogLevel.Information, "License validation");
                        // The save stamps today as LastExecuteDate, which moves forward the date
                        // that later runs check against.
                        SaveKey();
                        iConnectionLimit = 1;
                    }
                    else
                    {
                        FlexLog.WriteLine("Demo key expired", FlexLog.LogLevel.Information, "License validation");
                        TrashKey();
                        return false;
                    }
                }
                else if (iDur == -1)
                {
                    FlexLog.WriteLine("permanent key detected.", FlexLog.LogLevel.Information, "License validation");
                    BitArray ba = new BitArray(BitConverter.GetBytes(FeatureMask));
                    int iLimit = (ba[0] ? 4 : 0);
                    iLimit = ba[1] ? 15 : iLimit;
                    iLimit = ba[2] ? 30 : iLimit;
                    iConnectionLimit = iLimit;
                }
                else
                {
                    // Zero, and any negative value other than -1 or -2, reaches this branch.
                    TrashKey();
                    return false;
                }
            }
            catch (Exception ex)
            {

                FlexLog.WriteLine("Key exception " + ex.Message, FlexLog.LogLevel.Default, "License validation");
                TrashKey();
                return false;
            }
           
            return true;
        }

        #region Key Save Retrieve
        /// <summary>
        /// Writes the current fields to both stores in one encrypted block. The dates are stored as
        /// short date strings, so their time of day is lost and their format follows the current
        /// culture, which DateTime.Parse must read back the same way.
        /// </summary>
        void SaveKey()
        {
            NamedValueCollectionEX ncKey = new NamedValueCollectionEX();
            LastExecuteDate = DateTime.Now;
            ncKey["FeatureMask"] = FeatureMask.ToString();
            ncKey["SysKey"] = iSysKey.ToString();
            ncKey["DemoDuration"] = iDur.ToString();
            ncKey["LastExecuteDate"] = LastExecuteDate.ToShortDateString();
            ncKey["AppliedDate"] = dtKeyOrg.ToShortDateString();

            byte[] btKeyBaseKey = Encryption.EncryptBlock(ASCIIEncoding.ASCII.GetBytes(ncKey.ToString()));

            SaveKeyToRegistry(btKeyBaseKey);
            SaveKeyToFile(btKeyBaseKey);
        }

        /// <summary>
        /// The subkey must already exist, since OpenSubKey does not create it.
        /// </summary>
        void SaveKeyToRegistry(byte[] btKey)
        {
            RegistryKey rkLm = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver", true);
            rkLm.SetValue("Key", btKey, RegistryValueKind.Binary);
        }

        /// <summary>
        /// Stores the encrypted key as Base64 under a configuration name made of the machine name
        /// followed by "Key".
        /// </summary>
        void SaveKeyToDatabase(byte[] btKey)
        {
            VELLENODataBase.VELLENODatabase db = VELLENODataBase.DatabaseArbitrator.GetDatabaseConnection();
            if (db != null)
            {
                db.SetConfigurationValue(Environment.MachineName + "Key", Convert.ToBase64String(btKey));
                db.Disconnect();
            }
        }

        /// <summary>
        /// The file holds a 4-byte length from BitConverter followed by that many encrypted bytes.
        /// That is the layout SaveKeyToFile writes.
        /// </summary>
        NamedValueCollectionEX GetKeyFromFile()
        {
            string szPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            if (!File.Exists(Path.Combine(szPath, "key.emk")))
            {
                return null;
            }
            FileStream fs = File.Open(Path.Combine(szPath, "key.emk"), FileMode.Open);
            Byte[] bl = new Byte[4];
            // The length prefix is read in the machine's byte order, the same order BitConverter
            // used when the file was written.
            fs.Read(bl, 0, 4);
            int iLength = BitConverter.ToInt32(bl, 0);
            BinaryReader br = new BinaryReader(fs);


            bl = br.ReadBytes(iLength);
            bl = Encryption.DecryptBlock(bl);
            string szRead = ASCIIEncoding.ASCII.GetString(bl);
            NamedValueCollectionEX nc = NamedValueCollectionEX.FromString(szRead);

            fs.Close();
            
            return nc;
           
        }
     
        /// <summary>
        /// File.Create truncates any existing key.emk, so the file always holds exactly one record.
        /// </summary>
        void SaveKeyToFile(byte[] btKey)
        {
            string szPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            FileStream fs = File.Create(Path.Combine(szPath, "key.emk"));

            Byte[] bl = BitConverter.GetBytes(btKey.Length);
            fs.Write(bl, 0, bl.Length);
            fs.Write(btKey, 0, btKey.Length);
            fs.Close();
        }


        /// <summary>
        /// The record is overwritten rather than deleted, so both stores keep a marker that makes
        /// GetKey fail until a valid key is installed.
        /// </summary>
        void TrashKey()
        {
            FeatureMask = 0;
            iSysKey = 0;
            iDur = -2;         
            SaveKey();

        }
       
        /// <summary>
        /// Remains 0 unless a demo key with time remaining sets it to 1 or a permanent key sets it
        /// from FeatureMask.
        /// </summary>
        public int ConnectionLimit { get { return iConnectionLimit; } }

        #endregion



    }
}
