using System;
using System.Drawing;

namespace LorvoRa
{
    /// <summary>
    /// This Job interface forces the user to implement the Homepage Icon and Text String
    /// for a job, as well as the StartJob(), QuitJob(), and Active.
    /// </summary>
    interface JobInterface
    {
        string HomepageString { get; }
        Icon HomepageIcon { get; }
        bool Active { get; set; }
        /// <summary>
        /// ContentInterface.StartJob takes the same pos plus an int job argument.
        /// </summary>
        int StartJob(Point pos);
        void QuitJob();
    }
}
