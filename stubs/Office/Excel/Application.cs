// Stand-in for Excel's application object and workbooks (Microsoft.Office.Interop.Excel._Application /
// Application, Workbooks, _Workbook / Workbook): the open workbooks, the active one, the UI language.
// Opening, creating, activating, saving and closing workbooks raise Excel's application events, which
// the Add-in Express stand-in passes on to the add-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class _Application
    {
        internal readonly List<Workbook> workbooks = new List<Workbook>();
        internal Workbook active;

        internal _Application()
        {
            Workbooks = new Workbooks(this);
            Windows = new Windows(this);
        }

        public Workbooks Workbooks { get; }
        public Windows Windows { get; }
        public LanguageSettings LanguageSettings { get; } = new LanguageSettings();
        /// <summary>True while Excel shows its main window (the host sets it).</summary>
        public bool Visible { get; set; }
        /// <summary>Null when no workbook is open.</summary>
        public Workbook ActiveWorkbook { get { return active; } }

        public event Action<Workbook> WorkbookOpen;
        public event Action<Workbook> NewWorkbook;
        public event Action<Workbook> WorkbookActivate;
        /// <summary>Workbook, and whether the Save As dialog is shown for this save.</summary>
        public event Action<Workbook, bool> WorkbookBeforeSave;
        public event Action<Workbook> WorkbookBeforeClose;
        /// <summary>Workbook and its window that lost the focus.</summary>
        public event Action<Workbook, object> WindowDeactivate;

        internal void Add(Workbook workbook, Action<Workbook> opened)
        {
            workbooks.Add(workbook);
            opened?.Invoke(workbook);
            Activate(workbook);
        }

        internal void Activate(Workbook workbook)
        {
            if (active == workbook) return;
            if (active != null) WindowDeactivate?.Invoke(active, active.Window);
            active = workbook;
            WorkbookActivate?.Invoke(workbook);
        }

        internal void OnBeforeSave(Workbook workbook, bool saveAsUI) { WorkbookBeforeSave?.Invoke(workbook, saveAsUI); }

        internal void Close(Workbook workbook)
        {
            WorkbookBeforeClose?.Invoke(workbook);
            workbooks.Remove(workbook);
            if (active == workbook)
            {
                WindowDeactivate?.Invoke(workbook, workbook.Window);
                active = null;
                if (workbooks.Count > 0) Activate(workbooks.Last());
            }
        }

        internal void RaiseWorkbookOpen(Workbook workbook) { WorkbookOpen?.Invoke(workbook); }
        internal void RaiseNewWorkbook(Workbook workbook) { NewWorkbook?.Invoke(workbook); }
    }

    public class Application : _Application
    {
    }

    public class Workbooks : IEnumerable
    {
        private readonly _Application app;
        private int created;

        internal Workbooks(_Application app)
        {
            this.app = app;
        }

        public int Count { get { return app.workbooks.Count; } }

        public IEnumerator GetEnumerator()
        {
            return app.workbooks.ToList().GetEnumerator();
        }

        /// <summary>File Open of the host, with the custom properties given on its command line.</summary>
        public Workbook Open(string fileName, bool readOnly, IDictionary<string, string> customProperties)
        {
            Workbook workbook = new Workbook(app, System.IO.Path.GetFullPath(fileName.Replace('\\', '/')), null, readOnly, customProperties);
            app.Add(workbook, app.RaiseWorkbookOpen);
            return workbook;
        }

        /// <summary>A new empty workbook (File New).</summary>
        public Workbook Add()
        {
            Workbook workbook = new Workbook(app, null, "Book" + (++created), false, null);
            app.Add(workbook, app.RaiseNewWorkbook);
            return workbook;
        }
    }

    public class Windows
    {
        private readonly _Application app;

        internal Windows(_Application app)
        {
            this.app = app;
        }

        /// <summary>One window for every open workbook.</summary>
        public int Count { get { return app.workbooks.Count; } }
    }

    public class _Workbook : OfficeDocument
    {
        private readonly _Application app;

        internal _Workbook(_Application app, string localPath, string newName, bool readOnly, IDictionary<string, string> customProperties)
            : base(localPath, newName, readOnly, customProperties)
        {
            this.app = app;
        }

        public Application Application { get { return (Application)app; } }
        /// <summary>The workbook's window (its name in the stand-in).</summary>
        internal object Window { get { return Name; } }

        public void Save()
        {
            if (LocalPath == null) throw new InvalidOperationException("A new workbook is saved with SaveAs.");
            app.OnBeforeSave((Workbook)this, false);
            Write(LocalPath);
        }

        /// <summary>File Save As: the host has asked for the name (Save As dialog).</summary>
        public void SaveAs(string localPath)
        {
            app.OnBeforeSave((Workbook)this, true);
            Write(localPath);
        }

        public void Activate()
        {
            app.Activate((Workbook)this);
        }

        public void Close(bool saveChanges = false)
        {
            if (saveChanges) Save();
            app.Close((Workbook)this);
        }
    }

    public class Workbook : _Workbook
    {
        internal Workbook(_Application app, string localPath, string newName, bool readOnly, IDictionary<string, string> customProperties)
            : base(app, localPath, newName, readOnly, customProperties)
        {
        }
    }
}
