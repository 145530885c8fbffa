/*
 * Reads TIFF pages through BitMiracle LibTiff behind the ITiffImageLoader interface. Open keeps
 * the Tiff handle open and caches the file and folder names plus the current page's width, height,
 * bits per sample and samples per pixel. The Load methods then copy pixels from that handle, and
 * SetDirectory switches pages and refreshes the cached values. A failed Open, or a page that fails
 * validation in SetDirectory, runs ResetLoader. That closes the handle and returns every cached
 * value to -1 or null until the next successful Open.
 */
using BitMiracle.LibTiff.Classic;
using System;
using System.IO;
using Thorlabs.TELDEVIA.Core;
using Thorlabs.TELDEVIA.CoreInterfaces;

namespace Thorlabs.TELDEVIA.LibTiffUtilities
{
    class TiffLoaderLibTiff : ITiffImageLoader
    {
        // These are the critical values we want to get quickly when opening a tiff file.
        short m_bitsPerChannel;
        short m_channelCount;
        /// <summary>
        /// Zero-based index of the loaded page: -1 while closed, 0 right after a successful Open.
        /// </summary>
        short m_currentDirectoryIndex;
        long m_height;
        /// <summary>
        /// Page count read from the file; IsValidCriticalData requires the current index to be
        /// below it.
        /// </summary>
        short m_numDirectories;
        /// <summary>
        /// Null whenever nothing is loaded; the Load methods then return null and SetDirectory
        /// returns false.
        /// </summary>
        Tiff m_tiff;
        string m_tiffImagePath;
        string m_tiffName;
        /// <summary>
        /// Only the name of the enclosing folder, not its full path.
        /// </summary>
        string m_tiffParentDirectory;
        long m_width;

        /// <summary>
        /// Constructor for TiffLoaderLibTiff
        /// </summary>
        public TiffLoaderLibTiff()
        {
            // Set libtiff's error handling behavior
            Tiff.SetErrorHandler(new LibTiffErrorHandler());

            // Tag extension for Thorlabs private tiff tags
            Tiff.SetTagExtender(libtiffTagExtender);

            // SetErrorHandler and SetTagExtender are static on Tiff, so each new loader replaces
            // them for every Tiff in the process; this call then sets every cached value to its
            // sentinel with no file open.
            ResetLoader();
        }

        short IImageLoader.BitsPerChannel()
        {
            return m_bitsPerChannel;
        }

        bool IImageLoader.Close()
        {
            if (m_tiff != null)
            {
                // Going through ResetLoader clears the cached names and sizes together with the
                // handle; false means nothing was open.
                ResetLoader();

                return true;
            }
            return false;
        }

        string IImageLoader.GetImageFilePath()
        {
            return m_tiffImagePath;
        }

        string IImageLoader.GetImageName()
        {
            return m_tiffName;
        }

        string IImageLoader.GetImageParentDirectory()
        {
            return m_tiffParentDirectory;
        }

        long IImageLoader.ImageHeight()
        {
            return m_height;
        }

        long IImageLoader.ImageWidth()
        {
            return m_width;
        }

        ushort[] IImageLoader.LoadMultiChannelImage()
        {
            if (m_tiff != null)
            {
                // The byte length libtiff reports for one decoded row of the current page.
                int scanlineSize = m_tiff.ScanlineSize();
                // Copy the image data out of the file.
                byte[] scanlineBuffer = new byte[scanlineSize];

                // One flat, interleaved buffer of width × height × channels samples;
                // HasValidDimensions has already kept its byte size within int range.
                ushort[] imageData = new ushort[m_width * m_height * m_channelCount];

                // Each scanline returns "m_width * m_channelCount" 16-bit ushorts.
                int scanlineLength = (int)m_width * m_channelCount * sizeof(ushort);

                // Equal sizes mean two-byte samples, so a row's bytes go straight into the ushort
                // array. Example: width 640 with 3 channels gives 640·3·2 = 3840 bytes, and row 5
                // starts at byte offset 19200.
                if (scanlineSize == scanlineLength)
                {
                    for (int row = 0; row < m_height; row++)
                    {
                        m_tiff.ReadScanline(scanlineBuffer, row);

                        long offset = row * scanlineLength;

                        Buffer.BlockCopy(scanlineBuffer, 0, imageData, (int)offset, scanlineLength);
                    }
                }
                else
                {
                    // Any other size is read as one byte per sample, so scanlineLength now counts
                    // samples rather than bytes. Example: 640 × 3 at 8 bits gives scanlineSize
                    // 1920, which is not 3840, so row 5 starts at element 9600.
                    scanlineLength = (int)m_width * m_channelCount;
                    // Taking the smaller value keeps the copy from reading past the buffer or
                    // writing past the row's slot.
                    int copyLength = Math.Min(scanlineSize, scanlineLength);
                    for (int row = 0; row < m_height; row++)
                    {
                        m_tiff.ReadScanline(scanlineBuffer, row);

                        long offset = row * scanlineLength;

                        // Array.Copy from byte[] to ushort[] widens each byte, so 8-bit values
                        // stay in 0–255 and are not scaled.
                        Array.Copy(scanlineBuffer, 0, imageData, (int)offset, copyLength);
                    }
                }

                return imageData;
            }

            return null;
        }

