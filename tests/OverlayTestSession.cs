/*
 * Opens the overlay plug-in's window the way a host would, for tests that drive it and watch what
 * it asks of its hosts. The constructor first replaces the shared settings file with JSON built
 * from defaults and the caller's overrides. It then attaches a recording handler to each host
 * event on the static PluginEvents, so Requests lists the plug-in's requests in the order they
 * fire. Only after that does it initialize the plug-in with the primary host and show the form.
 * Reflection helpers reach private controls, and Dispose closes the form before removing every
 * handler so that later sessions start with no stale subscribers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Thorlabs.TELDEVIA.JallaTroCore;
using Thorlabs.TELDEVIA.JallaTroInterfaces;

/// <summary>
/// Host double that differs from others only by name. Each Requests line ends with this name, so
/// tests can tell which host a request was aimed at.
/// </summary>
class FakeHost : IPluginHost_v1
{
    public FakeHost(string name) { Name = name; }
    public string Name { get; }
    public string HostName() => Name;
    public PluginHostType HostType() => PluginHostType.TELDEVIA_CAMERA;
}

/// <summary>
/// The overlay window opened as a host opens it, with fake hosts that record what the plug-in
/// asks of them; the settings file is written first from the given values.
/// </summary>
class OverlayTestSession : IDisposable
{
    /// <summary>
    /// Assigned once, in the static constructor. Every session deletes this one file and may write
    /// it again.
    /// </summary>
    public static readonly string SettingsPath;
    public readonly FakeHost Primary = new FakeHost("SN-A");
    /// <summary>
    /// These hosts answer the plug-in's request for announcements. The primary host is not among
    /// them.
    /// </summary>
    public readonly List<FakeHost> Others = new List<FakeHost> { new FakeHost("SN-B"), new FakeHost("SN-C") };
    /// <summary>
    /// One text line per host event, in the order the events fire, for example "snapshot SN-A" or
    /// "overlay SN-B cleared".
    /// </summary>
    public readonly List<string> Requests = new List<string>();
    /// <summary>
    /// A fresh folder for each session, written into the settings as the default SaveFolderPath.
    /// </summary>
    public readonly string SaveFolder = TempFolder.Make();
    /// <summary>
    /// Holds the bitmap from the latest overlay event, which is null after the plug-in clears the
    /// overlay.
    /// </summary>
    public Bitmap LastOverlay;
    public Form Form;
    /// <summary>Set to answer a host's snapshot or recording request instead of recording it only.</summary>
    public Action<FakeHost> OnSnapshot, OnStartRecording;
    /// <summary>
    /// One action per handler added in the constructor. Dispose runs each to detach it.
    /// </summary>
    private readonly List<Action> unsubscribe = new List<Action>();

    /// <summary>
    /// XDG_CONFIG_HOME is set before the folder is looked up, so on platforms whose
    /// application-data folder follows that variable, the settings land in a fresh temp folder.
    /// </summary>
    static OverlayTestSession()
    {
        // The settings folder is the TELDEVIA folder under the application-data folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TempFolder.Make());
        SettingsPath = Path.Combine(JallaTroUtilities.GetTeldeviaAppDataFolder_createIfNotExist(), "teldevia_overlay.json");
    }

    /// <summary>
    /// Always writes a settings file.
    /// </summary>
    public OverlayTestSession(params (string key, string value)[] settings) : this(true, settings)
    {
    }

    /// <summary>Without settings the window starts from no settings file at all.</summary>
    public OverlayTestSession(bool writeSettings, params (string key, string value)[] settings)
    {
        // Defaults that each caller pair replaces by key. A key that is not here is added as a new
        // entry.
        var values = new Dictionary<string, string>
        {
            ["BackgroundFalseColor"] = "RED", ["BackgroundThreshold"] = "127", ["ForegroundFalseColor"] = "GREEN", ["ForegroundThreshold"] = "127", ["Opacity"] = "50",
            ["BackgroundFlipHorizontal"] = "False", ["BackgroundFlipVertical"] = "False", ["ForegroundFlipHorizontal"] = "False", ["ForegroundFlipVertical"] = "False",
            ["SaveFolderPath"] = SaveFolder, ["SaveFileName"] = "pair", ["SingleFileExtension"] = ".png", ["SingleFileFormatIdx"] = "1", ["RecordingFileExtension"] = ".tif", ["RecordingFormatIdx"] = "1",
        };
        // A key given twice keeps its last value.
        foreach (var (key, value) in settings) values[key] = value;
        // These keys are written inside a nested SaveConfigurationSettings object, and all other
        // keys go at the top level.
        string[] saveKeys = { "SaveFolderPath", "SaveFileName", "SingleFileExtension", "SingleFileFormatIdx", "RecordingFileExtension", "RecordingFormatIdx" };
        // Serializes each key and value as a JSON string, so quotes and backslashes are escaped
        // and numbers stay quoted, e.g. "Opacity":"50".
        string Pairs(IEnumerable<KeyValuePair<string, string>> pairs) => string.Join(",", pairs.Select(pair => Newtonsoft.Json.JsonConvert.SerializeObject(pair.Key) + ":" + Newtonsoft.Json.JsonConvert.SerializeObject(pair.Value)));
        // File.Delete does nothing for a missing file. Deleting first means a session with
        // writeSettings false finds no file left over from an earlier session.
        File.Delete(SettingsPath);
        if (writeSettings) File.WriteAllText(SettingsPath, "{" + Pairs(values.Where(pair => !saveKeys.Contains(pair.Key))) + ",\"SaveConfigurationSettings\":{" + Pairs(values.Where(pair => saveKeys.Contains(pair.Key))) + "}}");

        // Handlers are attached before Initialize, so announcements made while the plug-in starts
        // are caught too. The announcement handler makes each of Others report its presence.
        Subscribe(() => Others.ForEach(host => PluginEvents.Host_NotifyPresence(host, true)), h => PluginEvents.Host_HostAnnouncePresence += h, h => PluginEvents.Host_HostAnnouncePresence -= h);
        Subscribe<Action<IPluginHost_v1>>(host => Requests.Add("start video " + host.HostName()), h => PluginEvents.Host_StartVideoEvent += h, h => PluginEvents.Host_StartVideoEvent -= h);
        Subscribe<Action<IPluginHost_v1>>(host => Requests.Add("stop video " + host.HostName()), h => PluginEvents.Host_StopVideoEvent += h, h => PluginEvents.Host_StopVideoEvent -= h);
        Subscribe<Action<IPluginHost_v1, bool>>((host, enabled) => Requests.Add((enabled ? "enable " : "disable ") + host.HostName()), h => PluginEvents.Host_HostEnabledEvent += h, h => PluginEvents.Host_HostEnabledEvent -= h);
        // The callback gets the session's own FakeHost, so a test can answer the request, for
        // instance by sending a frame.
        Subscribe<Action<IPluginHost_v1>>(host => { Requests.Add("snapshot " + host.HostName()); OnSnapshot?.Invoke((FakeHost)host); }, h => PluginEvents.Host_PerformSnapshotEvent += h, h => PluginEvents.Host_PerformSnapshotEvent -= h);
        Subscribe<Action<IPluginHost_v1, string>>((host, path) => Requests.Add("save " + host.HostName() + " " + path), h => PluginEvents.Host_SaveSnapshotEvent += h, h => PluginEvents.Host_SaveSnapshotEvent -= h);
        Subscribe<Action<IPluginHost_v1, string>>((host, path) => { Requests.Add("record " + host.HostName() + " " + path); OnStartRecording?.Invoke((FakeHost)host); }, h => PluginEvents.Host_StartRecordingEvent += h, h => PluginEvents.Host_StartRecordingEvent -= h);
        Subscribe<Action<IPluginHost_v1>>(host => Requests.Add("stop recording " + host.HostName()), h => PluginEvents.Host_StopRecordingEvent += h, h => PluginEvents.Host_StopRecordingEvent -= h);
        // A null bitmap is logged with " cleared" and also resets LastOverlay.
        Subscribe<Action<IPluginHost_v1, Bitmap>>((host, overlay) => { Requests.Add("overlay " + host.HostName() + (overlay == null ? " cleared" : "")); LastOverlay = overlay; }, h => PluginEvents.Host_OverlayFromPluginEvent += h, h => PluginEvents.Host_OverlayFromPluginEvent -= h);

        var plugin = new TELDEVIAOverlayPlugin.TELDEVIAOverlayPlugin();
        // Initialize must come before CreateGUI, with the primary host as the plug-in's own host.
        plugin.Initialize(Primary, Color.Beige, null);
        Form = plugin.CreateGUI();
        Form.Show();
        // Processes messages the new form queued while showing, so its start-up has run before the
        // test continues.
        Application.DoEvents();
    }

    /// <summary>
    /// Keeps the exact delegate instance for removal, because removing an equal but separate lambda
    /// would leave the handler attached.
    /// </summary>
    private void Subscribe<T>(T handler, Action<T> add, Action<T> remove)
    {
        add(handler);
        unsubscribe.Add(() => remove(handler));
    }

    /// <summary>
    /// A plain lambda cannot fix T by itself, so this overload gives the announcement handler the
    /// Action type.
    /// </summary>
    private void Subscribe(Action handler, Action<Action> add, Action<Action> remove) => Subscribe<Action>(handler, add, remove);

    /// <summary>
    /// Reads a private instance field by name. GetField returns null for a wrong name, which then
    /// fails with a NullReferenceException.
    /// </summary>
    public static T Field<T>(object form, string name) => (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

    public T Control<T>(string name) => Field<T>(Form, name);

    public void Click(string button)
    {
        // PerformClick runs the click handler at once, and DoEvents then processes any messages
        // that handler posted.
        Control<Button>(button).PerformClick();
        Application.DoEvents();
    }

    /// <summary>A host sends a frame as the viewer does: the bitmap, then the frame number.</summary>
    public static void SendFrame(IPluginHost_v1 host, Bitmap bitmap, uint frameNumber)
    {
        // The bitmap is sent before the frame number that follows it.
        PluginEvents.Host_UpdateBitmap(host, bitmap, frameNumber);
        PluginEvents.Host_UpdateFrame(host, frameNumber);
    }

    /// <summary>Runs the action and presses the given button on the message box it shows; returns the box's text.</summary>
    public static string AnswerMessageBox(string button, Action action)
    {
        string text = null;
        // A Windows Forms timer ticks on the UI thread's message loop. A modal box runs that loop
        // while action is blocked, so the tick can find the box and press the button.
        var timer = new Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
            // Finds the box by its type name. Ticks repeat every 50 ms until a box is open.
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name == "MessageBoxForm");
            if (box != null)
            {
                timer.Stop();
                // The result is every private string field of the box joined with newlines, so the
                // message text is in it along with any other strings the box keeps.
                text = string.Join("\n", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(field => field.FieldType == typeof(string)).Select(field => field.GetValue(box)));
                // Single throws if no button, or more than one, has the given text.
                box.Controls.OfType<Button>().Single(control => control.Text == button).PerformClick();
            }
        };
        timer.Start();
        action();
        // If action showed no box, the timer is stopped only here and text stays null.
        timer.Dispose();
        return text;
    }

    public void Dispose()
    {
        // Skips Close for a form that the test or the plug-in already disposed.
        if (!Form.IsDisposed)
        {
            Form.Close();
        }
        // Handlers are removed after closing, so requests made while the form closes are still
        // recorded.
        unsubscribe.ForEach(remove => remove());
    }
}
