using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;



namespace VELLENOCommon
{

	#region SafeQueue<T> Class
	/// <summary>
	/// Queue wrapper where every access locks the inner queue, so producers and consumers on
	/// different threads see each operation whole.
	/// </summary>
	public class SafeQueue<T>
	{
		/// <summary>
		/// Also serves as the lock object; it is never exposed, so no outside code can take this
		/// lock.
		/// </summary>
		private Queue<T> m_inputQueue = new Queue<T>();
		
		public void Enqueue(T qValue)
		{
			Monitor.Enter(m_inputQueue);
			try
			{
				m_inputQueue.Enqueue(qValue);
			}
			finally
			{
				Monitor.Exit(m_inputQueue);
			}
		}
		
		/// <summary>
		/// Does not wait: returns false and enqueues nothing if another thread holds the lock.
		/// </summary>
		public bool TryEnqueue(T qValue)
		{
			if (Monitor.TryEnter(m_inputQueue))
			{
				try
				{
					m_inputQueue.Enqueue(qValue);
				}
				finally
				{
					Monitor.Exit(m_inputQueue);
				}

				return true;
			}
			else
				return false;
			 
		}

		/// <summary>
		/// waitTime is in milliseconds; Timeout.Infinite (-1) waits without limit, and 0 behaves
		/// like the overload above.
		/// </summary>
		public bool TryEnqueue(T qValue, int waitTime)
		{
			if (Monitor.TryEnter(m_inputQueue, waitTime))
			{
				try
				{
					m_inputQueue.Enqueue(qValue);
				}
				finally
				{
					Monitor.Exit(m_inputQueue);
				}

				return true;
			}
			else
				return false;

		}
	
		/// <summary>
		/// Throws InvalidOperationException on an empty queue; checking Count first only helps if
		/// no other consumer can dequeue in between.
		/// </summary>
		public T Dequeue()
		{
			Monitor.Enter(m_inputQueue);
			try
			{
				return m_inputQueue.Dequeue();
			}
			finally
			{
				Monitor.Exit(m_inputQueue);
			}
		} 
		
		/// <summary>
		/// Drains under a single lock, so an item enqueued concurrently lands either in this batch
		/// or in a later one. An empty queue gives an empty list.
		/// </summary>
		public List<T> GetAllQueueItems()
		{
			List<T> allItems = new List<T>();

			try
			{
				Monitor.Enter(m_inputQueue);
				while (m_inputQueue.Count > 0)
				{
					allItems.Add(unsafeDequeue());
				}
				return allItems;
			}
			finally
			{
				Monitor.Exit(m_inputQueue);
			}

		}

		/// <summary>
		/// The caller must already hold the lock on m_inputQueue.
		/// </summary>
		private T unsafeDequeue()
		{
			return m_inputQueue.Dequeue();
		}
		
		public int Count
		{
			get
			{
				Monitor.Enter(m_inputQueue);
				try
				{
					return m_inputQueue.Count;
				}
				finally
				{
					Monitor.Exit(m_inputQueue);
				}
			}
		}
		
	}

	#endregion

	#region DataBase
	/// <summary>
	/// The MSSQLDatabase provides a database class for the VELLENO system.
	/// </summary>
	public class MSSQLDatabase
	{

		#region Private Members
		/// <summary>
		/// One connection shared by every command this instance runs.
		/// </summary>
		private SqlConnection sqlConn;
		private SqlCommand IndefiniteCommand = null;
		private IAsyncResult IndefiniteAsyncResult = null;
		/// <summary>
		/// Seconds, read from the StandardTimeout registry value (default "30"); only ExecuteQuery
		/// applies it.
		/// </summary>
		int standardTimeout;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// This constructor calls a function to open the connection to the database.
		/// </summary>
		public MSSQLDatabase()
		{
			try
			{
				Connect();
			}
			catch
			{
				throw; // Bubble it up to the caller.
			}
		} //constructor

		/// <summary>
		/// This constructor calls a function to open the connection to the database.
		/// </summary>
		public MSSQLDatabase(bool bAsync)
		{
			try
			{
				if (bAsync)
				{
					ConnectAsynchronous();
				}
				else
				{
					Connect();
				}
			}
			catch
			{
				throw; // Bubble it up to the caller.
			}
		} //constructor

