// Stand-in for the Add-in Express host-application event components (AddinExpress.MSO): Word's, Excel's
// and Outlook's events that the add-ins handle, with the delegates and event arguments they name. Once
// the module knows its host application, each component passes that application's events on.
using System;
using System.ComponentModel;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.MSO
{
    public delegate void ADXHostActiveObject_EventHandler(object sender, object hostObj);
    public delegate void ADXHostBeforeAction_EventHandler(object sender, ADXHostBeforeActionEventArgs e);
    public delegate void ADXHostBeforeSave_EventHandler(object sender, ADXHostBeforeSaveEventArgs e);
    public delegate void ADXHostWindow_EventHandler(object sender, object hostObj, object window);
    public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);

    public class ADXHostBeforeActionEventArgs : EventArgs
    {
        public ADXHostBeforeActionEventArgs(object hostObject)
        {
            HostObject = hostObject;
        }

        public object HostObject { get; }
    }

    public class ADXHostBeforeSaveEventArgs : ADXHostBeforeActionEventArgs
    {
        public ADXHostBeforeSaveEventArgs(object hostObject, bool saveAsUI) : base(hostObject)
        {
            SaveAsUI = saveAsUI;
        }

        /// <summary>True when the host shows its Save As dialog for this save.</summary>
        public bool SaveAsUI { get; }
    }

    /// <summary>An event component of the module: it starts passing the host's events on once the
    /// host application is known.</summary>
    public abstract partial class HostEvents : Component
    {
        protected HostEvents(IContainer container)
        {
            container.Add(this);
        }

        protected internal virtual void Connect(object hostApplication)
        {
        }
    }

    public partial class ADXWordAppEvents : HostEvents
    {
        public ADXWordAppEvents(IContainer container) : base(container) { }

        public event ADXHostActiveObject_EventHandler DocumentOpen;
        public event ADXHostActiveObject_EventHandler NewDocument;
        public event EventHandler DocumentChange;
        public event ADXHostBeforeSave_EventHandler DocumentBeforeSave;
        public event ADXHostBeforeAction_EventHandler DocumentBeforeClose;
        public event EventHandler Quit;

        protected internal override void Connect(object hostApplication)
        {
            if (!(hostApplication is Word.Application app)) return;
            app.DocumentOpen += doc => DocumentOpen?.Invoke(this, doc);
            app.NewDocument += doc => NewDocument?.Invoke(this, doc);
            app.DocumentChange += () => DocumentChange?.Invoke(this, EventArgs.Empty);
            // The arguments built here carry no cancel flag, so a handler cannot stop the save or
            // close, unlike Add-in Express, whose before-action arguments let a handler cancel it.
            app.DocumentBeforeSave += (doc, saveAsUI) => DocumentBeforeSave?.Invoke(this, new ADXHostBeforeSaveEventArgs(doc, saveAsUI));
            app.DocumentBeforeClose += doc => DocumentBeforeClose?.Invoke(this, new ADXHostBeforeActionEventArgs(doc));
            app.Quit += () => Quit?.Invoke(this, EventArgs.Empty);
        }
    }

    public partial class ADXExcelAppEvents : HostEvents
    {
        public ADXExcelAppEvents(IContainer container) : base(container) { }

        public event ADXHostActiveObject_EventHandler WorkbookOpen;
        public event ADXHostActiveObject_EventHandler NewWorkbook;
        public event ADXHostActiveObject_EventHandler WorkbookActivate;
        public event ADXHostBeforeSave_EventHandler WorkbookBeforeSave;
        public event ADXHostBeforeAction_EventHandler WorkbookBeforeClose;
        public event ADXHostWindow_EventHandler WindowDeactivate;

        protected internal override void Connect(object hostApplication)
        {
            if (!(hostApplication is Excel.Application app)) return;
            app.WorkbookOpen += workbook => WorkbookOpen?.Invoke(this, workbook);
            app.NewWorkbook += workbook => NewWorkbook?.Invoke(this, workbook);
            app.WorkbookActivate += workbook => WorkbookActivate?.Invoke(this, workbook);
            app.WorkbookBeforeSave += (workbook, saveAsUI) => WorkbookBeforeSave?.Invoke(this, new ADXHostBeforeSaveEventArgs(workbook, saveAsUI));
            app.WorkbookBeforeClose += workbook => WorkbookBeforeClose?.Invoke(this, new ADXHostBeforeActionEventArgs(workbook));
            app.WindowDeactivate += (workbook, window) => WindowDeactivate?.Invoke(this, workbook, window);
        }
    }

    public partial class ADXOutlookAppEvents : HostEvents
    {
        public ADXOutlookAppEvents(IContainer container) : base(container) { }

        public event ADXOlInspector_EventHandler NewInspector;

        /// <summary>
        /// NewInspector fires only when something calls RaiseNewInspector, since this class has no
        /// Connect override; Add-in Express raises it itself whenever Outlook opens an inspector.
        /// </summary>
        public void RaiseNewInspector(object inspector, string folderName) { NewInspector?.Invoke(this, inspector, folderName); }
    }
}
