// Stand-in for Office's document properties (Microsoft.Office.Core.DocumentProperties and
// DocumentProperty): a document's custom properties, read from and written to the docProps/custom.xml
// part of an Office Open XML file (.docx, .xlsx). A file that is no such package keeps them in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    public enum MsoDocProperties
    {
        msoPropertyTypeString = 4
    }

    public class DocumentProperty
    {
        internal DocumentProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; set; }
    }

    public class DocumentProperties : IEnumerable
    {
        private const string Part = "docProps/custom.xml";
        private static readonly XNamespace Cp = "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties";
        private static readonly XNamespace Vt = "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes";
        private static readonly XNamespace Ct = "http://schemas.openxmlformats.org/package/2006/content-types";
        private static readonly XNamespace Rel = "http://schemas.openxmlformats.org/package/2006/relationships";

        private readonly List<DocumentProperty> items = new List<DocumentProperty>();

        public DocumentProperty this[string name]
        {
            // A missing name makes First throw InvalidOperationException here, whereas Office
            // reports a COM error for an unknown property.
            get { return items.First(p => p.Name == name); }
        }

        /// <summary>
        /// LinkToContent and Type are ignored: every value is kept as given and later written as a
        /// string, whereas Office keeps the property's declared type.
        /// </summary>
        public DocumentProperty Add(string Name, bool LinkToContent, MsoDocProperties Type, object Value)
        {
            DocumentProperty property = new DocumentProperty(Name, Value);
            items.Add(property);
            return property;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal void Set(string name, string value)
        {
            DocumentProperty property = items.FirstOrDefault(p => p.Name == name);
            if (property == null) Add(name, false, MsoDocProperties.msoPropertyTypeString, value);
            else property.Value = value;
        }

        internal void ReadFrom(string path)
        {
            try
            {
                using (Stream file = File.OpenRead(path))
                using (ZipArchive zip = new ZipArchive(file, ZipArchiveMode.Read))
                {
                    ZipArchiveEntry entry = zip.GetEntry(Part);
                    if (entry == null) return;
                    using (Stream s = entry.Open())
                        foreach (XElement p in XDocument.Load(s).Root.Elements(Cp + "property"))
                            items.Add(new DocumentProperty((string)p.Attribute("name"), p.Elements().First().Value));
                }
            }
            catch (InvalidDataException)
            {
                // not a package: nothing stored in the file
            }
        }

        /// <summary>Writes the properties into the package at path (a new empty file becomes one).</summary>
        internal void WriteTo(string path)
        {
            if (items.Count == 0) return;
            if (new FileInfo(path).Length == 0)
                using (new ZipArchive(File.Create(path), ZipArchiveMode.Create)) { }
            try
            {
                using (Stream file = File.Open(path, FileMode.Open, FileAccess.ReadWrite))
                using (ZipArchive zip = new ZipArchive(file, ZipArchiveMode.Update))
                {
                    XElement properties = new XElement(Cp + "Properties", new XAttribute(XNamespace.Xmlns + "vt", Vt),
                        items.Select((p, i) => new XElement(Cp + "property",
                            new XAttribute("fmtid", "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}"), new XAttribute("pid", i + 2),
                            new XAttribute("name", p.Name), new XElement(Vt + "lpwstr", Convert.ToString(p.Value)))));
                    Replace(zip, Part, new XDocument(properties));
                    XDocument types = Load(zip, "[Content_Types].xml", Ct + "Types");
                    if (!types.Root.Elements().Any(e => (string)e.Attribute("PartName") == "/" + Part))
                    {
                        if (!types.Root.Elements(Ct + "Default").Any(e => (string)e.Attribute("Extension") == "rels"))
                            types.Root.Add(new XElement(Ct + "Default", new XAttribute("Extension", "rels"),
                                new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")));
                        types.Root.Add(new XElement(Ct + "Override", new XAttribute("PartName", "/" + Part),
                            new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.custom-properties+xml")));
                        Replace(zip, "[Content_Types].xml", types);
                    }
                    XDocument rels = Load(zip, "_rels/.rels", Rel + "Relationships");
                    if (!rels.Root.Elements().Any(e => (string)e.Attribute("Target") == Part))
                    {
                        rels.Root.Add(new XElement(Rel + "Relationship", new XAttribute("Id", "rIdCustomProperties"),
                            new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties"),
                            new XAttribute("Target", Part)));
                        Replace(zip, "_rels/.rels", rels);
                    }
                }
            }
            catch (InvalidDataException)
            {
                // not a package: the properties stay in memory only
            }
        }

        private static XDocument Load(ZipArchive zip, string name, XName root)
        {
            ZipArchiveEntry entry = zip.GetEntry(name);
            if (entry == null) return new XDocument(new XElement(root));
            using (Stream s = entry.Open()) return XDocument.Load(s);
        }

        private static void Replace(ZipArchive zip, string name, XDocument content)
        {
            zip.GetEntry(name)?.Delete();
            using (Stream s = zip.CreateEntry(name).Open()) content.Save(s);
        }
    }
}
