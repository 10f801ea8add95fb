/*
 * Stamps lines of text into an image and converts images to 1 or 8 bits per pixel. drawText
 * renders the text in black on a white 24bpp scratch bitmap sized from a font measurement, then
 * copies its dark pixels in place into the source's own 1, 4 or 8bpp buffer. DSPBitonal turns an
 * 8bpp image into 1bpp: BackgroundRemove runs a windowed local threshold over a buffer with no row
 * padding, and the results are packed eight to a byte. CopyToBpp instead lets GDI convert. It
 * blits a GDI copy of the bitmap into a DIB section that has a gray or black-and-white color
 * table, then reads that back as a new Bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BitonalConverter
{
    public static class Converter
    {
       
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll", EntryPoint = "GetDC")]
        public static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
        public static extern int DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        public static extern int BitBlt(IntPtr hdcDst, int xDst, int yDst, int w, int h, IntPtr hdcSrc, int xSrc, int ySrc, int rop);

        [DllImport("gdi32.dll", EntryPoint = "CreateDIBSection")]
        private static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO bmi, uint Usage, out IntPtr bits, IntPtr hSection, uint dwOffset);

        static int SRCCOPY = 0xCC0020;

        static uint BI_RGB = 0;
        static uint DIB_RGB_COLORS = 0;

        /// <summary>
        /// Laid out as a BITMAPINFOHEADER followed by a 256-entry color table; CopyToBpp assigns
        /// cols a 256-element array and fills only 2 or 256 entries of it.
        /// </summary>
        public struct BITMAPINFO
        {
            public uint biSize;
            public int biWidth, biHeight;
            public short biPlanes, biBitCount;
            public uint biCompression, biSizeImage;
            public int biXPelsPerMeter, biYPelsPerMeter;
            public uint biClrUsed, biClrImportant;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public uint[] cols;
        }
        /// <summary>
        /// Stamps the lines into source in place. With endOrnt 1 they are vertical columns stacked
        /// leftward from the origin, and with endOrnt 0 they are horizontal lines stacked downward.
        /// The origin is in pixels and endSize is in points. Only 1, 4 and 8bpp indexed sources
        /// change, since other formats have no case in the switch below and are written back as
        /// they were read.
        /// </summary>
        public static void drawText(Bitmap source, string[] endorsements, int endOrgnX, int endOrgnY, int endOrnt, int endSize)
        {
            PixelFormat pf = source.PixelFormat;
            Font fnt = new Font("Lucida Console", endSize, GraphicsUnit.Point);
            StringFormat sf = new StringFormat();

            if (endOrnt == 1) // vertical
            { 
                sf.FormatFlags = StringFormatFlags.DirectionVertical;
            }
            // The box is sized from the line with the most characters, measured at the source's
            // resolution so that the result is in source pixels.
            SizeF minSize = getFontWindow(longestString(endorsements), fnt, sf, source.HorizontalResolution, source.VerticalResolution);
            int top, left, bottom, right;

            if (endOrnt == 0) // horizontal
            {
                top = endOrgnY;
                left = endOrgnX;
                // E.g. 3 lines measured 300 wide and 40 high at origin (100, 50) give right 400
                // and bottom 50 + 120 = 170.
                bottom = (int)(endOrgnY + minSize.Height * endorsements.Length);
                right = (int)(endOrgnX + minSize.Width);
            }
            else // vertical
            {
                top = endOrgnY;
                // Each extra vertical line adds one measured width to the left, e.g. 3 lines of
                // width 40 at x 500 give left 500 - 80 = 420 and right 540.
                left = (int)(endOrgnX - minSize.Width * (endorsements.Length - 1));
                bottom = (int)(endOrgnY + minSize.Height);
                right = (int)(endOrgnX + minSize.Width);
            }

            // Clamping keeps the merge loops inside the source buffer. An origin at or past the
            // right or bottom edge leaves a width or height of zero or less, and the Bitmap
            // constructor below then throws.
            if (left < 0)
            {
                left = 0;
            }
            if (top < 0)
            {
                top = 0;
            }

            if (right > source.Width)
            {
                right = source.Width;
            }
            if (bottom > source.Height)
            {
                bottom = source.Height;
            }

            int endorseWidth = right - left;
            int endorseHeight = bottom - top;
            int sourceWidth = source.Width;
            int sourceHeight = source.Height;

            // Same resolution as the source, so the point-sized font renders at the pixel size
            // that getFontWindow measured.
            Bitmap txtBmap = new Bitmap(endorseWidth, endorseHeight, PixelFormat.Format24bppRgb);
            txtBmap.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            float lineSpaceAdjust = source.VerticalResolution == 200 ? 3 : 1.5f; // magic number - fonts can look bad without it.
            using (Graphics graph = Graphics.FromImage(txtBmap))
            {
                // White goes down first because the merge copies only pixels darker than 128; the
                // oversized fill is clipped to the canvas.
                graph.FillRectangle(Brushes.White, 0, 0, sourceWidth, sourceHeight);

                // The line pitch is endSize * lineSpaceAdjust pixels: endSize 10 at a vertical
                // resolution of 200 places three lines at 0, 30 and 60, and any other resolution
                // gives 0, 15 and 30.
                int offset = 0;
                foreach (string line in endorsements)
                {
                    if (endOrnt == 1) // vertical
                    {
                        // In canvas coordinates the first column starts endSize pixels left of the
                        // origin, and each later column one pitch further left.
                        graph.DrawString(line, fnt, Brushes.Black, endOrgnX - left - offset * endSize * lineSpaceAdjust - endSize, 0, sf);
                    }
                    else // horizontal
                    {
                        graph.DrawString(line, fnt, Brushes.Black, 0, offset * endSize * lineSpaceAdjust, sf);
                    }
                    offset++;
                }
            }
            BitmapData bData = txtBmap.LockBits(new Rectangle(0, 0, txtBmap.Width, txtBmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] txtData = new byte[bData.Stride * bData.Height];
            Marshal.Copy(bData.Scan0, txtData, 0, bData.Stride * bData.Height);
            txtBmap.UnlockBits(bData);

            // The source is edited as a managed copy of its indexed bytes. Canvas pixel (i, j)
            // maps to source pixel (i + left, j + top), and only the first, blue, byte of each
            // 3-byte canvas pixel is read.
            BitmapData sourceBmapData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadWrite, pf);
            int size = sourceBmapData.Stride * sourceBmapData.Height;
            byte[] data = new byte[size];
            Marshal.Copy(sourceBmapData.Scan0, data, 0, size);
            int txtStride = bData.Stride;
            int imgStride = sourceBmapData.Stride;
            switch(pf)
            {
                case PixelFormat.Format1bppIndexed:
                    for (int j = 0; j < endorseHeight; j++)
                    {
                        for (int i = 0; i < endorseWidth; i++)
                        {
                            int index = j * txtStride + i * 3;
                            int grayscale = txtData[index]; // index 0,1,2 will be blue, green, red
                            if (grayscale < 128)
                            {
                                // The leftmost pixel is bit 7, so x 13 is bit 7 - 5 = 2 of byte 1,
                                // and clearing it selects palette entry 0. Canvas values of 128 or
                                // more leave the source as it was, so the text is overlaid rather
                                // than pasted as a box.
                                int imgIndex = (j + top) * imgStride + (i + left) / 8;
                                data[imgIndex] = (byte)ZeroBit(data[imgIndex], 7 - ((i + left) % 8));
                            }
                        }
                    }
                    break;
                case PixelFormat.Format8bppIndexed:
                    for (int j = 0; j < endorseHeight; j++)
                    {
                        for (int i = 0; i < endorseWidth; i++)
                        {
                            int index = j * txtStride + i * 3;

                            if (txtData[index] < 128)
                            {
                                // The blue value, 0 to 127, is stored as the palette index itself.
                                data[(j + top) * imgStride + i + left] = txtData[index];
                            }
                        }
                    }
                    break;
                case PixelFormat.Format4bppIndexed:
                    for (int j = 0; j < endorseHeight; j++)
                    {
                        for (int i = 0; i < endorseWidth; i++)
                        {
                            int index = j * txtStride + i * 3;
                            int color = txtData[index];
                            if (color < 128)
                            {
                                // The darkness is scaled to a 4-bit index, e.g. 100 / 16 = 6. The
                                // even column takes the high nibble, and the mask keeps the
                                // neighbouring pixel's nibble.
                                int half = color / 16;
                                int imgIndex = (j + top) * imgStride + (i + left) / 2;
                                if((i + left) % 2 == 0)
                                {
                                    data[imgIndex] = (byte)((data[imgIndex] & 0x0F) | (half << 4));
                                }
                                else
                                {
                                    data[imgIndex] = (byte)((data[imgIndex] & 0xF0) | half);
                                }                                
                            }
                        }
                    }
                    break;
            }

            // The edits live in the managed array and reach the bitmap only through this copy,
            // made before UnlockBits.
            Marshal.Copy(data, 0, sourceBmapData.Scan0, size);
            source.UnlockBits(sourceBmapData);
            txtBmap.Dispose();
            fnt.Dispose();
            sf.Dispose();
        }

        /// <summary>
        /// Makes a 1bpp copy at the same resolution. It reads the image as 8bpp bytes, takes them
        /// as gray levels and thresholds them locally with BackgroundRemove.
        /// </summary>
        public static Bitmap DSPBitonal(Bitmap source)
        {
            // Cropping to a multiple of 8, e.g. 1001 to 1000, does two things. It lets the packer
            // take whole groups of 8, and it makes the 8bpp stride equal the width, so rgbValues
            // has no row padding, as BackgroundRemove's width-based indexing needs.
            if (source.Width % 8 != 0)
            {
                int newWidth = source.Width / 8;
                newWidth *= 8;
                source = source.Clone(new Rectangle(0, 0, newWidth, source.Height), PixelFormat.Format8bppIndexed);
            }
            BitmapData bmpData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            int bytes = bmpData.Stride * bmpData.Height;

            byte[] rgbValues = new byte[bytes];
            // BackgroundRemove function is written to support 8bpp depth only
            Marshal.Copy(bmpData.Scan0, rgbValues, 0, bytes);
            source.UnlockBits(bmpData);

            Bitmap b = new Bitmap(source.Width, source.Height, PixelFormat.Format1bppIndexed);
            b.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            BitmapData bmData = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
            int bmpSize = bmData.Stride * bmData.Height;
            byte[] pix = new byte[bmpSize];
            byte[] outputBytes = new byte[bytes];
            unsafe
            {
                fixed (byte* outputPtr = &outputBytes[0])
                {
                    fixed (byte* inputPtr = &rgbValues[0])
                    {
                        BackgroundRemove(outputPtr, inputPtr, source.Width, source.Height);
                    }
                }
            }
            int index = 0;
            // This is the row padding of the 1bpp buffer: width 1000 packs into 125 bytes and the
            // stride is 128, so 3 bytes are skipped per row.
            int gap = bmData.Stride - bmData.Width / 8;
            for (int y = 0; y < source.Height; ++y)
            {
                for (int x = 0; x < source.Width; x += 8)
                {
                    int pos = y * source.Width + x;
                    // Values are only 0 or 255, so masking pixel k of the group with 0x80 >> k
                    // keeps bit 7 - k: white sets it and black leaves it clear.
                    pix[index] = 
                         (byte)((outputBytes[pos + 0] & 0x80) | (outputBytes[pos + 1] & 0x40) |
                                (outputBytes[pos + 2] & 0x20) | (outputBytes[pos + 3] & 0x10) |
                                (outputBytes[pos + 4] & 0x08) | (outputBytes[pos + 5] & 0x04) |
                                (outputBytes[pos + 6] & 0x02) | (outputBytes[pos + 7] & 0x01));
                    index++;
                }
                index += gap;
            }
            System.Runtime.InteropServices.Marshal.Copy(pix, 0, bmData.Scan0, bmData.Stride * bmData.Height);
            b.UnlockBits(bmData);
            
            return b;
        }


        /// <summary>
        /// Thresholds a gray buffer of width by height with no row padding into outputPtr, which
        /// needs width * height bytes. Windows of 11 by 11 are centered every 6 pixels and overlap
        /// by 5. A window holding a pixel of at most darkLimit gets a threshold from its mean, and
        /// its pixels at or below that threshold turn black. Output starts white and is only ever
        /// blackened, so any covering window can darken a pixel.
        /// </summary>
        public static unsafe void BackgroundRemove(byte* outputPtr, byte* inputPtr, int width, int height)
        {
            int n = 5; /* blackRadius */
            int R1 = height - n;/* row boundary */
            int C2 = width - n;/* column boundary */
            int count1 = n + 1;
            int size = (count1 << 1) - 1;
            int len1 = width * count1;
            int gap = width - size;

            byte pixel;
            byte* p1, pout1, p2, pout2;
            int sum;

            int t1 = 17331;
            int t3 = 60;
            int t4 = 180;
            int lowCut = 20;
            int highCut = 40;
            int minSum = 30;
            int darkLimit = 160; // a window is only processed if it holds a pixel this dark
            byte white = 255;
            byte black = 0;

            for (int j = width * height, i = 0; i < j; i++)
            {
                outputPtr[i] = white;
            }

            // Centers stay 5 from each edge, so windows never leave the image, and a side of 10 or
            // less gives no windows at all. With width 1000 the last center is 989, so columns 995
            // to 999 stay white.
            for (int Y = n; Y < R1; Y += count1)
            {
                p2 = inputPtr;
                pout2 = outputPtr;
                for (int X = n; X < C2; X += count1)
                {
                    bool bl = false;
                    sum = 0;
                    p1 = p2;
                    for (int y = 0; y < size; y++)
                    {
                        for (int x = 0; x < size; x++)
                        {
                            pixel = *p1++;
                            sum += pixel;
                            if (pixel <= darkLimit)
                                bl = true;
                        }
                        p1 += gap;

                    }
                    if (bl)
                    {
                        // 2^21 / 121 is about 17331.8. The largest sum, 121 * 255 = 30855, times
                        // 17331 is 534,748,005, which still fits in an int. A window of all 100s
                        // gives 12100 * 17331 >> 21 = 99.
                        sum = (t1 * sum); // t1 / 2^21 approximates 1 / (size * size)
                        sum >>= 21;
                        // E.g. mean 99 gives threshold 79, 70 gives 50 which is raised to 60, 200
                        // gives 160, and 45 gives 25, which stays as it is.
                        if (sum > t4)
                            sum -= highCut;
                        else
                            sum -= lowCut;
                        if (sum <= t3 && sum >= minSum)
                            sum = t3;

                        p1 = p2;
                        pout1 = pout2;
                        for (int y = 0; y < size; y++)
                        {
                            for (int x = 0; x < size; x++)
                            {
                                // The tests read the input, so overlapping windows never see each
                                // other's results.
                                if (p1[x] <= sum)
                                    pout1[x] = black;
                            }
                            pout1 += width;
                            p1 += width;
                        }
                    }
                p2 += count1;
                pout2 += count1;
                }
            // Advance one band of 6 rows; p2 and pout2 restart from here on the next pass.
            inputPtr += len1;
            outputPtr += len1;
            }
        }

        /// <summary>
        /// E.g. 0xFF with position 2 gives 0xFB.
        /// </summary>
        private static int ZeroBit(int value, int position)
        {
            return value & ~(1 << position);
        }

        /// <summary>
        /// Ties keep the first line found; an empty array throws at lines[0].
        /// </summary>
        private static string longestString(string[] lines)
        {
            String longest = lines[0];
            foreach (string s in lines)
            {
                if (s.Length > longest.Length)
                {
                    longest = s;
                }
            }
            return longest;
        }
        /// <summary>
        /// Measures on a 1 by 1 bitmap at the given resolution, so the size is in those pixels.
        /// Text wider than 3000 pixels wraps, and the height grows instead.
        /// </summary>
        private static SizeF getFontWindow(string line, Font f, StringFormat sf, float hres, float vres)
        {
            SizeF ret;
            Bitmap b = new Bitmap(1, 1, PixelFormat.Format24bppRgb);
            b.SetResolution(hres, vres);
            using (Graphics graph = Graphics.FromImage(b))
            {
                ret = graph.MeasureString(line, f, 3000, sf);
            }
            b.Dispose();
            return ret;
        }

        /// <summary>
        /// Returns a new 1 or 8bpp Bitmap produced by GDI and leaves b unchanged; any other bpp
        /// throws ArgumentException. On the normal path all GDI handles and DCs are released before
        /// return.
        /// </summary>
        public static Bitmap CopyToBpp(Bitmap b, int bpp)
        {
            if (bpp != 1 && bpp != 8)
                throw new System.ArgumentException("1 or 8", "bpp");

            // Plan: use the format conversion built into Windows GDI.
            // (1) Convert our Bitmap into a GDI hbitmap (ie. copy managed->unmanaged)
            // (2) Create a GDI DIB section with the target bit depth
            // (3) Use GDI "BitBlt" function to copy from hbitmap into the DIB section
            // (4) Convert the DIB section back into a Bitmap (ie. copy unmanaged->managed)

            int w = b.Width, h = b.Height;
            IntPtr hbm = b.GetHbitmap(); // this is step (1)
            //
            // Step (2): create the target bitmap.
            // "BITMAPINFO" is an interop-struct defined above.
            // In GDI terms, it's a BITMAPINFOHEADER followed by an array of RGBQUADs
            BITMAPINFO bmi = new BITMAPINFO();
            bmi.biSize = 40;  // the size of the BITMAPINFOHEADER struct
            bmi.biWidth = w;
            bmi.biHeight = h;
            bmi.biPlanes = 1; // always 1
            bmi.biBitCount = (short)bpp; // ie. 1bpp or 8bpp
            bmi.biCompression = BI_RGB; // ie. the pixels are stored in uncompressed RGB
            // The width is rounded up to a multiple of 8, e.g. 1001 to 1008, so with h 100 this is
            // 1008 * 100 / 8 = 12600.
            bmi.biSizeImage = (uint)(((w + 7) & 0xFFFFFFF8) * h / 8);
            bmi.biXPelsPerMeter = 1000000; // not really important
            bmi.biYPelsPerMeter = 1000000; // not really important
            uint numColours = (uint)(1 << bpp);
            bmi.biClrUsed = numColours;
            bmi.biClrImportant = numColours;
            bmi.cols = new uint[256]; // The structure always has fixed size 256, even if we end up using fewer colours
            if (bpp == 1)
            {
                // Entry 0 is black and entry 1 is white for 1bpp; for 8bpp, entry i is gray level
                // i.
                bmi.cols[0] = MAKERGB(0, 0, 0);
                bmi.cols[1] = MAKERGB(255, 255, 255);
            }
            else if (bpp == 8)
            {
                for (int i = 0; i < numColours; ++i)
                    bmi.cols[i] = MAKERGB(i, i, i);
            }
            else
            {
                for (int i = 0; i < 16; ++i)
                    bmi.cols[i] = MAKERGB(i * 17, i * 17, i * 17);
            }
            IntPtr ppvBits;
            IntPtr hbm1 = CreateDIBSection(IntPtr.Zero, ref bmi, DIB_RGB_COLORS, out ppvBits, IntPtr.Zero, 0);


            // Step (3): use GDI's BitBlt function to copy from original hbitmap into the target bitmap
            // nb. The GDI equivalent of "Graphics" is called a "DC".
            IntPtr sdc = GetDC(IntPtr.Zero);       // First we obtain the DC for the screen
            // Next, create a DC for the original hbitmap
            IntPtr hdc = CreateCompatibleDC(sdc);
            SelectObject(hdc, hbm);
            // and create a DC for the target hbitmap
            IntPtr hdc1 = CreateCompatibleDC(sdc);
            SelectObject(hdc1, hbm1);

            // Now we can do the BitBlt:
            BitBlt(hdc1, 0, 0, w, h, hdc, 0, 0, SRCCOPY);

            // Step (4): convert the target hbitmap back into a Bitmap:
            Bitmap b1 = System.Drawing.Image.FromHbitmap(hbm1);

            // Finally some cleanup.
            DeleteDC(hdc);
            // The DCs are deleted first because a bitmap still selected into a DC cannot be
            // deleted by DeleteObject.
            DeleteDC(hdc1);
            ReleaseDC(IntPtr.Zero, sdc);
            DeleteObject(hbm);
            DeleteObject(hbm1);
            return b1;
        }

        /// <summary>
        /// b goes in the low byte, r in the next and g above it. Every call here passes equal
        /// values, so each entry is a gray whatever the order.
        /// </summary>
        private static uint MAKERGB(int r, int g, int b)
        {
            return ((uint)((((b) & 0xFF) | (((r) & 0xFF) << 8)) | (((g) & 0xFF) << 16)));
        }
    }
} 
