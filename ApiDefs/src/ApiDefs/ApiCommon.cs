using System;
using System.Threading;
using CAControlComms;

namespace ApiDefs
{
	#region ExceptionHandler
	/// <summary>
	/// Error handling
	/// </summary>
	class ExceptionHandler
	{
		// Use static member with class name as prefix
		public static void Error(string errorCode, string errorMessage)
		{
			// Every error ends the process with exit code 0 after the user closes the box; callers
			// never get control back.
			System.Windows.Forms.MessageBox.Show("Error " + errorCode + "\n" + errorMessage, "iFX API Error");
			Environment.Exit(0);
		}
	}
	#endregion

	#region Definitions: Enum
	/// <summary>Internal use only</summary>
	public enum ExpRspType : byte
	{
		Invalid = 0,
		None,
		AckNak,
		Response
	};

	/// <summary>Internal use only</summary>
	public enum FromRcvrXmlCmd : byte
	{ 
		Invalid = 0, 
		Ack, 
		Nak, 
		Document, 
		ValDoc, 
		DevCfg, 
		MachineStatus, 
		DevList, 
		AvailDevList, 
		MachineError, 
		StartBatch, 
		StartSubBatch, 
		EndBatch, 
		EndSubBatch, 
		DevConnected, 
		DevDisconnected, 
		RcvrInit, 
		CountingStarted, 
		CountingStopped,
		PocketCancelled
	};

	/// <summary>
	/// Configuration settings
	/// </summary>
	public enum CfgSetting : byte
	{
		Invalid = 0,
		On,
		Off
	};

	/// <summary>
	/// Scanned image color type
	/// </summary>
	public enum DocColorType : byte
	{
		Bitonal = 1,	// Bitonal
		Grayscale = 8,	// 8-bit Grayscale
	};
	#endregion
	
	#region Misc constants
	/// <summary>
	/// Constants internal to API, not applicable to client applications
	/// </summary>
	static class ApiConst
	{
		public const string PROTOCOL_VERSION = "1.0";
		public const int MAX_XML_TAG_LENGTH = 64;
		public const int MAX_DEVICES_IN_LIST = 16;
		public const int MAX_SEQNUM_IN_LIST = 300;	// Max seqnum if single item returned
		public const int MIN_ENDORSEMENT_STRINGS = 0;
		public const int MAX_ENDORSEMENT_STRINGS = 10;
		public const int INVALID_SEQ_NUMBER = -1;	// Invalid document sequence number
		public const int TMR_THREAD_TIMEOUT = 500;	// Timer thread timeout unit
		/// <summary>
		/// DateTime ticks are 100 ns, so 5,000,000 ticks is 0.5 s; this is not milliseconds like
		/// the neighbouring values.
		/// </summary>
		public const int STOP_COUNTING_PERIOD = 5000000;	// Scanner stop after counting-stop msg, in ticks (0.5 sec)
		/// <summary>
		/// In milliseconds; used as the Thread.Sleep interval in the stop timer loop.
		/// </summary>
		public const int STOP_CHECK_PERIOD = 50;	// Time upon check on scanner-stop
        /// <summary>
        /// In milliseconds, passed to WaitOne for every command reply.
        /// </summary>
        public const int RECEIVER_RESPONSE_TIMEOUT = 10000;  // 10 seconds
	}

	/// <summary>
	/// Defines NAK codes
	/// </summary>
	public enum NakCodes : byte
	{
		ImproperXML = 100,	// Invalid XML tag
		UnexpectedCmd,		// Unexpected command
		UnexpectedDoc,		// Unexpected document
		NotCounting,		// Receiver not counting; applicable to set config cmd
	};

	/// <summary>
	/// Image type.
    /// </summary>
    /// <remarks>
    /// These are not the same as tifCCITT4 and tifLZW in the TSP600 version; they are redefined differently.
    /// </remarks>
	public enum DocImageType : byte
	{
		TifNone = 0,	// No TIF compression
		TifCCIT4,	    // TIFF CCIT4 also legacy in DocHeader.imgType
		TifLzw,			// TIFF LZW also legacy in DocHeader.imgType
		/// <summary>
		/// Jpg and Bmp have explicit values, leaving 3 to 9 unused, so these numbers must stay
		/// fixed for matching with the receiver.
		/// </summary>
		Jpg = 10,		// JPEG
		Bmp	= 11		// Bitmap
	};

    /// <summary>
    /// Document type number.  This list is a merged set of document types in CAControlComms,
    /// DocHeader and SDAPI.
    /// </summary>
	public enum DocType : byte
	{
		None = 0,
		Note = 1,
		Check = 2,
		Ticket = 3,
		DepSlip = 4,
		Generic = 5,
	};

	/// <summary>
	/// Indicates front or rear of image document.
	/// </summary>
	public enum DocSide : byte
	{
		Front,
		Back,
	};
	#endregion
}
