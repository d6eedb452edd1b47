// Stand-in for an Office host's ribbon and command bars: shows the add-in's ribbon tab (groups,
// buttons, separators) and its command bars as clickable buttons by their captions (the add-ins' art
// is blank), and keeps caption, enabled and visible state current as the add-in changes them.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;

namespace OfficeHost
{
    public class AddinBar : Panel
    {
        /// <summary>showRibbon and showBar pick the ribbon controls and command bars of this host.</summary>
        public AddinBar(ADXAddinModule module, Func<RibbonItem, bool> showRibbon, Func<ADXCommandBar, bool> showBar)
        {
            Dock = DockStyle.Top;
            Height = 0;
            Component[] components = module.GetContainer().Components.Cast<Component>().ToArray();
            foreach (ADXCommandBar bar in components.OfType<ADXCommandBar>().Where(showBar))
            {
                ToolStrip strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top };
                ToolStripLabel barLabel = new ToolStripLabel();
                Bind(bar, () => { barLabel.Text = bar.Caption + ":"; strip.Visible = bar.Visible; });
                strip.Items.Add(barLabel);
                // Command bar controls other than buttons, such as combo boxes and pop-ups, are
                // not shown here, though Office shows them.
                foreach (ADXCommandBarButton button in bar.Controls.OfType<ADXCommandBarButton>())
                {
                    ToolStripButton item = new ToolStripButton { DisplayStyle = ToolStripItemDisplayStyle.Text, Name = button.ControlTag };
                    item.Click += (s, e) => button.PerformClick();
                    Bind(button, () =>
                    {
                        item.Text = button.Caption;
                        item.Enabled = button.Enabled;
                        item.Visible = button.Visible;
                    });
                    strip.Items.Add(item);
                }
                Controls.Add(strip);
                Height += 28;
            }
            // All matching tabs show at once, one row each, whereas Office shows one selected tab
            // at a time.
            foreach (ADXRibbonTab tab in components.OfType<ADXRibbonTab>().Where(showRibbon))
            {
                FlowLayoutPanel row = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 84, WrapContents = false };
                Label tabLabel = new Label { AutoSize = true, Font = new Font(Font, FontStyle.Bold) };
                Bind(tab, () => tabLabel.Text = tab.Caption + " |");
                row.Controls.Add(tabLabel);
                foreach (ADXRibbonGroup group in tab.Controls.OfType<ADXRibbonGroup>().Where(showRibbon))
                {
                    Label groupLabel = new Label { AutoSize = true };
                    Bind(group, () => groupLabel.Text = group.Caption + ":");
                    row.Controls.Add(groupLabel);
                    foreach (RibbonItem item in group.Controls.OfType<RibbonItem>().Where(showRibbon))
                        row.Controls.Add(RibbonControl(item));
                }
                Controls.Add(row);
                Height += 84;
            }
        }

        private Control RibbonControl(RibbonItem item)
        {
            if (item is ADXRibbonButton button)
            {
                Button control = new Button { Size = new Size(84, 72), Name = button.Id };
                control.Click += (s, e) => button.PerformClick();
                Bind(button, () =>
                {
                    control.Text = button.Caption;
                    control.Enabled = button.Enabled;
                    control.Visible = button.Visible;
                });
                return control;
            }
            // Any ribbon item that is not a button, such as a check box or drop-down, becomes a
            // separator that only follows Visible; Office draws each control type as itself.
            Label separator = new Label { Width = 2, Height = 60, BorderStyle = BorderStyle.Fixed3D };
            Bind(item, () => separator.Visible = item.Visible);
            return separator;
        }

        /// <summary>Shows the control's state now and after every change, on the UI thread.</summary>
        private void Bind(HostControl source, Action update)
        {
            update();
            source.Changed += (s, e) =>
            {
                if (IsHandleCreated && InvokeRequired) BeginInvoke(update);
                else update();
            };
        }
    }
}
