/*
 * Rewrites an encoded TIFF held in memory so that each directory becomes one strip, with tags
 * taken from the caller's parameters. TiffStreamForBytes gives LibTiff a read-only view of the
 * input bytes. ConvertToSingleStrip opens it and, for each directory in turn, sets the output
 * tags, gathers every strip into one buffer with copyStrips, and writes a directory. Compressed
 * strips are decoded on read and re-encoded on write with the output's compression, while
 * uncompressed strips are copied raw.
 */
using System;
using System.IO;

using BitMiracle.LibTiff.Classic;

namespace LibTiffUtilities
{
    public static class TiffUtil
    {
        /// <summary>
        /// Rewrites TIFF data so that every directory is stored as a single strip.
        /// </summary>
        public static byte[] ConvertToSingleStrip(byte[] inputBytes, int width, int height, double hres, double vres, int bpp, Compression comp)
        {
            TiffStreamForBytes tsInput = new TiffStreamForBytes(inputBytes);
            using (Tiff input = Tiff.ClientOpen("bytes", "r", null, tsInput))
            {
                // Returns null when LibTiff cannot parse the input or when the first directory is
                // tiled, since the strip calls below do not handle tiles.
                if (input == null)
                    return null;
                if (input.IsTiled())
                    return null;
                using (MemoryStream output = new MemoryStream())
                {
                    // The base TiffStream handler reads and writes the MemoryStream passed as
                    // client data.
                    using (Tiff tiff = Tiff.ClientOpen("InMemory", "w", output, new TiffStream()))
                    {
                        int count = input.NumberOfDirectories();
                        // i is a short because SetDirectory takes one.
                        for (short i = 0; i < count; ++i)
                        {
                            // Read in the possibly multiple strips of a directory
                            input.SetDirectory(i);
                            // Tags come from the parameters, not from the input directory, so
                            // every page is written with the same size, resolution and depth.
                            setTags(tiff, width, height, hres, vres, bpp, comp);
                            copyStrips(input, tiff);
                            tiff.WriteDirectory();
                        }
                    }
                    return output.ToArray();
                }
            }
        }

        private static void setTags(Tiff output, int width, int height, double hres, double vres, int bpp, Compression comp)
        {
            output.SetField(TiffTag.IMAGEWIDTH, width);
            output.SetField(TiffTag.IMAGELENGTH, height);
            // Bilevel G4 output is tagged with 0 as white, and all other output with 0 as black.
            output.SetField(TiffTag.PHOTOMETRIC, bpp == 1 && comp == Compression.CCITT_T6 ? Photometric.MINISWHITE : Photometric.MINISBLACK);
            // Rows per strip equal to the height makes the whole image one strip.
            output.SetField(TiffTag.ROWSPERSTRIP, height);
            output.SetField(TiffTag.XRESOLUTION, hres);
            output.SetField(TiffTag.YRESOLUTION, vres);
            output.SetField(TiffTag.SUBFILETYPE, 0);
            output.SetField(TiffTag.ORIENTATION, Orientation.TOPLEFT);
            output.SetField(TiffTag.SAMPLESPERPIXEL, 1);
            output.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
            output.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

            output.SetField(TiffTag.BITSPERSAMPLE, bpp);
            output.SetField(TiffTag.COMPRESSION, comp);
            // the G4 option belongs to the G4 codec, known only once the compression is set
            if (comp == Compression.CCITT_T6)
                output.SetField(TiffTag.T6OPTIONS, 0);
        }

        private static void copyStrips(Tiff input, Tiff output)
        {
            bool isEncoded = false;
            FieldValue[] compression = input.GetField(TiffTag.COMPRESSION);
            if (compression != null)
            {
                // isEncoded means the input directory is compressed; with no COMPRESSION tag the
                // strips are copied raw.
                isEncoded = !(compression[0].ToInt() == (int)Compression.NONE);
            }

            // Calculate the number of strips in the image
            int numberOfStrips = input.NumberOfStrips();
            int bytesRead = 0;
            // StripSize is the decoded size of a full strip, so the buffer can hold every strip
            // decoded. Strips are packed end to end: height 100 at 30 rows per strip gives 4
            // strips, the last holding 10 rows, and bytesRead ends at the real total.
            byte[] stripsData = new byte[numberOfStrips * input.StripSize()];

            for (int stripNum = 0; stripNum < numberOfStrips; stripNum++)
            {
                // Read the strip into the buffer
                int count = readStrip(input, stripNum, stripsData, bytesRead, isEncoded);

                // Adjust the buffer offset for subsequent reads
                bytesRead += count;
            }

            // Write the current directory as a single strip
            writeStrip(output, stripsData, bytesRead, isEncoded);
        }

        private static int readStrip(Tiff image, int stripNumber, byte[] buffer, int offset, bool encoded)
        {
            // ReadEncodedStrip returns decoded bytes and ReadRawStrip the stored bytes as they
            // are; both fill at most the space left after offset.
            if (encoded)
                return image.ReadEncodedStrip(stripNumber, buffer, offset, buffer.Length - offset);
            else
                return image.ReadRawStrip(stripNumber, buffer, offset, buffer.Length - offset);
        }

        private static void writeStrip(Tiff image, byte[] stripsData, int count, bool encoded)
        {
            // Encoded data is compressed by the output's codec as it is written, while raw data is
            // stored byte for byte.
            if (encoded)
                image.WriteEncodedStrip(0, stripsData, count);
            else
                image.WriteRawStrip(0, stripsData, count);
        }
    }

    /// <summary>
    /// A read-only TiffStream over a byte array that keeps its own position; each read returns
    /// either the whole request or nothing.
    /// </summary>
    internal class TiffStreamForBytes : TiffStream
    {
        private byte[] m_bytes;
        private int m_position;

        public TiffStreamForBytes(byte[] bytes)
        {
            m_bytes = bytes;
            m_position = 0;
        }

        /// <summary>
        /// Returns -1 rather than a short count when the request runs past the end, e.g. 10 bytes
        /// at position 95 of 100.
        /// </summary>
        public override int Read(object clientData, byte[] buffer, int offset, int count)
        {
            if (m_position + count > m_bytes.Length)
            {
                return -1;
            }

            Buffer.BlockCopy(m_bytes, m_position, buffer, offset, count);
            m_position += count;
            return count;
        }

        public override void Write(object clientData, byte[] buffer, int offset, int count)
        {
            throw new InvalidOperationException("This stream is read-only");
        }

        /// <summary>
        /// Moves the position and returns it, or -1 when the target lies past the end, or before
        /// the start when seeking from End.
        /// </summary>
        public override long Seek(object clientData, long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    if (offset > m_bytes.Length)
                    {
                        return -1;
                    }
                    m_position = (int)offset;
                    return m_position;
                case SeekOrigin.Current:
                    if (offset + m_position > m_bytes.Length)
                    {
                        return -1;
                    }
                    m_position += (int)offset;
                    return m_position;
                case SeekOrigin.End:
                    if (m_bytes.Length + offset < 0)
                    {
                        return -1;
                    }
                    m_position = (int)(m_bytes.Length + offset);
                    return m_position;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// There is nothing to release, since the array belongs to the caller.
        /// </summary>
        public override void Close(object clientData)
        {

        }

        public override long Size(object clientData)
        {
            return m_bytes.Length;
        }
    }
}
