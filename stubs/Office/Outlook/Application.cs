// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the application, its
// explorers and inspectors. Only the members the Outlook add-in calls, plus what the stand-in host
// needs to open windows for them.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }

    public enum OlWindowState { olMaximized = 0, olMinimized = 1, olNormalWindow = 2 }

    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface _Application
    {
        string Version { get; }
        Explorer ActiveExplorer();
        object CreateItem(OlItemType ItemType);
    }

    public class Application : _Application
    {
        public Application(string version)
        {
            Version = version;
            Explorers = new Explorers();
            Inspectors = new Inspectors();
        }

        public string Version { get; private set; }
        public Explorers Explorers { get; private set; }
        public Inspectors Inspectors { get; private set; }

        /// <summary>The explorer activated last, or null when no explorer is open.</summary>
        public Explorer ActiveExplorer()
        {
            return Explorers.Active;
        }

        public object CreateItem(OlItemType ItemType)
        {
            return new MailItem(this);
        }
    }

    public class Explorers
    {
        readonly List<Explorer> items = new List<Explorer>();
        internal Explorer Active;

        public int Count { get { return items.Count; } }
        public Explorer Item(int Index) { return items[Index - 1]; }

        internal void Add(Explorer explorer) { items.Add(explorer); Active = explorer; }
        internal void Remove(Explorer explorer)
        {
            items.Remove(explorer);
            if (Active == explorer) Active = items.Count > 0 ? items[items.Count - 1] : null;
        }
    }

    /// <summary>A folder window: the host shows its items and keeps the selection here.</summary>
    public class Explorer
    {
        readonly Application app;
        readonly List<object> selected = new List<object>();

        public Explorer(Application application)
        {
            app = application;
            app.Explorers.Add(this);
            Selection = new Selection(selected);
        }

        public Selection Selection { get; private set; }

        public void Activate() { app.Explorers.Active = this; }
        public void Close() { app.Explorers.Remove(this); }
        public void ClearSelection() { selected.Clear(); }
        public void AddToSelection(object Item) { selected.Add(Item); }
    }

    public class Selection
    {
        readonly List<object> items;
        internal Selection(List<object> items) { this.items = items; }

        public int Count { get { return items.Count; } }
        /// <summary>One-based, as in the host's collections.</summary>
        public object Item(int Index) { return items[Index - 1]; }
    }

    public class Inspectors
    {
        readonly List<Inspector> items = new List<Inspector>();

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count { get { return items.Count; } }
        public Inspector Item(int Index) { return items[Index - 1]; }

        /// <summary>Opens an inspector on the item (or returns the open one) and announces a new one.</summary>
        public Inspector Add(object Item)
        {
            MailItem mail = (MailItem)Item;
            Inspector inspector = mail.GetInspector;
            if (!items.Contains(inspector))
            {
                items.Add(inspector);
                inspector.Closed += delegate { items.Remove(inspector); };
                NewInspector?.Invoke(inspector);
            }
            return inspector;
        }
    }

    public interface _Inspector
    {
        object CurrentItem { get; }
        OlWindowState WindowState { get; set; }
    }

    /// <summary>The window of one item. The host draws it and follows Changed and Closed.</summary>
    public class Inspector : _Inspector
    {
        OlWindowState state = OlWindowState.olNormalWindow;

        internal Inspector(object item) { CurrentItem = item; }

        public object CurrentItem { get; private set; }

        public OlWindowState WindowState
        {
            get { return state; }
            set { state = value; Changed?.Invoke(this, System.EventArgs.Empty); }
        }

        public event System.EventHandler Changed;
        public event System.EventHandler Closed;

        internal void RaiseClosed() { Closed?.Invoke(this, System.EventArgs.Empty); }
    }
}
