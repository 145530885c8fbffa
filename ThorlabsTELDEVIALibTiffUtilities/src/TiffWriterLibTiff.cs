using System;
using System.Collections.Generic;
using BitMiracle.LibTiff.Classic;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.Core;
using System.IO;

namespace Thorlabs.TELDEVIA.LibTiffUtilities
{
    class TiffWriterLibTiff : IImageWriter
    {
        /// <summary>
        /// This is 1 GiB (1,073,741,824 bytes). It is the rollover size threshold, well below the 4
        /// GB offset limit described below.
        /// </summary>
        private const int windowsGigabyte = 1024 * 1024 * 1024;

        private readonly object locker = new object();

        private String baseFileName = null;
        private String directoryPath = null;
        private Int32 fileCount = 0;
        private byte[] imageSaveData = null;
        private Tiff multipageTiff = null;

        // preallocate large byte arrays and reuse across images
        ReusableArrays<byte> imageSaveDataReusableArrays = new ReusableArrays<byte>(20, "Image Save Data Reusable Array");

        public TiffWriterLibTiff()
        {
            // Both handlers are static in libtiff, so every construction replaces them
            // process-wide for all Tiff instances. The extender must be registered before
            // Tiff.Open so that new handles know the custom tags.
            Tiff.SetErrorHandler(new LibTiffErrorHandler());
            Tiff.SetTagExtender(libTiffTagExtender);
        }

