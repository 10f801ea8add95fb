/*
 * Picks the database back end named in the machine registry, connects it, and returns it only when
 * it reports a live connection. The DatabaseType value selects one of four implementations, and
 * the DatabaseConnection value is passed to that implementation's Connect.
 */
using System;
using Microsoft.Win32;

namespace VELLENODataBase
{
    public static class DatabaseArbitrator
    {
       public static VELLENODatabase GetDatabaseConnection()
       {
            VELLENODatabase retVal;
            RegistryKey Key;
            String sDatabaseType;
            string connectstring;

            try
            {
                retVal = null;

                // Read the database settings from the registry

                Key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LanviTo\\VELLENO\\Inserter\\Database");
                if (Key == null)
                {
                    // Falls back to the 32-bit registry view path when the native key is absent.
                    Key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\wow6432node\\LanviTo\\VELLENO\\Inserter\\Database");

                }

                if (Key != null)
                {
                    // A missing DatabaseType value gives IMSMSSQL, and the default case also maps
                    // any unrecognised name to IMSMSSQL.
                    sDatabaseType = (string)Key.GetValue("DatabaseType", "IMSMSSQL");
                    switch (sDatabaseType)
                    {
                        case "IMSMSSQL":
                            retVal = new IMSMSSQL();
                            break;
                        case "IMSODBCDB2":
                            retVal = new IMSODBCDB2();
                            break;
                        case "IMSDBFREE":
                            retVal = new IMSDBFree();
                            break;
                        case "IMSWEBDB":
                            retVal = new VELLENOWebDB();
                            break;

                        default:
                            retVal = new IMSMSSQL();
                            break;
                    }

                    connectstring = (string)Key.GetValue("DatabaseConnection");
                    Key.Close();
                    // Without a DatabaseConnection value Connect is skipped, so only a back end
                    // whose Connected is already true, such as IMSDBFree, comes back.
                    if (connectstring != null)
                    {
                        retVal.Connect(connectstring);
                    }
                }

                // If neither key exists, retVal is still null here, so this access throws and the
                // catch returns null.
                return retVal.Connected ? retVal : null;
            }
            catch (Exception)
            {
                // Return null on any failure
            }

            return null;
        }

    }
}
