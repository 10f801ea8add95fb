using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ApiDefs;
using CAControlComms;

namespace iFX_SimpleDocAPI
{
	#region Public definitions
	/// <summary>
	/// Result code
	/// </summary>
	public enum ApiResultCode : uint
	{
		Success = 0,
		RcvrInvResp,			// Receiver returned invalid response
		RcvrNak,				// Receiver returned NAK
		RcvrNotResp,			// Receiver not responding
		RcvrNotConnected,		// Receiver is not connected
		AlreadyInit,			// Receiver communication already initialized
		DevAlreadyConnected,	// Device is already connected
	};

	/// <summary>
	/// Message event notification delegate.
	/// </summary>
	public delegate void API_MsgReceived(CAMessage msg);
	#endregion

	/// <summary>
	/// Internal use only
	/// </summary>
	public enum RcvrRespType : uint
	{
		None = 0,			// No response expected (notification)
		AckNak,				// Expect ACK/NAK
		Command,			// Command specific response
	};

	/// <summary>
	/// iFX API class
	/// </summary>
	/// <remarks>
	/// <para>
	/// There are several assumptions for this API class worth mentioning.
	/// </para>
	/// <para>
	/// 1) This API was written with single threaded program in mind, hence
	/// each public method is executed atomically.  Use of multithreading in
	/// user application may lead to unpredictable behavior.
	/// </para>
	/// <para>
	/// 2) When using batch and reconciliation, this API class was intended to be 
	/// used with a static, batch-endorsement configuration.  Applications requiring 
	/// change in these settings must NOT use batch and reconciliation feature.
	/// </para>
	/// <para>
	/// 3) The API caches the scan documents internally, because the receiver
	/// generates scanned document and subsequent validation messages
	/// asynchronously.  Hence, input of this API class is not expected to be
	/// overwhelmed with new documents.
	/// </para>
	/// </remarks>
	public class IfxApi : IDisposable
	{
		#region Data members
		/// <summary>
		/// Message event
		/// </summary>
		public event API_MsgReceived apiMsgEvent;

		/// <summary>
		/// Lock object for command process
		/// </summary>
		private object cmdExeLock;

		/// <summary>
		/// Lock object for receiver notification process
		/// </summary>
		private object rcvrExeLock;

		/// <summary>
		/// Receiver response event
		/// </summary>
		private ManualResetEvent respRcvEvent;

		/// <summary>
		/// Client-Agent communication protocol object
		/// </summary>
		private CAClient commClient;

		/// <summary>
		/// Temporary storage for scanned documents
		/// </summary>
		private DocList docList;

		/// <summary>
		/// Flag to indicate client communication init has been successfully established
		/// </summary>
		private bool initCompleted;

		/// <summary>
		/// Flag to indicate receiver is connected
		/// </summary>
		private bool rcvrConnected;

		/// <summary>
		/// Flag to indicate batch reconciliation state
		/// </summary>
		private bool batchReconOn;

		/// <summary>
		/// Type of expected response
		/// </summary>
		private RcvrRespType expResp;

		/// <summary>
		/// Last response received from receiver
		/// </summary>
		private CAMessageType rcvdResp;

		/// <summary>
		/// Receiver service IP address
		/// </summary>
		private string rcvrIpAddr;

		/// <summary>
		/// Receiver service port number
		/// </summary>
		private int rcvrPortNum;

		/// <summary>
		/// List of device names
		/// </summary>
		private string[] devNameList;

		/// <summary>
		/// Current device configuration
		/// </summary>
		private API_DevCfg currentDevCfg;

		/// <summary>
		/// Scanner idle state flag
		/// </summary>
		private bool scannerIdle;

		/// <summary>
		/// A flag to indicate scanner stop request is pending
		/// </summary>
		private bool stopPending;

		/// <summary>
		/// Scanner stop timer thread
		/// </summary>
		private Thread scannerStopTh;

		/// <summary>
		/// Timestamp of scanner stop request
		/// </summary>
		private Int64 scannerStopTimestamp;
		#endregion

		#region Constructor, Destructor
		/// <summary>
		/// Default constructor
		/// </summary>
		public IfxApi()
		{
			InitClassVariables();
		}

		/// <summary>
		/// Data disposal method
		/// </summary>
		public void Dispose()
		{
			if (commClient != null)
			{
				// The handlers go first: shutting down makes the client report the host lost,
				// whose handler would clear commClient under this method.
				commClient.MessageReceived -= new CAHostMessageReceived(DataReceiverMsg);
				commClient.HostConnected -= new CAHostConnected(DataReceiverConnected);
				commClient.HostLost -= new CAHostLost(DataReceiverLost);
				commClient.ShutDown();
				commClient = null;
			}
		}