        public bool AddWrite(ImageWriteConfiguration imageWriteConfiguration, IMessageReporter messageReporter)
        {
            string exceptionMessage = null;
            string exceptionDetailsMessage = null;

            lock (locker)
            {
                try
                {
                    Verify.IsNotNull(messageReporter, nameof(messageReporter));

                    // if this is the first write call, we need to open the initial multipage TIFF
                    if (null == multipageTiff)
                    {
                        messageReporter.ReportMessage($"AddWrite starting recording to '{imageWriteConfiguration.ImageWritePath}'.");

                        baseFileName = Path.GetFileNameWithoutExtension(imageWriteConfiguration.ImageWritePath);
                        Verify.IsNotNull(baseFileName, nameof(baseFileName));

                        // remove file number if the file name already contains one for first write
                        if (baseFileName.Length > 1 && '_' == baseFileName[baseFileName.Length - 2] && Int32.TryParse(baseFileName.Substring(baseFileName.Length - 1), out fileCount))
                        {
                            baseFileName = baseFileName.Substring(0, baseFileName.Length - 2);
                        }
                        directoryPath = Path.GetDirectoryName(imageWriteConfiguration.ImageWritePath);

                        // The "w" mode creates or truncates the file, so an existing file at this
                        // path is overwritten on the first call of a recording.
                        multipageTiff = Tiff.Open(imageWriteConfiguration.ImageWritePath, "w");

                        if (null == multipageTiff)
                        {
                            throw new InvalidOperationException("AddWrite error in call to Open.");
                        }
                    }

                    // at this point multipageTiff must be non-null

                    // Check if file size is going to roll over 4 GB, if so
                    // start a new tiff file.  Note that it appears the libtiff library
                    // cannot record proper file offsets if they are larger than 4GB so
                    // windows will report the file as being 4GB.  We want to nip this
                    // indexing problem in the bud.
                    
                    // IMPORTANT:  Need to make sure this happens before attempting to update the image offset tags
                    //             or else calling SetDirectory to change those tags will not change the correct page
                    
                    // get the page count
                    short pageCount = 0;
                    try
                    {
                        // NumberOfDirectories throws if the handle has already been closed
                        // underneath this writer. It is rethrown with the file name so the outer
                        // catch reports which file was lost.
                        pageCount = multipageTiff.NumberOfDirectories();
                    }
                    catch (Exception e)
                    {
                        throw new InvalidOperationException("Error in NumberOfDirectories: File '" + multipageTiff.FileName() + "' is most likely closed. Please try again.", e);
                    }

                    // both Windows has a 4 GB limit and TiffLib reports a max 500 page read limit at the moment

                    // Note: Rollover frequency may be too fast to be usefully handled by the TELDEVIAImageBuilder (storageLib)
                    // converter currently which returns a null image when there is more than one file involved in the assembly 

                    string tempFilePath;
                    // Rollover happens when the current file has reached 1 GiB on disk or when its
                    // page count exceeds 500 divided by the channel count. The channel division is
                    // integer division, so 3 channels gives a limit of 166 pages, and the check is
                    // strictly greater, so the file holds one page past that. A ChannelCount of
                    // zero throws DivideByZeroException here, which is caught below and closes the
                    // file. The size is read from disk, so pages that libtiff has not yet flushed
                    // are not counted.
                    if (new FileInfo(multipageTiff.FileName()).Length >= windowsGigabyte || pageCount > 500/imageWriteConfiguration.ChannelCount)
                    {
                        // Page numbers must be stamped before Close, while the handle can still
                        // change directories. Once the handle is closed and disposed it cannot be
                        // reopened for editing.
                        SetPageNumbers_mustBeLocked(multipageTiff, messageReporter);
                        // The tiff doc says to be sure to dispose of the tiff after closing it
                        // http://www.bitmiracle.com/libtiff/docs.1.0/html/M_BitMiracle_LibTiff_Classic_Tiff_Close.htm
                        multipageTiff.Close();
                        multipageTiff.Dispose();
                        multipageTiff = null;

                        // The rolled-over name is built from the base name with any trailing "_N"
                        // removed and an incremented counter. If the first path was "run_3.tif",
                        // the next files are "run_4.tif", "run_5.tif" and so on. Without a
                        // numbered suffix the counter starts from 0, so the first rollover is
                        // "run_1.tif".
                        tempFilePath = directoryPath + "\\" + baseFileName + "_" + (++fileCount) + ".tif";
                        messageReporter.ReportMessage($"AddWrite starting recording in a roll-over file at '{tempFilePath}'.");
                        multipageTiff = Tiff.Open(tempFilePath, "w");
                        if (null == multipageTiff)
                        {
                            throw new InvalidOperationException($"Open error opening '{tempFilePath}'.");
                        }
                    }


                    // at this point multipageTiff must be non-null
                    // at this point multipageTiff->tif_dir.td_number is the directory that will be written

                    // convert the data
                    if (!Convert2DTo1DArray_mustBeLocked(imageWriteConfiguration, ref imageSaveData, messageReporter))
                    {
                        throw new InvalidOperationException("Convert2DTo1DArray_mustBeLocked did not complete the conversion.");
                    }

                    // Set all the data which will be put into the TIFF file (such as image dimensions, number of bits per pixel, etc)
                    
                    Verify.IsNotNull(multipageTiff, nameof(multipageTiff));
                    if (!multipageTiff.SetField(TiffTag.IMAGEWIDTH, imageWriteConfiguration.Width))
                    {
                        messageReporter.ReportMessage($"AddWrite error in SetField for IMAGEWIDTH.");
                    }
                    if (!multipageTiff.SetField(TiffTag.IMAGELENGTH, imageWriteConfiguration.Height))
                    {
                        messageReporter.ReportMessage($"AddWrite error in SetField for IMAGELENGTH.");
                    }
                    if (!multipageTiff.SetField(TiffTag.BITSPERSAMPLE, imageWriteConfiguration.BitsPerChannel))
                    {
                        messageReporter.ReportMessage($"AddWrite error in SetField for BITSPERSAMPLE.");
                    }
                    if (!multipageTiff.SetField(TiffTag.SAMPLESPERPIXEL, imageWriteConfiguration.ChannelCount))
                    {
                        messageReporter.ReportMessage($"AddWrite error in SetField for SAMPLESPERPIXEL.");
                    }
                    // A single strip holding the whole image matches the single WriteEncodedStrip
                    // call at strip index 0. Changing rows per strip would require writing more
                    // strips.
                    if (!multipageTiff.SetField(TiffTag.ROWSPERSTRIP, imageWriteConfiguration.Height))
                    {
                        messageReporter.ReportMessage($"AddWrite error in SetField for ROWSPERSTRIP.");
                    }
                    if (!multipageTiff.SetField(TiffTag.FILLORDER, FillOrder.MSB2LSB))
                    {
                        messageReporter.ReportMessage($"AddWrite error in SetField for FILLORDER.");
                    }
                    if (!multipageTiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG))
                    {
                        messageReporter.ReportMessage($"AddWrite error in SetField for PLANARCONFIG.");
                    }
                    // One channel is written as grey with 0 as black. Any other channel count is
                    // labelled RGB, so a two-channel image is also tagged RGB.
                    if (1 == imageWriteConfiguration.ChannelCount)
                    {
                        if (!multipageTiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK))
                        {
                            messageReporter.ReportMessage($"AddWrite error in SetField for PHOTOMETRIC.");
                        }
                    }
                    else
                    {
                        if (!multipageTiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB))
                        {
                            messageReporter.ReportMessage($"AddWrite error in SetField for PHOTOMETRIC.");
                        }
                    }

