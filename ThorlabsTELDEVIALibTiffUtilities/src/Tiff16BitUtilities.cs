using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Thorlabs.TELDEVIA.Core;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.ImageDataInterfaces;

namespace Thorlabs.TELDEVIA.LibTiffUtilities
{
    /// <summary>
    /// Utilities that provide support for 16-bit Tiff files.
    /// </summary>
    public static class Tiff16BitUtilities
    {
        // The 16-bit Tiff writer used by the program.
        // It can also write to 8-bit Tiff files.
        public static readonly IImageWriter TIFFWriter;
        public static IImageLoader TIFFLoader;

        // Lock object to prevent parallel save operations
        private static readonly object lockObject;

        /// <summary>
        /// static constructor for implicit instanciation
        /// </summary>
        static Tiff16BitUtilities()
        {
            // The lock object is created first so the guarded initialisation below has something
            // to lock on; the static constructor itself already runs once per type.
            lockObject = new object();

            lock (lockObject)
            {
                if (TIFFWriter == null)
                {
                    // Both instances are shared by every caller of this class for the life of the
                    // process.
                    TIFFWriter = TiffWriterFactory.CreateTiffFileWriter();
                    TIFFLoader = TiffLoaderFactory.CreateTiffLoader();
                }
            }
        }

        /// <summary>
        /// Save image to 16bit Tiff file or Bmp file.
        /// </summary>
        public static void SaveImageDataToDisk(IImageDataUShort1D colorImage, string saveFilenameWithPath, FileFormat fileFormat, IMessageReporter messageReporter)
        {
            // eBmp and eJpg both go through a 24bpp RGB bitmap, so only eTiff keeps more than 8
            // bits per channel.
            switch (fileFormat)
            {
                case FileFormat.eBmp:
                    using (Bitmap image = colorImage.ToBitmap_Format24bppRgb())
                    {
                        // Since the output is a bitmap we want to force the extension to be bmp
                        var fileName = Path.ChangeExtension(saveFilenameWithPath, ".bmp");

                        // This is how we normally save an image (except for tiff we also need to set the image format)
                        try
                        {
                            image.Save(fileName, ImageFormat.Bmp);
                        }
                        catch (Exception e)
                        {
                            throw new InvalidOperationException("Tiff16BitUtilities: Error saving bitmap. Please check the path for invalid characters or leading spaces or trailing spaces: " + e.Message);
                        }
                    }
                    break;

                case FileFormat.eTiff:
                    // Serialises all TIFF writes through the one shared writer instance.
                    lock (lockObject)
                    {
                        try
                        {
                            TIFFWriter.WriteSingleImage(GetImageWriteConfigurationFromImageData(colorImage, saveFilenameWithPath), messageReporter);
                        }
                        catch (Exception e)
                        {
                            Debugging.Break();
                            // Wraps any writer failure so callers see a single exception type with
                            // the full inner text as detail.
                            throw new GeneralException("WriteSingleImage error: " + e.Message, e.ToString());
                        }
                    }
                    break;
                case FileFormat.eJpg:
                    using (Bitmap image = colorImage.ToBitmap_Format24bppRgb())
                    {
                        // The file's extension, and only that, becomes ".jpg".
                        BitmapUtilities.SaveJpgBitmap(Path.ChangeExtension(saveFilenameWithPath, ".jpg"), image);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fileFormat), fileFormat, null);
            }
        }

        /// <summary>
        /// Builds the writer settings; bit depth 1 to 8 maps to 8 bits per channel, anything above
        /// to 16.
        /// </summary>
        private static ImageWriteConfiguration GetImageWriteConfigurationFromImageData(IImageDataUShort1D imageDataUShort1D, string saveFilenameWithPath)
        {
            var imageWriteConfiguration = new ImageWriteConfiguration
            {
                ImageWritePath = saveFilenameWithPath,
                Width = imageDataUShort1D.Width_pixels,
                Height = imageDataUShort1D.Height_pixels,
                BitsPerChannel = (short)(imageDataUShort1D.BitDepth <= 8 ? 8 : 16),
                Compression = IMAGE_COMPRESSION_ALG.IMAGE_COMPRESSION_NONE,
                ChannelCount = (short)(imageDataUShort1D.ImageDataFormat == ImageDataFormat.Grayscale ? 1 : 3)
            };

            if (imageDataUShort1D.ImageDataFormat == ImageDataFormat.Grayscale)
            {
                imageWriteConfiguration.RawSingleChannelData1D = imageDataUShort1D.ImageData_monoOrBGR;
            }
            else
            {
                // Colour data, 8-bit or 16-bit, is copied with each triplet reversed from BGR to RGB, leaving
                // the source array untouched.
                var rgbSaveImageData = new ushort[imageDataUShort1D.ImageData_monoOrBGR.Length];

                // Assumes the length is a multiple of 3; a trailing partial triplet would read
                // past the end of the source array.
                for (var i = 0; i < rgbSaveImageData.Length; i += 3)
                {
                    // Example: source triplet {10, 20, 30} as B,G,R becomes {30, 20, 10} as R,G,B.
                    rgbSaveImageData[i] = imageDataUShort1D.ImageData_monoOrBGR[i + 2]; // Red
                    rgbSaveImageData[i + 1] = imageDataUShort1D.ImageData_monoOrBGR[i + 1]; // Green
                    rgbSaveImageData[i + 2] = imageDataUShort1D.ImageData_monoOrBGR[i];  // Blue
                }

                imageWriteConfiguration.RawMultiChannelData = rgbSaveImageData;
            }

            return imageWriteConfiguration;
        }
    }
}