		/// <summary>
		/// Initialize class variables
		/// </summary>
		private void InitClassVariables()
		{
			apiMsgEvent = null;

			expResp = RcvrRespType.None;
			rcvdResp = CAMessageType.Nak;
			devNameList = null;
			commClient = null;
			rcvrConnected = false;
			initCompleted = false;
			batchReconOn = false;
			docList = null;

			// Initialize locks
			cmdExeLock = new object();
			rcvrExeLock = new object();

			// Initialize the event
			respRcvEvent = new ManualResetEvent(true);

			// Initialize device configuration
			currentDevCfg = new API_DevCfg();

			// Initialize scanner status
			scannerIdle = true;
			stopPending = false;
			scannerStopTh = null;
			scannerStopTimestamp = 0;
		}
		#endregion

		#region Connection API
		/// <summary>
		/// Sets up API's connection to receiver service
		/// </summary>
		/// <param name="receiverIp">IP address of receiver service</param>
		/// <param name="receiverPort">Port number receiver service will listen</param>
		/// <returns>Result code</returns>
		public ApiResultCode API_ClientInit(string receiverIp, Int32 receiverPort)
		{
			if (initCompleted)
			{
				return ApiResultCode.AlreadyInit;
			}
			else if (apiMsgEvent == null)
			{
				// Error shows a message box and ends the process, so a missing handler is fatal
				// rather than a returned code.
				ExceptionHandler.Error("8J7V", "Message event handler not specified");
			}

			lock (cmdExeLock)
			{
				// Initialize connection parameters
				rcvrIpAddr = receiverIp;
				rcvrPortNum = receiverPort;

				// Connect communication object to receiver
				commClient = new CAClient();
				commClient.MessageReceived += new CAHostMessageReceived(DataReceiverMsg);
				commClient.HostConnected += new CAHostConnected(DataReceiverConnected);
				commClient.HostLost += new CAHostLost(DataReceiverLost);

				// Issue a connect command
				expResp = RcvrRespType.Command;
				respRcvEvent.Reset();
				// The connect reply is the HostConnected event, not a message, so success is
				// judged by rcvrConnected rather than rcvdResp.
				commClient.connect(rcvrIpAddr, rcvrPortNum);

				// Wait for response
				if (!respRcvEvent.WaitOne(ApiConst.RECEIVER_RESPONSE_TIMEOUT))
				{
					return ApiResultCode.RcvrNotResp;
				}
				if (!rcvrConnected)
				{
					return ApiResultCode.RcvrNotConnected;
				}
			}
			// initCompleted is set only after a confirmed connection; on timeout or no connection
			// a later call can retry, but it creates a fresh CAClient while the earlier one keeps
			// its handlers.
			initCompleted = true;
			return ApiResultCode.Success;
		}

		/// <summary>
		/// Enables document batch reconciliation.
		/// </summary>
		/// <returns>Result code</returns>
		/// <remarks>This method must be called before client-receiver communication begins.</remarks>
		public ApiResultCode API_EnableBatchReconciliation()
		{
			if (!batchReconOn)
			{
				// Create doc list object
				try
				{
					docList = new DocList();	// No locking necessary; called only at init
				}
				catch (Exception)
				{
					ExceptionHandler.Error("M790", "Cannot create document list");
				}
				batchReconOn = true;
			}
			return ApiResultCode.Success;
		}

		/// <summary>
		/// Disables batch reconciliation.
		/// </summary>
		/// <returns>Result code</returns>
		/// <remarks>This method must be called before client-receiver communication begins.</remarks>
		public ApiResultCode API_DisableBatchReconciliation()
		{
			if (batchReconOn)
			{
				docList = null;		// No locking necessary; called only at init
				batchReconOn = false;
			}
			return ApiResultCode.Success;
		}

		/// <summary>
		/// Returns whether batch reconciliation is on
		/// </summary>
		/// <returns>Reconciliation state</returns>
		public bool API_IsBatchReconciliationOn()
		{
			return batchReconOn;
		}
		#endregion

