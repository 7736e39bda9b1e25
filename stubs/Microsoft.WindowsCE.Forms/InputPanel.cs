// Stand-in for the .NET Compact Framework's Microsoft.WindowsCE.Forms class InputPanel: the
// device's soft keyboard. There is no soft keyboard here; Enabled only records whether the panel
// would be shown, and VisibleDesktop leaves room for a panel of PanelHeight pixels at the bottom of
// the screen's working area while it is.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        /// <summary>
        /// Height in pixels taken by the panel while it is enabled (about that of a handheld's soft
        /// keyboard).
        /// </summary>
        public const int PanelHeight = 80;

        private bool PanelEnabled;

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return PanelEnabled; }
            set
            {
                if (value != PanelEnabled)
                {
                    PanelEnabled = value;
                    if (EnabledChanged != null)
                    {
                        EnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The part of the screen's working area not covered by the panel.
        /// </summary>
        public Rectangle VisibleDesktop
        {
            get
            {
                Rectangle Result = Screen.PrimaryScreen.WorkingArea;
                if (PanelEnabled)
                {
                    Result.Height -= PanelHeight;
                }
                return Result;
            }
        }
    }
}
