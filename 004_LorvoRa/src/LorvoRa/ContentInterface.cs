using System.Drawing;

namespace LorvoRa
{
    /// <summary>
    /// This interface is used by a ControlBoxContent class to make its aggregate Jobs
    /// accessible to the CB control.
    /// In addition, it also encapsulates some Display properties of the CB, such as
    /// BackgroundImage, colors, etc.
    /// Note that methods are sometimes necessary, such as StartJob().
    /// </summary>
    interface ContentInterface
    {
        /// <summary>
        /// job identifies which of the content's jobs to start or quit; StartJob also passes on
        /// pos, as JobInterface.StartJob takes the same position.
        /// </summary>
        string Title { get; } // CB Subtitle
        Image BackgroundImage { get; } // CB backgorund image
        Color BackColor { get; } // CB background color
        Color TextColor { get; } // CB grid and homepage text color
        Color LinkColor { get; } // Job grid text color
        Color DividerColor { get; } // CB graphical constant color
        string[] JobStrings { get; } // For Homepage
        Icon[] JobIcons { get; } // For Homepage
        BaseJob[] Jobs { get; }

        int StartJob(int job, Point pos);
        void QuitJob(int job);
    }
}
