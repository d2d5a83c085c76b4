/*
 * A fixed-size dialog for choosing the display language from SSMMatrixStrings.LanguageNames. The
 * list opens with the registered language selected. OK becomes enabled only when the choice
 * differs from that starting index, or when the "(no languages found)" placeholder is shown. OK
 * registers the chosen name and loads it into both SSMMatrixStrings and BaseStrings. Cancel puts
 * back the translation files path saved at construction. After the dialog closes, CurrentIndex and
 * NoFilesFound report the final state.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

using LorvoRa;
using SSMCommon;
using LorvoRa.Language;

namespace TelreRio
{
	/// <summary>
	/// This class shows a popup for choosing the display language
	/// </summary>
	public class LanguagePopup : BaseDlgBox
	{
		Button _okBtn;
		Button _cancelBtn;
		SSMBaseComboBox _languageCombo;

		string _currentLanguage;
		string _prevFilesPath;
		int _currentIndex;
		Rectangle _browseRect;
		Form _parent;
        bool _noFilesFound;

		Point _location;

		public LanguagePopup(ref Form parent) 
		{
			_parent = parent;
            // The parent must be a BaseForm, or this cast throws InvalidCastException.
            _location = ((BaseForm)_parent).ActualLocation;

			Width = BaseGlobals.MultiAdjust(200, true, true);
			Height = BaseGlobals.MultiAdjust(108, true, true);
			_browseRect = BaseGlobals.MultiAdjust(141, 51, 38, 12, true, true, false);


			Title = SSMMatrixStrings.STR("Language");
			ShowTitleBar = true;
			DragAbility =  DragState.Disbale;

			Font normFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), 
                                                    true, true);

			//When no languages are found, show 'no languages' and only have the OK button enabled
			_noFilesFound = false;

			// OK button
			_okBtn = new Button();
			_okBtn.Font = normFont;
			_okBtn.Text = SSMMatrixStrings.STR("OK");
			_okBtn.BackColor = Color.FromArgb(211, 211, 211);
			_okBtn.Bounds = BaseGlobals.MultiAdjust(35, 78, 58, 18, true, true, false);
			_okBtn.Click += new EventHandler(OkBtnClick);
			_okBtn.Enabled = false;
			this.Controls.Add(_okBtn);

			_languageCombo = new SSMBaseComboBox();
			_languageCombo.Bounds = BaseGlobals.MultiAdjust(20, 30, 160, 19, true, true, false);
			_languageCombo.SelectedIndexChanged +=new SSMBaseComboBox.SSMBaseComboEvent(LanguageIndexChanged);
			_languageCombo.Font = normFont;
			_languageCombo.ReadOnly = true;
			// This must run after _okBtn is created, because PopulateLanguageCombo and the
			// selection-change handler both set _okBtn.Enabled.
			PopulateLanguageCombo();
			this.Controls.Add(_languageCombo);

			// This path is saved here so CancelBtnClick can register it again.
			_prevFilesPath = SSMMatrixStrings.TranslationLanguageFilesPath;

			// Cancel button
			_cancelBtn = new Button();
			_cancelBtn.Font = normFont;
			_cancelBtn.Text = SSMMatrixStrings.STR("Cancel");
			_cancelBtn.BackColor = Color.FromArgb(211, 211, 211);
			_cancelBtn.Bounds = BaseGlobals.MultiAdjust(108, 78, 58, 18, true, true, false);
			_cancelBtn.Click += new EventHandler(CancelBtnClick);
			this.Controls.Add(_cancelBtn);
		}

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
            ArrayList names = SSMMatrixStrings.LanguageNames;

			_currentLanguage = SSMMatrixStrings.GetForeignName(
				SSMMatrixStrings.RegisteredLanguage);
			// The index stays -1 if the registered language's name is not in the list, which
			// leaves the combo with no selection.
			_currentIndex = -1;
			for(int i=0; i<names.Count; i++) 
			{
				_languageCombo.AddItem((string)SSMMatrixStrings.LanguageNames[i]);
				if(_currentLanguage == (string)SSMMatrixStrings.LanguageNames[i])
					_currentIndex = i;
			}

			_noFilesFound = false;
            // The placeholder appears only in translation builds that have an empty list, and
            // index 0 then points to it.
            if (SSMMatrixStrings.TranslationBuild
                && SSMMatrixStrings.LanguageNames.Count == 0)
            {
				_languageCombo.AddItem("(no languages found)");
				_currentIndex = 0;
				_noFilesFound = true;
			}

			_languageCombo.SelectedIndex = _currentIndex;

			// Selecting the placeholder at its own index does not count as a change, so
			// LanguageIndexChanged would keep OK disabled; it is enabled here instead.
			if (_languageCombo.Text == "(no languages found)")
            {
				_okBtn.Enabled = true;
				_noFilesFound = true;
			}
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) 
		{
			// Any size change is undone on each paint, so the dialog always keeps its scaled 200
			// by 108 size.
			if((Width != BaseGlobals.MultiAdjust(200, true, true)) || 
               (Height != BaseGlobals.MultiAdjust(108, true, true)))
            {
				Width = BaseGlobals.MultiAdjust(200, true, true);
				Height = BaseGlobals.MultiAdjust(108, true, true);
			}
			
			e.Graphics.DrawImage(_bitmap, 0, 0);
			base.OnPaint(e);
		}

		private void OkBtnClick(object sender, EventArgs e)
        {
            // If the list opened at index 2 and the user picked index 2 again, nothing is reloaded
            // and the dialog just closes. In the placeholder case the placeholder text itself is
            // registered and loaded.
            if ((_currentIndex != _languageCombo.SelectedIndex) || (_noFilesFound == true))
            {
                _currentIndex = _languageCombo.SelectedIndex;
                SSMMatrixStrings.RegisterLanguage(_languageCombo.Text);
                SSMMatrixStrings.LoadLanguage(_languageCombo.Text);
                BaseStrings.LoadLanguage(_languageCombo.Text);
            }
            Close();
		}

		private void CancelBtnClick(object sender, EventArgs e)
        {
			// Cancel leaves the language as it is and only restores the files path.
			SSMMatrixStrings.RegisterTranslationLanguageFilesPath(_prevFilesPath);
			Close();
		}

		private void LanguageIndexChanged(object sender, EventArgs e) 
		{
			// Choosing the starting entry again disables OK again, unless that entry is the
			// placeholder.
			if(_currentIndex != _languageCombo.SelectedIndex || 
                _languageCombo.Text == "(no languages found)")
				_okBtn.Enabled = true;
			else
				_okBtn.Enabled = false;
		}
	}
}
