// Stand-in for the Add-in Express Outlook Options page parts (AddinExpress.MSO.ADXOlPropertyPage and
// ADXOlFolderPage): the page is a UserControl the host shows; Apply is raised by the host's Apply
// button, OnStatusChange tells the host that the page holds changes.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public partial class ADXOlPropertyPage : UserControl
    {
        public event EventHandler Apply;
        /// <summary>Raised by OnStatusChange; the host enables its Apply button.</summary>
        public event EventHandler StatusChanged;

        protected void OnStatusChange()
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public void PerformApply()
        {
            Apply?.Invoke(this, EventArgs.Empty);
        }
    }

    public partial class ADXOlFolderPage : Component
    {
        public ADXOlFolderPage(IContainer container)
        {
            container.Add(this);
        }

        public ADXOlPropertyPage PageControl { get; set; }
    }
}
