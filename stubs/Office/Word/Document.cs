// Stand-in for Word's document (Microsoft.Office.Interop.Word._Document / Document) and the objects the
// add-in reaches from it: its window and selection, the range a paste goes to, inline and floating
// pictures, wrap format and page setup. A paste takes the clipboard's picture into the document.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public class _Document : OfficeDocument
    {
        private readonly _Application app;

        internal _Document(_Application app, string localPath, string newName, bool readOnly, IDictionary<string, string> customProperties)
            : base(localPath, newName, readOnly, customProperties)
        {
            this.app = app;
            ActiveWindow = new Window((Document)this);
        }

        public Application Application { get { return (Application)app; } }
        public Window ActiveWindow { get; }
        public InlineShapes InlineShapes { get; } = new InlineShapes();
        /// <summary>Pictures that float on the page.</summary>
        public List<Shape> Shapes { get; } = new List<Shape>();
        public PageSetup PageSetup { get; } = new PageSetup();
        /// <summary>Text the stand-in shows for the document (a comparison's result).</summary>
        public string Content { get; set; }
        internal bool Visible { get; set; } = true;

        /// <summary>Built-in properties; "Last Save Time" is the file's last write.</summary>
        public object BuiltInDocumentProperties
        {
            get
            {
                DocumentProperties builtIn = new DocumentProperties();
                if (LocalPath != null) builtIn.Add("Last Save Time", false, MsoDocProperties.msoPropertyTypeString, File.GetLastWriteTime(LocalPath));
                return builtIn;
            }
        }

        public void Save()
        {
            if (LocalPath == null) throw new InvalidOperationException("A new document is saved with SaveAs.");
            app.OnBeforeSave((Document)this, false);
            Write(LocalPath);
        }

        /// <summary>File Save As: the host has asked for the name (Save As dialog).</summary>
        public void SaveAs(string localPath)
        {
            app.OnBeforeSave((Document)this, true);
            Write(localPath);
        }

        public void Activate()
        {
            app.Activate((Document)this);
        }

        /// <summary>SaveChanges true saves first; false or missing closes without saving.</summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            if (SaveChanges is bool && (bool)SaveChanges) Save();
            app.Close((Document)this);
        }
    }

    public class Document : _Document
    {
        internal Document(_Application app, string localPath, string newName, bool readOnly, IDictionary<string, string> customProperties)
            : base(app, localPath, newName, readOnly, customProperties)
        {
        }
    }

    public class Window
    {
        internal Window(Document doc)
        {
            Selection = new Selection(doc);
        }

        public Selection Selection { get; }
    }

    public class Selection
    {
        private readonly Document doc;

        internal Selection(Document doc)
        {
            this.doc = doc;
        }

        /// <summary>The stand-in has no layout: every place it goes to is the start of the document.</summary>
        public Range GoTo(ref object What, ref object Which, ref object Count, ref object Name)
        {
            return new Range(doc);
        }
    }

    public class Range
    {
        private readonly Document doc;

        internal Range(Document doc)
        {
            this.doc = doc;
        }

        /// <summary>Inserts the clipboard's picture here, as the first inline picture; a read-only document takes no changes.</summary>
        public void Paste()
        {
            if (doc.ReadOnly) throw new COMException("This command is not available because the document is read-only.");
            Image image = Clipboard.GetImage() ?? KeptPicture();
            if (image == null) throw new InvalidOperationException("The clipboard holds no picture.");
            doc.InlineShapes.items.Insert(0, new InlineShape(doc, image));
        }

        /// <summary>
        /// Mono's X11 clipboard hands no picture back through GetImage, but keeps the one last put on it
        /// (its source data, emptied by Clear or by other data): that one is the clipboard's picture here.
        /// </summary>
        private static Image KeptPicture()
        {
            object kept = typeof(Clipboard).Assembly.GetType("System.Windows.Forms.XplatUIX11")
                ?.GetField("Clipboard", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null);
            return (Image)kept?.GetType().GetMethod("GetImage")?.Invoke(kept, null);
        }
    }

    public class InlineShapes
    {
        internal readonly List<InlineShape> items = new List<InlineShape>();

        /// <summary>Counted from 1.</summary>
        public InlineShape this[int index] { get { return items[index - 1]; } }
        public int Count { get { return items.Count; } }
    }

    public class InlineShape
    {
        private readonly Document doc;

        internal InlineShape(Document doc, Image picture)
        {
            this.doc = doc;
            Picture = picture;
        }

        public Image Picture { get; }

        /// <summary>Takes the picture out of the text and lets it float on the page.</summary>
        public Shape ConvertToShape()
        {
            doc.InlineShapes.items.Remove(this);
            Shape shape = new Shape(Picture) { Width = Picture.Width, Height = Picture.Height };
            doc.Shapes.Add(shape);
            return shape;
        }
    }

    public class Shape
    {
        internal Shape(Image picture)
        {
            Picture = picture;
        }

        public Image Picture { get; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public WdRelativeHorizontalPosition RelativeHorizontalPosition { get; set; }
        public WdRelativeVerticalPosition RelativeVerticalPosition { get; set; }
        public WrapFormat WrapFormat { get; } = new WrapFormat();
    }

    public class WrapFormat
    {
        public WdWrapType Type { get; set; }
        public WdWrapSideType Side { get; set; }
        public float DistanceTop { get; set; }
        public float DistanceBottom { get; set; }
        public float DistanceLeft { get; set; }
        public float DistanceRight { get; set; }
    }

    public class PageSetup
    {
        /// <summary>Points; an A4 page.</summary>
        public float PageWidth { get; set; } = 595.3f;
    }

    public enum WdGoToItem { wdGoToPage = 1 }
    public enum WdGoToDirection { wdGoToFirst = 1 }
    public enum WdRelativeHorizontalPosition { wdRelativeHorizontalPositionPage = 1 }
    public enum WdRelativeVerticalPosition { wdRelativeVerticalPositionLine = 3 }
    public enum WdWrapType { wdWrapTopBottom = 4 }
    public enum WdWrapSideType { wdWrapRight = 2 }

    /// <summary>Compares two files part by part (the parts of an Office Open XML package, or the whole file).</summary>
    internal static class Parts
    {
        internal static string Compare(string original, string revised)
        {
            Dictionary<string, byte[]> a = Read(original), b = Read(revised);
            List<string> lines = new List<string>();
            foreach (string name in a.Keys.Union(b.Keys).OrderBy(n => n))
            {
                if (!b.ContainsKey(name)) lines.Add("removed: " + name);
                else if (!a.ContainsKey(name)) lines.Add("added: " + name);
                else if (!a[name].SequenceEqual(b[name])) lines.Add("changed: " + name);
            }
            return lines.Count == 0 ? "no differences" : string.Join(Environment.NewLine, lines);
        }

        private static Dictionary<string, byte[]> Read(string path)
        {
            Dictionary<string, byte[]> parts = new Dictionary<string, byte[]>();
            try
            {
                using (Stream file = File.OpenRead(path))
                using (var zip = new System.IO.Compression.ZipArchive(file))
                    foreach (var entry in zip.Entries)
                        using (Stream s = entry.Open())
                        using (MemoryStream m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            parts[entry.FullName] = m.ToArray();
                        }
            }
            catch (InvalidDataException)
            {
                parts["(file)"] = File.ReadAllBytes(path);
            }
            return parts;
        }
    }
}
