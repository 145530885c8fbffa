/*
 * Checks the round trip between a simulated camera and a settings dictionary.
 * SaveCameraSettingsIntoDictionary writes the camera's values under named keys, and
 * LoadCameraSettingsFromDictionary puts a dictionary's values back into a camera, clamped to that
 * camera's ranges. Each camera is built with a feature set, so a camera with every feature can be
 * compared with one that has none to see which keys are written and which values are left
 * untouched. The last argument of the load call decides whether binning is taken from the
 * dictionary, as the binning test shows.
 */
using SimulatedCamera;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.Settings;
using Thorlabs.TELDEVIA.TLCameraInterfaces;
using Xunit;
using static Thorlabs.TELDEVIA.TLCameraSettings.SaveAndLoadCameraSettingsIntoDictionary;
using Camera = SimulatedCamera.SimulatedCamera;

public class CameraSettingsTests
{
    /// <summary>
    /// Builds a fresh 1920 x 1080 camera with every feature for each use, so every optional key is
    /// written and no state carries from one test to the next.
    /// </summary>
    static Camera Full() => new Camera("CS2100M", 1920, 1080, CameraFeatures.All);

    [Fact]
    public void SaveWritesAKeyForEachSupportedSetting()
    {
        var camera = Full();
        camera.ExposureTime_us = 2500;
        camera.Gain = 12;
        // The control value is given in thousandths of a frame per second: 30500 is saved as 30.5
        // under FrameRateControlValue_fps.
        camera.FrameRateControlValue_fps = 30500;
        camera.Taps = Taps.Two;
        ISettingDictionary saved = SaveCameraSettingsIntoDictionary(camera);
        Assert.Equal("CS2100M", saved.GetAsString("Model", null));
        Assert.Equal(2500u, saved.GetAsUInt("ExposureTime_us", 0));
        Assert.Equal(12u, saved.GetAsUInt("Gain", 0));
        Assert.Equal(30.5, saved.GetAsDouble("FrameRateControlValue_fps", 0));
        Assert.Equal(Taps.Two, saved.GetAsEnum("Taps", Taps.One));
        // These keys are only checked for presence; their values are whatever the simulated camera
        // starts with.
        foreach (string key in new[] { "BlackLevel", "IsHotPixelCorrectionEnabled", "HotPixelCorrectionThreshold", "IsFrameRateControlEnabled", "IsCoolingEnabled", "IsLEDOn", "IsTapBalanceEnabled", "IsNIRBoostEnabled", "DataRate", "BinX", "ROIWidth_pixels" })
        {
            Assert.True(saved.ContainsKey(key), key);
        }
    }

    [Fact]
    public void SaveLeavesOutWhatTheCameraLacks()
    {
        // With CameraFeatures.None every optional key is left out, but exposure time is still
        // written for a camera with no features.
        ISettingDictionary saved = SaveCameraSettingsIntoDictionary(new Camera("Plain", 640, 480, CameraFeatures.None));
        foreach (string key in new[] { "Gain", "BlackLevel", "IsHotPixelCorrectionEnabled", "HotPixelCorrectionThreshold", "IsFrameRateControlEnabled", "FrameRateControlValue_fps", "IsCoolingEnabled", "IsLEDOn", "Taps", "IsTapBalanceEnabled", "IsNIRBoostEnabled", "DataRate" })
        {
            Assert.False(saved.ContainsKey(key), key);
        }
        Assert.True(saved.ContainsKey("ExposureTime_us"));
    }

    [Fact]
    public void LoadPutsSavedSettingsIntoAnotherCamera()
    {
        var source = Full();
        source.ExposureTime_us = 4000;
        source.Gain = 100;
        source.ROIAndBin = new ROIAndBin { ROIOriginX_pixels = 10, ROIOriginY_pixels = 20, ROIWidth_pixels = 300, ROIHeight_pixels = 200, BinX = 2, BinY = 2 };
        source.IsLEDOn = true;
        source.DataRate = DataRate.HDR;
        var target = Full();
        // Saving one full camera and loading into a second copies the values across; true keeps
        // the binning from the dictionary.
        LoadCameraSettingsFromDictionary(target, SaveCameraSettingsIntoDictionary(source), true);
        Assert.Equal((4000u, 100u, true, DataRate.HDR), (target.ExposureTime_us, target.Gain, target.IsLEDOn, target.DataRate));
        Assert.Equal(source.ROIAndBin, target.ROIAndBin);
        // 30000 is 30 fps in thousandths; the source's control value was never set, and the target
        // is expected to hold that same value after the load.
        Assert.Equal(30000, target.FrameRateControlValue_fps);
    }