                    // Compression must be turned on last. It may fail if other tags are
                    // not configured correctly. (Note: this is NOT the manual's recommended
                    // ordering of the calls)
                    switch (imageWriteConfiguration.Compression)
                    {
                        // The configuration enum does not map one to one to TIFF schemes: DELTA is
                        // written as LZW, and PACKBITS is written as DEFLATE. Any other value,
                        // including NONE, writes uncompressed.
                        case IMAGE_COMPRESSION_ALG.DELTA:
                            if (!multipageTiff.SetField(TiffTag.COMPRESSION, Compression.LZW))
                            {
                                messageReporter.ReportMessage($"AddWrite error in SetField for COMPRESSION.");
                            }
                            break;

                        case IMAGE_COMPRESSION_ALG.PACKBITS:
                            if (!multipageTiff.SetField(TiffTag.COMPRESSION, Compression.DEFLATE))
                            {
                                messageReporter.ReportMessage($"AddWrite error in SetField for COMPRESSION.");
                            }
                            break;

                        default: //IMAGE_COMPRESSION_ALG.NONE:
                            if (!multipageTiff.SetField(TiffTag.COMPRESSION, Compression.NONE))
                            {
                                messageReporter.ReportMessage($"AddWrite error in SetField for COMPRESSION.");
                            }
                            break;
                    }

                    // Each metadata dictionary is applied in turn, and the first tag that libtiff
                    // rejects aborts the page before any image data is written. Tags must be
                    // registered in libTiffTagExtender for SetField to accept them.
                    if (!InjectCustomTags_mustBeLocked(multipageTiff, imageWriteConfiguration.StringMeta, messageReporter))
                    {
                        throw new InvalidOperationException("InjectCustomTags_mustBeLocked returned an error code for StringMeta.");
                    }
                    if (!InjectCustomTags_mustBeLocked(multipageTiff, imageWriteConfiguration.ByteMeta, messageReporter))
                    {
                        throw new InvalidOperationException("InjectCustomTags_mustBeLocked returned an error code for ByteMeta.");
                    }
                    if (!InjectCustomTags_mustBeLocked(multipageTiff, imageWriteConfiguration.ShortMeta, messageReporter))
                    {
                        throw new InvalidOperationException("InjectCustomTags_mustBeLocked returned an error code for ShortMeta.");
                    }
                    if (!InjectCustomTags_mustBeLocked(multipageTiff, imageWriteConfiguration.UshortMeta, messageReporter))
                    {
                        throw new InvalidOperationException("InjectCustomTags_mustBeLocked returned an error code for UshortMeta.");
                    }
                    if (!InjectCustomTags_mustBeLocked(multipageTiff, imageWriteConfiguration.IntMeta, messageReporter))
                    {
                        throw new InvalidOperationException("InjectCustomTags_mustBeLocked returned an error code for IntMeta.");
                    }
                    if (!InjectCustomTags_mustBeLocked(multipageTiff, imageWriteConfiguration.UintMeta, messageReporter))
                    {
                        throw new InvalidOperationException("InjectCustomTags_mustBeLocked returned an error code for UintMeta.");
                    }
                    if (!InjectCustomTags_mustBeLocked(multipageTiff, imageWriteConfiguration.LongMeta, messageReporter))
                    {
                        throw new InvalidOperationException("InjectCustomTags_mustBeLocked returned an error code for LongMeta.");
                    }
                    if (!InjectCustomTags_mustBeLocked(multipageTiff, imageWriteConfiguration.UlongMeta, messageReporter))
                    {
                        throw new InvalidOperationException("InjectCustomTags_mustBeLocked returned an error code for UlongMeta.");
                    }

