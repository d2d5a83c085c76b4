/*
 * Shows a small draggable pop-up that asks whether to add auto zones, or to replace existing ones,
 * and lets the user pick a zone template file (*.znt) from a folder to edit or apply. The
 * constructor lays out the controls, reads the template folder from the registry, falls back to a
 * default folder and creates it if needed. It then calls the browse-result handler itself, so the
 * drop-down is filled from the same code path the folder browser uses. That handler rebuilds the
 * list, preselects the current or default template and writes the folder back to the registry. The
 * Edit and Apply buttons raise events carrying the selected item's full path, and Apply also
 * raises EventNotice.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SSMXProtocol;
using LorvoRa;
using SSMCommon;

namespace VelroVan
{
    public class AddAutoZonesDlg : BaseDlgBox
    {
        private Font _font;
        private SSMBaseLabel _messageLbl;
        private SSMBaseLabel _zoneTemplateLbl;
        private Button _editZoneTemplateBtn;
        private Button _applyZoneTemplateBtn;
        private BrowseCtrl _zoneTemplateBrowseCtrl;
        private System.Windows.Forms.ComboBox _zoneTemplateDropDown;
        /// <summary>
        /// Extra vertical pixels, 0 normally or 16 in replace mode; every control below the message
        /// label is shifted down by this amount and the window grows by it.
        /// </summary>
        private int _addSize;
        private const int _maxDistanceFt = 100;
        private const int _minDistanceFt = -100;
        private const int _maxLengthFt = 100;
        private const int _minLengthFt = 5;

        /// <summary>
        /// Localized placeholder text for the "new" entry; it is compared with FileNameItem.Text,
        /// which holds the file name without its directory.
        /// </summary>
        private string _newString;
        /// <summary>
        /// Path that the list rebuild preselects when one of the items has exactly this Value; it
        /// takes priority over the registry default name.
        /// </summary>
        private string _currentFileName;

        public event AutoZoneDlgEvent EventNotice;
        /// <summary>
        /// Raised with DlgBoxResult.Delete after Apply is clicked.
        /// </summary>
        public delegate void AutoZoneDlgEvent(object sender, BaseDlgBox.DlgBoxResult result);
        /// <summary>
        /// Receives the full path of the selected drop-down item, which for the "new" entry is the
        /// folder path followed by the placeholder text.
        /// </summary>
        public delegate void ZoneTemplateHandler(string filename);

        public event ZoneTemplateHandler EditZone;
        public event ZoneTemplateHandler ApplyZone;
        /// <summary>
        /// Write-only property: it sets Parent and hands the same form to the browse control for
        /// positioning, so the value must be a Form.
        /// </summary>
        public System.Windows.Forms.Form ParentForm
        {
            set
            {
                this.Parent = value;
                _zoneTemplateBrowseCtrl.ParentForLocation = (System.Windows.Forms.Form)this.Parent;
            }
        }

        /// <summary>
        /// replaceZones switches the message text and adds 16 px of height, making the message
        /// label two lines tall and moving the controls below it down.
        /// </summary>
        public AddAutoZonesDlg(bool replaceZones, string currentFileName)
		{
			_font = new Font("Tahoma", 8, FontStyle.Bold);
			this.ShowTitleBar = false;


            _addSize = 0;
            if (replaceZones == true)
            {
                _addSize = 16;
            }

            // Size the window.
            this.Width = 152;
            // With replaceZones the window is 143 + 16 = 159 pixels high.
            this.Height = 143 + _addSize;

            this.DragAbility = DragState.Both;

            Font textboxLabelFont = new Font("Tahoma", 7.0f, FontStyle.Regular);
            Font textLabelFont = new Font("Tahoma", 8.0f, FontStyle.Bold);

			_messageLbl = new SSMBaseLabel(new Rectangle(6, 19, 140, 14 + _addSize), replaceZones);
            _messageLbl.TextFont = textLabelFont;
            _messageLbl.TextColor = Color.Black;
            _messageLbl.TextAlign = SSMBaseLabel.Alignment.centered;
			_messageLbl.Text = SSMMatrixStrings.STR("Add auto zones?");
            if (replaceZones == true)
            {
                _messageLbl.Text = SSMMatrixStrings.STR("Replace existing zones with auto zones?");
            }
			this.AddLabel(_messageLbl);


            _zoneTemplateLbl = new SSMBaseLabel(new Rectangle(6, 53 + _addSize, 140, 14));
            _zoneTemplateLbl.TextFont = textLabelFont;
            _zoneTemplateLbl.TextColor = Color.Black;
            _zoneTemplateLbl.TextAlign = SSMBaseLabel.Alignment.centered;
            _zoneTemplateLbl.Text = SSMMatrixStrings.STR("Zone Template");
            this.AddLabel(_zoneTemplateLbl);

            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);

            string distanceBackString = reg.GetString(
                0x80000001,
                SSXDriver.RegistryBaseKeyName + @"Setup",
                "AutoZoneDistanceBack");
            string widthString = reg.GetString(
                0x80000001,
                SSXDriver.RegistryBaseKeyName + @"Setup",
                "AutoZoneWidth");
            // An empty registry value falls back to 0 ft back and 20 ft wide; a non-empty value
            // that is not numeric makes Double.Parse throw.
            double distanceBackFt = 0;
            if (distanceBackString != "")
            {
                distanceBackFt = Double.Parse(distanceBackString);
            }

            double widthFt = 20;
            if (widthString != "")
            {
                widthFt = Double.Parse(widthString);
            }


            if (SSXDriver.MetricUnits == true)
            {
                // Both stored values are in feet and are converted to meters with the
                // feet-to-meter factor when metric units are on.
                distanceBackFt = distanceBackFt * 0.304799999536704;  //meters
                widthFt = widthFt * 0.304799999536704;  //meters
            }

            _editZoneTemplateBtn = new Button();
            _editZoneTemplateBtn.BackColor = MatrixColors._DefaultControls;
            _editZoneTemplateBtn.Bounds = BaseGlobals.MultiAdjust(20, 118 + _addSize, 40, 18, true, true, false);
            _editZoneTemplateBtn.Text = SSMMatrixStrings.STR("Edit");
            _editZoneTemplateBtn.Font = BaseGlobals.MultiAdjust(textLabelFont, true, true);
            _editZoneTemplateBtn.Click += new EventHandler(EditZoneBtnClick);
            
            this.Controls.Add(_editZoneTemplateBtn);

            _applyZoneTemplateBtn = new Button();
            _applyZoneTemplateBtn.BackColor = MatrixColors._DefaultControls;
            _applyZoneTemplateBtn.Bounds = BaseGlobals.MultiAdjust(88, 118 + _addSize, 40, 18, true, true, false);
            _applyZoneTemplateBtn.Text = SSMMatrixStrings.STR("Apply");
            _applyZoneTemplateBtn.Font = BaseGlobals.MultiAdjust(textLabelFont, true, true);
            _applyZoneTemplateBtn.Click += new EventHandler(ApplyZoneBtnClick);
            this.Controls.Add(_applyZoneTemplateBtn);


            // A stored folder from an earlier session takes priority over the default folder
            // below.
            string templateLocation = reg.GetString(
                0x80000001,
                SSXDriver.RegistryBaseKeyName + @"Setup",
                "DefaultTemplateLocation");

            // Use the default directory if none is stored
            if (templateLocation == "")
            {
                string tempLocation = "";

                if (BaseGlobals.FullFramework == true)
                {
                    tempLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                else
                {
                    tempLocation = @"\My Documents";
                }
                tempLocation.TrimEnd('\\');
                // The default is two nested folders under the user's documents folder.
                tempLocation = Path.Combine(tempLocation, "Wavetronix", "Zone Templates");

                templateLocation = tempLocation;
            }

            // Create the directory if it doesn't exist
            if (!System.IO.Directory.Exists(templateLocation))
            {
                System.IO.Directory.CreateDirectory(templateLocation);
            }
            
            Font edittextFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8.0f, FontStyle.Bold), true, true);
            // The browse control is set for folder selection; its result event drives the list
            // rebuild.
            _zoneTemplateBrowseCtrl = new BrowseCtrl(true);
            _zoneTemplateBrowseCtrl.BrowseDialogResults += new LorvoRa.BrowseCtrl.BrowseCtrlEvent(_zoneTemplateBrowseCtrlDialogResults);
            _zoneTemplateBrowseCtrl.SaveFile = true;
            _zoneTemplateBrowseCtrl.Filter = SSMMatrixStrings.STR("Matrix Zone Template Directory") + " (*.znt)|*.znt";
            _zoneTemplateBrowseCtrl.Title = SSMMatrixStrings.STR("Zone Template Directory");
            _zoneTemplateBrowseCtrl.Font = edittextFont;
            _zoneTemplateBrowseCtrl.Width = BaseGlobals.MultiAdjust(120, true, true);
            _zoneTemplateBrowseCtrl.Location = BaseGlobals.MultiAdjust(14, 73 + _addSize, true, true, false);
            _zoneTemplateBrowseCtrl.FilePath = templateLocation;
            _zoneTemplateBrowseCtrl.FileMustExist = false;
            _zoneTemplateBrowseCtrl.FolderSelection = true;
            _zoneTemplateBrowseCtrl.ScrollToEnd();
            this.Controls.Add(_zoneTemplateBrowseCtrl);

            _newString = SSMMatrixStrings.STR("< new... >");

            _zoneTemplateDropDown = new ComboBox();
            _zoneTemplateDropDown.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 7.0f, FontStyle.Bold),
                true, true);
            _zoneTemplateDropDown.Bounds = BaseGlobals.MultiAdjust(14, 98 + _addSize, 120, 20, true, true, false);
            
            // These three fixed items fill the list until the rebuild at the end of the
            // constructor replaces them.
            FileNameItem item = new FileNameItem();
            item.Value = templateLocation + Path.DirectorySeparatorChar + _newString; // Path.Combine refuses "<" and ">" on Windows
            _zoneTemplateDropDown.Items.Add(item);

            item = new FileNameItem();
            item.Value = Path.Combine(templateLocation, "Default.znt");
            _zoneTemplateDropDown.Items.Add(item);

            item = new FileNameItem();
            item.Value = Path.Combine(templateLocation, "Clear.znt");
            _zoneTemplateDropDown.Items.Add(item);

            _zoneTemplateDropDown.SelectedIndex = 0;
            // The handler is attached after SelectedIndex = 0, so it does not run for that first
            // selection; it does run when the rebuild below changes the selection.
            _zoneTemplateDropDown.SelectedIndexChanged += new EventHandler(ZoneTemplateSelectedIndexChanged);
            this.Controls.Add(_zoneTemplateDropDown);
            _zoneTemplateDropDown.DropDownStyle = ComboBoxStyle.DropDownList;
            _zoneTemplateDropDown.Visible = true;

            _currentFileName = currentFileName;
            // Running the OK path by hand fills the list from templateLocation, preselects an item
            // and saves the folder to the registry.
            _zoneTemplateBrowseCtrlDialogResults(DialogResult.OK, templateLocation);
        }

        /// <summary>
        /// Sets the button states from the selected item's display name, the file name without
        /// ".znt". The "new" entry or an empty name disables Apply and enables Edit. "Default" and
        /// "Clear" enable Apply and disable Edit. Any other name, e.g. "C:\T\Ramp.znt" shown as
        /// "Ramp", enables both.
        /// </summary>
        private void ZoneTemplateSelectedIndexChanged(Object sender, EventArgs e)
        {
            // If 'new...' is selected, disable the apply button and enable the edit button
            if ((_zoneTemplateDropDown.SelectedItem.ToString() == _newString) ||
                (_zoneTemplateDropDown.SelectedItem.ToString() == ""))
            {
                _applyZoneTemplateBtn.Enabled = false;
                _editZoneTemplateBtn.Enabled = true;
            }
            else
            {
                _applyZoneTemplateBtn.Enabled = true;
                if ((_zoneTemplateDropDown.SelectedItem.ToString() == "Default") ||
                    (_zoneTemplateDropDown.SelectedItem.ToString() == "Clear"))
                {
                    _editZoneTemplateBtn.Enabled = false;
                }
                else
                {
                    _editZoneTemplateBtn.Enabled = true;
                }
            }            
        }

        /// <summary>
        /// Rebuilds the list only when the result is OK. It adds the three fixed items, then every
        /// *.znt file in curFilename, then picks the selection and saves the folder. Any other
        /// result leaves the list and the registry untouched.
        /// </summary>
        private void _zoneTemplateBrowseCtrlDialogResults(DialogResult result, string curFilename)
        {
            if (result == DialogResult.OK)
            {
                BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);

                // The name stored under DefaultTemplateName is compared with item Text, so it must
                // be given without the folder or the ".znt" suffix to match.
                string defaultName = reg.GetString(
                    0x80000001,
                    SSXDriver.RegistryBaseKeyName + @"Setup",
                    "DefaultTemplateName");

                // Find all znt files in the selected directory and populate
                // drop down
                string[] fileNames = Directory.GetFiles(curFilename, "*.znt");

                // Add the fixed items
                _zoneTemplateDropDown.Items.Clear();

                FileNameItem item = new FileNameItem();
                item.Value = _zoneTemplateBrowseCtrl.FilePath + Path.DirectorySeparatorChar + _newString; // Path.Combine refuses "<" and ">" on Windows
                _zoneTemplateDropDown.Items.Add(item);

                item = new FileNameItem();
                item.Value = Path.Combine(_zoneTemplateBrowseCtrl.FilePath, "Default.znt");
                _zoneTemplateDropDown.Items.Add(item);

                item = new FileNameItem();
                item.Value = Path.Combine(_zoneTemplateBrowseCtrl.FilePath, "Clear.znt");
                _zoneTemplateDropDown.Items.Add(item);

                // Set 'new' as default in case the template directory has no znt files in it.
                // This also sets the index for when the template file is new, this way it
                // will simply be added to the list.
                _zoneTemplateDropDown.SelectedIndex = 0;

                
                foreach (string fileName in fileNames)
                {
                    FileNameItem fileNameItem = new FileNameItem();
                    fileNameItem.Value = fileName;
                    _zoneTemplateDropDown.Items.Add(fileNameItem);
                }
                // Determine if the default name is valid.
                FileNameItem item2 = new FileNameItem();
                item2.Value = _zoneTemplateBrowseCtrl.FilePath + @"\" + defaultName;
               
                // A Value equal to _currentFileName wins at once and ends the loop. Otherwise each
                // item whose Text matches the default name, or "Default" when no name is stored,
                // is selected in turn, so the last match in list order stays selected. Example:
                // with no stored name and a Default.znt on disk, the on-disk copy is selected over
                // the fixed one.
                foreach (FileNameItem toExamine in _zoneTemplateDropDown.Items)
                {
                    if (toExamine.Value == _currentFileName)
                    {
                        // FileNameItem does not override Equals, so IndexOf locates this exact
                        // object.
                        int index = _zoneTemplateDropDown.Items.IndexOf(toExamine);
                        _zoneTemplateDropDown.SelectedIndex = index;
                        break;
                    }
                    else if ((toExamine.Text == defaultName) ||
                        ((defaultName == "") && (toExamine.Text == @"Default")))
                    {
                        int index = _zoneTemplateDropDown.Items.IndexOf(toExamine);
                        _zoneTemplateDropDown.SelectedIndex = index;
                    }
                }

                // Save zone template directory in the registry as the default directory.
                reg.SetString(
                    0x80000001,
                    SSXDriver.RegistryBaseKeyName + @"Setup",
                    "DefaultTemplateLocation", _zoneTemplateBrowseCtrl.FilePath);
            }
        }

        /// <summary>
        /// Full path of the selected item, e.g. "&lt;folder&gt;\Default.znt", or the folder plus
        /// the placeholder for the "new" entry.
        /// </summary>
        public string CurrentFileName
        {
            get
            {
                return (_zoneTemplateDropDown.SelectedItem as FileNameItem).Value;                 
            }
        }

		/// <summary>
		/// Draws the labels into the inherited buffer bitmap before base.OnPaint runs. The graphics
		/// object is disposed only afterwards.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			_messageLbl.OnDraw(g, false);
            _zoneTemplateLbl.OnDraw(g, false);

            // Line Bar
            BaseGlobals.DrawLine(g, Color.Gray, 7, 43 + _addSize, 144, 43 + _addSize, false);
            // A second line in the background color, one pixel below the gray one, forms the
            // two-tone separator between the message and the template section.
            BaseGlobals.DrawLine(g, MatrixColors._PopupDlgBackground, 7, 44 + _addSize, 144, 44 + _addSize, false);

			base.OnPaint(e);
            g.Dispose();
		}

        /// <summary>
        /// Does nothing if there is no subscriber or no selection.
        /// </summary>
        private void EditZoneBtnClick(object sender, EventArgs e)
        {
            if (EditZone != null)
            {
                if (_zoneTemplateDropDown.SelectedItem != null)
                {
                    EditZone((_zoneTemplateDropDown.SelectedItem as FileNameItem).Value);
                }
            }
        }

        /// <summary>
        /// The ApplyZone call needs a subscriber and a selection, but EventNotice is raised either
        /// way once the button is clicked.
        /// </summary>
        private void ApplyZoneBtnClick(object sender, EventArgs e)
        {
            if (ApplyZone != null)
            {
                if (_zoneTemplateDropDown.SelectedItem != null)
                {
                    ApplyZone((_zoneTemplateDropDown.SelectedItem as FileNameItem).Value);
                }
            }

            // This will close the dialogue   
            if (this.EventNotice != null)
            {
                EventNotice.Invoke(this, DlgBoxResult.Delete);
            }
        }
    }

    /// <summary>
    /// Drop-down entry holding a full path in Value; the combo box displays Text through ToString.
    /// </summary>
    public class FileNameItem
    {
        public string Text
        {
            get
            {
                // Splits only on the platform separator, so the last segment is the bare file
                // name, e.g. "C:\T\Ramp.znt" becomes "Ramp.znt".
                char[] spit = { Path.DirectorySeparatorChar };
                string[] parts = Value.Split(spit);
                string text = parts[parts.Length - 1];

                if (text.Contains(".znt"))
                {
                    // Drops the last four characters when the name contains ".znt", turning
                    // "Ramp.znt" into "Ramp" and "Default.znt" into "Default".
                    text = text.Remove(text.Length - 4, 4);
                }

                return text;
                
            }
        }

        public string Value
        {
            set;
            get;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
