/*
 * Checks how the overlay window saves frames from both cameras: single snapshots, recordings, the
 * save options dialog, and the settings file read when the window opens and written when it
 * closes. Each host action is recorded as a string in session.Requests, so the tests assert the
 * exact order of disable, snapshot, save, record and enable requests across the primary host SN-A
 * and the secondary SN-B. File names follow a pair_C1_F00012_Z0000 pattern, and a name that is
 * already taken gets a _1 suffix instead of being overwritten.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.JallaTroInterfaces;
using Thorlabs.TELDEVIA.Settings;
using TELDEVIAOverlayPlugin;
using Xunit;

public class OverlaySavingTests
{
    /// <summary>
    /// One small bitmap serves for every simulated snapshot; only the frame number sent with it
    /// affects the file names.
    /// </summary>
    static readonly Bitmap frame = new Bitmap(2, 2);

    /// <summary>
    /// Redirects standard error around the action and returns what was written. The original writer
    /// is put back in finally, so an action that throws does not leave Console.Error captured for
    /// later tests.
    /// </summary>
    static string StandardError(Action action)
    {
        TextWriter original = Console.Error;
        var captured = new StringWriter();
        Console.SetError(captured);
        try { action(); } finally { Console.SetError(original); }
        return captured.ToString();
    }

    /// <summary>
    /// True only when all three save buttons are enabled; the tests use it to check that the
    /// buttons come back after a save, a cancel or a recording.
    /// </summary>
    static bool SaveButtonsEnabled(OverlayTestSession session) =>
        new[] { "btnSaveSingleImage", "btnRecordImagesToggle", "btnConfigureSave" }.All(name => session.Control<Button>(name).Enabled);

    [Fact]
    public void SaveSingleImagePairNamesBothFilesWithThePrimaryFrame()
    {
        using (var session = new OverlayTestSession())
        {
            // Each snapshot request is answered at once with a frame: number 12 from the primary
            // and 40 from the secondary.
            session.OnSnapshot = host => OverlayTestSession.SendFrame(host, frame, host == session.Primary ? 12u : 40u);
            // Taking the secondary's name in advance makes its save add _1.
            File.WriteAllText(Path.Combine(session.SaveFolder, "pair_C2_F00012_Z0000.png"), "");
            session.Click("btnSaveSingleImage");
            string prefix = session.SaveFolder + "\\pair_";
            // Hosts are handled one after the other: each is disabled, asked for a snapshot, told
            // where to save, then enabled before the next host starts. Both names carry the
            // primary's frame number 12, even though the secondary sent 40.
            Assert.Equal(new[] { "disable SN-A", "snapshot SN-A", $"save SN-A {prefix}C1_F00012_Z0000.png", "enable SN-A",
                                 "disable SN-B", "snapshot SN-B", $"save SN-B {prefix}C2_F00012_Z0000_1.png", "enable SN-B" }, session.Requests);
            Assert.True(SaveButtonsEnabled(session));

            // Frame numbers with fewer than five digits are padded to five.
            session.Requests.Clear();
            session.OnSnapshot = host => OverlayTestSession.SendFrame(host, frame, 3);
            session.Click("btnSaveSingleImage");
            Assert.Contains($"save SN-A {prefix}C1_F00003_Z0000.png", session.Requests);
            Assert.Contains($"save SN-B {prefix}C2_F00003_Z0000.png", session.Requests);
        }
    }

    [Fact]
    public void CancelledSnapshotsReEnableTheHostsAndButtons()
    {
        using (var session = new OverlayTestSession())
        {
            // Each host answers its snapshot request with a cancel; the window still enables that
            // host again and moves on to the next one.
            session.OnSnapshot = host => PluginEvents.Host_SingleImageSaveCancelled(host);
            session.Click("btnSaveSingleImage");
            Assert.Equal(new[] { "disable SN-A", "snapshot SN-A", "enable SN-A", "disable SN-B", "snapshot SN-B", "enable SN-B" }, session.Requests);
            Assert.True(SaveButtonsEnabled(session));
        }
    }

    [Fact]
    public void RecordingStartsAndStopsOnBothHostsAndRestartsTheOverlay()
    {
        using (var session = new OverlayTestSession())
        {
            // An existing file with the primary's recording name makes the primary take the _1
            // suffix, while the secondary's name is still free.
            File.WriteAllText(Path.Combine(session.SaveFolder, "pair_C1_F01_Z0000.tif"), "");
            session.Click("btnOverlaySessionToggle");
            session.Requests.Clear();
            session.Click("btnRecordImagesToggle");
            string prefix = session.SaveFolder + "\\pair_";
            // Starting a recording first stops the running overlay video on both hosts, then
            // disables each host in turn and starts it recording.
            Assert.Equal(new[] { "stop video SN-A", "stop video SN-B", "disable SN-A", $"record SN-A {prefix}C1_F01_Z0000_1.tif", "disable SN-B", $"record SN-B {prefix}C2_F01_Z0000.tif" }, session.Requests);
            Assert.Equal("Stop Recording", session.Control<Button>("btnRecordImagesToggle").Text);
            Assert.False(session.Control<Button>("btnSaveSingleImage").Enabled);

            session.Requests.Clear();
            session.Click("btnRecordImagesToggle");
            // Stopping undoes this: each host stops recording and is enabled, and only after both
            // does the overlay video restart on both, because the overlay was running before the
            // recording began.
            Assert.Equal(new[] { "stop recording SN-A", "enable SN-A", "stop recording SN-B", "enable SN-B", "start video SN-A", "start video SN-B" }, session.Requests);
            Assert.True(SaveButtonsEnabled(session));
        }
    }

    [Fact]
    public void AHostThatCancelsItsRecordingStopsTheOther()
    {
        // Back where Stop Recording leaves it: the next click starts a recording on both hosts.
        void BackAtStartRecording(OverlayTestSession session)
        {
            Assert.Equal("Start Recording", session.Control<Button>("btnRecordImagesToggle").Text);
            session.Requests.Clear();
            session.Click("btnRecordImagesToggle");
            Assert.Equal(new[] { "SN-A", "SN-B" }, session.Requests.Where(request => request.StartsWith("record ")).Select(request => request.Split(' ')[1]));
        }

        using (var session = new OverlayTestSession())
        {
            session.Click("btnRecordImagesToggle");
            session.Requests.Clear();
            // The secondary cancels its own recording: the window enables it, then stops and
            // enables the primary, so neither host is left disabled or recording.
            PluginEvents.Host_RecordingCancelled(session.Others[0]);
            Assert.Equal(new[] { "enable SN-B", "stop recording SN-A", "enable SN-A" }, session.Requests);
            Assert.True(SaveButtonsEnabled(session));
            BackAtStartRecording(session);
        }
        using (var session = new OverlayTestSession())
        {
            session.Click("btnRecordImagesToggle");
            session.Requests.Clear();
            // A cancel from the primary works the same way and stops the secondary.
            PluginEvents.Host_RecordingCancelled(session.Primary);
            Assert.Equal(new[] { "enable SN-A", "stop recording SN-B", "enable SN-B" }, session.Requests);
            BackAtStartRecording(session);
        }
    }

    [Fact]
    public void SaveOptionsDialogEditsFormatsFolderAndPrefix()
    {
        using (var session = new OverlayTestSession())
        {
            session.Click("btnConfigureSave");
            // The dialog is reached through a field of the window; while it is open the save
            // buttons stay disabled.
            var dialog = session.Control<TELDEVIAOverlaySaveConfigurator>("m_teldeviaOverlaySaveConfigurator");
            T Part<T>(string name) => OverlayTestSession.Field<T>(dialog, name);
            Assert.True(dialog.Visible);
            Assert.False(session.Control<Button>("btnSaveSingleImage").Enabled);

            // Index 2 of the single image list is .jpg and index 0 of the recording list is .avi,
            // as the values read back below show.
            Part<ComboBox>("cbSingleImageFormat").SelectedIndex = 2;
            Part<ComboBox>("cbRecordingFormat").SelectedIndex = 0;
            // The slash is dropped from the prefix, so run/1 becomes run1.
            Part<TextBox>("txtFilePrefix").Text = "run/1";
            string other = TempFolder.Make();
            Part<TextBox>("txtFolderPath").Text = other;
            // Moving focus from the folder box to the prefix box and pumping messages lets the
            // dialog handle focus leaving each box before the values are read.
            Part<TextBox>("txtFolderPath").Focus();
            Part<TextBox>("txtFilePrefix").Focus();
            Application.DoEvents();
            Assert.Equal((".jpg", ".avi", "run1", "run1", other), (dialog.SingleFileExtension, dialog.RecordingFileExtension, dialog.SaveFileName, Part<TextBox>("txtFilePrefix").Text, dialog.SaveFolderPath));
            // The preview joins the folder, the prefix, camera 1 and a sample frame number, ending
            // in the recording extension.
            Assert.Equal(other + "\\run1_C1_F001.avi", Part<Label>("lblSavePathPreview").Text);

            // Set closes the dialog, copies the folder to the window's preview label and enables
            // the save buttons again.
            OverlayTestSession.Field<Button>(dialog, "btnSetSaveConfiguration").PerformClick();
            Application.DoEvents();
            Assert.False(dialog.Visible);
            Assert.Equal(other, session.Control<Label>("lblSaveFolderPathPreview").Text);
            Assert.True(session.Control<Button>("btnSaveSingleImage").Enabled);

            // Cancel, and the close box, put back what the dialog had when it was shown.
            foreach (Action close in new Action[] { () => Part<Button>("btnCancelSaveConfiguration").PerformClick(), dialog.Close })
            {
                // Each pass reopens the dialog, changes the prefix and the format, and closes it
                // without Set; the values from the earlier Set come back in both the properties
                // and the combo box.
                session.Click("btnConfigureSave");
                Part<TextBox>("txtFilePrefix").Text = "changed";
                Part<ComboBox>("cbSingleImageFormat").SelectedIndex = 0;
                close();
                Application.DoEvents();
                Assert.False(dialog.Visible);
                Assert.Equal(("run1", ".jpg", 2), (dialog.SaveFileName, dialog.SingleFileExtension, Part<ComboBox>("cbSingleImageFormat").SelectedIndex));
            }
        }
    }

    [Fact]
    public void SettingsAreReadWhenTheWindowOpensAndWrittenWhenItCloses()
    {
        // The session starts from these stored values, and they must show in the controls as soon
        // as the window opens.
        using (var session = new OverlayTestSession(("BackgroundThreshold", "40"), ("Opacity", "70"), ("ForegroundFalseColor", "BLUE"), ("SaveFileName", "kept")))
        {
            Assert.Equal((40m, 70m, true), (session.Control<NumericUpDown>("nmThresholdBackground").Value, session.Control<NumericUpDown>("nmOpacity").Value, session.Control<RadioButton>("rbBlueFalseColorOverlay").Checked));
            // Changes made through the controls are written to the settings file when the using
            // block ends the session.
            session.Control<NumericUpDown>("nmThresholdOverlay").Value = 200;
            session.Control<RadioButton>("rbNoFalseColorBackground").Checked = true;
            session.Control<CheckBox>("chkFlipVerticalBackground").Checked = true;
        }
        // Overlay controls are saved under Foreground keys and Background controls under
        // Background keys: nmThresholdOverlay is saved as ForegroundThreshold and
        // rbNoFalseColorBackground as BackgroundFalseColor NONE. Save options sit in a nested
        // dictionary under SaveConfigurationSettings.
        ISettingDictionary saved = SettingDictionary.FromFile(OverlayTestSession.SettingsPath);
        Assert.Equal((200L, "NONE", true, 70m), (saved.GetAsLong("ForegroundThreshold", 0), saved.GetAsString("BackgroundFalseColor", null), saved.GetAsBool("BackgroundFlipVertical", false), saved.GetAsDecimal("Opacity", 0)));
        Assert.Equal("kept", ((ISettingDictionary)saved["SaveConfigurationSettings"]).GetAsString("SaveFileName", null));

        // With no settings file, the save options of the first session are written too.
        using (var session = new OverlayTestSession(false))
        {
            session.Click("btnConfigureSave");
            var dialog = session.Control<TELDEVIAOverlaySaveConfigurator>("m_teldeviaOverlaySaveConfigurator");
            OverlayTestSession.Field<TextBox>(dialog, "txtFilePrefix").Text = "first";
            OverlayTestSession.Field<Button>(dialog, "btnSetSaveConfiguration").PerformClick();
        }
        saved = SettingDictionary.FromFile(OverlayTestSession.SettingsPath);
        // 127 is the default background threshold, written to the file along with the save
        // options.
        Assert.Equal(("first", 127L), (((ISettingDictionary)saved["SaveConfigurationSettings"]).GetAsString("SaveFileName", null), saved.GetAsLong("BackgroundThreshold", 0)));
    }

    [Fact]
    public void SettingsWithABadValueFallBackToDefaultsWithAWarning()
    {
        OverlayTestSession session = null;
        // BackgroundThreshold 300 is out of range, so the load fails with a warning on standard
        // error. Every value then falls back to its default, including Opacity, which was valid at
        // 20 but reads 50.
        string error = StandardError(() => session = new OverlayTestSession(("BackgroundThreshold", "300"), ("Opacity", "20")));
        using (session)
        {
            Assert.Contains("Warning: Unable to load settings", error);
            Assert.Equal((127m, 50m), (session.Control<NumericUpDown>("nmThresholdBackground").Value, session.Control<NumericUpDown>("nmOpacity").Value));
        }
    }

    [Fact]
    public void OpenSaveFolderReportsWhenTheFolderCannotBeOpened()
    {
        using (var session = new OverlayTestSession())
        {
            // When the folder cannot be opened, the click writes a failure line to standard error
            // instead of throwing.
            string error = StandardError(() => session.Click("btnOpenSaveFolder"));
            Assert.Contains("Failure: Unable to launch explorer at save folder location.", error);
        }
    }

    [Fact]
    public void FolderCheckAsksBeforeCreatingAMissingFolder()
    {
        using (var session = new OverlayTestSession())
        {
            session.Click("btnConfigureSave");
            var dialog = session.Control<TELDEVIAOverlaySaveConfigurator>("m_teldeviaOverlaySaveConfigurator");
            TextBox folderBox = OverlayTestSession.Field<TextBox>(dialog, "txtFolderPath");
            // Types a folder, then moves focus away and pumps messages so the dialog checks the
            // folder as it would when a user leaves the box.
            void Enter(string text)
            {
                folderBox.Text = text;
                folderBox.Focus();
                OverlayTestSession.Field<TextBox>(dialog, "txtFilePrefix").Focus();
                Application.DoEvents();
            }

            string missing = Path.Combine(session.SaveFolder, "missing");
            // Answering No to the question puts the box back to the old folder and creates
            // nothing; answering Yes creates the folder and accepts it.
            Assert.Contains("Folder does not exist", OverlayTestSession.AnswerMessageBox("No", () => Enter(missing)));
            Assert.Equal((session.SaveFolder, false), (folderBox.Text, Directory.Exists(missing)));
            OverlayTestSession.AnswerMessageBox("Yes", () => Enter(missing));
            Assert.Equal((missing, true), (dialog.SaveFolderPath, Directory.Exists(missing)));

            // An empty path cannot be checked: it is reported and nothing changes.
            string error = StandardError(() => Enter(""));
            Assert.Contains("Could not process the save folder path entered", error);
            Assert.Equal(missing, dialog.SaveFolderPath);
        }
    }
}
