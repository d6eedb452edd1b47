// Stand-in for Word's application object (Microsoft.Office.Interop.Word._Application / Application):
// the open documents, the active one and its window, the options and the compare call the add-in
// makes by reflection. Opening, creating, activating, saving and closing documents raise Word's
// application events, which the Add-in Express stand-in passes on to the add-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public class _Application
    {
        internal readonly List<Document> documents = new List<Document>();
        internal Document active;
        private int compared;

        internal _Application()
        {
            Documents = new Documents(this);
            Windows = new Windows(this);
            WordBasic = new WordBasic();
        }

        public Documents Documents { get; }
        public Windows Windows { get; }
        public Options Options { get; } = new Options();
        /// <summary>Word's macro-language object; its IsAutosaveEvent is read by reflection.</summary>
        public object WordBasic { get; }
        public string Version { get; set; } = "16.0";
        /// <summary>True while Word shows its main window (the host sets it).</summary>
        public bool Visible { get; set; }

        public Document ActiveDocument
        {
            get
            {
                if (active == null) throw new System.Runtime.InteropServices.COMException("No document is open.");
                return active;
            }
        }

        public Window ActiveWindow { get { return ActiveDocument.ActiveWindow; } }

        public event Action<Document> DocumentOpen;
        public event Action<Document> NewDocument;
        public event Action DocumentChange;
        /// <summary>Document, and whether the Save As dialog is shown for this save.</summary>
        public event Action<Document, bool> DocumentBeforeSave;
        public event Action<Document> DocumentBeforeClose;
        public event Action Quit;

        /// <summary>
        /// Compares the revised document with the original one: a new document lists, part by part of
        /// the two files, which parts were added, removed or changed.
        /// </summary>
        public Document CompareDocuments(Document OriginalDocument, Document RevisedDocument, WdCompareDestination Destination,
            WdGranularity Granularity, bool CompareFormatting, bool CompareCaseChanges, bool CompareWhitespace, bool CompareTables,
            bool CompareHeaders, bool CompareFootnotes, bool CompareTextboxes, bool CompareFields, bool CompareComments,
            bool CompareMoves, string RevisedAuthor, bool IgnoreAllComparisonWarnings)
        {
            Document result = new Document(this, null, "Compare Result " + (++compared), false, null);
            result.Content = Parts.Compare(OriginalDocument.LocalPath, RevisedDocument.LocalPath);
            Add(result, NewDocument);
            return result;
        }

        /// <summary>Ends Word: the host's exit.</summary>
        public void Shutdown()
        {
            Quit?.Invoke();
        }

        internal void Add(Document doc, Action<Document> opened)
        {
            documents.Add(doc);
            active = doc;
            opened?.Invoke(doc);
            DocumentChange?.Invoke();
        }

        internal void Activate(Document doc)
        {
            active = doc;
            DocumentChange?.Invoke();
        }

        internal void OnBeforeSave(Document doc, bool saveAsUI) { DocumentBeforeSave?.Invoke(doc, saveAsUI); }

        internal void Close(Document doc)
        {
            DocumentBeforeClose?.Invoke(doc);
            documents.Remove(doc);
            active = documents.LastOrDefault();
            if (active != null) DocumentChange?.Invoke();
        }

        internal void RaiseDocumentOpen(Document doc) { DocumentOpen?.Invoke(doc); }
        internal void RaiseNewDocument(Document doc) { NewDocument?.Invoke(doc); }
    }

    public class Application : _Application
    {
    }

    public class Documents : IEnumerable
    {
        private readonly _Application app;
        private int created;

        internal Documents(_Application app)
        {
            this.app = app;
        }

        public int Count { get { return app.documents.Count; } }

        public IEnumerator GetEnumerator()
        {
            return app.documents.ToList().GetEnumerator();
        }

        /// <summary>Opens a file (FileName is a local or backslash path); ReadOnly and Visible are bools or missing.</summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible)
        {
            return Open((string)FileName, ReadOnly is bool && (bool)ReadOnly, !(Visible is bool) || (bool)Visible, null);
        }

        /// <summary>File Open of the host, with the custom properties given on its command line.</summary>
        public Document Open(string fileName, bool readOnly, bool visible, IDictionary<string, string> customProperties)
        {
            string path = System.IO.Path.GetFullPath(fileName.Replace('\\', '/'));
            Document doc = new Document(app, path, null, readOnly, customProperties);
            doc.Visible = visible;
            app.Add(doc, app.RaiseDocumentOpen);
            return doc;
        }

        /// <summary>A new empty document (File New).</summary>
        public Document Add()
        {
            Document doc = new Document(app, null, "Document" + (++created), false, null);
            app.Add(doc, app.RaiseNewDocument);
            return doc;
        }
    }

    public class Windows
    {
        private readonly _Application app;

        internal Windows(_Application app)
        {
            this.app = app;
        }

        /// <summary>One window for every visible document.</summary>
        public int Count { get { return app.documents.Count(d => d.Visible); } }
    }

    public class Options
    {
        /// <summary>Minutes between AutoRecover saves; 0 is off.</summary>
        public int SaveInterval { get; set; } = 10;
    }

    /// <summary>The stand-in makes no automatic saves, so no save is an autosave.</summary>
    public class WordBasic
    {
        public int IsAutosaveEvent { get { return 0; } }
    }

    public enum WdCompareDestination
    {
        wdCompareDestinationOriginal = 0,
        wdCompareDestinationNew = 2
    }

    public enum WdGranularity
    {
        wdGranularityCharLevel = 0,
        wdGranularityWordLevel = 1
    }
}
