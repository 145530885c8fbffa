using System;
using System.Linq;
using Thorlabs.TELDEVIA.TLCameraInterfaces;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.Settings;
namespace Thorlabs.TELDEVIA.TLCameraSettings
{
    /// <summary>
    /// SaveAndLoadCameraSettingsIntoDictionary is a class that has two public static
    /// functions that allow you to save a set of camera settings to a setting
    /// dictionary (ISettingDictionary) and to then load those settings back 
    /// into a camera.
    /// </summary>
    public static class SaveAndLoadCameraSettingsIntoDictionary
    {
        //---------------------------------------------------------------------
        //  PUBLIC METHODS
        //---------------------------------------------------------------------

        /// <summary>
        /// Save the camera's current settings to a dictionary.
        /// </summary>
        /// <param name="camera"> The camera whose settings should be saved. </param>
        /// <returns> The settings dictionary that settings were saved to. </returns>
        public static ISettingDictionary SaveCameraSettingsIntoDictionary(ITLCamera camera)
        {
            // Keys are only written for features the camera reports as supported. Loading treats a
            // missing key as "leave unchanged" for most settings.
            SettingDictionary cameraSettings = new SettingDictionary();

            //
            // Get the camera's model name
            //

            cameraSettings.SetAsString("Model", camera.Model);

            //
            // Read current exposure time
            //

            cameraSettings.SetAsUInt("ExposureTime_us", camera.ExposureTime_us);

            // 
            // Read gain if supported
            //

            if (camera.GainRange.Maximum != 0)
            {
                // A gain maximum of 0 marks gain as unsupported, so the key is left out and
                // loading skips it.
                cameraSettings.SetAsUInt("Gain", camera.Gain);
            }

            // 
            // Read black level if supported
            //

            if (camera.BlackLevelRange.Maximum != 0)
            {
                cameraSettings.SetAsUInt("BlackLevel", camera.BlackLevel);
            }

            //
            // Read image ROI and binning settings
            //

            cameraSettings.SetAsUInt("ROIOriginX_pixels", camera.ROIAndBin.ROIOriginX_pixels);
            cameraSettings.SetAsUInt("ROIOriginY_pixels", camera.ROIAndBin.ROIOriginY_pixels);
            cameraSettings.SetAsUInt("ROIWidth_pixels", camera.ROIAndBin.ROIWidth_pixels);
            cameraSettings.SetAsUInt("ROIHeight_pixels", camera.ROIAndBin.ROIHeight_pixels);

            cameraSettings.SetAsUInt("BinX", camera.ROIAndBin.BinX);
            cameraSettings.SetAsUInt("BinY", camera.ROIAndBin.BinY);

            // 
            // Read frames per trigger
            //

            cameraSettings.SetAsUInt("FramesPerTrigger_zeroForUnlimited", camera.FramesPerTrigger_zeroForUnlimited);

            // 
            // Read hot pixel correction settings if supported
            //

            if (camera.HotPixelCorrectionThresholdRange.Maximum != 0)
            {
                // Both hot pixel keys are written only when the threshold range maximum is
                // non-zero.
                cameraSettings.SetAsBool("IsHotPixelCorrectionEnabled", camera.IsHotPixelCorrectionEnabled);
                cameraSettings.SetAsUInt("HotPixelCorrectionThreshold", camera.HotPixelCorrectionThreshold);
            }

            //
            // Read Frame rate control settings if supported
            //

            if (camera.FrameRateControlValueRange_fps.Maximum != 0)
            {
                cameraSettings.SetAsBool("IsFrameRateControlEnabled", camera.IsFrameRateControlEnabled);

                // Save as Hz
                cameraSettings.SetAsDouble("FrameRateControlValue_fps", camera.FrameRateControlValue_fps / 1000.0);
            }


            // 
            // Read if cooling is supported, and if so - the cooling setting
            //

            if (camera.IsCoolingSupported)
            {
                cameraSettings.SetAsBool("IsCoolingEnabled", camera.IsCoolingEnabled);
            }

            // 
            // Read if LED is supported, and if so - if the LED is on
            //

            if (camera.IsLEDSupported)
            {
                cameraSettings.SetAsBool("IsLEDOn", camera.IsLEDOn);
            }

            // 
            // Read if taps are supported, and if so - the taps setting
            //

            if (camera.GetIsTapsSupported(Taps.Two))
            {
                // Support for two taps is the test for whether taps are configurable at all. Load
                // uses the same test.
                cameraSettings.SetAsEnum("Taps", camera.Taps);
                cameraSettings.SetAsBool("IsTapBalanceEnabled", camera.IsTapBalanceEnabled);
            }

            // 
            // Read if NIR Boost is supported, and if so - the NIR Boost setting
            //

            if (camera.IsNIRBoostSupported)
            {
                cameraSettings.SetAsBool("IsNIRBoostEnabled", camera.IsNIRBoostEnabled);
            }

            // 
            // Read if data is supported, and if so - the data rate setting
            //

            if (camera.GetIsDataRateSupported(DataRate.FPSOptimized) || camera.GetIsDataRateSupported(DataRate.Globe)
                || camera.GetIsDataRateSupported(DataRate.HDR) || camera.GetIsDataRateSupported(DataRate.ReadoutOptimized))
            {
                // This check must match the one used when loading, or a saved rate could be
                // skipped or an unsupported default applied.
                cameraSettings.SetAsEnum("DataRate", camera.DataRate);
            }

            //
            // Return thre cameraSettings dictionary
            //

            return cameraSettings;
        }

