// Stand-in for the Add-in Express Outlook forms manager (AddinExpress.OL.ADXOlFormsManager and
// ADXOlFormsCollectionItem): which form class the host docks in its explorer windows and where. The
// host stand-in finds the items among the module's components and creates FormClassName from the
// add-in's assembly for each explorer.
using System.Collections.Generic;
using System.ComponentModel;
using AddinExpress.MSO;

namespace AddinExpress.OL
{
    /// <summary>Regions a dragged item may be dropped in (set by number).</summary>
    [System.Flags]
    public enum ADXOlExplorerAllowedDropRegions { }

    /// <summary>Folder item types the form is shown for (set by number).</summary>
    [System.Flags]
    public enum ADXOlExplorerItemTypes { }

    /// <summary>Where in the explorer the form is docked (set by number).</summary>
    public enum ADXOlExplorerLayout { }

    public class ADXOlFormsManager : Component
    {
        public ADXOlFormsManager(IContainer container)
        {
            container.Add(this);
        }

        public List<ADXOlFormsCollectionItem> Items { get; } = new List<ADXOlFormsCollectionItem>();

        public ADXAddinModule Owner { get; private set; }

        public void SetOwner(ADXAddinModule owner)
        {
            Owner = owner;
        }
    }

    public class ADXOlFormsCollectionItem : Component
    {
        public ADXOlFormsCollectionItem(IContainer container)
        {
            container.Add(this);
        }

        /// <summary>Full name of the ADXOlForm class to create, in the add-in's assembly.</summary>
        public string FormClassName { get; set; }
        public bool AlwaysShowHeader { get; set; }
        public bool IsDragDropAllowed { get; set; }
        public ADXOlExplorerAllowedDropRegions ExplorerAllowedDropRegions { get; set; }
        public ADXOlExplorerItemTypes ExplorerItemTypes { get; set; }
        public ADXOlExplorerLayout ExplorerLayout { get; set; }
    }
}