		#region Attached Device related API
		/// <summary>
		/// Get list of all the devices attached to the client
		/// </summary>
		/// <param name="deviceNames">Returns an array of device names</param>
		/// <returns>Result code</returns>
		public ApiResultCode API_ListAllDev(ref string[] deviceNames)
		{
			if (commClient == null || !rcvrConnected)
			{
				return ApiResultCode.RcvrNotConnected;
			}

			lock (cmdExeLock)
			{
				// Issue a list-all-devices command
				expResp = RcvrRespType.Command;
				respRcvEvent.Reset();
				commClient.Send(new ListAllDev(OperationMode.Client));

				// Wait for response
				if (!respRcvEvent.WaitOne(ApiConst.RECEIVER_RESPONSE_TIMEOUT))
				{
					return ApiResultCode.RcvrNotResp;
				}
				if (rcvdResp == CAMessageType.Nak)
				{
					return ApiResultCode.RcvrNak;
				}
				else if (rcvdResp != CAMessageType.DevList)
				{
					return ApiResultCode.RcvrInvResp;
				}
				// devNameList is set by the receive handler; a copy is returned so the caller
				// cannot alter the cached list.
				deviceNames = (string[])devNameList.Clone();
			}
			return ApiResultCode.Success;
		}

		/// <summary>
		/// List-all-device receiver response handler
		/// </summary>
		/// <param name="msg">Response message from receiver</param>
		private void MsgListAllDevices(DevList msg)
		{
			try
			{
				// An exception while copying the list ends the process through Error, so the Set
				// below is reached only on success.
				devNameList = msg.DeviceList.ToArray();
			}
			catch (Exception)
			{
				ExceptionHandler.Error("M99S", "Insufficient memory");
			}
			respRcvEvent.Set();
		}

		/// <summary>
		/// Get list of all the attached devices that are available
		/// </summary>
		/// <param name="deviceNames">Returns an array of device names</param>
		/// <returns>Result code</returns>
		public ApiResultCode API_ListAvailDev(ref string[] deviceNames)
		{
			if (commClient == null || !rcvrConnected)
			{
				return ApiResultCode.RcvrNotConnected;
			}

			lock (cmdExeLock)
			{
				// Issue a list-available-devices command
				expResp = RcvrRespType.Command;
				respRcvEvent.Reset();
				commClient.Send(new ListAvailDev(OperationMode.Client));

				// Wait for response
				if (!respRcvEvent.WaitOne(ApiConst.RECEIVER_RESPONSE_TIMEOUT))
				{
					return ApiResultCode.RcvrNotResp;
				}
				if (rcvdResp == CAMessageType.Nak)
				{
					return ApiResultCode.RcvrNak;
				}
				else if (rcvdResp != CAMessageType.AvailDevList)
				{
					return ApiResultCode.RcvrInvResp;
				}
				// Same cached array as the full list; whichever reply came last fills it.
				deviceNames = (string[])devNameList.Clone();
			}
			return ApiResultCode.Success;
		}

		/// <summary>
		/// List-available-device receiver response handler
		/// </summary>
		/// <param name="msg">Response message from receiver</param>
		private void MsgListAvailDevices(AvailDevList msg)
		{
			try
			{
				devNameList = msg.DeviceList.ToArray();
			}
			catch (Exception)
			{
				ExceptionHandler.Error("M99S", "Insufficient memory");
			}
			respRcvEvent.Set();
		}

		/// <summary>
		/// Connect to the specified attached device
		/// </summary>
		/// <param name="deviceName">Desired machine</param>
		/// <returns>Result code</returns>
		public ApiResultCode API_ConnectDev(string deviceName)
		{
			if (commClient == null || !rcvrConnected)
			{
				return ApiResultCode.RcvrNotConnected;
			}

			lock (cmdExeLock)
			{
				// Issue a connect device command
				expResp = RcvrRespType.Command;
				respRcvEvent.Reset();
				commClient.Send(new ConnectDev(OperationMode.Synchronous, deviceName));

				// Wait for response
				if (!respRcvEvent.WaitOne(ApiConst.RECEIVER_RESPONSE_TIMEOUT))
				{
					return ApiResultCode.RcvrNotResp;
				}
				if (rcvdResp == CAMessageType.Nak)
				{
					return ApiResultCode.RcvrNak;
				}
				else if (rcvdResp != CAMessageType.DevConnected)
				{
					return ApiResultCode.RcvrInvResp;
				}
			}
			return ApiResultCode.Success;
		}

		/// <summary>
		/// Connect device receiver response handler
		/// </summary>
		/// <param name="msg">Response message from receiver</param>
		private void MsgDevConnected(DevConnected msg)
		{
			respRcvEvent.Set();
		}

