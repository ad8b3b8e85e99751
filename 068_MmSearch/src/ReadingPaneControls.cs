/*
 * Maps the reading-pane setting to a SplitContainer found by name on the open main search form. A
 * collapsed second panel means Off, vertical orientation means Right, and horizontal means Bottom.
 * Each access looks up the form and the container again, and throws InvalidOperationException when
 * either can't be found.
 */
using System;
using System.Windows.Forms;

namespace MmSearch
{
    /// <summary>Provides controls for the reading panel</summary>
    internal sealed class ReadingPaneControls
    {
        private ReadingPaneControls()
        {
            // This class is not supposed to be instantiated.
        }

        /// <summary>Gets or sets the position of the reading pane.</summary>
        public static ReadingPane ReadingPane
        {
            get
            {
                SplitContainer split = Split;
                // Collapse is checked first, so a collapsed pane reports Off whatever its
                // orientation.
                if (split.Panel2Collapsed)
                {
                    return ReadingPane.Off;
                }

                if (split.Orientation == Orientation.Vertical)
                {
                    return ReadingPane.Right;
                }

                return ReadingPane.Bottom;
            }

            set
            {
                SplitContainer split = Split;
                switch (value)
                {
                    case ReadingPane.Right:
                        split.Orientation = Orientation.Vertical;
                        split.Panel2Collapsed = false;
                        break;
                    case ReadingPane.Bottom:
                        split.Orientation = Orientation.Horizontal;
                        split.Panel2Collapsed = false;
                        break;
                    // Off only collapses the panel and keeps the orientation, since Right or
                    // Bottom set it again when the pane is shown; values outside the three cases
                    // change nothing.
                    case ReadingPane.Off:
                        split.Panel2Collapsed = true;
                        break;
                }
            }
        }

        private static SplitContainer Split
        {
            get
            {
                // The search is recursive through all nested child controls; exactly one match is
                // required, so both zero matches and duplicates throw.
                Control[] controls = MainForm.Controls.Find("splitContainerAdvancedOptions", true);
                if (controls.Length != 1)
                {
                    throw new InvalidOperationException("No split container found");
                }

                return (SplitContainer)controls[0];
            }
        }

        private static MMSearchForm MainForm
        {
            get
            {
                // The first MMSearchForm in the open-forms list is used, so with several open the
                // earliest listed one wins.
                foreach (object o in Application.OpenForms)
                {
                    var form = o as MMSearchForm;
                    if (form != null)
                    {
                        return form;
                    }
                }

                throw new InvalidOperationException("No main search form found");
            }
        }
    }
}
