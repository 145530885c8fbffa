/*
 * Contracts shared by the libraries and their hosts, covering three areas. Settings nest as
 * strings, lists and keyed dictionaries and write themselves as JSON. For messages, a caller
 * passes an IMessageReporter into each library call, and MessageReporter prints to standard error
 * when there is none. For images, a writer takes an ImageWriteConfiguration, which carries the
 * path, size, format, pixels and per-tag metadata, together with a reporter. A loader is opened on
 * a file before its size, format and pixels are read, and a TIFF loader reads the page chosen with
 * SetDirectory.
 */
using System;
using System.Collections.Generic;
using Thorlabs.TELDEVIA.JallaTroViews;

namespace Thorlabs.TELDEVIA.CoreInterfaces
{
    /// <summary>A setting that can write itself as JSON.</summary>
    public interface ISetting
    {
        string ToJSONString();
    }

    public interface ISettingString : ISetting
    {
        string Value { get; }
    }

    /// <summary>
    /// Being both an ISetting and a list of ISetting, a collection can sit as a value in a
    /// dictionary and hold dictionaries or other collections, so settings nest to any depth.
    /// </summary>
    public interface ISettingCollection : ISetting, IList<ISetting>
    {
    }

    /// <summary>Key/setting pairs with typed reads (a fallback for a missing key) and writes.</summary>
    public interface ISettingDictionary : ISetting, IEnumerable<KeyValuePair<string, ISetting>>
    {
        /// <summary>
        /// The example program copies setting pairs into a dictionary through this indexer, one key
        /// at a time, before calling Save.
        /// </summary>
        ISetting this[string key] { get; set; }
        void Add(string key, ISetting value);
        bool ContainsKey(string key);
        bool GetAsBool(string key, bool fallback);
        double GetAsDouble(string key, double fallback);
        decimal GetAsDecimal(string key, decimal fallback);
        uint GetAsUInt(string key, uint fallback);
        T GetAsEnum<T>(string key, T fallback) where T : struct;
        long GetAsLong(string key, long fallback);
        string GetAsString(string key, string fallback);
        void SetAsBool(string key, bool value);
        void SetAsDouble(string key, double value);
        void SetAsUInt(string key, uint value);
        void SetAsDecimal(string key, decimal value);
        void SetAsEnum(string key, Enum value);
        void SetAsLong(string key, long value);
        void SetAsString(string key, string value);
        /// <summary>
        /// In the example, Save is called once after all values are set, and the file is then read
        /// back into a new dictionary.
        /// </summary>
        void Save();
    }

    public enum MessageTypeHint
    {
        Error,
        Warning,
        MT_ERROR_MESSAGE
    }

    /// <summary>Receives the messages of a library call; its caller supplies it.</summary>
    public interface IMessageReporter
    {
        void ReportMessage(string message);
        void ReportMessage(string message, string details);
        void ReportMessage(string message, string details, MessageTypeHint messageTypeHint);
    }

    /// <summary>
    /// Reports messages that have no caller-supplied reporter, to standard error; it never shows a
    /// box, so nothing waits on a user.
    /// </summary>
    public static class MessageReporter
    {
        public static void ReportMessage(object ownerOrNull, string message, string detailsOrNull, MessageTypeHint messageTypeHint)
        {
            // The kind printed is the enum member's name, for example "Warning" or
            // "MT_ERROR_MESSAGE".
            Write(messageTypeHint.ToString(), message, detailsOrNull);
        }

        /// <summary>
        /// This overload takes the views' MessageType, so a message typed with either enum goes
        /// through the same Write.
        /// </summary>
        public static void ReportMessage(object ownerOrNull, string message, string detailsOrNull, MessageType messageType)
        {
            Write(messageType.ToString(), message, detailsOrNull);
        }

