using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;
using TelreRio;
using Xunit;
using static Tests.TestSupport;

namespace Tests
{
	/// <summary>
	/// The connection part (005): the connect menu of CommJob searching a folder of virtual sensor
	/// files, connecting to one, creating a new one; the address book's entries.
	/// </summary>
	public class ConnectionTests
	{
		private const uint HKEY_CURRENT_USER = 0x80000001;
		private static readonly string _dataDir = Path.Combine(DataDir, "Connection");

		static ConnectionTests()
		{
			SetProgramFilesFolders();
			BaseGlobals.InitBaseGlobals();
		}

		// The home page's connect job on a form, its menu searching a copy of tests/data/Connection
		private static CommJob SearchVirtualFolder(out string dir)
		{
			dir = CopyVirtualFolder();
			Form form;
			CommJob job = OpenCommJob(out form);

			SSMXProtocol.TelreRio.VirtualFilePath = dir;
			job._connectMenuPanel.LoadControls(WxCommunication.CommType.virtual_sensor);
			Search(job._connectMenuPanel);
			return job;
		}

		private static void Search(ConnectMenuPanel menu)
		{
			menu.SearchBtnClick(null, null);
			Pump(delegate() { return menu.ConnectionState == CommStatus.disconnected; }, 20);
		}

		private static List<string> SerialNumbers(ConnectMenuPanel menu)
		{
			List<string> numbers = new List<string>();
			foreach (SensorInfo sensor in menu.Sensors)
				numbers.Add(sensor.SerialNumber);
			numbers.Sort();
			return numbers;
		}

		[Fact]
		public void VirtualSearchListsBothFilesAndConnectsToOne()
		{
			RunOnUiThread(delegate()
			{
				string dir;
				CommJob job = SearchVirtualFolder(out dir);
				ConnectMenuPanel menu = job._connectMenuPanel;
				Assert.Equal(new List<string> { "SS225V101001", "SS225V101002" }, SerialNumbers(menu));

				List<CommStatus> raised = new List<CommStatus>();
				job.ConnectStatusChange += delegate(CommStatus status) { raised.Add(status); };
				menu.DeviceRow = menu.Sensors.FindIndex(delegate(SensorInfo s) { return s.ID == 1002; });
				menu.ConnectBtnClick(null, null);
				try
				{
					Assert.Equal(CommStatus.connected, job.ConnectionInfo._status);
					Assert.Equal(1002, SSXDriver.CurrentSensor.ID);
					SerialNumberGetMsg serialNumber = new SerialNumberGetMsg();
					Assert.True(serialNumber.Communicate(), "error " + SSXDriver.LastError);
					Assert.Equal("SS225V101002", serialNumber.SerialNumber.TrimEnd((char)0));

					// the heartbeat keeps the connection
					Thread.Sleep(1000);
					Assert.True(SSXDriver.HeartbeatResponse);
				}
				finally
				{
					menu.ConnectBtnClick(null, null);
				}
				Assert.Equal(CommStatus.disconnected, job.ConnectionInfo._status);
				Assert.Equal(new List<CommStatus> { CommStatus.connected, CommStatus.disconnected }, raised);
			});
		}

		[Fact]
		public void NewVirtualSensorIsWrittenAndFoundByTheNextSearch()
		{
			RunOnUiThread(delegate()
			{
				string dir;
				CommJob job = SearchVirtualFolder(out dir);
				ConnectMenuPanel menu = job._connectMenuPanel;

				// the "< new... >" row after the sensors opens the dialog
				menu.DeviceRow = menu.Sensors.Count;
				NewVirtualSensorDlg dlg = menu._newVirtualSensorDlg;
				Assert.NotNull(dlg);
				foreach (Control c in dlg.Controls)
				{
					if (c is SSMBaseTextBox)
						c.Text = "Added";
				}
				foreach (Control c in dlg.Controls)
				{
					if (c is Button && c.Text == "OK")
						((Button)c).PerformClick();
				}
				Pump(delegate() { return menu.ConnectionState == CommStatus.disconnected && menu.Sensors.Count == 3; }, 20);

				Assert.True(File.Exists(Path.Combine(dir, "Added.vsf")));
				Assert.Equal(3, menu.Sensors.Count);
				Assert.Contains(menu.Sensors, delegate(SensorInfo s) { return s.Settings.Location.TrimEnd((char)0) == "Added"; });
			});
		}

		[Fact]
		public void AddressBookEntryIsSavedAndLoadedThroughTheRegistry()
		{
			AddressBookItem item = new AddressBookItem();
			item.IP_Address = "192.168.10.7";
			item.IP_Port = "10001";
			item.Location = "Main St";
			item.Description = "north, pole 3";

			// as AddressBookForm stores and retrieves its books
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			string key = SSXDriver.RegistryBaseKeyName + @"AddressBooks\ConnectionTests";
			reg.SetString(HKEY_CURRENT_USER, key, "entry0", item.toString());
			AddressBookItem read = new AddressBookItem(reg.GetString(HKEY_CURRENT_USER, key, "entry0"));
			reg.DeleteKey(HKEY_CURRENT_USER, key);

			Assert.Equal(item.Id_Tag, read.Id_Tag);
			Assert.Equal("Internet", read.Type);
			Assert.Equal("Main St", read.Location);
			Assert.Equal("north, pole 3", read.Description);
		}

