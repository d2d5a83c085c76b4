/*
 * Hosts a BaseDlgBox in its own borderless, white form sized exactly to the dialog. The dialog's
 * events drive the form: an ok or close result, or the dialog being disposed, closes it, and drag
 * reports move it. When BaseGlobals.FullFramework is false, native calls hide the input panel and
 * apply full-screen flags, both when constructed with a parent and on every activation.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;

namespace LorvoRa
{
    public class PopupForm : Form
    {
        /// <summary>
        /// This is the hosted dialog, placed at 0,0 so it fills the form.
        /// </summary>
        public BaseDlgBox _control;

        Graphics _g;
        Form _parent;

        protected uint SHFS_HIDETASKBAR;
        protected uint SHFS_HIDESIPBUTTON;
        protected uint SHFS_HIDESTARTICON;

        public PopupForm(BaseDlgBox dialog, BaseForm parent)
        {
            _g = this.CreateGraphics();
            _g.Dispose();

            ControlBox = false;

            this.BackColor = System.Drawing.Color.White;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Assembly assembly;
            assembly = Assembly.GetExecutingAssembly();
            Icon = new Icon(assembly.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));
            this.Width = dialog.Width;
            this.Height = dialog.Height;

            // The form is centred on the parent's zoomed size. For example, if Zoom(parent.Width)
            // is 480 and Width is 200, X is ActualLocation.X + 140.
            this.Location = new Point(parent.ActualLocation.X + (BaseGlobals.Zoom(parent.Width) - this.Width) / 2,
                                      parent.ActualLocation.Y + (BaseGlobals.Zoom(parent.Height) - this.Height) / 2);

            _parent = parent;
            _control = dialog;
            _control.Location = new Point(0, 0);
            // With dragging overridden, the dialog reports drag deltas through DragDlg, and
            // DragDialog moves this form instead of the dialog.
            _control.DragAbility = BaseDlgBox.DragState.overridden;
            _control.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DlgBoxEventNotice);
            _control.Disposed += new EventHandler(ControlDisposed);
            _control.DragDlg += new BaseDlgBox.DlgBoxMouseEvent(DragDialog);
            this.Controls.Add(_control);

            // The flags are distinct bits (0x2, 0x8, 0x20), so adding them gives 0x2A, the same as
            // OR-ing them.
            SHFS_HIDETASKBAR = 0x0002;
            SHFS_HIDESIPBUTTON = 0x0008;
            SHFS_HIDESTARTICON = 0x0020;

            uint n = 0;
            n += SHFS_HIDESTARTICON;
            n += SHFS_HIDETASKBAR;
            n += SHFS_HIDESIPBUTTON;

            ScreenMode(n);
            Activated += new EventHandler(BaseDlgBoxActivated);
        }

        /// <summary>
        /// Without a parent there is no centring, no full-screen call here and no BringToFront on
        /// close. Maximize and minimize boxes keep their defaults.
        /// </summary>
        public PopupForm(BaseDlgBox dialog)
        {
            _g = this.CreateGraphics();
            _g.Dispose();

            ControlBox = false;

            this.BackColor = System.Drawing.Color.White;
            FormBorderStyle = FormBorderStyle.None;
            Assembly assembly;
            assembly = Assembly.GetExecutingAssembly();
            Icon = new Icon(assembly.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));
            this.Width = dialog.Width;
            this.Height = dialog.Height;
            _control = dialog;
            _control.Location = new Point(0, 0);
            _control.DragAbility = BaseDlgBox.DragState.overridden;
            _control.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DlgBoxEventNotice);
            _control.DragDlg += new BaseDlgBox.DlgBoxMouseEvent(DragDialog);
            _control.Disposed += new EventHandler(ControlDisposed);
            this.Controls.Add(_control);

            Activated += new EventHandler(BaseDlgBoxActivated);
        }

        [DllImport("aygshell.dll")]
        static extern UInt32 SHFullScreen(IntPtr hwndRequester, UInt32 dwState);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetCapture();


        [StructLayout(LayoutKind.Sequential)]
        public struct SIPINFO
        {
            public uint cbSize;
            public uint fdwFlags;
            public RECT rcVisibleDesktop;
            public RECT rcSipRect;
            public uint dwImDataSize;
            public IntPtr pvImData;
        }

        [DllImport("coredll.dll")]
        protected static extern bool SipShowIM(
            int dwFlag
            );

        /// <summary>
        /// SipShowIM is passed 1 to show the input panel and 0 to hide it. It does nothing on the
        /// full framework.
        /// </summary>
        public void ShowSIP(bool show)
        {
            if (!BaseGlobals.FullFramework)
            {
                if (show)
                    SipShowIM(1);
                else
                    SipShowIM(0);
            }
        }

        /// <summary>
        /// Setting Capture makes this form the capture window, so GetCapture returns its native
        /// handle. Capture is released before SHFullScreen is given that handle and the mask.
        /// </summary>
        protected void ScreenMode(uint mask)
        {
            if (!BaseGlobals.FullFramework)
            {
                // set capture
                this.Capture = true;

                // get handle of capture
                IntPtr handle = GetCapture();

                // release capture
                this.Capture = false;

                // set screen to fullscreen
                SHFullScreen(handle, mask);
            }
        }

        /// <summary>
        /// The input panel is hidden and full-screen mode re-applied each time the form is
        /// activated.
        /// </summary>
        private void BaseDlgBoxActivated(object sender, EventArgs e)
        {
            ShowSIP(false);

            SHFS_HIDETASKBAR = 0x0002;
            SHFS_HIDESIPBUTTON = 0x0008;
            SHFS_HIDESTARTICON = 0x0020;

            uint n = 0;
            n += SHFS_HIDESTARTICON;
            n += SHFS_HIDETASKBAR;
            n += SHFS_HIDESIPBUTTON;

            ScreenMode(n);
        }

        /// <summary>
        /// The form closes only if the dialog has not set CancelClose, the sender is the hosted
        /// dialog, and the result is ok or close. Any other result leaves it open.
        /// </summary>
        private void DlgBoxEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
        {
            if (((BaseDlgBox)sender).CancelClose == false)
            {
                if (sender == _control)
                {
                    if (result == BaseDlgBox.DlgBoxResult.ok || result == BaseDlgBox.DlgBoxResult.close)
                    {
                        if (_parent != null)
                        {
                            _parent.BringToFront();
                        }
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// If the hosted dialog is disposed elsewhere, this form closes too.
        /// </summary>
        private void ControlDisposed(object sender, EventArgs e)
        {
            if (!Disposing) // Mono: closing the form disposes the dialog again, which would close it again
            this.Close();
        }

        /// <summary>
        /// x and y are deltas, added to the form's current position.
        /// </summary>
        private void DragDialog(object sender, int x, int y)
        {
            this.Left = this.Left + x;
            this.Top = this.Top + y;
        }
    }
}
