/*
 * Saves the connected sensor's configuration to a .mxc file, restores it from one, or resets the
 * sensor to factory defaults, and shows the sensor's ID, approach, description and location.
 * Backup and restore each run in two passes through the same click handler. The first pass checks
 * the file and opens a BackupRestorePopup for choosing four category flags, and
 * PopupDlgBoxEventNotice calls the handler again once the user confirms. The Enabled state of the
 * backup and restore buttons tells the handler which pass it is in, and _backupRestoreCategories
 * carries the chosen flags into the save or load. Both file paths are read from the registry when
 * the form is built and written back when it closes, and the sensor heartbeat is suspended while a
 * backup or restore runs.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using SSMXProtocol;
using WxCommunication;
using LorvoRa;
using TelreRio;
using SSMCommon;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.IO;

namespace VelroVan
{
    /// <summary>
    /// Draws its captions itself onto the base class bitmap and uses real controls for the buttons
    /// and text boxes; some of those controls are attached only on the first paint, through
    /// LoadControls.
    /// </summary>
    public class BackupRestoreForm : BaseGroupForm
    {
        private SSMBaseButton _closeBtn;

        private SSMBaseButton _backupBtn;

        private SSMBaseButton _restoreBtn;

        private SSMBaseButton _factoryBtn;

        private SSMBaseLabel _backupFileLbl;

        private SSMBaseLabel _restoreFileLbl;


        private SaveFileDialog _browseBackup;

        private OpenFileDialog _browseRestore;

        private IconButton _browseRestoreButton;

        private IconButton _browseBackupButton;

        /// <summary>
        /// Four on/off flags copied from the popup when it reports back. BackupSensorSettings and
        /// RestoreSensorSettings pass them to the sensor, and the load receives the field by ref,
        /// so it may replace the array.
        /// </summary>
        private bool[] _backupRestoreCategories;

        /// <summary>
        /// Set during the first restore pass from ConfigFileSupported and read in the second pass,
        /// which refuses to load when it is false; every first pass resets it to false.
        /// </summary>
        private bool _supportedVersion;

        /// <summary>
        /// Non-null only while a category popup is open; set by the first pass of BackupBtnClick or
        /// RestoreBtnClick, and disposed and cleared in PopupDlgBoxEventNotice or CloseBtnClick.
        /// </summary>
        private BackupRestorePopup _popup;
        public PortalsPanel _portals;

        /// <summary>
        /// False until the first OnPaint, which sets it and then calls LoadControls once.
        /// </summary>
        private bool _loaded;

        private SSMBaseLabel _sensorIdLbl;

        private SSMBaseLabel _approachLbl;

        private SSMBaseLabel _descriptionLbl;

        private SSMBaseLabel _locationLbl;

        private SSMBaseLabel _id;

        private TextBox _approach;

        private TextBox _description;

        private TextBox _location;

        /// <summary>
        /// Bold font scaled through MultiAdjust and shared by the buttons and the two file text
        /// boxes.
        /// </summary>
        private Font _font;

        private TextBox _backupFileTextBox;

        private TextBox _restoreFileTextBox;

        public bool LoadFailure { get; set; }

        /// <summary>
        /// Builds every control up front and fills the sensor fields from SSXDriver.CurrentSensor,
        /// so a sensor must be current when the form is created. The backup, restore and factory
        /// buttons and the two file labels are created here but attached only in LoadControls.
        /// </summary>
        public BackupRestoreForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
            : base(ref parent, pos, startIcon, taskbar, sip)
        {
            base.UseBackgroundImageInBoxes = true;
            base.BorderColor = Color.FromArgb(85, 85, 85);
            Assembly assembly = Assembly.GetExecutingAssembly();
            base.Icon = new Icon(assembly.GetManifestResourceStream("VelroVan.ToolsJob.Graphics.backupRestore.ico"));
            // Smaller variant of the form icon, sized by MultiAdjust from 16 pixels; the error
            // dialogs show it through IconCE.
            _iconCE = new Icon(assembly.GetManifestResourceStream("VelroVan.ToolsJob.Graphics.backupRestoreT.ico"), BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));
            this.Text = SSMMatrixStrings.STR("Backup-Restore");
            base.ShowTitleBar = true;
            base.ActualLocation = pos;
            _font = BaseGlobals.MultiAdjust("Tahoma", 8.0, FontStyle.Bold, true, true);
            _closeBtn = new SSMBaseButton();
            _closeBtn.Text = SSMMatrixStrings.STR("Close");
            _closeBtn.Font = _font;
            _closeBtn.Bounds = BaseGlobals.MultiAdjust(3, 276, 54, 17, true, true, true);
            _closeBtn.BackColor = MatrixColors._DefaultControls;
            _closeBtn.Click += new EventHandler(CloseBtnClick);
            _closeBtn.GrowDirection = SSMBaseButton.Grow.Left;
            _closeBtn.MaxWidth = 200;
            base.Controls.Add(_closeBtn);
            // Three frames, top to bottom: backup (y 74 to 144), restore (149 to 219) and factory
            // reset (226 to 271). The controls below sit inside them, for example the backup text
            // box at y 95 and its button at y 117, while the Close button at y 276 lies just under
            // the last frame.
            base.GroupBoxes = new Rectangle[]
			{
				new Rectangle(6, 74, 223, 70),
				new Rectangle(6, 149, 223, 70),
				new Rectangle(6, 226, 223, 45)
			};
            base.GroupColors = new Color[]
			{
				Color.Black,
				Color.Black,
				Color.Black
			};
            BaseRegistry baseRegistry = new BaseRegistry(BaseGlobals.FullFramework);
            // Last backup path, stored by OnClosing under the same root and key; it seeds both the
            // save dialog and the backup text box.
            string @string = baseRegistry.GetString((uint)2147483649L, SSXDriver.RegistryBaseKeyName + "Tools", "BackupFile");
            this._backupBtn = new SSMBaseButton();
            this._restoreBtn = new SSMBaseButton();
            // Last restore path, likewise written by OnClosing; it seeds the open dialog and the
            // restore text box.
            string string2 = baseRegistry.GetString(2147483649u, SSXDriver.RegistryBaseKeyName + "Tools", "RestoreFile");
            // The browse icon comes from the LorvoRa assembly's resources, and this one-element
            // icon array is shared by both browse buttons.
            Assembly assembly2 = Assembly.Load("LorvoRa");
            Stream manifestResourceStream = assembly2.GetManifestResourceStream("LorvoRa.graphics.browse.ico");
            Icon[] array = new Icon[]
			{
				new Icon(manifestResourceStream)
			};
            // num is the row height and num2 the text box width. Each text box starts at x 18 and
            // is 200 wide, and each browse button is a num - 2 = 17 square at x = num2 + 2 = 202
            // on the same row (values before MultiAdjust scaling).
            int num = 19;
            int num2 = 200;

            this._browseBackup = new SaveFileDialog();
            this._browseBackup.Filter = SSMMatrixStrings.STR("SSM Configuration Files") + " (*.mxc)|*.mxc";
            
            this._browseBackup.FileName = @string;
            // GetDirectoryName throws ArgumentException or PathTooLongException for a malformed
            // stored path; catching them keeps the dialog's default start folder, so a bad
            // registry value does not stop the form from opening.
            try
            {
                this._browseBackup.InitialDirectory = Path.GetDirectoryName(@string);
            }
            catch (System.ArgumentException)
            {
            }
            catch (System.IO.PathTooLongException)
            {
            }
            // Makes the dialog put the process's current directory back after it closes.
            this._browseBackup.RestoreDirectory = true; 

            this._backupBtn.MaxWidth = BaseGlobals.MultiAdjust(200, true, true);
            this._backupBtn.GrowDirection = SSMBaseButton.Grow.All;
            this._backupBtn.Text = SSMMatrixStrings.STR("Back-up Sensor Setup");
            this._backupBtn.Font = this._font;
            this._backupBtn.Bounds = BaseGlobals.MultiAdjust(33, 117, 171, 20, true, true, true);
            this._backupBtn.BackColor = Color.LightGray;
           _backupBtn.Click += new EventHandler(BackupBtnClick);
            this._browseBackupButton = new IconButton(array, null);
            this._browseBackupButton.Bounds = BaseGlobals.MultiAdjust(num2 + 2, 95, num - 2, num - 2, true, true, true);
            this._browseBackupButton.BackColor = SystemColors.Control;
            this._browseBackupButton.HighlightColor = Color.Aquamarine;
            this._browseBackupButton.Click += new EventHandler(BrowseBackupBtnClick);
            base.Controls.Add(this._browseBackupButton);
            this._backupFileTextBox = new TextBox();
            this._backupFileTextBox.Font = this._font;
            this._backupFileTextBox.Bounds = BaseGlobals.MultiAdjust(18, 95, num2, num, true, true, true);
            // The text box, not the dialog, holds the path that backup uses and OnClosing saves;
            // the dialog only feeds it through BrowseBackupBtnClick.
            this._backupFileTextBox.Text = this._browseBackup.FileName;
            base.Controls.Add(this._backupFileTextBox);
            // This label and the restore label are not added here: LoadControls adds them on the
            // first paint, and OnPaint draws them onto the bitmap on every paint.
            this._backupFileLbl = new SSMBaseLabel(new Rectangle(15, 75, 210, 16));
            this._backupFileLbl.TextFont = new Font("Tahoma", 8.0f, FontStyle.Bold);
            this._backupFileLbl.TextColor = Color.White;
            this._backupFileLbl.Text = SSMMatrixStrings.STR("Backup File");
            this._restoreBtn.MaxWidth = BaseGlobals.MultiAdjust(200, true, true);
            this._restoreBtn.GrowDirection = SSMBaseButton.Grow.All;
            this._restoreBtn.Text = SSMMatrixStrings.STR("Restore Sensor Setup");
            this._restoreBtn.Font = this._font;
            this._restoreBtn.Bounds = BaseGlobals.MultiAdjust(33, 196, 171, 20, true, true, true);
            this._restoreBtn.BackColor = Color.LightGray;
           _restoreBtn.Click += new EventHandler(RestoreBtnClick);
           this._browseRestore = new OpenFileDialog();
           this._browseRestore.Filter = SSMMatrixStrings.STR("SSM Configuration Files") + " (*.mxc)|*.mxc";
           this._browseRestore.FileName = string2;
           try
           {
                this._browseRestore.InitialDirectory = Path.GetDirectoryName(string2);
            }
            catch (System.ArgumentException)
            {
            }
            catch (System.IO.PathTooLongException)
            {
            }
            this._browseRestore.RestoreDirectory = true;

            this._browseRestoreButton = new IconButton(array, null);
            this._browseRestoreButton.Bounds = BaseGlobals.MultiAdjust(num2 + 2, 168, num - 2, num - 2, true, true, true);
            this._browseRestoreButton.BackColor = SystemColors.Control;
            this._browseRestoreButton.HighlightColor = Color.Aquamarine;
            this._browseRestoreButton.Click += new EventHandler(BrowseRestoreBtnClick);
            base.Controls.Add(this._browseRestoreButton);
            this._restoreFileTextBox = new TextBox();
            this._restoreFileTextBox.Font = this._font;
            this._restoreFileTextBox.Bounds = BaseGlobals.MultiAdjust(18, 168, num2, num, true, true, true);
            this._restoreFileTextBox.Text = this._browseRestore.FileName;
            base.Controls.Add(this._restoreFileTextBox);
            this._restoreFileLbl = new SSMBaseLabel(new Rectangle(15, 149, 210, 16));
            this._restoreFileLbl.TextFont = new Font("Tahoma", 8.0f, FontStyle.Bold);
            this._restoreFileLbl.TextColor = Color.White;
            this._restoreFileLbl.Text = SSMMatrixStrings.STR("Restore File");

            this._factoryBtn = new SSMBaseButton();
            this._factoryBtn.MaxWidth = BaseGlobals.MultiAdjust(200, true, true);
            this._factoryBtn.GrowDirection = SSMBaseButton.Grow.All;
            this._factoryBtn.Text = SSMMatrixStrings.STR("Restore Factory Setup");
            this._factoryBtn.Font = this._font;
            this._factoryBtn.Bounds = BaseGlobals.MultiAdjust(33, 240, 171, 20, true, true, true);
            this._factoryBtn.BackColor = Color.LightGray;
            this._factoryBtn.Click += new EventHandler(FactoryBtnClick);
            Font font2 = new Font("Tahoma", 8.0f, FontStyle.Bold);

            // Sensor info header: bold captions at x 5 on rows y 0, 16, 35 and 54, with the values
            // placed to their right.
            _sensorIdLbl = new SSMBaseLabel(new Rectangle(5, 0, 300, 16));
            this._sensorIdLbl.TextFont = font2;
            this._sensorIdLbl.TextColor = Color.White;
            this._sensorIdLbl.Text = SSMMatrixStrings.STR("ID") + ":";
            base.AddLabel(this._sensorIdLbl);
            this._approachLbl = new SSMBaseLabel(new Rectangle(5, 16, 60, 16));
            this._approachLbl.TextFont = font2;
            this._approachLbl.TextColor = Color.White;
            this._approachLbl.Text = SSMMatrixStrings.STR("Approach") + ":";
            base.AddLabel(this._approachLbl);
            this._descriptionLbl = new SSMBaseLabel(new Rectangle(5, 35, 75, 16));
            this._descriptionLbl.TextFont = font2;
            this._descriptionLbl.TextColor = Color.White;
            this._descriptionLbl.Text = SSMMatrixStrings.STR("Description") + ":";
            base.AddLabel(this._descriptionLbl);
            this._locationLbl = new SSMBaseLabel(new Rectangle(5, 54, 60, 16));
            this._locationLbl.TextFont = font2;
            this._locationLbl.TextColor = Color.White;
            this._locationLbl.Text = SSMMatrixStrings.STR("Location") + ":";
            base.AddLabel(this._locationLbl);
            font2 = new Font("Tahoma", 8.0f, FontStyle.Regular);
            this._id = new SSMBaseLabel(new Rectangle(75, 0, 200, 16));
            this._id.TextFont = font2;
            this._id.TextColor = Color.White;
            // Values are read once here and refreshed only after a successful restore or factory
            // reset.
            this._id.Text = SSXDriver.CurrentSensor.ID.ToString();
            base.AddLabel(this._id);
            this._approach = new TextBox();
            this._approach.Font = BaseGlobals.MultiAdjust(font2, true, false);
            // Read-only boxes that only display the sensor's current settings; editing happens
            // elsewhere.
            this._approach.ReadOnly = true;
            this._approach.Bounds = BaseGlobals.MultiAdjust(80, 36, 150, 16, true, true, false);
            this._approach.Text = SSXDriver.CurrentSensor.Settings.Approach;
            base.Controls.Add(this._approach);

            this._description = new TextBox();
            this._description.Font = BaseGlobals.MultiAdjust(font2, true, false);
            this._description.ReadOnly = true;
            this._description.Bounds = BaseGlobals.MultiAdjust(80, 55, 150, 16, true, true, false);
            this._description.Text = SSXDriver.CurrentSensor.Settings.Description;
            base.Controls.Add(this._description);
            this._location = new TextBox();
            this._location.Font = BaseGlobals.MultiAdjust(font2, true, false);
            this._location.ReadOnly = true;
            this._location.Bounds = BaseGlobals.MultiAdjust(80, 74, 150, 16, true, true, false);
            this._location.Text = SSXDriver.CurrentSensor.Settings.Location;
            base.Controls.Add(this._location);
            // Leaves the deferred control loading pending until the first OnPaint.
            this._loaded = false;
        }

        /// <summary>
        /// Closes an open category popup first, then the form; the popup host is closed explicitly
        /// only on the full framework.
        /// </summary>
        private void CloseBtnClick(object sender, EventArgs e)
        {
            if (this._popup != null)
            {
                if (BaseGlobals.FullFramework)
                {
                    base.BaseFormPopup.Close();
                }
                this._popup.Dispose();
                this._popup = null;
            }
            this.Close();
        }

        /// <summary>
        /// Releases any heartbeat suspension, then saves both text box paths so the next instance
        /// starts with them; this runs however the form is closed, not only through the Close
        /// button.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            SSXDriver.SuspendHeartbeat = false;
            BaseRegistry baseRegistry = new BaseRegistry(BaseGlobals.FullFramework);
            baseRegistry.SetString(2147483649u, SSXDriver.RegistryBaseKeyName + "Tools", "BackupFile", this._backupFileTextBox.Text);
            baseRegistry.SetString(2147483649u, SSXDriver.RegistryBaseKeyName + "Tools", "RestoreFile", this._restoreFileTextBox.Text);
            base.OnClosing(e);
        }

        /// <summary>
        /// Receives both of the popup's events. It copies the four category flags first, because
        /// the second pass of BackupBtnClick or RestoreBtnClick reads them from
        /// _backupRestoreCategories. On OK with at least one flag set, it re-enters the click
        /// handler for the popup's type while the buttons are still disabled, which selects the
        /// work pass. On cancel it only re-enables the buttons. Every route ends by closing and
        /// disposing the popup and clearing _popup.
        /// </summary>
        private void PopupDlgBoxEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
        {
            this._backupRestoreCategories = this._popup.Categories;
            string type = this._popup.Type;
            if (result == BaseDlgBox.DlgBoxResult.OK)
            {
                // All four flags false: there is nothing to do, so it explains this, re-enables
                // the buttons and tears down the popup here instead of running an empty backup or
                // restore.
                if (!this._backupRestoreCategories[0] && !this._backupRestoreCategories[1] && !this._backupRestoreCategories[2] && !this._backupRestoreCategories[3])
                {
                    Rectangle screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                    string text = SSMMatrixStrings.STR("Nothing was selected to restore");
                    // Type is the string given to the popup constructor, "backup" or "restore";
                    // any other value gets the restore wording here and triggers no work below.
                    if (type == "backup")
                    {
                        text = SSMMatrixStrings.STR("Nothing was selected to backup");
                    }
                    MessageDlg messageDlg = new MessageDlg(text, 4, true, screen);
                    messageDlg.Text = SSMMatrixStrings.STR("Nothing selected");
                    messageDlg.Icon = base.Icon;
                    messageDlg.ShowDialog();
                    this._backupBtn.Enabled = true;
                    this._restoreBtn.Enabled = true;
                    base.BaseFormPopup.Close();
                    this._popup.Invalidate();
                    this._popup.Dispose();
                    this._popup = null;
                    Invalidate();
                    this.Refresh();
                    return;
                }
                if (type == "backup")
                {
                    // The buttons are still disabled here, so BackupBtnClick takes its work branch
                    // and re-enables them itself; the popup is closed only after that work
                    // returns.
                    this.BackupBtnClick(sender, null);
                }
                else if (type == "restore")
                {
                    this.RestoreBtnClick(sender, null);
                }
            }
            else
            {
                // Cancel: restore the buttons so a new first pass can start.
                this._backupBtn.Enabled = true;
                this._restoreBtn.Enabled = true;
            }
            base.BaseFormPopup.Close();
            this._popup.Invalidate();
            this._popup.Dispose();
            this._popup = null;
            Invalidate();
            this.Refresh();
        }

        /// <summary>
        /// Left empty so the background is not painted straight to the screen; OnPaint paints it
        /// into the off-screen bitmap and copies the result in one step.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Renders the background, the base content and the owner-drawn labels into _bitmap, then
        /// copies only the clip rectangle to the screen. The first call also attaches the deferred
        /// controls through LoadControls. _loaded is set before that call, so a repaint the call
        /// causes does not run it again.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(this._bitmap);
            PaintEventArgs paintEventArgs = new PaintEventArgs(g, e.ClipRectangle);
            base.OnPaintBackground(paintEventArgs);
            base.OnPaint(paintEventArgs);
            this._backupFileLbl.OnDraw(g, true);
            this._restoreFileLbl.OnDraw(g, true);
            this._sensorIdLbl.OnDraw(g, true);
            this._approachLbl.OnDraw(g, true);
            this._descriptionLbl.OnDraw(g, true);
            this._locationLbl.OnDraw(g, true);
            this._id.OnDraw(g, true);
            // Copies the clip rectangle of the bitmap to the same position on screen, leaving the
            // rest of the window untouched.
            e.Graphics.DrawImage(this._bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);

            if (!this._loaded)
            {
                this._loaded = true;
                this.LoadControls();
            }
        }

        /// <summary>
        /// Attaches the controls held back by the constructor; it is called once, from the first
        /// OnPaint. The Close button was already added in the constructor.
        /// </summary>
        private void LoadControls()
        {
            base.AddLabel(this._backupFileLbl);
            base.AddLabel(this._restoreFileLbl);
            base.Controls.Add(this._closeBtn);
            base.Controls.Add(this._backupBtn);
            base.Controls.Add(this._restoreBtn);
            base.Controls.Add(this._factoryBtn);
        }

        /// <summary>
        /// Runs in two passes told apart by _backupBtn.Enabled. With the button enabled, as after a
        /// user click, it checks the path, asks before overwriting an existing file, disables both
        /// buttons and opens the category popup. PopupDlgBoxEventNotice later calls back in with
        /// the buttons disabled, and that pass writes the file using _backupRestoreCategories. In
        /// either pass, an empty path only shows a prompt.
        /// </summary>
        private void BackupBtnClick(object sender, EventArgs e)
        {
            if (this._backupFileTextBox.Text.Length > 0)
            {
                if (this._backupBtn.Enabled)
                {
                    // Answering no leaves both buttons enabled and opens no popup, so the user can
                    // change the path and click again.
                    if (File.Exists(this._backupFileTextBox.Text))
                    {
                        Rectangle screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                        MessageDlg messageDlg = new MessageDlg(SSMMatrixStrings.STR("The selected file already exists. Overwrite?"), 3, true, screen, 0, 200, 100);
                        messageDlg.Icon = base.Icon;
                        messageDlg.Text = SSMMatrixStrings.STR("Overwrite?");
                        messageDlg.ShowDialog();
                        if (!messageDlg.Result)
                        {
                            return;
                        }
                    }
                    this._popup = new BackupRestorePopup("backup");
                    this._popup.Width = BaseGlobals.Zoom(this._popup.Width);
                    this._popup.Height = BaseGlobals.Zoom(this._popup.Height);
                    // Both popup events go to the same handler. Disabling the buttons just below
                    // marks the first pass as done, so the callback reaches the work branch.
                    this._popup.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(this.PopupDlgBoxEventNotice);
                    this._popup.EventNotice += new BackupRestorePopup.PopupEvent(this.PopupDlgBoxEventNotice);
                    this._backupBtn.Enabled = false;
                    this._restoreBtn.Enabled = false;
                    
                    base.CreatePopup(this._popup, SSMMatrixStrings.STR("Select settings to backup"), true);
                    return;
                }
                this._backupBtn.Enabled = true;
                this._restoreBtn.Enabled = true;

                // The heartbeat stays suspended while the file is written and is resumed after the
                // try, including when an exception was caught.
                Cursor.Current = Cursors.WaitCursor;
                SSXDriver.SuspendHeartbeat = true;
                bool flag = true;
                try
                {
                    if (!this.BackupSensorSettings())
                    {
                        Cursor.Current = Cursors.Default;
                        Rectangle screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                        MessageDlg messageDlg = new MessageDlg(SSMMatrixStrings.STR("Failed to Backup Configuration to file"), 4, true, screen);
                        messageDlg.Text = SSMMatrixStrings.STR("Backup failed");
                        messageDlg.Icon = base.Icon;
                        messageDlg.ShowDialog();
                        flag = false;
                    }
                }
                catch (Exception ex)
                {
                    Cursor.Current = Cursors.Default;
                    string text = SSMMatrixStrings.STR("Error writing to file!");
                    // Only this wording counts as a missing folder, and it is compared with the
                    // localized text; any other exception message gets the generic write error.
                    if (ex.Message.IndexOf(SSMMatrixStrings.STR("Could not find a part of the path")) > -1)
                    {
                        text = SSMMatrixStrings.STR("Path not found!");
                    }
                    Rectangle screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                    MessageDlg messageDlg = new MessageDlg(text, 4, true, screen);
                    messageDlg.Text = SSMMatrixStrings.STR("File error");
                    messageDlg.Icon = base.IconCE;
                    messageDlg.ShowDialog();
                    flag = false;
                }
                SSXDriver.SuspendHeartbeat = false;
                Cursor.Current = Cursors.Default;
                // flag stays true only when BackupSensorSettings returned true without throwing;
                // each failure has already shown its own dialog.
                if (flag)
                {
                    Rectangle screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                    MessageDlg messageDlg = new MessageDlg(SSMMatrixStrings.STR("Backup successful!"), 6, true, screen, 2500, 170, 62);
                    messageDlg.Icon = base.Icon;
                    messageDlg.Text = SSMMatrixStrings.STR("Success");
                    messageDlg.Icon = base.Icon;
                    messageDlg.ShowDialog();
                    return;
                }
            }
            else
            {
                Cursor.Current = Cursors.Default;
                Rectangle screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                MessageDlg messageDlg = new MessageDlg(SSMMatrixStrings.STR("Select a file to save the configuration to."), 4, true, screen);
                messageDlg.Text = SSMMatrixStrings.STR("Select file");
                messageDlg.Icon = base.Icon;
                messageDlg.ShowDialog();
            }
        }

        /// <summary>
        /// Mirrors BackupBtnClick. The first pass checks that the file can be read and holds at
        /// least one category of data, records whether its version is supported, and opens the
        /// popup with the file's category flags. The second pass is reached from
        /// PopupDlgBoxEventNotice with the buttons disabled; it loads the chosen categories into
        /// the sensor and refreshes the displayed settings.
        /// </summary>
        private void RestoreBtnClick(object sender, EventArgs e)
        {
            if (this._restoreFileTextBox.Text.Length > 0)
            {
                if (this._restoreBtn.Enabled)
                {
                    this._supportedVersion = false;
                    // The all-true default is replaced by ValidCategories and is used only if that
                    // call succeeds, since any exception returns below.
                    bool[] array = new bool[]
						{
							true,
							true,
							true,
							true
						};
                    try
                    {
                        // The version result is not checked yet: an unsupported file still goes
                        // through the popup and is rejected in the second pass.
                        this._supportedVersion = SSXDriver.ConfigFileSupported(this._restoreFileTextBox.Text);
                        array = SensorInfo.ValidCategories(this._restoreFileTextBox.Text);
                        // A file with no category present ends the first pass without opening the
                        // popup, so the buttons stay enabled.
                        if (!array[0] && !array[1] && !array[2] && !array[3])
                        {
                            Rectangle screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                            MessageDlg messageDlg = new MessageDlg(SSMMatrixStrings.STR("Selected file contains no data to restore."), 4, true, screen);
                            messageDlg.Text = SSMMatrixStrings.STR("No data");
                            messageDlg.Icon = base.IconCE;
                            messageDlg.ShowDialog();
                            return;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Cursor.Current = Cursors.Default;
                        string text = SSMMatrixStrings.STR("Invalid sensor config file");
                        // This match uses untranslated text, unlike the path check in
                        // BackupBtnClick.
                        if (ex.Message.IndexOf("Could not find") > -1)
                        {
                            text = SSMMatrixStrings.STR("Cannot find the specified file.");
                        }
                        Rectangle screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                        MessageDlg messageDlg = new MessageDlg(text, 4, true, screen);
                        messageDlg.Text = SSMMatrixStrings.STR("Exception");
                        messageDlg.Icon = base.IconCE;
                        messageDlg.ShowDialog();
                        return;
                    }
                    this._popup = new BackupRestorePopup("restore");
                    this._popup.Width = BaseGlobals.Zoom(this._popup.Width);
                    this._popup.Height = BaseGlobals.Zoom(this._popup.Height);
                    this._popup.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(this.PopupDlgBoxEventNotice);
                    this._popup.EventNotice += new BackupRestorePopup.PopupEvent(this.PopupDlgBoxEventNotice);
                    // Hands the file's available categories to the popup before it is shown.
                    this._popup.Categories = array;
                    this._backupBtn.Enabled = false;
                    this._restoreBtn.Enabled = false;
                    base.CreatePopup(this._popup, SSMMatrixStrings.STR("Select settings to restore"), true);
                    return;
                }
                this._backupBtn.Enabled = true;
                this._restoreBtn.Enabled = true;
                Cursor.Current = Cursors.WaitCursor;
                SSXDriver.SuspendHeartbeat = true;
                try
                {
                    // The bare catch below takes this exception, so an unsupported version gives
                    // the same "Invalid sensor config file" message as an unreadable file.
                    if (!this._supportedVersion)
                    {
                        throw new Exception(SSMMatrixStrings.STR("File version not supported!"));
                    }
                    Cursor.Current = Cursors.WaitCursor;
                    if (!this.RestoreSensorSettings())
                    {
                        Cursor.Current = Cursors.Default;
                        Rectangle screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                        // A failed load offers a reboot; if the user agrees, RebootSensor sends
                        // the reboot message, otherwise nothing more is sent to the sensor.
                        MessageDlg messageDlg = new MessageDlg(SSMMatrixStrings.STR("Failed to restore configuration to sensor.  Reboot to revert to previous settings?"), 3, true, screen, 0, 150, 130);
                        messageDlg.Text = SSMMatrixStrings.STR("Failed");
                        messageDlg.Icon = base.Icon;
                        messageDlg.ShowDialog();
                        this.Refresh();
                        if (messageDlg.Result)
                        {
                            this.RebootSensor();
                        }
                    }
                    else
                    {
                        Cursor.Current = Cursors.Default;
                        Rectangle screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                        MessageDlg messageDlg = new MessageDlg(SSMMatrixStrings.STR("Restore successful!"), 6, true, screen, 2500, 170, 62);
                        messageDlg.Text = SSMMatrixStrings.STR("Success");
                        messageDlg.Icon = base.Icon;
                        messageDlg.ShowDialog();
                        // Pushes the restored location and approach to the connection panel, then
                        // reloads the three read-only fields from the sensor's settings.
                        ConnectMenuPanel.UpdateDeviceView(SSXDriver.CurrentSensor.Settings.Location, SSXDriver.CurrentSensor.Settings.Approach);
                        this._approach.Text = SSXDriver.CurrentSensor.Settings.Approach;
                        this._description.Text = SSXDriver.CurrentSensor.Settings.Description;
                        this._location.Text = SSXDriver.CurrentSensor.Settings.Location;
                        Invalidate();
                        this.Refresh();
                    }
                }
                catch
                {
                    Cursor.Current = Cursors.Default;
                    Rectangle screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                    MessageDlg messageDlg = new MessageDlg(SSMMatrixStrings.STR("Invalid sensor config file"), 4, true, screen);
                    messageDlg.Text = SSMMatrixStrings.STR("Invalid file");
                    messageDlg.Icon = base.Icon;
                    messageDlg.ShowDialog();
                }
                // Reached after the try whether the load succeeded, failed or threw, so the
                // heartbeat is resumed on each of those routes.
                SSXDriver.SuspendHeartbeat = false;
                Cursor.Current = Cursors.Default;
                return;
            }
            // Empty path: both passes only ask for a file.
            Cursor.Current = Cursors.Default;
            {
                Rectangle screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                MessageDlg messageDlg = new MessageDlg(SSMMatrixStrings.STR("Please select a sensor configuration file."), 4, true, screen);
                messageDlg.Text = SSMMatrixStrings.STR("Select file");
                messageDlg.Icon = base.Icon;
                messageDlg.ShowDialog();
            }
        }

        /// <summary>
        /// Asks for confirmation, then resets the sensor with LoadDefaults in a single pass. Unlike
        /// backup and restore it uses no popup and leaves the heartbeat alone. Success refreshes
        /// the displayed settings the same way a restore does.
        /// </summary>
        private void FactoryBtnClick(object sender, EventArgs e)
        {
            {
                Rectangle screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                MessageDlg messageDlg = new MessageDlg(SSMMatrixStrings.STR("Restore default factory settings?"), 3, true, screen);
                messageDlg.Text = SSMMatrixStrings.STR("Restore defaults");
                messageDlg.Icon = base.Icon;
                // Only an explicit No cancels; any other dialog result goes on to the reset.
                if (messageDlg.ShowDialog() == DialogResult.No)
                {
                    return;
                }
                // Repaints the area the confirmation covered before the blocking LoadDefaults
                // call, so that area is redrawn before the wait.
                base.Invalidate(messageDlg.Bounds);
                this.Refresh();
                Cursor.Current = Cursors.WaitCursor;
                bool flag = SSXDriver.CurrentSensor.LoadDefaults();
                Cursor.Current = Cursors.Default;
                if (flag)
                {
                    screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                    messageDlg = new MessageDlg(SSMMatrixStrings.STR("Restore defaults successful!"), 6, true, screen, 2500, 170, 62);
                    messageDlg.Text = SSMMatrixStrings.STR("Success");
                    messageDlg.Icon = base.Icon;
                    messageDlg.ShowDialog();
                    ConnectMenuPanel.UpdateDeviceView(SSXDriver.CurrentSensor.Settings.Location, SSXDriver.CurrentSensor.Settings.Approach);
                    this._approach.Text = SSXDriver.CurrentSensor.Settings.Approach;
                    this._description.Text = SSXDriver.CurrentSensor.Settings.Description;
                    this._location.Text = SSXDriver.CurrentSensor.Settings.Location;
                    Invalidate();
                    this.Refresh();
                }
                else
                {
                    Cursor.Current = Cursors.Default;
                    screen = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, base.Width, base.Height);
                    messageDlg = new MessageDlg(SSMMatrixStrings.STR("Failed to restore factory defaults."), 4, true, screen);
                    messageDlg.Text = SSMMatrixStrings.STR("Defaults failed");
                    messageDlg.Icon = base.Icon;
                    messageDlg.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Loads the restore file into the current sensor for the flagged categories.
        /// _backupRestoreCategories is passed by ref, so the call may replace the field's array.
        /// The method returns the load's result, and exceptions reach the catch in RestoreBtnClick.
        /// </summary>
        private bool RestoreSensorSettings()
        {
            string text = this._restoreFileTextBox.Text;
            return SSXDriver.CurrentSensor.LoadSensorConfig(text, ref this._backupRestoreCategories, false);
        }

        /// <summary>
        /// Writes the flagged categories of the current sensor's configuration to the path in the
        /// backup text box; exceptions from the write reach the catch in BackupBtnClick.
        /// </summary>
        private bool BackupSensorSettings()
        {
            string text = this._backupFileTextBox.Text;
            return SSXDriver.CurrentSensor.SaveConfigToFile(text, this._backupRestoreCategories);
        }

        /// <summary>
        /// Sends a reboot message to the sensor and shows the wait cursor while Communicate runs.
        /// </summary>
        private void RebootSensor()
        {
            Cursor.Current = Cursors.WaitCursor;
            new RebootSensorMsg().Communicate();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Copies the chosen file into the restore text box only on OK. The dialog keeps its own
        /// FileName, so typing in the text box does not change where the next browse starts.
        /// </summary>
        private void BrowseRestoreBtnClick(object sender, EventArgs e)
        {
            if (this._browseRestore.ShowDialog() == DialogResult.OK)
            {
                this._restoreFileTextBox.Text = this._browseRestore.FileName;
            }
        }

        /// <summary>
        /// Fills the backup text box from the save dialog on OK; Cancel leaves the current path
        /// unchanged.
        /// </summary>
        private void BrowseBackupBtnClick(object sender, EventArgs e)
        {
            if (this._browseBackup.ShowDialog() == DialogResult.OK)
            {
                this._backupFileTextBox.Text = this._browseBackup.FileName;
            }
        }
    }
}
