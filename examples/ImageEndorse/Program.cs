// Example of the image library (BitonalConverter), which no program of the suite calls.
//
//   ImageEndorse <image> <output> <outputType> <outDepth> <singleStrip 0|1> [endorsement line ...]
//       outputType 0/1/2 = TIFF none/G4/LZW, 10 = JPEG, 11 = BMP; outDepth 1 or 8; with endorsement lines
//       they are drawn on the image (Endorser.convertImageDraw), without them it is only converted (convertImage)
//   ImageEndorse --strip <tiff> <output> <outDepth>                  (TiffUtil.ConvertToSingleStrip, under the TIFF's own compression)
//   ImageEndorse --copytobpp <image> <output> <bpp>                  (Converter.CopyToBpp, Windows GDI)
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using BitonalConverter;
using ImageEndorser;
using LibTiffUtilities;

namespace ImageEndorse
{
    static class Program
    {
        static unsafe int Main(string[] args)
        {
            if (args[0] == "--strip")
            {
                byte[] tiff = File.ReadAllBytes(args[1]);
                Compression compression;
                using (Tiff source = Tiff.Open(args[1], "r"))
                    compression = (Compression)source.GetField(TiffTag.COMPRESSION)[0].ToInt();
                using (Bitmap image = new Bitmap(new MemoryStream(tiff)))
                {
                    byte[] strip = TiffUtil.ConvertToSingleStrip(tiff, image.Width, image.Height, image.HorizontalResolution, image.VerticalResolution,
                        int.Parse(args[3]), compression);
                    return Write(args[2], strip);
                }
            }
            if (args[0] == "--copytobpp")
            {
                using (Bitmap image = new Bitmap(args[1]))
                {
                    Converter.CopyToBpp(image, int.Parse(args[3])).Save(args[2], ImageFormat.Bmp);
                    return 0;
                }
            }

            byte[] input = File.ReadAllBytes(args[0]);
            int capacity;
            using (Bitmap image = new Bitmap(new MemoryStream(input)))
            {
                capacity = image.Width * image.Height * 4 + 65536;
            }
            byte[] output = new byte[capacity];
            string[] endorsements = args.Skip(5).ToArray();
            int length;
            fixed (byte* buffer = output)
            {
                ImageUtility endorser = new Endorser();
                length = endorsements.Length > 0
                    ? endorser.convertImageDraw(Convert.ToBase64String(input), endorsements, buffer, output.Length, int.Parse(args[2]), 90, 5, 5, 0, 10, int.Parse(args[3]), int.Parse(args[4]))
                    : endorser.convertImage(Convert.ToBase64String(input), buffer, output.Length, int.Parse(args[2]), 90, int.Parse(args[3]), int.Parse(args[4]));
            }
            return Write(args[1], output.Take(length).ToArray());
        }

        static int Write(string path, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                Console.Error.WriteLine("no image was produced");
                return 1;
            }
            File.WriteAllBytes(path, data);
            Console.WriteLine(path + ": " + data.Length + " bytes");
            return 0;
        }
    }
}
