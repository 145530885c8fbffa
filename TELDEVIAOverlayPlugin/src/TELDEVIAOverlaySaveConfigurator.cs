/*
 * Provides a reusable dialog where the user picks a single-image format, a recording format, a
 * save folder and a file prefix, plus an immutable parameter object that carries these values to
 * and from a settings dictionary. The dialog copies a parameter object into fields, builds its
 * controls and then loads them, which fires the change handlers that keep fields, text boxes and a
 * preview label in step. Each time the dialog becomes visible it snapshots its fields; Cancel or
 * the close box restore that snapshot, while Ok keeps the edits. It never closes itself but raises
 * an event once per showing so its owner can take it down, and the owner reads the result through
 * GetCurrentParameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using Microsoft.WindowsAPICodePack.Dialogs;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.Settings;
using Thorlabs.TELDEVIA.JallaTroCore;
using Thorlabs.TELDEVIA.JallaTroViews;

namespace TELDEVIAOverlayPlugin
{
    public class TELDEVIAOverlaySaveConfigurator : Form
    {
        
        //
        // Private Class Members
        // 

        // configuration parameters for save
        private string m_saveFileName;
        /// <summary>
        /// Each Backup field holds its partner's value from the last construction or showing of the
        /// form; RestoreSaveConfiguration writes them back on Cancel or close.
        /// </summary>
        private string m_SaveFileNameBackup;

        private string m_saveFolderPath;
        private string m_SaveFolderPathBackup;

        private string m_singleFileExtension;
        private string m_SingleFileExtensionBackup;

        private string m_recordingFileExtension;
        private string m_RecordingFileExtensionBackup;

        /// <summary>
        /// Index into cbSingleImageFormat's list as filled in InitializeComponent: 0 TIFF, 1 PNG, 2
        /// JPG; an index outside that range makes the SelectedIndex assignments throw.
        /// </summary>
        private int m_singleFileFormatIdx; 
        private int m_singleFileFormatIdxBackup;

        /// <summary>
        /// Index into cbRecordingFormat's list: 0 is the AVI entry, 1 the TIF entry.
        /// </summary>
        private int m_recordingFileFormatIdx; 
        private int m_recordingFileFormatIdxBackup;

        // helper variables
        private bool m_requestedFormCloseFromParent;
		/// <summary>
		/// Cached once so VerifyFolderPath can test typed text with IndexOfAny.
		/// </summary>
		private readonly char[] m_invalidPathCharacters = Path.GetInvalidPathChars();

        // form controls
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panelSaveConfiguration;
        private System.Windows.Forms.Label lblSavePathPreview;
        private System.Windows.Forms.ComboBox cbRecordingFormat;
        private System.Windows.Forms.ComboBox cbSingleImageFormat;
        private System.Windows.Forms.Button btnBrowseFolderPath;
        private System.Windows.Forms.TextBox txtFolderPath;
        private System.Windows.Forms.TextBox txtFilePrefix;
        private System.Windows.Forms.Button btnCancelSaveConfiguration;
        private System.Windows.Forms.Button btnSetSaveConfiguration;
        private System.Windows.Forms.Label lblExample;
        private System.Windows.Forms.Label lblFilePrefix;
        private System.Windows.Forms.Label lblFolderPath;
        private System.Windows.Forms.Label lblRecordingFormat;
        private System.Windows.Forms.Label lblSingleImageFormat;

        //
        // Public events
        //
        public delegate void RequestCloseFromParentDelegate(Form childForm);
        /// <summary>
        /// Raised with this form as argument at most once per showing; because FormClosing always
        /// cancels, the handler is what takes the form down.
        /// </summary>
        public event RequestCloseFromParentDelegate RequestFormCloseFromParentEvent;

        //
        // Public class constructors and private instance initializers
        //
        #region Public Constructors and Initializers
        public TELDEVIAOverlaySaveConfigurator(TELDEVIAOverlaySaveConfiguratorParameters teldeviaOverlaySaveConfiguratorParameters)
        {
            // Fields are filled before the controls exist because InitializeSupport's control
            // assignments fire handlers that read and overwrite these fields.
            this.m_saveFileName = teldeviaOverlaySaveConfiguratorParameters.SaveFileName;
            this.m_saveFolderPath = teldeviaOverlaySaveConfiguratorParameters.SaveFolderPath;
            this.m_singleFileExtension = teldeviaOverlaySaveConfiguratorParameters.SingleFileExtension;
            this.m_recordingFileExtension = teldeviaOverlaySaveConfiguratorParameters.RecordingFileExtension;
            this.m_singleFileFormatIdx = teldeviaOverlaySaveConfiguratorParameters.SingleFileFormatIdx;
            this.m_recordingFileFormatIdx = teldeviaOverlaySaveConfiguratorParameters.RecordingFormatIdx;

            // Order matters: InitializeSupport assigns to the controls InitializeComponent
            // creates.
            InitializeComponent();
            InitializeSupport();
        }
        #endregion

        //
        // Public Properties
        //

        #region Public Properties
        public string SaveFolderPath
        {
            get { return this.m_saveFolderPath; }
            // A null value is ignored, so restoring a null backup keeps the current folder.
            private set
            {
                if(value != null)
                {
                    this.m_saveFolderPath = value;
                    this.txtFolderPath.Text = value;

                    //update the save path presented to the user
                    var exampleLabelParts = this.lblSavePathPreview.Text.Split(".".ToCharArray());
                    // Recovers the extension now shown from the preview text, e.g.
                    // "C:\Pics\image_C1_F001.png" splits on dots to a last part "png", giving
                    // ".png"; a preview without any dot yields the whole label text.
                    var fileExtension = "." + exampleLabelParts[exampleLabelParts.Length - 1];
                    this.UpdateSavePathPresentedToUser(fileExtension);
                }
            }
        }

        public string SaveFileName
        {
            get { return this.m_saveFileName; }
            private set
            {
                if(value != null)
                {
                    this.m_saveFileName = value;
                    this.txtFilePrefix.Text = value;

                    //update the save path presented to the user
                    var exampleLabelParts = this.lblSavePathPreview.Text.Split(".".ToCharArray());
                    // Same extension recovery as in SaveFolderPath, so changing the name keeps the
                    // preview's current extension.
                    var fileExtension = "." + exampleLabelParts[exampleLabelParts.Length - 1];
                    this.UpdateSavePathPresentedToUser(fileExtension);
                }
            }
        }

        public string SingleFileExtension
        {
            get { return this.m_singleFileExtension; }
            private set
            {
                // No null check here, so a null extension gives a preview ending at "_F001".
                this.m_singleFileExtension = value;

                //update the save path presented to the user
                this.UpdateSavePathPresentedToUser(this.m_singleFileExtension);
            }
        }

        public string RecordingFileExtension
        {
            get { return this.m_recordingFileExtension; }
            private set
            {
                // The preview shows whichever extension was set last, so choosing a recording
                // format switches the example to that extension.
                this.m_recordingFileExtension = value;

                //update the save path presented to the user
                this.UpdateSavePathPresentedToUser(this.m_recordingFileExtension);
            }
        }

        /// <summary>
        /// The parameter constructor checks the folder again: if it no longer exists the result
        /// holds the Pictures folder, and null names or extensions are replaced by defaults.
        /// </summary>
        public TELDEVIAOverlaySaveConfiguratorParameters GetCurrentParameters()
        {
            return new TELDEVIAOverlaySaveConfiguratorParameters(this.m_saveFileName, this.m_saveFolderPath, this.m_singleFileExtension, this.m_recordingFileExtension, this.m_singleFileFormatIdx, this.m_recordingFileFormatIdx);
        }
        #endregion

        //
        // Private Methods
        //

        #region Private Methods

        private void BackupSaveConfiguration()
        {
            // Called at construction and each time the form becomes visible, so the restore point
            // is the state at the start of the current showing.
            this.m_SaveFileNameBackup = this.m_saveFileName;
            this.m_SaveFolderPathBackup = this.m_saveFolderPath;
            this.m_SingleFileExtensionBackup = this.m_singleFileExtension;
            this.m_RecordingFileExtensionBackup = this.m_recordingFileExtension;
            this.m_singleFileFormatIdxBackup = this.m_singleFileFormatIdx;
            this.m_recordingFileFormatIdxBackup = this.m_recordingFileFormatIdx;
        }

        private void btnBrowseFolderPath_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog requires an existing path; on OK the choice goes through the property
                // so text box and preview follow, and on cancel nothing changes.
                if (OpenFolderDialog(this, this.SaveFolderPath, "Select Folder to Save Images to", out string userSelectedPath, true))
                {
                    this.SaveFolderPath = userSelectedPath;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported to the user rather than thrown, leaving the folder
                // unchanged.
                MessageReporter.ReportMessage(this, "Error using folder browser.", ex.Message, MessageType.Issue);
            }
        }

        private void btnCancelSaveConfiguration_Click(object sender, EventArgs e)
        {
            // After the event has been raised once, further Cancel, Ok or close actions do nothing
            // until VisibleChanged clears the flag on the next showing.
            if (!this.m_requestedFormCloseFromParent)
            {
                this.RestoreSaveConfiguration();
                this.RequestFormCloseFromParentEvent?.Invoke(this);
                this.m_requestedFormCloseFromParent = true;
            }
        }

        private void btnSetSaveConfiguration_Click(object sender, EventArgs e)
        {
            if (!this.m_requestedFormCloseFromParent)
            {
                // Ok restores nothing: every edit was written to the fields as it was made, so the
                // edits simply stand.
                this.RequestFormCloseFromParentEvent?.Invoke(this);
                this.m_requestedFormCloseFromParent = true;
            }
        }

        private void cbRecordingFormat_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Runs for user picks and for the SelectedIndex assignments in InitializeSupport and
            // RestoreSaveConfiguration; an item such as "Multipage TIF (*.tif)" is matched by
            // substring, giving ".tif".
            string extension = this.cbRecordingFormat.SelectedItem.ToString();
            this.m_recordingFileFormatIdx = this.cbRecordingFormat.SelectedIndex;
            this.UpdateRecordingFileExtension(extension);
        }

        private void cbSingleImageFormat_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // An item such as "PNG with Annotations (*.png)" becomes ".png" in
            // UpdateSingleFileExtension.
            string extension = this.cbSingleImageFormat.SelectedItem.ToString();
            this.m_singleFileFormatIdx = this.cbSingleImageFormat.SelectedIndex;
            this.UpdateSingleFileExtension(extension);
        }

        private string GetSafeFilename(string candidate)
        {
            // Splitting on invalid file-name characters and rejoining drops them, e.g. "run:1?"
            // becomes "run1"; an all-invalid name becomes empty.
            string safeName = string.Join("", candidate.Split(Path.GetInvalidFileNameChars()));
            return safeName;
        }

        private string GetSafeFilePath(string candidate)
        {
            // Uses the smaller invalid-path set, so directory separators survive the cleaning.
            string safeName = string.Join("", candidate.Split(Path.GetInvalidPathChars()));
            return safeName;
        }

        private void InitializeSupport()
        {
            //
            //load the known parameters in the form
            this.cbRecordingFormat.SelectedIndex = this.m_recordingFileFormatIdx;
            this.cbSingleImageFormat.SelectedIndex = this.m_singleFileFormatIdx;
            this.txtFolderPath.Text = this.SaveFolderPath;
            // Assigning the prefix fires TextChanged, which cleans the name and routes it through
            // SaveFileName; the folder text is assigned without validation because that only runs
            // on Enter or Leave.
            this.txtFilePrefix.Text = this.SaveFileName;

            //update the example label / image save path
            this.UpdateSavePathPresentedToUser(this.m_singleFileExtension);

            //update the backup of the current save configuration
            this.BackupSaveConfiguration();
        }

        /// <summary>
        /// Returns true with the chosen path only when the user presses OK; cancel gives false, and
        /// an exception is reported to the owner window and also gives false, each with a null
        /// path.
        /// </summary>
        private static bool OpenFolderDialog(Form ownerWindowOrNull, string initialFolderPathOrNull, string descriptionText, out string folderPath, bool ensurePathExists)
        {
            try
            {
                // An out parameter must be assigned on every path, so it is set before anything
                // can throw or return early.
                folderPath = null;

                // Construct dialog and set title
                CommonOpenFileDialog openDialog = new CommonOpenFileDialog()
                {
                    IsFolderPicker = true,
                    Title = descriptionText,
                    AddToMostRecentlyUsedList = false,
                    AllowNonFileSystemItems = false,
                    EnsureFileExists = ensurePathExists,
                    EnsurePathExists = ensurePathExists,
                    EnsureReadOnly = false,
                    EnsureValidNames = false,
                    Multiselect = false,
                    ShowPlacesList = true,
                    DefaultDirectory = initialFolderPathOrNull,
                    InitialDirectory = initialFolderPathOrNull
                };

                // Display the dialog
                if (openDialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    // User pressed OK
                    folderPath = openDialog.FileName;
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageReporter.ReportMessage(ownerWindowOrNull, "Error leverage CommonOpenFileDialog.", ex.Message, MessageType.Issue);
                folderPath = null;
            }

            return false;
        }

        private void RestoreSaveConfiguration()
        {
            // Name and folder go through their setters, so null backups are skipped and text boxes
            // and preview follow; the index assignments then fire SelectedIndexChanged only when
            // the index differs, rewriting index and extension from the list.
            this.SaveFileName = this.m_SaveFileNameBackup;
            this.SaveFolderPath = this.m_SaveFolderPathBackup;
            // A backup such as ".tif" contains "tif" and maps back to itself.
            this.UpdateSingleFileExtension(this.m_SingleFileExtensionBackup);
            this.UpdateRecordingFileExtension(this.m_RecordingFileExtensionBackup);
            this.cbSingleImageFormat.SelectedIndex = this.m_singleFileFormatIdxBackup;
            this.cbRecordingFormat.SelectedIndex = this.m_recordingFileFormatIdxBackup;
        }

        private void TELDEVIAOverlaySaveConfigurator_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is always cancelled, so the form stays alive and is reused. As with Cancel,
            // the values from the showing are restored and the parent is asked to close it
            // instead, once per showing.
            e.Cancel = true;
            if (!this.m_requestedFormCloseFromParent)
            {
                this.RestoreSaveConfiguration();
                this.RequestFormCloseFromParentEvent?.Invoke(this);
                this.m_requestedFormCloseFromParent = true;
            }
        }

        private void TELDEVIAOverlaySaveConfigurator_VisibleChanged(object sender, EventArgs e)
        {
            // Only becoming visible matters; hiding leaves flag and backup as they are.
            if (this.Visible)
            {
                // Clearing the flag lets this showing's Cancel, Ok or close raise the event once
                // more.
                this.m_requestedFormCloseFromParent = false;
                this.BackupSaveConfiguration();
            }
        }

        private void txtFilePrefix_TextChanged(object sender, System.EventArgs e)
        {
            // Runs on each keystroke; the setter writes the cleaned name back to the box, and that
            // second TextChanged finds nothing left to remove, so the value settles, e.g. typing
            // "a:" leaves "a".
            string newSaveFileName = this.GetSafeFilename(this.txtFilePrefix.Text);
            this.SaveFileName = newSaveFileName;
        }

        /// <summary>
        /// Every branch either commits the typed or cleaned path through SaveFolderPath, offering
        /// to create a missing folder first, or puts the last accepted folder back into the text
        /// box.
        /// </summary>
        private void VerifyFolderPath()
        {
            try
            {
                // does string contain invalid path characters 
                if (this.txtFolderPath.Text.IndexOfAny(this.m_invalidPathCharacters) != -1)
                {
                    //string contains invalid path characters
                    string validPathProposed = this.GetSafeFilePath(this.txtFolderPath.Text);
                    // If cleaning removes every character nothing happens: the text stays as typed
                    // and the property keeps its old folder.
                    if (validPathProposed != "")
                    {
                        DialogResult userIntentToCreateDirectory = MessageBox.Show("Folder path contains invalid characters:\n\n" + this.txtFolderPath.Text + "\n\nThis would be a valid folder path:\n\n" + validPathProposed + "\n\nWould you like me to create it for you?", "Folder Does Not Exist.", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                        if (userIntentToCreateDirectory == DialogResult.Yes)
                        {
                            //create the new directory
                            System.IO.Directory.CreateDirectory(validPathProposed);
                            this.SaveFolderPath = validPathProposed;
                            return;
                        }
                        else
                        {
                            //reset the field to its previous valid state
                            this.txtFolderPath.Text = this.SaveFolderPath;
                            return;
                        }
                    }
                }
                else
                {
                    if (System.IO.Directory.Exists(this.txtFolderPath.Text))
                    {
                        //update bound property
                        this.SaveFolderPath = this.txtFolderPath.Text;
                        return;
                    }
                    else
                    {
                        //folder does not exist, does the user want it created?
                        string rootDirectory = System.IO.Directory.GetDirectoryRoot(this.txtFolderPath.Text);
                        if (System.IO.Directory.Exists(rootDirectory))
                        {
                            DialogResult userIntentToCreateDirectory = MessageBox.Show("Folder does not exist:\n\n" + this.txtFolderPath.Text + "\n\nWould you like me to create it for you?", "Folder Does Not Exist.", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                            if (userIntentToCreateDirectory == DialogResult.Yes)
                            {
                                //create the new directory
                                System.IO.Directory.CreateDirectory(this.txtFolderPath.Text);
                                this.SaveFolderPath = this.txtFolderPath.Text;
                                return;
                            }
                            else
                            {
                                //reset the field to its previous valid state
                                this.txtFolderPath.Text = this.SaveFolderPath;
                                return;
                            }
                        }
                        else
                        {
                            //the root (i.e. M:\ on Windows particularly problematic with Google Drive application installed)
                            //does not exist so we cannot create the path.
                            MessageBox.Show("The root directory does not exist:\n\n" + rootDirectory + "\n\nIt is not possible to create your folder.\nPlease select a different save folder.", "Root Directory Does Not Exist.", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            // The root is missing, so the typed text is discarded for the last
                            // accepted folder.
                            this.txtFolderPath.Text = this.SaveFolderPath;
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Malformed paths that make the System.IO calls throw end here; the text box keeps
                // what was typed and the folder is unchanged.
                MessageReporter.ReportMessage(this, "Could not process the save folder path entered:\n" + this.txtFolderPath.Text, ex.Message, MessageType.Issue);
            }
        }

        private void txtFolderPath_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Return)
            {
                // Enter validates at once, without waiting for focus to leave the box.
                VerifyFolderPath();
            }
        }

        private void txtFolderPath_Leave(object sender, System.EventArgs e)
        {
            // Leave fires when focus moves to another control, including the Cancel and Ok
            // buttons, so validation and its message boxes run before their click handlers.
            this.VerifyFolderPath();
        }

        private void UpdateRecordingFileExtension(string extension)
        {
            // Matching is by substring in order, so an item naming both formats would map to
            // ".tif".
            if (extension.Contains("tif"))
            {
                this.RecordingFileExtension = ".tif";
            }
            else if (extension.Contains("avi"))
            {
                this.RecordingFileExtension = ".avi";
            }
            else
            {
                // An unmatched item is only reported; the extension keeps its previous value.
                MessageReporter.ReportMessage(this, "Unsupported file format for recording selected.", "Ensure the file format is incorrect and support for it is not available.", MessageType.Issue);
            }
        }

        private void UpdateSavePathPresentedToUser(string fileExtension)
        {
            // Built from the fields, not the text boxes, e.g. folder "C:\Pics", name "image" and
            // ".tif" give "C:\Pics\image_C1_F001.tif".
            this.lblSavePathPreview.Text = this.m_saveFolderPath + "\\" + this.m_saveFileName + "_C1_F001" + fileExtension;
        }

        private void UpdateSingleFileExtension(string extension)
        {
            // "tif" also matches text containing "tiff", so either maps to ".tif".
            if (extension.Contains("tif"))
            {
                this.SingleFileExtension = ".tif";
            }
            else if (extension.Contains("png"))
            {
                this.SingleFileExtension = ".png";
            }
            else if (extension.Contains("jpg"))
            {
                this.SingleFileExtension = ".jpg";
            }
            else
            {
                MessageReporter.ReportMessage(this, "Unsupported file format for single image save selected.", "Ensure the file format is incorrect and support for it is not available.", MessageType.Issue);
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes designer components only when called through Dispose, not from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Handlers are attached after the lists are filled and no selection is set here, so none
        /// fire during construction; the preview label's design text is replaced in
        /// InitializeSupport.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TELDEVIAOverlaySaveConfigurator));
            this.panelSaveConfiguration = new System.Windows.Forms.Panel();
            this.lblSavePathPreview = new System.Windows.Forms.Label();
            this.cbRecordingFormat = new System.Windows.Forms.ComboBox();
            this.cbSingleImageFormat = new System.Windows.Forms.ComboBox();
            this.btnBrowseFolderPath = new System.Windows.Forms.Button();
            this.txtFolderPath = new System.Windows.Forms.TextBox();
            this.txtFilePrefix = new System.Windows.Forms.TextBox();
            this.btnCancelSaveConfiguration = new System.Windows.Forms.Button();
            this.btnSetSaveConfiguration = new System.Windows.Forms.Button();
            this.lblExample = new System.Windows.Forms.Label();
            this.lblFilePrefix = new System.Windows.Forms.Label();
            this.lblFolderPath = new System.Windows.Forms.Label();
            this.lblRecordingFormat = new System.Windows.Forms.Label();
            this.lblSingleImageFormat = new System.Windows.Forms.Label();
            this.panelSaveConfiguration.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelSaveConfiguration
            // 
            this.panelSaveConfiguration.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panelSaveConfiguration.Controls.Add(this.lblSavePathPreview);
            this.panelSaveConfiguration.Controls.Add(this.cbRecordingFormat);
            this.panelSaveConfiguration.Controls.Add(this.cbSingleImageFormat);
            this.panelSaveConfiguration.Controls.Add(this.btnBrowseFolderPath);
            this.panelSaveConfiguration.Controls.Add(this.txtFolderPath);
            this.panelSaveConfiguration.Controls.Add(this.txtFilePrefix);
            this.panelSaveConfiguration.Controls.Add(this.btnCancelSaveConfiguration);
            this.panelSaveConfiguration.Controls.Add(this.btnSetSaveConfiguration);
            this.panelSaveConfiguration.Controls.Add(this.lblExample);
            this.panelSaveConfiguration.Controls.Add(this.lblFilePrefix);
            this.panelSaveConfiguration.Controls.Add(this.lblFolderPath);
            this.panelSaveConfiguration.Controls.Add(this.lblRecordingFormat);
            this.panelSaveConfiguration.Controls.Add(this.lblSingleImageFormat);
            this.panelSaveConfiguration.Location = new System.Drawing.Point(15, 16);
            this.panelSaveConfiguration.Name = "panelSaveConfiguration";
            this.panelSaveConfiguration.Size = new System.Drawing.Size(542, 222);
            this.panelSaveConfiguration.TabIndex = 14;
            // 
            // lblSavePathPreview
            // 
            this.lblSavePathPreview.AutoSize = true;
            this.lblSavePathPreview.Location = new System.Drawing.Point(69, 153);
            this.lblSavePathPreview.Name = "lblSavePathPreview";
            this.lblSavePathPreview.Size = new System.Drawing.Size(273, 13);
            this.lblSavePathPreview.TabIndex = 26;
            this.lblSavePathPreview.Text = "d:\\MyScans\\2015-10-13\\ExperimentalABC_C1_F003.tiff";
            // 
            // cbRecordingFormat
            // 
            this.cbRecordingFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRecordingFormat.FormattingEnabled = true;
            this.cbRecordingFormat.Items.AddRange(new object[] {
            "Motion-JPEG (*.avi)",
            "Multipage TIF (*.tif)"});
            this.cbRecordingFormat.Location = new System.Drawing.Point(122, 45);
            this.cbRecordingFormat.Name = "cbRecordingFormat";
            this.cbRecordingFormat.Size = new System.Drawing.Size(191, 21);
            this.cbRecordingFormat.TabIndex = 25;
            this.cbRecordingFormat.SelectedIndexChanged += new System.EventHandler(this.cbRecordingFormat_SelectedIndexChanged);
            // 
            // cbSingleImageFormat
            // 
            this.cbSingleImageFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSingleImageFormat.FormattingEnabled = true;
            this.cbSingleImageFormat.Items.AddRange(new object[] {
            "16-bit TIFF without Annotations (*.tif)",
            "PNG with Annotations (*.png)",
            "JPG with Annotations (*.jpg)"});
            this.cbSingleImageFormat.Location = new System.Drawing.Point(122, 10);
            this.cbSingleImageFormat.Name = "cbSingleImageFormat";
            this.cbSingleImageFormat.Size = new System.Drawing.Size(191, 21);
            this.cbSingleImageFormat.TabIndex = 24;
            this.cbSingleImageFormat.SelectedIndexChanged += new System.EventHandler(this.cbSingleImageFormat_SelectedIndexChanged);
            // 
            // btnBrowseFolderPath
            // 
            this.btnBrowseFolderPath.Location = new System.Drawing.Point(450, 80);
            this.btnBrowseFolderPath.Name = "btnBrowseFolderPath";
            this.btnBrowseFolderPath.Size = new System.Drawing.Size(75, 23);
            this.btnBrowseFolderPath.TabIndex = 23;
            this.btnBrowseFolderPath.Text = "Browse";
            this.btnBrowseFolderPath.UseVisualStyleBackColor = true;
            this.btnBrowseFolderPath.Click += new System.EventHandler(this.btnBrowseFolderPath_Click);
            // 
            // txtFolderPath
            // 
            this.txtFolderPath.Location = new System.Drawing.Point(122, 80);
            this.txtFolderPath.Name = "txtFolderPath";
            this.txtFolderPath.Size = new System.Drawing.Size(322, 20);
            this.txtFolderPath.TabIndex = 22;
            this.txtFolderPath.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtFolderPath_KeyDown);
            this.txtFolderPath.Leave += new System.EventHandler(this.txtFolderPath_Leave);
            // 
            // txtFilePrefix
            // 
            this.txtFilePrefix.Location = new System.Drawing.Point(122, 115);
            this.txtFilePrefix.Name = "txtFilePrefix";
            this.txtFilePrefix.Size = new System.Drawing.Size(322, 20);
            this.txtFilePrefix.TabIndex = 21;
            this.txtFilePrefix.TextChanged += new System.EventHandler(this.txtFilePrefix_TextChanged);
            // 
            // btnCancelSaveConfiguration
            // 
            this.btnCancelSaveConfiguration.Location = new System.Drawing.Point(301, 177);
            this.btnCancelSaveConfiguration.Name = "btnCancelSaveConfiguration";
            this.btnCancelSaveConfiguration.Size = new System.Drawing.Size(75, 35);
            this.btnCancelSaveConfiguration.TabIndex = 20;
            this.btnCancelSaveConfiguration.Text = "Cancel";
            this.btnCancelSaveConfiguration.UseVisualStyleBackColor = true;
            this.btnCancelSaveConfiguration.Click += new System.EventHandler(this.btnCancelSaveConfiguration_Click);
            // 
            // btnSetSaveConfiguration
            // 
            this.btnSetSaveConfiguration.Location = new System.Drawing.Point(166, 177);
            this.btnSetSaveConfiguration.Name = "btnSetSaveConfiguration";
            this.btnSetSaveConfiguration.Size = new System.Drawing.Size(75, 35);
            this.btnSetSaveConfiguration.TabIndex = 19;
            this.btnSetSaveConfiguration.Text = "Ok";
            this.btnSetSaveConfiguration.UseVisualStyleBackColor = true;
            this.btnSetSaveConfiguration.Click += new System.EventHandler(this.btnSetSaveConfiguration_Click);
            // 
            // lblExample
            // 
            this.lblExample.AutoSize = true;
            this.lblExample.Location = new System.Drawing.Point(16, 153);
            this.lblExample.Name = "lblExample";
            this.lblExample.Size = new System.Drawing.Size(50, 13);
            this.lblExample.TabIndex = 18;
            this.lblExample.Text = "Example:";
            // 
            // lblFilePrefix
            // 
            this.lblFilePrefix.AutoSize = true;
            this.lblFilePrefix.Location = new System.Drawing.Point(13, 118);
            this.lblFilePrefix.Name = "lblFilePrefix";
            this.lblFilePrefix.Size = new System.Drawing.Size(55, 13);
            this.lblFilePrefix.TabIndex = 17;
            this.lblFilePrefix.Text = "File Prefix:";
            // 
            // lblFolderPath
            // 
            this.lblFolderPath.AutoSize = true;
            this.lblFolderPath.Location = new System.Drawing.Point(13, 83);
            this.lblFolderPath.Name = "lblFolderPath";
            this.lblFolderPath.Size = new System.Drawing.Size(64, 13);
            this.lblFolderPath.TabIndex = 16;
            this.lblFolderPath.Text = "Folder Path:";
            // 
            // lblRecordingFormat
            // 
            this.lblRecordingFormat.AutoSize = true;
            this.lblRecordingFormat.Location = new System.Drawing.Point(13, 48);
            this.lblRecordingFormat.Name = "lblRecordingFormat";
            this.lblRecordingFormat.Size = new System.Drawing.Size(94, 13);
            this.lblRecordingFormat.TabIndex = 15;
            this.lblRecordingFormat.Text = "Recording Format:";
            // 
            // lblSingleImageFormat
            // 
            this.lblSingleImageFormat.AutoSize = true;
            this.lblSingleImageFormat.Location = new System.Drawing.Point(10, 13);
            this.lblSingleImageFormat.Name = "lblSingleImageFormat";
            this.lblSingleImageFormat.Size = new System.Drawing.Size(106, 13);
            this.lblSingleImageFormat.TabIndex = 14;
            this.lblSingleImageFormat.Text = "Single Image Format:";
            // 
            // TELDEVIAOverlaySaveConfigurator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(571, 255);
            this.Controls.Add(this.panelSaveConfiguration);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TELDEVIAOverlaySaveConfigurator";
            this.Text = "Configure Image Save";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TELDEVIAOverlaySaveConfigurator_FormClosing);
            this.VisibleChanged += new System.EventHandler(this.TELDEVIAOverlaySaveConfigurator_VisibleChanged);
            this.panelSaveConfiguration.ResumeLayout(false);
            this.panelSaveConfiguration.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }

    //helper structure for persisting and loading user settings
    public class TELDEVIAOverlaySaveConfiguratorParameters
    {
        /// <summary>
        /// Read-only properties: values are fixed once the constructor has normalised them.
        /// </summary>
        public string SaveFileName { get; }
        public string SaveFolderPath { get; }
        public string SingleFileExtension { get; }
        public string RecordingFileExtension { get; }
        public int SingleFileFormatIdx { get; }
        public int RecordingFormatIdx { get; }
        /// <summary>
        /// These keys are shared by the writing and reading methods; changing one stops previously
        /// saved values from being found.
        /// </summary>
        private const string identifier_saveFileName = "SaveFileName";
        private const string identifier_saveFolderPath = "SaveFolderPath";
        private const string identifier_singleFileExtension = "SingleFileExtension";
        private const string identifier_recordingFileExtension = "RecordingFileExtension";
        private const string identifier_singleFileFormatIdx = "SingleFileFormatIdx";
        private const string identifier_recordingFileFormatIdx = "RecordingFormatIdx";

        /// <summary>
        /// Every value takes its default: name "image", the Pictures folder, ".tif" for both
        /// extensions and index 0 for both lists.
        /// </summary>
        public TELDEVIAOverlaySaveConfiguratorParameters()
            : this(null, null, null, null, null, null)
        {
        }

        /// <summary>
        /// Normalises its inputs, so callers may pass nulls and still get a complete set of values.
        /// </summary>
        public TELDEVIAOverlaySaveConfiguratorParameters(string saveFileName, string saveFolderPath, string singleFileExtension, string recordingFileExtension, int? singleFileFormatIdx, int? recordingFileFormatIdx)
        {
            //save the file name
            this.SaveFileName = saveFileName ?? "image";

            //save the folder path, falling back to the user's pictures folder
            if (saveFolderPath != null && System.IO.Directory.Exists(saveFolderPath))
            {
                // A folder is kept only if it exists at the time of construction.
                this.SaveFolderPath = saveFolderPath;
            }
            else
            {
                // Missing or vanished folders fall back to the user's Pictures folder.
                this.SaveFolderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }

            //save the default file formats
            this.SingleFileExtension = singleFileExtension ?? ".tif";
            // Both lists default to index 0, which in the recording list is the AVI entry, so the
            // form's selection handler replaces this ".tif" with ".avi".
            this.RecordingFileExtension = recordingFileExtension ?? ".tif";
            this.SingleFileFormatIdx = singleFileFormatIdx ?? 0;
            this.RecordingFormatIdx = recordingFileFormatIdx ?? 0;
        }

        public ISettingDictionary GetAsSettingDictionary()
        {
            // Builds a new dictionary holding all six keys, with the indices stored as decimal
            // strings, e.g. 2 becomes "2".
            SettingDictionary teldeviaOverlaySettingsDictionary = new SettingDictionary();
            teldeviaOverlaySettingsDictionary.Add(identifier_saveFileName, new SettingString(this.SaveFileName));
            teldeviaOverlaySettingsDictionary.Add(identifier_saveFolderPath, new SettingString(this.SaveFolderPath));
            teldeviaOverlaySettingsDictionary.Add(identifier_singleFileExtension, new SettingString(this.SingleFileExtension));
            teldeviaOverlaySettingsDictionary.Add(identifier_recordingFileExtension, new SettingString(this.RecordingFileExtension));
            teldeviaOverlaySettingsDictionary.Add(identifier_singleFileFormatIdx, new SettingString(this.SingleFileFormatIdx.ToString()));
            teldeviaOverlaySettingsDictionary.Add(identifier_recordingFileFormatIdx, new SettingString(this.RecordingFormatIdx.ToString()));
            return teldeviaOverlaySettingsDictionary;
        }

        public void SetInSettingDictionary(ISettingDictionary settingDictionary)
        {
            // Writes into an existing dictionary instead of building one, storing the indices as
            // long values.
            settingDictionary.SetAsString(identifier_saveFileName, this.SaveFileName);
            settingDictionary.SetAsString(identifier_saveFolderPath, this.SaveFolderPath);
            settingDictionary.SetAsString(identifier_singleFileExtension, this.SingleFileExtension);
            settingDictionary.SetAsString(identifier_recordingFileExtension, this.RecordingFileExtension);
            settingDictionary.SetAsLong(identifier_singleFileFormatIdx, this.SingleFileFormatIdx);
            settingDictionary.SetAsLong(identifier_recordingFileFormatIdx, this.RecordingFormatIdx);
        }

        public static TELDEVIAOverlaySaveConfiguratorParameters FromSettingsDictionary(ISettingDictionary teldeviaOverlaySettingsDictionary)
        {
            // Missing keys give null strings and zero indices, which the constructor turns into
            // defaults; a saved folder that no longer exists becomes the Pictures folder.
            return new TELDEVIAOverlaySaveConfiguratorParameters(teldeviaOverlaySettingsDictionary.GetAsString(identifier_saveFileName, null), teldeviaOverlaySettingsDictionary.GetAsString(identifier_saveFolderPath, null), teldeviaOverlaySettingsDictionary.GetAsString(identifier_singleFileExtension, null), teldeviaOverlaySettingsDictionary.GetAsString(identifier_recordingFileExtension, null), (int)teldeviaOverlaySettingsDictionary.GetAsLong(identifier_singleFileFormatIdx, 0L), (int)teldeviaOverlaySettingsDictionary.GetAsLong(identifier_recordingFileFormatIdx, 0L));
        }
    }
}