    [Fact]
    public void LoadClampsToTheCameraRanges()
    {
        // Out-of-range values are clamped, not rejected: exposure 1 rises to 64, gain 1000 falls
        // to 480, black level 5000 to 100, threshold 0 rises to 1, and 99.5 fps falls to 60000,
        // which is 60 fps.
        var settings = new SettingDictionary();
        settings.SetAsUInt("ExposureTime_us", 1);
        settings.SetAsUInt("Gain", 1000);
        settings.SetAsUInt("BlackLevel", 5000);
        settings.SetAsUInt("HotPixelCorrectionThreshold", 0);
        settings.SetAsDouble("FrameRateControlValue_fps", 99.5);
        var camera = Full();
        LoadCameraSettingsFromDictionary(camera, settings, true);
        Assert.Equal((64u, 480u, 100u, 1u, 60000), (camera.ExposureTime_us, camera.Gain, camera.BlackLevel, camera.HotPixelCorrectionThreshold, camera.FrameRateControlValue_fps));

        // The other extremes on the same dictionary: 20000000 us falls to 10000000, and 0.5 fps
        // rises to 1000, so this camera's frame rate runs from 1 to 60 fps.
        settings.SetAsUInt("ExposureTime_us", 20000000);
        settings.SetAsUInt("Gain", 10);
        settings.SetAsDouble("FrameRateControlValue_fps", 0.5);
        LoadCameraSettingsFromDictionary(camera, settings, true);
        Assert.Equal((10000000u, 10u, 1000), (camera.ExposureTime_us, camera.Gain, camera.FrameRateControlValue_fps));

        // A camera that lacks gain and black level ignores those keys, so both stay at 0 even
        // though the dictionary holds values for them.
        var noGain = new Camera("Plain", 640, 480, CameraFeatures.None);
        LoadCameraSettingsFromDictionary(noGain, settings, true);
        Assert.Equal((0u, 0u), (noGain.Gain, noGain.BlackLevel));
    }

    [Fact]
    public void BinningIsKeptClampedOnlyForUnprocessedDataAndBoundsTheRoi()
    {
        var settings = new SettingDictionary();
        // BinX 32 is above the allowed range and BinY 0 below it, so they end up as 16 and 1; the
        // ROI is then bounded by the binned sensor, not by the full one.
        settings.SetAsUInt("BinX", 32);
        settings.SetAsUInt("BinY", 0);
        settings.SetAsUInt("ROIOriginX_pixels", 5000);
        settings.SetAsUInt("ROIOriginY_pixels", 7);
        settings.SetAsUInt("ROIWidth_pixels", 5000);
        settings.SetAsUInt("ROIHeight_pixels", 5000);
        var camera = Full();
        LoadCameraSettingsFromDictionary(camera, settings, true);
        // Binning 16 x 1 leaves 120 x 1080 binned pixels: origins up to 119, sizes up to 120.
        Assert.Equal(new ROIAndBin { BinX = 16, BinY = 1, ROIOriginX_pixels = 119, ROIOriginY_pixels = 7, ROIWidth_pixels = 120, ROIHeight_pixels = 1080 }, camera.ROIAndBin);

        var processed = Full();
        // With false the binning is reset to 1 x 1 rather than read, so the ROI is bounded by the
        // full 1920 pixel width: origin 1919, width 1920.
        LoadCameraSettingsFromDictionary(processed, settings, false);
        Assert.Equal((1u, 1u, 1919u, 1920u), (processed.ROIAndBin.BinX, processed.ROIAndBin.BinY, processed.ROIAndBin.ROIOriginX_pixels, processed.ROIAndBin.ROIWidth_pixels));
    }

    [Fact]
    public void MissingKeysGetTheDefaults()
    {
        var camera = Full();
        camera.IsCoolingEnabled = true;
        camera.Taps = Taps.Two;
        camera.ExposureTime_us = 1234;
        camera.DataRate = DataRate.Globe;
        // An empty dictionary gives defaults for the missing flags and enums (LED on, one tap,
        // cooling off), while exposure time keeps its 1234.
        LoadCameraSettingsFromDictionary(camera, new SettingDictionary(), true);
        // With no data rate stored the camera keeps its own.
        Assert.Equal((true, Taps.One, DataRate.Globe, false, 1234u), (camera.IsLEDOn, camera.Taps, camera.DataRate, camera.IsCoolingEnabled, camera.ExposureTime_us));

        // A camera whose only feature is Cooling still reports cooling as enabled after a load
        // with no cooling key, so the default of off is not applied to it.
        var fixedCooling = new Camera("Cooled", 640, 480, CameraFeatures.Cooling);
        LoadCameraSettingsFromDictionary(fixedCooling, new SettingDictionary(), true);
        Assert.True(fixedCooling.IsCoolingEnabled);
    }
}