		// The address book form's icon at (x, y) of its 240x320 layout, clicked as the user does
		private static void ClickIcon(AddressBookForm form, int x, int y)
		{
			Point pt = BaseGlobals.MultiAdjust(x, y, true, true, true);
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, pt.X, pt.Y, 0);
			Call(form, "OnMouseDown", e);
			Call(form, "OnMouseUp", e);
		}

		// The folder the last answered OpenSaveDialog opened in
		private static string _dialogFolder;

		// Answers the next OpenSaveDialog as a user does: the folder (and file) set through its
		// FileName, a file name typed into its text box if given, then its OK button pressed
		private static System.Windows.Forms.Timer AnswerFileDialog(string fileName, string typed)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate(object sender, EventArgs e)
			{
				foreach (Form open in Application.OpenForms)
				{
					OpenSaveDialog osd = open as OpenSaveDialog;
					if (osd == null)
						continue;
					// its text box and buttons are added at its first paint
					Button ok = null;
					TextBox name = null;
					foreach (Control c in osd.Controls)
					{
						if (c is Button && c.Text == "OK")
							ok = (Button)c;
						if (c is TextBox && name == null)
							name = (TextBox)c;
					}
					if (ok == null)
						return;
					timer.Stop();
					_dialogFolder = Get<Control>(osd, "_folderCombo").Text;
					osd.FileName = fileName;
					if (typed != null)
						name.Text = typed;
					ok.PerformClick();
					// refused: its message box answered meanwhile, the dialog cancelled
					if (osd.Visible)
						FindButton(osd, "Cancel").PerformClick();
					return;
				}
			};
			timer.Start();
			return timer;
		}

		// Closes the next MessageDlg by a click on its X, as the mouse gives it, and keeps its text;
		// one still open at the next tick is closed by its OK and kept as "still open"
		private static System.Windows.Forms.Timer CloseMessageByX(List<string> closed)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 200;
			MessageDlg clicked = null;
			timer.Tick += delegate(object sender, EventArgs e)
			{
				foreach (Form open in Application.OpenForms)
				{
					MessageDlg dlg = open as MessageDlg;
					if (dlg == null || !dlg.Visible)
						continue;
					if (dlg == clicked)
					{
						timer.Stop();
						closed.Add("still open");
						FindButton(dlg, "OK").PerformClick();
						return;
					}
					clicked = dlg;
					closed.Add(dlg.Message[0]);
					BaseDlgBox box = Get<BaseDlgBox>(dlg, "_control");
					Click(box, box.XRect.X + box.XRect.Width / 2, box.XRect.Y + box.XRect.Height / 2);
					return;
				}
			};
			timer.Start();
			return timer;
		}

		[Fact]
		public void AbfBookWithABadLineIsImportedAndExportedThroughTheFileDialog()
		{
			RunOnUiThread(delegate()
			{
				string dir = Path.Combine(Path.GetTempPath(), "ssm-addressbook-" + Guid.NewGuid().ToString("N"));
				string outDir = Path.Combine(dir, "out");
				Directory.CreateDirectory(outDir);
				string book = "Imported" + Guid.NewGuid().ToString("N").Substring(0, 8);
				File.Copy(Path.Combine(_dataDir, "Imported.abf"), Path.Combine(dir, book + ".abf"));

				Form none = null;
				AddressBookForm form = new AddressBookForm(ref none, new AddressBookItem(), new Point(0, 0), false, false, false);
				ComboBox books = null;
				DeviceView view = null;
				foreach (Control c in form.Controls)
				{
					if (c is ComboBox)
						books = (ComboBox)c;
					if (c is DeviceView)
						view = (DeviceView)c;
				}
				form.Show();
				try
				{
					// the books are read from the registry on the form's first timer tick
					Pump(delegate() { return books.Items.Count > 1; }, 20);

					// import: the icon, then the dialog set to the .abf file and OK; with no folder saved
					// yet, the dialog opens in the program's folder
					new BaseRegistry(BaseGlobals.FullFramework).DeleteValue(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMHD\Paths", "CurrentDirectory");
					AnswerFileDialog(Path.Combine(dir, book + ".abf"), null);
					ClickIcon(form, 178, 18);
					Assert.Equal(Path.GetDirectoryName(typeof(BaseGlobals).Assembly.Location), _dialogFolder);
					Assert.Equal(book, (string)books.SelectedItem);
					List<string> ips = new List<string>();
					foreach (string ip in view.Columns[0]._strings)
						ips.Add(ip);
					ips.Sort();
					// only the Matrix lines; the cut-off entry keeps what it has
					Assert.Equal(new List<string> { "10.1.1.20", "10.1.1.21", "10.1.1.22" }, ips);
					Assert.Contains("Elm Ave", (IEnumerable<object>)view.Columns[2]._strings.ToArray());

					// export to a name that cannot be written: its message box closed by its X
					Directory.CreateDirectory(Path.Combine(outDir, "Busy.abf"));
					List<string> closed = new List<string>();
					System.Windows.Forms.Timer closeByX = CloseMessageByX(closed);
					AnswerFileDialog(outDir, "Busy.abf");
					ClickIcon(form, 198, 18);
					closeByX.Stop();
					Assert.Equal(new List<string> { "Cannot open address book file!" }, closed);

					// an import by the book's name that is a folder there: the dialog checks the name in the
					// folder it shows, not in the working folder, and refuses it
					Directory.CreateDirectory(Path.Combine(outDir, book + ".abf"));
					closed.Clear();
					closeByX = CloseMessageByX(closed);
					AnswerFileDialog(Path.Combine(outDir, book + ".abf"), null);
					ClickIcon(form, 178, 18);
					closeByX.Stop();
					Assert.Equal(new List<string> { "The current path is invalid." }, closed);

					// an import by the book's name that cannot be opened, "Replace" answered Yes: the book keeps its entries
					Directory.Delete(Path.Combine(outDir, book + ".abf"));
					System.Windows.Forms.Timer yes = new System.Windows.Forms.Timer();
					yes.Interval = 200;
					yes.Tick += delegate(object sender, EventArgs e)
					{
						foreach (Form open in Application.OpenForms)
						{
							if (open is MessageDlg && open.Visible)
							{
								Call(open, "YesNoBtnClick", open, true);
								break;
							}
						}
					};
					yes.Start();
					AnswerFileDialog(Path.Combine(outDir, book + ".abf"), null);
					ClickIcon(form, 178, 18);
					yes.Stop();
					Assert.Equal(3, ((System.Collections.Hashtable)Get<System.Collections.ArrayList>(form, "_addressBookInfo")[books.SelectedIndex]).Count);

					// a folder picked in the dialog's folder list is the one it lists
					string workingFolder = Environment.CurrentDirectory;
					Directory.CreateDirectory(Path.Combine(dir, "Desktop"));
					File.Copy(Path.Combine(_dataDir, "Imported.abf"), Path.Combine(dir, "Desktop", "Desk.abf"));
					Environment.CurrentDirectory = dir;
					List<string> listed = new List<string>();
					System.Windows.Forms.Timer pick = new System.Windows.Forms.Timer();
					pick.Interval = 100;
					pick.Tick += delegate(object sender, EventArgs e)
					{
						foreach (Form open in Application.OpenForms)
						{
							OpenSaveDialog osd = open as OpenSaveDialog;
							if (osd == null || FindButton(osd, "Cancel") == null)
								continue;
							pick.Stop();
							SSMBaseComboBox folders = Get<SSMBaseComboBox>(osd, "_folderCombo");
							folders.SelectedIndex = folders.Items.IndexOf("Desktop");
							foreach (ListViewItem item in Get<ListCtrl>(osd, "_fileView").Items)
								listed.Add(item.Text);
							FindButton(osd, "Cancel").PerformClick();
							return;
						}
					};
					pick.Start();
					try
					{
						ClickIcon(form, 178, 18);
					}
					finally
					{
						Environment.CurrentDirectory = workingFolder;
					}
					Assert.Equal(new List<string> { "Desk.abf" }, listed);

					// export: the icon, then the dialog set to a folder, the file name typed, OK
					AnswerFileDialog(outDir, "Exported.abf");
					ClickIcon(form, 198, 18);
					string exported = Path.Combine(outDir, "Exported.abf");
					Assert.True(File.Exists(exported), "no " + exported);
					List<string> lines = new List<string>(File.ReadAllLines(exported));
					Assert.Equal(3, lines.Count);
					Assert.All(lines, delegate(string line) { Assert.StartsWith("Matrix,Internet,10.1.1.2", line); });

					// a new address: its port is taken only as a whole number
					ClickIcon(form, 13, 220);
					AddressDlg address = Get<AddressDlg>(form, "_addressDlg");
					List<TextBox> boxes = new List<TextBox>();
					foreach (Control c in address.Controls)
						if (c is TextBox)
							boxes.Add((TextBox)c);
					boxes[1].Text = "ten";
					FindButton(address, "OK").PerformClick();
					Assert.True(address.Visible);
					Assert.Equal(3, view.Columns[0]._strings.Count);
					boxes[1].Text = "10001";
					FindButton(address, "OK").PerformClick();
					Assert.False(address.Visible);
					Assert.Equal(4, view.Columns[0]._strings.Count);
				}
				finally
				{
					// not closed, so the form does not store the imported book in the registry
					form.Dispose();
					Directory.Delete(dir, true);
				}
			});
		}
	}
}
