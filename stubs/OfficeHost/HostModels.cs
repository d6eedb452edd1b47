// Stand-in for Word and Excel as the host stand-in works them: the same File actions (open, new, save,
// save as, activate, close, quit) on Word's documents or Excel's workbooks; the object models raise the
// application events the add-in handles.
using System;
using System.Collections.Generic;
using System.Linq;
using AddinExpress.MSO;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

namespace OfficeHost
{
    public abstract class HostModel
    {
        public static HostModel Create(string mode)
        {
            return mode == "word" ? (HostModel)new WordModel() : new ExcelModel();
        }

        public abstract string Title { get; }
        public abstract object Application { get; }
        public abstract string FileFilter { get; }
        public abstract IEnumerable<OfficeDocument> Documents { get; }
        /// <summary>Null when nothing is open.</summary>
        public abstract OfficeDocument Active { get; }
        public abstract OfficeDocument Open(string path, IDictionary<string, string> customProperties);
        public abstract OfficeDocument New();
        public abstract void Save(OfficeDocument doc);
        public abstract void SaveAs(OfficeDocument doc, string path);
        public abstract void Activate(OfficeDocument doc);
        public abstract void Close(OfficeDocument doc);
        public abstract void Quit();
        public abstract bool InRibbon(RibbonItem item);
        public abstract bool InBars(ADXCommandBar bar);
    }

    public class WordModel : HostModel
    {
        private readonly Word.Application app = new Word.Application { Visible = true };

        public override string Title { get { return "Word"; } }
        public override object Application { get { return app; } }
        public override string FileFilter { get { return "Word documents|*.docx;*.doc;*.rtf|All files|*.*"; } }
        public override IEnumerable<OfficeDocument> Documents { get { return app.Documents.Cast<OfficeDocument>(); } }
        public override OfficeDocument Active { get { return app.Documents.Count > 0 ? app.ActiveDocument : null; } }
        public override OfficeDocument Open(string path, IDictionary<string, string> customProperties) { return app.Documents.Open(path, false, true, customProperties); }
        public override OfficeDocument New() { return app.Documents.Add(); }
        public override void Save(OfficeDocument doc) { ((Word.Document)doc).Save(); }
        public override void SaveAs(OfficeDocument doc, string path) { ((Word.Document)doc).SaveAs(path); }
        public override void Activate(OfficeDocument doc) { ((Word.Document)doc).Activate(); }
        public override void Quit() { app.Shutdown(); }
        public override bool InRibbon(RibbonItem item) { return (item.Ribbons & ADXRibbons.adxrWord) != 0; }
        public override bool InBars(ADXCommandBar bar) { return (bar.SupportedApps & ADXOfficeHostApp.ohaWord) != 0; }

        public override void Close(OfficeDocument doc)
        {
            object saveChanges = false, missing = Type.Missing;
            ((Word.Document)doc).Close(ref saveChanges, ref missing, ref missing);
        }
    }

    public class ExcelModel : HostModel
    {
        private readonly Excel.Application app = new Excel.Application { Visible = true };

        public override string Title { get { return "Excel"; } }
        public override object Application { get { return app; } }
        public override string FileFilter { get { return "Excel workbooks|*.xlsx;*.xls|All files|*.*"; } }
        public override IEnumerable<OfficeDocument> Documents { get { return app.Workbooks.Cast<OfficeDocument>(); } }
        public override OfficeDocument Active { get { return app.ActiveWorkbook; } }
        public override OfficeDocument Open(string path, IDictionary<string, string> customProperties) { return app.Workbooks.Open(path, false, customProperties); }
        public override OfficeDocument New() { return app.Workbooks.Add(); }
        public override void Save(OfficeDocument doc) { ((Excel.Workbook)doc).Save(); }
        public override void SaveAs(OfficeDocument doc, string path) { ((Excel.Workbook)doc).SaveAs(path); }
        public override void Activate(OfficeDocument doc) { ((Excel.Workbook)doc).Activate(); }
        public override void Close(OfficeDocument doc) { ((Excel.Workbook)doc).Close(); }
        /// <summary>
        /// Quit has an empty body here, where Excel's own Quit closes the application.
        /// </summary>
        public override void Quit() { }
        public override bool InRibbon(RibbonItem item) { return (item.Ribbons & ADXRibbons.adxrExcel) != 0; }
        public override bool InBars(ADXCommandBar bar) { return (bar.SupportedApps & ADXOfficeHostApp.ohaExcel) != 0; }
    }
}