		/// <summary>
		/// Disconnect from the connected device
		/// </summary>
		/// <param name="deviceName">Desired machine</param>
		/// <returns>Result code</returns>
		public ApiResultCode API_DisconnectDev(string deviceName)
		{
			if (commClient == null || !rcvrConnected)
			{
				return ApiResultCode.RcvrNotConnected;
			}

			lock (cmdExeLock)
			{
				// Issue a disconnect device command
				expResp = RcvrRespType.AckNak;
				respRcvEvent.Reset();
				commClient.Send(new DisconnectDev(OperationMode.Client, deviceName));

				// Wait for response
				if (!respRcvEvent.WaitOne(ApiConst.RECEIVER_RESPONSE_TIMEOUT))
				{
					return ApiResultCode.RcvrNotResp;
				}
				if (rcvdResp == CAMessageType.Nak)
				{
					return ApiResultCode.RcvrNak;
				}
			}
			return ApiResultCode.Success;
		}

		/// <summary>
		/// Get the configuration of the specified device
		/// </summary>
		/// <param name="deviceName">Desired machine</param>
		/// <param name="cfg">Returns the device configuration</param>
		/// <returns>Result code</returns>
		public ApiResultCode API_GetDevCfg(string deviceName, ref API_DevCfg cfg)
		{
			if (commClient == null || !rcvrConnected)
			{
				return ApiResultCode.RcvrNotConnected;
			}

			lock (cmdExeLock)
			{
				// Issue a get-device-configuration command
				expResp = RcvrRespType.Command;
				respRcvEvent.Reset();
				commClient.Send(new GetDevCfgEx(OperationMode.Synchronous));

				// Wait for response
				if (!respRcvEvent.WaitOne(ApiConst.RECEIVER_RESPONSE_TIMEOUT))
				{
					return ApiResultCode.RcvrNotResp;
				}
				if (rcvdResp == CAMessageType.Nak)
				{
					return ApiResultCode.RcvrNak;
				}
				else if (rcvdResp != CAMessageType.DevCfgEx)
				{
					return ApiResultCode.RcvrInvResp;
				}
				// A copy is returned so the caller's edits do not touch the cached configuration
				// updated by later replies.
				cfg = new API_DevCfg(currentDevCfg);
			}
			return ApiResultCode.Success;
		}

		/// <summary>
		/// Device configuration receiver response handler
		/// </summary>
		/// <param name="msg">Response message from receiver</param>
		public void MsgDevCfgEx(DevCfgEx msg)
		{
			// deviceName is not sent; the reply is for the device currently connected.
			currentDevCfg.AutoStart = msg.AutoStart;
			currentDevCfg.Currency = msg.Currency;
			currentDevCfg.Mode = msg.Mode;
			currentDevCfg.Speed = msg.Speed;
			currentDevCfg.CurrencyEnabled = msg.CurrencyEnabled;
			currentDevCfg.CurrencySize = msg.CurrencySize;
			currentDevCfg.CurrencyFacing = msg.CurrencyFacing;
			currentDevCfg.CurrencyDepth = msg.CurrencyDepth;
			currentDevCfg.CurrencyDpi = msg.CurrencyDpi;
			currentDevCfg.TicketEnabled = msg.TicketEnabled;
			currentDevCfg.TicketSize = msg.TicketSize;
			currentDevCfg.TicketFacing = msg.TicketFacing;
			currentDevCfg.TicketDepth = msg.TicketDepth;
			currentDevCfg.TicketDpi = msg.TicketDpi;
			currentDevCfg.CheckEnabled = msg.CheckEnabled;
			currentDevCfg.CheckSize = msg.CheckSize;
			currentDevCfg.CheckFacing = msg.CheckFacing;
			currentDevCfg.CheckDepth = msg.CheckDepth;
			currentDevCfg.CheckDpi = msg.CheckDpi;
			currentDevCfg.GenDocEnabled = msg.GenericEnabled;
			currentDevCfg.GenDocSize = msg.GenericSize;
			currentDevCfg.GenDocFacing = msg.GenericFacing;
			currentDevCfg.GenDocDepth = msg.GenericDepth;
			currentDevCfg.GenDocDpi = msg.GenericDpi;

			// Signalled last so a waiting GetDevCfg sees every field already updated.
			respRcvEvent.Set();
		}

