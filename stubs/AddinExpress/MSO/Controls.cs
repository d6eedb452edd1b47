// Stand-in for the Add-in Express ribbon and command-bar components (AddinExpress.MSO): tab, group,
// button, separator, command bar and its buttons, with the properties the add-ins set. Captions come
// from the add-in's resources (ComponentResourceManager.ApplyResources); every change of a property
// the host shows raises Changed, so the host stand-in repaints the control at once.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public delegate void ADXClick_EventHandler(object sender);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    /// <summary>The ribbon control a click came from.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
    }

    /// <summary>What the host shows of a ribbon or command-bar control.</summary>
    public abstract partial class HostControl : Component
    {
        private string caption;
        private bool visible = true;
        private bool enabled = true;
        private int image = -1;

        protected HostControl(IContainer container)
        {
            container.Add(this);
        }

        public string Caption { get { return caption; } set { caption = value; OnChanged(); } }
        public bool Visible { get { return visible; } set { visible = value; OnChanged(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; OnChanged(); } }
        /// <summary>Index into ImageList.</summary>
        public int Image { get { return image; } set { image = value; OnChanged(); } }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public List<HostControl> Controls { get; } = new List<HostControl>();

        /// <summary>Raised on the thread that changed the control.</summary>
        public event EventHandler Changed;

        protected void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public abstract partial class RibbonItem : HostControl
    {
        protected RibbonItem(IContainer container) : base(container) { }

        public string Id { get; set; }
        /// <summary>The hosts whose ribbon shows the control.</summary>
        public ADXRibbons Ribbons { get; set; }
    }

    public partial class ADXRibbonTab : RibbonItem
    {
        public ADXRibbonTab(IContainer container) : base(container) { }
    }

    public partial class ADXRibbonGroup : RibbonItem
    {
        public ADXRibbonGroup(IContainer container) : base(container) { }
    }

    public partial class ADXRibbonSeparator : RibbonItem
    {
        public ADXRibbonSeparator(IContainer container) : base(container) { }
    }

    public partial class ADXRibbonButton : RibbonItem, IRibbonControl
    {
        public ADXRibbonButton(IContainer container) : base(container) { }

        public ADXRibbonXControlSize Size { get; set; }

        public event ADXRibbonOnAction_EventHandler OnClick;

        /// <summary>The host's click.</summary>
        public void PerformClick()
        {
            OnClick?.Invoke(this, this, false);
        }
    }

    public partial class ADXCommandBar : HostControl
    {
        public ADXCommandBar(IContainer container) : base(container) { }

        public string CommandBarTag { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public int UpdateCounter { get; set; }
    }

    /// <summary>A command bar of Outlook's explorer windows.</summary>
    public partial class ADXOlExplorerCommandBar : ADXCommandBar
    {
        public ADXOlExplorerCommandBar(IContainer container) : base(container) { }
    }

    public partial class ADXCommandBarButton : HostControl
    {
        public ADXCommandBarButton(IContainer container) : base(container) { }

        public string ControlTag { get; set; }
        public ADXMsoButtonStyle Style { get; set; }
        public int UpdateCounter { get; set; }
        public ADXOLItemTypeAction OlItemTypeAction { get; set; }
        public bool DisableStandardAction { get; set; }

        public event ADXClick_EventHandler Click;

        /// <summary>The host's click.</summary>
        public void PerformClick()
        {
            Click?.Invoke(this);
        }
    }
}