		/// <summary>
		/// This is the deconstructor for the database class.
		/// </summary>
		~MSSQLDatabase()
		{
			// Runs on the finalizer thread; exceptions, including a null connection when nothing
			// was opened, are swallowed so the finalizer never throws.
			try
			{
				sqlConn.Close();
			}
			catch
			{
			}
		} //deconstructor

		#endregion

		#region Database Connection 

		/// <summary>
		/// This provides the ability for outside class to shut down the database connection.
		/// </summary>
		public void CloseConnection()
		{
			try
			{
				sqlConn.Close();
			}
			catch
			{
				throw; // Bubble it up to the caller.
			}
		} //CloseConnection

		/// <summary>
		/// The IsConnected property returns information on whether connection is open.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				try
				{
					return (sqlConn.State == System.Data.ConnectionState.Open);
				}
				catch
				{
					throw; // Bubble it up to the caller.
				}
			}
		}

		/// <summary>
		/// This function opens the default connection to the database.
		/// </summary>
		private void Connect()
		{
			// Used when the registry holds no DatabaseConnection value.
			string sConn = "Server=localhost;Database=CADOCDB2;uid=SNDB;pwd=PASSWORD_PLACEHOLDER";

			RegistryKey vellenoReg = null;
			try
			{
				// we have to be on 64 bit...or this is pointless.
				vellenoReg = Registry.LocalMachine.OpenSubKey(@"software\lanvito\VELLENO\SNDWeb");
				if (vellenoReg == null)
				{
					// Look in the 32 bit world instead.
					vellenoReg = Registry.LocalMachine.OpenSubKey(@"software\Wow6432Node\lanvito\VELLENO\SNDWeb");
					if (vellenoReg != null)
					{
						// Copy the key to the 64 bit location.
						sConn = (string)vellenoReg.GetValue("DatabaseConnection", "Server=localhost;Database=CADOCDB2;uid=SNDB;pwd=PASSWORD_PLACEHOLDER");
						// Written to the native key so the next call finds it on the first lookup;
						// this needs write access to HKLM, otherwise the exception is rethrown.
						vellenoReg = Registry.LocalMachine.CreateSubKey("software\\lanvito\\VELLENO\\SNDWeb");
						vellenoReg.SetValue("DatabaseConnection", sConn);
					}
				}

				// When neither key exists, no connection is created and no exception is raised.
				if (vellenoReg != null)
				{
					// Read again from whichever key is open; after the copy above this is the same
					// value.
					sConn = (string)vellenoReg.GetValue("DatabaseConnection", "Server=localhost;Database=CADOCDB2;uid=SNDB;pwd=PASSWORD_PLACEHOLDER");
					if (sConn == null)
						sConn = "Server=localhost;Database=CADOCDB2;uid=SNDB;pwd=PASSWORD_PLACEHOLDER";

					// Stored as text; non-numeric text throws FormatException and a DWORD value
					// throws InvalidCastException, both rethrown.
					standardTimeout = int.Parse((string)vellenoReg.GetValue("StandardTimeout", "30"));

					vellenoReg.Close();
					sqlConn = new SqlConnection(sConn);
					sqlConn.Open();
				}
			}
			catch (Exception e)
			{
				// Only failures before any key was opened are wrapped; later ones, such as Open
				// failing, rethrow unchanged.
				if (vellenoReg == null)
					throw new ArgumentException("Failed to open registry key", e);
				else
					throw;
			}
		} // Connect

		/// <summary>
		/// This function opens an asynchronous connection to the database.
		/// </summary>
		private void ConnectAsynchronous()
		{
			string sConn = "Server=localhost;Database=CADOCDB2;uid=SNDB;pwd=PASSWORD_PLACEHOLDER";

			RegistryKey vellenoReg = null;
			try
			{
				// we have to be on 64 bit...or this is pointless.
				vellenoReg = Registry.LocalMachine.OpenSubKey(@"software\lanvito\VELLENO\SNDWeb");
				// Unlike Connect, only the native key is read, with no Wow6432Node fallback.
				if (vellenoReg != null)
				{
					sConn = (string)vellenoReg.GetValue("DatabaseConnection", "Server=localhost;Database=CADOCDB2;uid=SNDB;pwd=PASSWORD_PLACEHOLDER");
					if (sConn == null)
						sConn = "Server=localhost;Database=CADOCDB2;uid=SNDB;pwd=PASSWORD_PLACEHOLDER";
					standardTimeout = int.Parse((string)vellenoReg.GetValue("StandardTimeout", "30"));

					vellenoReg.Close();
					// async=true allows Begin/End command execution on this connection.
					sqlConn = new SqlConnection(sConn + ";async=true");
					sqlConn.Open();
				}
			}
			catch (Exception e)
			{
				if (vellenoReg == null)
					throw new ArgumentException("Failed to open registry key", e);
				else
					throw;
			}
		} // ConnectAsynchronous

		#endregion

		#region Database I/O
		/// <summary>
		/// This function uses the database connection to execute a query on the database.
		/// </summary>
		public DataSet ExecuteQuery(string sQuery)
		{
			try
			{
				// The result table is named items.
				SqlDataAdapter sqlDA = new SqlDataAdapter(sQuery, sqlConn);
				// Override the timeout with the value from the registry.
				sqlDA.SelectCommand.CommandTimeout = standardTimeout;
				DataSet myDataSet = new DataSet();
				sqlDA.Fill(myDataSet, "items");

				return myDataSet;
			}
			catch
			{
				throw; // Bubble it up to the caller.
			}
		} //ExecuteQuery

		#region Special routines for Window Closure race conditions:

		/// <summary>
		/// This function uses the database connection to execute an indefinite query on the database.  This is used for server to server communications.
		/// </summary>
		public DataSet ExecuteIndefQuery(string sQuery)
		{
			try
			{
				SqlDataAdapter sqlDA = new SqlDataAdapter(sQuery, sqlConn);
				// Override the timeout with indefinite value.
				sqlDA.SelectCommand.CommandTimeout = 0;
				DataSet myDataSet = new DataSet();
				sqlDA.Fill(myDataSet, "items");
				sqlDA.SelectCommand.ResetCommandTimeout();

				return myDataSet;
			}
			catch
			{
				throw; // Bubble it up to the caller.
			}
		} //ExecuteIndefQuery

		/// <summary>
		/// This function uses the database connection to execute a query on the database.
		/// </summary>
		public bool ExecuteNonQuery(string sQuery)
		{
			try
			{
				SqlCommand sqlCmd = new SqlCommand(sQuery, sqlConn);
				// Uses the SqlCommand default timeout of 30 seconds, not standardTimeout; returns
				// true or throws.
				sqlCmd.ExecuteNonQuery();

				return true;
			}
			catch
			{
				throw; // Bubble it up to the caller.
			}
		} //ExecuteNonQuery

		/// <summary>
		/// This function uses the database connection to execute a query on the database with indefinite timeout.
		/// </summary>
		public bool ExecuteIndefNonQuery(string sQuery)
		{
			try
			{
				SqlCommand sqlCmd = new SqlCommand(sQuery, sqlConn);
				// 0 means wait without limit.
				sqlCmd.CommandTimeout = 0;
				sqlCmd.ExecuteNonQuery();
				sqlCmd.ResetCommandTimeout();

				return true;
			}
			catch
			{
				throw; // Bubble it up to the caller.
			}
		} //ExecuteIndefNonQuery

		/// <summary>
		/// This function uses the database connection to execute a query on the database.
		/// </summary>
		public bool ApplyUpdate(string sQuery)
		{
			try
			{
				// Scripts without the marker are not run and report false.
				if (IsValidScript(sQuery))
				{
					// wrap the statement being applied in an EXEC statement to localdb
					string _newScript = FixScript(sQuery);
					// The whole script runs as one dynamic batch inside a quoted literal, so every
					// apostrophe in it must already be doubled by FixScript.
					string script = "EXEC('" + _newScript + "')";
					SqlCommand sqlCmd = new SqlCommand(script, sqlConn);
					sqlCmd.ExecuteNonQuery();
					return true;
				}	
				return false;
			}
			catch
			{
				throw; // Bubble it up to the caller.
			}
		} //ApplyUpdate

		/// <summary>
		/// This function determines whether the script is valid for application.
		/// </summary>
		private bool IsValidScript ( string sScript)
		{
			// The marker may appear anywhere in the text; the match is case-sensitive.
			if ( sScript.IndexOf("--Ca Valid Release--") != -1)
			{
				return true;
			}
			return false;
		} //IsValidScript

		/// <summary>
		/// This function fixes apostrophes in scripts to they are redirected to the web database properly.
		/// </summary>
		private string FixScript(string sIn)
		{
			if(sIn.IndexOf('\'') == -1 )//IF No apostrophes
			{
				return sIn;
			}// if no apostrophes
			// For example, a'b'c splits into three parts and comes back as a''b''c.
			string[] arr = sIn.Split('\'');

			if(arr.Length > 0)
			{
				StringBuilder sSQL = new StringBuilder();
				bool bNext = false;
				foreach(string sElem in arr)
				{
					sSQL.Append(sElem);//add item
					bNext = !bNext;
					if(bNext)
					{
						sSQL.Append("''");
					}
					else
					{
						sSQL.Append("''");
					}
				}
				// Drops the pair added after the last part.
				sSQL.Remove(sSQL.Length - 2, 2);
				return sSQL.ToString();
			}//if
			return "";
		}//FixScript
		#endregion End special routines for Window Closure race conditions

		/// <summary>
		/// Execute a scalar query that returns only one value.
		/// </summary>
		/// <param name="sQuery">The actual query to execute.</param>
		/// <returns>The single value result of the query.</returns>
		public string ExecuteScalar(string sQuery)
		{
			SqlCommand command = new SqlCommand(sQuery, sqlConn);
			// Returns null when the query yields no rows; a DBNull or non-string value throws
			// InvalidCastException.
			return (string)command.ExecuteScalar();
		}

		/// <summary>
		/// Execute a scalar query that returns only one value.
		/// </summary>
		/// <param name="sQuery">The actual query to execute.</param>
		/// <returns>The single value result of the query.</returns>
		public int ExecuteIntScalar(string sQuery)
		{
			SqlCommand command = new SqlCommand(sQuery, sqlConn);
			// The column must be SQL int; no rows or DBNull throws, and bigint or decimal values
			// fail the unboxing cast.
			return (int)command.ExecuteScalar();
		}

		/// <summary>
		/// Execute a scalar query that returns only one value.
		/// </summary>
		/// <param name="sQuery">The actual query to execute.</param>
		/// <returns>The single value result of the query.</returns>
		public int ExecuteIndefIntScalar(string sQuery)
		{
			SqlCommand command = new SqlCommand(sQuery, sqlConn);
			// Same rules as ExecuteIntScalar, but the command waits without limit.
			command.CommandTimeout = 0;
			return (int)command.ExecuteScalar();
		}

		/// <summary>
		/// This procedure requests the current database file sizes.
		/// </summary>
		public string GetDataBaseSize()
		{
			try
			{
				// Load up our dataset.
				SqlDataAdapter oDA = new SqlDataAdapter("exec sp_spaceused", sqlConn);
				DataSet myDataSet = new DataSet();
				oDA.Fill(myDataSet);

				// Get the first row into a datatable.
				DataTable oDT = myDataSet.Tables[0];
				return oDT.Rows[0]["database_size"].ToString();
			}
			catch (Exception err)
			{
				FlexLog.WriteLine("Failed to get database size: " + err.Message, FlexLog.LogLevel.Always, "Database Monitoring");
				// Callers get "-1" instead of an exception; the failure shows only in the log.
				return "-1";
			}
		}

		#endregion
		#region Custom functions (for the web database)
		/// <summary>
		/// This procedure is used from the document activity when the web server detects a serial number mismatch.  It corrects VELLENO.
		/// </summary>
		public bool CorrectNoteSerialNumberFromWeb(long SubBatch, string SerialNumber, int DocumentNumber)
		{
			bool result;
			
			try
			{
				// Reads the value currently stored for this document before deciding whether to
				// write.
				SqlCommand rSQLComm = new SqlCommand("SELECT [SerialNumber] FROM [Notes] WHERE [SubBatchID] = '" + SubBatch + "' AND [DocumentNumber] = '" + DocumentNumber + "'", sqlConn);
				string webSerialNumber = (string)rSQLComm.ExecuteScalar();

				// Only do the correction if the serial number doesn't match.
				if (webSerialNumber != SerialNumber)
				{
					SqlCommand wSQLComm = new SqlCommand("UPDATE [Notes] SET [SerialNumber] = @SerialNumber, [OrgSerialNumWeb] = @OrgSerialNumWeb WHERE [SubBatchID] = '" + SubBatch + "' AND [DocumentNumber] = '" + DocumentNumber + "'", sqlConn);
					wSQLComm.Parameters.AddWithValue("@SerialNumber", SerialNumber ?? string.Empty);
					// The previously stored value is kept in OrgSerialNumWeb; null is written as
					// an empty string.
					wSQLComm.Parameters.AddWithValue("@OrgSerialNumWeb", webSerialNumber ?? string.Empty);
					wSQLComm.ExecuteNonQuery();
					FlexLog.WriteLine("Serial Number Mismatch. After update: [OrgSerialNumWeb] = " + webSerialNumber + ", [SerialNumber] = " + SerialNumber, 
																									FlexLog.LogLevel.Always, 
																									"MSSQLDatabase:CorrectNoteSerialNumberFromWeb");
				}
				result = true;
			}
			catch
			{
				// Any failure, in the read or the write, is reported as false and is not logged.
				result = false;
			}
			
			return result;
		}//CorrectNoteSerialNumberFromWeb

		/// <summary>
		/// This procedure is used from the document activity when the web server fixes the Micr number.
		/// </summary>
		public bool CorrectMicrNumberFromWeb(string MicrNumber, string CheckID)
		{
			bool result;
			try
			{
				// Right-hand sides of an UPDATE see the row's values from before the update, so
				// OrgWebMicr# receives the previous Micr#. No matching CheckID still returns true.
				SqlCommand SQLComm = new SqlCommand("UPDATE [Checks] SET [Micr#] = @MicrNumber, [OrgWebMicr#] = Micr# WHERE [CheckID] = @CheckID", sqlConn);
				SQLComm.Parameters.AddWithValue("@MicrNumber", MicrNumber ?? string.Empty);
				SQLComm.Parameters.AddWithValue("@CheckID", CheckID ?? string.Empty);
				SQLComm.ExecuteNonQuery();
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}//CorrectMicrNumberFromWeb

		/// <summary>
		/// This procedure is used from the document activity when the web server fixes the Ticket number.
		/// </summary>
		public bool CorrectTicketNumberFromWeb(string TicketNumber, string TicketID)
		{
			bool result;
			try
			{
				// OrgWebTicketNumber receives the TicketNumber from before this update. No
				// matching TicketID still returns true.
				SqlCommand SQLComm = new SqlCommand("UPDATE [Tickets] SET [TicketNumber] = @TicketNumber, [OrgWebTicketNumber] = TicketNumber WHERE [TicketID] = @TicketID", sqlConn);
				SQLComm.Parameters.AddWithValue("@TicketNumber", TicketNumber ?? string.Empty);
				SQLComm.Parameters.AddWithValue("@TicketID", TicketID ?? string.Empty);
				SQLComm.ExecuteNonQuery();
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}//CorrectTicketNumberFromWeb
		#endregion
	}//MSSQLDatabase
	#endregion

	/// <summary>
	/// Logs on a configured Windows account once at construction and lets callers wrap work in
	/// BeginImpersonation and EndImpersonation.
	/// </summary>
	public class CaUserImpersonation
	{
		#region Constants
		private const int LOGON32_LOGON_INTERACTIVE = 2;
		private const int LOGON32_LOGON_BATCH = 4;
		private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
		private const int LOGON32_PROVIDER_DEFAULT = 0;
		private const int SecurityImpersonation = 2;
		#endregion

		#region Declarations
		[DllImport("advapi32.dll")]
		private static extern int LogonUserA(String lpszUserName,
			String lpszDomain,
			String lpszPassword,
			int dwLogonType,
			int dwLogonProvider,
			ref IntPtr phToken);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern int DuplicateToken(IntPtr hToken,
			int impersonationLevel, ref IntPtr hNewToken);
		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool RevertToSelf();

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		private static extern bool CloseHandle(IntPtr handle);
		#endregion

		#region Instance Data
		private IntPtr ImpersonationToken = IntPtr.Zero;
		/// <summary>
		/// Stays 9 unless the registry sets ImpersonationType. With NEW_CREDENTIALS the given
		/// credentials apply to outbound network access, and the local identity stays the same.
		/// </summary>
		private int ImpersonationType = LOGON32_LOGON_NEW_CREDENTIALS;
		private WindowsImpersonationContext impersonationContext;
		private string ImpersonationUser, ImpersonationPWD, ImpersonationDomain;
		private bool impersonationRequired;

		public bool ImpersonationRequired
		{
			get { return this.impersonationRequired; }
		}
		#endregion

		#region Constructor
		public CaUserImpersonation()
		{
			// Drops any impersonation on the calling thread, so the registry read and the logon
			// run as the process account; failure throws.
			if (RevertToSelf())
			{
				RegistryKey vellenoReg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Inserter\UserImpersonation");
				if (vellenoReg != null)
				{
					// Must be the text true or false in any case; other text throws
					// FormatException.
					this.impersonationRequired = bool.Parse((string)vellenoReg.GetValue("ImpersonationRequired", "false"));
					if (this.impersonationRequired)
					{
						this.ImpersonationUser = (string)vellenoReg.GetValue("ImpersonationUser", "");
						this.ImpersonationPWD = (string)vellenoReg.GetValue("ImpersonationPWD", "");
						this.ImpersonationDomain = (string)vellenoReg.GetValue("ImpersonationDomain", "");
						// May be stored as text or as a DWORD; ToString followed by int.Parse
						// accepts both.
						this.ImpersonationType = int.Parse(vellenoReg.GetValue("ImpersonationType", LOGON32_LOGON_NEW_CREDENTIALS).ToString());
					}
					vellenoReg.Close();
				}

				if (impersonationRequired)
				{
					IntPtr tempToken = IntPtr.Zero;
					int val = LogonUserA(this.ImpersonationUser, this.ImpersonationDomain, this.ImpersonationPWD, this.ImpersonationType, LOGON32_PROVIDER_DEFAULT, ref tempToken);
					// LogonUserA returns nonzero on success.
					if (val != 0) //Did logon user succeed?
					{
						// The impersonation-level duplicate is kept in ImpersonationToken; the
						// logon token itself is closed either way.
						if (DuplicateToken(tempToken, SecurityImpersonation, ref ImpersonationToken) == 0)
						{
							CloseHandle(tempToken);
							throw new System.InvalidOperationException("Failure to create impersonation token");
						}
					}
					else
					{
						throw new System.InvalidOperationException("Failure to logon impersonation user");
					}

					// Reached only after both calls succeed; the original logon token is no longer
					// needed once duplicated.
					if (tempToken != IntPtr.Zero)
					{
						CloseHandle(tempToken);
					}
				}
			}
			else
			{
				throw new System.InvalidOperationException("Failure to initialize impersonation");
			}
		}
		#endregion

		#region Public Functions
		/// <summary>
		/// Begin user impersonation.
		/// </summary>
		public bool BeginImpersonation()
		{
			try
			{
				// When impersonation was not required the token is zero, the constructor throws,
				// and this logs and returns false.
				WindowsIdentity tempWindowsIdentity = new WindowsIdentity(this.ImpersonationToken);
				this.impersonationContext = tempWindowsIdentity.Impersonate();
				if (null != this.impersonationContext)
				{
					return true;
				}
			}
			catch (Exception e)
			{
				FlexLog.WriteLine("Error Impersonating User: " + e.Message, FlexLog.LogLevel.Always, "CaUserImpersonation");
			}
			return false;
		}

		/// <summary>
		/// Undo user impersonation.
		/// </summary>
		public bool EndImpersonation()
		{
			try
			{
				// Undo comes before Dispose so the thread returns to its previous identity.
				// Without a prior BeginImpersonation this throws, is logged, and returns false.
				this.impersonationContext.Undo();
				this.impersonationContext.Dispose();
				// Cleared so that Dispose does not undo a second time.
				this.impersonationContext = null;
				return true;
			}
			catch (Exception e)
			{
				FlexLog.WriteLine("Error Terminating User Impersonation: " + e.Message, FlexLog.LogLevel.Always, "CaUserImpersonation");
			}
			return false;
		}

		/// <summary>
		/// The finalizer also releases the token when Dispose was never called.
		/// </summary>
		~CaUserImpersonation()
		{
			Dispose();
		}

		public void Dispose()
		{
			if (this.impersonationContext != null)
			{
				EndImpersonation();
			}

			// Zeroed after closing, so a second Dispose, such as from the finalizer, closes
			// nothing.
			if (ImpersonationToken != IntPtr.Zero)
			{
				CloseHandle(this.ImpersonationToken);
				this.ImpersonationToken = IntPtr.Zero;
			}
		}
		#endregion
	}

}
