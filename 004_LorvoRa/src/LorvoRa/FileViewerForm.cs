/*
 * Shows a text file read-only in a list view that is driven by a separate scrollbar. The
 * constructor starts a worker thread (FetchDataThread, then LoadFile), which reads the file and
 * appends its lines to _fileLines while holding _dataMutex. A 200 ms UI timer fills the first
 * screen once enough lines exist, keeps the scrollbar range and column width in step with the
 * data, and shows any load error in a dialog before closing the form. Scrolling, the font-size
 * combo and the bold-toggle icon each rebuild the visible rows from _fileLines. The close button
 * asks the worker to stop and waits for it to finish before closing.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using LorvoRa.Language;

namespace LorvoRa
{
	/// <summary>
	/// Summary description for FileViewerForm.
	/// </summary>
	public class FileViewerForm : BaseForm
	{
		////////////////////////////////////////////////////
		// general members...
		////////////////////////////////////////////////////
		private CALDAVIOBaseButton	_closeBtn;
		private Point			_referencePt;
		private ListView _fileText;
		/// <summary>
		/// Every line read so far, appended by the worker thread and read on the UI thread.
		/// </summary>
		private ArrayList _fileLines;
		private string _file;
		private ComboBox _size;
		private Icon _boldOff;
		private Icon _boldOn;
		private FontStyle _style;
		/// <summary>
		/// Length of the longest line seen so far, starting at 60; it sets the column width.
		/// </summary>
		private int _maxLength;
		/// <summary>
		/// Pixel width that the timer copies into the list's only column; the loader sets it to 7.2
		/// pixels per character of the longest line.
		/// </summary>
		private int _columnWidth;
		private System.Windows.Forms.Timer _timer;

		private Thread _dataThread;
		private Mutex _dataMutex;
		/// <summary>
		/// Set by the close button to ask LoadFile to stop at its next check.
		/// </summary>
		private bool _killDataThread;
		/// <summary>
		/// Set by the worker when it has finished for any reason; both the timer and the close
		/// button wait on it.
		/// </summary>
		private bool _dataThreadKilled;
		private VScrollBar _vScroll;
		/// <summary>
		/// The previous scrollbar value, used to tell a one-row step from a jump; the value -2
		/// forces a full rebuild.
		/// </summary>
		private int _oldScrollValue;
		private int _oldSize;
		/// <summary>
		/// An empty string means no error; otherwise it holds the worker's message, which the timer
		/// shows.
		/// </summary>
		private string _fileError;

		public FileViewerForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip, string file) : base(ref parent, pos, startIcon, taskbar, sip)
		{
			_file = file;
			_style = FontStyle.Regular;
			Font font = new System.Drawing.Font("Tahoma", 8f, FontStyle.Bold);


			string text = file;
			// Keeps only the text after the last backslash and cuts names longer than 27
			// characters to 24 characters plus "...", so a 30-character name shows as 27
			// characters.
			int ind = text.LastIndexOf('\\');
			if (ind >= 0)
			{
				text = text.Substring((ind + 1), (text.Length - (ind + 1)));
			} // end of if (ind >= 0)

			if (text.Length > 27)
			{
				text = text.Remove(24, (text.Length - 24));
				text += "...";
			} // end of if (text.Length > 27)
			this.Text = text;

			ShowTitleBar = true;
			_dataMutex = new Mutex();
			_fileLines = new ArrayList();

			// top left of the canvas within the white menu area
			_referencePt= new Point(0,0);
			_referencePt = this.SSMCEClientToPt( _referencePt );

			// initialize our close button...
			_closeBtn = new CALDAVIOBaseButton();
			_closeBtn.MaxWidth = BaseGlobals.MultiAdjust(130,true,true);
			_closeBtn.GrowDirection = CALDAVIOBaseButton.Grow.right;
			_closeBtn.Text = BaseStrings.STR("Close");
			_closeBtn.Font = font;
			_closeBtn.Bounds = new Rectangle( _referencePt.X + 3, _referencePt.Y + 276, 54, 17 );
			_closeBtn.BackColor = SystemColors.Control; 
			_closeBtn.Click += new System.EventHandler(this.CloseBtnClick);
			Controls.Add( _closeBtn );

			_maxLength = 60;
			_columnWidth = 400;

			_fileText = new ListView();
			_fileText.Font = new Font("Courier New", 6.0f, FontStyle.Bold);
			_fileText.Bounds = new Rectangle(3,23, this.Width-19,this.Height - 47);
			_fileText.HeaderStyle = ColumnHeaderStyle.None;
			_fileText.FullRowSelect = true;
			_fileText.View = View.Details;
			_fileText.Columns.Add("1", _columnWidth, HorizontalAlignment.Left );

			Controls.Add(_fileText);

			_vScroll = new VScrollBar();
			_vScroll.Bounds = new Rectangle(this.Width - 18, 23, 15, this.Height - 60);
			_vScroll.Visible = true;
			_vScroll.Minimum = 0;
			// The scrollbar starts with no range, and the timer raises Maximum to the line count
			// as lines arrive.
			_vScroll.Maximum = 0;
			_vScroll.SmallChange = 1;
			// LargeChange also serves as the number of rows the list shows at once; 17 matches the
			// 8-point item selected below.
			_vScroll.LargeChange = 17;
			_vScroll.ValueChanged += new System.EventHandler(this.vScrollcroll_ValueChanged);
			_oldScrollValue = 0;
			Controls.Add(_vScroll);

			Label label = new Label();
			label.Text = "Font Size:";
			label.Bounds = new Rectangle(_referencePt.X + 5, _referencePt.Y + 276, 70, 15);

			_size = new ComboBox();
			_size.Bounds = new Rectangle(_referencePt.X + 140, _referencePt.Y + 274, 35, 14);
			_size.Items.Add("6");
			_size.Items.Add("8");
			_size.Items.Add("10");
			_size.Items.Add("12");
			_size.Items.Add("14");
			_size.SelectedIndexChanged += new EventHandler(this.size_SelectedIndexChanged);
			_size.BringToFront();
			_size.SelectedIndex = 1;
			Controls.Add(_size);
			Controls.Add(label);

			// Matches the 8-point item selected above, so later size changes are compared against
			// it.
			_oldSize = 8;

			Assembly asm = Assembly.GetExecutingAssembly();
			System.IO.Stream stream = asm.GetManifestResourceStream( "LorvoRa.graphics.boldOff.ico" );
			_boldOff = new Icon(stream, 16, 16);
			stream = asm.GetManifestResourceStream( "LorvoRa.graphics.boldOn.ico" );
			_boldOn = new Icon(stream, 16, 16);

			_timer = new System.Windows.Forms.Timer();
			_timer.Interval = 200;
			_timer.Tick += new EventHandler(this.TimerTick);
			_timer.Enabled = true;

			_fileError = "";
			_dataThread = new Thread( new ThreadStart( FetchDataThread ) );
			_killDataThread = false;
			_dataThreadKilled = false;
			// The worker is started last, because it uses the mutex, the line list and the flags
			// created above.
			_dataThread.Start();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}


		protected override void OnPaint(PaintEventArgs e)
		{
			// Paints into the back buffer made in OnPaintBackground, adds the bold-toggle icon and
			// then copies the whole buffer to the screen in one call.
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs pea = new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaint( pea );

			if (_style == FontStyle.Bold)
			{
				// This icon position is the same 16-pixel square that OnMouseDown hit-tests.
				g.DrawIcon(_boldOn, _referencePt.X + 180, _referencePt.Y + 276);
			} // end of if (_style == FontStyle.Bold)
			else
			{
				g.DrawIcon(_boldOff, _referencePt.X + 180, _referencePt.Y + 276);
			} // end of else
			e.Graphics.DrawImage(_bitmap, 0, 0);
			g.Dispose();
		} // end of OnPaint()

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (_bitmap == null)
			{
				_bitmap = new Bitmap(this.Width, this.Height);
			}
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs pea = new PaintEventArgs(g, e.ClipRectangle);

			base.OnPaintBackground( pea );
			g.Dispose();

		} // end of OnPaintBackground()

		/// <summary>
		/// OnScrollValueChangedEvent
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void vScrollcroll_ValueChanged(object sender, EventArgs e)
		{
			ListViewItem item;
				if (((_oldScrollValue + 1) == _vScroll.Value))
				{
					// Down one row
					if (((_vScroll.LargeChange + _vScroll.Value - 1) < _fileLines.Count))
					{
						item = new ListViewItem();
						item.Text = (string)_fileLines[_vScroll.LargeChange + _vScroll.Value - 1];
						_fileText.Items.RemoveAt(0);
						_fileText.Items.Add(item);
					} // end of if (_vScroll.LargeChange + _vScroll.Value < _fileLines.Count)
				}
				else if(((_oldScrollValue -1) == _vScroll.Value))
				{
					//Up one row
					item = new ListViewItem();
					item.Text = (string)_fileLines[_vScroll.Value];
					_fileText.Items.RemoveAt(_fileText.Items.Count - 1);
					_fileText.Items.Insert(0, item);
				}
				else if (_oldScrollValue != _vScroll.Value)
				{
					//Clear
					for(int i = (_fileText.Items.Count - 1); i > 0; i--)
					{
						_fileText.Items.RemoveAt(i);
					}

					// add new items
					for (int i = 0; ((i < _vScroll.LargeChange) && ((i + _vScroll.Value) < _fileLines.Count)); i++)
					{
						item = new ListViewItem();
						item.Text = (string)_fileLines[i + _vScroll.Value];
						_fileText.Items.Add(item);
						if (_fileText.Items.Count > (i + 1))
						{
							_fileText.Items.RemoveAt(0);
						} // end of if (_fileText.Items.Count > (i + 1))
					} // end of for i

					if (_fileText.Items.Count > _vScroll.LargeChange)
					{
						_fileText.Items.RemoveAt(0);
					} // end of if (_fileText.Items.Count > _vScroll.LargeChange)
				}

				// Stores the value so that the next change can be classed as a step or a jump.
				_oldScrollValue = _vScroll.Value;

		} // end of vScrollcroll_ValueChanged(()


		/// <summary>
		/// TimerTick()
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TimerTick(object sender, EventArgs e)
		{
			ArrayList items = new ArrayList();
			_dataMutex.WaitOne();
			// Fills the first screen only while the list is empty and either 17 lines (one 8-point
			// screen) have arrived or the worker has finished, so short files still appear.
			if ((_fileText.Items.Count == 0) && ((_fileLines.Count >= 17) || (_dataThreadKilled)))
			{
				// The lines are copied under the lock so that the rows can be added after the lock
				// is released while the worker keeps appending.
				items = (ArrayList)_fileLines.Clone();
				if (_fileText.Items.Count > 0)
				{
					_fileText.Refresh();
				} // end of if (_fileText.Items.Count > 0)
			} // end of if ((_fileText.Items.Count == 0) && (FileLines.Count >= 17))
			if (_dataThreadKilled)
			{
				_timer.Enabled = false;
				if (_fileError != "")
				{
					// Exception messages that equal these type names become localized texts,
					// messages over 40 characters become a generic text, and shorter messages are
					// shown as they are.
					if (_fileError == "DirectoryNotFoundException")
					{
						_fileError = BaseStrings.STR("Directory Not Found.");
					} 
					else if (_fileError == "FileNotFoundException")
					{
						_fileError = BaseStrings.STR("File Not Found.");
					}
					else if (_fileError.Length > 40)
					{
						_fileError = BaseStrings.STR("Unable to open file.");
					}

					Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
					MessageDlg md = new MessageDlg(_fileError, 4, true, rect, 0, 150, 100);
					md.Text = BaseStrings.STR("File error...");
					md.Icon = Icon;
					md.ShowDialog();

					Close();
					return;
				} // end of if (_fileError != "")
			} // end of if (this._dataThreadKilled)
			if (_columnWidth != this._fileText.Columns[0].Width)
			{
				this._fileText.Columns[0].Width = _columnWidth;
			} // end of if (_columnWidth != this._fileText.Columns[0].Width)
			// The scroll range follows the total line count, so the user can scroll to lines as
			// they load.
			this._vScroll.Maximum = this._fileLines.Count;
			_dataMutex.ReleaseMutex();

			// Adds at most 17 rows, whatever font size is selected.
			for (int i = 0; ((i < items.Count) && (i < 17)); i++)
			{
				ListViewItem item = new ListViewItem();
				item.Text = (string)items[i];
				_fileText.Items.Add(item);
			} // end of for i
		} // end of TimerTick()

		/// <summary>
		/// CloseBtnClick()
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CloseBtnClick(object sender, System.EventArgs e)
		{
			// Stops the timer first so that it cannot fill the list or open an error dialog during
			// shutdown. It then sets the stop flag and polls every 200 ms until the worker reports
			// it has finished, which blocks the UI thread in the meantime.
			this._timer.Enabled = false;
			this._dataMutex.WaitOne();
			if (!this._dataThreadKilled)
				this._killDataThread = true;
			this._dataMutex.ReleaseMutex();

			while(true)
			{
				Thread.Sleep(200);
				this._dataMutex.WaitOne();
				if (this._dataThreadKilled)
				{
					this._dataMutex.ReleaseMutex();
					break;
				} // end of if (this._dataThreadKilled)

				this._dataMutex.ReleaseMutex();
			} // end of while (true)

			this.Close();
		} // end of CloseBtnClick(()

		/// <summary>
		/// LoadFile()
		/// </summary>
		private void LoadFile()
		{
			StreamReader sr = null;
			// Tries to open the file up to five times, 300 ms apart, checking the stop flag before
			// each try. After the fifth failure the message is stored in _fileError and sr stays
			// null.
			int retries = 0;
			while (retries < 5)
			{
				this._dataMutex.WaitOne();
				if (this._killDataThread)
				{
					this._dataMutex.ReleaseMutex();
					break;
				}
				this._dataMutex.ReleaseMutex();

				try
				{
					sr = new StreamReader(this._file);
					// Setting retries to 5 ends the loop after a successful open.
					retries = 5;
				} // end of try
				catch(Exception e)
				{
					retries++;
					if (retries == 5)
					{
						// This compares the message text, not the exception type.
						if (e.Message == "IOException")
						{
							_fileError = BaseStrings.STR("Unable to open file while logging.");
						}
						else
						{
							_fileError = e.Message;
						}
						sr = null;
					} // end of if (retries == 5)
					else
					{
						Thread.Sleep(300);
					}
				} // end of catch
			} // end of while (retries < 5)

			if (sr != null)
			{
				try
				{
					// Reads the whole file, then splits it on "\n", trims a trailing "\r" and
					// turns NUL characters into spaces. Each line is added under the lock, so the
					// timer can show early lines while later ones are still being split.
					string fullString = sr.ReadToEnd();
					int lastindex = 0;
					int index = 0;
					// For "ab\r\ncd", the search finds index 3, the line "ab\r" is trimmed to "ab"
					// and lastindex becomes 4. No further "\n" is found, so "cd" is left for the
					// step after the loop.
					while ((index < fullString.Length) && ((index = fullString.IndexOf("\n", index)) >= 0))
					{
						string line = fullString.Substring(lastindex, (index - lastindex)).TrimEnd('\r').Replace("\0"," ");
						this._dataMutex.WaitOne();
						_fileLines.Add(line);
						this._dataMutex.ReleaseMutex();
						if (line.Length > _maxLength)
						{
							_maxLength = line.Length;
							// For example, a 100-character line gives a column width of 720
							// pixels.
							int tmpColumnWidth = (int)(7.2 * (double)_maxLength);
							this._dataMutex.WaitOne();
							_columnWidth = tmpColumnWidth;
							this._dataMutex.ReleaseMutex();
						} // end of if (line.Length > _maxLength)
						index += 1;
						lastindex = index;
						this._dataMutex.WaitOne();
						if (this._killDataThread)
						{
							this._dataMutex.ReleaseMutex();
							break;
						}
                        this._dataMutex.ReleaseMutex();
					} // end of while (index >= 0)
					this._dataMutex.WaitOne();
					// A last line with no trailing newline is added here unless a stop was
					// requested.
					if ((lastindex < fullString.Length) && !this._killDataThread)
					{
						string line = fullString.Substring(lastindex).TrimEnd('\r').Replace("\0"," ");
						_fileLines.Add(line);
						if (line.Length > _maxLength)
						{
							_maxLength = line.Length;
							_columnWidth = (int)(7.2 * (double)_maxLength);
						}
					}
					this._dataMutex.ReleaseMutex();
				} // end of try
				catch (OutOfMemoryException)
				{
					// ReadToEnd can throw this when the file does not fit in memory.
					_fileError = BaseStrings.STR("File is to large to open. Use Pocket Word or PC.");
				}
				catch(Exception e)
				{
					_fileError = e.Message;
				} // end of catch
				sr.Close();
			} // end of if (sr != null)
		} // end of LoadFile()

		/// <summary>
		/// size_SelectedIndexChanged()
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void size_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Applies a smaller font before SetRowCount and a larger font after it. SetRowCount
			// rebuilds the visible rows for the new row count.
			int size = this.GetFontSize();
			if (size < this._oldSize)
			{
				this._fileText.Font = new Font("Courier New", (float)size, this._style);
			}
			this.SetRowCount();
			if (size > this._oldSize)
			{
				this._fileText.Font = new Font("Courier New", (float)size, this._style);
			}
			this._oldSize = size;
			this._fileText.Invalidate();
			this._fileText.Update();
		} // end of size_SelectedIndexChanged()

		/// <summary>
		/// GetFontSize()
		/// </summary>
		/// <returns></returns>
		private int GetFontSize()
		{
			// Maps the combo index to a point size; with no selection (index -1) the size falls
			// back to 6.
			int fontSize = 6;
			switch (this._size.SelectedIndex)
			{
				case 0:
				{
					fontSize = 6;
				}
				break;
				case 1:
				{
					fontSize = 8;
				}
				break;
				case 2:
				{
					fontSize = 10;
				}
				break;
				case 3:
				{
					fontSize = 12;
				}
				break;
				case 4:
				{
					fontSize = 14;
				}
				break;
			} // end of switch

			return fontSize;
		} // end of GetFontSize()

		private void SetRowCount()
		{
			// Sets the rows per screen for each size: 28 at 6 pt, 17 at 8, 15 at 10, 13 at 12 and
			// 11 at 14.
			switch (this._size.SelectedIndex)
			{
				case 0:
				{
					this._vScroll.LargeChange = 28;
				}
				break;
				case 1:
				{
					this._vScroll.LargeChange = 17;
				}
				break;
				case 2:
				{
					this._vScroll.LargeChange = 15;
				}
				break;
				case 3:
				{
					this._vScroll.LargeChange = 13;
				}
				break;
				case 4:
				{
					this._vScroll.LargeChange = 11;
				}
				break;
			} // end of switch
			this.SetHorizontalExtent();
			// A value of -2 can match neither neighbour of a scrollbar value of 0 or more, so the
			// call below always takes the full-rebuild branch.
			_oldScrollValue = -2;
			vScrollcroll_ValueChanged(null, null);
		} // end of SetRowCount()

		private void SetHorizontalExtent()
		{
			_dataMutex.WaitOne();
			int length = _maxLength;
			_dataMutex.ReleaseMutex();
			// The column width is the longest line length times a per-character pixel factor for
			// the size and weight. For example, a 60-character line at 8 pt bold gives 60 × 7.5 =
			// 450 pixels, and with no selection the factor and the width stay 0.
			double factor = 0.0;
			if (_style == FontStyle.Bold)
			{
				switch (this._size.SelectedIndex)
				{
					case 0:
					{
						factor = 4.5;
					} // end of 6
					break;
					case 1:
					{
						factor = 7.5;
					} // end of 8
					break;
					case 2:
					{
						factor = 9.0;
					} // end of 10
					break;
					case 3:
					{
						factor = 10.0;
					} // end of 12
					break;
					case 4:
					{
						factor = 12.0;
					} // end of 14
					break;
				} // end of switch
			} // end of if (_style == FontStyle.Bold)
			else
			{
				switch (this._size.SelectedIndex)
				{
					case 0:
					{
						factor = 4.0;
					} // end of 6
					break;
					case 1:
					{
						factor = 7.0;
					} // end of 8
					break;
					case 2:
					{
						factor = 8.5;
					} // end of 10
					break;
					case 3:
					{
						factor = 9.5;
					} // end of 12
					break;
					case 4:
					{
						factor = 11.5;
					} // end of 14
					break;
				} // end of switch
			} // end of else
			_fileText.Columns[0].Width = (int)(length * factor);
		} // end of SetHorizontalExtent()

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// The inclusive bounds hit-test the icon square drawn in OnPaint. A click there
			// toggles bold, resizes the column, repaints the icon and applies the font again.
			if (((e.X >= (_referencePt.X + 180)) && (e.X <= (_referencePt.X + 196))) &&
				((e.Y >= (_referencePt.Y + 276)) && (e.Y <= (_referencePt.Y + 292))))
			{
				if (_style == FontStyle.Bold)
				{
					_style = FontStyle.Regular;
				} // end of if (_style == FontStyle.Bold)
				else
				{
					_style = FontStyle.Bold;
				} // end of else
				this.SetHorizontalExtent();
				this.Invalidate( new Rectangle( _referencePt.X + 180, _referencePt.Y + 276, 16, 16 ) );
				_fileText.Font = new Font("Courier New", (float)GetFontSize(), _style);
				_fileText.Invalidate();
				_fileText.Update();
				this.Update();
			}
		} // end of OnMouseDown()

		/// <summary>
		/// FetchDataThread()
		/// </summary>
		private void FetchDataThread()
		{
			LoadFile();
			// Marks the worker finished under the lock whatever the outcome of LoadFile. The timer
			// and the close button both wait for this flag.
			_dataMutex.WaitOne();
			_dataThreadKilled = true;
			this._dataThread = null;
			_dataMutex.ReleaseMutex();
		} // end of FetchDataThread()
	} // end of class FileViewerForm
} // end of namespace LorvoRa
