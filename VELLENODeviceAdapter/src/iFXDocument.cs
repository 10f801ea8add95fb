/*
 * Gathers the packets of one document under a sequence number and reports when it is complete and
 * whether a confirmation is attached. A packet with a positive ImageCount acts as a header that
 * sets the expected image count; any other packet is stored and counted as an image. A
 * confirmation can start the document or be attached later.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELLENODeviceAdapter
{
    /// <summary>
    /// This contains a packet or list of packets of a large iFX document.
    /// </summary>
    public class iFXDocument
    {
        private int ImagesReceived = 0;
        /// <summary>
        /// -1 means no header packet has set an expected count yet.
        /// </summary>
        private int ImagesExpected = -1;
        private uint seqNum;

        public List<LCSDataFileParsing> Images = new List<LCSDataFileParsing>();

        private bool isConfirmed;
        private CAControlComms.DocumentConfirmation documentConfirmation;

        public iFXDocument(LCSDataFileParsing newPacket)
        {
            // A header packet only records the expected count and is not stored in Images.
            if (newPacket.ImageCount > 0)
            {
                this.ImagesExpected = newPacket.ImageCount;
                this.seqNum = newPacket.sequenceNumber;
                return;
            }

            this.seqNum = newPacket.sequenceNumber;
            this.Images.Add(newPacket);
            this.ImagesReceived++;
        }

        /// <summary>
        /// Follows the same rules as the packet constructor; each added packet overwrites the
        /// sequence number.
        /// </summary>
        public void AddPacket(LCSDataFileParsing newPacket)
        {
            if (newPacket.ImageCount > 0)
            {
                this.ImagesExpected = newPacket.ImageCount;
                this.seqNum = newPacket.sequenceNumber;
                return;
            }

            this.seqNum = newPacket.sequenceNumber;
            this.Images.Add(newPacket);
            this.ImagesReceived++;
        }

        /// <summary>
        /// A document started from a confirmation has no images and no expected count, so it is not
        /// complete until packets arrive.
        /// </summary>
        public iFXDocument(CAControlComms.DocumentConfirmation documentConfirmation)
        {
            this.documentConfirmation = documentConfirmation;
            this.seqNum = documentConfirmation.SequenceNumber;
        }

        public void AddConfirmation(CAControlComms.DocumentConfirmation documentConfirmation)
        {
            this.documentConfirmation = documentConfirmation;
        }

        public uint SequenceNumber
        {
            get { return seqNum; }
        }

        public CAControlComms.DocumentConfirmation DocumentConfirmation
        {
            get { return this.documentConfirmation; }
        }
        public bool IsConfirmed
        {
            get { return this.documentConfirmation != null; }
        }
        public bool IsDocumentComplete
        {
            get
            {
                // Example: a header with ImageCount 3 followed by three image packets gives 3 ==
                // 3, so the document is complete.
                if (this.ImagesExpected == this.ImagesReceived)
                    return true;
                // Two stored images complete the document while no header has set an expected
                // count.
                if (this.ImagesExpected == -1 && this.Images.Count() >= 2)
                    return true;

                return false;
            }
        }
    }
}
