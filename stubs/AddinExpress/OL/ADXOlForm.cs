// Stand-in for the Add-in Express Outlook form (AddinExpress.OL.ADXOlForm): a form the host docks in
// an explorer window. Docked, it is a child control: the region it is in shows and hides with it, and
// Activated and Deactivate follow the focus entering and leaving it, as they do for a pane in Outlook;
// a mouse press in it gives it the focus, as Outlook activates a pane that is clicked.
using System;
using System.Windows.Forms;

namespace AddinExpress.OL
{
    /// <summary>How the host shows the region the form is in.</summary>
    public enum ADXRegionState
    {
        rsNormal,
        /// <summary>The region is folded to a strip; the form is not shown.</summary>
        rsMinimized,
        /// <summary>The form slides out over the explorer from the folded strip.</summary>
        rsSliding
    }

    public class ADXOlForm : Form, IMessageFilter
    {
        private bool shown;
        private bool active;

        /// <summary>Set by the host when it folds, slides or docks the region.</summary>
        public ADXRegionState RegionState { get; set; }

        protected override void SetVisibleCore(bool value)
        {
            // Shown handlers may hide the form while it is being shown: the last word counts.
            shown = value;
            base.SetVisibleCore(value);
            if (!TopLevel && Parent != null) Parent.Visible = shown;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!TopLevel)
            {
                Application.Idle += FollowFocus;
                Application.AddMessageFilter(this);
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            Application.Idle -= FollowFocus;
            Application.RemoveMessageFilter(this);
            if (active)
            {
                active = false;
                OnDeactivate(e);
            }
            base.OnHandleDestroyed(e);
        }

        /// <summary>A left or right button press on the form or a control in it gives the form the focus.</summary>
        public bool PreFilterMessage(ref Message m)
        {
            Control target = (m.Msg == 0x201 || m.Msg == 0x204) && !ContainsFocus ? FromHandle(m.HWnd) : null;
            if (target != null && (target == this || Contains(target))) Focus();
            return false;
        }

        private void FollowFocus(object sender, EventArgs e)
        {
            if (ContainsFocus == active) return;
            active = !active;
            if (active) OnActivated(e); else OnDeactivate(e);
        }
    }
}
