/*
 * Turns received XML text into the matching typed message object. The byte overload decodes UTF-8
 * and passes the text to the string overload. That overload loads the text into an XmlDocument and
 * switches on the name of the first child of the document's first node, which is where each
 * message class appends its element when it builds itself. Each case hands the whole document to
 * that class's parsing constructor, which reads its own fields. A name with no case is logged
 * together with the full XML, and the method returns null.
 */
using System.Text;
using System.Xml;
using VELLENOCommon;

namespace CAControlComms
{
    public static class CAMessageArbitrator
    {
        /// <summary>
        /// On malformed XML, LoadXml throws XmlException; it is not caught here and reaches the
        /// caller.
        /// </summary>
        public static CAMessage CreateMessage(string XMLString)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver set, DTDs and external entities referenced by the text are not
            // fetched.
            doc.XmlResolver = null;
            doc.LoadXml(XMLString);

            // The element name is written to the comms log before dispatch, for every message
            // including unknown ones. doc.FirstChild.FirstChild must exist, or a
            // NullReferenceException is thrown here.
            FlexLog.WriteComms("Receiving: " + doc.FirstChild.FirstChild.Name);

            // Matching is an exact, case-sensitive string comparison, so a new message type needs
            // its own case here; otherwise it arrives as null.
            switch (doc.FirstChild.FirstChild.Name)
            {
                // Session messages are built here like any other; CAClientConnection then consumes
                // them itself instead of raising MessageReceived.
                case "CASessionMessage":
                    return new CASessionMessage(doc);                    
                case "CALoggingMessage":
                    return new CALoggingMessage(doc);
                case "CAErrorMessage":
                    return new CAErrorMessage(doc);
                case "CAControlStatusMessage":
                    return new CAControlStatusMessage(doc);
                case "CAImpersonationMessage":
                    return new CAImpersonationMessage(doc);
                case "CAParameterMessage":
                    return new CAParameterMessage(doc);
                case "CALicenseMessage":
                    return new CALicenseMessage(doc);
                case "CADocStorageMessage":
                    return new CADocStorageMessage(doc);
                case "CADatabaseMessage":
                    return new CADatabaseMessage(doc);
                case "CAPathsMessage":
                    return new CAPathsMessage(doc);
                case "CABackgroundStatusMessage":
                    return new CABackgroundStatusMessage(doc);
                case "CAInserterStatusMessage":
                    return new CAInserterStatusMessage(doc);
                case "CAReceiverStatusMessage":
                    return new CAReceiverStatusMessage(doc);
                case "CAReceiverEnhancedStatusMessage":
                    return new CAReceiverEnhancedStatusMessage(doc);
                case "CAMonitorStatusMessage":
                    return new CAMonitorStatusMessage(doc);
                case "CAMonitoringMessage":
                    return new CAMonitoringMessage(doc);                
                case "CALogConfigMessage":
                    return new CALogConfigMessage(doc);
                // The element name differs from the class name here: CACollectionReady on the wire
                // produces a CACollectionReadyMessage.
                case "CACollectionReady":
                    return new CACollectionReadyMessage(doc);
                case "CAStartLearnModeMessage":
                    return new CAStartLearnModeMessage(doc);
                case "CAStopLearnModeMessage":
                    return new CAStopLearnModeMessage(doc);
                case "CACollectionDataMessage":
                    return new CACollectionDataMessage(doc);
                case "CACollectionFinishedMessage":
                    return new CACollectionFinishedMessage(doc);
                case "CACollectionStartMessage":
                    return new CACollectionStartMessage(doc);
                case "CACollectionDeleteMessage":
                    return new CACollectionDeleteMessage(doc);
                case "CACollectionDensityMessage":
                    return new CACollectionDensityMessage(doc);
                case "CACollectionACFMessage":
                    return new CACollectionACFMessage(doc);
                case "CAConnectedMachineMessage":
                    return new CAConnectedMachineMessage(doc);
                case "CACollectionProcessMessage":
                    return new CACollectionProcessMessage(doc);
                // Several classes from here on, such as Ack, EndBatch and SetDevCfg, name their
                // element with Type.ToString(). Each of these strings must therefore equal the
                // CAMessageType member name for the message to round-trip.
                case "ListAllDev":
                    return new ListAllDev(doc);
                case "DevList":
                    return new DevList(doc);
                case "ConnectDev":
                    return new ConnectDev(doc);
                case "DevConnected":
                    return new DevConnected(doc);
                case "CADocumentMessage":
                    return new CADocumentMessage(doc);
                case "CAiFXCommandMessage":
                    return new CAiFXCommandMessage(doc);
                case "DisconnectDev":
                    return new DisconnectDev(doc);
                case "ListAvailDev":
                    return new ListAvailDev(doc);
                case "AvailDevList":
                    return new AvailDevList(doc);
                case "StartCounting":
                    return new StartCounting(doc);
                case "StopCounting":
                    return new StopCounting(doc);
                case "MachineStatus":
                    return new MachineStatus(doc);
                case "GetMachineStatus":
                    return new GetMachineStatus(doc);                
                case "GetDevCfg":
                    return new GetDevCfg(doc);
                case "DevCfg":
                    return new DevCfg(doc);
                case "SetDevCfg":
                    return new SetDevCfg(doc);

                // The Ex variants are separate cases, and exact matching keeps GetDevCfgEx from
                // being taken as GetDevCfg.
                case "GetDevCfgEx":
                    return new GetDevCfgEx(doc);
                case "DevCfgEx":
                    return new DevCfgEx(doc);
                case "SetDevCfgEx":
                    return new SetDevCfgEx(doc);

                // Ack and Nak are parsed by their own classes; Ack reads only its Operation
                // element.
                case "Ack":
                    return new Ack(doc);
                case "Nak":
                    return new Nak(doc);
                case "ValDoc":
                    return new ValDoc(doc);
                case "CountValues":
                    return new CountValues(doc);
                case "StartBatch":
                    return new StartBatch(doc);
                case "EndBatch":
                    return new EndBatch(doc);
                case "EndSub":
                    return new EndSub(doc);
                case "StartSub":
                    return new StartSub(doc);
                case "CountingStopped":
                    return new CountingStopped(doc);
                case "CountingStarted":
                    return new CountingStarted(doc);
                case "GetCounts":
                    return new GetCounts(doc);

                case "ClientInit":
                    return new ClientInit(doc);
                case "Document":
                    return new Document(doc);
                case "RawDocument":
                    return new RawDocument(doc);
                case "ReceiverInit":
                    return new ReceiverInit(doc);
                case "DevDisconnected":
                    return new DevDisconnected(doc);
                case "Error":
                    return new Error(doc);
                case "ErrorCleared":
                    return new ErrorCleared(doc);
                case "PocketCancelled":
                    return new PocketCancelled(doc);
                case "PauseProcessing":
                    return new PauseProcessing(doc);
                case "ResumeProcessing":
                    return new ResumeProcessing(doc);
                case "SetDoubleDetect":
                    return new SetDoubleDetect(doc);
                case "StartCountingN":
                    return new StartCountingN(doc);
                case "ReadyToFeedStatus":
                    return new ReadyToFeedStatus(doc);

                case "ReadyToFeed":
                    return new ReadyToFeed(doc);
                
// This shouldn't happen...
                default:
                    // The full XML text is logged at Critical level so the unknown message can be
                    // seen, and the caller receives null.
                    FlexLog.WriteLine("Received unknown CAMessage: " + XMLString, FlexLog.LogLevel.Critical, "CAMessage");
                    return null;
            }

        }

        /// <summary>
        /// UTF-8 matches the encoding CAClientConnection.Send uses for its frames; the array holds
        /// only the payload, without the length prefix.
        /// </summary>
        public static CAMessage CreateMessage(byte[] message)
        {
            // GetString replaces invalid UTF-8 sequences instead of rejecting them, so bad bytes
            // show up later as XML errors or altered text.
            string XMLString = Encoding.UTF8.GetString(message);

            return CreateMessage(XMLString); 
        }
    }
}
