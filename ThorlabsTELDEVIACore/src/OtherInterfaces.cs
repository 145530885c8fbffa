/*
 * Declares, across five namespaces, the shape of a frame, the settings a camera exposes, a helper
 * for the application-data folder and the views' message kinds. A frame gives its size, bit depth
 * and layout with a flat array of values, and can render itself as a new 24-bit bitmap. A camera
 * pairs most settings with a Range of allowed values, and has properties and methods that tell
 * which optional features, taps and data rates it has. GetTeldeviaAppDataFolder_createIfNotExist
 * returns a path whose folder exists once it returns.
 */
using System;
using System.Drawing;
using System.IO;
using Thorlabs.TELDEVIA.CoreInterfaces;

namespace Thorlabs.TELDEVIA.ImageDataInterfaces
{
    /// <summary>
    /// Grayscale frames hold one value per pixel and BGR frames three, in blue, green, red order,
    /// which sets the length of ImageData_monoOrBGR.
    /// </summary>
    public enum ImageDataFormat
    {
        Grayscale,
        BGR
    }

    /// <summary>One frame as a flat ushort array: one value a pixel, or B, G, R for each pixel.</summary>
    public interface IImageDataUShort1D
    {
        int Width_pixels { get; }
        int Height_pixels { get; }
        /// <summary>
        /// BitDepth bounds the values: the overlay host's frames report 8 and hold 0 to 255.
        /// </summary>
        int BitDepth { get; }
        ImageDataFormat ImageDataFormat { get; }
        /// <summary>
        /// For BGR data, channel c of pixel (x, y) sits at (y * Width_pixels + x) * 3 + c, as the
        /// overlay host's Frame fills it. A 2 x 1 frame holds 6 values, with its second pixel's red
        /// at index 5.
        /// </summary>
        ushort[] ImageData_monoOrBGR { get; }
        Bitmap ToBitmap_Format24bppRgb();
    }
}

namespace Thorlabs.TELDEVIA.TLCameraInterfaces
{
    public enum Taps
    {
        One,
        Two
    }

    public enum DataRate
    {
        FPSOptimized,
        Globe,
        HDR,
        ReadoutOptimized
    }

    public struct ROIAndBin
    {
        /// <summary>
        /// Origin and size in pixels plus binning factors; the example sets origin 100, 50, size
        /// 640 x 480 and 2 x 2 binning.
        /// </summary>
        public uint ROIOriginX_pixels;
        public uint ROIOriginY_pixels;
        public uint ROIWidth_pixels;
        public uint ROIHeight_pixels;
        public uint BinX;
        public uint BinY;
    }

    /// <summary>A camera's settings, their ranges and which optional features it has.</summary>
    public interface ITLCamera
    {
        string Model { get; }
        uint ExposureTime_us { get; set; }
        Range<uint> ExposureTimeRange_us { get; }
        uint Gain { get; set; }
        Range<uint> GainRange { get; }
        uint BlackLevel { get; set; }
        Range<uint> BlackLevelRange { get; }
        ROIAndBin ROIAndBin { get; set; }
        Range<uint> BinXRange { get; }
        Range<uint> BinYRange { get; }
        uint FramesPerTrigger_zeroForUnlimited { get; set; }
        bool IsHotPixelCorrectionEnabled { get; set; }
        uint HotPixelCorrectionThreshold { get; set; }
        Range<uint> HotPixelCorrectionThresholdRange { get; }
        bool IsFrameRateControlEnabled { get; set; }
        int FrameRateControlValue_fps { get; set; }
        Range<int> FrameRateControlValueRange_fps { get; }
        bool IsCoolingSupported { get; }
        bool IsCoolingAdjustable { get; }
        bool IsCoolingEnabled { get; set; }
        bool IsLEDSupported { get; }
        bool IsLEDOn { get; set; }
        Taps Taps { get; set; }
        bool IsTapBalanceEnabled { get; set; }
        bool GetIsTapsSupported(Taps taps);
        bool IsNIRBoostSupported { get; }
        bool IsNIRBoostEnabled { get; set; }
        DataRate DataRate { get; set; }
        bool GetIsDataRateSupported(DataRate dataRate);
        /// <summary>
        /// The four minima come first and then the four maxima, each in the order origin X, width,
        /// origin Y, height.
        /// </summary>
        void GetROIRange(out uint roiOriginXMin_pixels, out uint roiWidthMin_pixels, out uint roiOriginYMin_pixels, out uint roiHeightMin_pixels,
            out uint roiOriginXMax_pixels, out uint roiWidthMax_pixels, out uint roiOriginYMax_pixels, out uint roiHeightMax_pixels);
    }
}

namespace Thorlabs.TELDEVIA.JallaTroCore
{
    public static class JallaTroUtilities
    {
        /// <summary>The TELDEVIA folder in the user's application-data folder, created when missing.</summary>
        public static string GetTeldeviaAppDataFolder_createIfNotExist()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TELDEVIA");
            // Directory.CreateDirectory does nothing when the folder already exists, so every call
            // returns the same path without error.
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}

namespace Thorlabs.TELDEVIA.JallaTroViews
{
    /// <summary>
    /// MessageReporter has an overload for this enum, and it prints the member name as the
    /// message's kind.
    /// </summary>
    public enum MessageType
    {
        Issue,
        Warning,
        Failure
    }
}