        ushort[,] IImageLoader.LoadSingleChannelImage()
        {
            if (m_tiff != null)
            {
                int scanlineSize = m_tiff.ScanlineSize();
                // Copy the image data out of the file.
                byte[] scanlineBuffer = new byte[scanlineSize];

                ushort[,] imageData = new ushort[m_height, m_width];
                // A 16-bit single-channel row is width × 2 bytes; width 1024 gives 2048.
                int scanlineLength = (int)m_width * sizeof(ushort);

                if (scanlineSize == scanlineLength)
                {
                    for (int row = 0; row < m_height; row++)
                    {
                        m_tiff.ReadScanline(scanlineBuffer, row);

                        int offset = row * scanlineLength;

                        // Buffer.BlockCopy sees the 2-D array as contiguous row-major memory, so
                        // byte offset row × scanlineLength is where that row begins.
                        Buffer.BlockCopy(scanlineBuffer, 0, imageData, offset, scanlineLength);
                    }
                }
                else
                {
                    // Any other row size is taken as one byte per pixel. At most the smaller of
                    // width and the scanline's byte count is copied, and each byte becomes one
                    // unscaled ushort.
                    int columnCount = (int)Math.Min(scanlineSize, m_width);
                    for (int row = 0; row < m_height; row++)
                    {
                        m_tiff.ReadScanline(scanlineBuffer, row);

                        for (int column = 0; column < columnCount; column++)
                        {
                            imageData[row, column] = scanlineBuffer[column];
                        }
                    }
                }

                return imageData;
            }

            return null;
        }

        short IImageLoader.NumColorChannels()
        {
            return m_channelCount;
        }

        bool IImageLoader.Open(string imageFilePath)
        {
            try
            {
                // Any file from an earlier Open is closed before the new one is tried.
                ResetLoader();

                // A null handle, meaning the file could not be opened as TIFF, falls through to
                // the reset and false.
                m_tiff = Tiff.Open(imageFilePath, "r");
                if (m_tiff != null)
                {
                    // DirectoryInfo only splits the file path here: Name gives the file name and
                    // Parent.Name gives the enclosing folder's name.
                    DirectoryInfo fileDirectoryInfo = new DirectoryInfo(imageFilePath);
                    Verify.IsNotNull(fileDirectoryInfo.Parent, "directoryInfo");
                    m_tiffImagePath = imageFilePath;
                    m_tiffName = fileDirectoryInfo.Name;
                    m_tiffParentDirectory = fileDirectoryInfo.Parent.Name;

                    // Page 0's sizes are read before the page count is known, so validation waits
                    // until both are set.
                    ExtractCriticalPageData();

                    m_numDirectories = m_tiff.NumberOfDirectories();
                    m_currentDirectoryIndex = 0;
                    if (IsValidCriticalData())
                    {
                        return true;
                    }
                    ResetLoader();
                }
            }
            catch (Exception exc)
            {
                // Exceptions from opening or reading tags are reported as warnings and not
                // rethrown; the loader is then reset and Open returns false.
                MessageReporter.ReportMessage(null, exc.Message, exc.Message, MessageTypeHint.Warning);
            }
            ResetLoader();
            return false;
        }

        short ITiffImageLoader.GetCurrentDirectory()
        {
            return m_currentDirectoryIndex;
        }

        public byte[] GetTagValueByte(TELDEVIA_TIFF_TAG tag)
        {
            // Each typed getter reads the tag from the current page. GetField returns null for an
            // absent tag; otherwise every FieldValue is converted to the target type. For the
            // standard size tags, element [0] holds the value.
            FieldValue[] fieldValue = m_tiff.GetField((TiffTag)tag);

            if (fieldValue != null)
            {
                var fvTemp = new byte[fieldValue.Length];

                for (int i = 0; i < fieldValue.Length; i++)
                {
                    fvTemp[i] = fieldValue[i].ToByte();
                }

                return fvTemp;
            }

            return null;
        }