		/// <summary>
		/// Configures device
		/// </summary>
		/// <param name="deviceName">Desired machine</param>
		/// <param name="cfg">Complete device configuration</param>
		/// <returns>Result code</returns>
		public ApiResultCode API_SetDevCfg(string deviceName, API_DevCfg cfg)
		{
			if (commClient == null || !rcvrConnected)
			{
				return ApiResultCode.RcvrNotConnected;
			}

			lock (cmdExeLock)
			{
				// Issue a set-device-configuration command
				expResp = RcvrRespType.AckNak;
				respRcvEvent.Reset();
				// Booleans go out as "ON"/"OFF" strings; SlipEnabled is sent but never read back
				// by MsgDevCfgEx.
				commClient.Send(new SetDevCfgEx(OperationMode.Synchronous,
									cfg.Speed,
									cfg.AutoStart,
									cfg.Mode,
									cfg.Currency,
									cfg.CurrencyEnabled ? "ON" : "OFF",
									cfg.CurrencyDpi,
									cfg.CurrencySize,
									cfg.CurrencyFacing,
									cfg.CurrencyDepth,
									cfg.CheckEnabled ? "ON" : "OFF",
									cfg.CheckDpi,
									cfg.CheckSize,
									cfg.CheckFacing,
									cfg.CheckDepth,
									cfg.TicketEnabled ? "ON" : "OFF",
									cfg.TicketDpi,
									cfg.TicketSize,
									cfg.TicketFacing,
									cfg.TicketDepth,
									cfg.GenDocEnabled ? "ON" : "OFF",
									cfg.GenDocDpi,
									cfg.GenDocSize,
									cfg.GenDocFacing,
									cfg.GenDocDepth,
									cfg.SlipEnabled ? "ON" : "OFF"));

				// Wait for response
				if (!respRcvEvent.WaitOne(ApiConst.RECEIVER_RESPONSE_TIMEOUT))
				{
					return ApiResultCode.RcvrNotResp;
				}
				if (rcvdResp == CAMessageType.Nak)
				{
					return ApiResultCode.RcvrNak;
				}
			}
			return ApiResultCode.Success;
		}
		#endregion

		#region Scanning related API
		/// <summary>
		/// Start the specified device.
		/// </summary>
		/// <param name="deviceName">Desired machine</param>
		/// <returns>Result code</returns>
		public ApiResultCode API_StartScanning(string deviceName)
		{
			if (commClient == null || !rcvrConnected)
			{
				return ApiResultCode.RcvrNotConnected;
			}

			lock (cmdExeLock)
			{
				// Issue a start counting command
				expResp = RcvrRespType.AckNak;
				respRcvEvent.Reset();
				// deviceName is not sent; the connected device is started.
				commClient.Send(new StartCounting(OperationMode.Synchronous));

				// Wait for response
				if (!respRcvEvent.WaitOne(ApiConst.RECEIVER_RESPONSE_TIMEOUT))
				{
					return ApiResultCode.RcvrNotResp;
				}
				if (rcvdResp == CAMessageType.Nak)
				{
					return ApiResultCode.RcvrNak;
				}
			}
			return ApiResultCode.Success;
		}

		/// <summary>
		/// Stop the specified device; the stop is reported through the counting-stopped notification.
		/// </summary>
		/// <param name="deviceName">Desired machine</param>
		/// <returns>Result code</returns>
		public ApiResultCode API_StopScanning(string deviceName)
		{
			if (commClient == null || !rcvrConnected)
			{
				return ApiResultCode.RcvrNotConnected;
			}

			lock (cmdExeLock)
			{
				// Issue a stop counting command
				expResp = RcvrRespType.AckNak;
				respRcvEvent.Reset();
				commClient.Send(new StopCounting(OperationMode.Synchronous));

				// Wait for response
				if (!respRcvEvent.WaitOne(ApiConst.RECEIVER_RESPONSE_TIMEOUT))
				{
					return ApiResultCode.RcvrNotResp;
				}
				if (rcvdResp == CAMessageType.Nak)
				{
					return ApiResultCode.RcvrNak;
				}
			}
			return ApiResultCode.Success;
		}

		/// <summary>
		/// Document receiver response handler
		/// </summary>
		/// <param name="msg">Response message from receiver</param>
		private void MsgDocument(Document doc)
		{
			// With reconciliation on, a document reaches the application only once the receiver
			// has validated its sequence number; otherwise it waits in docList.
			if (batchReconOn)
			{
				// If the document is already validated, send message directly to application
				if (docList.IsDocValid(doc.SequenceNumber))
				{
					// Notify message to application
					this.apiMsgEvent(doc);
				}
				else
				{
					// Not yet validated; we put it in the list to be validated later
					// A put will erase any existing document with the same sequence number
					// just in case the receiver forgot to send the pocket cancel message
					docList.AddDoc(doc);
				}
			}
			else
			{
				// Without reconciliation each document is passed straight on, and a pending stop
				// is re-armed so the half-second window counts from the last document.
				apiMsgEvent(doc);
				if (stopPending) {
					ScannerStopPending();
				}
			}
		}	

