// The libraries' example: reads a TIFF, writes it again with both TIFF writers, and saves a
// simulated camera's settings to JSON and loads them into a second one.
using System;
using System.IO;
using SimulatedCamera;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.Fenrir;
using Thorlabs.TELDEVIA.LibTiffUtilities;
using Thorlabs.TELDEVIA.Settings;
using Thorlabs.TELDEVIA.TLCameraSettings;

/// <summary>
/// Passed to every writer call; messages with details or a hint go to standard error, and with a
/// hint the line starts with the hint's name.
/// </summary>
class ConsoleReporter : IMessageReporter
{
    public void ReportMessage(string message) { }
    public void ReportMessage(string message, string details) => Console.Error.WriteLine(message);
    public void ReportMessage(string message, string details, MessageTypeHint messageTypeHint) => Console.Error.WriteLine($"{messageTypeHint}: {message}");
}

static class Program
{
    /// <summary>
    /// Exit codes are 2 for wrong arguments and 1 when the TIFF cannot be read or a recording page
    /// is refused. The program returns 0 after all three steps.
    /// </summary>
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: mono LibraryExample.exe <tiff file> <output folder>");
            return 2;
        }
        string tiffPath = args[0], outputFolder = args[1];
        var reporter = new ConsoleReporter();

        // 1. Read the TIFF, every page.
        ITiffImageLoader loader = TiffLoaderFactory.CreateTiffLoader();
        if (!loader.Open(tiffPath))
        {
            Console.Error.WriteLine($"Cannot read '{tiffPath}' as a TIFF file.");
            return 1;
        }
        // The loader gives width and height as long, and they are narrowed to int because
        // ImageWriteConfiguration stores them that way.
        int width = (int)loader.ImageWidth(), height = (int)loader.ImageHeight();
        short bits = loader.BitsPerChannel(), channels = loader.NumColorChannels(), pages = loader.NumDirectories();
        Console.WriteLine($"{tiffPath}: {width} x {height}, {bits} bits, {channels} channel(s), {pages} page(s)");
        // One array per page, filled in page order, each holding what LoadMultiChannelImage
        // returns for that page.
        var pixels = new ushort[pages][];
        for (short page = 0; page < pages; page++)
        {
            // The load on the next line reads the page chosen here.
            loader.SetDirectory(page);
            pixels[page] = loader.LoadMultiChannelImage();
        }
        // Closed once all pages are in memory; the writes below use only the arrays.
        loader.Close();

        // 2. Write the first page as a single image, and every page as a Fenrir recording.
        Directory.CreateDirectory(outputFolder);
        // Every page gets the first page's size, bit depth and channel count. A one-channel page
        // goes to RawSingleChannelData1D and any other page to RawMultiChannelData, so a 3-channel
        // page is written as interleaved data.
        ImageWriteConfiguration Page(string path, ushort[] data)
        {
            var config = new ImageWriteConfiguration { ImageWritePath = path, Width = width, Height = height, BitsPerChannel = bits, ChannelCount = channels };
            if (channels == 1) config.RawSingleChannelData1D = data; else config.RawMultiChannelData = data;
            return config;
        }
        string singlePath = Path.Combine(outputFolder, "first_page.tif");
        // A new writer writes only page 0, as first_page.tif.
        TiffWriterFactory.CreateTiffFileWriter().WriteSingleImage(Page(singlePath, pixels[0]), reporter);
        Console.WriteLine($"wrote {singlePath}");
        // One recorder takes every page through AddWrite with the same path and is finished with a
        // single StopWrite.
        IImageWriter recorder = FenrirTiffWriterFactory.CreateTiffFileWriter();
        foreach (ushort[] page in pixels)
        {
            // The first refused page ends the program with exit code 1.
            if (!recorder.AddWrite(Page(Path.Combine(outputFolder, "recording.tif"), page), reporter))
            {
                return 1;
            }
        }
        recorder.StopWrite(reporter);
        // Prints whatever files in the output folder match recording_*.tif.
        foreach (string file in Directory.GetFiles(outputFolder, "recording_*.tif"))
        {
            Console.WriteLine($"wrote {file}");
        }

        // 3. Camera settings: save into a JSON file, read it back and load it into another camera.
        var camera = new SimulatedCamera.SimulatedCamera("CS2100M", 1920, 1080, CameraFeatures.All) { ExposureTime_us = 2500, Gain = 48 };
        // Together with exposure 2500 and gain 48 set above, these are the values the second
        // camera's printout shows when the save and load carry them over.
        camera.ROIAndBin = new Thorlabs.TELDEVIA.TLCameraInterfaces.ROIAndBin { ROIOriginX_pixels = 100, ROIOriginY_pixels = 50, ROIWidth_pixels = 640, ROIHeight_pixels = 480, BinX = 2, BinY = 2 };
        string settingsPath = Path.Combine(outputFolder, "camera_settings.json");
        // Settings are written into a dictionary opened on the file path, and the indexer replaces
        // any key of the same name.
        ISettingDictionary settingsFile = SettingDictionary.FromFile(settingsPath);
        foreach (var pair in SaveAndLoadCameraSettingsIntoDictionary.SaveCameraSettingsIntoDictionary(camera))
        {
            settingsFile[pair.Key] = pair.Value;
        }
        settingsFile.Save();
        Console.WriteLine($"wrote {settingsPath}");
        var secondCamera = new SimulatedCamera.SimulatedCamera("CS2100M", 1920, 1080, CameraFeatures.All);
        // The second camera starts at exposure 10000 us, gain 0 and a full 1920 x 1080 ROI with 1
        // x 1 binning, so any other value printed came from the file.
        SaveAndLoadCameraSettingsIntoDictionary.LoadCameraSettingsFromDictionary(secondCamera, SettingDictionary.FromFile(settingsPath), true);
        var roi = secondCamera.ROIAndBin;
        Console.WriteLine($"second camera: exposure {secondCamera.ExposureTime_us} us, gain {secondCamera.Gain}, binning {roi.BinX} x {roi.BinY}, ROI {roi.ROIOriginX_pixels},{roi.ROIOriginY_pixels} {roi.ROIWidth_pixels} x {roi.ROIHeight_pixels}");
        return 0;
    }
}
