/*
 * Exercises the plug-in interface types on their own, with no window: how ImageData reads its
 * flat, 2D and 3D layouts and mixes a grey value, how the ROI and histograms are kept, and how
 * CameraIdentifier copies itself. The last test drives the PluginEvents hub. Its events are static
 * members, so the test removes every handler it adds in a finally block; a handler left attached
 * would see calls made by later tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Thorlabs.TELDEVIA.JallaTroInterfaces;
using Xunit;

public class InterfaceTypesTests
{
    /// <summary>
    /// A minimal host passed as the sender in event calls; the tests only need it as an object to
    /// pass along.
    /// </summary>
    class Host : IPluginHost_v1
    {
        public string HostName() => "host";
        public PluginHostType HostType() => PluginHostType.TELDEVIA_CAMERA;
    }

    [Fact]
    public void ImageDataReadsEachLayoutAndMixesGrey()
    {
        // Two BGR pixels in one row: (B 10, G 20, R 30) and (B 100, G 200, R 50).
        var flat = new ImageData(new ushort[] { 10, 20, 30, 100, 200, 50 }, 2, 1, 3, 8);
        // The flat array runs row, then column, then channel: [0, 1, 2] is row 0, column 1,
        // channel 2, which is the R value 50 of the second pixel.
        Assert.Equal(50, flat[0, 1, 2]);
        // 0.3 x channel 2 + 0.6 x channel 1 + 0.1 x channel 0, truncated.
        Assert.Equal((ushort)(0.3 * 30 + 0.6 * 20 + 0.1 * 10), flat[0, 0]);
        // UShort2D holds the same mix for each pixel: for column 1 it is 0.3 x 50 + 0.6 x 200 +
        // 0.1 x 100 = 145.
        Assert.Equal((ushort)(0.3 * 50 + 0.6 * 200 + 0.1 * 100), flat.UShort2D[0, 1]);
        // Assert.Same shows that the 2D array is built once and reused by later reads.
        Assert.Same(flat.UShort2D, flat.UShort2D);

        // A 2D array is indexed height by width: {{1,2,3},{4,5,6}} gives width 3, height 2 and one
        // channel, and [1, 2, 0] reads row 1, column 2, which holds 6.
        var twoD = new ImageData(new ushort[,] { { 1, 2, 3 }, { 4, 5, 6 } }, 12, Rectangle.Empty);
        Assert.Equal((3, 2, 1), (twoD.Width, twoD.Height, twoD.Channels));
        Assert.Equal(6, twoD[1, 2, 0]);
        // The 3D array runs row, column, channel: one pixel with channels 7 and 8, so [0, 0, 1]
        // reads 8.
        var threeD = new ImageData(new ushort[,,] { { { 7, 8 } } }, 16);
        Assert.Equal((7, 8, ImageData.ImageDataType.USHORT_3D), (threeD[0, 0], threeD[0, 0, 1], threeD.DataType));
        // The 2D array of 3D data holds channel 0, as the two-index indexer gives.
        Assert.Equal(new ushort[,] { { 7 } }, threeD.UShort2D);
    }

    [Fact]
    public void ImageDataKeepsARoiFromTheOriginOnButNotAnEmptyOne()
    {
        // An ROI is kept as given whether or not it starts at the origin, and Rectangle.Empty
        // becomes the whole 4 x 2 frame.
        Assert.Equal(new Rectangle(0, 0, 2, 2), new ImageData(new ushort[8], 4, 2, 1, 8, new Rectangle(0, 0, 2, 2)).ROI);
        Assert.Equal(new Rectangle(1, 0, 2, 2), new ImageData(new ushort[8], 4, 2, 1, 8, new Rectangle(1, 0, 2, 2)).ROI);
        Assert.Equal(new Rectangle(0, 0, 4, 2), new ImageData(new ushort[8], 4, 2, 1, 8, Rectangle.Empty).ROI);
        Assert.Equal(new Rectangle(1, 1, 2, 1), new ImageData(new ushort[8], 4, 2, 1, 8, new Rectangle(1, 1, 2, 1)).ROI);
    }

    [Fact]
    public void ImageInformationHistogramsAreSetOnce()
    {
        // A 3 x 2 frame with an empty ROI gives a full-frame ROI of (0, 0, 3, 2), and both
        // histograms start out null.
        var information = new ImageInformation(new ImageData(new ushort[6], 3, 2, 1, 8), Rectangle.Empty, false, false, 4, PolarizationTransformType.Unprocessed, null);
        Assert.Equal(new Rectangle(0, 0, 3, 2), information.FullFrameRoi);
        Assert.Null(information.Histogram_orNull);
        information.Histogram_orNull = new[] { new[] { 1 } };
        information.RoiHistogram_orNull = new[] { new[] { 2 } };
        // Each histogram property takes a single assignment. A second one, even of null, throws
        // InvalidOperationException and keeps the first value, as the final check of 1 shows.
        Assert.Throws<InvalidOperationException>(() => information.Histogram_orNull = new[] { new[] { 3 } });
        Assert.Throws<InvalidOperationException>(() => information.RoiHistogram_orNull = null);
        Assert.Equal(1, information.Histogram_orNull[0][0]);
    }

    [Fact]
    public void CameraIdentifierAndPseudocolorMethod()
    {
        // The constructor takes the index that is read back from IDSIndexOrNegativeOne, then the
        // type, the serial number and the name, and ToString returns the name.
        var identifier = new CameraIdentifier(-1, CameraType.TELDEVIA, "12345", "Camera A");
        var copy = identifier.Copy();
        // Copy makes a new object whose fields match the original's.
        Assert.NotSame(identifier, copy);
        Assert.Equal(("Camera A", "12345", CameraType.TELDEVIA, -1), (copy.ToString(), copy.SerialNumber, copy.CameraType, copy.IDSIndexOrNegativeOne));
        // A PseudocolorMethod built from just a name and a flag has no lookup table.
        Assert.Null(new PseudocolorMethod("Jet", true).lut);
    }

    [Fact]
    public void EachPluginEventsCallRaisesItsPartner()
    {
        var host = new Host();
        var raised = new List<string>();
        using (var bitmap = new Bitmap(2, 2))
        {
            Bitmap received = null;
            Action<IPluginHost_v1, Bitmap, uint> onBitmap = (h, b, n) => { received = b; raised.Add("bitmap " + n); };
            Action<IPluginHost_v1, Bitmap> onOverlay = (h, b) => { received = b; raised.Add("overlay " + (b == null ? "null" : "copy")); };
            Action<IPluginHost_v1, bool> onPresence = (h, present) => raised.Add("presence " + present);
            Action<IPluginHost_v1, bool> onEnable = (h, enable) => raised.Add("enable " + enable);
            Action<IPluginHost_v1, string> onSave = (h, path) => raised.Add("save " + path);
            Action<IPluginHost_v1, string> onRecord = (h, path) => raised.Add("record " + path);
            Action<IPluginHost_v1> onStop = h => raised.Add("stop recording");
            Action<IPluginHost_v1> onCancelled = h => raised.Add("recording cancelled");
            Action announce = () => raised.Add("announce");
            // This check must come before any subscription: with nothing listening for bitmap
            // updates it reports false, and the handlers added below would change that.
            Assert.False(PluginEvents.Host_PluginsListeningToUpdateData());
            PluginEvents.Plugin_ReceiveBitmapUpdates += onBitmap;
            PluginEvents.Host_OverlayFromPluginEvent += onOverlay;
            PluginEvents.Plugin_HostNotifyPresence += onPresence;
            PluginEvents.Host_HostEnabledEvent += onEnable;
            PluginEvents.Host_SaveSnapshotEvent += onSave;
            PluginEvents.Host_StartRecordingEvent += onRecord;
            PluginEvents.Host_StopRecordingEvent += onStop;
            PluginEvents.Plugin_RecordingCancelled += onCancelled;
            PluginEvents.Host_HostAnnouncePresence += announce;
            try
            {
                // Host_UpdateBitmap raises Plugin_ReceiveBitmapUpdates with a different Bitmap
                // object than the one passed, so the handler never gets the caller's own instance.
                PluginEvents.Host_UpdateBitmap(host, bitmap, 3);
                Assert.NotSame(bitmap, received);
                PluginEvents.Plugin_OverlayFromPlugin(host, bitmap);
                Assert.NotSame(bitmap, received);
                // A null overlay reaches the handler as null, so a copy is made only when there is
                // a bitmap.
                PluginEvents.Plugin_OverlayFromPlugin(host, null);
                PluginEvents.Host_NotifyPresence(host, true);
                PluginEvents.Plugin_EnableHost(host, false);
                PluginEvents.Plugin_SaveSnapshot(host, "a.tif");
                PluginEvents.Plugin_StartRecording(host, "b.tif");
                PluginEvents.Plugin_StopRecording(host);
                PluginEvents.Host_RecordingCancelled(host);
                PluginEvents.Plugin_HostAnnouncePresence();
            }
            finally
            {
                // Handlers are removed in finally so that a failed assertion above cannot leave
                // them attached to the static events.
                PluginEvents.Plugin_ReceiveBitmapUpdates -= onBitmap;
                PluginEvents.Host_OverlayFromPluginEvent -= onOverlay;
                PluginEvents.Plugin_HostNotifyPresence -= onPresence;
                PluginEvents.Host_HostEnabledEvent -= onEnable;
                PluginEvents.Host_SaveSnapshotEvent -= onSave;
                PluginEvents.Host_StartRecordingEvent -= onRecord;
                PluginEvents.Host_StopRecordingEvent -= onStop;
                PluginEvents.Plugin_RecordingCancelled -= onCancelled;
                PluginEvents.Host_HostAnnouncePresence -= announce;
            }
        }
        // The handlers record in call order, so this list also shows that each call raised its
        // partner event exactly once and did so before returning.
        Assert.Equal(new[] { "bitmap 3", "overlay copy", "overlay null", "presence True", "enable False", "save a.tif", "record b.tif", "stop recording", "recording cancelled", "announce" }, raised);
        // With no subscriber each call is a no-op.
        PluginEvents.Host_UpdateFrame(host, 1);
        PluginEvents.Plugin_StartVideo(host);
    }
}
