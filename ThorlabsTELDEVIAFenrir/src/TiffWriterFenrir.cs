/*
 * Writes images to TIFF files through the native Fenrir library, in two modes. AddWrite appends
 * pages to a multi-page file held open in multiPageFileHandle. When the native add reports
 * FILE_SIZE_LIMIT_REACHED, it closes that file and continues in the next numbered file. StopWrite
 * closes the open file and resets the numbering. WriteSingleImage opens, writes and closes one
 * file per call, and deletes the file if the write fails. Both modes go through
 * PerformWrite_mustBeLocked, which sets the custom tags and then adds the image. The public
 * methods take the same lock, and the _mustBeLocked helpers expect to be called while it is held.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Thorlabs.TELDEVIA.CoreInterfaces;

namespace Thorlabs.TELDEVIA.Fenrir
{
    /// <summary>
    /// Instances are created by FenrirTiffWriterFactory.CreateTiffFileWriter; one instance keeps at
    /// most one multi-page file open at a time.
    /// </summary>
    internal class TiffWriterFenrir : IImageWriter
    {
        /// <summary>
        /// Guards multiPageFileHandle, multiFileCount, baseFileName and directoryPath, which
        /// AddWrite, StopWrite and WriteSingleImage all read or change.
        /// </summary>
        readonly object locker = new object();
        private string baseFileName = null;
        private string directoryPath = null;
        /// <summary>
        /// Suffix for the next multi-page file name; AddWrite increments it on each size-limit
        /// rollover and StopWrite sets it back to 0, while OpenMultiFileHandle only reads it.
        /// </summary>
        private int multiFileCount = 0;
        /// <summary>
        /// Null means no multi-page file is open, and AddWrite then opens one before writing.
        /// </summary>
        private unsafe void* multiPageFileHandle = null;

        Core.ReusableArrays<byte> imageSaveDataReusableArrays = new Core.ReusableArrays<byte>(20, "Image Save Data Reusable Array");

        public TiffWriterFenrir()
        {
        }

        /// <summary>
        /// Builds the name from the configured path plus the running counter, e.g.
        /// "C:\data\run.tif" with count 2 becomes "C:\data\run_2.tif"; the ".tif" extension is
        /// always used whatever the path had.
        /// </summary>
        private unsafe void OpenMultiFileHandle(ImageWriteConfiguration imageWriteConfiguration, IMessageReporter messageReporter)
        {
            // AddWrite has already verified messageReporter before calling here, so it is
            // non-null.
            messageReporter.ReportMessage($"OpenMultiFileHandle opening file '{imageWriteConfiguration.ImageWritePath}'.");

            baseFileName = Path.GetFileNameWithoutExtension(imageWriteConfiguration.ImageWritePath);
            Core.Verify.IsNotNull(baseFileName, nameof(baseFileName));

            directoryPath = Path.GetDirectoryName(imageWriteConfiguration.ImageWritePath);
            Core.Verify.IsNotNull(directoryPath, nameof(directoryPath));

            // GetDirectoryName returns an empty string for a bare file name, and Combine then
            // leaves "name_N.tif" in the working directory.
            var fileName = Path.Combine(directoryPath, baseFileName + "_" + multiFileCount.ToString() + ".tif");
            
            // The native call writes the new handle straight into the field through the ref, so on
            // success the field holds the open file.
            var Status = thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_open(fileName, "w", ref multiPageFileHandle);
            if (Status != (int)TL_FENRIR_ERROR.NO_ERROR)
            {
                throw new System.InvalidOperationException($"Unable to open tiff file {fileName} for writing; Error code = {Status}.");
            }

            // A success code alone is not accepted; a null handle also fails, and since the field
            // is still null the next AddWrite tries to open again.
            if (((nint)multiPageFileHandle) == 0)
            {
                throw new System.InvalidOperationException("OpenMultiFileHandle error in call to tl_fenrir_tiff_open.");
            }
        }

        /// <summary>
        /// Unlike WriteSingleImage, failures do not escape as exceptions: they are caught, reported
        /// as errors and turned into a false return.
        /// </summary>
        public unsafe bool AddWrite(ImageWriteConfiguration imageWriteConfiguration, IMessageReporter messageReporter)
        {
            string message = null;
            string messageDetails = null;
            lock (locker)
            {
                try
                {
                    Core.Verify.IsNotNull(messageReporter, nameof(messageReporter));

                    //invalid handle (eg. 0x00000000), so we need to open new file handle.
                    if (((nint)multiPageFileHandle) == 0)
                    {
                        // A file is opened lazily on the first write after construction, after
                        // StopWrite, or after a size-limit rollover has cleared the handle.
                        OpenMultiFileHandle(imageWriteConfiguration, messageReporter);
                    }

                    //perform write
                    var result = PerformWrite_mustBeLocked(multiPageFileHandle, imageWriteConfiguration, messageReporter);
                    // Rollover: for example, if run_0.tif is full, it is closed, the counter
                    // becomes 1 and the recursive call opens run_1.tif and writes the same image
                    // there. The recursion stays inside the lock, which the same thread may enter
                    // again.
                    if (result == (int)TL_FENRIR_ERROR.FILE_SIZE_LIMIT_REACHED)
                    {
                        CloseFile_mustBeLocked(multiPageFileHandle, messageReporter);
                        multiPageFileHandle = null;
                        multiFileCount++;

                        return AddWrite(imageWriteConfiguration, messageReporter);
                    }
                    else if (result > 0)
                    {
                        // Only positive codes are treated as errors here; the TL_FENRIR_ERROR
                        // values are all zero or above.
                        throw new System.InvalidOperationException($"{nameof(WriteSingleImage)} Failed with error code {result}.");
                    }
                }
                catch (Exception ex)
                {
                    message = $"{nameof(AddWrite)} error: {ex.Message}";
                    messageDetails = ex.ToString();
                }
            }

            // Reporting is done after the lock is released, so the reporter runs without holding
            // locker.
            if (message != null || messageDetails != null)
            {
                messageReporter.ReportMessage(message, messageDetails, MessageTypeHint.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Never throws: a close error is caught and reported. The parameter is only tested for
        /// null; the close and the reset act on the multiPageFileHandle field, so callers pass that
        /// field.
        /// </summary>
        private unsafe void CloseFile_mustBeLocked(void* fileHandle, IMessageReporter messageReporter)
        {
            string message = null;
            string messageDetails = null;
            try
            {
                Core.Verify.IsNotNull(messageReporter, nameof(messageReporter));

                if (((nint)fileHandle) != 0)
                {
                    var result = thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_close(multiPageFileHandle);
                    // The field is cleared before the result is checked, so a handle whose close
                    // failed is not closed again later.
                    multiPageFileHandle = null;

                    //report error, but continue trying to close
                    if (result > 0)
                    {
                        throw new System.InvalidOperationException($"{nameof(thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_close)} failed with error code {result}");
                    }
                }
            }
            catch (Exception ex)
            {
                message = $"{nameof(CloseFile_mustBeLocked)} error: {ex.Message}";
                messageDetails = ex.ToString();
            }
            if ((message != null) || (messageDetails != null))
            {
                messageReporter.ReportMessage(message, messageDetails, MessageTypeHint.Error);
            }
        }

        /// <summary>
        /// Safe to call with no file open, because the close step skips a null handle; the next
        /// AddWrite then starts again at suffix _0.
        /// </summary>
        public unsafe void StopWrite(IMessageReporter messageReporter)
        {
            lock (locker)
            {
                CloseFile_mustBeLocked(multiPageFileHandle, messageReporter);
                multiPageFileHandle = null;
                multiFileCount = 0;
            }
        }

        /// <summary>
        /// Writes to ImageWritePath exactly as given, with no suffix, and throws on failure instead
        /// of returning a status.
        /// </summary>
        public unsafe void WriteSingleImage(ImageWriteConfiguration imageWriteConfiguration, IMessageReporter messageReporter)
        {
            lock (locker)
            {
                Core.Verify.IsNotNull(messageReporter, nameof(messageReporter));
                messageReporter.ReportMessage($"{nameof(WriteSingleImage)} writing single image '{imageWriteConfiguration.ImageWritePath}'.");

                baseFileName = Path.GetFileNameWithoutExtension(imageWriteConfiguration.ImageWritePath);
                Core.Verify.IsNotNull(baseFileName, nameof(baseFileName));
                // A trailing "_digit" is taken as a series index, e.g. "scan_3" sets baseFileName
                // to "scan"; only one digit is read, so "scan_12" is left as it is. The index is
                // discarded, so a running series keeps its own counter.
                if (baseFileName.Length > 1 &&
                    baseFileName[baseFileName.Length - 2] == '_' &&
                    Int32.TryParse(baseFileName.Substring(baseFileName.Length - 1), out _))
                {
                    baseFileName = baseFileName.Substring(0, baseFileName.Length - 2);
                }

                directoryPath = Path.GetDirectoryName(imageWriteConfiguration.ImageWritePath);

                // A local handle is used, so a single write never disturbs an open multi-page
                // file.
                void* singleFileHandle = null;
                var Status = thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_open(imageWriteConfiguration.ImageWritePath, "w", ref singleFileHandle);
                if (Status != (int)TL_FENRIR_ERROR.NO_ERROR)
                {
                    throw new System.InvalidOperationException($"{nameof(WriteSingleImage)} error in call to {nameof(thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_open)}, error code: {Status}");
                }
                if (((nint)singleFileHandle) == 0)
                {
                    throw new System.InvalidOperationException($"{nameof(WriteSingleImage)} error in call to {nameof(thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_open)}.");
                }

                // Only the write is guarded; the open failures above throw before any file exists
                // that would need cleanup.
                try
                {
                    //perform write
                    Status = PerformWrite_mustBeLocked(singleFileHandle, imageWriteConfiguration, messageReporter);

                    //check if fil system full
                    if (Status != 0)
                    {
                        // Any non-zero code, FILE_SIZE_LIMIT_REACHED included, is reported as an
                        // IOException; single writes do not roll over.
                        throw new System.IO.IOException("Unable to write to " + imageWriteConfiguration.ImageWritePath + ". Check that there is sufficient free space and that the directory is write accessible.");
                    }
                }
                catch (Exception)
                {
                    //be sure to close the file before rethrowing
                    Status = thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_close(singleFileHandle);
                    // A close failure here is only reported, so the original exception is the one
                    // rethrown.
                    if (Status != 0)
                    {
                        messageReporter.ReportMessage($"During exception handler for {nameof(PerformWrite_mustBeLocked)}(), {nameof(thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_close)}() returned error code {Status}");
                    }
                    if (imageWriteConfiguration.ImageWritePath != null)
                    {
                        // The partly written file is removed so that no broken TIFF is left at the
                        // requested path.
                        if (System.IO.File.Exists(imageWriteConfiguration.ImageWritePath))
                        {
                            System.IO.File.Delete(imageWriteConfiguration.ImageWritePath); //remove the broken file
                        }
                    }
                    // A bare throw rethrows the caught exception with its stack trace.
                    throw;
                }

                //close the file
                Status = thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_close(singleFileHandle);
                // After a good write, a close failure throws and the file is left on disk.
                if (Status != 0)
                {
                    throw new System.InvalidOperationException($"{nameof(WriteSingleImage)} error in call to {nameof(thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_close)}, error code: {Status}");
                }
            }
        }

        /// <summary>
        /// FindImageType runs first, so an unsupported bit depth throws before any tag is set. Tags
        /// are set before the image is added. Tag failures throw, while the add_image code is
        /// returned for the caller to interpret.
        /// </summary>
        private unsafe int PerformWrite_mustBeLocked(void* fileHandle, ImageWriteConfiguration imageWriteConfiguration, IMessageReporter messageReporter)
        {
            // Load configuration
            var imageType = FindImageType(imageWriteConfiguration);

            // Inject Custom Meta Data Tags
            InjectCustomTags_mustBeLocked(fileHandle, imageWriteConfiguration.StringMeta, TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_ASCII, messageReporter);
            // Each typed dictionary goes through the generic overload below; signed and unsigned
            // variants share a TIFF type.
            InjectCustomTags_mustBeLocked(fileHandle, imageWriteConfiguration.ByteMeta, TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_BYTE, messageReporter);
            InjectCustomTags_mustBeLocked(fileHandle, imageWriteConfiguration.ShortMeta, TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_SHORT, messageReporter);
            InjectCustomTags_mustBeLocked(fileHandle, imageWriteConfiguration.UshortMeta, TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_SHORT, messageReporter);
            // Int, uint, long and ulong metadata are all sent as LONG, whose size from
            // GetSizeOfTiffTagDataType is sizeof(int), 4 bytes.
            InjectCustomTags_mustBeLocked(fileHandle, imageWriteConfiguration.IntMeta, TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_LONG, messageReporter);
            InjectCustomTags_mustBeLocked(fileHandle, imageWriteConfiguration.UintMeta, TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_LONG, messageReporter);
            InjectCustomTags_mustBeLocked(fileHandle, imageWriteConfiguration.LongMeta, TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_LONG, messageReporter);
            InjectCustomTags_mustBeLocked(fileHandle, imageWriteConfiguration.UlongMeta, TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_LONG, messageReporter);

            // Save the Image to Tiff
            int result = 0;
            // The returned config decides which buffer property is passed; each branch selects one
            // native overload by the buffer's array type.
            switch (FindImageSaveDataConfig(imageWriteConfiguration, messageReporter))
            {
                case ImageSaveDataConfig.RAW_1D_ARRAY:
                    {
                       // Every branch passes a 16-bit element size whatever BitsPerChannel is,
                       // since the native overloads take ushort buffers.
                       result = thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_add_image(fileHandle, (int)imageType,
                            imageWriteConfiguration.Width, imageWriteConfiguration.Height,
                            imageWriteConfiguration.RawSingleChannelData1D, (int)PIXEL_BUFFER_ELEMENT_SIZE.TL_FENRIR_PIXEL_BUFFER_ELEMENT_SIZE_16BIT);
                    }
                    break;
                case ImageSaveDataConfig.RAW_2D_ARRAY:
                    {
                        result = thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_add_image(fileHandle, (int)imageType,
                            imageWriteConfiguration.Width, imageWriteConfiguration.Height,
                            imageWriteConfiguration.RawSingleChannelData2D, (int)PIXEL_BUFFER_ELEMENT_SIZE.TL_FENRIR_PIXEL_BUFFER_ELEMENT_SIZE_16BIT);
                    }
                    break;
                case ImageSaveDataConfig.RAW_MULTI_CHANNEL:
                    {
                        result = thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_add_image(fileHandle, (int)imageType,
                            imageWriteConfiguration.Width, imageWriteConfiguration.Height,
                            imageWriteConfiguration.RawMultiChannelData, (int)PIXEL_BUFFER_ELEMENT_SIZE.TL_FENRIR_PIXEL_BUFFER_ELEMENT_SIZE_16BIT);
                    }
                    break;
                default:
                    // FindImageSaveDataConfig only returns the three values above or throws, so
                    // this branch is not reached.
                    throw new System.InvalidOperationException("Unknown ImageSaveDataConfig type!");
            }

            return result;
        }

        // This method writes tif file tags in form of unsigned integer arrays.
        unsafe private bool InjectCustomTags_mustBeLocked<T>(void* fileHandle, Dictionary<int, ImageMetaData<T>> metaData, TIFF_TAG_DATA_TYPE tiffTagDataType, IMessageReporter messageReporter) where T : unmanaged
        {
            Core.Verify.IsNotNull(messageReporter, nameof(messageReporter));
            foreach (var kvp in metaData)
            {
                // Pinning keeps the array from being moved by the garbage collector while the
                // native call reads through the pointer.
                fixed (T* continuousAddress = &kvp.Value.m_metaData[0])
                {
                    var result = thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_set_tag(fileHandle, kvp.Key,
                        (int)tiffTagDataType, GetSizeOfTiffTagDataType(tiffTagDataType),
                        1, continuousAddress);
                    if (result != (int)TL_FENRIR_ERROR.NO_ERROR)
                    {
                        throw new System.InvalidOperationException($"{nameof(thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_set_tag)} failed for tag {kvp.Key} with error code {result}.");
                    }
                }
            }

            return true;
        }

        // This method writes tif file tags in form of ASCII string
        unsafe private bool InjectCustomTags_mustBeLocked(void* fileHandle, Dictionary<int, ImageMetaData<string>> metaData,
            TIFF_TAG_DATA_TYPE tiffTagDataType, IMessageReporter messageReporter)
        {
            Core.Verify.IsNotNull(messageReporter, nameof(messageReporter));
            foreach (var kvp in metaData)
            {
                // Convert string into bytes
                var stringAsBytes = System.Text.Encoding.ASCII.GetBytes(kvp.Value.m_metaData[0]);

                // GetBytes adds no terminator, so for "abc" the tag gets 3 elements of 1 byte
                // each. An empty string yields a null pointer with a count of 0.
                fixed (byte* continuousAddress = stringAsBytes)
                {
                    var result = thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_set_tag(fileHandle, kvp.Key,
                        (int)TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_ASCII, 1*sizeof(byte),
                        stringAsBytes.Length, continuousAddress);
                    if (result != (int)TL_FENRIR_ERROR.NO_ERROR)
                    {
                        throw new System.InvalidOperationException($"{nameof(thorlabs_teldevia_fenrir_sdkDLLImports.tl_fenrir_tiff_set_tag)} failed for tag {kvp.Key} with error code {result}.");
                    }
                }
            }
            
            return true;
        }



        /// <summary>
        /// Gives the byte size of one element. RATIONAL, SRATIONAL and UNDEFINED are not listed and
        /// fall to the 1-byte default.
        /// </summary>
        private int GetSizeOfTiffTagDataType(TIFF_TAG_DATA_TYPE tiffTagDataType)
        {
            switch (tiffTagDataType)
            {
                case TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_BYTE: { return sizeof(byte); }
                case TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_ASCII: { return sizeof(byte); }
                case TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_SBYTE: { return sizeof(sbyte); }
                case TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_SHORT: { return sizeof(short); }
                case TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_SSHORT: { return sizeof(short); }
                case TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_LONG: { return sizeof(int); }
                case TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_SLONG: { return sizeof(int); }
                case TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_FLOAT: { return sizeof(float); }
                case TIFF_TAG_DATA_TYPE.TIFF_TAG_DATA_TYPE_DOUBLE: { return sizeof(double); }
                default: { return sizeof(byte); }//use byte size as default
            }
        }

        /// <summary>
        /// Maps the channel count and bit depth to a Fenrir image type
        /// </summary>
        private ImageType FindImageType(ImageWriteConfiguration imageWriteConfiguration)
        {
            // This default is returned unchanged when ChannelCount is neither 1 nor 3;
            // FindImageSaveDataConfig then rejects that count.
            ImageType imageType = ImageType.TL_FENRIR_TIFF_GREYSCALE16;

            // Greyscale accepts 8, 12, 14 or 16 bits; for example, ChannelCount 1 with 12 bits
            // gives TL_FENRIR_TIFF_GREYSCALE12.
            if (imageWriteConfiguration.ChannelCount == 1)
            {
                switch (imageWriteConfiguration.BitsPerChannel)
                {
                    case 8:
                        {
                            imageType = ImageType.TL_FENRIR_TIFF_GREYSCALE8;
                            break;
                        }
                    case 12:
                        {
                            imageType = ImageType.TL_FENRIR_TIFF_GREYSCALE12;
                            break;
                        }
                    case 14:
                        {
                            imageType = ImageType.TL_FENRIR_TIFF_GREYSCALE14;
                            break;
                        }
                    case 16:
                        {
                            imageType = ImageType.TL_FENRIR_TIFF_GREYSCALE16;
                            break;
                        }
                    default:
                        {
                            throw new System.InvalidOperationException(
                                $"Greyscale tiff writing unsupported by Fenrir at specified output bit depth ({imageWriteConfiguration.BitsPerChannel})");
                        }
                }
            }
            else if (imageWriteConfiguration.ChannelCount == 3)
            {
                // RGB accepts only 8 or 16 bits per channel; 12 or 14 throws even though greyscale
                // allows them.
                switch (imageWriteConfiguration.BitsPerChannel)
                {
                    case 8:
                        {
                            imageType = ImageType.TL_FENRIR_TIFF_RGB8;
                            break;
                        }
                    case 16:
                        {
                            imageType = ImageType.TL_FENRIR_TIFF_RGB16;
                            break;
                        }
                    default:
                        {
                            throw new System.InvalidOperationException(
                                $"RGB tiff writing unsupported by Fenrir at specified output bit depth ({imageWriteConfiguration.BitsPerChannel})");
                        }
                }
            }
            return imageType;
        }

        /// <summary>
        /// Picks the buffer from the channel count and which data properties are set; when both the
        /// 1D and 2D buffers are set, 1D wins.
        /// </summary>
        private ImageSaveDataConfig FindImageSaveDataConfig(ImageWriteConfiguration imageWriteConfiguration, IMessageReporter messageReporter)
        {
            Core.Verify.IsNotNull(messageReporter, nameof(messageReporter));
            if (imageWriteConfiguration.ChannelCount == 1)
            {
                if (imageWriteConfiguration.RawSingleChannelData1D != null)
                {
                    return ImageSaveDataConfig.RAW_1D_ARRAY;
                }
                else if (imageWriteConfiguration.RawSingleChannelData2D != null)
                {
                    return ImageSaveDataConfig.RAW_2D_ARRAY;
                }
                else
                {
                    throw new System.ArgumentException("For single channel, either raw single channel 1D or 2D must be valid.");
                }
            }

            if (imageWriteConfiguration.ChannelCount == 3)
            {
                if (imageWriteConfiguration.RawMultiChannelData != null)
                {
                    return ImageSaveDataConfig.RAW_MULTI_CHANNEL;
                }
                else
                {
                    throw new System.ArgumentException($"For multichannel data, RawMulitChannelData must be valid.");
                }
            }

            // Reached for any channel count other than 1 or 3, for example 4 for RGBA data.
            throw new System.ArgumentException($"Image write configuration must have either 1 or 3 channels, not {imageWriteConfiguration.ChannelCount}.");
        }
    }
}
