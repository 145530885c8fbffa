// The host's part for the overlay plug-in: what the camera viewer does for it and no more. Two
// simulated cameras whose frames are the two given images, one plug-in host each; it loads the
// plug-in by path, opens its window, and answers the plug-in's events for its hosts.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SimulatedCamera;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.ImageDataInterfaces;
using Thorlabs.TELDEVIA.JallaTroInterfaces;
using Thorlabs.TELDEVIA.LibTiffUtilities;

/// <summary>A frame as 8-bit B, G, R values, as the host hands it to the libraries.</summary>
class Frame : IImageDataUShort1D
{
    /// <summary>
    /// Kept for ToBitmap_Format24bppRgb, which draws from this bitmap rather than from the
    /// converted values.
    /// </summary>
    private readonly Bitmap bitmap;

    public Frame(Bitmap bitmap)
    {
        this.bitmap = bitmap;
        Width_pixels = bitmap.Width;
        Height_pixels = bitmap.Height;
        // Three values per pixel, so a 315 x 240 image gives 226800 values.
        ImageData_monoOrBGR = new ushort[Width_pixels * Height_pixels * 3];
        // Locking as Format32bppArgb gives four bytes per pixel in blue, green, red, alpha order
        // whatever the file's own format, so one row is Width_pixels * 4 bytes.
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, Width_pixels, Height_pixels), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        var row = new byte[Width_pixels * 4];
        for (int y = 0; y < Height_pixels; y++)
        {
            // Each row is found from Scan0 with the bitmap's Stride, its byte distance between
            // rows, and copied on its own.
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
            for (int x = 0; x < Width_pixels; x++)
            {
                for (int channel = 0; channel < 3; channel++)
                {
                    // Bytes 0 to 2 of each pixel are blue, green and red; alpha is dropped.
                    ImageData_monoOrBGR[(y * Width_pixels + x) * 3 + channel] = row[x * 4 + channel];
                }
            }
        }
        bitmap.UnlockBits(data);
        // Swaps blue and red inside each triple. For i = 3k + j the value comes from index 3k + 2
        // - j, so index 3k takes 3k + 2, index 3k + 2 takes 3k, and green stays.
        ImageData_RGB = ImageData_monoOrBGR.Select((value, i) => ImageData_monoOrBGR[i - i % 3 + 2 - i % 3]).ToArray();
    }

    public int Width_pixels { get; }
    public int Height_pixels { get; }
    public int BitDepth => 8;
    public ImageDataFormat ImageDataFormat => ImageDataFormat.BGR;
    public ushort[] ImageData_monoOrBGR { get; }
    /// <summary>The same values as R, G, B, as a recording's TIFF pages take them.</summary>
    public ushort[] ImageData_RGB { get; }

    /// <summary>
    /// Each call returns a new 24-bit bitmap. The source is drawn at the frame's own size, so the
    /// copy matches it pixel for pixel.
    /// </summary>
    public Bitmap ToBitmap_Format24bppRgb()
    {
        var copy = new Bitmap(Width_pixels, Height_pixels, PixelFormat.Format24bppRgb);
        using (Graphics graphics = Graphics.FromImage(copy))
        {
            graphics.DrawImage(bitmap, 0, 0, Width_pixels, Height_pixels);
        }
        return copy;
    }
}

class ConsoleReporter : IMessageReporter
{
    public void ReportMessage(string message) => Console.Error.WriteLine(message);
    public void ReportMessage(string message, string details) => Console.Error.WriteLine(message);
    public void ReportMessage(string message, string details, MessageTypeHint messageTypeHint) => Console.Error.WriteLine($"{messageTypeHint}: {message}");
}

/// <summary>One simulated camera as a plug-in host; its frames are one image.</summary>
class CameraHost : IPluginHost_v1
{
    /// <summary>
    /// The frame is converted once here and reused for every send. The simulated camera's sensor
    /// takes the image's width and height and has all features.
    /// </summary>
    public CameraHost(string serialNumber, Bitmap image)
    {
        SerialNumber = serialNumber;
        Image = image;
        Frame = new Frame(image);
        Camera = new SimulatedCamera.SimulatedCamera("CS2100M", (uint)image.Width, (uint)image.Height, CameraFeatures.All);
    }

    public string SerialNumber { get; }
    public Bitmap Image { get; }
    public Frame Frame { get; }
    public SimulatedCamera.SimulatedCamera Camera { get; }
    /// <summary>
    /// State the window changes: whether timer ticks send frames, the last frame number sent, the
    /// plug-in's overlay, and an open recording with its path. View is assigned by HostWindow.
    /// </summary>
    public bool VideoRunning;
    public uint FrameNumber;
    public Bitmap Overlay;
    public IImageWriter Recorder;
    public string RecordingPath;
    public PictureBox View;