		/// <summary>
		/// Counting start notification handler
		/// </summary>
		/// <param name="msg">Notification message from receiver</param>
		public void MsgCountingStarted(CountingStarted msg)
		{
			// A new start cancels any pending stop and waits for the timer thread to finish, so a
			// late stop cannot be reported after scanning resumes.
			ScannerStopCancel();
			// Only the first start after idle is passed on; repeated starts while scanning are
			// absorbed.
			if (scannerIdle) {
				scannerIdle = false;	// Scanner is all alert now
				// Do NOT reset batch flags upon scanning start.  The ValDoc messages
				// from receiver might come after counting start events.

				// Notify message to application
				apiMsgEvent(msg);
			}
		}

		/// <summary>
		/// Counting stop notification handler
		/// </summary>
		/// <param name="msg">Notification message from receiver</param>
		private void MsgCountingStopped(CountingStopped msg)
		{
			if (!scannerIdle)
			{
				// The stop is deferred while unvalidated documents remain, so the application
				// never sees counting stopped before documents still owed to it.
				if (!batchReconOn || (batchReconOn && docList.IsDocListEmpty())) {
					ScannerStopPending();
				}
				else {
					// MsgValDoc starts the stop timer once the list empties.
					stopPending = true;
				}
			}
		}

		/// <summary>
		/// Batch start receiver response handler
		/// </summary>
		/// <param name="msg">Notification message from receiver</param>
		private void MsgStartBatch(StartBatch msg)
		{
			// Notify message to application
			apiMsgEvent(msg);
		}

		/// <summary>
		/// Start sub-batch receiver response handler
		/// </summary>
		/// <param name="msg">Notification message from receiver</param>
		private void MsgStartSub(StartSub msg)
		{
			// Notify message to application
			apiMsgEvent(msg);
		}

		/// <summary>
		/// End batch receiver response handler
		/// </summary>
		/// <param name="msg">Notification message from receiver</param>
		private void MsgEndBatch(EndBatch msg)
		{
			// Notify message to application
			apiMsgEvent(msg);
		}

		/// <summary>
		/// End sub-batch receiver response handler
		/// </summary>
		/// <param name="msg">Notification message from receiver</param>
		private void MsgEndSubBatch(EndSub msg)
		{
			// Notify message to application
			apiMsgEvent(msg);
		}

		/// <summary>
		/// Batch count values receiver response handler
		/// </summary>
		/// <param name="msg">Notification message from receiver</param>
		private void MsgCountValues(CountValues msg)
		{
			// Notify message to application
			apiMsgEvent(msg);
		}

		/// <summary>
		/// Document list receiver response handler
		/// </summary>
		/// <param name="msg">Response message from receiver</param>
		private void MsgValDoc(ValDoc msg)
		{
			if (batchReconOn)
			{
				// Add validated document to be deleted to list
				string[] deletedDocList = msg.ValidList.ToArray();

				// Mark corresponding list members as validated
				docList.ValidateDocList(deletedDocList);

				// Transfer validated docs to application
				int idx = 0;
				Document doc = null;
				// idx is advanced after each hit so the next search begins past the document just
				// delivered; the loop ends at the first null.
				do {
					doc = docList.GetNextValidDoc(ref idx);
					idx++;
					if (doc != null) {
						apiMsgEvent(doc);
						// Erase all traces of this document in document list
						// Note: ClearDoc is called to avoid a memory leak in DocText, which
						// is the only doc that could contain arrays if
						// MustMatches (persistent MICR variable fields) was on.
						docList.ClearDoc(doc.SequenceNumber);
						// Both the cached document and its sequence number entry are removed, so a
						// later document with the same number is treated as new.
						docList.ClearSqnum(doc.SequenceNumber);
					}
				} while (doc != null);

				// Transfer ValDoc msg to application
				apiMsgEvent(msg);

				// The deferred stop from MsgCountingStopped is started here once the last held
				// document has been delivered.
				if (docList.IsDocListEmpty() && stopPending)
				{
					ScannerStopPending();
				}

			}
			else
			{
				// Send message (e.g., HW Error during ValDoc message) directly to application
				apiMsgEvent(msg);
			}
		}

		/// <summary>
		/// Machine disconnected notification handler
		/// </summary>
		/// <param name="msg">Notification message from receiver</param>
		private void MsgDevDisconnected(DevDisconnected msg)
		{
			// Notify message to application
			apiMsgEvent(msg);
		}