        public double[] GetTagValueDouble(TELDEVIA_TIFF_TAG tag)
        {
            FieldValue[] fieldValue = m_tiff.GetField((TiffTag)tag);

            if (fieldValue != null)
            {
                var fvTemp = new double[fieldValue.Length];

                for (int i = 0; i < fieldValue.Length; i++)
                {
                    fvTemp[i] = fieldValue[i].ToDouble();
                }

                return fvTemp;
            }

            return null;
        }

        public float[] GetTagValueFloat(TELDEVIA_TIFF_TAG tag)
        {
            FieldValue[] fieldValue = m_tiff.GetField((TiffTag)tag);

            if (fieldValue != null)
            {
                var fvTemp = new float[fieldValue.Length];

                for (int i = 0; i < fieldValue.Length; i++)
                {
                    fvTemp[i] = fieldValue[i].ToFloat();
                }

                return fvTemp;
            }

            return null;
        }

        public int[] GetTagValueInt(TELDEVIA_TIFF_TAG tag)
        {
            FieldValue[] fieldValue = m_tiff.GetField((TiffTag)tag);

            if (fieldValue != null)
            {
                var fvTemp = new int[fieldValue.Length];

                for (int i = 0; i < fieldValue.Length; i++)
                {
                    fvTemp[i] = fieldValue[i].ToInt();
                }

                return fvTemp;
            }

            return null;
        }

        public long[] GetTagValueLong(TELDEVIA_TIFF_TAG tag)
        {
            FieldValue[] fieldValue = m_tiff.GetField((TiffTag)tag);

            if (fieldValue != null)
            {
                var fvTemp = new long[fieldValue.Length];

                for (int i = 0; i < fieldValue.Length; i++)
                {
                    fvTemp[i] = fieldValue[i].ToLong();
                }

                return fvTemp;
            }

            return null;
        }

        public short[] GetTagValueShort(TELDEVIA_TIFF_TAG tag)
        {
            FieldValue[] fieldValue = m_tiff.GetField((TiffTag)tag);

            if (fieldValue != null)
            {
                var fvTemp = new short[fieldValue.Length];

                for (int i = 0; i < fieldValue.Length; i++)
                {
                    fvTemp[i] = fieldValue[i].ToShort();
                }

                return fvTemp;
            }

            return null;
        }

        public string[] GetTagValueString(TELDEVIA_TIFF_TAG tag)
        {
            FieldValue[] fieldValue = m_tiff.GetField((TiffTag)tag);

            if (fieldValue != null)
            {
                var fvTemp = new string[fieldValue.Length];

                for (int i = 0; i < fieldValue.Length; i++)
                {
                    fvTemp[i] = fieldValue[i].ToString();
                }

                return fvTemp;
            }

            return null;
        }

        public short NumDirectories()
        {
            return m_numDirectories;
        }

        /// <summary>
        /// An out-of-range index or no open file only returns false. A page whose critical data
        /// fails validation resets the whole loader, so the caller must call Open again.
        /// </summary>
        public bool SetDirectory(short directoryNumber)
        {
            if ((m_tiff != null) && (directoryNumber < m_numDirectories))
            {
                m_tiff.SetDirectory(directoryNumber);

                ExtractCriticalPageData();

                if (IsValidCriticalData())
                {
                    // The index changes only after validation, so during the check it still holds
                    // the previous page's index.
                    m_currentDirectoryIndex = directoryNumber;
                    return true;
                }

                ResetLoader();
            }

            return false;
        }

        private void ExtractCriticalPageData()
        {
            // An absent size tag yields -1, the sentinel that IsValidCriticalData looks for.
            m_width = GetTagValueLong(TELDEVIA_TIFF_TAG.TIFFTAG_IMAGEWIDTH) != null ? GetTagValueLong(TELDEVIA_TIFF_TAG.TIFFTAG_IMAGEWIDTH)[0] : -1;
            m_height = GetTagValueLong(TELDEVIA_TIFF_TAG.TIFFTAG_IMAGELENGTH) != null ? GetTagValueLong(TELDEVIA_TIFF_TAG.TIFFTAG_IMAGELENGTH)[0] : -1;
            // Presence is tested with GetTagValueLong and the value is read with GetTagValueShort;
            // both query the same tag, so a present tag gives its first element as a short.
            m_bitsPerChannel = GetTagValueLong(TELDEVIA_TIFF_TAG.TIFFTAG_BITSPERSAMPLE) != null ? GetTagValueShort(TELDEVIA_TIFF_TAG.TIFFTAG_BITSPERSAMPLE)[0] : (short)-1;
            m_channelCount = GetTagValueLong(TELDEVIA_TIFF_TAG.TIFFTAG_SAMPLESPERPIXEL) != null ? GetTagValueShort(TELDEVIA_TIFF_TAG.TIFFTAG_SAMPLESPERPIXEL)[0] : (short)-1;
        }