                    // Marking each directory as a page lets readers treat the file as one
                    // multi-page document rather than as reduced-resolution images.
                    if (!multipageTiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE))
                    {
                        messageReporter.ReportMessage($"AddWrite error in SetField for SUBFILETYPE.");
                    }

                    // after the image write call is not allowed to call multipageTiff->td_number to get the index of the directory that will be written
                    {
                        // get the cached value of the frame number which will be written with this data
                        imageWriteConfiguration.LongMeta.TryGetValue((int)TELDEVIA_TIFF_TAG.TIFFTAG_FRAME_NUMBER, out var frameNumber);
                    }

                    // Write the TIFF image data to the file
#pragma warning disable CA1806 // NA: multipageTiff tested by Verify above
                    if (-1 == multipageTiff.WriteEncodedStrip(0, imageSaveData, imageSaveData.Length))
#pragma warning restore CA1806
                    {
                        // die to force creation of storage file with one less page of data (can't let it dangle open)
                        SetPageNumbers_mustBeLocked(multipageTiff, messageReporter);
                        throw new InvalidOperationException("WriteEncodedStrip error writing image to a page in the multi-page tiff file.");
                    }

                    // Now that the image data is in the file, identify the image data as being part of this directory entry
                    if (!multipageTiff.WriteDirectory())
                    {
                        messageReporter.ReportMessage($"AddWrite error in WriteDirectory.");
                    }
                }
                catch (Exception e)
                {
                    // Any failure closes and drops the open multi-page handle. The next AddWrite
                    // then sees a null handle and reopens the configured path with "w". That path
                    // is treated as the start of a new recording and truncated, rather than
                    // continuing the rolled-over sequence.
                    exceptionMessage = $"AddWrite error: {e.Message}";
                    exceptionDetailsMessage = e.ToString();

                    // Close runs before Dispose, matching the rollover path. Clearing the field
                    // afterwards makes the next AddWrite open a file instead of writing to a
                    // disposed handle.
                    multipageTiff?.Close();
                    multipageTiff?.Dispose();

                    multipageTiff = null;
                }
            }

            // only compute the return if success
            if (exceptionMessage == null && exceptionDetailsMessage == null)
            {
                return true;
            }
            else
            {
                // The error is reported outside the lock, so a slow reporter does not block other
                // writers. A null messageReporter reaches this line as a NullReferenceException,
                // because the Verify failure above was turned into an error message.
                messageReporter.ReportMessage(exceptionMessage, exceptionDetailsMessage, MessageTypeHint.MT_ERROR_MESSAGE);
                return false;
            }
        }

        public void StopWrite(IMessageReporter messageReporter)
        {
            lock (locker)
            {
                Verify.IsNotNull(messageReporter, nameof(messageReporter));
                if (null != multipageTiff)
                {
                    multipageTiff.Close();
                    multipageTiff.Dispose();
                    multipageTiff = null;
                }

                // Resetting the counter means a later recording starts numbering from its own path
                // again. It does not continue from the previous recording.
                fileCount = 0;
            }
        }

        public void WriteSingleImage(ImageWriteConfiguration imageWriteConfiguration, IMessageReporter messageReporter)
        {
            string exceptionMessage = null;
            string exceptionDetailsMessage = null;

            lock (locker)
            {
                Tiff image = null;
                try
                {
                    Verify.IsNotNull(messageReporter, nameof(messageReporter));

                    // Open a file for writing 
                    image = Tiff.Open(imageWriteConfiguration.ImageWritePath, "w");
                    if (null == image)
                    {
                        throw new InvalidOperationException("Open returned a null image at path '" + imageWriteConfiguration.ImageWritePath + "'.");
                    }

                    // Prepare for the write operation
                    Verify.IsTrue(PrepForWrite_mustBeLocked(ref image, ref imageSaveData, imageWriteConfiguration, messageReporter), "PrepForWrite_mustBeLocked had an error.");

                    // Write to the file					
                    if (image.WriteEncodedStrip(0, imageSaveData, imageSaveData.Length) != -1) // if there are no errors writing the single image
                    {
                        // Close the image
                        image.Close();
                    }
                    else // if there was an error writing the strip
                    {
                        throw new InvalidOperationException("Close error.");
                    }

                    // release the large array now as a favor to the GC scan
                    imageSaveDataReusableArrays.ReleaseArray(imageSaveData);
                }
                catch (Exception e)
                {
                    exceptionMessage = $"WriteSingleImage error: {e.Message}";
                    exceptionDetailsMessage = e.ToString();

                    // On failure the handle is closed but not disposed. The error is rethrown
                    // after the lock is released, so callers see GeneralException rather than a
                    // return value.
                    image?.Close();
                }
            }
            if (null != exceptionMessage)
            {
                throw new GeneralException(exceptionMessage, exceptionDetailsMessage);
            }
        }

        private bool Convert2DTo1DArray_mustBeLocked(ImageWriteConfiguration imageWriteConfiguration, ref byte[] imageSaveDataParam, IMessageReporter messageReporter)
        {
            Verify.IsNotNull(messageReporter, nameof(messageReporter));

            if (1 == imageWriteConfiguration.ChannelCount) // if there is only one channel
            {
                switch (imageWriteConfiguration.BitsPerChannel)
                {
                    case 8:
                        // The 8-bit single-channel buffer is sized to Width × Height bytes, for
                        // example 640 × 480 = 307,200. The int product overflows for images
                        // larger than about 2^31 pixels.
                        imageSaveDataParam = imageSaveDataReusableArrays.GetArray(imageWriteConfiguration.Width * imageWriteConfiguration.Height);

                        {
                            if (null != imageWriteConfiguration.RawSingleChannelData1D)
                            {
                                // This copies as many elements as the buffer holds, not as many as
                                // the source holds, so the 1D source must have at least Width ×
                                // Height values. Each value is truncated to its low byte, not
                                // scaled.
                                for (int i = 0; i < imageSaveDataParam.Length; i++) {
                                    imageSaveDataParam[i] = (byte)imageWriteConfiguration.RawSingleChannelData1D[i];
                                }
                            }
                            else if (null != imageWriteConfiguration.RawSingleChannelData2D)
                            {
                                for (int h = 0; h < imageWriteConfiguration.Height; h++)
                                {
                                    // The row offset is row index times width, giving row-major
                                    // order. Row 2 of a 640-wide image starts at byte 1280.
                                    long i = h * imageWriteConfiguration.Width;
                                    for (int w = 0; w < imageWriteConfiguration.Width; w++)
                                    {
                                        imageSaveDataParam[i++] = (byte)imageWriteConfiguration.RawSingleChannelData2D[h, w];
                                    }
                                }
                            }
                            else
                            {
                                throw new ArgumentException("LibTiff image writer doesn't understand how to extract the image data from the image write configuration");
                            }
                        }
                        break;

                    case 16:
                        // Calculate the distance between pixels in the x-direction in bytes
                        // Note that a byte is 8 bits, so we need to divide by
                        // 8 bits per byte, and then multiply by two since the value for each
                        // pixel is actually split between two bytes (assuming 16 bits per pixel)
                        long bytesPerRow = imageWriteConfiguration.Width * 2;

                        // Create a buffer for the data that will be put into the TIFF
                        if (imageSaveDataParam == null || imageSaveDataParam.Length != bytesPerRow * imageWriteConfiguration.Height)
                        {
                            imageSaveDataParam = imageSaveDataReusableArrays.GetArray((Int32)(bytesPerRow * imageWriteConfiguration.Height));
                        }

                        // Convert the data from 16 bit unsigned short values into 8 bit bytes
                        // NOTE: The BlockCopy method of the Buffer class is the fastest way of doing this
                        //       (about 20% faster than a for loop, and over double the speed of Buffer.MemoryCopy)

                        if (imageWriteConfiguration.RawSingleChannelData1D != null)
                        {
                            // BlockCopy copies raw bytes in the machine's native byte order. It
                            // needs primitive-typed source arrays holding at least Width × Height
                            // × 2 bytes, or it throws ArgumentException.
                            Buffer.BlockCopy(imageWriteConfiguration.RawSingleChannelData1D, 0, imageSaveDataParam, 0, imageSaveDataParam.Length);
                        } 
                        else if (imageWriteConfiguration.RawSingleChannelData2D != null)
                        {
                            Buffer.BlockCopy(imageWriteConfiguration.RawSingleChannelData2D, 0, imageSaveDataParam, 0, imageSaveDataParam.Length);
                        } 
                        else
                        {
                            throw new ArgumentException("LibTiff image writer doesn't understand how to extract the image data from the image write configuration");
                        } 

                        break;

                    default:
                        messageReporter.ReportMessage("TiffWriterLibTiffDotNet.PrepForWrite_mustBeLocked - The defined number of bits per channel in the ImageWriteConfiguration is not supported.",
                              "TiffWriterLibTiffDotNet.PrepForWrite_mustBeLocked - Investigate whether the bits per channel has been set to 8 or 16.");
                        // An unsupported bit depth deletes the file at the configured path. In a
                        // multi-page recording this is the original path, even when later data is
                        // going to a rolled-over file.
                        File.Delete(imageWriteConfiguration.ImageWritePath);

                        return false;
                }
            }
            else
            { // there is more than one channel
                switch (imageWriteConfiguration.BitsPerChannel)
                {
                    case 8:
                        // For multi-channel data the source array length sets the buffer size, not
                        // Width, Height and channel count. The source must already be interleaved
                        // per pixel to match the contiguous planar setting.
                        if (imageSaveDataParam == null || imageSaveDataParam.Length != imageWriteConfiguration.RawMultiChannelData.Length)
                        {
                            imageSaveDataParam = imageSaveDataReusableArrays.GetArray(imageWriteConfiguration.RawMultiChannelData.Length);
                        }
                        for (int i = 0; i < imageWriteConfiguration.RawMultiChannelData.Length; i++) {
                            imageSaveDataParam[i] = (byte)imageWriteConfiguration.RawMultiChannelData[i];
                        }
                        break;
                    case 16:

                        if (imageSaveDataParam == null || imageSaveDataParam.Length != imageWriteConfiguration.RawMultiChannelData.Length * 2)
                        {
                            imageSaveDataParam = imageSaveDataReusableArrays.GetArray(imageWriteConfiguration.RawMultiChannelData.Length * 2);
                        }
                        // This copies Length × 2 bytes, which assumes 16-bit source elements.
                        Buffer.BlockCopy(imageWriteConfiguration.RawMultiChannelData, 0, imageSaveDataParam, 0, imageSaveDataParam.Length);
                        break;
                    default:
                        messageReporter.ReportMessage("TiffWriterLibTiffDotNet.PrepForWrite_mustBeLocked - The defined number of bits per channel in the ImageWriteConfiguration is not supported.",
                              "TiffWriterLibTiffDotNet.PrepForWrite_mustBeLocked - Investigate whether the bits per channel has been set to 8 or 16.");
                        File.Delete(imageWriteConfiguration.ImageWritePath);

                        return false;
                }
            }

            return true;
        }

        private bool InjectCustomTags_mustBeLocked<T>(Tiff image,  Dictionary<int, ImageMetaData<T>> metaData, IMessageReporter messageReporter)
        {
            Verify.IsNotNull(messageReporter, nameof(messageReporter));

            foreach (KeyValuePair<int, ImageMetaData<T>> kvp in metaData)
            {
                // Each custom tag is inserted into the TIFF header
                if (!image.SetField((TiffTag)kvp.Key, kvp.Value.m_metaData[0]))
                {
                    messageReporter.ReportMessage($"TiffWriterLibTiffDotNet.InjectCustomTags_mustBeLocked - The custom tag or value for the custom tag is not supported.",
                        $"TiffWriterLibTiffDotNet.InjectCustomTags_mustBeLocked - Investigate whether the method \"libTiffTagExtender\" implements " +
                        $"support for this tag correctly.");
                    return false;
                }
            }

            return true;
        }

        #region Tag Extender Functions

        /// <summary>
        /// responsible for extending the tagset used by tiff
        /// </summary>
        /// <param name="tif"></param>
        private static void libTiffTagExtender(Tiff tif)
        {
            // allow as to add TIFF tags using the custom tag integers defined in <see cref="Thorlabs.TELDEVIA.Core.TeldeviaImageMetaTiff"/>
            // all values except the polarization image type are set to LONG for TIFF type association with this particular custom tag extender
            TiffFieldInfo[] tiffFieldInfo =
            {
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_SIGNIFICANT_BITS,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_SIGNIFICANT_BITS_INT"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_START,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_START"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_VERSION,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_IMAGE_VERSION_INT"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_BINNING_X,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_BIN_X_INT"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_BINNING_Y,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_BIN_Y_INT"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_ROI_ORIGIN_X,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_ROI_ORIGIN_X_INT"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_ROI_ORIGIN_Y,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_ROI_ORIGIN_Y_INT"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_ROI_PIXELS_X,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_ROI_PIXELS_X_INT"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_ROI_PIXELS_Y,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_ROI_PIXELS_Y_INT"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_EXPOSURE,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_EXPOSURE_TIME_US_INT"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_PIXEL_CLOCK,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_PIXEL_CLOCK_HZ_INT"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_NUM_TAPS,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_NUM_TAPS_INT"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_FRAME_NUMBER,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_FRAME_NUMBER_INT"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_POLARIZATION_IMAGE_TYPE,  -1,  -1,  TiffType.ASCII, FieldBit.Custom, true, false,  "TELDEVIA_POLARIZATION_IMAGE_TYPE"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_TIME_STAMP_NS_HIGH_BITS,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_TIME_STAMP_RELATIVE_NS_HIGH_BITS"),
            new TiffFieldInfo((TiffTag)TELDEVIA_TIFF_TAG.TIFFTAG_TIME_STAMP_NS_LOW_BITS,  1,  1,  TiffType.LONG, FieldBit.Custom, true, false,  "TELDEVIA_TIME_STAMP_RELATIVE_NS_LOW_BITS"),
        };

            // Merging must happen inside the extender so that every handle opened afterwards
            // accepts these tag numbers in SetField.
            tif.MergeFieldInfo(tiffFieldInfo, tiffFieldInfo.Length);
        }
        #endregion

        private bool PrepForWrite_mustBeLocked(ref Tiff image, ref byte[] imageSaveDataParam, ImageWriteConfiguration writeConfiguration, IMessageReporter messageReporter)
        {
            try
            {
                Verify.IsNotNull(messageReporter, nameof(messageReporter));

                if (image == null)
                {
                    messageReporter.ReportMessage("TiffWriterLibTiffDotNet.PrepForWrite_mustBeLocked - Could not open " + writeConfiguration.ImageWritePath + " for writing.",
                          "TiffWriterLibTiffDotNet.PrepForWrite_mustBeLocked - Ensure that the file path is valid and that the file is not in use by another process.");
                    return false;
                }

                // lock the TIFF handle of the image
                lock (image)
                {
                    // Set all the data which will be put into the TIFF file (such as image dimensions, number of bits per pixel, etc)
                    if (!image.SetField(TiffTag.IMAGEWIDTH, writeConfiguration.Width))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error in SetField for IMAGEWIDTH.");
                    }
                    if (!image.SetField(TiffTag.IMAGELENGTH, writeConfiguration.Height))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error in SetField for IMAGELENGTH.");
                    }
                    if (!image.SetField(TiffTag.BITSPERSAMPLE, writeConfiguration.BitsPerChannel))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error in SetField for BITSPERSAMPLE.");
                    }
                    if (!image.SetField(TiffTag.SAMPLESPERPIXEL, writeConfiguration.ChannelCount))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error in SetField for SAMPLESPERPIXEL.");
                    }
                    if (!image.SetField(TiffTag.ROWSPERSTRIP, writeConfiguration.Height))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error in SetField for ROWSPERSTRIP.");
                    }
                    if (!image.SetField(TiffTag.FILLORDER, FillOrder.MSB2LSB))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error in SetField for FILLORDER.");
                    }
                    if (!image.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error in SetField for PLANARCONFIG.");
                    }
                    if (1 == writeConfiguration.ChannelCount)
                    {
                        if (!image.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK))
                        {
                            messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error in SetField for PHOTOMETRIC.");
                        }
                    }
                    else
                    {
                        if (!image.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB))
                        {
                            messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error in SetField for PHOTOMETRIC.");
                        }
                    }

                    // Compression must be turned on last. It may fail if other tags are
                    // not configured correctly. (Note: this is NOT the manual's recommended
                    // ordering of the calls)
                    switch (writeConfiguration.Compression)
                    {
                        case IMAGE_COMPRESSION_ALG.DELTA:
                            if (!image.SetField(TiffTag.COMPRESSION, Compression.LZW))
                            {
                                messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error in SetField for COMPRESSION.");
                            }
                            break;

                        case IMAGE_COMPRESSION_ALG.PACKBITS:
                            if (!image.SetField(TiffTag.COMPRESSION, Compression.DEFLATE))
                            {
                                messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error in SetField for COMPRESSION.");
                            }
                            break;

                        default: //IMAGE_COMPRESSION_ALG.NONE:
                            if (!image.SetField(TiffTag.COMPRESSION, Compression.NONE))
                            {
                                messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error in SetField for COMPRESSION.");
                            }
                            break;
                    }

                    if (!InjectCustomTags_mustBeLocked(image, writeConfiguration.StringMeta, messageReporter))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error: InjectCustomTags_mustBeLocked returned an error code for StringMeta.");
                        return false;
                    }
                    if (!InjectCustomTags_mustBeLocked(image, writeConfiguration.ByteMeta, messageReporter))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error: InjectCustomTags_mustBeLocked returned an error code for ByteMeta.");
                        return false;
                    }
                    if (!InjectCustomTags_mustBeLocked(image, writeConfiguration.ShortMeta, messageReporter))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error: InjectCustomTags_mustBeLocked returned an error code for ShortMeta.");
                        return false;
                    }
                    if (!InjectCustomTags_mustBeLocked(image, writeConfiguration.UshortMeta, messageReporter))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error: InjectCustomTags_mustBeLocked returned an error code for UshortMeta.");
                        return false;
                    }
                    if (!InjectCustomTags_mustBeLocked(image, writeConfiguration.IntMeta, messageReporter))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error: InjectCustomTags_mustBeLocked returned an error code for IntMeta.");
                        return false;
                    }
                    if (!InjectCustomTags_mustBeLocked(image, writeConfiguration.UintMeta, messageReporter))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error: InjectCustomTags_mustBeLocked returned an error code for UintMeta.");
                        return false;
                    }
                    if (!InjectCustomTags_mustBeLocked(image, writeConfiguration.LongMeta, messageReporter))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error: InjectCustomTags_mustBeLocked returned an error code for LongMeta.");
                        return false;
                    }
                    if (!InjectCustomTags_mustBeLocked(image, writeConfiguration.UlongMeta, messageReporter))
                    {
                        messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error: InjectCustomTags_mustBeLocked returned an error code for UlongMeta.");
                        return false;
                    }
                }

                // Convert the 2D array of values into a 1D array of bytes
                if (!Convert2DTo1DArray_mustBeLocked(writeConfiguration, ref imageSaveDataParam, messageReporter))
                {
                    // On conversion failure the handle is closed and false is returned, so the
                    // caller writes nothing to the closed handle.
                    image.Close();
                    return false;
                }

                // if we successfully wrote the write config, reset so it can't be reused accidentally
                writeConfiguration.Reset();

                return true;
            }
            catch (Exception e)
            {
                messageReporter.ReportMessage($"PrepForWrite_mustBeLocked error: {e.Message}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Update the page numbers value for each page in the file 
        /// <para>REMARK: Internal method for use when handling control over to multipageTiff.TIF_WriteEncodedStrip() for imageSaveData</para>
        /// </summary>
        /// <param name="multipageTiff">the multipage tiff file to finalize</param>
        private static void SetPageNumbers_mustBeLocked(Tiff multipageTiff, IMessageReporter messageReporter )
        {
            Verify.IsNotNull(messageReporter, nameof(messageReporter));
            // The directory count is read before SetDirectory(0), so the total covers every page
            // already written.
            int numDirs = multipageTiff.NumberOfDirectories();
            if (!multipageTiff.SetDirectory(0))
            {
                messageReporter.ReportMessage($"SetPageNumbers_mustBeLocked error in SetDirectory.");
            }
            for (Int32 i = 0; i < numDirs; i++)
            {
                // PAGENUMBER takes the zero-based page index and the total page count. Each page
                // is made current, stamped and rewritten in turn.
                multipageTiff.SetDirectory((short)i);
                if (!multipageTiff.SetField(TiffTag.PAGENUMBER, i, numDirs))
                {
                    messageReporter.ReportMessage($"SetPageNumbers_mustBeLocked error in SetField.");
                }
                if (!multipageTiff.RewriteDirectory())
                {
                    messageReporter.ReportMessage($"SetPageNumbers_mustBeLocked error in RewriteDirectory.");
                }
            }
        }

    }
}