        private static void Write(string kind, string message, string detailsOrNull)
        {
            // Details go on a second line only when they differ from the message. Kind "Warning"
            // with message "Disk full" prints "Warning: Disk full" when the details are null or
            // also "Disk full". Details "Drive D" add that text as a second line.
            Console.Error.WriteLine(detailsOrNull == null || detailsOrNull == message ? $"{kind}: {message}" : $"{kind}: {message}\n{detailsOrNull}");
        }
    }

    public interface IImageWriter
    {
        /// <summary>
        /// The bool lets a caller stop feeding frames; the example returns exit code 1 on false,
        /// calls AddWrite once a page and StopWrite once at the end.
        /// </summary>
        bool AddWrite(ImageWriteConfiguration imageWriteConfiguration, IMessageReporter messageReporter);
        void StopWrite(IMessageReporter messageReporter);
        /// <summary>
        /// The example calls this once for one image and never calls StopWrite after it.
        /// </summary>
        void WriteSingleImage(ImageWriteConfiguration imageWriteConfiguration, IMessageReporter messageReporter);
    }

    public interface IImageLoader
    {
        short BitsPerChannel();
        bool Close();
        string GetImageFilePath();
        string GetImageName();
        string GetImageParentDirectory();
        long ImageHeight();
        long ImageWidth();
        ushort[] LoadMultiChannelImage();
        ushort[,] LoadSingleChannelImage();
        short NumColorChannels();
        /// <summary>
        /// The example calls Open before any other query and stops with an error when it returns
        /// false.
        /// </summary>
        bool Open(string imageFilePath);
    }

    /// <summary>A loader of multi-page TIFF files with access to each page's tags.</summary>
    public interface ITiffImageLoader : IImageLoader
    {
        /// <summary>
        /// A directory is one page of the file. The example numbers pages from 0 to
        /// NumDirectories() - 1 and calls SetDirectory before each load, so the load reads the
        /// chosen page.
        /// </summary>
        short GetCurrentDirectory();
        short NumDirectories();
        bool SetDirectory(short directoryNumber);
        /// <summary>
        /// Each getter returns an array, because one tag can carry several values of its type.
        /// </summary>
        byte[] GetTagValueByte(TELDEVIA_TIFF_TAG tag);
        double[] GetTagValueDouble(TELDEVIA_TIFF_TAG tag);
        float[] GetTagValueFloat(TELDEVIA_TIFF_TAG tag);
        int[] GetTagValueInt(TELDEVIA_TIFF_TAG tag);
        long[] GetTagValueLong(TELDEVIA_TIFF_TAG tag);
        short[] GetTagValueShort(TELDEVIA_TIFF_TAG tag);
        string[] GetTagValueString(TELDEVIA_TIFF_TAG tag);
    }

    public class ImageMetaData<T>
    {
        /// <summary>
        /// The tag's values; the overlay host stores a single frame number as a one-element array.
        /// </summary>
        public T[] m_metaData;
    }

    /// <summary>
    /// What a writer writes: the path, the image's size and format, its pixels (a single-channel
    /// 1D or 2D array, or interleaved multi-channel data) and custom tags keyed by tag number.
    /// </summary>
    public class ImageWriteConfiguration
    {
        public string ImageWritePath;
        public int Width;
        public int Height;
        public short BitsPerChannel;
        public short ChannelCount;
        public IMAGE_COMPRESSION_ALG Compression;
        /// <summary>
        /// The examples set one of the three pixel fields. One-channel data goes into
        /// RawSingleChannelData1D, and anything else into RawMultiChannelData, interleaved per
        /// pixel.
        /// </summary>
        public ushort[] RawSingleChannelData1D;
        public ushort[,] RawSingleChannelData2D;
        public ushort[] RawMultiChannelData;
        /// <summary>
        /// Each metadata dictionary maps a TIFF tag number to its values, e.g. key 32779
        /// ((int)TIFFTAG_FRAME_NUMBER) with a long; setting a key twice through the indexer keeps
        /// the last value.
        /// </summary>
        public readonly Dictionary<int, ImageMetaData<string>> StringMeta = new Dictionary<int, ImageMetaData<string>>();
        public readonly Dictionary<int, ImageMetaData<byte>> ByteMeta = new Dictionary<int, ImageMetaData<byte>>();
        public readonly Dictionary<int, ImageMetaData<short>> ShortMeta = new Dictionary<int, ImageMetaData<short>>();
        public readonly Dictionary<int, ImageMetaData<ushort>> UshortMeta = new Dictionary<int, ImageMetaData<ushort>>();
        public readonly Dictionary<int, ImageMetaData<int>> IntMeta = new Dictionary<int, ImageMetaData<int>>();
        public readonly Dictionary<int, ImageMetaData<uint>> UintMeta = new Dictionary<int, ImageMetaData<uint>>();
        public readonly Dictionary<int, ImageMetaData<long>> LongMeta = new Dictionary<int, ImageMetaData<long>>();
        public readonly Dictionary<int, ImageMetaData<ulong>> UlongMeta = new Dictionary<int, ImageMetaData<ulong>>();

