// Stand-in for the Word or Excel main window with an add-in loaded: the add-in's ribbon and command
// bar, the open files, and the File actions that raise the host's events (open, new, activate, save,
// save as, close, exit). "Edit > Change" stands for typing: the active file then holds unsaved changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeHost
{
    public class DocumentHost : Form
    {
        private readonly List<KeyValuePair<string, Dictionary<string, string>>> startFiles;
        private readonly ListBox documentList = new ListBox { Dock = DockStyle.Left, Width = 260, IntegralHeight = false };
        private readonly TextBox details = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private readonly Timer refresh = new Timer { Interval = 300 };
        private bool listing;

        /// <summary>files: paths, each followed by its custom properties as name=value.</summary>
        public DocumentHost(string mode, string addinPath, string[] files)
        {
            Model = HostModel.Create(mode);
            startFiles = ParseFiles(files);
            Text = Model.Title + " (stand-in)";
            Width = 1270;
            Height = 650;
            Module = Program.CreateModule(addinPath);
            Module.HostApplication = Model.Application;

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add(new ToolStripMenuItem("&New", null, (s, e) => Model.New(), Keys.Control | Keys.N));
            file.DropDownItems.Add(new ToolStripMenuItem("&Open...", null, (s, e) => OpenWithDialog(), Keys.Control | Keys.O));
            file.DropDownItems.Add(new ToolStripMenuItem("&Save", null, (s, e) => SaveActive(), Keys.Control | Keys.S));
            file.DropDownItems.Add(new ToolStripMenuItem("Save &As...", null, (s, e) => SaveActiveAs()));
            file.DropDownItems.Add(new ToolStripMenuItem("&Close", null, (s, e) => CloseActive(), Keys.Control | Keys.W));
            file.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, (s, e) => Close()));
            ToolStripMenuItem edit = new ToolStripMenuItem("&Edit");
            edit.DropDownItems.Add(new ToolStripMenuItem("&Change", null, (s, e) => { if (Model.Active != null) Model.Active.Saved = false; }, Keys.Control | Keys.E));
            menu.Items.Add(file);
            menu.Items.Add(edit);

            documentList.SelectedIndexChanged += (s, e) =>
            {
                if (!listing && documentList.SelectedItem is Entry entry && entry.Doc != Model.Active) Model.Activate(entry.Doc);
            };
            Controls.Add(details);
            Controls.Add(documentList);
            Controls.Add(new AddinBar(Module, Model.InRibbon, Model.InBars));
            Controls.Add(menu);
            MainMenuStrip = menu;

            refresh.Tick += (s, e) => ShowDocuments();
            Shown += (s, e) => Start();
            FormClosing += OnClosing;
        }

        public HostModel Model { get; }
        public ADXAddinModule Module { get; }

        private void Start()
        {
            Module.RaiseAddinStartupComplete();
            foreach (KeyValuePair<string, Dictionary<string, string>> file in startFiles)
                Model.Open(file.Key, file.Value);
            refresh.Start();
        }

        private static List<KeyValuePair<string, Dictionary<string, string>>> ParseFiles(string[] args)
        {
            List<KeyValuePair<string, Dictionary<string, string>>> files = new List<KeyValuePair<string, Dictionary<string, string>>>();
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq > 0 && files.Count > 0 && !File.Exists(arg))
                    files.Last().Value[arg.Substring(0, eq)] = arg.Substring(eq + 1);
                else
                    files.Add(new KeyValuePair<string, Dictionary<string, string>>(arg, new Dictionary<string, string>()));
            }
            return files;
        }

        private void OpenWithDialog()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = Model.FileFilter })
                if (dialog.ShowDialog(this) == DialogResult.OK) Model.Open(dialog.FileName, null);
        }

        /// <summary>Save; a file never saved gets the Save As dialog.</summary>
        private bool SaveActive()
        {
            OfficeDocument doc = Model.Active;
            if (doc == null) return false;
            if (doc.LocalPath == null) return SaveActiveAs();
            Model.Save(doc);
            return true;
        }

        private bool SaveActiveAs()
        {
            OfficeDocument doc = Model.Active;
            if (doc == null) return false;
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = Model.FileFilter, FileName = doc.Name })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return false;
                Model.SaveAs(doc, dialog.FileName);
                return true;
            }
        }

        /// <summary>Close; unsaved changes are saved, dropped or the close is cancelled as the user answers.</summary>
        private bool CloseActive()
        {
            OfficeDocument doc = Model.Active;
            if (doc == null) return true;
            if (!doc.Saved)
            {
                DialogResult answer = MessageBox.Show(this, "Save the changes to " + doc.Name + "?", Text, MessageBoxButtons.YesNoCancel);
                if (answer == DialogResult.Cancel || (answer == DialogResult.Yes && !SaveActive())) return false;
            }
            Model.Close(doc);
            return true;
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            while (Model.Active != null)
            {
                if (!CloseActive())
                {
                    e.Cancel = true;
                    return;
                }
            }
            refresh.Stop();
            Model.Quit();
            Module.RaiseAddinFinalize();
        }

        private void ShowDocuments()
        {
            listing = true;
            OfficeDocument[] docs = Model.Documents.ToArray();
            string[] shown = documentList.Items.Cast<Entry>().Select(x => x.ToString()).ToArray();
            if (!docs.Select(d => new Entry(d).ToString()).SequenceEqual(shown))
            {
                documentList.Items.Clear();
                foreach (OfficeDocument doc in docs) documentList.Items.Add(new Entry(doc));
            }
            documentList.SelectedIndex = Array.IndexOf(docs, Model.Active);
            listing = false;
            string text = Model.Active == null ? "" : Describe(Model.Active);
            if (details.Text != text) details.Text = text;
        }

        private static string Describe(OfficeDocument doc)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(doc.FullName);
            text.AppendLine(doc.Saved ? "saved" : "changed, not saved");
            if (doc.ReadOnly) text.AppendLine("read-only");
            text.AppendLine().AppendLine("Custom properties:");
            foreach (DocumentProperty property in (DocumentProperties)doc.CustomDocumentProperties)
                text.AppendLine("  " + property.Name + " = " + property.Value);
            if (doc is Word.Document word)
            {
                foreach (Word.Shape shape in word.Shapes)
                    text.AppendLine().AppendFormat("Picture {0}x{1} at ({2}, {3})", shape.Width, shape.Height, shape.Left, shape.Top).AppendLine();
                if (word.Content != null) text.AppendLine().AppendLine(word.Content);
            }
            return text.ToString();
        }

        private class Entry
        {
            public Entry(OfficeDocument doc)
            {
                Doc = doc;
            }

            public OfficeDocument Doc { get; }

            public override string ToString()
            {
                return Doc.Name + (Doc.Saved ? "" : " *");
            }
        }
    }
}
