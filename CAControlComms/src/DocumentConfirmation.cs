/*
 * Carries four values of one document, a sequence number, a denomination, a serial number and a
 * pocket number, set once through the constructor and exposed through read-only properties. This
 * constructor neither calls InitializeMessage nor builds any XML, and Type reports
 * CAMessageType.RawDocument.
 */
using System;
using CAControlComms;

namespace CAControlComms
{
    public class DocumentConfirmation : CAMessage
    {
        public override CAMessageType Type
        {
            get { return CAMessageType.RawDocument; }
        }

        private UInt32 sequenceNumber;
        public UInt32 SequenceNumber
        {
            get { return sequenceNumber; }
        }

        private string serialNumber;
        public string SerialNumber
        {
            get { return serialNumber; }
        }
        private string denomination;
        public string Denomination
        {
            get { return denomination; }
        }

        private int pocketNumber;
        public int PocketNumber
        {
            get { return pocketNumber; }
        }


        public DocumentConfirmation(UInt32 sequenceNumber, string denomination, string serialNumber, int pocketNumber)
        {
            this.sequenceNumber = sequenceNumber;
            this.denomination = denomination;
            this.serialNumber = serialNumber;
            this.pocketNumber = pocketNumber;
        }
    }
}
