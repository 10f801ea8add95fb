#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using Microsoft.Win32;

#endregion


namespace CAControlComms
{
    /// <summary>
    /// static class that is used to log things
    /// </summary>
    public static class CALogOut
    {   
        // Console Imports
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FreeConsole();

        // Events exposed
        public delegate void BroadcastLog(String stuffLogged, LoggingVerbosity level);
        public static event BroadcastLog broadcaster;

        // Private Variables
        private static bool bConsole = false;
        /// <summary>
        /// Each destination flag is checked on every write, and file and socket output also need
        /// their stream or socket to exist.
        /// </summary>
        private static bool bSocket = false;
        private static bool bFile = false;
        private static StreamWriter swFile;
        private static Socket sSocket;
        private static string sBaseLogPath;
        private static string sCurrentLogFile;
        private static Thread tFileSaver;
        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE that every setting is read from and written to,
        /// and GetLogLevel replaces it.
        /// </summary>
        private static string sCurrentKey = "software\\lanvito\\inserter\\logging";
        /// <summary>
        /// Messages are written only when their level is less than or equal to this value, so
        /// Level0 is always shown and higher levels are more verbose.
        /// </summary>
        private static LoggingVerbosity iLogLevel;

        // Public Properties
        public static bool ConsoleLogging 
        {
            get { return bConsole; }
        }
        public static bool FileLogging 
        {
            get { return bFile; }
        }
        public static bool SocketLogging 
        {
            get { return bSocket; }
        }
        /// <summary>
        /// Gives the level as the names that LogLevelFromString accepts, so a message built from it
        /// can be applied again through SetLogLevel.
        /// </summary>
        public static string LoggingLevel
        {
            get 
            {
                string LogLevel;
                switch (iLogLevel)
                {
                    case LoggingVerbosity.Level0:
                        LogLevel = "Level0";
                        break;
                    case LoggingVerbosity.Level1:
                        LogLevel = "Level1";
                        break;
                    case LoggingVerbosity.Level2:
                        LogLevel = "Level2";
                        break;
                    case LoggingVerbosity.Level3:
                        LogLevel = "Level3";
                        break;
                    case LoggingVerbosity.Level4:
                        LogLevel = "Level4";
                        break;
                    case LoggingVerbosity.Level5:
                        LogLevel = "Level5";
                        break;
                    default:
                        LogLevel = "None";
                        break;
                }
                return LogLevel; 
            }
        }
        public static string LogFilePath
        {
            get { return sBaseLogPath; }
        }
        // Public Functions
        #region EnableConsole - enables logging to the console
        public static void EnableConsole()
        {
            bConsole = true;
            // Writing to HKEY_LOCAL_MACHINE usually needs administrative rights, and CreateSubKey
            // throws without them, after the flag and the console have already changed.
            AllocConsole();
            RegistryKey myKey = Registry.LocalMachine.CreateSubKey(sCurrentKey);
            myKey.SetValue("Console", bConsole);
        }
        #endregion
        #region DisableConsole - disables logging to the console
        public static void DisableConsole()
        {
            bConsole = false;
            RegistryKey myKey = Registry.LocalMachine.CreateSubKey(sCurrentKey);
            myKey.SetValue("Console", bConsole);
            FreeConsole();
        }
        #endregion
        #region EnableFile - enables logging to a file
        public static void EnableFile(string sBasePath)
        {
            bFile = true;
            // The file opens once a path is known: SetLoggingFromMessage enables file logging
            // before it saves the message's path, then opens the file again there.
            if (SaveBasePath(sBasePath))
            {
                Directory.CreateDirectory(sBaseLogPath);
                sCurrentLogFile = CreateFileName();
                swFile = new StreamWriter(sBaseLogPath + "\\" + sCurrentLogFile, true);
                tFileSaver = new Thread(FileRollingThread);
                tFileSaver.IsBackground = true;
                tFileSaver.Start();
            }
            RegistryKey myKey = Registry.LocalMachine.CreateSubKey(sCurrentKey);
            myKey.SetValue("FileLogging", bFile);
        }
        #endregion
        #region SaveBasePath - saves the new path
        /// <summary>
        /// Returns false instead of throwing when the registry write fails, but the in-memory path
        /// is set first and stays changed.
        /// </summary>
        public static bool SaveBasePath(string sLogPath)
        {
            
            try
            {
                sBaseLogPath = sLogPath;
                RegistryKey myKey = Registry.LocalMachine.CreateSubKey(sCurrentKey);
                myKey.SetValue("LogFileBasePath", sLogPath);

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region DisableFile - disables logging to file
        public static void DisableFile()
        {
            bFile = false;
            // The file is closed before the rolling thread is stopped, so that thread may hit the
            // closed writer, catch the error and exit on its own.
            if (swFile!=null)
                swFile.Close();
            if (tFileSaver!=null)
                tFileSaver.Abort();
            RegistryKey myKey = Registry.LocalMachine.CreateSubKey(sCurrentKey);
            myKey.SetValue("FileLogging", bFile);
        }
        #endregion
        #region EnableSocket - enables logging via socket object
        public static void EnableSocket(Socket sOutputSocket)
        {
            sSocket = sOutputSocket;
            bSocket = true;
        }
        #endregion
        #region EnableSocket - creates the socket and enables logging via socket
        /// <summary>
        /// Creates and enables a log output socket
        /// </summary>
        /// <param name="sConnection">IP address to connect to</param>
        /// <param name="iPort">Port to connect to</param>
        public static void EnableSocket(string sConnection, int iPort)
        {
            
            Socket sOutputSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Connect blocks and throws if the host cannot be reached, and logging to the socket
            // is then never turned on.
            sOutputSocket.Connect(sConnection, iPort);
            EnableSocket(sOutputSocket);
            
        }
        #endregion
        #region DisableSocket - disables logging to socket
        /// <summary>
        /// The flag is cleared before Close, so socket logging stays off even when sSocket is null
        /// and Close throws.
        /// </summary>
        public static void DisableSocket()
        {
            try
            {
                bSocket = false;
                sSocket.Close();
            }
            catch
            {
            }
        }
        #endregion
        #region SendSocket - Sends data to the socket
        private static void SendSocket(byte[] bt)
        {
            try
            {
                sSocket.Send(bt);
            }
            catch
            {
                // Any send failure turns socket logging off for good, until EnableSocket is called
                // again.
                DisableSocket();
            }
        }
        #endregion

        private static string CreateFileName()
            {            
                // The date parts are not zero-padded, so names can collide: 2024-1-11 10:05 and
                // 2024-11-1 10:05 both give CADOC202411110 followed by 5.log.
                return "CADOC" + System.DateTime.Now.Year+System.DateTime.Now.Month +System.DateTime.Now.Day + System.DateTime.Now.Hour + System.DateTime.Now.Minute + ".log";     
            }

        /// <summary>
        /// Loads the settings from the given key and applies them, first writing defaults (Level0,
        /// c:\Temp, console and file off) when the key does not exist yet.
        /// </summary>
        public static void GetLogLevel(string sKey)
        {
            sCurrentKey = sKey;
            if (Registry.LocalMachine.OpenSubKey(sCurrentKey) == null)
            {
                RegistryKey rk = Registry.LocalMachine.CreateSubKey(sCurrentKey);
                // LogLevel is stored as text here, but SetLogLevel stores the enum itself; the
                // cast in the read below expects text.
                rk.SetValue("LogLevel", LoggingVerbosity.Level0.ToString());
                rk.SetValue("LogFileBasePath", "c:\\Temp");
                rk.SetValue("Console", false);
                rk.SetValue("FileLogging", false);
            }


            RegistryKey myKey = Registry.LocalMachine.OpenSubKey(sCurrentKey);
            if (myKey != null)
            {

                String sLogLevel = (String)myKey.GetValue("LogLevel", LoggingVerbosity.Level0.ToString());
                iLogLevel = CALogOut.LogLevelFromString(sLogLevel);

                sBaseLogPath = (String)myKey.GetValue("LogFileBasePath", "c:\\Temp");

                // Applying the console setting writes it back to the registry through
                // EnableConsole or DisableConsole.
                if (Convert.ToBoolean(myKey.GetValue("Console", false)))
                {
                    EnableConsole();
                }
                else
                {
                    DisableConsole();
                }
                if (Convert.ToBoolean(myKey.GetValue("FileLogging", false)))
                {
                    EnableFile(sBaseLogPath);
                }
                else
                {
                    DisableFile();
                }
            }
            
        }
        #region SetLogLevel - sets the log level

        /// <summary>
        /// Sets the logging level to the log level requested
        /// </summary>
        /// <param name="NewLogLevel"></param>
        public static void SetLogLevel(LoggingVerbosity NewLogLevel)
        {
            iLogLevel = NewLogLevel;
            RegistryKey myKey = Registry.LocalMachine.CreateSubKey(sCurrentKey);
            // Storing the enum boxes it, which the registry saves in a form other than the string
            // that GetLogLevel casts to when it reads.
            myKey.SetValue("LogLevel", iLogLevel);
        }
        /// <summary>
        /// Sets the logging level to the log level requested
        /// </summary>
        /// <param name="NewLogLevel">Format must be like this: "Level1" or "Always"
        /// </param>
        public static void SetLogLevel(string NewLogLevel)
        {
            iLogLevel = LogLevelFromString(NewLogLevel);
            RegistryKey myKey = Registry.LocalMachine.CreateSubKey(sCurrentKey);
            myKey.SetValue("LogLevel", iLogLevel);
         }
        #endregion        
        /// <summary>
        /// Unknown text, including null, falls back to Level0, so a misspelled level quietly gives
        /// the quietest logging.
        /// </summary>
        private static LoggingVerbosity LogLevelFromString(String sLogLevel)
        {
            switch (sLogLevel)
            {
                case "Level0":
                case "Always":
                    {
                        return LoggingVerbosity.Level0;
                      
                    }
                case "Level1":
                 {
                     return LoggingVerbosity.Level1; 
                 }
                case "Level2":
                {
                    return LoggingVerbosity.Level2;
                }
                case "Level3":
                {
                    return LoggingVerbosity.Level3;
                }
                case "Level4":
                {
                    return LoggingVerbosity.Level4;
                }
                case "Level5":
                {
                    return LoggingVerbosity.Level5;
                }
                default:
                {
                    return LoggingVerbosity.Level0;
                }
            }
        }
        #region FileRollingThread - thread that handles when a new log file needs to be created
        public static void FileRollingThread()
        {
            int minutes = 0;
            RegistryKey myKey = Registry.LocalMachine.OpenSubKey(sCurrentKey);
            // The thread wakes every 10 seconds, which is six ticks a minute, so the default of
            // 1440 minutes gives 8640 ticks, one day. The value must be a registry DWORD or the
            // cast throws.
            int iLogRollMinutes = ((int)myKey.GetValue("RollFileMinutes", 1440)) * 6;
            Boolean bRun = true;
            while (bRun)
            {
                try
                {
                    // The buffered writer is flushed on each tick, so at most about 10 seconds of
                    // file output is held in memory.
                    Thread.Sleep(10000);
                    swFile.Flush();
                    minutes++;
                    if (minutes == iLogRollMinutes)
                    {
                        minutes = 0;
                        // The new writer is opened before the old one is closed, so there is
                        // always a writer for logging calls that run during the switch.
                        StreamWriter swFileClose = swFile;
                        sCurrentLogFile = CreateFileName();
                        // The base path is joined with a backslash, so a path that already ends in
                        // one gives a doubled separator.
                        swFile = new StreamWriter(sBaseLogPath + "\\" + sCurrentLogFile);
                        swFileClose.Flush();
                        swFileClose.Close();

                    }
                }
                catch (Exception)
                {
                    // Any error, including a closed writer or an abort, ends the thread, and file
                    // rolling stops until a new thread is started.
                    bRun = false;
                    swFile.Close();                      
                }
            }
        }
        #endregion
        /// <summary>
        /// Writes the header
        /// </summary>
        /// <param name="sSource">Name of calling assembly</param>
        private static void WriteSourceDateTime(String sSource)
        {
            
            // Prefix written in front of each entry in the form source~~time~~, using the current
            // culture's date format.
            String sPrefix = sSource + "~~" + System.DateTime.Now.ToString() +"~~";

            if (bConsole)
            {
                Console.Write(sPrefix);
            }
            if ((bSocket) && (sSocket.Connected))
            {
                SendSocket(Encoding.ASCII.GetBytes(sPrefix));
            }
            if ((bFile) && (swFile != null))
            {
                swFile.Write(sPrefix);
            }
        }
        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(LoggingVerbosity iLevel, string sSource)
        {
            // The event is raised at every level, before the level filter, when a handler is
            // subscribed.
            if (broadcaster != null) broadcaster.BeginInvoke("", iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine();
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(Encoding.ASCII.GetBytes(""));
                }
                if ((bFile) && (swFile != null))
                {
                    // The source and time prefix also goes to the console and the socket when they
                    // are on, not only to the file.
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine();
                }
            }
        }

        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Value to be output.</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(Boolean vOut, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(vOut.ToString(), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    // Numeric and boolean overloads send the raw BitConverter bytes in machine
                    // byte order, not text, so socket readers must know the type.
                    SendSocket(BitConverter.GetBytes(vOut));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut);
                }
            }
        }

        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Value to be output.</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(Char vOut, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(vOut.ToString(), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(BitConverter.GetBytes(vOut));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut);
                }
            }
        }
        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Value to be output.</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(Char[] vOut, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(new String(vOut), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
               
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(new ASCIIEncoding().GetBytes(new String(vOut)));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut);
                }
            }
        }
        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Value to be output.</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(Decimal vOut, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(vOut.ToString(), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(new ASCIIEncoding().GetBytes(vOut.ToString()));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut);
                }
            }
        }
        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Value to be output.</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(Double vOut, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(vOut.ToString(), iLevel, null, null); 
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(BitConverter.GetBytes(vOut));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut);
                }
            }
        }
        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Value to be output.</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(Int32 vOut, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(vOut.ToString(), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(BitConverter.GetBytes(vOut));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut);
                }
            }
        }
        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Value to be output.</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(Int64 vOut, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(vOut.ToString(), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(BitConverter.GetBytes(vOut));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut);
                }
            }
        }
        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Value to be output.</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(Object vOut, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(vOut.ToString(), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(Encoding.ASCII.GetBytes(vOut.ToString()));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut);
                }
            }
        }
        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Value to be output.</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(Single vOut, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(vOut.ToString(), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(BitConverter.GetBytes(vOut));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut);
                }
            }
        }
        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Value to be output.</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(String vOut, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(vOut, iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
               
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(Encoding.ASCII.GetBytes(vOut.ToString()));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut);
                }
            }
        }
        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Value to be output.</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        [CLSCompliant(false)]
        public static void WriteLine(UInt32 vOut, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(vOut.ToString(), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(BitConverter.GetBytes(vOut));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut);
                }
            }
        }
        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Value to be output.</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        [CLSCompliant(false)]
        public static void WriteLine(UInt64 vOut, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(vOut.ToString(), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(BitConverter.GetBytes(vOut));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut);
                }
            }
        }

        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Format of string to be output.</param>
        /// <param name="vOut2">Parameter input - Arg 0</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(String vOut, Object vOut2, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(String.Format(vOut, vOut2), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut, vOut2);                    
                }
                if ((bSocket) && (sSocket.Connected))
                {

                    // Format overloads send the formatted text with a "LogOut," prefix.
                    SendSocket(Encoding.ASCII.GetBytes("LogOut," + String.Format(vOut, vOut2)));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut, vOut2);
                }
            }

        }

        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Format of string to be output.</param>
        /// <param name="vOut2">Parameter input - Args List</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(String vOut, Object[] vOut2, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(String.Format(vOut, vOut2), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut, vOut2);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(Encoding.ASCII.GetBytes("LogOut," + String.Format(vOut, vOut2)));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut, vOut2);
                }
            }
        }

        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Format of string to be output.</param>
        /// <param name="vOut2">Parameter input - Index to start at in array vOut</param>
        /// <param name="vOut3">Parameter input - Args length</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(Char[] vOut, Int32 vOut2, Int32 vOut3, LoggingVerbosity iLevel, string sSource)
        {
            // Copies vOut3 chars starting at vOut2; a range past the end of the array throws
            // IndexOutOfRangeException before anything is logged.
            StringBuilder str = new StringBuilder();
            int nIndex = vOut2;
            for (int nCount = 0; nCount < vOut3; nCount++)
            {
                str.Append(vOut[nIndex]);
                nIndex++;
            }

            if (broadcaster != null) broadcaster.BeginInvoke(str.ToString(), iLevel, null, null);

            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut, vOut2, vOut3);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(Encoding.ASCII.GetBytes("LogOut," + str.ToString()));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut, vOut2, vOut3);
                }
            }
        }

        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Format of string to be output.</param>
        /// <param name="vOut2">Parameter input - Arg 0</param>
        /// <param name="vOut3">Parameter input - Arg 1</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(String vOut, Object vOut2, Object vOut3, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(String.Format(vOut, vOut2, vOut3), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut, vOut2, vOut3);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(Encoding.ASCII.GetBytes("LogOut," + String.Format(vOut, vOut2, vOut3)));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut, vOut2, vOut3);
                }
            }
        }

        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Format of string to be output.</param>
        /// <param name="vOut2">Parameter input - Arg 0</param>
        /// <param name="vOut3">Parameter input - Arg 1</param>
        /// <param name="vOut4">Parameter input - Arg 2</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(String vOut, Object vOut2, Object vOut3, Object vOut4, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(String.Format(vOut, vOut2, vOut3, vOut4), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut, vOut2, vOut3, vOut4);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(Encoding.ASCII.GetBytes("LogOut," + String.Format(vOut, vOut2, vOut3, vOut4)));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut, vOut2, vOut3, vOut4);
                }
            }
        }

        /// <summary>
        /// Writes a new line to all logging destinations.
        /// </summary>
        /// <param name="vOut">Format of string to be output.</param>
        /// <param name="vOut2">Parameter input - Arg 0</param>
        /// <param name="vOut3">Parameter input - Arg 1</param>
        /// <param name="vOut4">Parameter input - Arg 2</param>
        /// <param name="vOut5">Parameter input - Arg 3</param>
        /// <param name="iLevel">Logging Verbosity</param>
        /// <param name="sSource">Name of calling assembly</param>
        public static void WriteLine(String vOut, Object vOut2, Object vOut3, Object vOut4, Object vOut5, LoggingVerbosity iLevel, string sSource)
        {
            if (broadcaster != null) broadcaster.BeginInvoke(String.Format(vOut, vOut2, vOut3, vOut4, vOut5), iLevel, null, null);
            if (iLevel <= iLogLevel)
            {
                if (bConsole)
                {
                    Console.WriteLine(vOut, vOut2, vOut3, vOut4, vOut5);
                }
                if ((bSocket) && (sSocket.Connected))
                {
                    SendSocket(Encoding.ASCII.GetBytes("LogOut," + String.Format(vOut, vOut2, vOut3, vOut4, vOut5)));
                }
                if ((bFile) && (swFile != null))
                {
                    WriteSourceDateTime(sSource);
                    swFile.WriteLine(vOut, vOut2, vOut3, vOut4, vOut5);
                }
            }
        }
        #region BuildLoggingMessage - Builds a logging message
        public static CAMessage BuildLoggingMessage()
        {
            // Only the console flag, file flag, level and path are carried; socket settings are
            // not part of the message.
            return new CALogConfigMessage(OperationMode.Response, CALogOut.ConsoleLogging, CALogOut.FileLogging, CALogOut.LoggingLevel, CALogOut.sBaseLogPath);
        }
        #endregion
        #region SetLoggingFromMessage - Configures logging from a message
        public static void SetLoggingFromMessage(CALogConfigMessage msg)
        {
            try
            {
                CALogOut.SetLogLevel(msg.LoggingLevel);
                if (msg.ConsoleLogging)
                {
                    CALogOut.EnableConsole();
                }
                else
                {
                    CALogOut.DisableConsole();
                }
                if (msg.FileLogging)
                {
                    CALogOut.EnableFile(CALogOut.sBaseLogPath);
                }
                else
                {
                    CALogOut.DisableFile();
                }
                // The new path is saved only after the file setting is applied, so when file
                // logging is on it is closed and reopened so that the new path takes effect.
                CALogOut.SaveBasePath(msg.FileLoggingPath);
                if (CALogOut.bFile)
                {
                    CALogOut.DisableFile();
                    CALogOut.EnableFile(CALogOut.sBaseLogPath);
                }
            }
            catch (Exception e)
            {
                // Errors are written to the console only, so a failed apply can leave the settings
                // partly changed with no error passed to the caller.
                Console.WriteLine(e.Message);
            }
        }
        #endregion
    }
}
