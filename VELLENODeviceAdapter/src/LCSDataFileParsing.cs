using System;
using System.IO;
using System.Text;

namespace VELLENODeviceAdapter
{
    /// <summary>
    /// One image packet of an LCS device, as it comes from a data socket or from a stored packet file.
    ///
    /// Layout (integers little-endian):
    ///   header, 16 bytes:
    ///     0  int32  packet kind: 0 = socket ping, 1 = document packet (always below 5)
    ///     4  int32  whole packet length, header included
    ///     8  uint32 sequence number of the document
    ///     12 int32  image count: above 0 for a packet that only announces the document's images, 0 for an image
    ///   body of an image packet:
    ///     byte facing (0 front, 1 back), byte document type (0 note, 1 check, 2 ticket), int32 series,
    ///     then four strings, each an int32 byte count and ASCII bytes: currency, denomination,
    ///     serial / MICR / ticket number, document type name; then an int32 byte count and the image (TIFF or JPEG).
    /// A packet still carrying a plain [int32 length] prefix (a first int32 of 5 or more) parses the same.
    /// </summary>
    public class LCSDataFileParsing
    {
        public enum Facing { FRONT_SIDE = 0, BACK_SIDE = 1, Front = FRONT_SIDE, Back = BACK_SIDE }

        public enum DOCTYPE { DOC_NOTE = 0, DOC_CHECK = 1, DOC_TICKET = 2 }

        private const int HeaderSize = 16;

        public uint sequenceNumber;
        public int ImageCount;
        public Facing documentFacing;
        public DOCTYPE documentType;
        public int series;
        public string Currency;
        public string denomination;
        public string SnMCnTn;
        public string DocType;
        public byte[] TiffImage;

        public int GetSocketMSGSize()
        {
            return HeaderSize;
        }

        public int GetMessageLength(byte[] header)
        {
            return BitConverter.ToInt32(header, 4);
        }

        /// <summary>
        /// The ping the receiver sends first on every data socket; the device answers with a header of its own.
        /// </summary>
        public byte[] SocketMessagePing()
        {
            byte[] ping = new byte[HeaderSize];
            BitConverter.GetBytes(HeaderSize).CopyTo(ping, 4);
            return ping;
        }

        public uint GetSequenceNumber(byte[] packet)
        {
            return BitConverter.ToUInt32(packet, PacketStart(packet) + 8);
        }

        public void LoadDataBytes(byte[] packet)
        {
            int start = PacketStart(packet);
            sequenceNumber = BitConverter.ToUInt32(packet, start + 8);
            ImageCount = BitConverter.ToInt32(packet, start + 12);
            if (ImageCount > 0)
            {
                return;
            }

            using (BinaryReader reader = new BinaryReader(new MemoryStream(packet, start + HeaderSize, packet.Length - start - HeaderSize)))
            {
                documentFacing = (Facing)reader.ReadByte();
                documentType = (DOCTYPE)reader.ReadByte();
                series = reader.ReadInt32();
                Currency = ReadString(reader);
                denomination = ReadString(reader);
                SnMCnTn = ReadString(reader);
                DocType = ReadString(reader);
                TiffImage = reader.ReadBytes(reader.ReadInt32());
            }
        }

        /// <summary>
        /// Reads a stored packet file; false when it is not an image packet of this layout.
        /// </summary>
        public bool LoadRawDataFile(string sFilePath)
        {
            try
            {
                LoadDataBytes(File.ReadAllBytes(sFilePath));
                return ImageCount == 0 && TiffImage.Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static int PacketStart(byte[] packet)
        {
            return BitConverter.ToInt32(packet, 0) < 5 ? 0 : 4;
        }

        private static string ReadString(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadInt32()));
        }
    }
}