        /// <summary>
        /// Load camera settings from a dictionary into a camera
        /// </summary>
        /// <param name="camera"> The camera who's settings should be set. </param>
        /// <param name="cameraSettings"> The settings that will be applied to the camera. </param>
        /// <param name="isUnprocessed"> A boolean indicates whether data from the playback is 
        /// proccessed or unproccessesed. True for unprocessed frames, false for processed frames. </param>
        public static void LoadCameraSettingsFromDictionary(ITLCamera camera, ISettingDictionary cameraSettings, bool isUnprocessed)
        {

            // 
            // Set exposure time using function that will not throw exceptions
            //

            if (cameraSettings.ContainsKey("ExposureTime_us"))
            {
                // Values outside the camera's current exposure range are clamped to the nearest
                // limit rather than rejected. The 30000 fallback applies only when the key exists
                // but cannot be read as a uint.
                uint exposure_us = cameraSettings.GetAsUInt("ExposureTime_us", 30000);
                if (exposure_us > camera.ExposureTimeRange_us.Maximum)
                {
                    camera.ExposureTime_us = camera.ExposureTimeRange_us.Maximum;
                }
                else if (exposure_us < camera.ExposureTimeRange_us.Minimum)
                {
                    camera.ExposureTime_us = camera.ExposureTimeRange_us.Minimum;
                }
                else
                {
                    camera.ExposureTime_us = exposure_us;
                }
            }

            // 
            // Set gain time using safe function that will not throw exceptions
            //

            if (cameraSettings.ContainsKey("Gain"))
            {
                uint gain = cameraSettings.GetAsUInt("Gain", 0);
                // A GainRange maximum of 0 is treated as "gain not supported", so a stored gain is
                // ignored on such a camera.
                if (camera.GainRange.Maximum != 0)
                {
                    if (gain > camera.GainRange.Maximum)
                    {
                        camera.Gain = camera.GainRange.Maximum;
                    }
                    else if (gain < camera.GainRange.Minimum)
                    {
                        camera.Gain = camera.GainRange.Minimum;
                    }
                    else
                    {
                        camera.Gain = gain;
                    }
                }
            }

            // 
            // Set black level using safe function that will not throw exceptions
            //

            if (cameraSettings.ContainsKey("BlackLevel"))
            {
                uint blackLevel = cameraSettings.GetAsUInt("BlackLevel", 0);
                // As with gain, black level is clamped to BlackLevelRange once the feature is
                // present.
                if (camera.BlackLevelRange.Maximum != 0)
                {
                    camera.BlackLevel = Math.Min(Math.Max(blackLevel, camera.BlackLevelRange.Minimum), camera.BlackLevelRange.Maximum);
                }
            }

            //
            // Set binning factors using safe functions that will not throw exceptions
            // Since data is unbinned, this will only read the values and not set them. Setting BinX and BinY to 1.
            //

            // Get binning settings.
            TLCameraInterfaces.ROIAndBin roiAndBin = camera.ROIAndBin;

            // Binning is written into the camera before the ROI ranges are read, so GetROIRange
            // reports limits for the new binning. Swapping the two blocks would clamp the ROI
            // against the old binning.
            if(cameraSettings.ContainsKey("BinX"))
            {
                uint binX = cameraSettings.GetAsUInt("BinX", 1);
                // Unprocessed data keeps its saved binning, clamped to the camera's range.
                // Processed playback data is always reset to a factor of 1.
                if(isUnprocessed)
                {
                    if (binX > camera.BinXRange.Maximum)
                    {
                        roiAndBin.BinX = camera.BinXRange.Maximum;
                    }
                    else if (binX < camera.BinXRange.Minimum)
                    {
                        roiAndBin.BinX = camera.BinXRange.Minimum;
                    }
                    else
                    {
                        roiAndBin.BinX = binX;
                    }
                }
                else
                {
                    // Data is always with binning factor 1
                    roiAndBin.BinX = 1;
                }
            }
            

            if (cameraSettings.ContainsKey("BinY"))
            {
                uint binY = cameraSettings.GetAsUInt("BinY", 1);
                if (isUnprocessed)
                {
                    if (binY > camera.BinYRange.Maximum)
                    {
                        roiAndBin.BinY = camera.BinYRange.Maximum;
                    }
                    else if (binY < camera.BinYRange.Minimum)
                    {
                        roiAndBin.BinY = camera.BinYRange.Minimum;
                    }
                    else
                    {
                        roiAndBin.BinY = binY;
                    }
                }
                else
                {
                    // Data is always with binning factor 1
                    roiAndBin.BinY = 1;
                }
                
            }

            // Update binning settings in the camera object
            camera.ROIAndBin = roiAndBin;

            //
            // Set ROI using a safe function that will not throw exceptions
            //

            camera.GetROIRange(out uint roiOriginXMin_pixels, out uint roiWidthMin_pixels, out uint roiOriginYMin_pixels, 
                out uint roiHeightMin_pixels, out uint roiOriginXMax_pixels, out uint roiWidthMax_pixels, 
                out uint roiOriginYMax_pixels, out uint roiHeightMax_pixels);

            // Both ranges are built from GetROIRange's limits, with +1 because those limits are
            // inclusive. The clamps below use only each Maximum: an origin above Maximum - 1 is
            // pulled to Maximum - 1, and a width or height above Maximum is pulled to Maximum.
            // Example: roiWidthMax_pixels 2447 and roiOriginXMin_pixels 0 give a maximum width of
            // 2448 and a largest origin of 2447. The sums run in uint before the cast to int.
            Range<int> potentialWidthBinned_pixels = new Range<int>((int)(roiWidthMax_pixels - roiWidthMin_pixels)+ 1,
                                                                    (int)(roiWidthMax_pixels - roiOriginXMin_pixels) + 1);

            // Same construction for the vertical axis, from the height and Y origin limits.
            Range<int> potentialHeightBinned_pixels = new Range<int>((int)(roiHeightMax_pixels - roiHeightMin_pixels) + 1,
                                                                    (int)(roiHeightMax_pixels - roiOriginYMin_pixels) + 1);

            if (cameraSettings.ContainsKey("ROIOriginX_pixels"))
            {
                uint xOrigin = cameraSettings.GetAsUInt("ROIOriginX_pixels", 0);
                // Handle case of data not with pixelbinning factor 1.
                if (xOrigin > potentialWidthBinned_pixels.Maximum - 1)
                {
                    roiAndBin.ROIOriginX_pixels = (uint)(potentialWidthBinned_pixels.Maximum - 1);
                }
                else
                {
                    roiAndBin.ROIOriginX_pixels = xOrigin;
                }
            }

            if (cameraSettings.ContainsKey("ROIOriginY_pixels"))
            {
                uint yOrigin = cameraSettings.GetAsUInt("ROIOriginY_pixels", 0);
                // Handle case of data not with pixelbinning factor 1.
                if (yOrigin > potentialHeightBinned_pixels.Maximum - 1)
                {
                    roiAndBin.ROIOriginY_pixels = (uint)(potentialHeightBinned_pixels.Maximum - 1);
                }
                else
                {
                    roiAndBin.ROIOriginY_pixels = yOrigin;
                }
            }

            if (cameraSettings.ContainsKey("ROIWidth_pixels"))
            {
                uint width = cameraSettings.GetAsUInt("ROIWidth_pixels", 0);

                // Handle case of data not with pixelbinning factor 1.
                if (width > potentialWidthBinned_pixels.Maximum)
                {
                    roiAndBin.ROIWidth_pixels = (uint)potentialWidthBinned_pixels.Maximum;
                }
                else
                {
                    roiAndBin.ROIWidth_pixels = width;
                }
            }

            if (cameraSettings.ContainsKey("ROIHeight_pixels"))
            {
                uint height = cameraSettings.GetAsUInt("ROIHeight_pixels", 0);

                // Handle case of data not with pixelbinning factor 1.
                if (height > potentialHeightBinned_pixels.Maximum)
                {
                    roiAndBin.ROIHeight_pixels = (uint)potentialHeightBinned_pixels.Maximum;
                }
                else
                {
                    roiAndBin.ROIHeight_pixels = height;
                }
            }

            // Update binning settings in the camera object
            camera.ROIAndBin = roiAndBin;

            //
            // Set frames per trigger using safe function that will not throw if invalid value
            //

            if (cameraSettings.ContainsKey("FramesPerTrigger_zeroForUnlimited"))
            {
                uint framesPerTrigger = cameraSettings.GetAsUInt("FramesPerTrigger_zeroForUnlimited", 1);
                // Zero means unlimited frames per trigger, as the key name states. The value is
                // passed through without a range check.
                camera.FramesPerTrigger_zeroForUnlimited = framesPerTrigger;
            }

            // 
            // Use safe function to set hot pixel correction setting (if supported)
            //

            if (cameraSettings.ContainsKey("IsHotPixelCorrectionEnabled"))
            {
                // The enable flag is applied whenever the key is present. There is no check of
                // HotPixelCorrectionThresholdRange here, unlike the save side.
                camera.IsHotPixelCorrectionEnabled = cameraSettings.GetAsBool("IsHotPixelCorrectionEnabled", false);
            }

            if (cameraSettings.ContainsKey("HotPixelCorrectionThreshold"))
            {
                // The stored threshold is clamped to the camera's range. The fallback of 80
                // applies only when the key exists but cannot be read.
                uint hotPixelThreshold = cameraSettings.GetAsUInt("HotPixelCorrectionThreshold", 80);

                if (hotPixelThreshold > camera.HotPixelCorrectionThresholdRange.Maximum)
                {
                    camera.HotPixelCorrectionThreshold = camera.HotPixelCorrectionThresholdRange.Maximum;
                }
                else if (hotPixelThreshold < camera.HotPixelCorrectionThresholdRange.Minimum)
                {
                    camera.HotPixelCorrectionThreshold = camera.HotPixelCorrectionThresholdRange.Minimum;
                }
                else
                {
                    camera.HotPixelCorrectionThreshold = hotPixelThreshold;
                }
            }

            //
            // Use safe function to set the frame rate control settings
            //

            if (cameraSettings.ContainsKey("IsFrameRateControlEnabled"))
            {
                // The enable flag is applied whenever the key is present, with no feature check.
                camera.IsFrameRateControlEnabled = cameraSettings.GetAsBool("IsFrameRateControlEnabled", false);
            }

            if (cameraSettings.ContainsKey("FrameRateControlValue_fps"))
            {
                // The saved value was divided by 1000 on save, so it is multiplied back here.
                // Example: 30.5 is stored and becomes 30500. The cast to int truncates any
                // fraction. The fallback is the range Maximum, which would also be multiplied by
                // 1000, but it is only reached when the key exists and cannot be read as a double.
                int frameRate_fps = (int) (cameraSettings.GetAsDouble("FrameRateControlValue_fps", camera.FrameRateControlValueRange_fps.Maximum) * 1000.0);

                if (frameRate_fps > camera.FrameRateControlValueRange_fps.Maximum)
                {
                    camera.FrameRateControlValue_fps = camera.FrameRateControlValueRange_fps.Maximum;
                }
                else if (frameRate_fps < camera.FrameRateControlValueRange_fps.Minimum)
                {
                    camera.FrameRateControlValue_fps = camera.FrameRateControlValueRange_fps.Minimum;
                }
                else
                {
                    camera.FrameRateControlValue_fps = frameRate_fps;
                }

            }

            //
            // Use safe function to set the cooling if supported
            //

            // Cooling is a bit special due to existing cameras that does not support disabling cooling
            if (camera.IsCoolingSupported && camera.IsCoolingAdjustable)
            {
                // The enable flag is only set on cameras that both support and allow adjusting
                // cooling. A missing key turns cooling off, because the default is false.
                bool isCoolingEnabled = cameraSettings.GetAsBool("IsCoolingEnabled", false);
                camera.IsCoolingEnabled = isCoolingEnabled;
            }

            //
            // Use safe function to set the taps if supported
            //

            if (camera.GetIsTapsSupported(Taps.Two))
            {
                // The Taps.Two support check is the gate for both taps and tap balance. The
                // defaults Taps.One and false are used when the keys are absent.
                camera.IsTapBalanceEnabled = cameraSettings.GetAsBool("IsTapBalanceEnabled", false);
                Taps taps = cameraSettings.GetAsEnum<Taps>("Taps", Taps.One);
                camera.Taps = taps;
            }

            //
            // Use safe function to set the LED setting if supported
            //

            if (camera.IsLEDSupported)
            {
                // When the key is missing, a supported LED is turned on, because the default is
                // true.
                camera.IsLEDOn = cameraSettings.GetAsBool("IsLEDOn", true);
            }

            //
            // Use safe function to set the NIR Boost setting if supported
            //

            if (camera.IsNIRBoostSupported)
            {
                camera.IsNIRBoostEnabled = cameraSettings.GetAsBool("IsNIRBoostEnabled", false);
            }

            //
            // Use safe function to set the data rate setting if supported
            //

            if (camera.GetIsDataRateSupported(DataRate.FPSOptimized) || camera.GetIsDataRateSupported(DataRate.Globe)
                || camera.GetIsDataRateSupported(DataRate.HDR) || camera.GetIsDataRateSupported(DataRate.ReadoutOptimized))
            {
                // This is entered if any of the four data rates is supported. When the key is
                // absent, the camera keeps its current data rate.
                DataRate dataRate = cameraSettings.GetAsEnum<DataRate>("DataRate", camera.DataRate);
                camera.DataRate = dataRate;
            }
        }
    }
}