    /// <summary>
    /// The name is the serial number, SN00001 or SN00002, as Main creates them.
    /// </summary>
    public string HostName() => SerialNumber;
    public PluginHostType HostType() => PluginHostType.TELDEVIA_CAMERA;
}

/// <summary>Shows each camera's latest frame, camera 1 with the plug-in's overlay over it.</summary>
class HostWindow : Form
{
    private readonly CameraHost[] cameras;
    private readonly IMessageReporter reporter = new ConsoleReporter();
    /// <summary>
    /// Every 100 ms the tick sends one frame from each host whose video is running.
    /// </summary>
    private readonly Timer frameTimer = new Timer { Interval = 100 };

    public HostWindow(CameraHost[] cameras)
    {
        this.cameras = cameras;
        Text = "Overlay host";
        ClientSize = new Size(660, 260);
        for (int i = 0; i < cameras.Length; i++)
        {
            // Views sit 325 pixels apart, at x = 10 and x = 335; at 315 wide, the second ends at
            // 650, inside the 660-pixel client width.
            cameras[i].View = new PictureBox { Location = new Point(10 + 325 * i, 10), Size = new Size(315, 240), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
            Controls.Add(cameras[i].View);
            Show(cameras[i]);
        }
        // When hosts are asked to announce themselves, both cameras answer as present. Each other
        // handler maps the event's host back to its CameraHost and acts on it.
        PluginEvents.Host_HostAnnouncePresence += () => Array.ForEach(cameras, camera => PluginEvents.Host_NotifyPresence(camera, true));
        PluginEvents.Host_StartVideoEvent += host => Camera(host).VideoRunning = true;
        PluginEvents.Host_StopVideoEvent += host => Camera(host).VideoRunning = false;
        PluginEvents.Host_PerformSnapshotEvent += host => SendFrame(Camera(host));
        PluginEvents.Host_SaveSnapshotEvent += (host, path) => SaveSnapshot(Camera(host), path);
        PluginEvents.Host_StartRecordingEvent += (host, path) => StartRecording(Camera(host), path);
        PluginEvents.Host_StopRecordingEvent += host => StopRecording(Camera(host));
        // A new overlay replaces the view's image at once; Show falls back to the plain image
        // while Overlay is null.
        PluginEvents.Host_OverlayFromPluginEvent += (host, overlay) =>
        {
            Camera(host).Overlay = overlay;
            Show(Camera(host));
        };
        // The running hosts are gathered first, then each gets SendFrame.
        frameTimer.Tick += (sender, e) => Array.ForEach(cameras.Where(camera => camera.VideoRunning).ToArray(), SendFrame);
        frameTimer.Start();
    }

    /// <summary>
    /// Hosts are matched by reference; a host that is not one of these makes First throw
    /// InvalidOperationException.
    /// </summary>
    private CameraHost Camera(IPluginHost_v1 host) => cameras.First(camera => camera == host);

    private static void Show(CameraHost camera) => camera.View.Image = camera.Overlay ?? camera.Image;

    /// <summary>
    /// The count goes up first, so the first frame sent is number 1. Bitmap and frame number go out
    /// next. Pixel data is built and sent only when Host_PluginsListeningToUpdateData is true.
    /// Last, a page is added to an open recording.
    /// </summary>
    private void SendFrame(CameraHost camera)
    {
        camera.FrameNumber++;
        PluginEvents.Host_UpdateBitmap(camera, camera.Image, camera.FrameNumber);
        PluginEvents.Host_UpdateFrame(camera, camera.FrameNumber);
        if (PluginEvents.Host_PluginsListeningToUpdateData())
        {
            PluginEvents.Host_UpdateData(camera, new ImageData(camera.Frame.ImageData_monoOrBGR, camera.Frame.Width_pixels, camera.Frame.Height_pixels, 3, 8));
        }
        if (camera.Recorder != null)
        {
            // Each page is 8-bit, 3-channel data in R, G, B order, with the frame number in tag
            // 32779.
            var config = new ImageWriteConfiguration { ImageWritePath = camera.RecordingPath, Width = camera.Frame.Width_pixels, Height = camera.Frame.Height_pixels, BitsPerChannel = 8, ChannelCount = 3 };
            config.RawMultiChannelData = camera.Frame.ImageData_RGB;
            config.LongMeta[(int)TELDEVIA_TIFF_TAG.TIFFTAG_FRAME_NUMBER] = new ImageMetaData<long> { m_metaData = new long[] { camera.FrameNumber } };
            camera.Recorder.AddWrite(config, reporter);
        }
    }

    private void SaveSnapshot(CameraHost camera, string path)
    {
        // Path.GetExtension keeps the case, so only lower-case ".tif" and ".jpg" go to the library
        // savers, which write the camera's frame without the overlay. Any other path gets PNG
        // bytes of the overlay when one is set, else of the image.
        switch (Path.GetExtension(path))
        {
            case ".tif":
                Tiff16BitUtilities.SaveImageDataToDisk(camera.Frame, path, FileFormat.eTiff, reporter);
                break;
            case ".jpg":
                Tiff16BitUtilities.SaveImageDataToDisk(camera.Frame, path, FileFormat.eJpg, reporter);
                break;
            default:
                using (var stream = new FileStream(path, FileMode.Create))
                {
                    (camera.Overlay ?? camera.Image).Save(stream, ImageFormat.Png);
                }
                break;
        }
    }

    private void StartRecording(CameraHost camera, string path)
    {
        // Only .tif paths start a recording. Any other path is reported back to the plug-in as
        // cancelled, and the host's state stays as it was.
        if (Path.GetExtension(path) != ".tif")
        {
            PluginEvents.Host_RecordingCancelled(camera);
            return;
        }
        // Turning video on makes the following timer ticks send frames, and SendFrame adds each as
        // a page to this writer.
        camera.Recorder = TiffWriterFactory.CreateTiffFileWriter();
        camera.RecordingPath = path;
        camera.VideoRunning = true;
    }

    private void StopRecording(CameraHost camera)
    {
        // With no recording open there is no writer to stop; video stops either way, as
        // StartRecording turned it on.
        camera.Recorder?.StopWrite(reporter);
        camera.Recorder = null;
        camera.VideoRunning = false;
    }
}

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        // Exit codes are 2 for wrong arguments and 1 for an unreadable image or an incompatible
        // plug-in. Main returns 0 after the host window closes.
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: mono OverlayHost.exe <background image> <overlay image>");
            return 2;
        }
        var cameras = new CameraHost[2];
        for (int i = 0; i < 2; i++)
        {
            try
            {
                // A Bitmap read from a stream needs that stream for as long as it lives. A copy is
                // therefore made, and the stream and first bitmap are disposed, leaving only the
                // copy with the host.
                using (var stream = File.OpenRead(args[i]))
                using (var image = new Bitmap(stream))
                {
                    cameras[i] = new CameraHost($"SN0000{i + 1}", new Bitmap(image));
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Cannot open '{args[i]}' as an image: {ex.Message}");
                return 1;
            }
        }

        // Loads TELDEVIAOverlayPlugin.dll from beside the executable and creates its first class
        // that implements IJallaTroPlugin_v1 with the parameterless constructor; First throws when
        // there is no such class.
        Assembly pluginAssembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TELDEVIAOverlayPlugin.dll"));
        Type pluginType = pluginAssembly.GetTypes().First(type => type.IsClass && typeof(IJallaTroPlugin_v1).IsAssignableFrom(type));
        var plugin = (IJallaTroPlugin_v1)Activator.CreateInstance(pluginType);
        // Checked with the first camera's host type, which both hosts share.
        if (!plugin.TestCompatibility(cameras[0].HostType()))
        {
            Console.Error.WriteLine($"{plugin.PluginName()} does not work with this host.");
            return 1;
        }
        // Only camera 1 goes to Initialize, with the system control colour and no parameters. A
        // plug-in that also implements ICamera_TELDEVIA_v1 gets its simulated camera as well.
        plugin.Initialize(cameras[0], SystemColors.Control, null);
        (plugin as ICamera_TELDEVIA_v1)?.Initialize(cameras[0].Camera);

        // The window subscribes to PluginEvents in its constructor, before the plug-in's window is
        // created and shown.
        var hostWindow = new HostWindow(cameras);
        hostWindow.Show();
        Form pluginWindow = plugin.CreateGUI();
        pluginWindow.Show();
        // Closing the host window also closes the plug-in window unless it is already disposed,
        // and the message loop ends with the host window.
        hostWindow.FormClosing += (sender, e) => { if (!pluginWindow.IsDisposed) pluginWindow.Close(); };
        Application.Run(hostWindow);
        return 0;
    }
}
