// Device stand-in: a simulated camera implementing ITLCamera. It keeps every value set on it,
// reports fixed ranges, has or lacks each optional feature as its constructor says, and answers
// GetROIRange from its sensor size and the current binning.
using System;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.TLCameraInterfaces;

namespace SimulatedCamera
{
    [Flags]
    public enum CameraFeatures
    {
        None = 0,
        Gain = 1,
        BlackLevel = 2,
        HotPixelCorrection = 4,
        FrameRateControl = 8,
        Cooling = 16,
        AdjustableCooling = 32,
        LED = 64,
        Taps = 128,
        NIRBoost = 256,
        DataRates = 512,
        All = 1023
    }

    public class SimulatedCamera : ITLCamera
    {
        /// <summary>The smallest ROI side the simulated sensor allows, in binned pixels.</summary>
        private const uint minimumRoiSize_pixels = 32;
        private readonly CameraFeatures features;
        private readonly uint sensorWidth_pixels;
        private readonly uint sensorHeight_pixels;

        public SimulatedCamera(string model, uint sensorWidth_pixels, uint sensorHeight_pixels, CameraFeatures features)
        {
            this.Model = model;
            this.sensorWidth_pixels = sensorWidth_pixels;
            this.sensorHeight_pixels = sensorHeight_pixels;
            this.features = features;
            this.ROIAndBin = new ROIAndBin { ROIWidth_pixels = sensorWidth_pixels, ROIHeight_pixels = sensorHeight_pixels, BinX = 1, BinY = 1 };
        }

        private bool Has(CameraFeatures feature) => (this.features & feature) == feature;

        private Range<uint> RangeIf(CameraFeatures feature, uint min, uint max) => this.Has(feature) ? new Range<uint>(min, max) : new Range<uint>(0, 0);

        public string Model { get; }
        public uint ExposureTime_us { get; set; } = 10000;
        public Range<uint> ExposureTimeRange_us { get; } = new Range<uint>(64, 10000000);
        public uint Gain { get; set; }
        public Range<uint> GainRange => this.RangeIf(CameraFeatures.Gain, 0, 480);
        public uint BlackLevel { get; set; }
        public Range<uint> BlackLevelRange => this.RangeIf(CameraFeatures.BlackLevel, 0, 100);
        public ROIAndBin ROIAndBin { get; set; }
        public Range<uint> BinXRange { get; } = new Range<uint>(1, 16);
        public Range<uint> BinYRange { get; } = new Range<uint>(1, 16);
        public uint FramesPerTrigger_zeroForUnlimited { get; set; }
        public bool IsHotPixelCorrectionEnabled { get; set; }
        public uint HotPixelCorrectionThreshold { get; set; } = 655;
        public Range<uint> HotPixelCorrectionThresholdRange => this.RangeIf(CameraFeatures.HotPixelCorrection, 1, 65535);
        public bool IsFrameRateControlEnabled { get; set; }
        public int FrameRateControlValue_fps { get; set; } = 30000;
        public Range<int> FrameRateControlValueRange_fps => this.Has(CameraFeatures.FrameRateControl) ? new Range<int>(1000, 60000) : new Range<int>(0, 0);
        public bool IsCoolingSupported => this.Has(CameraFeatures.Cooling);
        public bool IsCoolingAdjustable => this.Has(CameraFeatures.AdjustableCooling);
        public bool IsCoolingEnabled { get; set; } = true;
        public bool IsLEDSupported => this.Has(CameraFeatures.LED);
        public bool IsLEDOn { get; set; }
        public Taps Taps { get; set; } = Taps.One;
        public bool IsTapBalanceEnabled { get; set; }
        public bool GetIsTapsSupported(Taps taps) => taps == Taps.One || this.Has(CameraFeatures.Taps);
        public bool IsNIRBoostSupported => this.Has(CameraFeatures.NIRBoost);
        public bool IsNIRBoostEnabled { get; set; }
        public DataRate DataRate { get; set; } = DataRate.ReadoutOptimized;
        public bool GetIsDataRateSupported(DataRate dataRate) => this.Has(CameraFeatures.DataRates);

        /// <summary>
        /// Origins run from 0 up to the last position that still fits the smallest ROI, and the
        /// width and height limits are the last binned column and row, both inclusive.
        /// </summary>
        public void GetROIRange(out uint roiOriginXMin_pixels, out uint roiWidthMin_pixels, out uint roiOriginYMin_pixels, out uint roiHeightMin_pixels,
            out uint roiOriginXMax_pixels, out uint roiWidthMax_pixels, out uint roiOriginYMax_pixels, out uint roiHeightMax_pixels)
        {
            uint binnedWidth_pixels = this.sensorWidth_pixels / this.ROIAndBin.BinX;
            uint binnedHeight_pixels = this.sensorHeight_pixels / this.ROIAndBin.BinY;
            roiOriginXMin_pixels = 0;
            roiOriginYMin_pixels = 0;
            roiWidthMin_pixels = minimumRoiSize_pixels - 1;
            roiHeightMin_pixels = minimumRoiSize_pixels - 1;
            roiOriginXMax_pixels = binnedWidth_pixels - minimumRoiSize_pixels;
            roiOriginYMax_pixels = binnedHeight_pixels - minimumRoiSize_pixels;
            roiWidthMax_pixels = binnedWidth_pixels - 1;
            roiHeightMax_pixels = binnedHeight_pixels - 1;
        }
    }
}
