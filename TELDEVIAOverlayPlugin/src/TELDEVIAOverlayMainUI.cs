/*
 * Builds a two-camera overlay from a primary host and one selected secondary host, and coordinates
 * saving snapshots and recordings from both. Frames arrive through PluginEvents handlers: a
 * primary bitmap is thresholded, false-coloured and held, the next secondary bitmap gets the same
 * treatment plus the chosen alpha, and it is drawn over the held one before the result goes back
 * to the primary host. Snapshot and recording requests set per-camera flags that the frame-update
 * and cancel handlers later read and clear, disabling and re-enabling the hosts and save buttons
 * around each save. Secondary hosts are tracked in a handle list kept index-aligned with the
 * serial-number combo box. Settings are read from a JSON settings dictionary in the constructor
 * and written back in the FormClosing handler, which also unsubscribes every event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Thorlabs.TELDEVIA.Core;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.JallaTroCore;
using Thorlabs.TELDEVIA.JallaTroInterfaces;
using Thorlabs.TELDEVIA.JallaTroViews;
using Thorlabs.TELDEVIA.Settings;

namespace TELDEVIAOverlayPlugin
{
    public class TELDEVIAOverlayMainUI : Form
    {
        /// <summary>
        /// File name of the settings store; the constructor combines it with the application's
        /// app-data folder, and FormClosing saves back to the same dictionary.
        /// </summary>
        private const string saveFileName = "teldevia_overlay.json";
        /// <summary>
        /// Five zeros used to left-pad snapshot frame numbers to five digits; for example frame 42
        /// has length 2, so Substring(2) gives "000" and the name part becomes "00042".
        /// </summary>
        private  const string m_padding = "00000";
        /// <summary>
        /// True while an overlay session runs; PluginEvents_Plugin_ReceiveBitmapUpdates processes
        /// frames only while it is set.
        /// </summary>
        private bool m_doOverlay;
        /// <summary>
        /// Alpha byte written into every secondary pixel; LoadFromSettings calls UpdateOpacity,
        /// which replaces this initial value.
        /// </summary>
        private int m_alphaOpacity = 125;
        /// <summary>
        /// Frame number of the primary snapshot just saved, or -1 when none is pending; the
        /// secondary snapshot waits until it is non-negative and reuses it, so both files carry the
        /// same frame number.
        /// </summary>
        private long m_primaryFrameNumber = -1;
        /// <summary>
        /// Lock object taken around reads and writes of m_parentOfSecondaryHandle, which the UI and
        /// host-event handlers both touch.
        /// </summary>
        private readonly object m_ParentOfSecondaryHandleLock = new object();
        /// <summary>
        /// Secondary hosts in the same order as the names in cbSerialNumberOverlay.Items, so a
        /// combo index selects the matching handle; each add and remove must touch both at the same
        /// index.
        /// </summary>
        private readonly List<IPluginHost_v1> m_secondaryCameraHandleList = new List<IPluginHost_v1>();
        /// <summary>
        /// Delegate form of EnableSaveControls so it can be queued with BeginInvoke from a non-UI
        /// thread.
        /// </summary>
        private readonly EnableControls m_enableSaveButtons;
        private readonly EnableControls m_enableSaveConfiguration;
        /// <summary>
        /// Host that created this form: the primary (background) camera that receives the merged
        /// overlay and is camera 1 in saved file names.
        /// </summary>
        private readonly IPluginHost_v1 m_parentHandle;
        /// <summary>
        /// Host currently used as the overlay source; null while no secondary camera is known.
        /// </summary>
        private IPluginHost_v1 m_parentOfSecondaryHandle = null;
        private ChannelToProcess m_primaryChannelToProcess;
        /// <summary>
        /// Processed primary frame waiting for a secondary frame to be merged onto it; null means
        /// the next primary frame will be taken.
        /// </summary>
        private Bitmap m_primaryOverlayBitmap = null;
        private bool m_primarySaveRecording;
        private bool m_primarySaveSnapshot;
        /// <summary>
        /// Pixel intensity threshold for the primary camera, 0 to 255, kept in step with
        /// nmThresholdBackground and tbThresholdBackground.
        /// </summary>
        private int m_primaryThreshold;
        private ChannelToProcess m_secondaryChannelToProcess;
        private bool m_secondarySaveRecording;
        /// <summary>
        /// Set while a snapshot from the secondary host is pending; cleared once
        /// PluginEvents_Plugin_ReceiveFrameUpdates saves it or a cancel arrives.
        /// </summary>
        private bool m_secondarySaveSnapshot = false;
        private int m_secondaryThreshold;
        /// <summary>
        /// Save-options window, created once in the constructor, shown and hidden repeatedly, and
        /// disposed only in FormClosing.
        /// </summary>
        private TELDEVIAOverlaySaveConfigurator m_teldeviaOverlaySaveConfigurator = null;
        /// <summary>
        /// Delegate form of UpdateSecondaryCameraList for Invoke from host-event threads.
        /// </summary>
        private readonly Action<string, bool> m_updateSecondaryCameraList;
        private readonly ISettingDictionary m_settingsDictionary;
        /// <summary>
        /// Set at the end of FormClosing so that a second closing event neither saves nor
        /// unsubscribes again.
        /// </summary>
        private bool isClosed;

        private System.ComponentModel.IContainer components = null;
        private Panel panelOverlayMain;
        private Panel panelFalseColorBackground;
        private RadioButton rbNoFalseColorBackground;
        private RadioButton rbBlueFalseColorBackground;
        private RadioButton rbGreenFalseColorBackground;
        private RadioButton rbRedFalseColorBackground;
        private Label lblFalseColorBackGround;
        private TrackBar tbThresholdBackground;
        private NumericUpDown nmThresholdBackground;
        private Label lblThresholdBackground;
        private Panel panelSeparatorBackground;
        private Label lblControlsBackground;
        private Label lblSerialNumberBackground;
        private Label lblControlsOverlay;
        private Panel panelSeparatorOverlay;
        private Label lblThresholdOverlay;
        private NumericUpDown nmThresholdOverlay;
        private TrackBar tbThresholdOverlay;
        private Label lblFalseColorOverlay;
        private Panel panelFalseColorOverlay;
        private RadioButton rbNoFalseColorOverlay;
        private RadioButton rbBlueFalseColorOverlay;
        private RadioButton rbGreenFalseColorOverlay;
        private RadioButton rbRedFalseColorOverlay;
        private Label lblSerialNumberOverlay;
        private Label lblPresentBackgroundSerialNumber;
        private Label lblOpacity;
        private NumericUpDown nmOpacity;
        private TrackBar tbOpacity;
        private Label lblSaveImages;
        private Panel panelSeparatorSaveImages;
        private Button btnConfigureSave;
        private Button btnOverlaySessionToggle;
        private Button btnRecordImagesToggle;
        private Button btnSaveSingleImage;
        private Label lblSaveFolderPathPreview;
        private Panel panelSeparatorPathPreview;
        private Button btnOpenSaveFolder;
        /// <summary>
        /// Lists secondary host names; its indices must match m_secondaryCameraHandleList.
        /// </summary>
        private ComboBox cbSerialNumberOverlay;
        private CheckBox chkFlipHorizontalBackground;
        private CheckBox chkFlipVerticalBackground;
        private CheckBox chkFlipVerticalOverlay;
        private CheckBox chkFlipHorizontalOverlay;

        /// <summary>
        /// Signature shared by EnableSaveControls and EnableSaveConfiguration so both can be
        /// wrapped as delegates for BeginInvoke.
        /// </summary>
        private delegate void EnableControls( bool enabled );


        /// <summary>
        /// Subscribes to host events before loading settings. The try covers applying the
        /// parameters to the controls and building the save configurator. If either throws (for
        /// example a stored threshold outside a NumericUpDown's range), default parameters are
        /// applied and a warning is reported instead.
        /// </summary>
        public TELDEVIAOverlayMainUI( IPluginHost_v1 pluginHost_v1 )
        {
            InitializeComponent();
            m_parentHandle = pluginHost_v1;

            // Shows the primary host's name as the background camera label.
            lblPresentBackgroundSerialNumber.Text = pluginHost_v1.HostName();
            // PluginEvents events are static, so these subscriptions keep the form reachable until
            // TELDEVIAOverlayMainUI_FormClosing removes them.
            PluginEvents.Plugin_HostNotifyPresence += PluginEvents_Plugin_HostNotifyPresence;
            PluginEvents.Plugin_ReceiveBitmapUpdates += PluginEvents_Plugin_ReceiveBitmapUpdates;
            PluginEvents.Plugin_ReceiveFrameUpdates += PluginEvents_Plugin_ReceiveFrameUpdates;
            PluginEvents.Plugin_RecordingCancelled += PluginEvents_Plugin_RecordingCancelled;
            PluginEvents.Plugin_SingleImageSaveCancelled += PluginEvents_Plugin_SingleImageSaveCancelled;

            // The three delegates are created once here so that later Invoke and BeginInvoke calls
            // reuse them.
            m_updateSecondaryCameraList = UpdateSecondaryCameraList;
            m_enableSaveButtons = EnableSaveControls;
            m_enableSaveConfiguration = EnableSaveConfiguration;

            // Settings live in the TELDEVIA app-data folder, which is created if absent.
            string settingsFilePath = Path.Combine( JallaTroUtilities.GetTeldeviaAppDataFolder_createIfNotExist(), saveFileName );

            // Kept in a field so FormClosing writes into the same dictionary and file it was read
            // from.
            m_settingsDictionary = SettingDictionary.FromFile(settingsFilePath);

            TELDEVIAOverlaySettingsParameters teldeviaOverlaySettingsParameters = TELDEVIAOverlaySettingsParameters.FromSettingsDictionary(m_settingsDictionary);

            try

            {
                LoadFromSettings(teldeviaOverlaySettingsParameters);
                m_teldeviaOverlaySaveConfigurator = new TELDEVIAOverlaySaveConfigurator(teldeviaOverlaySettingsParameters.SaveConfiguratorParameters);
            }
            catch (Exception ex)

            {
                // Replaces the loaded values with defaults, so the controls and the configurator
                // both start from a consistent state.
                teldeviaOverlaySettingsParameters = new TELDEVIAOverlaySettingsParameters();
                LoadFromSettings(teldeviaOverlaySettingsParameters);
                m_teldeviaOverlaySaveConfigurator = new TELDEVIAOverlaySaveConfigurator(teldeviaOverlaySettingsParameters.SaveConfiguratorParameters);
                
                MessageReporter.ReportMessage( null, $"Unable to load settings:\n {ex}", null, MessageType.Warning );
            }



            lblSaveFolderPathPreview.Text = m_teldeviaOverlaySaveConfigurator.SaveFolderPath;
            // TopLevel makes the configurator its own window instead of a child control.
            m_teldeviaOverlaySaveConfigurator.TopLevel = true;
            // The configurator asks to close through this event; the handler hides it instead of
            // disposing it, so the same instance can be shown again.
            m_teldeviaOverlaySaveConfigurator.RequestFormCloseFromParentEvent += HandleRequestFormCloseFromParentEvent;
        }


        private void btnConfigureSave_Click( object sender, EventArgs e )
        {
            // Must call before opening new form.
            EnableSaveControls( false );
            // Matches the configurator's background colour to this form before showing it.
            m_teldeviaOverlaySaveConfigurator.BackColor = BackColor;
            m_teldeviaOverlaySaveConfigurator.Show();
        }

        private void btnOpenSaveFolder_Click(object sender, EventArgs e)
        {
            try

            {
                // Passes the folder path to the shell, which opens it; any failure is reported
                // rather than thrown.
                Process.Start(m_teldeviaOverlaySaveConfigurator.SaveFolderPath);
            }
            catch (Exception ex)

            {
                MessageReporter.ReportMessage(this, $"Unable to launch explorer at save folder location.", ex.Message, MessageType.Failure);
            }
        }


        private void btnOverlaySessionToggle_Click( object sender, EventArgs e )
        {
            ToggleOverlay();
        }
        /// <summary>
        /// Starts or stops recording on both cameras depending on m_primarySaveRecording. Starting
        /// stops live video on both hosts, disables them and the snapshot and configuration
        /// buttons, and starts recording with camera numbers 1 and 2. Stopping reverses this and
        /// restarts video only if an overlay session is active. Either catch clears every save flag
        /// and re-enables all three buttons.
        /// </summary>
        private void btnRecordImagesToggle_Click( object sender, EventArgs e )
        {
            try
            {
                // Any pending primary snapshot is dropped before either branch runs.
                m_primarySaveSnapshot = false;

                if( m_primarySaveRecording == false ) //Start recording
                {
                    //Ensure live image streams then overlay streams are off
                    PluginEvents.Plugin_StopVideo( m_parentHandle );
                    lock( m_ParentOfSecondaryHandleLock )
                    {
                        if( m_parentOfSecondaryHandle != null )
                        {
                            PluginEvents.Plugin_StopVideo( m_parentOfSecondaryHandle );
                        }
                    }

                    m_primarySaveSnapshot = false;
                    m_primarySaveRecording = true;
                    btnSaveSingleImage.Enabled = false;
                    btnConfigureSave.Enabled = false;
                    btnRecordImagesToggle.Text = "Stop Recording";
                    PluginEvents.Plugin_EnableHost( m_parentHandle, false );
                    // The frame number of -1 is ignored by BuildCurrentSavePath's recording
                    // branch.
                    PluginEvents.Plugin_StartRecording( m_parentHandle, BuildCurrentSavePath(1, -1) );
                    lock( m_ParentOfSecondaryHandleLock )
                    {
                        if( m_parentOfSecondaryHandle != null )
                        {
                            // The secondary records only if a source is selected at this moment;
                            // otherwise only camera 1 is recorded.
                            m_secondarySaveRecording = true;
                            PluginEvents.Plugin_EnableHost( m_parentOfSecondaryHandle, false );
                            PluginEvents.Plugin_StartRecording( m_parentOfSecondaryHandle, BuildCurrentSavePath(2, -1) );
                        }
                    }
                }
                else //Stop recording
                {
                    m_primarySaveRecording = false;
                    m_secondarySaveRecording = false;
                    btnSaveSingleImage.Enabled = true;
                    btnConfigureSave.Enabled = true;
                    btnRecordImagesToggle.Text = "Start Recording";
                    PluginEvents.Plugin_StopRecording( m_parentHandle );
                    PluginEvents.Plugin_EnableHost( m_parentHandle, true );
                    lock( m_ParentOfSecondaryHandleLock )
                    {
                        if( m_parentOfSecondaryHandle != null )
                        {
                            PluginEvents.Plugin_StopRecording( m_parentOfSecondaryHandle );
                            PluginEvents.Plugin_EnableHost( m_parentOfSecondaryHandle, true );
                        }
                    }
                    //Restart Overlay if necessary
                    if( m_doOverlay == true )
                    {
                        //Start Overlay
                        this.BeginInvoke( new System.Action( () =>
                        {
                            PluginEvents.Plugin_StartVideo( m_parentHandle );
                            lock( m_ParentOfSecondaryHandleLock )
                            {
                                if( m_parentOfSecondaryHandle != null )
                                {
                                    PluginEvents.Plugin_StartVideo( m_parentOfSecondaryHandle );
                                }
                            }
                        } ) );
                    }
                }
            }

            catch( GeneralException ex )
            {
                // GeneralException provides a private detail message; the general catch below
                // reports without one.
                m_primarySaveRecording = false;
                m_primarySaveSnapshot = false;
                m_secondarySaveRecording = false;
                m_secondarySaveSnapshot = false;

                btnSaveSingleImage.Enabled = btnRecordImagesToggle.Enabled = btnConfigureSave.Enabled = true;
                MessageReporter.ReportMessage( this, ex.Message, ex.PrivateMessageOrNull, MessageType.Failure );
            }
            catch( Exception ex )
            {
                m_primarySaveRecording = false;
                m_primarySaveSnapshot = false;
                m_secondarySaveRecording = false;
                m_secondarySaveSnapshot = false;

                btnSaveSingleImage.Enabled = btnRecordImagesToggle.Enabled = btnConfigureSave.Enabled = true;
                MessageReporter.ReportMessage( this, ex.Message, null, MessageType.Failure );
            }
        }
        /// <summary>
        /// Only requests the snapshots: the files are written later in
        /// PluginEvents_Plugin_ReceiveFrameUpdates when each host reports its next frame. The
        /// buttons stay disabled until that handler or PluginEvents_Plugin_SingleImageSaveCancelled
        /// finds both snapshot flags cleared.
        /// </summary>
        private void btnSaveSingleImage_Click( object sender, EventArgs e )
        {
            //Indicate we plan to save next snapshot
            m_primarySaveSnapshot = true;
            m_primarySaveRecording = false;


            btnConfigureSave.Enabled = false;
            btnSaveSingleImage.Enabled = false;
            btnRecordImagesToggle.Enabled = false;
            PluginEvents.Plugin_EnableHost( m_parentHandle, false );
            PluginEvents.Plugin_PerformSnapshotEvent( m_parentHandle );



            // The secondary snapshot is requested only when a source is selected; otherwise
            // m_secondarySaveSnapshot stays false and the primary save alone completes the
            // sequence.
            lock( m_ParentOfSecondaryHandleLock )
            {
                if( m_parentOfSecondaryHandle != null )
                {
                    //Indicate we plan to save next snapshot
                    m_secondarySaveSnapshot = true;
                    m_secondarySaveRecording = false;
                    PluginEvents.Plugin_EnableHost( m_parentOfSecondaryHandle, false );
                    PluginEvents.Plugin_PerformSnapshotEvent( m_parentOfSecondaryHandle );
                }
            }
        }

        /// <summary>
        /// Returns a path that does not exist yet, of the form
        /// SaveFolderPath\SaveFileName_C{camera}_F{frame}_Z0000 plus the configured extension. The
        /// camera-number check only reports: with one secondary listed, Count + 1 is 2, so camera 3
        /// would be reported, but a path is still built.
        /// </summary>
        private string BuildCurrentSavePath( int cameraNumber, long frameNumber )
        {
            if( cameraNumber > cbSerialNumberOverlay.Items.Count + 1 )
                MessageReporter.ReportMessage( this, "Attempted to save an image from a camera that does not exist.", "(1) Ensure the list of secondary cameras is being properly updated\n(2) Ensure the camera number is being selected correctly.", MessageType.Failure );


            string fullSavePath;
            string pathWithoutExtension;
            // Tries the bare name first, then adds _1, _2 and so on before the extension until a
            // free name is found; for example if Scan_C1_F00042_Z0000 plus the extension exists,
            // the next try is Scan_C1_F00042_Z0000_1 plus the extension. It throws
            // GeneralException only after every suffix below int.MaxValue is taken.
            string GenerateFinalSavePath( in string extension )
            {
                fullSavePath = pathWithoutExtension + extension;
                if( File.Exists( fullSavePath ) == false )
                {
                    return fullSavePath;
                }
                else
                {
                    for( int fileGenInc = 1; fileGenInc < int.MaxValue; fileGenInc++ ) //Arbitrary gate guardian
                    {
                        fullSavePath = pathWithoutExtension + "_" + fileGenInc + extension;
                        if( File.Exists( fullSavePath ) == false )
                        {
                            return fullSavePath;
                        }
                    }
                }

                throw new GeneralException($"{ToString()}\nSorry for the inconvenience but there are too many files in your current save directory\nwhich prohibits us from auto-generating a filename for the artifact you want to save.", $"The user has at least {int.MaxValue} files in the current directory.  If this isn't enough rope...we can elect to use a larger gate guardian value...");
            }

            // The snapshot branch is taken whenever either snapshot flag is set; otherwise the
            // name is built as a recording name.
            if( m_primarySaveSnapshot || m_secondarySaveSnapshot )
            {

                // Digit count of the frame number decides the padding: 7 gives "00007", while
                // 123456 has six digits and is used unpadded.
                var newNumLen = frameNumber.ToString().Length;
                
                pathWithoutExtension = m_teldeviaOverlaySaveConfigurator.SaveFolderPath + "\\" +
                                       m_teldeviaOverlaySaveConfigurator.SaveFileName + 
                                       "_C" + cameraNumber +
                                       "_F" + (newNumLen < m_padding.Length
                                                   ? m_padding.Substring( newNumLen ) + frameNumber.ToString()
                                                   : frameNumber.ToString()) +
                                       "_Z0000";
                
                return GenerateFinalSavePath( m_teldeviaOverlaySaveConfigurator.SingleFileExtension );
            }
            else //Recording
            {
                // Concatenation runs left to right, so "_F" + "0" + 1 yields "_F01"; every
                // recording name therefore ends in _F01_Z0000 before any _n suffix.
                pathWithoutExtension = m_teldeviaOverlaySaveConfigurator.SaveFolderPath + "\\" +
                                       m_teldeviaOverlaySaveConfigurator.SaveFileName +
                                       "_C" + cameraNumber +
                                       "_F" + m_padding.Substring( m_padding.Length - 1 ) + 1 +
                                       "_Z0000";
                return GenerateFinalSavePath( m_teldeviaOverlaySaveConfigurator.RecordingFileExtension );
            }
        }

        /// <summary>
        /// Changing the source while an overlay runs turns the overlay off first, so the user must
        /// start it again for the new camera.
        /// </summary>
        private void cbSerialNumberOverlay_SelectedIndexChanged( object sender, EventArgs e )
        {
            if( m_doOverlay == true )
            {
                ToggleOverlay();
            }
            if( cbSerialNumberOverlay.SelectedIndex < 0 )
            {
                MessageReporter.ReportMessage( this, "The index is less than zero and you have not handled this properly.", "Inspect how the secondary camera list is being updated.", MessageType.Failure );
            }
            else
            {
                lock( m_ParentOfSecondaryHandleLock )
                {
                    // Relies on the combo box and m_secondaryCameraHandleList having the same
                    // order.
                    m_parentOfSecondaryHandle = m_secondaryCameraHandleList[cbSerialNumberOverlay.SelectedIndex];
                }
            }
        }

        /// <summary>
        /// Changes the bitmap in place. The 4 * j step treats every pixel as four bytes, reading
        /// byte 0 as blue, 1 as green, 2 as red and 3 as alpha, which matches GDI+ 32-bit ARGB
        /// layout in memory. Rows are addressed with Stride, so any row padding is skipped.
        /// </summary>
        private unsafe void CreateOverlay( ref Bitmap bitmap, int intensityThreshold, ChannelToProcess colorChannel, int alphaParam, bool flipHorizontal, bool flipVertical, bool IsSecondaryCamera )
        {
            //Handle mirror/flip
            if( flipHorizontal == true && flipVertical == false )
            {
                // Horizontal flip only mirrors left to right.
                bitmap.RotateFlip( RotateFlipType.RotateNoneFlipX );
            }
            else if( flipHorizontal == false && flipVertical == true )
            {
                // Rotate180FlipX gives the same result as a vertical flip alone.
                bitmap.RotateFlip( RotateFlipType.Rotate180FlipX );
            }
            else if( flipHorizontal == true && flipVertical == true )
            {
                // Rotate180FlipNone gives the same result as flipping both ways.
                bitmap.RotateFlip( RotateFlipType.Rotate180FlipNone );
            }

            var height = bitmap.Height;
            var width = bitmap.Width;

            // lockbits so bits can be touched directly 
            var bitmap_data = bitmap.LockBits( new Rectangle( 0, 0, width, height ), ImageLockMode.ReadWrite, bitmap.PixelFormat );
            // convert the scan 0 to unsafe pointer
            var unsafeOverlayPtr = (byte*)bitmap_data.Scan0.ToPointer();
            var widthStep = bitmap_data.Stride;
            for( var i = 0; i < height; i++ )
                for( var j = 0; j < width; j++ )
                {
                    var unsafeRowPlusColPtr = unsafeOverlayPtr + i * widthStep + 4 * j;

                    // For the chosen channel, a pixel at or above the threshold keeps only that
                    // channel and zeroes the other two; pixels below it keep their colour. With
                    // RED and threshold 100, blue 50, green 80, red 120 becomes 0, 0, 120, while
                    // red 90 stays unchanged. Secondary pixels get alphaParam in every case,
                    // including NONE; primary alpha is never touched.
                    switch( colorChannel )
                    {
                        case ChannelToProcess.RED:
                            var redValue = unsafeRowPlusColPtr[2];
                            if( redValue >= intensityThreshold )
                            {
                                unsafeRowPlusColPtr[0] = 0;
                                unsafeRowPlusColPtr[1] = 0;
                                unsafeRowPlusColPtr[2] = redValue;
                                if( IsSecondaryCamera )
                                {
                                    unsafeRowPlusColPtr[3] = (byte)alphaParam;
                                }
                            }
                            else
                            {
                                if( IsSecondaryCamera )
                                {
                                    unsafeRowPlusColPtr[3] = (byte)alphaParam;
                                }
                            }
                            break;
                        case ChannelToProcess.GREEN:
                            var greenValue = unsafeRowPlusColPtr[1];
                            if( greenValue >= intensityThreshold )
                            {
                                unsafeRowPlusColPtr[0] = 0;
                                unsafeRowPlusColPtr[1] = greenValue;
                                unsafeRowPlusColPtr[2] = 0;
                                if( IsSecondaryCamera )
                                {
                                    unsafeRowPlusColPtr[3] = (byte)alphaParam;
                                }
                            }
                            else
                            {
                                if( IsSecondaryCamera )
                                {
                                    unsafeRowPlusColPtr[3] = (byte)alphaParam;
                                }
                            }
                            break;
                        case ChannelToProcess.BLUE:
                            var blueValue = unsafeRowPlusColPtr[0];
                            if( blueValue >= intensityThreshold )
                            {
                                unsafeRowPlusColPtr[0] = blueValue;
                                unsafeRowPlusColPtr[1] = 0;
                                unsafeRowPlusColPtr[2] = 0;
                                if( IsSecondaryCamera )
                                {
                                    unsafeRowPlusColPtr[3] = (byte)alphaParam;
                                }
                            }
                            else
                            {
                                if( IsSecondaryCamera )
                                {
                                    unsafeRowPlusColPtr[3] = (byte)alphaParam;
                                }
                            }
                            break;
                        case ChannelToProcess.NONE:
                            if( IsSecondaryCamera )
                            {
                                unsafeRowPlusColPtr[3] = (byte)alphaParam;
                            }
                            break;

                    }
                }
            // The lock must be released before the bitmap is drawn or passed on.
            bitmap.UnlockBits( bitmap_data );
        }

        private void EnableSaveConfiguration( bool enabled )
        {
            btnConfigureSave.Enabled = enabled;
        }

        private void EnableSaveControls( bool enabled )
        {
            btnSaveSingleImage.Enabled = enabled;
            btnRecordImagesToggle.Enabled = enabled;
        }

        /// <summary>
        /// Reacts only to the save configurator: it hides it, re-enables the buttons disabled by
        /// btnConfigureSave_Click, and refreshes the path label because the folder may have
        /// changed.
        /// </summary>
        private void HandleRequestFormCloseFromParentEvent( Form childForm )
        {
            bool Is( object candidate )
            {
                return childForm == candidate;
            }

            if( Is( m_teldeviaOverlaySaveConfigurator ) == true )
            {
                m_teldeviaOverlaySaveConfigurator.Hide();
                EnableSaveControls(true);
                lblSaveFolderPathPreview.Text = m_teldeviaOverlaySaveConfigurator.SaveFolderPath;
            }
        }
        /// <summary>
        /// Setting Checked and Value here raises the controls' change handlers, which fill
        /// m_primaryChannelToProcess, m_secondaryChannelToProcess and the threshold fields. A
        /// false-colour value not in the switch leaves every radio button of that group cleared and
        /// the channel field unchanged.
        /// </summary>
        private void LoadFromSettings(in TELDEVIAOverlaySettingsParameters settings)
        {
            //Background
            rbRedFalseColorBackground.Checked = false;
            rbBlueFalseColorBackground.Checked = false;
            rbGreenFalseColorBackground.Checked = false;
            rbNoFalseColorBackground.Checked = false;


            switch( settings.BackgroundFalseColor )
            {
                case ChannelToProcess.RED:
                    rbRedFalseColorBackground.Checked = true;
                    break;
                case ChannelToProcess.BLUE:
                    rbBlueFalseColorBackground.Checked = true;
                    break;
                case ChannelToProcess.GREEN:
                    rbGreenFalseColorBackground.Checked = true;
                    break;
                case ChannelToProcess.NONE:
                    rbNoFalseColorBackground.Checked = true;
                    break;
                default:
                    break;
            }

            chkFlipHorizontalBackground.Checked = settings.BackgroundFlipHorizontal;
            chkFlipVerticalBackground.Checked = settings.BackgroundFlipVertical;
            // Assigning a value outside 0 to 255 throws from the NumericUpDown; the constructor's
            // catch then falls back to defaults.
            nmThresholdBackground.Value = settings.BackgroundThreshold;

            //Overlay
            rbRedFalseColorOverlay.Checked = false;
            rbBlueFalseColorOverlay.Checked = false;
            rbGreenFalseColorOverlay.Checked = false;
            rbNoFalseColorOverlay.Checked = false;
            switch( settings.ForegroundFalseColor )
            {
                case ChannelToProcess.RED:
                    rbRedFalseColorOverlay.Checked = true;
                    break;
                case ChannelToProcess.BLUE:
                    rbBlueFalseColorOverlay.Checked = true;
                    break;
                case ChannelToProcess.GREEN:
                    rbGreenFalseColorOverlay.Checked = true;
                    break;
                case ChannelToProcess.NONE:
                    rbNoFalseColorOverlay.Checked = true;
                    break;
                default:
                    break;
            }

            chkFlipHorizontalOverlay.Checked = settings.ForegroundFlipHorizontal;
            chkFlipVerticalOverlay.Checked = settings.ForegroundFlipVertical;
            nmThresholdOverlay.Value = settings.ForegroundThreshold;

            //General
            nmOpacity.Value = settings.Opacity;
            // Called directly because nmOpacity raises ValueChanged only on a change; a stored
            // opacity of 0 equals the control's initial value, and m_alphaOpacity would otherwise
            // keep its initial 125.
            UpdateOpacity();


        }

        /// <summary>
        /// Draws the secondary bitmap, scaled to the primary's size, over the primary, so the alpha
        /// written by CreateOverlay controls how much of the primary shows through.
        /// </summary>
        private void MergeOverlays(ref Bitmap primaryBMP, ref Bitmap secondaryBMP)
        {
            using (var g = Graphics.FromImage(primaryBMP))
            {
                g.DrawImage(secondaryBMP, 0, 0, primaryBMP.Width, primaryBMP.Height);
            }
        }

        /// <summary>
        /// Maps percent opacity to an alpha byte: with nmOpacity's default Maximum of 100, 50 gives
        /// 0.5 * 255 = 127.5, truncated to 127, and 100 gives 255.
        /// </summary>
        private void UpdateOpacity()
        {
            // Setting the trackbar raises tbOpacity_ValueChanged, which writes the same value back
            // to nmOpacity; no further event follows because that value is unchanged, so the loop
            // stops.
            tbOpacity.Value = (int)nmOpacity.Value;
            m_alphaOpacity = (int)(((nmOpacity.Value / nmOpacity.Maximum) * nmThresholdBackground.Maximum));
        }
        private void nmOpacity_ValueChanged(object sender, EventArgs e)
        {
            UpdateOpacity();
        }
        private void nmThresholdBackground_ValueChanged( object sender, EventArgs e )
        {
            // The chained assignment stores the threshold and moves the trackbar; the trackbar's
            // handler echoes the same value back, which raises no further event.
            tbThresholdBackground.Value = m_primaryThreshold = (int)nmThresholdBackground.Value;
        }
        private void nmThresholdOverlay_ValueChanged( object sender, EventArgs e )
        {
            tbThresholdOverlay.Value = m_secondaryThreshold = (int)nmThresholdOverlay.Value;
        }
        /// <summary>
        /// When a host announces itself, other than the primary and not already listed, it is
        /// appended and becomes the source if none is selected. When a host leaves, it is removed
        /// by name. The handle is added before the name, because UpdateSecondaryCameraList reads
        /// the handle at the new combo index.
        /// </summary>
        private void PluginEvents_Plugin_HostNotifyPresence( IPluginHost_v1 pluginHost_v1, bool isPresent )
        {
            if (isPresent == true)
            {
                if (m_parentHandle != pluginHost_v1 && cbSerialNumberOverlay.Items.Contains(pluginHost_v1.HostName()) == false) //If not self and not present in Overlay Source list
                {
                    lock (m_ParentOfSecondaryHandleLock)
                    {
                        if (m_parentOfSecondaryHandle == null)
                        {
                            m_parentOfSecondaryHandle = pluginHost_v1;
                        }
                    }
                    m_secondaryCameraHandleList.Add(pluginHost_v1);
                    // Invoke is synchronous, so the combo box is updated before this handler
                    // returns.
                    if (InvokeRequired == true)
                    {
                        this.Invoke(m_updateSecondaryCameraList, pluginHost_v1.HostName(), true);
                    }
                    else
                    {
                        m_updateSecondaryCameraList(pluginHost_v1.HostName(), true);
                    }
                }
            }
            else
            {
                if (InvokeRequired == true)
                {
                    this.Invoke(m_updateSecondaryCameraList, pluginHost_v1.HostName(), false);
                }
                else
                {
                    m_updateSecondaryCameraList(pluginHost_v1.HostName(), false);
                }
            }
        }
        /// <summary>
        /// Pairs frames one primary to one secondary. A primary frame is processed and held only
        /// when none is held; later primary frames are ignored until a secondary frame consumes it.
        /// A secondary frame is used only when one is held and is matched by host name, not by
        /// reference.
        /// </summary>
        private void PluginEvents_Plugin_ReceiveBitmapUpdates( IPluginHost_v1 pluginHost_v1, Bitmap bitmap, uint frameNumber )
        {
            if (pluginHost_v1 != m_parentHandle && cbSerialNumberOverlay.Items.Contains(pluginHost_v1.HostName()) == false) //If not self and not present in Overlay Source list
            {
                //Update Overlay Source list but don't invoke. As on announced presence, the
                //handle goes into the list before the name, keeping both in the same order.
                m_secondaryCameraHandleList.Add(pluginHost_v1);
                m_updateSecondaryCameraList(pluginHost_v1.HostName(), true);
                lock (m_ParentOfSecondaryHandleLock)
                {
                    // A host first seen through a frame becomes the overlay source even if another
                    // was selected.
                    m_parentOfSecondaryHandle = pluginHost_v1;
                }
            }

            if (m_doOverlay == true && m_primaryOverlayBitmap == null && m_parentHandle == pluginHost_v1)
            {
                CreateOverlay(ref bitmap, m_primaryThreshold, m_primaryChannelToProcess, m_alphaOpacity, chkFlipHorizontalBackground.Checked, chkFlipVerticalBackground.Checked, false);
                // Holds the same Bitmap object the event delivered; the bitmap has already been
                // flipped and recoloured in place.
                m_primaryOverlayBitmap = bitmap;
            }
            if(m_parentOfSecondaryHandle != null && m_doOverlay == true && m_primaryOverlayBitmap != null && pluginHost_v1.HostName() == m_parentOfSecondaryHandle.HostName())
            {
                CreateOverlay(ref bitmap, m_secondaryThreshold, m_secondaryChannelToProcess, m_alphaOpacity, chkFlipHorizontalOverlay.Checked, chkFlipVerticalOverlay.Checked, true);
                MergeOverlays(ref m_primaryOverlayBitmap, ref bitmap);
                PluginEvents.Plugin_OverlayFromPlugin( m_parentHandle, m_primaryOverlayBitmap );
                // Clearing the held frame makes the next primary frame start a new pair.
                m_primaryOverlayBitmap = null;
            }
        }
        
        /// <summary>
        /// Finishes the snapshot sequence that btnSaveSingleImage_Click started. The primary saves
        /// on its first frame and records that frame number; the secondary saves only afterwards,
        /// under the primary's number, then resets it to -1. This handler runs on every frame
        /// update, and whenever both snapshot flags are false it enables the save and configuration
        /// buttons.
        /// </summary>
        private void PluginEvents_Plugin_ReceiveFrameUpdates( IPluginHost_v1 pluginHost_v1, uint frameNumber )
        {
            try
            {
                if( m_primarySaveSnapshot == true && pluginHost_v1 == m_parentHandle )
                {
                    //Perform global save operations, if enabled
                    m_primaryFrameNumber = frameNumber;
                    // The frame number in the name comes from the host's frame, padded to five
                    // digits by BuildCurrentSavePath.
                    PluginEvents.Plugin_SaveSnapshot( m_parentHandle, BuildCurrentSavePath(1, m_primaryFrameNumber) );
                    m_primarySaveSnapshot = false;
                    PluginEvents.Plugin_EnableHost( m_parentHandle, true );

                }
                
                // A secondary frame that arrives before the primary snapshot is saved is skipped,
                // and the check repeats on later frames.
                if( m_secondarySaveSnapshot == true && m_primaryFrameNumber >= 0 )
                {
                    lock( m_ParentOfSecondaryHandleLock )
                    {
                        if( m_parentOfSecondaryHandle != null && pluginHost_v1.HostName() == m_parentOfSecondaryHandle.HostName() ) //Do overlay
                        {
                            //Perform save operations, if enabled
                            PluginEvents.Plugin_SaveSnapshot( m_parentOfSecondaryHandle, BuildCurrentSavePath( 2, m_primaryFrameNumber ) );
                            m_secondarySaveSnapshot = false;
                            m_primaryFrameNumber = -1;
                            PluginEvents.Plugin_EnableHost( m_parentOfSecondaryHandle, true );
                        }
                    }
                }

                if( m_primarySaveSnapshot == false && m_secondarySaveSnapshot == false )
                {
                    //Finished snapshot save sequence - enable
                    if( InvokeRequired == true )
                    {
                        // BeginInvoke queues the button updates on the UI thread without blocking
                        // the host's thread.
                        BeginInvoke( m_enableSaveButtons, true );
                        BeginInvoke( m_enableSaveConfiguration, true );
                    }
                    else
                    {
                        EnableSaveControls( true );
                        EnableSaveConfiguration( true );
                    }
                }
            }
            catch( GeneralException ex )
            {
                m_primaryFrameNumber = -1;
                m_secondarySaveSnapshot = m_primarySaveSnapshot = false;
                btnSaveSingleImage.Enabled = btnRecordImagesToggle.Enabled = btnConfigureSave.Enabled = true;
                MessageReporter.ReportMessage(this, ex.Message, ex.PrivateMessageOrNull, MessageType.Failure);
            }
            catch( Exception ex )
            {
                m_primaryFrameNumber = -1;
                m_secondarySaveSnapshot = m_primarySaveSnapshot = false;
                btnSaveSingleImage.Enabled = btnRecordImagesToggle.Enabled = btnConfigureSave.Enabled = true;
                MessageReporter.ReportMessage( this, ex.Message, null, MessageType.Failure );
            }
        }
        /// <summary>
        /// When one camera's recording is cancelled, the other camera's recording is also stopped
        /// if it is marked as recording. Both hosts and the save buttons are then enabled again, and
        /// the button reads Start Recording as after Stop Recording.
        /// </summary>
        private void PluginEvents_Plugin_RecordingCancelled( IPluginHost_v1 pluginHost_v1 )
        {
            // Handles a cancel from the primary host; the block below handles one from the
            // secondary. When this block already cleared m_secondarySaveRecording, the second
            // block is skipped.
            if( m_primarySaveRecording == true && pluginHost_v1 == m_parentHandle )
            {
                PluginEvents.Plugin_EnableHost( pluginHost_v1, true );
                m_primarySaveRecording = false;
                if( m_secondarySaveRecording == true )
                {
                    lock( m_ParentOfSecondaryHandleLock )
                    {
                        if( m_parentOfSecondaryHandle != null )
                        {
                            PluginEvents.Plugin_StopRecording( m_parentOfSecondaryHandle );
                            m_secondarySaveRecording = false;
                            PluginEvents.Plugin_EnableHost( m_parentOfSecondaryHandle, true );
                        }
                    }
                }
                if( InvokeRequired == true )
                {
                    BeginInvoke( m_enableSaveButtons, true );
                    BeginInvoke( m_enableSaveConfiguration, true );
                    BeginInvoke( new System.Action( () => btnRecordImagesToggle.Text = "Start Recording" ) );
                }
                else
                {
                    EnableSaveControls( true );
                    EnableSaveConfiguration( true );
                    btnRecordImagesToggle.Text = "Start Recording";
                }
            }
            if( m_secondarySaveRecording == true )
            {
                lock( m_ParentOfSecondaryHandleLock )
                {
                    if( m_parentOfSecondaryHandle != null )
                    {
                        if( pluginHost_v1 == m_parentOfSecondaryHandle )
                        {
                            PluginEvents.Plugin_EnableHost( pluginHost_v1, true );
                            m_secondarySaveRecording = false;
                            if( m_primarySaveRecording == true )
                            {
                                PluginEvents.Plugin_StopRecording( m_parentHandle );
                                m_primarySaveRecording = false;
                                PluginEvents.Plugin_EnableHost( m_parentHandle, true );
                            }
                            if( InvokeRequired == true )
                            {
                                BeginInvoke( m_enableSaveButtons, true );
                                BeginInvoke( m_enableSaveConfiguration, true );
                                BeginInvoke( new System.Action( () => btnRecordImagesToggle.Text = "Start Recording" ) );
                            }
                            else
                            {
                                EnableSaveControls( true );
                                EnableSaveConfiguration( true );
                                btnRecordImagesToggle.Text = "Start Recording";
                            }
                        }
                    }
                    else
                    {
                        m_secondarySaveSnapshot = false;
                    }
                }
            }
        }
        /// <summary>
        /// Clears the snapshot flag of whichever host cancelled and re-enables that host. The
        /// buttons are re-enabled only once neither camera still has a snapshot pending, matching
        /// the rule in PluginEvents_Plugin_ReceiveFrameUpdates.
        /// </summary>
        private void PluginEvents_Plugin_SingleImageSaveCancelled( IPluginHost_v1 pluginHost_v1 )
        {
            if( m_primarySaveSnapshot == true && pluginHost_v1 == m_parentHandle )
            {
                PluginEvents.Plugin_EnableHost( pluginHost_v1, true );
                m_primarySaveSnapshot = false;
                if( m_secondarySaveSnapshot == false )
                {
                    if( InvokeRequired == true )
                    {
                        BeginInvoke( m_enableSaveButtons, true );
                        BeginInvoke( m_enableSaveConfiguration, true );
                    }
                    else
                    {
                        EnableSaveControls( true );
                        EnableSaveConfiguration( true );
                    }
                }
            }
            if( m_secondarySaveSnapshot == true )
            {
                lock( m_ParentOfSecondaryHandleLock )
                {
                    if( m_parentOfSecondaryHandle != null )
                    {
                        if( pluginHost_v1 == m_parentOfSecondaryHandle )
                        {
                            PluginEvents.Plugin_EnableHost( pluginHost_v1, true );
                            m_secondarySaveSnapshot = false;
                            if( m_primarySaveSnapshot == false )
                            {
                                if( InvokeRequired == true )
                                {
                                    BeginInvoke( m_enableSaveButtons, true );
                                    BeginInvoke( m_enableSaveConfiguration, true );
                                }
                                else
                                {
                                    EnableSaveControls( true );
                                    EnableSaveConfiguration( true );
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no secondary source the pending flag is dropped, so it cannot hold
                        // up the rest of the sequence.
                        m_secondarySaveSnapshot = false;
                    }
                }
            }
        }
        /// <summary>
        /// CheckedChanged fires for the button being unchecked as well as the one being checked, so
        /// each radio handler acts only when its own button becomes checked.
        /// </summary>
        private void rbBlueFalseColorBackground_CheckedChanged(object sender, EventArgs e)
        {
            if (rbBlueFalseColorBackground.Checked == true)
            {
                m_primaryChannelToProcess = ChannelToProcess.BLUE;
            }
        }
        private void rbBlueFalseColorOverlay_CheckedChanged(object sender, EventArgs e)
        {
            if (rbBlueFalseColorOverlay.Checked == true)
            {
                m_secondaryChannelToProcess = ChannelToProcess.BLUE;
            }
        }

        private void rbGreenFalseColorBackground_CheckedChanged(object sender, EventArgs e)
        {
            if (rbGreenFalseColorBackground.Checked == true)
            {
                m_primaryChannelToProcess = ChannelToProcess.GREEN;
            }
        }
        private void rbGreenFalseColorOverlay_CheckedChanged(object sender, EventArgs e)
        {
            if (rbGreenFalseColorOverlay.Checked == true)
            {
                m_secondaryChannelToProcess = ChannelToProcess.GREEN;
            }
        }
        private void rbNoFalseColorBackground_CheckedChanged(object sender, EventArgs e)
        {
            if (rbNoFalseColorBackground.Checked == true)
            {
                m_primaryChannelToProcess = ChannelToProcess.NONE;
            }
        }
        private void rbNoFalseColorOverlay_CheckedChanged(object sender, EventArgs e)
        {
            if (rbNoFalseColorOverlay.Checked == true)
            {
                m_secondaryChannelToProcess = ChannelToProcess.NONE;
            }
        }
        private void rbRedFalseColorBackground_CheckedChanged(object sender, EventArgs e)
        {
            if (rbRedFalseColorBackground.Checked == true)
            {
                m_primaryChannelToProcess = ChannelToProcess.RED;
            }
        }
        private void rbRedFalseColorOverlay_CheckedChanged(object sender, EventArgs e)
        {
            if (rbRedFalseColorOverlay.Checked == true)
            {
                m_secondaryChannelToProcess = ChannelToProcess.RED;
            }
        }
        /// <summary>
        /// Setting nmOpacity.Value raises nmOpacity_ValueChanged, which runs UpdateOpacity; the
        /// next line computes the same alpha again with the same formula.
        /// </summary>
        private void tbOpacity_ValueChanged(object sender, EventArgs e)
        {
            nmOpacity.Value = tbOpacity.Value;
            m_alphaOpacity = (int)(((nmOpacity.Value / nmOpacity.Maximum) * nmThresholdBackground.Maximum));
        }
        private void tbThresholdBackground_ValueChanged( object sender, EventArgs e )
        {
            // Keeps the numeric box and m_primaryThreshold in step with the trackbar; the echoed
            // event carries an equal value and stops there.
            nmThresholdBackground.Value = m_primaryThreshold = tbThresholdBackground.Value;
        }
        private void tbThresholdOverlay_ValueChanged( object sender, EventArgs e )
        {
            nmThresholdOverlay.Value = m_secondaryThreshold = tbThresholdOverlay.Value;
        }
        /// <summary>
        /// Flips m_doOverlay first, so every branch sees the new state. Turning on starts video on
        /// both hosts and sends a null overlay to the primary. Turning off during a recording stops
        /// the recording through the record button's handler instead of stopping video; m_doOverlay
        /// is already false by then, so that handler does not restart video.
        /// </summary>
        private void ToggleOverlay()
        {
            m_doOverlay = !m_doOverlay;
            if( m_doOverlay == true )
            {
                PluginEvents.Plugin_StartVideo( m_parentHandle );
                PluginEvents.Plugin_OverlayFromPlugin( m_parentHandle, null );
                lock( m_ParentOfSecondaryHandleLock )
                {
                    if( m_parentOfSecondaryHandle != null )
                    {
                        PluginEvents.Plugin_StartVideo( m_parentOfSecondaryHandle );
                    }
                }
            }
            else if (m_primarySaveRecording == true)
            {
                btnRecordImagesToggle_Click(this, EventArgs.Empty);
            }
            else
            {
                PluginEvents.Plugin_StopVideo( m_parentHandle );
                lock (m_ParentOfSecondaryHandleLock)
                {
                    if (m_parentOfSecondaryHandle != null)
                    {
                        PluginEvents.Plugin_StopVideo(m_parentOfSecondaryHandle);
                    }
                }
            }
            btnOverlaySessionToggle.Text = m_doOverlay == true ? "Stop Overlay" : "Start Overlay";
        }

        /// <summary>
        /// Builds the settings from the current controls, with thresholds taken from the trackbars
        /// and opacity from the numeric box, and saves them before the configurator is disposed,
        /// because GetCurrentParameters needs it. It then stops any overlay, sends a null overlay
        /// to the primary host and removes every subscription made in the constructor.
        /// </summary>
        private void TELDEVIAOverlayMainUI_FormClosing( object sender, FormClosingEventArgs e )
        {
            if (isClosed)
                return;
            
            var settings = new TELDEVIAOverlaySettingsParameters(m_primaryChannelToProcess, 
                                                            chkFlipHorizontalBackground.Checked, 
                                                            chkFlipVerticalBackground.Checked, 
                                                            tbThresholdBackground.Value, 
                                                            m_secondaryChannelToProcess, 
                                                            chkFlipHorizontalOverlay.Checked, 
                                                            chkFlipVerticalOverlay.Checked, 
                                                            tbThresholdOverlay.Value, 
                                                            nmOpacity.Value, 
                                                            m_teldeviaOverlaySaveConfigurator.GetCurrentParameters());
            settings.SetInSettingDictionary(m_settingsDictionary);
            
            m_settingsDictionary.Save();

            // Marks the title while shutdown work continues.
            Text += " --- Shutting Down. Please Wait.";
            
            if (m_doOverlay == true)
            {
                ToggleOverlay();
            }
            if( m_teldeviaOverlaySaveConfigurator != null ) //Destroy on close
            {
                m_teldeviaOverlaySaveConfigurator.Dispose();
                m_teldeviaOverlaySaveConfigurator = null;
            }

            PluginEvents.Plugin_OverlayFromPlugin( m_parentHandle, null );
            PluginEvents.Plugin_HostNotifyPresence -= PluginEvents_Plugin_HostNotifyPresence;
            PluginEvents.Plugin_ReceiveBitmapUpdates -= PluginEvents_Plugin_ReceiveBitmapUpdates;
            PluginEvents.Plugin_ReceiveFrameUpdates -= PluginEvents_Plugin_ReceiveFrameUpdates;
            PluginEvents.Plugin_RecordingCancelled -= PluginEvents_Plugin_RecordingCancelled;
            PluginEvents.Plugin_SingleImageSaveCancelled -= PluginEvents_Plugin_SingleImageSaveCancelled;
            isClosed = true;
        }
        private void TELDEVIAOverlayMainUI_Load( object sender, EventArgs e )
        {
            // Runs after the constructor has subscribed PluginEvents_Plugin_HostNotifyPresence, so
            // presence notices raised in response reach this form.
            PluginEvents.Plugin_HostAnnouncePresence();
        }

        /// <summary>
        /// Adding appends the name, selects the first entry if nothing is selected, and fills
        /// m_parentOfSecondaryHandle only if it is empty. Removing finds the name, drops the entry
        /// at the same index from both lists, and, when it was the selected one, falls back to
        /// entry 0 or to null.
        /// </summary>
        private void UpdateSecondaryCameraList( string secondaryCameraName, bool addToList )
        {
            if( addToList == true )
            {
                cbSerialNumberOverlay.Items.Add( secondaryCameraName );
                if( cbSerialNumberOverlay.Items.Count == 1 && cbSerialNumberOverlay.SelectedIndex < 0 ) //Present element 0 by default.
                {
                    // Setting SelectedIndex raises cbSerialNumberOverlay_SelectedIndexChanged,
                    // which sets the source handle from the list at index 0.
                    cbSerialNumberOverlay.SelectedIndex = 0;
                }
                lock( m_ParentOfSecondaryHandleLock )
                {
                    if( m_parentOfSecondaryHandle == null )
                    {
                        m_parentOfSecondaryHandle = m_secondaryCameraHandleList[cbSerialNumberOverlay.SelectedIndex];
                    }
                }
            }
            else
            {
                var selectedIndex = cbSerialNumberOverlay.SelectedIndex;
                for( var i = 0; i < cbSerialNumberOverlay.Items.Count; i++ )
                {
                    if( cbSerialNumberOverlay.Items[i].ToString() == secondaryCameraName )
                    {
                        cbSerialNumberOverlay.Items.RemoveAt( i );
                        // Removing from both lists at index i keeps names and handles aligned.
                        m_secondaryCameraHandleList.RemoveAt( i );
                        if( selectedIndex == i ) //OverlaySource's selected value has been disabled.
                        {
                            lock( m_ParentOfSecondaryHandleLock )
                            {
                                if( cbSerialNumberOverlay.Items.Count > 0 ) //Present element 0 by default.
                                {
                                    cbSerialNumberOverlay.SelectedIndex = 0;
                                    m_parentOfSecondaryHandle = m_secondaryCameraHandleList[0];
                                }
                                else
                                {
                                    m_parentOfSecondaryHandle = null; //No cameras in OverlaySource's list.
                                }
                            }
                            if( m_doOverlay == true )
                            {
                                // Runs after the source has been replaced, so ToggleOverlay stops
                                // video on the new source handle, if any, rather than on the
                                // removed one.
                                ToggleOverlay(); //Turn off Overlay if it's on; otherwise, do nothing.
                            }
                            break;
                        }
                        else if( selectedIndex < i ) //An index above the currently selected index has been disabled.
                        {
                            // An entry above the selection does not affect the selected source.
                            break;
                        }
                        else
                        {
                            lock( m_ParentOfSecondaryHandleLock )
                            {
                                if( m_parentOfSecondaryHandle == null )
                                {
                                    m_parentOfSecondaryHandle = m_secondaryCameraHandleList[cbSerialNumberOverlay.SelectedIndex];
                                }
                            }
                        }
                        break;
                    }
                }
            }
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Creates and lays out the controls and wires their events. The threshold controls range
        /// from 0 to 255, tbOpacity from 0 to 100, and nmOpacity keeps its default range of 0 to
        /// 100, which UpdateOpacity's scaling relies on.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( TELDEVIAOverlayMainUI ) );
            this.panelOverlayMain = new Panel();
            this.chkFlipVerticalOverlay = new CheckBox();
            this.chkFlipHorizontalOverlay = new CheckBox();
            this.chkFlipVerticalBackground = new CheckBox();
            this.chkFlipHorizontalBackground = new CheckBox();
            this.cbSerialNumberOverlay = new ComboBox();
            this.btnOpenSaveFolder = new Button();
            this.lblSaveFolderPathPreview = new Label();
            this.btnOverlaySessionToggle = new Button();
            this.btnRecordImagesToggle = new Button();
            this.btnSaveSingleImage = new Button();
            this.btnConfigureSave = new Button();
            this.lblSaveImages = new Label();
            this.panelSeparatorSaveImages = new Panel();
            this.lblOpacity = new Label();
            this.nmOpacity = new NumericUpDown();
            this.tbOpacity = new TrackBar();
            this.lblPresentBackgroundSerialNumber = new Label();
            this.lblFalseColorBackGround = new Label();
            this.lblControlsOverlay = new Label();
            this.panelSeparatorOverlay = new Panel();
            this.lblThresholdOverlay = new Label();
            this.nmThresholdOverlay = new NumericUpDown();
            this.tbThresholdOverlay = new TrackBar();
            this.lblFalseColorOverlay = new Label();
            this.panelFalseColorOverlay = new Panel();
            this.rbNoFalseColorOverlay = new RadioButton();
            this.rbBlueFalseColorOverlay = new RadioButton();
            this.rbGreenFalseColorOverlay = new RadioButton();
            this.rbRedFalseColorOverlay = new RadioButton();
            this.lblSerialNumberOverlay = new Label();
            this.lblSerialNumberBackground = new Label();
            this.lblControlsBackground = new Label();
            this.panelSeparatorBackground = new Panel();
            this.lblThresholdBackground = new Label();
            this.nmThresholdBackground = new NumericUpDown();
            this.tbThresholdBackground = new TrackBar();
            this.panelFalseColorBackground = new Panel();
            this.rbNoFalseColorBackground = new RadioButton();
            this.rbBlueFalseColorBackground = new RadioButton();
            this.rbGreenFalseColorBackground = new RadioButton();
            this.rbRedFalseColorBackground = new RadioButton();
            this.panelSeparatorPathPreview = new Panel();
            this.panelOverlayMain.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.nmOpacity ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.tbOpacity ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.nmThresholdOverlay ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.tbThresholdOverlay ) ).BeginInit();
            this.panelFalseColorOverlay.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.nmThresholdBackground ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.tbThresholdBackground ) ).BeginInit();
            this.panelFalseColorBackground.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelOverlayMain
            // 
            this.panelOverlayMain.BackColor = SystemColors.ControlLight;
            this.panelOverlayMain.Controls.Add( this.chkFlipVerticalOverlay );
            this.panelOverlayMain.Controls.Add( this.chkFlipHorizontalOverlay );
            this.panelOverlayMain.Controls.Add( this.chkFlipVerticalBackground );
            this.panelOverlayMain.Controls.Add( this.chkFlipHorizontalBackground );
            this.panelOverlayMain.Controls.Add( this.cbSerialNumberOverlay );
            this.panelOverlayMain.Controls.Add( this.btnOpenSaveFolder );
            this.panelOverlayMain.Controls.Add( this.lblSaveFolderPathPreview );
            this.panelOverlayMain.Controls.Add( this.btnOverlaySessionToggle );
            this.panelOverlayMain.Controls.Add( this.btnRecordImagesToggle );
            this.panelOverlayMain.Controls.Add( this.btnSaveSingleImage );
            this.panelOverlayMain.Controls.Add( this.btnConfigureSave );
            this.panelOverlayMain.Controls.Add( this.lblSaveImages );
            this.panelOverlayMain.Controls.Add( this.panelSeparatorSaveImages );
            this.panelOverlayMain.Controls.Add( this.lblOpacity );
            this.panelOverlayMain.Controls.Add( this.nmOpacity );
            this.panelOverlayMain.Controls.Add( this.tbOpacity );
            this.panelOverlayMain.Controls.Add( this.lblPresentBackgroundSerialNumber );
            this.panelOverlayMain.Controls.Add( this.lblFalseColorBackGround );
            this.panelOverlayMain.Controls.Add( this.lblControlsOverlay );
            this.panelOverlayMain.Controls.Add( this.panelSeparatorOverlay );
            this.panelOverlayMain.Controls.Add( this.lblThresholdOverlay );
            this.panelOverlayMain.Controls.Add( this.nmThresholdOverlay );
            this.panelOverlayMain.Controls.Add( this.tbThresholdOverlay );
            this.panelOverlayMain.Controls.Add( this.lblFalseColorOverlay );
            this.panelOverlayMain.Controls.Add( this.panelFalseColorOverlay );
            this.panelOverlayMain.Controls.Add( this.lblSerialNumberOverlay );
            this.panelOverlayMain.Controls.Add( this.lblSerialNumberBackground );
            this.panelOverlayMain.Controls.Add( this.lblControlsBackground );
            this.panelOverlayMain.Controls.Add( this.panelSeparatorBackground );
            this.panelOverlayMain.Controls.Add( this.lblThresholdBackground );
            this.panelOverlayMain.Controls.Add( this.nmThresholdBackground );
            this.panelOverlayMain.Controls.Add( this.tbThresholdBackground );
            this.panelOverlayMain.Location = new Point( 12, 12 );
            this.panelOverlayMain.Name = "panelOverlayMain";
            this.panelOverlayMain.Size = new Size( 545, 492 );
            this.panelOverlayMain.TabIndex = 11;
            // 
            // chkFlipVerticalOverlay
            // 
            this.chkFlipVerticalOverlay.AutoSize = true;
            this.chkFlipVerticalOverlay.Location = new Point( 135, 194 );
            this.chkFlipVerticalOverlay.Name = "chkFlipVerticalOverlay";
            this.chkFlipVerticalOverlay.RightToLeft = RightToLeft.No;
            this.chkFlipVerticalOverlay.Size = new Size( 80, 17 );
            this.chkFlipVerticalOverlay.TabIndex = 50;
            this.chkFlipVerticalOverlay.Text = "Flip Vertical";
            this.chkFlipVerticalOverlay.UseVisualStyleBackColor = true;
            // 
            // chkFlipHorizontalOverlay
            // 
            this.chkFlipHorizontalOverlay.AutoSize = true;
            this.chkFlipHorizontalOverlay.Location = new Point( 29, 194 );
            this.chkFlipHorizontalOverlay.Name = "chkFlipHorizontalOverlay";
            this.chkFlipHorizontalOverlay.Size = new Size( 92, 17 );
            this.chkFlipHorizontalOverlay.TabIndex = 49;
            this.chkFlipHorizontalOverlay.Text = "Flip Horizontal";
            this.chkFlipHorizontalOverlay.UseVisualStyleBackColor = true;
            // 
            // chkFlipVerticalBackground
            // 
            this.chkFlipVerticalBackground.AutoSize = true;
            this.chkFlipVerticalBackground.Location = new Point( 135, 85 );
            this.chkFlipVerticalBackground.Name = "chkFlipVerticalBackground";
            this.chkFlipVerticalBackground.RightToLeft = RightToLeft.No;
            this.chkFlipVerticalBackground.Size = new Size( 80, 17 );
            this.chkFlipVerticalBackground.TabIndex = 48;
            this.chkFlipVerticalBackground.Text = "Flip Vertical";
            this.chkFlipVerticalBackground.UseVisualStyleBackColor = true;
            // 
            // chkFlipHorizontalBackground
            // 
            this.chkFlipHorizontalBackground.AutoSize = true;
            this.chkFlipHorizontalBackground.Location = new Point( 29, 85 );
            this.chkFlipHorizontalBackground.Name = "chkFlipHorizontalBackground";
            this.chkFlipHorizontalBackground.Size = new Size( 92, 17 );
            this.chkFlipHorizontalBackground.TabIndex = 47;
            this.chkFlipHorizontalBackground.Text = "Flip Horizontal";
            this.chkFlipHorizontalBackground.UseVisualStyleBackColor = true;
            // 
            // cbSerialNumberOverlay
            // 
            this.cbSerialNumberOverlay.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbSerialNumberOverlay.FormattingEnabled = true;
            this.cbSerialNumberOverlay.Location = new Point( 106, 146 );
            this.cbSerialNumberOverlay.Name = "cbSerialNumberOverlay";
            this.cbSerialNumberOverlay.Size = new Size( 115, 21 );
            this.cbSerialNumberOverlay.TabIndex = 46;
            this.cbSerialNumberOverlay.SelectedIndexChanged += new EventHandler( this.cbSerialNumberOverlay_SelectedIndexChanged );
            // 
            // btnOpenSaveFolder
            // 
            this.btnOpenSaveFolder.Location = new Point( 400, 461 );
            this.btnOpenSaveFolder.Name = "btnOpenSaveFolder";
            this.btnOpenSaveFolder.Size = new Size( 124, 23 );
            this.btnOpenSaveFolder.TabIndex = 45;
            this.btnOpenSaveFolder.Text = "Open Save Folder";
            this.btnOpenSaveFolder.UseVisualStyleBackColor = true;
            this.btnOpenSaveFolder.Click += new EventHandler( this.btnOpenSaveFolder_Click );
            // 
            // lblSaveFolderPathPreview
            // 
            this.lblSaveFolderPathPreview.AutoSize = true;
            this.lblSaveFolderPathPreview.Location = new Point( 24, 467 );
            this.lblSaveFolderPathPreview.Name = "lblSaveFolderPathPreview";
            this.lblSaveFolderPathPreview.Size = new Size( 124, 13 );
            this.lblSaveFolderPathPreview.TabIndex = 44;
            this.lblSaveFolderPathPreview.Text = "d:\\MyScans\\2015-10-13";
            // 
            // btnOverlaySessionToggle
            // 
            this.btnOverlaySessionToggle.Location = new Point( 212, 392 );
            this.btnOverlaySessionToggle.Name = "btnOverlaySessionToggle";
            this.btnOverlaySessionToggle.Size = new Size( 125, 40 );
            this.btnOverlaySessionToggle.TabIndex = 43;
            this.btnOverlaySessionToggle.Text = "Start Overlay";
            this.btnOverlaySessionToggle.UseVisualStyleBackColor = true;
            this.btnOverlaySessionToggle.Click += new EventHandler( this.btnOverlaySessionToggle_Click );
            // 
            // btnRecordImagesToggle
            // 
            this.btnRecordImagesToggle.Location = new Point( 400, 316 );
            this.btnRecordImagesToggle.Name = "btnRecordImagesToggle";
            this.btnRecordImagesToggle.Size = new Size( 125, 40 );
            this.btnRecordImagesToggle.TabIndex = 40;
            this.btnRecordImagesToggle.Text = "Start Recording";
            this.btnRecordImagesToggle.UseVisualStyleBackColor = true;
            this.btnRecordImagesToggle.Click += new EventHandler( this.btnRecordImagesToggle_Click );
            // 
            // btnSaveSingleImage
            // 
            this.btnSaveSingleImage.Location = new Point( 212, 316 );
            this.btnSaveSingleImage.Name = "btnSaveSingleImage";
            this.btnSaveSingleImage.Size = new Size( 125, 40 );
            this.btnSaveSingleImage.TabIndex = 37;
            this.btnSaveSingleImage.Text = "Save Single Image";
            this.btnSaveSingleImage.UseVisualStyleBackColor = true;
            this.btnSaveSingleImage.Click += new EventHandler( this.btnSaveSingleImage_Click );
            // 
            // btnConfigureSave
            // 
            this.btnConfigureSave.Location = new Point( 24, 316 );
            this.btnConfigureSave.Name = "btnConfigureSave";
            this.btnConfigureSave.Size = new Size( 125, 40 );
            this.btnConfigureSave.TabIndex = 34;
            this.btnConfigureSave.Text = "Save Options";
            this.btnConfigureSave.UseVisualStyleBackColor = true;
            this.btnConfigureSave.Click += new EventHandler( this.btnConfigureSave_Click );
            // 
            // lblSaveImages
            // 
            this.lblSaveImages.AutoSize = true;
            this.lblSaveImages.Location = new Point( 24, 294 );
            this.lblSaveImages.Name = "lblSaveImages";
            this.lblSaveImages.Size = new Size( 69, 13 );
            this.lblSaveImages.TabIndex = 33;
            this.lblSaveImages.Text = "Save Images";
            // 
            // panelSeparatorSaveImages
            // 
            this.panelSeparatorSaveImages.BackColor = SystemColors.ControlText;
            this.panelSeparatorSaveImages.Location = new Point( 24, 310 );
            this.panelSeparatorSaveImages.Name = "panelSeparatorSaveImages";
            this.panelSeparatorSaveImages.Size = new Size( 500, 1 );
            this.panelSeparatorSaveImages.TabIndex = 32;
            // 
            // lblOpacity
            // 
            this.lblOpacity.AutoSize = true;
            this.lblOpacity.Location = new Point( 135, 242 );
            this.lblOpacity.Name = "lblOpacity";
            this.lblOpacity.Size = new Size( 46, 13 );
            this.lblOpacity.TabIndex = 31;
            this.lblOpacity.Text = "Opacity:";
            // 
            // nmOpacity
            // 
            this.nmOpacity.Location = new Point( 343, 236 );
            this.nmOpacity.Name = "nmOpacity";
            this.nmOpacity.Size = new Size( 65, 20 );
            this.nmOpacity.TabIndex = 30;
            this.nmOpacity.TextAlign = HorizontalAlignment.Center;
            this.nmOpacity.ValueChanged += new EventHandler( this.nmOpacity_ValueChanged );
            // 
            // tbOpacity
            // 
            this.tbOpacity.Location = new Point( 187, 237 );
            this.tbOpacity.Maximum = 100;
            this.tbOpacity.Name = "tbOpacity";
            this.tbOpacity.Size = new Size( 150, 45 );
            this.tbOpacity.TabIndex = 29;
            this.tbOpacity.TickStyle = TickStyle.None;
            this.tbOpacity.ValueChanged += new EventHandler( this.tbOpacity_ValueChanged );
            // 
            // lblPresentBackgroundSerialNumber
            // 
            this.lblPresentBackgroundSerialNumber.AutoSize = true;
            this.lblPresentBackgroundSerialNumber.Location = new Point( 106, 35 );
            this.lblPresentBackgroundSerialNumber.Name = "lblPresentBackgroundSerialNumber";
            this.lblPresentBackgroundSerialNumber.Size = new Size( 37, 13 );
            this.lblPresentBackgroundSerialNumber.TabIndex = 28;
            this.lblPresentBackgroundSerialNumber.Text = "99999";
            // 
            // lblFalseColorBackGround
            // 
            this.lblFalseColorBackGround.AutoSize = true;
            this.lblFalseColorBackGround.BackColor = SystemColors.ControlLight;
            this.lblFalseColorBackGround.Location = new Point( 230, 47 );
            this.lblFalseColorBackGround.Name = "lblFalseColorBackGround";
            this.lblFalseColorBackGround.Size = new Size( 62, 13 );
            this.lblFalseColorBackGround.TabIndex = 13;
            this.lblFalseColorBackGround.Text = "False Color:";
            // 
            // lblControlsOverlay
            // 
            this.lblControlsOverlay.AutoSize = true;
            this.lblControlsOverlay.Location = new Point( 26, 122 );
            this.lblControlsOverlay.Name = "lblControlsOverlay";
            this.lblControlsOverlay.Size = new Size( 43, 13 );
            this.lblControlsOverlay.TabIndex = 25;
            this.lblControlsOverlay.Text = "Overlay";
            // 
            // panelSeparatorOverlay
            // 
            this.panelSeparatorOverlay.BackColor = SystemColors.ControlText;
            this.panelSeparatorOverlay.Location = new Point( 29, 138 );
            this.panelSeparatorOverlay.Name = "panelSeparatorOverlay";
            this.panelSeparatorOverlay.Size = new Size( 500, 1 );
            this.panelSeparatorOverlay.TabIndex = 24;
            // 
            // lblThresholdOverlay
            // 
            this.lblThresholdOverlay.AutoSize = true;
            this.lblThresholdOverlay.Location = new Point( 242, 195 );
            this.lblThresholdOverlay.Name = "lblThresholdOverlay";
            this.lblThresholdOverlay.Size = new Size( 57, 13 );
            this.lblThresholdOverlay.TabIndex = 23;
            this.lblThresholdOverlay.Text = "Threshold:";
            // 
            // nmThresholdOverlay
            // 
            this.nmThresholdOverlay.Location = new Point( 459, 188 );
            this.nmThresholdOverlay.Maximum = new decimal( new int[] { 255, 0, 0, 0 } );
            this.nmThresholdOverlay.Name = "nmThresholdOverlay";
            this.nmThresholdOverlay.Size = new Size( 65, 20 );
            this.nmThresholdOverlay.TabIndex = 20;
            this.nmThresholdOverlay.TextAlign = HorizontalAlignment.Center;
            this.nmThresholdOverlay.ValueChanged += new EventHandler( this.nmThresholdOverlay_ValueChanged );
            // 
            // tbThresholdOverlay
            // 
            this.tbThresholdOverlay.Location = new Point( 303, 189 );
            this.tbThresholdOverlay.Maximum = 255;
            this.tbThresholdOverlay.Name = "tbThresholdOverlay";
            this.tbThresholdOverlay.Size = new Size( 150, 45 );
            this.tbThresholdOverlay.TabIndex = 19;
            this.tbThresholdOverlay.TickStyle = TickStyle.None;
            this.tbThresholdOverlay.ValueChanged += new EventHandler( this.tbThresholdOverlay_ValueChanged );
            // 
            // lblFalseColorOverlay
            // 
            this.lblFalseColorOverlay.AutoSize = true;
            this.lblFalseColorOverlay.BackColor = SystemColors.ControlLight;
            this.lblFalseColorOverlay.Location = new Point( 233, 156 );
            this.lblFalseColorOverlay.Name = "lblFalseColorOverlay";
            this.lblFalseColorOverlay.Size = new Size( 62, 13 );
            this.lblFalseColorOverlay.TabIndex = 22;
            this.lblFalseColorOverlay.Text = "False Color:";
            // 
            // panelFalseColorOverlay
            // 
            this.panelFalseColorOverlay.BackColor = SystemColors.ControlLight;
            this.panelFalseColorOverlay.Controls.Add( this.rbNoFalseColorOverlay );
            this.panelFalseColorOverlay.Controls.Add( this.rbBlueFalseColorOverlay );
            this.panelFalseColorOverlay.Controls.Add( this.rbGreenFalseColorOverlay );
            this.panelFalseColorOverlay.Controls.Add( this.rbRedFalseColorOverlay );
            this.panelFalseColorOverlay.Location = new Point( 301, 146 );
            this.panelFalseColorOverlay.Name = "panelFalseColorOverlay";
            this.panelFalseColorOverlay.Size = new Size( 223, 36 );
            this.panelFalseColorOverlay.TabIndex = 21;
            // 
            // rbNoFalseColorOverlay
            // 
            this.rbNoFalseColorOverlay.AutoSize = true;
            this.rbNoFalseColorOverlay.Location = new Point( 170, 10 );
            this.rbNoFalseColorOverlay.Name = "rbNoFalseColorOverlay";
            this.rbNoFalseColorOverlay.Size = new Size( 51, 17 );
            this.rbNoFalseColorOverlay.TabIndex = 3;
            this.rbNoFalseColorOverlay.Text = "None";
            this.rbNoFalseColorOverlay.UseVisualStyleBackColor = true;
            this.rbNoFalseColorOverlay.CheckedChanged += new EventHandler( this.rbNoFalseColorOverlay_CheckedChanged );
            // 
            // rbBlueFalseColorOverlay
            // 
            this.rbBlueFalseColorOverlay.AutoSize = true;
            this.rbBlueFalseColorOverlay.Location = new Point( 119, 10 );
            this.rbBlueFalseColorOverlay.Name = "rbBlueFalseColorOverlay";
            this.rbBlueFalseColorOverlay.Size = new Size( 46, 17 );
            this.rbBlueFalseColorOverlay.TabIndex = 2;
            this.rbBlueFalseColorOverlay.Text = "Blue";
            this.rbBlueFalseColorOverlay.UseVisualStyleBackColor = true;
            this.rbBlueFalseColorOverlay.CheckedChanged += new EventHandler( this.rbBlueFalseColorOverlay_CheckedChanged );
            // 
            // rbGreenFalseColorOverlay
            // 
            this.rbGreenFalseColorOverlay.AutoSize = true;
            this.rbGreenFalseColorOverlay.Location = new Point( 60, 10 );
            this.rbGreenFalseColorOverlay.Name = "rbGreenFalseColorOverlay";
            this.rbGreenFalseColorOverlay.Size = new Size( 54, 17 );
            this.rbGreenFalseColorOverlay.TabIndex = 1;
            this.rbGreenFalseColorOverlay.Text = "Green";
            this.rbGreenFalseColorOverlay.UseVisualStyleBackColor = true;
            this.rbGreenFalseColorOverlay.CheckedChanged += new EventHandler( this.rbGreenFalseColorOverlay_CheckedChanged );
            // 
            // rbRedFalseColorOverlay
            // 
            this.rbRedFalseColorOverlay.AutoSize = true;
            this.rbRedFalseColorOverlay.Location = new Point( 10, 10 );
            this.rbRedFalseColorOverlay.Name = "rbRedFalseColorOverlay";
            this.rbRedFalseColorOverlay.Size = new Size( 45, 17 );
            this.rbRedFalseColorOverlay.TabIndex = 0;
            this.rbRedFalseColorOverlay.Text = "Red";
            this.rbRedFalseColorOverlay.UseVisualStyleBackColor = true;
            this.rbRedFalseColorOverlay.CheckedChanged += new EventHandler( this.rbRedFalseColorOverlay_CheckedChanged );
            // 
            // lblSerialNumberOverlay
            // 
            this.lblSerialNumberOverlay.AutoSize = true;
            this.lblSerialNumberOverlay.Location = new Point( 29, 150 );
            this.lblSerialNumberOverlay.Name = "lblSerialNumberOverlay";
            this.lblSerialNumberOverlay.Size = new Size( 76, 13 );
            this.lblSerialNumberOverlay.TabIndex = 26;
            this.lblSerialNumberOverlay.Text = "Serial Number:";
            // 
            // lblSerialNumberBackground
            // 
            this.lblSerialNumberBackground.AutoSize = true;
            this.lblSerialNumberBackground.Location = new Point( 26, 35 );
            this.lblSerialNumberBackground.Name = "lblSerialNumberBackground";
            this.lblSerialNumberBackground.Size = new Size( 76, 13 );
            this.lblSerialNumberBackground.TabIndex = 17;
            this.lblSerialNumberBackground.Text = "Serial Number:";
            // 
            // lblControlsBackground
            // 
            this.lblControlsBackground.AutoSize = true;
            this.lblControlsBackground.Location = new Point( 23, 11 );
            this.lblControlsBackground.Name = "lblControlsBackground";
            this.lblControlsBackground.Size = new Size( 62, 13 );
            this.lblControlsBackground.TabIndex = 16;
            this.lblControlsBackground.Text = "Backgound";
            // 
            // panelSeparatorBackground
            // 
            this.panelSeparatorBackground.BackColor = SystemColors.ControlText;
            this.panelSeparatorBackground.Location = new Point( 26, 27 );
            this.panelSeparatorBackground.Name = "panelSeparatorBackground";
            this.panelSeparatorBackground.Size = new Size( 500, 1 );
            this.panelSeparatorBackground.TabIndex = 15;
            // 
            // lblThresholdBackground
            // 
            this.lblThresholdBackground.AutoSize = true;
            this.lblThresholdBackground.Location = new Point( 242, 86 );
            this.lblThresholdBackground.Name = "lblThresholdBackground";
            this.lblThresholdBackground.Size = new Size( 57, 13 );
            this.lblThresholdBackground.TabIndex = 14;
            this.lblThresholdBackground.Text = "Threshold:";
            // 
            // nmThresholdBackground
            // 
            this.nmThresholdBackground.Location = new Point( 456, 80 );
            this.nmThresholdBackground.Maximum = new decimal( new int[] { 255, 0, 0, 0 } );
            this.nmThresholdBackground.Name = "nmThresholdBackground";
            this.nmThresholdBackground.Size = new Size( 65, 20 );
            this.nmThresholdBackground.TabIndex = 12;
            this.nmThresholdBackground.TextAlign = HorizontalAlignment.Center;
            this.nmThresholdBackground.ValueChanged += new EventHandler( this.nmThresholdBackground_ValueChanged );
            // 
            // tbThresholdBackground
            // 
            this.tbThresholdBackground.Location = new Point( 299, 79 );
            this.tbThresholdBackground.Maximum = 255;
            this.tbThresholdBackground.Name = "tbThresholdBackground";
            this.tbThresholdBackground.Size = new Size( 150, 45 );
            this.tbThresholdBackground.TabIndex = 11;
            this.tbThresholdBackground.TickStyle = TickStyle.None;
            this.tbThresholdBackground.ValueChanged += new EventHandler( this.tbThresholdBackground_ValueChanged );
            // 
            // panelFalseColorBackground
            // 
            this.panelFalseColorBackground.BackColor = SystemColors.ControlLight;
            this.panelFalseColorBackground.Controls.Add( this.rbNoFalseColorBackground );
            this.panelFalseColorBackground.Controls.Add( this.rbBlueFalseColorBackground );
            this.panelFalseColorBackground.Controls.Add( this.rbGreenFalseColorBackground );
            this.panelFalseColorBackground.Controls.Add( this.rbRedFalseColorBackground );
            this.panelFalseColorBackground.Location = new Point( 310, 47 );
            this.panelFalseColorBackground.Name = "panelFalseColorBackground";
            this.panelFalseColorBackground.Size = new Size( 223, 36 );
            this.panelFalseColorBackground.TabIndex = 12;
            // 
            // rbNoFalseColorBackground
            // 
            this.rbNoFalseColorBackground.AutoSize = true;
            this.rbNoFalseColorBackground.Location = new Point( 170, 10 );
            this.rbNoFalseColorBackground.Name = "rbNoFalseColorBackground";
            this.rbNoFalseColorBackground.Size = new Size( 51, 17 );
            this.rbNoFalseColorBackground.TabIndex = 3;
            this.rbNoFalseColorBackground.Text = "None";
            this.rbNoFalseColorBackground.UseVisualStyleBackColor = true;
            this.rbNoFalseColorBackground.CheckedChanged += new EventHandler( this.rbNoFalseColorBackground_CheckedChanged );
            // 
            // rbBlueFalseColorBackground
            // 
            this.rbBlueFalseColorBackground.AutoSize = true;
            this.rbBlueFalseColorBackground.Location = new Point( 119, 10 );
            this.rbBlueFalseColorBackground.Name = "rbBlueFalseColorBackground";
            this.rbBlueFalseColorBackground.Size = new Size( 46, 17 );
            this.rbBlueFalseColorBackground.TabIndex = 2;
            this.rbBlueFalseColorBackground.Text = "Blue";
            this.rbBlueFalseColorBackground.UseVisualStyleBackColor = true;
            this.rbBlueFalseColorBackground.CheckedChanged += new EventHandler( this.rbBlueFalseColorBackground_CheckedChanged );
            // 
            // rbGreenFalseColorBackground
            // 
            this.rbGreenFalseColorBackground.AutoSize = true;
            this.rbGreenFalseColorBackground.Location = new Point( 60, 10 );
            this.rbGreenFalseColorBackground.Name = "rbGreenFalseColorBackground";
            this.rbGreenFalseColorBackground.Size = new Size( 54, 17 );
            this.rbGreenFalseColorBackground.TabIndex = 1;
            this.rbGreenFalseColorBackground.Text = "Green";
            this.rbGreenFalseColorBackground.UseVisualStyleBackColor = true;
            this.rbGreenFalseColorBackground.CheckedChanged += new EventHandler( this.rbGreenFalseColorBackground_CheckedChanged );
            // 
            // rbRedFalseColorBackground
            // 
            this.rbRedFalseColorBackground.AutoSize = true;
            this.rbRedFalseColorBackground.Location = new Point( 10, 10 );
            this.rbRedFalseColorBackground.Name = "rbRedFalseColorBackground";
            this.rbRedFalseColorBackground.Size = new Size( 45, 17 );
            this.rbRedFalseColorBackground.TabIndex = 0;
            this.rbRedFalseColorBackground.Text = "Red";
            this.rbRedFalseColorBackground.UseVisualStyleBackColor = true;
            this.rbRedFalseColorBackground.CheckedChanged += new EventHandler( this.rbRedFalseColorBackground_CheckedChanged );
            // 
            // panelSeparatorPathPreview
            // 
            this.panelSeparatorPathPreview.BackColor = SystemColors.ControlText;
            this.panelSeparatorPathPreview.Location = new Point( 12, 468 );
            this.panelSeparatorPathPreview.Name = "panelSeparatorPathPreview";
            this.panelSeparatorPathPreview.Size = new Size( 545, 1 );
            this.panelSeparatorPathPreview.TabIndex = 25;
            // 
            // TELDEVIAOverlayMainUI
            // 
            this.AutoScaleDimensions = new SizeF( 6F, 13F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size( 571, 517 );
            this.Controls.Add( this.panelSeparatorPathPreview );
            this.Controls.Add( this.panelFalseColorBackground );
            this.Controls.Add( this.panelOverlayMain );
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ( (Icon)( resources.GetObject( "$this.Icon" ) ) );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TELDEVIAOverlayMainUI";
            this.Text = "TELDEVIA Overlay Plug-in";
            this.FormClosing += new FormClosingEventHandler( this.TELDEVIAOverlayMainUI_FormClosing );
            this.Load += new EventHandler( this.TELDEVIAOverlayMainUI_Load );
            this.panelOverlayMain.ResumeLayout( false );
            this.panelOverlayMain.PerformLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.nmOpacity ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.tbOpacity ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.nmThresholdOverlay ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.tbThresholdOverlay ) ).EndInit();
            this.panelFalseColorOverlay.ResumeLayout( false );
            this.panelFalseColorOverlay.PerformLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.nmThresholdBackground ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.tbThresholdBackground ) ).EndInit();
            this.panelFalseColorBackground.ResumeLayout( false );
            this.panelFalseColorBackground.PerformLayout();
            this.ResumeLayout( false );
        }
    }
}
