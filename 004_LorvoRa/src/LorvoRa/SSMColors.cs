using System.Drawing;
using System.Reflection;

namespace LorvoRa
{
    /// <summary>
    /// Shared palette and zoom-scaled background bitmaps. Everything is static, so the first use of
    /// any member runs the type initializer, which loads both PNG resources.
    /// </summary>
    public class SSMColors
    {
        public SSMColors()
        {
        }

        public static readonly Color _SmartSensorRed = System.Drawing.Color.FromArgb(152, 50, 34);
        public static readonly Color _ObdelinGold = System.Drawing.Color.FromArgb(234, 171, 0);

        /// <summary>
        /// The grays step by 51 (255 / 5). The suffix is the share taken off white, e.g. 20 gives
        /// 255 - 51 = 204 and 80 gives 51.
        /// </summary>
        public static readonly Color _Obdelin20Gray = System.Drawing.Color.FromArgb(204, 204, 204);
        public static readonly Color _Obdelin40Gray = System.Drawing.Color.FromArgb(153, 153, 153);
        public static readonly Color _Obdelin60Gray = System.Drawing.Color.FromArgb(102, 102, 102);
        public static readonly Color _Obdelin80Gray = System.Drawing.Color.FromArgb(51, 51, 51);

        /// <summary>
        /// Must stay above _darkTop and _darkBottom. Static initializers run in textual order, so
        /// if it moved below them it would still be null when they run.
        /// </summary>
        private static Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
        /// <summary>
        /// The manifest name is the root namespace plus the folder path. Renaming the graphics
        /// folder or the file makes GetManifestResourceStream return null, and creating the Bitmap
        /// then fails.
        /// </summary>
        public static Bitmap _darkTop = new Bitmap(assembly.GetManifestResourceStream("LorvoRa.graphics.darkTop.png"));
        public static Bitmap _darkBottom = new Bitmap(assembly.GetManifestResourceStream("LorvoRa.graphics.darkBottom.png"));

        /// <summary>
        /// Rebuilds both backgrounds at BaseGlobals.ZoomFactor. Call it again whenever the zoom
        /// changes.
        /// </summary>
        public static void UpdateBackground()
        {
            // Reloads the untouched resources instead of rescaling the current fields, so repeated
            // zoom changes do not compound scaling or blur.
            Bitmap topBitmap = new Bitmap(assembly.GetManifestResourceStream("LorvoRa.graphics.darkTop.png"));
            Bitmap bottomBitmap = new Bitmap(assembly.GetManifestResourceStream("LorvoRa.graphics.darkBottom.png"));

            // The cast truncates. An 800x101 image at zoom 1.5 becomes 1200x151, because 151.5
            // drops to 151.
            _darkTop = new Bitmap((int)(topBitmap.Width * BaseGlobals.ZoomFactor), (int)(topBitmap.Height * BaseGlobals.ZoomFactor));
            _darkBottom = new Bitmap((int)(bottomBitmap.Width * BaseGlobals.ZoomFactor), (int)(bottomBitmap.Height * BaseGlobals.ZoomFactor));


            Graphics gt = Graphics.FromImage(_darkTop);

            // The source rectangle is the whole original, so the full image is stretched to fill
            // the new size rather than cropped.
            gt.DrawImage(topBitmap, new Rectangle(0, 0,
                _darkTop.Width, _darkTop.Height),
                new Rectangle(0, 0, topBitmap.Width, topBitmap.Height), GraphicsUnit.Pixel);
            gt.Dispose();
            topBitmap.Dispose();

            Graphics gb = Graphics.FromImage(_darkBottom);

            gb.DrawImage(bottomBitmap, new Rectangle(0, 0, _darkBottom.Width, _darkBottom.Height),
                new Rectangle(0, 0, bottomBitmap.Width, bottomBitmap.Height), GraphicsUnit.Pixel);
            gb.Dispose();
            bottomBitmap.Dispose();
        }

        // Darkened background for the application - remains constant
        public static readonly Color _FormBackground = System.Drawing.Color.FromArgb(51, 51, 51);

