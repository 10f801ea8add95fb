/*
 * Queues outgoing messages from callers and forwards them to a connected application client from
 * one background thread, which the constructor starts. Callers enqueue through
 * SendApplicationMessage, and the thread dequeues and routes each message by type. Raw image
 * packets and document confirmations are merged per sequence number in a bounded buffer, and each
 * finished document goes out as a single Document message. Count values are forwarded only when
 * they change, and every other message is passed straight through. A count of queued RawDocument
 * entries drives flow control: QueueFullEvent fires above a high water mark and QueueEmptyEvent
 * fires at a low water mark, both read from the registry at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CAControlComms;
using VELLENOCommon;
using VELLENODeviceAdapter;
using Microsoft.Win32;

namespace DataReceiver
{
    internal class DeviceMessageSender
    {
        /// <summary>
        /// Cap on buffered partial documents: trimBuffer evicts one entry once the count exceeds
        /// this, so after any add at most 50 remain.
        /// </summary>
        private const int MAXIMAGES = 50;
        /// <summary>
        /// Pause threshold on the RawDocument count, compared with "&gt;", so with the default 40
        /// the pause fires when the 41st image is queued; the registry can set it between 10 and
        /// 1000.
        /// </summary>
        private uint QUEUE_HIGH_WM = 40;
        /// <summary>
        /// Resume threshold, compared with "&lt;=", so with the default 8 resume fires when the
        /// count drops from 9 to 8; the registry can set it up to 1000, but it is forced to 0
        /// unless it stays below the high mark.
        /// </summary>
        private uint QUEUE_LOW_WM = 8;

        /// <summary>
        /// Hands messages from caller threads to the send thread, and also serves as the lock
        /// object for queueLength and processingPaused.
        /// </summary>
        private SafeQueue<CAMessage> packages = new SafeQueue<CAMessage>();
        /// <summary>
        /// Counts only RawDocument entries, not every queued message, and is changed from both the
        /// caller's thread and the send thread, under the queue's lock.
        /// </summary>
        private int queueLength = 0;
        /// <summary>
        /// Set when QueueFullEvent fires and cleared when QueueEmptyEvent fires, so each event
        /// fires once per crossing and not once per message past the mark.
        /// </summary>
        private bool processingPaused = false;

        public int QueueLength
        {
            get { return queueLength; }
        }

        public delegate void EventHandler();
        /// <summary>
        /// Raised on the enqueuing caller's thread while the queue lock is held.
        /// </summary>
        public event EventHandler QueueFullEvent;
        /// <summary>
        /// Raised on the send thread while the queue lock is held.
        /// </summary>
        public event EventHandler QueueEmptyEvent;

        /// <summary>
        /// Partial documents keyed by sequence number; only methods called from the send thread
        /// read or change it.
        /// </summary>
        private Dictionary<uint, iFXDocument> DocumentBuffer = new Dictionary<uint, iFXDocument>();

        /// <summary>
        /// While this is null, raw images are dropped and other outgoing messages are skipped.
        /// </summary>
        public CAClientConnection ApplicationListener { get; set; }

        private string sDeviceID;

        private bool bContinueWriting;

        /// <summary>
        /// Last count values forwarded; a new value that Equals this one is not sent again.
        /// </summary>
        private CountValues previousCountValues;

        private DeviceDataAdapter deviceAdapter;

        public DeviceMessageSender(DeviceDataAdapter deviceAdapter)
        {
            // The key is optional; if it is absent, the defaults stay.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LanviTo\VELLENO\Receiver\Queueing");
            if (rk != null)
            {
                uint tempUint;
                // A REG_SZ string or a DWORD number is read.
                if (UInt32.TryParse(Convert.ToString(rk.GetValue("QueueHWM")), out tempUint))
                {
                    // Clamping example: a registry value of 5 becomes 10, 5000 becomes 1000, and
                    // 40 is kept.
                    if (tempUint < 10)
                    {
                        QUEUE_HIGH_WM = 10;
                    }
                    else if (tempUint > 1000)
                    {
                        QUEUE_HIGH_WM = 1000;
                    }
                    else
                    {
                        QUEUE_HIGH_WM = tempUint;
                    }
                }
                if (UInt32.TryParse(Convert.ToString(rk.GetValue("QueueLWM")), out tempUint))
                {
                    if (tempUint > 1000)
                    {
                        QUEUE_LOW_WM = 1000;
                    }
                    else
                    {
                        QUEUE_LOW_WM = tempUint;
                    }
                }
                //CHECK TO MAKE SURE THE LWM IS LESS THAN THE HWM
                if (QUEUE_LOW_WM >= QUEUE_HIGH_WM)
                {
                    // Example: a high mark of 10 with a low mark of 12 leaves the low mark at 0,
                    // so processing resumes only once every queued image is gone.
                    QUEUE_LOW_WM = 0;
                }
                rk.Close();
            }

            // The device name tags every log line this class writes.
            sDeviceID = deviceAdapter.GetDeviceName();

            this.deviceAdapter = deviceAdapter;
       
            // Set before the thread starts so that its loop runs.
            bContinueWriting = true;
            try
            {
                var thread = new Thread(MessageSendThread){ Name = "SendMessageThread", IsBackground = true };
                thread.Start();
            }
            catch (Exception e)
            {
                FlexLog.WriteLine("DeviceMessageSender : Thread Start Exception : " + e, FlexLog.LogLevel.Err, sDeviceID);
                // The send thread never ran, so queued messages will not be processed.
                bContinueWriting = false;
            }
        }

        public void StopWriterThread()
        {            
            // The loop reads this flag only between passes, so the thread finishes its current
            // message or sleep first, and messages still queued are not sent.
            this.bContinueWriting = false;                
        }

        public void SendApplicationMessage(CAMessage msg)
        {
            try
            {
                // A null is logged and dropped and never reaches the queue.
                if (msg == null)
                {
                    FlexLog.WriteLine(sDeviceID + " Null message for being sent", FlexLog.LogLevel.Debug, sDeviceID);
                    return;
                }
                else
                {
                    packages.Enqueue(msg);
                    // Only images count toward flow control; confirmations, counts and other
                    // messages do not change queueLength.
                    if (msg is RawDocument)
                    {
                        lock (packages) // the send thread changes the count and the flag too
                        {
                            ++queueLength;
                            FlexLog.WriteLine("Added image. Queue size: " + queueLength, FlexLog.LogLevel.Debug, sDeviceID);
                            FlexLog.WriteComms("Added imaged to sending queue.   Sequence Number: " + ((RawDocument)msg).SequenceNumber);
                            // Example with the defaults: counts 1 to 40 pass quietly, and at 41
                            // the event fires once; later additions while paused fire nothing.
                            if (!processingPaused && queueLength > QUEUE_HIGH_WM)
                            {
                                if (QueueFullEvent != null)
                                {
                                    QueueFullEvent();
                                }
                                processingPaused = true;
                                FlexLog.WriteComms("Max Image queue size reached. Processing paused.");
                                FlexLog.WriteLine("Max queue sized reached, sending pause message.", FlexLog.LogLevel.Debug, sDeviceID);
                            }
                        }
                    }
                    return;
                }
                
            }
            catch (Exception ex)
            {
                FlexLog.WriteLine("Failed to queue data : " + ex.Message, FlexLog.LogLevel.Debug, sDeviceID);
                return;
            }
        }


        /// <summary>
        /// Polling loop: it processes one message per pass, or sleeps 200 ms when the queue is
        /// empty.
        /// </summary>
        private void MessageSendThread()
        {
            while (bContinueWriting)
            {
                // Only this thread dequeues, so a nonzero count seen here is still there when
                // Dequeue runs.
                if (packages.Count > 0)
                {
                    CAMessage newMessage = null;
                    try
                    {
                        newMessage = packages.Dequeue();
                        if (newMessage is RawDocument)
                        {
                            lock (packages)
                            {
                                --queueLength;
                                FlexLog.WriteLine("Removed image. Queue size: " + queueLength, FlexLog.LogLevel.Debug, sDeviceID);
                                // Example with the defaults: while paused, the count falling from
                                // 9 to 8 fires the resume event and clears the flag.
                                if (processingPaused && queueLength <= QUEUE_LOW_WM)
                                {
                                    if (QueueEmptyEvent != null)
                                    {
                                        QueueEmptyEvent();
                                    }
                                    processingPaused = false;
                                    FlexLog.WriteLine("Queue low water mark reached, sending resume message.", FlexLog.LogLevel.Debug, sDeviceID);
                                    FlexLog.WriteComms("Queue low water mark reached, resuming processing.");
                                }
                            }
                        }

                        // A null is not a RawDocument, so it reached this point without touching
                        // the count and is skipped here.
                        if (newMessage == null)
                        {
                            FlexLog.WriteLine(sDeviceID + " : Null Package read from Queue", FlexLog.LogLevel.Debug, sDeviceID);
                            continue;
                        }

                        // Dispatch by runtime type; the order matters only if a message type
                        // matches more than one of these checks.
                        if (newMessage is RawDocument)
                        {
                            var msg = (RawDocument)newMessage;

                            processRawDocument(msg.DocumentData, msg.SequenceNumber);

                        }
                            //if  this is an CA_DOCUMENT_CONFIRMATION process            
                        else if (newMessage is DocumentConfirmation)
                        {
                            processDocConfirm((DocumentConfirmation)newMessage);

                        }
                        else if (newMessage is CountValues)
                        {
                            processCountValues((CountValues)newMessage);
                        }
                        else
                        {
                            sendCAMessage(newMessage);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception while handling or sending drops that message; the loop
                        // waits 100 ms and goes on with the next one.
                        FlexLog.WriteLine("Application message Exception: " + e, FlexLog.LogLevel.Debug, sDeviceID);
                        Thread.Sleep(100);
                    }
                }
                else
                {
                    Thread.Sleep(200);
                }
            }
        }

        private void sendCAMessage(CAMessage msg)
        {
            //send to the application
            if ((ApplicationListener != null) && ApplicationListener.Alive)
            {
                ApplicationListener.Send(msg);
            }
        }

        private void processCountValues(CountValues countValues)
        {
            //send to the application
            if (!countValues.Equals(previousCountValues))
            {
                sendCAMessage(countValues);
                previousCountValues = countValues;
            }
        }

        private void trimBuffer()
        {
            if (DocumentBuffer.Count > MAXIMAGES)
            {
                // Evicts the entry with the lowest sequence number; one removal per call is
                // enough, because each call follows a single Add.
                uint toRemove = DocumentBuffer.Keys.Min();
                DocumentBuffer.Remove(toRemove);
            }
        }

        private void processDocConfirm(DocumentConfirmation documentConfirmation)
        {
            uint sequenceNumber = documentConfirmation.SequenceNumber;
            // The first part seen for a sequence number, whether an image or a confirmation,
            // creates the entry, and later parts merge into it.
            if (!DocumentBuffer.ContainsKey(sequenceNumber))
            {
                var newDocument = new iFXDocument(documentConfirmation);
                DocumentBuffer.Add(sequenceNumber, newDocument);
                trimBuffer();
            }
            else
            {
                DocumentBuffer[sequenceNumber].AddConfirmation(documentConfirmation);
            }
            // Every part triggers a send check; sendDocument sends and removes the entry only once
            // it is ready.
            sendDocument(DocumentBuffer[sequenceNumber]);
        }

        private void processRawDocument(byte[] rawImage, uint sequenceNumber)
        {
            // Checked before parsing, so a dropped image never enters the buffer.
            if (ApplicationListener == null)
            {
                FlexLog.WriteComms("No application connected. Dropping image.");
                return;
            }
            var docImage = new LCSDataFileParsing();
            docImage.LoadDataBytes(rawImage);

            if (!DocumentBuffer.ContainsKey(sequenceNumber))
            {
                var newDocument = new iFXDocument(docImage);
                DocumentBuffer.Add(sequenceNumber, newDocument);
                trimBuffer();
            }
            else
            {
                DocumentBuffer[sequenceNumber].AddPacket(docImage);
            }
            sendDocument(DocumentBuffer[sequenceNumber]);
        
        }

        private void sendDocument(iFXDocument document)
        {
            // Incomplete documents stay in the buffer until more parts arrive or trimBuffer evicts
            // them.
            if (document.IsDocumentComplete)
            {
                //only send if the document is not looking for confirmation
                if (deviceAdapter.ConfirmDocuments && !document.IsConfirmed)
                {
                    return;
                }

                LCSDataFileParsing frontImage = null;
                LCSDataFileParsing backImage = null;

                // If several images share a facing, the last one in the list wins.
                foreach (LCSDataFileParsing img in document.Images)
                {
                    if (img.documentFacing == LCSDataFileParsing.Facing.Front)
                    {
                        frontImage = img;
                        continue;
                    }
                    if (img.documentFacing == LCSDataFileParsing.Facing.Back)
                    {
                        backImage = img;
                    }
                }

                if ((frontImage != null) || (backImage != null))
                {
                    byte[] frontImageData = null;
                    byte[] backImageData = null;
                    if (frontImage != null)
                    {
                        frontImageData = frontImage.TiffImage;
                    }
                    if (backImage != null)
                    {
                        backImageData = backImage.TiffImage;
                    }
                    // With no front image, the back image supplies currency, type and sequence
                    // data, while its TIFF still goes in the back slot.
                    if (frontImage == null)
                        frontImage = backImage;

                    if (frontImage != null)
                    {
                        String denomination;
                        String sn;
                        int pocketNumber;
                        // Confirmed values take priority; otherwise denomination and serial come
                        // from the image and the pocket is 0.
                        if (document.IsConfirmed)
                        {
                            denomination = document.DocumentConfirmation.Denomination;
                            sn = document.DocumentConfirmation.SerialNumber;
                            pocketNumber = document.DocumentConfirmation.PocketNumber;
                        }
                        else
                        {
                            denomination = frontImage.denomination;
                            sn = frontImage.SnMCnTn;
                            pocketNumber = 0;
                        }
                    
                        var msg = new Document(OperationMode.Deposit, 
                            frontImage.Currency, 
                            denomination, 
                            frontImage.DocType, 
                            frontImage.sequenceNumber, 
                            sn, 
                            frontImageData, 
                            backImageData, 
                            pocketNumber);
                        ApplicationListener.Send(msg);
                    }
                }

                //remove from list of images
                DocumentBuffer.Remove(document.SequenceNumber);
            }
        }
    }

}