		/// <summary>
		/// Pocket cancel notification handler
		/// </summary>
		/// <param name="msg">Response message from receiver</param>
		private void MsgPocketCancelled(PocketCancelled msg)
		{
			if (batchReconOn)
			{
				// With reconciliation off there is no list, so the cancel is ignored.
				docList.PurgeInvalidSqDoc();
			}
		}
		#endregion

		#region ACK/NAK handlers
		/// <summary>
		/// Acknowledgment message response handler
		/// </summary>
		/// <param name="msg">Response message from receiver</param>
		private void MsgAck(Ack msg)
		{
			// An ACK releases a waiter only for AckNak commands; for Command requests the specific
			// reply must arrive, so a stray ACK does not end the wait.
			if (expResp == RcvrRespType.AckNak)
			{
				respRcvEvent.Set();
			}
		}

		/// <summary>
		/// Negative acknowledgment message response handler
		/// </summary>
		/// <param name="msg">Response message from receiver</param>
		private void MsgNak(Nak msg)
		{
			// A NAK releases any waiter, whatever reply type it expects, so commands see RcvrNak
			// at once instead of timing out.
			respRcvEvent.Set();
		}
		#endregion

		#region Communication event handlers
		/// <summary>
		/// Message event handler
		/// </summary>
		/// <param name="msg">Message from receiver</param>
		private CAMessage DataReceiverMsg(CAMessage msg)
		{
			// All receiver traffic is handled under rcvrExeLock, one message at a time, while
			// command methods hold cmdExeLock and wait on respRcvEvent; the two locks are separate
			// so a waiting command does not block the handler that releases it.
			lock (rcvrExeLock)
			{
				// Any incoming message pushes the pending stop back by restarting its half-second
				// window, so a stop is reported only after the receiver has been quiet.
				ScannerStopReset();
				// rcvdResp keeps the last reply to a command; async notifications leave it as it is.
				if (msg.Type == CAMessageType.DevList || msg.Type == CAMessageType.AvailDevList || msg.Type == CAMessageType.DevConnected ||
					msg.Type == CAMessageType.DevCfgEx || msg.Type == CAMessageType.Ack || msg.Type == CAMessageType.Nak)
					rcvdResp = msg.Type;
				switch (msg.Type)
				{
				    // Command / query response
			        case CAMessageType.DevList:                  // MSGID_XML_DEVLIST
				        MsgListAllDevices((DevList)msg);
				        break;

			        case CAMessageType.AvailDevList:             // MSGID_XML_AVAILDEVLIST
				        MsgListAvailDevices((AvailDevList)msg);
				        break;

			        case CAMessageType.DevConnected:             // MSGID_XML_DEVCONNECTED
				        MsgDevConnected((DevConnected)msg);
				        break;

                    case CAMessageType.DevCfgEx:
				        MsgDevCfgEx((DevCfgEx)msg);
				        break;

					// Async notifications
			        case CAMessageType.CountingStarted:          // MSGID_XML_COUNTINGSTARTED
				        MsgCountingStarted((CountingStarted)msg);
				        break;

			        case CAMessageType.CountingStopped:          // MSGID_XML_COUNTINGSTOPPED
				        MsgCountingStopped((CountingStopped)msg);
				        break;

			        case CAMessageType.StartBatch:				// MSGID_XML_STARTBATCH
				        MsgStartBatch((StartBatch)msg);
				        break;

			        case CAMessageType.StartSub:                  // MSGID_XML_STARTSUB
				        MsgStartSub((StartSub)msg);
				        break;
					
			        case CAMessageType.EndBatch:             // MSGID_XML_ENDBATCH
				        MsgEndBatch((EndBatch)msg);
				        break;

			        case CAMessageType.EndSub:                 // MSGID_XML_ENDSUB
				        MsgEndSubBatch((EndSub)msg);
				        break;
					
			        case CAMessageType.Document:                  // MSGID_XML_DOCUMENT
				        MsgDocument((Document)msg);
				        break;
					
			        case CAMessageType.CountValues:             // MSGID_XML_COUNTVALUES
				        MsgCountValues((CountValues)msg);
				        break;

			        case CAMessageType.ValDoc:                  // MSGID_XML_VALDOC
				        MsgValDoc((ValDoc)msg);
				        break;

			        case CAMessageType.PocketCancelled:
				        MsgPocketCancelled((PocketCancelled)msg);
				        break;
					
			        case CAMessageType.DevDisconnected:
				        MsgDevDisconnected((DevDisconnected)msg);
				        break;

				     // Acknowledgment message
			        case CAMessageType.Ack:                  // MSGID_XML_ACK
				        MsgAck((Ack)msg);
				        break;

			        case CAMessageType.Nak:                  // MSGID_XML_NAK
				        MsgNak((Nak)msg);
				        break;

		            default:
                        // Unidentified messages are notifications the API does not pass on.
                        break;
				}
			}
			return null;
		}

