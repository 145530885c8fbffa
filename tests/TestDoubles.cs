/*
 * Test doubles shared by the test classes: a reporter that keeps what it is told, a frame of raw
 * 16-bit samples that can turn itself into a bitmap, and a helper that makes an empty temp folder.
 * The assembly attribute makes the whole test run serial.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.ImageDataInterfaces;
using Xunit;

// PluginEvents is static and Windows Forms wants one thread: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Records what a library reports.</summary>
class RecordingReporter : IMessageReporter
{
    /// <summary>
    /// Details are dropped, and a message type hint is put in front of the message, e.g. "Error:
    /// text".
    /// </summary>
    public readonly List<string> Messages = new List<string>();
    public void ReportMessage(string message) => Messages.Add(message);
    public void ReportMessage(string message, string details) => Messages.Add(message);
    public void ReportMessage(string message, string details, MessageTypeHint messageTypeHint) => Messages.Add(messageTypeHint + ": " + message);
}

/// <summary>A small frame as a library's caller hands it in.</summary>
class FrameData : IImageDataUShort1D
{
    public FrameData(int width, int height, int bitDepth, ImageDataFormat format, ushort[] data)
    {
        Width_pixels = width; Height_pixels = height; BitDepth = bitDepth; ImageDataFormat = format; ImageData_monoOrBGR = data;
    }
    public int Width_pixels { get; }
    public int Height_pixels { get; }
    public int BitDepth { get; }
    public ImageDataFormat ImageDataFormat { get; }
    public ushort[] ImageData_monoOrBGR { get; }
    /// <summary>
    /// Each sample is shifted down by BitDepth minus 8, so a 12-bit 4000 becomes 4000 &gt;&gt; 4 =
    /// 250. Colour frames read B, G and R at offsets 0, 1 and 2 of each three-sample pixel. For
    /// grey, channels / 3 is 0, so all three colours read the same sample.
    /// </summary>
    public Bitmap ToBitmap_Format24bppRgb()
    {
        var bitmap = new Bitmap(Width_pixels, Height_pixels, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        int channels = ImageDataFormat == ImageDataFormat.Grayscale ? 1 : 3;
        for (int y = 0; y < Height_pixels; y++)
            for (int x = 0; x < Width_pixels; x++)
            {
                int i = (y * Width_pixels + x) * channels;
                int shift = BitDepth - 8;
                int b = ImageData_monoOrBGR[i] >> shift, g = ImageData_monoOrBGR[i + channels / 3] >> shift, r = ImageData_monoOrBGR[i + 2 * (channels / 3)] >> shift;
                bitmap.SetPixel(x, y, Color.FromArgb(r, g, b));
            }
        return bitmap;
    }
}

static class TempFolder
{
    public static string Make()
    {
        // A GUID in "N" form is 32 hex digits with no hyphens, giving a new folder on each call.
        string folder = Path.Combine(Path.GetTempPath(), "teldevia-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }
}
