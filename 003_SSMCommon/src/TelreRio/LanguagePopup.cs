/*
 * Lets the user pick a UI language from the names SSMMatrixStrings reports. The constructor sizes
 * the dialog and creates a disabled OK button, a read-only combo filled by PopulateLanguageCombo,
 * and a Cancel button. It also saves the current translation files path. Changing the selection
 * enables OK only when it differs from the registered language or the placeholder entry is shown.
 * OK registers and loads the chosen language into both string tables. Cancel restores the saved
 * path and makes no language change.
 */
using System;
using System.Collections;
using System.Drawing;
using LorvoRa;
using System.Windows.Forms;

namespace TelreRio
{
    public class LanguagePopup : BaseDlgBox
    {
        private Button _okBtn;
        private Button _cancelBtn;
        private SSMBaseComboBox _languageCombo;
        private string _currentLanguage;
        private string _prevFilesPath;
        private int _currentIndex;
        private Rectangle _browseRect;
        private bool _noFilesFound;
        private Form _parent;
        private Point _location;

        public LanguagePopup(ref Form parent)
        {
            _parent = parent;
            // The parent must be a BaseForm, or this cast throws.
            _location  = ((BaseForm)_parent).ActualLocation;

            Width = (int)BaseGlobals.MultiAdjust(200, true, true);
            Height = (int)BaseGlobals.MultiAdjust(108, true, true);
            _browseRect = BaseGlobals.MultiAdjust(141, 51, 38, 12, true, true, false);

            Title = SSMCommon.SSMMatrixStrings.STR("Language");
            ShowTitleBar = true;
            DragAbility = BaseDlgBox.DragState.FullScreen;

            Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);

            _noFilesFound = false;

            _okBtn = new Button();
            _okBtn.Font = font;
            _okBtn.Text = SSMCommon.SSMMatrixStrings.STR("OK");
            _okBtn.BackColor = Color.FromArgb(211, 211, 211);
            _okBtn.Bounds = BaseGlobals.MultiAdjust(35, 78, 58, 18, true, true, false);
            _okBtn.Click += new EventHandler(OkBtnClick);
            // OK stays disabled until the selection moves away from the current language;
            // PopulateLanguageCombo may enable it for the placeholder entry.
            _okBtn.Enabled = false;
            this.Controls.Add(_okBtn);

            _languageCombo = new SSMBaseComboBox();
            _languageCombo.Bounds = BaseGlobals.MultiAdjust(20, 30, 160, 19, true, true, false);
            _languageCombo.SelectedIndexChanged += new SSMBaseComboBox.SSMBaseComboEvent(LanguageIndexChanged);
            _languageCombo.Font = font;
            _languageCombo.ReadOnly = true;
            // This call has to follow the creation of _okBtn, because populating can set
            // _okBtn.Enabled.
            PopulateLanguageCombo();
            this.Controls.Add(_languageCombo);

            // The path is saved here so that CancelBtnClick can put it back.
            _prevFilesPath = SSMCommon.SSMMatrixStrings.TranslationLanguageFilesPath;

            _cancelBtn = new Button();
            _cancelBtn.Font = font;
            _cancelBtn.Text = SSMCommon.SSMMatrixStrings.STR("Cancel");
            _cancelBtn.BackColor = Color.FromArgb(211, 211, 211);
            _cancelBtn.Bounds = BaseGlobals.MultiAdjust(108, 78, 58, 18, true, true, false);
            _cancelBtn.Click += new EventHandler(CancelBtnClick);
            this.Controls.Add(_cancelBtn);
        }

        /// <summary>
        /// Holds the list position of the registered language. It is -1 when that language is not
        /// in the list, 0 when the placeholder is added, and it is updated when OK applies a
        /// change.
        /// </summary>
        public int CurrentIndex
        {
            get { return _currentIndex; }
        }

        public bool NoFilesFound
        {
            get { return _noFilesFound; }
        }
        
        private void PopulateLanguageCombo()
        {
            _languageCombo.Items.Clear();

            ArrayList languages = SSMCommon.SSMMatrixStrings.LanguageNames;

            // The match compares the foreign name of the registered language with each list entry.
            // For example, if the list has three names and the second equals it, _currentIndex
            // becomes 1; the last matching entry wins.
            _currentLanguage = SSMCommon.SSMMatrixStrings.GetForeignName(SSMCommon.SSMMatrixStrings.RegisteredLanguage);
            _currentIndex = -1;

            for (int i = 0; i < languages.Count; i++)
            {
                _languageCombo.AddItem((string)SSMCommon.SSMMatrixStrings.LanguageNames[i]);

                if (_currentLanguage == (string)SSMCommon.SSMMatrixStrings.LanguageNames[i])
                {
                    _currentIndex = i;
                }
            }

            _noFilesFound = false;

            // The placeholder is added only in translation builds with an empty language list;
            // index 0 selects it.
            if (SSMCommon.SSMMatrixStrings.TranslationBuild && SSMCommon.SSMMatrixStrings.LanguageNames.Count == 0)
            {
                _languageCombo.AddItem("(no languages found)");
                _currentIndex = 0;
                _noFilesFound = true;
            }
            
            _languageCombo.SelectedIndex = _currentIndex;

            // Checking the displayed text catches the placeholder selection and enables OK, so the
            // dialog can still be confirmed.
            if (_languageCombo.Text == "(no languages found)")
            {
                _okBtn.Enabled = true;
                _noFilesFound = true;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Each paint forces the size back to the scaled 200 x 108, undoing any other size set
            // on the dialog.
            if (Width != BaseGlobals.MultiAdjust(200, true, true) || Height != BaseGlobals.MultiAdjust(108, true, true))
            {
                Width = (int)BaseGlobals.MultiAdjust(200, true, true);
                Height = (int)BaseGlobals.MultiAdjust(108, true, true);
            }

            e.Graphics.DrawImage(_bitmap, 0, 0);
            base.OnPaint (e);
        }

        private void OkBtnClick(object sender, EventArgs e)
        {
            // This branch runs when the choice differs from the stored index or no language files
            // were found. In the no-files case the combo text is passed on as it is.
            if (_currentIndex != _languageCombo.SelectedIndex || _noFilesFound)
            {
                _currentIndex = _languageCombo.SelectedIndex;

                // The choice is registered first, then loaded into both the SSMMatrixStrings and
                // BaseStrings tables.
                SSMCommon.SSMMatrixStrings.RegisterLanguage(_languageCombo.Text);
                SSMCommon.SSMMatrixStrings.LoadLanguage(_languageCombo.Text);
                LorvoRa.Language.BaseStrings.LoadLanguage(_languageCombo.Text);
            }

            Close();
        }

        private void CancelBtnClick(object sender, EventArgs e)
        {
            // Only the files path is restored; the registered language is not touched.
            SSMCommon.SSMMatrixStrings.RegisterTranslationLanguageFilesPath(_prevFilesPath);

            Close();
        }

        private void LanguageIndexChanged(object sender, EventArgs e)
        {
            // The placeholder keeps OK enabled even though its index (0) equals _currentIndex.
            if (_currentIndex != _languageCombo.SelectedIndex || _languageCombo.Text == "(no languages found)")
            {
                _okBtn.Enabled = true;
            }
            else
            {
                _okBtn.Enabled = false;
            }
        }
    }
}