		/// <summary>
		/// Host connection event handler
		/// </summary>
		private CAMessage DataReceiverConnected()
		{
			rcvrConnected = true;
			respRcvEvent.Set();
			return null;
		}

		/// <summary>
		/// Host lost receiver connection event handler
		/// </summary>
		private bool DataReceiverLost()
		{
 			CAErrorMessage errMsg = new CAErrorMessage("Host connection lost", EWNotification.Error);
			// The handler is checked here because the connection can drop before or during setup.
			if (apiMsgEvent != null)
			{
				apiMsgEvent(errMsg);
			}

			// Reset drops the client reference, flags, doc list and handler, so after a lost
			// connection API_ClientInit and the event handler must be set up again; the old
			// ManualResetEvent is replaced too.
			InitClassVariables();
			return false;
		}

		/// <summary>
		/// Notifies message to application that counting has stopped.
		/// </summary>
		private void CountingStopped()
		{
			CountingStopped foo = new CountingStopped(OperationMode.Synchronous);
			apiMsgEvent(foo);
			// Setting idle only after notifying means a start message arriving during the callback
			// is not treated as a new start.
			scannerIdle = true;		// Scanner now finally idles
		}

		/// <summary>
		/// Request stopping scanning. The actual stop occurs about half a second
		/// after STOP-COUNTING message is received, if nothing other document  
		/// comes in during that period.  If documents come in while the stop is
		/// pending, the stop will be deferred until the last document is received,
		/// and then the stop will take place half a second later.
		/// </summary>
		private void ScannerStopPending()
		{
			// Timer is already running
			if (scannerStopTh != null)
			{
				// A second request while the timer runs only restarts its window instead of
				// starting another thread.
				ScannerStopReset();
				return;
			}

            // Kickstart timer
			stopPending = true;
			// The thread clears scannerStopTh itself on exit; ScannerStopCancel relies on that to
			// know it has ended.
			scannerStopTh = new Thread(ScannerStopTimerThread);
			scannerStopTh.Priority = ThreadPriority.BelowNormal;
			scannerStopTh.Start();
		}

		/// <summary>
		/// Reset scanner stop timeout.
		/// </summary>
		private void ScannerStopReset()
		{
			if (scannerStopTh != null)
			{
				// Ticks are 100 ns units, so this restarts the STOP_COUNTING_PERIOD window
				// measured by the timer thread.
				scannerStopTimestamp = DateTime.Now.Ticks;
			}
			else
			{
				scannerStopTimestamp = 0;
			}
		}

		/// <summary>
		/// Cancel scanner stop timeout
		/// </summary>
		private void ScannerStopCancel()
		{
			if (scannerStopTh != null)
			{
				// Cancel timer
				stopPending = false;

				// Wait for timer thread to terminate
				while (scannerStopTh != null)
				{
					Thread.Sleep(50);
				}
			}

            // All clear, a stop deferred without a timer too
			stopPending = false;
			scannerStopTimestamp = 0;
		}

		/// <summary>
		/// Stop operation timeout handler
		/// </summary>
		private void ScannerStopTimerThread()
		{
			scannerStopTimestamp = DateTime.Now.Ticks;

			Int64 orgTstamp, tstampDiff;
			while (stopPending)
			{
				// Now loop to check how long it has been since counting-stopped
				// message was received
				orgTstamp = scannerStopTimestamp;
				tstampDiff = DateTime.Now.Ticks - orgTstamp;
				// 5,000,000 ticks of 100 ns is 0.5 s, checked every 50 ms, so the stop fires
				// between 0.5 and about 0.55 s after the last reset.
				if (tstampDiff >= ApiConst.STOP_COUNTING_PERIOD)
				{
					break;
				}
				Thread.Sleep(ApiConst.STOP_CHECK_PERIOD);
			}

			// Timeout occurred. Which means scanning has been idle for configured 
			// interval.  It's ok to notify 'counting stopped' to application.
			if (stopPending) {
				CountingStopped();
			}
			
			// All set; signal scanner stop thread termination
			stopPending = false;
			scannerStopTh = null;
		}
		#endregion
	}
}