        public static readonly Color _InnerBevelMedium = System.Drawing.Color.FromArgb(192, 192, 192);
        public static readonly Color _InnerBevelDark = System.Drawing.Color.FromArgb(128, 128, 128);

        // enabled control background color - mostly used in Advanced Overview screens (Detection and Logic)
        public static readonly Color _ControlBackColor = System.Drawing.Color.White;
        public static readonly Color _ControlForeColor = System.Drawing.Color.Black;

        // disabled control background color - mostly used in Advanced Overview screens (Detection and Logic)
        public static readonly Color _ControlDisabledBackColor = System.Drawing.Color.FromArgb(220, 220, 220);
        /// <summary>
        /// Aliases like this read earlier fields during static initialization. If one is moved
        /// above the gray it refers to, it takes default(Color) instead.
        /// </summary>
        public static readonly Color _ControlDisabledForeColor = _Obdelin40Gray;

        // used for Advanced Overview screens (Detection and Logic) as background for control header labels
        public static readonly Color _ControlHeader = _Obdelin20Gray;
        // used for Advanced Overview screens (Detection and Logic) - control header label text
        public static readonly Color _ControlHeaderText = System.Drawing.Color.Black;
        // used for Advanced Overview screens (Detection and Logic) as background for disabled control header labels
        public static readonly Color _ControlHeaderDisabled = _Obdelin20Gray;
        // used for Advanced Overview screens (Detection and Logic) - text for disabled control header label text
        public static readonly Color _ControlHeaderDisabledText = _Obdelin40Gray;

        public static readonly Color _ButtonBackColor = System.Drawing.Color.LightGray;
        public static readonly Color _ButtonForeColor = System.Drawing.Color.Black;

        public static readonly Color _DefaultText = System.Drawing.Color.Black;

        public static readonly Color _DefaultGroupBox = _Obdelin60Gray;
        public static readonly Color _InactiveGroupBox = _Obdelin20Gray;
        public static readonly Color _ActiveGroupText = System.Drawing.Color.White;
        public static readonly Color _InactiveGroupText = System.Drawing.Color.FromArgb(192, 192, 192);
        public static readonly Color _DefaultGroupTitleText = System.Drawing.Color.Black;

        public static readonly Color _DisabledGroupBox = _Obdelin20Gray;
        public static readonly Color _DisabledGroupBoxText = _Obdelin40Gray;

        // for disabled items controls - used for dark backdrop screens like Homepage (between logo and installer code field)
        public static readonly Color _DisabledBackground = _Obdelin20Gray;
        public static readonly Color _DisabledText = _Obdelin40Gray;

        // for disabled itmes/controls on screens with header labels like the Detection and Logic Advanced Overviews.
        public static readonly Color _DisabledHeader = _Obdelin40Gray;
        public static readonly Color _DisabledHeaderText = _Obdelin60Gray;

        //Homepage

        // Yellow dot next to the title of the job and if the site is selected on the Homepage
        public static readonly Color _HomepageSelectionHighlight = _ObdelinGold;

        // Zoom control fill and border color for non-selected items
        public static readonly Color _HomepageZoomControlFill = _Obdelin40Gray;
        public static readonly Color _HomepageZoomControlBorder = _Obdelin80Gray;
        // Zoom control fill and border color for the current selected level (Site or Sensor)
        public static readonly Color _HomepageZoomControlSelectedFill = _ObdelinGold;
        public static readonly Color _HomepageZoomControlSelectedBorder = _Obdelin80Gray;


        // divider for Homepage panels (Job to Site, Site to Sensor, Sensor to Detailed panel)
        public static readonly Color _HomepageDivider = System.Drawing.Color.FromArgb(187, 187, 187);

        // color of text for pack/comm status message when a job is not selected
        public static readonly Color _HomepageInactiveJob = _Obdelin60Gray;

        public static readonly Color _HomepageZoomControlUnselectedFill = System.Drawing.Color.Black;
        public static readonly Color _HomepageZoomControlUnselectedBorder = _Obdelin20Gray;
    }

    // older callers use the CALDAVIO name for the same palette
    public class CALDAVIOColors : SSMColors { }
}
