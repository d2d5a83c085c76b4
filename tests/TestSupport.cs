using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;
using TelreRio;
using Xunit;

namespace Tests
{
	/// <summary>
	/// What the test classes share: the UI thread and message loop, the virtual sensor and the
	/// stand-ins they connect to, the forms and buttons they look for, and reflection on the
	/// program's private members (the handlers a user's clicks run).
	/// </summary>
	internal static class TestSupport
	{
		/// <summary>
		/// NonPublic reaches the private handlers and fields and the protected On... methods;
		/// Instance only, so static members are never found.
		/// </summary>
		private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// tests/data, copied beside the tests
		/// </summary>
		internal static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

		/// <summary>
		/// Windows sets these; the connect menu puts its protected virtual sensor folder under them,
		/// which the installer makes.
		/// </summary>
		internal static void SetProgramFilesFolders()
		{
			// Both variables point at the temp folder for the whole test process, so the connect
			// menu's folder lands where the next line creates it.
			Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.GetTempPath());
			Environment.SetEnvironmentVariable("ProgramFiles", Path.GetTempPath());
			Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Obdelin", "Matrix Virtual Sensors"));
		}

		/// <summary>
		/// Runs a test on its own STA thread, as the program's WinForms code expects, and hands back its exception.
		/// </summary>
		internal static void RunOnUiThread(ThreadStart test, int seconds = 120)
		{
			Exception failure = null;
			Thread thread = new Thread(delegate()
			{
				try
				{
					test();
				}
				catch (Exception ex)
				{
					failure = ex;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			// Seconds become milliseconds: the default 120 waits 120000 ms.
			Assert.True(thread.Join(seconds * 1000), "the UI test did not end");
			if (failure != null)
				throw new Exception(failure.GetType().Name + ": " + failure.Message + "\n" + failure.StackTrace, failure);
		}

		/// <summary>
		/// Runs the message loop until done() or the given seconds.
		/// </summary>
		internal static void Pump(Func<bool> done, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			// done() is checked before each round, so a condition already true pumps nothing.
			// Reaching the deadline does not fail; callers assert afterwards.
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// Runs the message loop for the given milliseconds.
		/// </summary>
		internal static void Pump(int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// A copy of tests/data/ProtocolTest.vsf (the simulator writes the file back on SaveToFlash).
		/// </summary>
		internal static string CopyVirtualFile()
		{
			// A fresh GUID folder per call keeps tests from sharing a file the simulator writes
			// back, and File.Copy never meets an existing target.
			string dir = Path.Combine(Path.GetTempPath(), "ssmx-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, "ProtocolTest.vsf");
			File.Copy(Path.Combine(DataDir, "ProtocolTest.vsf"), file);
			return file;
		}

		/// <summary>
		/// A copy of the virtual sensor files of tests/data/Connection in a folder of its own; returns the folder.
		/// </summary>
		internal static string CopyVirtualFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "ssm-connection-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			foreach (string file in Directory.GetFiles(Path.Combine(DataDir, "Connection"), "*.vsf"))
				File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
			return dir;
		}

		/// <summary>
		/// As the virtual search lists a file's sensor: the simulator plays it while it is loaded from the file.
		/// </summary>
		internal static SensorInfo PlayVirtualSensor(string file)
		{
			SensorInfo sensor = new SensorInfo(file);
			SSXDriver._simulator.VirtualSensor = sensor;
			bool[] merge = new bool[4] { true, true, true, true };
			sensor.LoadSensorConfig(file, ref merge, true);
			return sensor;
		}

		/// <summary>
		/// As the virtual search and ConnectMenuPanel's connect do: the current sensor is the one listed from
		/// a copy of ProtocolTest.vsf (with oldText replaced by newText), and the simulator plays a sensor of
		/// its own loaded from the same file. Returns the copy's path.
		/// </summary>
		internal static string ConnectVirtualSensor(string oldText = null, string newText = null)
		{
			string file = CopyVirtualFile();
			if (oldText != null)
			{
				// Every occurrence is replaced; text not found leaves the file unchanged, and a
				// null newText removes the occurrences.
				File.WriteAllText(file, File.ReadAllText(file).Replace(oldText, newText));
			}

			SSMXProtocol.TelreRio.CommunicationType = WxCommunication.CommType.SIMULATOR;
			// the list is emptied first, so that the port does not start the simulator on the sensor of a test before
			SSXDriver.ClearSensors();
			// OpenPort answers 1 when the port opened.
			Assert.Equal(1, SSXDriver.OpenPort());
			SSXDriver.AddSensor(PlayVirtualSensor(file));
			SSXDriver.SensorIndex = 0;
			// This second load gives the simulator its own SensorInfo, so the listed sensor and
			// the played one are separate objects read from one file.
			PlayVirtualSensor(file);
			return file;
		}

		/// <summary>
		/// Runs test(home, file) on a connected virtual sensor (see ConnectVirtualSensor) with a home page
		/// form shown; then closes the form and the port.
		/// </summary>
		internal static void OnVirtualSensor(Action<Form, string> test, string oldText = null, string newText = null)
		{
			string file = ConnectVirtualSensor(oldText, newText);
			Form home = CreateHomeForm();
			try
			{
				test(home, file);
			}
			finally
			{
				home.Close();
				SSXDriver.ClosePort();
			}
		}

		internal static int FreePort()
		{
			// Port 0 lets the system choose a free loopback port, which is read back from the
			// endpoint before the listener stops.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Starts a stand-in program of stubs/ (exe beside the tests) with its arguments and waits for its "listening".
		/// </summary>
		internal static Process StartStandIn(string exe, string arguments)
		{
			// The path is quoted so that folders with spaces survive; the arguments are appended
			// unquoted.
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			Process standIn = Process.Start(start);
			try
			{
				// ReadLine blocks until the first line, and only that line is checked. A process
				// that ends without output gives null, which fails the assertion.
				Assert.Contains("listening", standIn.StandardOutput.ReadLine());
			}
			catch
			{
				standIn.Kill();
				throw;
			}
			return standIn;
		}

		internal static Form CreateHomeForm()
		{
			Form none = null;
			Form home = new BaseForm(ref none, new Point(0, 0), false, false, false);
			home.Show();
			return home;
		}

		/// <summary>
		/// The home page's connect job on a form of its own, its menu and panel shown.
		/// </summary>
		internal static CommJob OpenCommJob(out Form form)
		{
			Form none = null;
			form = new BaseForm(ref none, new Point(0, 0), false, false, false);
			// form goes by ref, so the job's constructor may replace it; the panels are added to
			// whatever form it holds then.
			CommJob job = new CommJob(ref form);
			form.Controls.Add(job._connectMenuPanel);
			form.Controls.Add(job._connectPanel);
			form.Show();
			return job;
		}

		/// <summary>
		/// The open and visible form of the given type, or null.
		/// </summary>
		internal static Form OpenForm(Type type)
		{
			Application.DoEvents();
			foreach (Form form in Application.OpenForms)
			{
				// Subclasses match too; the first visible match in Application.OpenForms wins.
				if (type.IsInstanceOfType(form) && form.Visible)
				{
					return form;
				}
			}
			return null;
		}

		internal static T OpenForm<T>() where T : Form
		{
			return (T)OpenForm(typeof(T));
		}

		/// <summary>
		/// The visible button with the given text on parent or inside its controls, or null.
		/// </summary>
		internal static Button FindButton(Control parent, string text)
		{
			// Depth first, and parent's own text is never compared. A control inside a hidden
			// container reports Visible false, so its buttons are skipped.
			foreach (Control control in parent.Controls)
			{
				if (control is Button && control.Visible && control.Text == text)
				{
					return (Button)control;
				}
				Button found = FindButton(control, text);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// A left click on the control as the mouse gives it: down, then up.
		/// </summary>
		internal static void Click(Control control, int x, int y)
		{
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
			Call(control, "OnMouseDown", e);
			Call(control, "OnMouseUp", e);
		}

		internal static object Get(object target, string field)
		{
			// A private field declared on a base class is not found; GetField then returns null
			// and GetValue throws NullReferenceException.
			return target.GetType().GetField(field, Members).GetValue(target);
		}

		internal static T Get<T>(object target, string field)
		{
			return (T)Get(target, field);
		}

		internal static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, Members).SetValue(target, value);
		}

		/// <summary>
		/// Calls the target's method of that name and number of arguments, public or not, and throws what it throws.
		/// </summary>
		internal static object Call(object target, string name, params object[] args)
		{
			foreach (MethodInfo method in target.GetType().GetMethods(Members))
			{
				// The first method with that name and argument count is taken; among overloads of
				// equal count, which comes first is not fixed. A lone null argument arrives as a
				// null array, so it must be passed as new object[] { null }.
				if (method.Name == name && method.GetParameters().Length == args.Length)
				{
					try
					{
						return method.Invoke(target, args);
					}
					catch (TargetInvocationException ex)
					{
						// Throws the handler's own exception rather than the reflection wrapper,
						// so tests see its real type.
						throw ex.InnerException;
					}
				}
			}
			throw new MissingMethodException(target.GetType().Name, name);
		}
	}
}
