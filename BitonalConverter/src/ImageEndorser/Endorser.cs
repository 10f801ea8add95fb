/*
 * Decodes a base64 image, optionally stamps endorsement text into it, converts its bit depth when
 * asked, and encodes it as TIFF, JPEG or BMP into a caller-supplied buffer. Both public methods
 * funnel into endorse, which does all the work and returns an empty array on any failure, and then
 * copy its result out. Drawing happens before depth conversion, so the text is merged at the
 * decoded image's own depth. TIFF output can be rewritten through TiffUtil so that each page is
 * one strip.
 */
using System.IO;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using LibTiffUtilities;
using BitMiracle.LibTiff.Classic;

namespace ImageEndorser
{
    /// <summary>
    /// Endorser's implementations write at most outputSize bytes to outputImage and return the
    /// count, or 0 when there is no output or it does not fit.
    /// </summary>
    public interface ImageUtility
    {
        unsafe int convertImageDraw(string base64image, string[] endorsements, byte* outputImage, int outputSize, int outputType, int quality, int endOrgnX, int endOrgnY, int endOrnt, int endSize, int outDepth, int forceSingleStrip);
        unsafe int convertImage(string base64image, byte* outputImage, int outputSize, int outputType, int quality, int outDepth, int forceSingleStrip);
    }

    public class Endorser : ImageUtility
    {
        public unsafe int convertImageDraw(string base64image, string[] endorsements, byte* outputImage, int outputSize, int outputType, int quality, int endOrgnX, int endOrgnY, int endOrnt, int endSize, int outDepth, int forceSingleStrip)
        {
            // A return of 0 covers both a failure inside endorse, which gives an empty result, and
            // a result larger than outputSize; nothing is written in either case.
            byte[] output = endorse(base64image, endorsements, outputType, quality, endOrgnX, endOrgnY, endOrnt, endSize, outDepth, true, forceSingleStrip != 0);
            if (output.Length > outputSize)
                return 0;
            for (int i = 0; i < output.Length; i++)
            {
                outputImage[i] = output[i];
            }
            return output.Length;
        }

        public unsafe int convertImage(string base64image, byte* outputImage, int outputSize, int outputType, int quality, int outDepth, int forceSingleStrip)
        {
            byte[] output = endorse(base64image, null, outputType, quality, 0, 0, 0, 0, outDepth, false, forceSingleStrip != 0);
            if (output.Length > outputSize)
                return 0;
            for (int i = 0; i < output.Length; i++)
            {
                outputImage[i] = output[i];
            }
            return output.Length;
        }

        private static byte[] endorse(string base64image, string[] endorsements, int outputType, int quality, int endOrgnX, int endOrgnY, int endOrnt, int endSize, int outDepth, bool endorse, bool forceSingleStrip)
        {
            try
            {
                MemoryStream tiffStream = new MemoryStream(Convert.FromBase64String(base64image));
                Bitmap img = new Bitmap(tiffStream);
                if (endorse)
                {
                    // The origin is scaled by the image resolution into pixels and rounded, e.g.
                    // 50 at 200 gives 50 * 200 * 0.0394 + 0.5 = 394.5, truncated to 394.
                    int adjX = (int)(endOrgnX * img.HorizontalResolution * 0.0394 + .5);
                    int adjY = (int)(endOrgnY * img.VerticalResolution * 0.0394 + .5);
                    BitonalConverter.Converter.drawText(img, endorsements, adjX, adjY, endOrnt, endSize);
                }
                // Converts when going to 1bpp from another depth, from 1bpp to 8bpp, or from any
                // 4bpp source. A 4bpp source with an outDepth other than 1 or 8 makes CopyToBpp
                // throw, so the result is empty. 8bpp to 1bpp uses DSPBitonal, and every other
                // case uses CopyToBpp.
                if( ( img.PixelFormat != PixelFormat.Format1bppIndexed && outDepth == 1 ) ||
                    ( img.PixelFormat == PixelFormat.Format1bppIndexed && outDepth == 8 ) ||
                    img.PixelFormat == PixelFormat.Format4bppIndexed )
                {
                    Bitmap conv;
                    if (outDepth == 1 && img.PixelFormat == PixelFormat.Format8bppIndexed)
                        conv = BitonalConverter.Converter.DSPBitonal(img);
                    else
                        conv = BitonalConverter.Converter.CopyToBpp(img, outDepth);
                    // The converted bitmap gets the original resolution and property items before
                    // the original is disposed.
                    conv.SetResolution(img.HorizontalResolution, img.VerticalResolution);
                    foreach(PropertyItem item in img.PropertyItems)
                        conv.SetPropertyItem(item);
                    img.Dispose();
                    img = conv;
                }

                ImageCodecInfo ici = GetEncoderInfo("image/tiff");
                EncoderParameters eps = new EncoderParameters(1);
                EncoderParameter ep = null;
                Compression comp = Compression.NONE;
                bool needsSingleStripCorrection = false;

                // Types 0, 1 and 2 pick TIFF with no compression, CCITT Group 4 or LZW, and set
                // comp to the matching LibTiff value for the single-strip rewrite. Types 10 and 11
                // switch the encoder to JPEG or BMP, with quality as a parameter. Any other value
                // returns an empty array.
                switch (outputType)
                {
                    case 0://tiff uncompressed
                        ep = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionNone);
                        comp = Compression.NONE;
                        needsSingleStripCorrection = true;
                        break;
                    case 1://tiff g4
                        ep = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionCCITT4);
                        comp = Compression.CCITT_T6;
                        needsSingleStripCorrection = true;
                        break;
                    case 2://tiff lzw
                        ep = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionLZW);
                        comp = Compression.LZW;
                        needsSingleStripCorrection = true;
                        break;
                    case 10://jpg
                        ici = GetEncoderInfo("image/jpeg");
                        ep = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                        break;
                    case 11://bmp
                        ici = GetEncoderInfo("image/bmp");
                        ep = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                        break;
                    default: // unsupported output type
                        img.Dispose();
                        tiffStream.Dispose();
                        return new byte[0];
                }

                MemoryStream o = new MemoryStream();
                eps.Param[0] = ep;
                img.Save(o, ici, eps);

                byte[] outBytes = o.ToArray();

                // Only TIFF outputs are rewritten, and outDepth is passed as the bit depth for the
                // new tags.
                if ( needsSingleStripCorrection && forceSingleStrip)
                {
                    outBytes = TiffUtil.ConvertToSingleStrip(outBytes, img.Width, img.Height, img.HorizontalResolution, img.VerticalResolution, outDepth, comp);
                }

                // img is disposed before tiffStream because a GDI+ Bitmap built from a stream
                // needs that stream for as long as it lives.
                img.Dispose();
                o.Dispose();
                tiffStream.Dispose();
                return outBytes;
            }
            catch
            {
                // Any exception, such as a bad base64 string or an unreadable image, yields an
                // empty array.
                return new byte[0];
            }
        }

        /// <summary>
        /// Searches the installed encoders one by one for the MIME type and returns null when none
        /// matches.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }
    }
}