        /// <summary>
        /// Runs for each Tiff as it is opened and defines the private tags with their names and
        /// types. Each has a count of 1 and type LONG, except the polarization tag, which is ASCII
        /// with variable count -1.
        /// </summary>
        private static void libtiffTagExtender(Tiff tif)
        {
            //
            // These are the Thorlabs extended tags/TIFFFieldInfo.
            //

            var ttf = new[] {
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_SIGNIFICANT_BITS, 1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_SIGNIFICANT_BITS_INT" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_START,            1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_START" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_VERSION,          1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_IMAGE_VERSION_INT" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_BINNING_X,        1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_BIN_X_INT" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_BINNING_Y,        1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_BIN_Y_INT" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_ROI_ORIGIN_X,     1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_ROI_ORIGIN_X_INT" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_ROI_ORIGIN_Y,     1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_ROI_ORIGIN_Y_INT" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_ROI_PIXELS_X,     1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_ROI_PIXELS_X_INT" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_ROI_PIXELS_Y,     1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_ROI_PIXELS_Y_INT" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_EXPOSURE,         1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_EXPOSURE_TIME_US_INT" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_PIXEL_CLOCK,      1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_PIXEL_CLOCK_HZ_INT" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_NUM_TAPS,         1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_NUM_TAPS_INT" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_FRAME_NUMBER,     1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_FRAME_NUMBER_INT" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_POLARIZATION_IMAGE_TYPE, -1, -1, TiffType.ASCII, FieldBit.Custom, true, false, "TELDEVIA_POLARIZATION_IMAGE_TYPE"),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_TIME_STAMP_NS_HIGH_BITS, 1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_TIME_STAMP_RELATIVE_NS_HIGH_BITS" ),
              new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_TIME_STAMP_NS_LOW_BITS, 1, 1, TiffType.LONG, FieldBit.Custom, true, false, "TELDEVIA_TIME_STAMP_RELATIVE_NS_LOW_BITS" ),
            };
            // Adds these definitions to the known fields of this Tiff.
            tif.MergeFieldInfo(ttf, ttf.Length);
        }

        /// <summary>
        /// The Tiff loader could be used over and over again, so we need to reset it to its initial state.
        /// </summary>
        private void ResetLoader()
        {
            m_tiffImagePath = null;
            m_tiffName = null;
            m_tiffParentDirectory = null;

            // -1 is the shared not-loaded sentinel; the chained assignment gives all four short
            // fields the same value.
            m_currentDirectoryIndex = m_channelCount = m_numDirectories = m_bitsPerChannel = -1;

            m_width = m_height = -1;

            // The handle is closed before being dropped, so a reopen or a failed page never leaves
            // the previous file open.
            m_tiff?.Close();

            m_tiff = null;
        }

        /// <summary>
        /// Ensure all critical tiff image data is retrieved.
        /// </summary>
        private bool IsValidCriticalData()
        {
            // The non-short-circuit | evaluates all six checks. Any -1 value, or an index at or
            // past the page count, fails before the size check runs.
            return !((m_width == -1) | (m_height == -1) | (m_bitsPerChannel == -1) | (m_channelCount == -1) | (m_numDirectories == -1) | (m_currentDirectoryIndex >= m_numDirectories)) && HasValidDimensions();
        }

        /// <summary>
        /// Ensure the image dimensions are positive and the pixel data fits into a single array.
        /// </summary>
        private bool HasValidDimensions()
        {
            // Zero sizes are rejected here, since they passed the sentinel test above.
            if (m_width <= 0 || m_height <= 0 || m_channelCount <= 0)
            {
                return false;
            }

            // Two bytes per sample are assumed for every image, which fits the larger of the two
            // Load layouts.
            long rowBytes = m_width * m_channelCount * sizeof(ushort);
            // Dividing instead of multiplying keeps the test itself from overflowing. Example:
            // width 2048 with 3 channels gives rowBytes 12288, so height may be at most 2147483647
            // / 12288 = 174762.
            return rowBytes <= int.MaxValue && m_height <= int.MaxValue / rowBytes;
        }
    }
}
