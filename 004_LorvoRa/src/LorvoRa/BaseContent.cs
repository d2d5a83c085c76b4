/*
 * Holds the look of one content page (title, colors, background image) and a nine-slot job array,
 * with three parallel nine-slot arrays for each job's label, icon and disabled icon. Only slot 0
 * is filled, with a BaseJob built on the parent form; the other slots stay null or empty. StartJob
 * and QuitJob pass through to the job in a slot when there is one. UpdateContent copies each
 * present job's current label and icons into the matching slots, so call it before reading
 * JobStrings or the icon arrays to get current values.
 */
using System.Windows.Forms;
using System.Drawing;

namespace LorvoRa
{
    public class BaseContent: ContentInterface
    {
        protected string _title;
        protected Image _backgroundImage;
        protected Color _backColor;
        protected Color _textColor;
        protected Color _linkColor;
        protected Color _dividerColor;

        /// <summary>
        /// Index i of these three arrays describes _jobs[i]. All four arrays are built with nine
        /// slots and must stay the same length, because UpdateContent indexes them with the _jobs
        /// loop counter.
        /// </summary>
        protected string[] _jobStrings;
        protected Icon[] _jobIcons;
        protected Icon[] _jobIconsDisabled;

        protected BaseJob[] _jobs;

        /// <summary>
        /// parent is passed by ref only so it can be handed to the BaseJob constructor. The
        /// embedded-resource names below must match the build's resource names exactly.
        /// </summary>
        public BaseContent(ref Form parent)
        {
            System.Reflection.Assembly asm = 
                System.Reflection.Assembly.GetExecutingAssembly();

            _title = "SmartSensor Manager HD v1.2";
            _backColor = Color.FromArgb(1, 48, 154);
            _textColor = Color.White;
            _linkColor = Color.SpringGreen;
            _dividerColor = Color.FromArgb(0, 255, 155);
            _backgroundImage = new Bitmap(asm.GetManifestResourceStream(
                       "LorvoRa.graphics.darkBottom.png"));
            Icon _picture1 = new Icon(asm.GetManifestResourceStream(
                "LorvoRa.graphics.ssmce.ico"), 16, 16);

            BaseJob baseJobForIcons = new BaseJob(ref parent);

            _jobs = new BaseJob[9] { baseJobForIcons, null, null,
                 null, null, null, null, null, null };

            _jobIcons = new Icon[9] { baseJobForIcons.HomepageIcon, null, null,
                 null, null, null, null, null, null };

            // Slot 0 starts with the enabled icon in the disabled array too; UpdateContent
            // replaces it with HomepageIconDisabled.
            _jobIconsDisabled = new Icon[9] { baseJobForIcons.HomepageIcon, null, null,
                 null, null, null, null, null, null };

            _jobStrings = new string[9] { baseJobForIcons.HomepageString,
                "", "", "", "", "", "", "", "" };
        }

        public Image BackgroundImage
        {
            get { return _backgroundImage; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public Color BackColor
        {
            get { return _backColor; }
        }

        public Color TextColor
        {
            get { return _textColor; }
            set { _textColor = value; }
        }

        public Color LinkColor
        {
            get { return _linkColor; }
            set { _linkColor = value; }
        }

        public Color DividerColor
        {
            get { return _dividerColor; }
            set { _dividerColor = value; }
        }

        public string[] JobStrings
        {
            get { return _jobStrings; }
        }

        public Icon[] JobIcons
        {
            get { return _jobIcons; }
        }

        public Icon[] JobIconsDisabled
        {
            get { return _jobIconsDisabled; }
        }

        public BaseJob[] Jobs
        {
            get { return _jobs; }
        }

        /// <summary>
        /// job must be 0 to 8, since the index is used before the null check. Returns the job's own
        /// result, or 0 when the slot is empty.
        /// </summary>
        public int StartJob(int job, Point pos)
        {
            if (_jobs[job] != null)
                return _jobs[job].StartJob(pos);
            return 0;
        }

        public void QuitJob(int job)
        {
            if (_jobs[job] != null)
                _jobs[job].QuitJob();
        }

        /// <summary>
        /// Empty slots are skipped, so they keep the null icons and empty string set in the
        /// constructor.
        /// </summary>
        public void UpdateContent()
        {
            for (int i = 0; i < _jobs.Length; i++)
            {
                if (_jobs[i] == null)
                    continue;
                _jobStrings[i] = _jobs[i].HomepageString;
                _jobIcons[i] = _jobs[i].HomepageIcon;
                _jobIconsDisabled[i] = _jobs[i].HomepageIconDisabled;
            }
        }
    }
}
