/*
 * Drives the overlay plug-in through its window with OverlayTestSession. The session clicks named
 * controls, sends frames as a chosen host and records each request the window makes to a host. The
 * tests check how the window pairs a primary camera's frame with a secondary camera's frame into
 * one merged overlay for the primary. The first test loads the plug-in assembly by path, as a host
 * would. The others store settings such as threshold, false colour, opacity and flips, then
 * compare merged pixels with colours worked out by hand. Overlay() is the shared path: start the
 * overlay, send one primary frame and then one secondary frame, and read what the host last got.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Thorlabs.TELDEVIA.JallaTroInterfaces;
using Xunit;

public class OverlayPluginTests
{
    /// <summary>
    /// Fills a bitmap row by row from the given colours, repeating them when there are fewer
    /// colours than pixels, so Image(2, 1, c) colours both pixels c.
    /// </summary>
    static Bitmap Image(int width, int height, params Color[] pixels)
    {
        var bitmap = new Bitmap(width, height);
        for (int i = 0; i < width * height; i++)
        {
            bitmap.SetPixel(i % width, i / width, pixels[i % pixels.Length]);
        }
        return bitmap;
    }

    /// <summary>Runs one overlay frame pair through the window and returns what the host got.</summary>
    static Bitmap Overlay(OverlayTestSession session, Bitmap primary, Bitmap secondary)
    {
        // The toggle must start the overlay before any frames are sent, and the primary frame must
        // come first, because a secondary frame that arrives with no primary frame held is
        // dropped.
        session.Click("btnOverlaySessionToggle");
        OverlayTestSession.SendFrame(session.Primary, primary, 1);
        OverlayTestSession.SendFrame(session.Others[0], secondary, 1);
        return session.LastOverlay;
    }

    static void AssertColor(Color expected, Color actual, int tolerance = 0)
    {
        // Compares only R, G and B, each within the tolerance, so alpha and blending that is off
        // by a level or two do not fail a test.
        Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance && Math.Abs(expected.B - actual.B) <= tolerance, $"expected {expected}, got {actual}");
    }

    [Fact]
    public void HostFindsThePluginByPathAndOpensItsWindow()
    {
        // The window starts from no settings file, in the tests' own settings folder.
        File.Delete(OverlayTestSession.SettingsPath);
        // The plug-in is found the way a host would find it: by loading the DLL next to the tests
        // and taking the one type that implements IJallaTroPlugin_v1; Single throws if there are
        // none or several.
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TELDEVIAOverlayPlugin.dll");
        Type type = Assembly.LoadFrom(path).GetTypes().Single(t => typeof(IJallaTroPlugin_v1).IsAssignableFrom(t));
        var plugin = (IJallaTroPlugin_v1)Activator.CreateInstance(type);
        // Only the camera host type is accepted; the IDS camera and loaded-image host types are
        // refused.
        Assert.True(plugin.TestCompatibility(PluginHostType.TELDEVIA_CAMERA));
        Assert.False(plugin.TestCompatibility(PluginHostType.IDS_CAMERA));
        Assert.False(plugin.TestCompatibility(PluginHostType.TELDEVIA_LOADED_IMAGE));
        Assert.True(plugin.HasGUI);
        Assert.Equal("TELDEVIA Overlay Plug-in", plugin.PluginName());

        // Initialize must come before CreateGUI: the host's serial number and the colour given
        // here appear on the window, as checked below.
        plugin.Initialize(new FakeHost("SN-1"), Color.Beige, null);
        // The same plug-in object also acts as a camera interface and accepts a 64 x 48 simulated
        // camera.
        Assert.True(((ICamera_TELDEVIA_v1)plugin).Initialize(new SimulatedCamera.SimulatedCamera("CS2100M", 64, 48, SimulatedCamera.CameraFeatures.All)));
        using (Form window = plugin.CreateGUI())
        {
            window.Show();
            Assert.Equal("SN-1", OverlayTestSession.Field<Label>(window, "lblPresentBackgroundSerialNumber").Text);
            Assert.Equal((16, Color.Beige), (window.Icon.Width, window.BackColor));
            window.Close();
        }
    }

    [Fact]
    public void OverlaySourceListFollowsTheHostsThatArePresent()
    {
        using (var session = new OverlayTestSession())
        {
            var list = session.Control<ComboBox>("cbSerialNumberOverlay");
            // The primary host, SN-A, is not offered as an overlay source: only the other hosts
            // are listed, and the first one is selected.
            Assert.Equal(new[] { "SN-B", "SN-C" }, list.Items.Cast<string>());
            Assert.Equal(0, list.SelectedIndex);

            // Announcing presence again for hosts that are already listed adds no duplicate
            // entries.
            PluginEvents.Host_NotifyPresence(session.Primary, true);
            PluginEvents.Host_NotifyPresence(session.Others[0], true);
            Assert.Equal(2, list.Items.Count);

            list.SelectedIndex = 1;
            // With the second entry selected, starting the overlay asks that host, SN-C, to start
            // video.
            session.Click("btnOverlaySessionToggle");
            Assert.Contains("start video SN-C", session.Requests);

            // The selected camera leaves: the first remaining one is chosen and the overlay stops.
            PluginEvents.Host_NotifyPresence(session.Others[1], false);
            Assert.Equal(new[] { "SN-B" }, list.Items.Cast<string>());
            Assert.Equal(0, list.SelectedIndex);
            Assert.Equal("Start Overlay", session.Control<Button>("btnOverlaySessionToggle").Text);

            // A host that sends a frame before announcing itself is listed, and choosing it works.
            var unannounced = new FakeHost("SN-D");
            // Sending a frame is enough to add an unknown host to the list.
            OverlayTestSession.SendFrame(unannounced, Image(1, 1, Color.Black), 1);
            Assert.Equal(new[] { "SN-B", "SN-D" }, list.Items.Cast<string>());
            list.SelectedIndex = 1;
            session.Click("btnOverlaySessionToggle");
            Assert.Contains("start video SN-D", session.Requests);
        }
    }

    [Fact]
    public void OverlaySessionMergesBothCamerasAndClearsOnClose()
    {
        var session = new OverlayTestSession();
        // The background (200, 100, 50) is cut down to its red, (200, 0, 0), and the overlay (10,
        // 150, 20) to its green, (0, 150, 0). Blending at 127/255 gives about 200 x 128/255 = 100
        // red and 150 x 127/255 = 75 green, hence the tolerance of 2.
        Bitmap merged = Overlay(session, Image(2, 1, Color.FromArgb(200, 100, 50)), Image(2, 1, Color.FromArgb(10, 150, 20)));
        // The primary starts video and has its overlay cleared, then the selected secondary
        // starts, and the merged image goes to the primary as its overlay.
        Assert.Equal(new[] { "start video SN-A", "overlay SN-A cleared", "start video SN-B", "overlay SN-A" }, session.Requests);
        // Red kept on the background, green on the overlay, the overlay at 127/255 alpha over it.
        AssertColor(Color.FromArgb(100, 75, 0), merged.GetPixel(0, 0), 2);

        session.Requests.Clear();
        // Toggling again stops video on both hosts, primary first.
        session.Click("btnOverlaySessionToggle");
        Assert.Equal(new[] { "stop video SN-A", "stop video SN-B" }, session.Requests);
        // Disposing the session closes the window, which sends the primary a last cleared overlay
        // and leaves LastOverlay null.
        session.Dispose();
        Assert.Equal("overlay SN-A cleared", session.Requests.Last());
        Assert.Null(session.LastOverlay);
    }

    [Theory]
    [InlineData("RED")]
    [InlineData("GREEN")]
    [InlineData("BLUE")]
    [InlineData("NONE")]
    public void OverlayPixelRuleKeepsOnlyTheChosenChannelAtOrAboveTheThreshold(string channel)
    {
        // Pixels at, above and below the threshold of 100 in every channel.
        Color at = Color.FromArgb(100, 100, 100), above = Color.FromArgb(180, 150, 120), below = Color.FromArgb(99, 60, 30);
        // The pixel rule worked out by hand. With a channel chosen, a pixel whose value in that
        // channel is at least 100 keeps only that channel, and any other pixel passes unchanged;
        // NONE leaves every pixel as it is. For RED, (180, 150, 120) becomes (180, 0, 0) and (99,
        // 60, 30) stays.
        Color Expected(Color pixel)
        {
            switch (channel)
            {
                case "RED": return pixel.R >= 100 ? Color.FromArgb(pixel.R, 0, 0) : pixel;
                case "GREEN": return pixel.G >= 100 ? Color.FromArgb(0, pixel.G, 0) : pixel;
                case "BLUE": return pixel.B >= 100 ? Color.FromArgb(0, 0, pixel.B) : pixel;
                default: return pixel;
            }
        }
        Bitmap input = Image(3, 1, at, above, below);
        // Opacity 100 shows only the overlay camera's frame, opacity 0 only the background's.
        using (var session = new OverlayTestSession(("ForegroundFalseColor", channel), ("ForegroundThreshold", "100"), ("Opacity", "100")))
        {
            Bitmap merged = Overlay(session, Image(3, 1, Color.White), input);
            for (int x = 0; x < 3; x++) AssertColor(Expected(input.GetPixel(x, 0)), merged.GetPixel(x, 0));
        }
        // The same expectation is checked for the background by swapping which camera sends the
        // input and giving that side the full weight.
        using (var session = new OverlayTestSession(("BackgroundFalseColor", channel), ("BackgroundThreshold", "100"), ("Opacity", "0")))
        {
            Bitmap merged = Overlay(session, input, Image(3, 1, Color.White));
            for (int x = 0; x < 3; x++) AssertColor(Expected(input.GetPixel(x, 0)), merged.GetPixel(x, 0));
        }
    }

    [Fact]
    public void OverlayAlphaFollowsTheOpacityOnEveryPixel()
    {
        using (var session = new OverlayTestSession(("Opacity", "40"), ("ForegroundFalseColor", "NONE"), ("BackgroundFalseColor", "NONE")))
        {
            // 40 / 100 x 255 = 102: white over black at alpha 102 is grey 102 on both pixels.
            Bitmap merged = Overlay(session, Image(2, 1, Color.Black), Image(2, 1, Color.White, Color.FromArgb(10, 10, 10)));
            AssertColor(Color.FromArgb(102, 102, 102), merged.GetPixel(0, 0), 1);
            // The dark pixel (10, 10, 10) over black at alpha 102 gives 10 x 102 / 255 = 4.
            AssertColor(Color.FromArgb(4, 4, 4), merged.GetPixel(1, 0), 1);
        }
        // A stored opacity with a fraction is read; the track bar keeps whole numbers, so 60.5 acts as 60: 153.
        using (var session = new OverlayTestSession(("Opacity", "60.5"), ("ForegroundFalseColor", "NONE"), ("BackgroundFalseColor", "NONE")))
        {
            AssertColor(Color.FromArgb(153, 153, 153), Overlay(session, Image(1, 1, Color.Black), Image(1, 1, Color.White)).GetPixel(0, 0), 1);
        }
    }

    [Fact]
    public void FlippingBothWaysTurnsEachSideHalfWay()
    {
        // Under Mono, libgdiplus leaves a frame copied by PluginEvents unmirrored when only one
        // flip is asked for (see README); both flips together turn it by 180 degrees.
        Color[] pixels = { Color.FromArgb(10, 0, 0), Color.FromArgb(20, 0, 0), Color.FromArgb(30, 0, 0), Color.FromArgb(40, 0, 0) };
        using (var session = new OverlayTestSession(("ForegroundFalseColor", "NONE"), ("ForegroundFlipHorizontal", "True"), ("ForegroundFlipVertical", "True"), ("Opacity", "100")))
        {
            Bitmap merged = Overlay(session, Image(2, 2, Color.White), Image(2, 2, pixels));
            // Position i holding pixels[3 - i] means the 2 x 2 image reads back in reverse order,
            // which is a 180 degree turn: the top-left pixel gets the old bottom-right one.
            for (int i = 0; i < 4; i++) AssertColor(pixels[3 - i], merged.GetPixel(i % 2, i / 2));
        }
        using (var session = new OverlayTestSession(("BackgroundFalseColor", "NONE"), ("BackgroundFlipHorizontal", "True"), ("BackgroundFlipVertical", "True"), ("Opacity", "0")))
        {
            Bitmap merged = Overlay(session, Image(2, 2, pixels), Image(2, 2, Color.White));
            for (int i = 0; i < 4; i++) AssertColor(pixels[3 - i], merged.GetPixel(i % 2, i / 2));
        }
    }

    [Fact]
    public void MergeTakesThePrimarySizeAndPairsOnePrimaryWithOneSecondaryFrame()
    {
        using (var session = new OverlayTestSession(("ForegroundFalseColor", "NONE"), ("Opacity", "100")))
        {
            // The overlay is started as in Overlay(), but the frames are sent one at a time here
            // so each step can be checked for whether it merges.
            session.Click("btnOverlaySessionToggle");
            // A secondary frame with no primary frame held is dropped.
            OverlayTestSession.SendFrame(session.Others[0], Image(2, 2, Color.Blue), 1);
            Assert.Null(session.LastOverlay);
            OverlayTestSession.SendFrame(session.Primary, Image(8, 6, Color.White), 1);
            // A frame from a host other than the selected secondary, Others[1], is not merged with
            // the held primary frame.
            OverlayTestSession.SendFrame(session.Others[1], Image(2, 2, Color.Red), 1);
            Assert.Null(session.LastOverlay);
            // Frame 2 from the selected secondary is merged with the held primary frame. The
            // result takes the 8 x 6 primary size, and with opacity 100 and no false colour the 2
            // x 2 blue frame reaches the centre pixel (4, 3).
            OverlayTestSession.SendFrame(session.Others[0], Image(2, 2, Color.Blue), 2);
            Assert.Equal(new Size(8, 6), session.LastOverlay.Size);
            AssertColor(Color.Blue, session.LastOverlay.GetPixel(4, 3));
        }
    }
}
