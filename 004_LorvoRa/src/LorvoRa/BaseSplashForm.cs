/*
 * A borderless 240 by 320 splash window that paints an embedded image, switches the device to full
 * screen when loaded, and disposes itself on the first tick of a Windows Forms timer. Full screen
 * and the fixed top-left position apply only off the full framework; on the full framework the
 * caller's position is used instead.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Reflection;


namespace LorvoRa
{
    public class BaseSplashForm : Form
    {
        protected Graphics _g;
        protected Icon _iconCE;
        private uint SHFS_HIDETASKBAR;
        private uint SHFS_HIDESIPBUTTON;
        private uint SHFS_HIDESTARTICON;
        private uint _screenModeMask;
        private Image _backgroundImage;
        private Timer _timer;

        [DllImport("aygshell.dll")]
        static extern uint SHFullScreen(IntPtr hwndRequester, uint dwState);
        [DllImport("coredll.dll")]
        public static extern IntPtr GetCapture();


        /// <summary>
        /// streamString names a manifest resource in this assembly, and the interval, in
        /// milliseconds, starts counting here, before the form is shown.
        /// </summary>
        public BaseSplashForm(Point pos, string streamString, int interval)
        {
            SHFS_HIDETASKBAR = 0x0002;
            SHFS_HIDESIPBUTTON = 0x0008;
            SHFS_HIDESTARTICON = 0x0020;
            _screenModeMask = SHFS_HIDESTARTICON | SHFS_HIDETASKBAR | SHFS_HIDESIPBUTTON;

            FormBorderStyle = FormBorderStyle.None;

            ControlBox = false;
            ClientSize = new Size(240, 320);

            BackColor = Color.FromArgb(25, 45, 61);
            Assembly a = Assembly.GetExecutingAssembly();
            _backgroundImage = new Bitmap(a.GetManifestResourceStream(streamString));
            Icon = new Icon(a.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));
            _iconCE = new Icon(a.GetManifestResourceStream("LorvoRa.graphics.ssmceT.ico"), 16, 16);

            MaximizeBox = false;
            MinimizeBox = false;
            Paint += new PaintEventHandler(BaseFormPaint);
            _timer = new Timer();
            _timer.Tick += new EventHandler(TimerTick);
            _timer.Interval = interval;
            _timer.Enabled = true;
            _g = CreateGraphics();
            if (BaseGlobals.FullFramework)
            {
                Location = pos;
            }
            else Location = new Point(0, 0);
        }

        /// <summary>
        /// The image and timer are released only on explicit disposal, after the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _backgroundImage.Dispose();
                _timer.Dispose();
            }

        }

        private void BaseFormPaint(object sender, PaintEventArgs e)
        {
            e.Graphics.DrawImage(_backgroundImage, 0, 0);
        }


        protected override void OnLoad(EventArgs e)
        {
            ScreenMode(_screenModeMask);
            base.OnLoad(e);
        }

        /// <summary>
        /// SHFullScreen needs a window handle. Briefly capturing the mouse lets GetCapture return
        /// this form's handle, and capture is released before the call.
        /// </summary>
        protected void ScreenMode(uint mask)
        {
            if (!BaseGlobals.FullFramework)
            {
                Capture = true;
                IntPtr handle = GetCapture();
                Capture = false;
                SHFullScreen(handle, mask);
            }
        }
        /// <summary>
        /// Disposing from the tick also disposes the timer, so it fires only once.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            Dispose(true);
        }
    }
}
