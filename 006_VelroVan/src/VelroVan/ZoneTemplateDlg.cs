/*
 * Edits a zone template: a scrolling list of zone rows, a title text box that also names the file,
 * and a default checkbox. Zones passed to the constructor are copied twice, once into an untouched
 * snapshot used for change detection and once into editable rows. Per lane-state counters change
 * through the rows' AddLaneType/RemoveLaneType events; once a state's count reaches LANE_TYPES - 1
 * that state is disabled in every row, and it is re-enabled when the count drops below. Saving
 * writes "v1" and then one line per row to directory + title + ".znt", can record that file as the
 * default in the registry, and raises ApplyFilename. Pressing OK offers to save if TemplateChanged
 * reports edits.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;

using LorvoRa;
using SSMCommon;
using SSMXProtocol;

namespace VelroVan
{
    public class ZoneTemplateDlg : BaseDlgBox
    {
        /// <summary>
        /// Dialog width in unscaled units; InitItems also derives the panel width from the
        /// resulting base.Width.
        /// </summary>
        private const int WIDTH = 220;
        /// <summary>
        /// Lane-state limit: a state is disabled once its counter reaches LANE_TYPES - 1, i.e. 4.
        /// </summary>
        private const int LANE_TYPES = 5;
        /// <summary>
        /// Raised only for an OK result, after any save prompt has been answered.
        /// </summary>
        public delegate void ZoneTemplateDlgEvent(object sender, BaseDlgBox.DlgBoxResult result);
        public event ZoneTemplateDlgEvent EventNotice;

        /// <summary>
        /// Receives the full path of the file just written, after the write has completed.
        /// </summary>
        public delegate void ZoneTemplateApplyFileEvent(string filename);
        public event ZoneTemplateApplyFileEvent ApplyFilename;

        /// <summary>
        /// Editable rows in display order, which is also the order of the lines written to the
        /// file.
        /// </summary>
        List<ZoneInfoUC> _zoneInfoList;
        /// <summary>
        /// Snapshot copies of the constructor's zones; nothing adds to or removes from it
        /// afterwards, so TemplateChanged can compare against it.
        /// </summary>
        List<ZoneInfoUC> _origianlInfoList;
        SSMBaseButton _saveButton;
        SSMBaseButton _addZoneButton;
        Panel _zoneInfoPanel;
        /// <summary>
        /// Open only while SaveFile is writing; closed and reset to null right after.
        /// </summary>
        StreamWriter _saveFile;
        SSMBaseTextBox _titleDlg;
        SSMBaseLabel _filenameLabel, _default;
        SSMBaseCheckBox _defaultCheckBox;
        FileNameItem _filenameItem;
        /// <summary>
        /// Title and default state at construction, compared in TemplateChanged and, for the title,
        /// in the overwrite check.
        /// </summary>
        string _orignalTitle;
        bool _originalDefaultCheck;
        private Font _font = new Font("Tahoma", 6, FontStyle.Regular);

        /// <summary>
        /// Number of uses of each lane state across all rows, changed only through AddLaneTypeCount
        /// and RemoveLaneTypeCount.
        /// </summary>
        int RightCount;
        int RightThroughCount;
        int ThroughCount;
        int LeftThroughCount;
        int LeftCount;
        /// <summary>
        /// Set once a file has actually been written; exposed through FileSaved.
        /// </summary>
        bool _fileSaved;

        public FileNameItem FilenameString
        {
            get
            {
                return _filenameItem;
            }
            set
            {
                _filenameItem = value;
            }
        }
        /// <summary>
        /// Builds the target path the same way SaveFile does, so the two must be kept in step.
        /// </summary>
        public string FileName
        {
            get
            {
                // Strips Text off the end of Value to leave the directory prefix; e.g. Value
                // "C:\T\Main" with Text "Main" gives "C:\T\".
                string filename = _filenameItem.Value.Remove(_filenameItem.Value.Length - _filenameItem.Text.Length, _filenameItem.Text.Length);
                // When Value includes the extension it is assumed to end in Text + ".znt", so four
                // more characters go; e.g. "C:\T\Main.znt" (13 chars) removes 8 from index 5,
                // giving "C:\T\".
                if (_filenameItem.Value.Contains(".znt"))
                {
                    filename = _filenameItem.Value.Remove(_filenameItem.Value.Length - _filenameItem.Text.Length - 4, _filenameItem.Text.Length + 4);
                }
                string title = _titleDlg.Text;
                if (title == "") //no title?
                {
                    title = "Untitled";
                }
                return filename + title + ".znt";
            }
        }
        public bool FileSaved
        {
            get
            {
                return _fileSaved;
            }
        }

        /// <summary>
        /// New template: the snapshot stays empty, and the box shows "Untitled" while _orignalTitle
        /// keeps filename.Text.
        /// </summary>
        public ZoneTemplateDlg(FileNameItem filename)
        {
            // Must be set before InitItems, which reads it to initialise the checkbox.
            _originalDefaultCheck = false;
            InitItems();
            _origianlInfoList = new List<ZoneInfoUC>();
            _orignalTitle = filename.Text;
            _filenameItem = filename;
            _titleDlg.Text = "Untitled";
        }
        public ZoneTemplateDlg(FileNameItem filename, List<ZoneInfo> zoneList, bool defaultChecked)
        {
            _originalDefaultCheck = defaultChecked;
            InitItems();
            _origianlInfoList = new List<ZoneInfoUC>();
            _orignalTitle = filename.Text;
            _filenameItem = filename;
            _titleDlg.Text = _filenameItem.Text;
            // Each zone is copied twice so editing a row cannot alter the snapshot used by
            // TemplateChanged.
            foreach (ZoneInfo z in zoneList)
            {
                ZoneInfoUC zoneToAdd = new ZoneInfoUC(z.Copy());
                _origianlInfoList.Add(zoneToAdd);
                ZoneInfoUC newZoneToAdd = new ZoneInfoUC(z.Copy());
                // SetDefaults is false so the loaded values are kept rather than reset.
                AddZone(newZoneToAdd, false);
            }
        }
        /// <summary>
        /// Creates all child controls; positions and sizes go through BaseGlobals.MultiAdjust for
        /// scaling, and the two labels are drawn in OnPaint.
        /// </summary>
        private void InitItems()
        {
            Width = WIDTH;
            Height = 313;
            // Routes the base dialog's result to the save prompt and EventNotice below.
            DlgBoxEventNotice += new LorvoRa.BaseDlgBox.DlgBoxEvent(ZoneTemplateDlg_DlgBoxEventNotice);
            _zoneInfoList = new List<ZoneInfoUC>(16);
            RightCount = 0;
            RightThroughCount = 0;
            ThroughCount = 0;
            LeftThroughCount = 0;
            LeftCount = 0;

            _filenameLabel = new SSMBaseLabel(new Rectangle(10, 5, 60, 14));
            _filenameLabel.TextFont = new Font("Tahoma", 7, FontStyle.Regular);
            _filenameLabel.TextColor = Color.Black;
            _filenameLabel.TextAlign = SSMBaseLabel.Alignment.MiddleLeft;
            _filenameLabel.Text = SSMMatrixStrings.STR("Filename");
            base.AddLabel(_filenameLabel);

            _titleDlg = new SSMBaseTextBox();
            _titleDlg.Font = BaseGlobals.MultiAdjust(_font);
            _titleDlg.Location = new Point(BaseGlobals.MultiAdjust(70), BaseGlobals.MultiAdjust(5));
            _titleDlg.TextAlign = HorizontalAlignment.Left;
            _titleDlg.Width = BaseGlobals.MultiAdjust(130);
            Controls.Add(_titleDlg);

            _addZoneButton = new SSMBaseButton();
            _addZoneButton.BackColor = SystemColors.Control;
            _addZoneButton.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 7, FontStyle.Regular), true, false);
            _addZoneButton.Text = SSMMatrixStrings.STR("Add Zone");
            _addZoneButton.Bounds = BaseGlobals.MultiAdjust(20, 20, 78, 14, true, true, false);
            _addZoneButton.Visible = true;
            _addZoneButton.GrowDirection = SSMBaseButton.Grow.Both;
            _addZoneButton.Click += new EventHandler(_addZoneButton_Click);
            _addZoneButton.MaxWidth = 180;
            Controls.Add(_addZoneButton);

            _default = new SSMBaseLabel(new Rectangle(100, 20, 60, 14));
            _default.TextFont = new Font("Tahoma", 7, FontStyle.Regular);
            _default.TextColor = Color.Black;
            _default.TextAlign = SSMBaseLabel.Alignment.MiddleLeft;
            _default.Text = SSMMatrixStrings.STR("Default");
            base.AddLabel(_default);

            _defaultCheckBox = new SSMBaseCheckBox();
            _defaultCheckBox.Checked = _originalDefaultCheck;
            _defaultCheckBox.Visible = true;
            _defaultCheckBox.BackColor = MatrixColors._PopupDlgBackground;
            _defaultCheckBox.Text = "";
            // Bounds supplies the scaled size; the Location set next replaces its position.
            _defaultCheckBox.Bounds = BaseGlobals.MultiAdjust(new Rectangle(base.Width / 2, 5, 12, 12),
            true, true, false);
            _defaultCheckBox.Location = new Point(BaseGlobals.MultiAdjust(170), BaseGlobals.MultiAdjust(20));
            Controls.Add(_defaultCheckBox);

            _zoneInfoPanel = new Panel();
            _zoneInfoPanel.Location = new Point(BaseGlobals.MultiAdjust(10), BaseGlobals.MultiAdjust(35));
            _zoneInfoPanel.Width = (BaseGlobals.MultiAdjust(base.Width - 20));
            _zoneInfoPanel.Height = (BaseGlobals.MultiAdjust(258));
            // Lets rows beyond the panel's height be reached by scrolling, since each row docks to
            // the top.
            _zoneInfoPanel.AutoScroll = true;
            Controls.Add(_zoneInfoPanel);

            _saveButton = new SSMBaseButton();
            _saveButton.BackColor = SystemColors.Control;
            _saveButton.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 7, FontStyle.Regular), true, false);
            _saveButton.Text = SSMMatrixStrings.STR("Save");
            _saveButton.Bounds = BaseGlobals.MultiAdjust(15, 295, 78, 14, true, true, false);
            _saveButton.Visible = true;
            _saveButton.GrowDirection = SSMBaseButton.Grow.Both;
            _saveButton.Click += new EventHandler(_saveButton_Click);
            _saveButton.MaxWidth = 180;
            Controls.Add(_saveButton);
        }
        /// <summary>
        /// Only OK is acted on. EventNotice is raised after the prompt even when the user declines
        /// or SaveFile returns false.
        /// </summary>
        void ZoneTemplateDlg_DlgBoxEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
        {
            if (result == BaseDlgBox.DlgBoxResult.OK) //could be cancel
            {
                if (TemplateChanged())
                {
                    MessageDlg popup = new MessageDlg(SSMMatrixStrings.STR("Save changes to the zone template?"), MessageDlg.Buttons.YesNo, true, this.ParentForm.ActualBounds);
                    popup.Text = SSMMatrixStrings.STR("Save changes?");
                    if (popup.ShowDialog() == DialogResult.Yes)
                    {
                        SaveFile();
                    }
                }
                if (EventNotice != null)
                {
                    EventNotice(this, result);
                }
            }
        }
        /// <summary>
        /// Reports unchanged only when the default flag matches, the title matches, the row counts
        /// match and every current row has an equal row in the snapshot. With no rows the title is
        /// ignored, so a new template left empty, e.g. counts 0 and 0 with the checkbox untouched,
        /// prompts nothing.
        /// </summary>
        private bool TemplateChanged()
        {
            if (_originalDefaultCheck == _defaultCheckBox.Checked &&
                (_orignalTitle == _titleDlg.Text || _zoneInfoList.Count == 0) &&
                _origianlInfoList.Count == _zoneInfoList.Count)
            {
                // Order is ignored: each current row is looked up anywhere in the snapshot.
                foreach (ZoneInfoUC newInfoUC in _zoneInfoList)
                {
                    if (!OrigianlListContains(newInfoUC))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Linear search of the snapshot using ZoneInfoUC.EqualsZI.
        /// </summary>
        private bool OrigianlListContains(ZoneInfoUC ZI)
        {
            foreach (ZoneInfoUC zic in _origianlInfoList)
            {
                if (zic.EqualsZI(ZI))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Unhooks the row's events before disposing it, so the disposed row can no longer reach
        /// the counter handlers, then drops it from both the list and the panel.
        /// </summary>
        void zoneUC_DeleteZone(ZoneInfoUC infoUC)
        {
            infoUC.DeleteZone -= zoneUC_DeleteZone;
            infoUC.RemoveLaneType -= RemoveLaneTypeCount;
            infoUC.AddLaneType -= AddLaneTypeCount;
            _zoneInfoList.Remove(infoUC);
            _zoneInfoPanel.Controls.Remove(infoUC);
            infoUC.Dispose();
            infoUC = null;
        }
        /// <summary>
        /// The dialog closes only if SaveFile reports success; an empty list or a declined
        /// overwrite keeps it open.
        /// </summary>
        void _saveButton_Click(object sender, EventArgs e)
        {
            if (SaveFile())
            {
                Close();
            }
        }
        /// <summary>
        /// Returns false for an empty template or a declined overwrite, true once the file has been
        /// written.
        /// </summary>
        private bool SaveFile()
        {
            // An empty template is refused with a message rather than written.
            if (_zoneInfoList.Count == 0)
            {
                MessageDlg popup = new MessageDlg(SSMMatrixStrings.STR("Cannot save empty template."), MessageDlg.Buttons.OK, true, ParentForm.ActualBounds);
                popup.Text = SSMMatrixStrings.STR("Empty Template");
                popup.ShowDialog();
                return false;
            }
            string filename = _filenameItem.Value.Remove(_filenameItem.Value.Length - _filenameItem.Text.Length, _filenameItem.Text.Length);
            if (_filenameItem.Value.Contains(".znt"))
            {
                filename = _filenameItem.Value.Remove(_filenameItem.Value.Length - _filenameItem.Text.Length - 4, _filenameItem.Text.Length + 4);
            }
            string title = _titleDlg.Text;
            if (title == "") //no title?
            {
                title = "Untitled";
            }
            // Same directory and title rules as the FileName property.
            bool overwrite = File.Exists(filename + title + ".znt");

            bool saveFileBool = true;
            // Only asks when saving under a different title than the one loaded; saving under the
            // original title replaces the file without asking.
            if (overwrite && title != _orignalTitle)
            {
                saveFileBool = false;
                MessageDlg popup = new MessageDlg(SSMMatrixStrings.STR("Overwrite existing file?"), MessageDlg.Buttons.YesNo, true, ParentForm.ActualBounds);
                popup.Text = SSMMatrixStrings.STR("Existing File");
                if (popup.ShowDialog() == DialogResult.Yes)
                {
                    saveFileBool = true;
                }
                else
                {
                    return false;
                }
            }
            if(saveFileBool)
            {
                _fileSaved = true;
                // The false argument truncates any existing file; Encoding.Default is the system's
                // ANSI code page.
                _saveFile = new StreamWriter(filename + title + ".znt", false, Encoding.Default);
                // The first line is a version marker, followed by one line per zone.
                _saveFile.WriteLine("v1"); //version 1.0
                foreach (ZoneInfoUC infoUC in _zoneInfoList)
                {
                    // Each row serialises itself; lines follow the list order.
                    _saveFile.WriteLine(infoUC.WriteInfo);
                }
                _saveFile.Close();
                _saveFile = null;
                // Directory and title are stored as separate values under the current user's Setup
                // key.
                if (_defaultCheckBox.Checked)
                {
                    BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
                    // RegistryHive values are negative when read as int, so the cast is unchecked
                    // to reach uint.
                    reg.SetString(unchecked((uint)Microsoft.Win32.RegistryHive.CurrentUser),
                        SSXDriver.RegistryBaseKeyName + "Setup", "DefaultTemplateLocation", filename);
                    reg.SetString(unchecked((uint)Microsoft.Win32.RegistryHive.CurrentUser),
                        SSXDriver.RegistryBaseKeyName + "Setup", "DefaultTemplateName", title);
                }
                if (ApplyFilename != null)
                {
                    ApplyFilename(filename + title + ".znt");
                }
            }
            return true;
        }
        /// <summary>
        /// New rows start from SetDefaults, unlike rows loaded in the constructor.
        /// </summary>
        void _addZoneButton_Click(object sender, EventArgs e)
        {
            ZoneInfoUC zoneInfo = new ZoneInfoUC();
            AddZone(zoneInfo, true);
        }
        /// <summary>
        /// Hooks the row's events, then disables any state already at the limit so the new row
        /// matches the existing ones before it is shown.
        /// </summary>
        private void AddZone(ZoneInfoUC zoneInfo, bool SetDefaults)
        {
            zoneInfo.DeleteZone += zoneUC_DeleteZone;
            zoneInfo.RemoveLaneType += RemoveLaneTypeCount;
            zoneInfo.AddLaneType += AddLaneTypeCount;
            if (SetDefaults) zoneInfo.SetDefaults();
            // E.g. with RightCount at 4 the new row gets Right disabled immediately.
            if (RightCount >= LANE_TYPES - 1)
            {
                zoneInfo.DisableState(Lane.LaneState.Right);
            }
            if (RightThroughCount >= LANE_TYPES - 1)
            {
                zoneInfo.DisableState(Lane.LaneState.RightThrough);
            }
            if (ThroughCount >= LANE_TYPES - 1)
            {
                zoneInfo.DisableState(Lane.LaneState.Through);
            }
            if (LeftThroughCount >= LANE_TYPES - 1)
            {
                zoneInfo.DisableState(Lane.LaneState.LeftThrough);
            }
            if (LeftCount >= LANE_TYPES - 1)
            {
                zoneInfo.DisableState(Lane.LaneState.Left);
            }
            zoneInfo.Dock = DockStyle.Top;
            _zoneInfoList.Add(zoneInfo);
            _zoneInfoPanel.Controls.Add(zoneInfo);
        }
        /// <summary>
        /// Called when a row starts using a state; reaching 4 disables that state in every listed
        /// row.
        /// </summary>
        private void AddLaneTypeCount(Lane.LaneState LState)
        {
            switch (LState)
            {
                case Lane.LaneState.Right:
                    RightCount++;
                    if (RightCount >= LANE_TYPES - 1)
                    {
                        DisableLane(LState);
                    }
                    break;
                case Lane.LaneState.RightThrough:
                    RightThroughCount++;
                    if (RightThroughCount >= LANE_TYPES - 1)
                    {
                        DisableLane(LState);
                    }
                    break;
                case Lane.LaneState.Through:
                    ThroughCount++;
                    if (ThroughCount >= LANE_TYPES - 1)
                    {
                        DisableLane(LState);
                    }
                    break;
                case Lane.LaneState.LeftThrough:
                    LeftThroughCount++;
                    if (LeftThroughCount >= LANE_TYPES - 1)
                    {
                        DisableLane(LState);
                    }
                    break;
                case Lane.LaneState.Left:
                    LeftCount++;
                    if (LeftCount >= LANE_TYPES - 1)
                    {
                        DisableLane(LState);
                    }
                    break;
            }
        }
        /// <summary>
        /// Applies to all rows, including the one whose change triggered it.
        /// </summary>
        private void DisableLane(Lane.LaneState LState)
        {
            foreach (ZoneInfoUC UCI in _zoneInfoList)
            {
                UCI.DisableState(LState);
            }
        }
        /// <summary>
        /// Called when a row stops using a state; any count below 4 re-enables the state in every
        /// row, even if it was already enabled.
        /// </summary>
        private void RemoveLaneTypeCount(Lane.LaneState LState)
        {
            switch (LState)
            {
                case Lane.LaneState.Right:
                    RightCount--;
                    if (RightCount < LANE_TYPES - 1)
                    {
                        EnableLane(LState);
                    }
                    break;
                case Lane.LaneState.RightThrough:
                    RightThroughCount--;
                    if (RightThroughCount < LANE_TYPES - 1)
                    {
                        EnableLane(LState);
                    }
                    break;
                case Lane.LaneState.Through:
                    ThroughCount--;
                    if (ThroughCount < LANE_TYPES - 1)
                    {
                        EnableLane(LState);
                    }
                    break;
                case Lane.LaneState.LeftThrough:
                    LeftThroughCount--;
                    if (LeftThroughCount < LANE_TYPES - 1)
                    {
                        EnableLane(LState);
                    }
                    break;
                case Lane.LaneState.Left:
                    LeftCount--;
                    if (LeftCount < LANE_TYPES - 1)
                    {
                        EnableLane(LState);
                    }
                    break;
            }
        }
        private void EnableLane(Lane.LaneState LState)
        {
            foreach (ZoneInfoUC UCI in _zoneInfoList)
            {
                UCI.EnableState(LState);
            }
        }
        /// <summary>
        /// Draws the two labels onto the base class's _bitmap before the base paint runs; the
        /// Graphics is disposed afterwards.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);
            _filenameLabel.OnDraw(g);
            _default.OnDraw(g);
            base.OnPaint(e);
            g.Dispose();
        }

        /// <summary>
        /// Must be set before OK or Save is used, because the prompts read ParentForm.ActualBounds.
        /// </summary>
        public BaseForm ParentForm
        {
            get;
            set;
        }
    }
}
