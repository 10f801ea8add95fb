/*
 * Builds small synthetic images with dark vertical bars in a horizontal band and checks the image
 * code against them, comparing decoded pixels rather than bytes. Tiff encodes the pattern with
 * LibTiff at 16 rows per strip, and Dark decodes any TIFF back to a dark or light flag per pixel,
 * also reporting its strip count. Grey8 supplies the same pattern as a GDI+ indexed bitmap for
 * text drawing and bitonal conversion. The endorser test passes a Base64 TIFF and a pinned caller
 * buffer through each output type.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using BitonalConverter;
using ImageEndorser;
using LibTiffUtilities;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The image library (BitonalConverter) on images the tests make: grey bars on a light background.
    /// </summary>
    public class ImageTests
    {
        /// <summary>
        /// Tiff, Dark and Grey8 all size their images from these two constants, so Dark's raster is
        /// W*H ints, and H = 100 at 16 rows per strip gives the seven strips the rewrite test
        /// expects.
        /// </summary>
        const int W = 200, H = 100;

        /// <summary>
        /// A pixel is dark when its 10-pixel column group is a multiple of 3 and y lies strictly
        /// between 40 and 70; x = 62 is group 6 (dark) and x = 75 is group 7 (light), which are the
        /// points the bitonal test samples at y = 55.
        /// </summary>
        static bool Bar(int x, int y) { return (x / 10) % 3 == 0 && y > 40 && y < 70; }

        /// <summary>A TIFF of several strips: 8-bit grey, or 1-bit, under the given compression.</summary>
        static byte[] Tiff(int bits, Compression compression)
        {
            // ToArray at the end still works after the Tiff is disposed, because
            // MemoryStream.ToArray is usable on a closed stream.
            var stream = new MemoryStream();
            using (Tiff t = BitMiracle.LibTiff.Classic.Tiff.ClientOpen("in", "w", stream, new TiffStream()))
            {
                t.SetField(TiffTag.IMAGEWIDTH, W); t.SetField(TiffTag.IMAGELENGTH, H);
                t.SetField(TiffTag.BITSPERSAMPLE, bits); t.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                // At one bit MINISWHITE makes a set bit dark, matching the bits set for bars
                // below; at eight bits MINISBLACK makes 30 dark and 220 light.
                t.SetField(TiffTag.PHOTOMETRIC, bits == 1 ? Photometric.MINISWHITE : Photometric.MINISBLACK);
                t.SetField(TiffTag.COMPRESSION, compression);
                t.SetField(TiffTag.ROWSPERSTRIP, 16);
                t.SetField(TiffTag.XRESOLUTION, 200.0); t.SetField(TiffTag.YRESOLUTION, 200.0); t.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                for (int y = 0; y < H; y++)
                {
                    // A 1-bit row is W / 8 = 25 bytes, and pixel x is bit 0x80 >> (x % 8) of byte
                    // x / 8, most significant bit first.
                    byte[] row = new byte[bits == 1 ? W / 8 : W];
                    for (int x = 0; x < W; x++)
                        if (bits == 8) row[x] = (byte)(Bar(x, y) ? 30 : 220);
                        else if (Bar(x, y)) row[x / 8] |= (byte)(0x80 >> (x % 8));
                    t.WriteScanline(row, y);
                }
            }
            return stream.ToArray();
        }

        /// <summary>Every pixel's darkness, decoded by LibTiff.</summary>
        static bool[] Dark(byte[] tiff, out int strips)
        {
            // The 'c' in the mode turns off LibTiff's strip chopping, so the strip count read
            // below is the file's own.
            using (Tiff t = BitMiracle.LibTiff.Classic.Tiff.ClientOpen("out", "rc", new MemoryStream(tiff), new TiffStream()))
            {
                var raster = new int[W * H];
                // With TOPLEFT the raster is row-major from the top, so index y * W + x is pixel
                // (x, y); p & 0xFF is the red byte, and red below 128 counts as dark, which also
                // holds for the dark-blue bars of the colour test.
                Assert.True(t.ReadRGBAImageOriented(W, H, raster, Orientation.TOPLEFT));
                strips = t.GetField(TiffTag.STRIPOFFSETS)[0].ToIntArray().Length;
                return Array.ConvertAll(raster, p => (p & 0xFF) < 128);
            }
        }

        /// <summary>
        /// Indexed pixels are written through LockBits rather than SetPixel, and rows are addressed
        /// by data.Stride because a locked row can be wider than W bytes; the palette maps index i
        /// to grey i, so 30 and 220 keep their darkness.
        /// </summary>
        static Bitmap Grey8()
        {
            var b = new Bitmap(W, H, PixelFormat.Format8bppIndexed);
            ColorPalette palette = b.Palette;
            for (int i = 0; i < 256; i++) palette.Entries[i] = Color.FromArgb(i, i, i);
            b.Palette = palette;
            b.SetResolution(200, 200);
            BitmapData data = b.LockBits(new Rectangle(0, 0, W, H), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            var pixels = new byte[data.Stride * H];
            for (int y = 0; y < H; y++) for (int x = 0; x < W; x++) pixels[y * data.Stride + x] = (byte)(Bar(x, y) ? 30 : 220);
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            b.UnlockBits(data);
            return b;
        }

        /// <summary>
        /// Each encoding must start at 7 strips and come back from ConvertToSingleStrip as one
        /// strip with the identical dark map; eight bytes that are not a TIFF must yield null.
        /// </summary>
        [Fact]
        public void SingleStripRewriteKeepsThePixels()
        {
            int strips;
            foreach (var c in new[] { Tuple.Create(8, Compression.LZW), Tuple.Create(8, Compression.NONE), Tuple.Create(1, Compression.CCITT_T6) })
            {
                byte[] input = Tiff(c.Item1, c.Item2);
                bool[] expected = Dark(input, out strips);
                Assert.Equal(7, strips);
                byte[] output = TiffUtil.ConvertToSingleStrip(input, W, H, 200, 200, c.Item1, c.Item2);
                Assert.Equal(expected, Dark(output, out strips));
                Assert.Equal(1, strips);
            }
            Assert.Null(TiffUtil.ConvertToSingleStrip(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, W, H, 200, 200, 8, Compression.NONE));
        }

        /// <summary>
        /// The bars begin at y = 41, so any dark pixel in rows 0 to 34 must come from the drawn
        /// text; more than 20 of them counts as drawn, and the bitonal copy must keep a bar black
        /// and a gap and the background white.
        /// </summary>
        [Fact]
        public void DrawTextAndDspBitonalOnAGreyImage()
        {
            using (Bitmap grey = Grey8())
            {
                Converter.drawText(grey, new[] { "PAID 12/13/2026", "BANK 42" }, 0, 0, 0, 10);
                int inked = 0;
                for (int y = 0; y < 35; y++) for (int x = 0; x < W; x++) if (grey.GetPixel(x, y).R < 128) inked++;
                Assert.True(inked > 20, "endorsement drawn: " + inked);

                using (Bitmap bitonal = Converter.DSPBitonal(grey))
                {
                    Assert.Equal(PixelFormat.Format1bppIndexed, bitonal.PixelFormat);
                    Assert.Equal(Color.Black.ToArgb(), bitonal.GetPixel(62, 55).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), bitonal.GetPixel(75, 55).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), bitonal.GetPixel(150, 90).ToArgb());
                }
            }
        }

        [Fact]
        public unsafe void EndorserWritesEachOutputTypeAndRefusesWhatItCannot()
        {
            string input = Convert.ToBase64String(Tiff(8, Compression.NONE));
            // 200 * 100 * 4 = 80 000 bytes plus 65 536, more than four bytes per pixel of these
            // images needs.
            byte[] buffer = new byte[W * H * 4 + 65536];
            ImageUtility endorser = new Endorser();
            // The buffer stays pinned for every call, so each result is read back from buffer
            // itself, up to the length the call returns.
            fixed (byte* output = buffer)
            {
                foreach (int type in new[] { 0, 2, 10, 11 })
                {
                    int length = endorser.convertImageDraw(input, new[] { "PAID" }, output, buffer.Length, type, 90, 5, 5, 0, 10, 8, 0);
                    using (var image = new Bitmap(new MemoryStream(buffer, 0, length)))
                        Assert.Equal(new Size(W, H), image.Size);
                }
                // Type 5 is outside the four types looped above and must return 0, as must three
                // bytes that are no image.
                Assert.Equal(0, endorser.convertImage(input, output, buffer.Length, 5, 90, 8, 0));
                Assert.Equal(0, endorser.convertImage(Convert.ToBase64String(new byte[] { 1, 2, 3 }), output, buffer.Length, 10, 90, 8, 0));

                // an output larger than the caller's buffer is not written past its end
                buffer[100] = 0xA5;
                // A 100-byte limit is smaller than any encoded result, so the call returns 0 and
                // the sentinel just past the limit must be unchanged.
                Assert.Equal(0, endorser.convertImage(input, output, 100, 0, 90, 8, 0));
                Assert.Equal(0xA5, buffer[100]);

                // a colour image asked for at one bit comes out one bit (or, without Windows GDI, not at all), never mislabelled
                var colour = new MemoryStream();
                using (Bitmap rgb = new Bitmap(W, H, PixelFormat.Format24bppRgb))
                {
                    for (int y = 0; y < H; y++) for (int x = 0; x < W; x++) rgb.SetPixel(x, y, Bar(x, y) ? Color.DarkBlue : Color.White);
                    rgb.Save(colour, ImageFormat.Bmp);
                }
                // The colour bars are dark blue (red 0) on white, so when a result comes back its
                // dark map must equal that of the grey TIFF with the same bars.
                int bitonal = endorser.convertImage(Convert.ToBase64String(colour.ToArray()), output, buffer.Length, 0, 90, 1, 1);
                int strips;
                if (bitonal > 0)
                    Assert.Equal(Dark(Tiff(8, Compression.NONE), out strips), Dark(buffer.Take(bitonal).ToArray(), out strips));
            }
        }
    }
}