        /// <summary>Drops the image data and the metadata, so the configuration is not written twice.</summary>
        public void Reset()
        {
            // Path, size, bit depth, channel count and compression are left untouched, so the same
            // object can be refilled with the next frame's pixels and tags.
            this.RawSingleChannelData1D = null;
            this.RawSingleChannelData2D = null;
            this.RawMultiChannelData = null;
            this.StringMeta.Clear();
            this.ByteMeta.Clear();
            this.ShortMeta.Clear();
            this.UshortMeta.Clear();
            this.IntMeta.Clear();
            this.UintMeta.Clear();
            this.LongMeta.Clear();
            this.UlongMeta.Clear();
        }
    }

    public enum IMAGE_COMPRESSION_ALG
    {
        IMAGE_COMPRESSION_NONE,
        DELTA,
        PACKBITS
    }

    /// <summary>Standard TIFF tags the loader reads and the private tags of TELDEVIA images.</summary>
    public enum TELDEVIA_TIFF_TAG
    {
        TIFFTAG_IMAGEWIDTH = 256,
        TIFFTAG_IMAGELENGTH = 257,
        TIFFTAG_BITSPERSAMPLE = 258,
        TIFFTAG_SAMPLESPERPIXEL = 277,
        /// <summary>
        /// TIFFTAG_SIGNIFICANT_BITS and TIFFTAG_START share 32768, so a value of 32768 cannot tell
        /// them apart, and its ToString may give either name.
        /// </summary>
        TIFFTAG_SIGNIFICANT_BITS = 32768,
        TIFFTAG_START = 32768,
        TIFFTAG_VERSION = 32769,
        TIFFTAG_BINNING_X = 32770,
        TIFFTAG_BINNING_Y = 32771,
        TIFFTAG_ROI_ORIGIN_X = 32772,
        TIFFTAG_ROI_ORIGIN_Y = 32773,
        TIFFTAG_ROI_PIXELS_X = 32774,
        TIFFTAG_ROI_PIXELS_Y = 32775,
        TIFFTAG_EXPOSURE = 32776,
        TIFFTAG_PIXEL_CLOCK = 32777,
        TIFFTAG_NUM_TAPS = 32778,
        TIFFTAG_FRAME_NUMBER = 32779,
        TIFFTAG_POLARIZATION_IMAGE_TYPE = 32780,
        TIFFTAG_TIME_STAMP_NS_HIGH_BITS = 32781,
        TIFFTAG_TIME_STAMP_NS_LOW_BITS = 32782
    }

    public enum FileFormat
    {
        eBmp,
        eTiff,
        eJpg
    }

    public class Range<T>
    {
        /// <summary>
        /// The simulated camera returns Range(0, 0) for a feature it lacks, so a missing feature
        /// shows as both bounds zero.
        /// </summary>
        public Range(T min, T max)
        {
            this.Minimum = min;
            this.Maximum = max;
        }

        public T Minimum { get; }
        public T Maximum { get; }
    }
}
