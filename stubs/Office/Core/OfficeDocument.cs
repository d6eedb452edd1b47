// Stand-in part shared by Word's document and Excel's workbook (Microsoft.Office.Interop.Word._Document,
// Microsoft.Office.Interop.Excel._Workbook): a file on this machine with its custom properties. Office
// reports Windows paths; this one reports the local path with backslashes (MONO_IOMAP=all maps them back).
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Core
{
    public abstract class OfficeDocument
    {
        private readonly DocumentProperties properties = new DocumentProperties();
        private readonly string newName;
        private volatile bool saved = true;

        /// <summary>
        /// localPath is null for a new document, which is called newName until saved. Custom properties
        /// given here (by the host's command line) replace those of the file.
        /// </summary>
        protected OfficeDocument(string localPath, string newName, bool readOnly, IDictionary<string, string> customProperties)
        {
            LocalPath = localPath;
            this.newName = newName;
            if (localPath != null)
            {
                ReadOnly = readOnly || (File.GetAttributes(localPath) & FileAttributes.ReadOnly) != 0;
                properties.ReadFrom(localPath);
            }
            if (customProperties != null)
                foreach (KeyValuePair<string, string> property in customProperties) properties.Set(property.Key, property.Value);
        }

        /// <summary>The file on this machine; null until a new document is saved.</summary>
        public string LocalPath { get; private set; }
        public string Name { get { return LocalPath == null ? newName : System.IO.Path.GetFileName(LocalPath); } }
        public string FullName { get { return LocalPath == null ? Name : LocalPath.Replace('/', '\\'); } }
        public string Path { get { return LocalPath == null ? "" : System.IO.Path.GetDirectoryName(LocalPath).Replace('/', '\\'); } }
        public bool ReadOnly { get; }
        /// <summary>False once the document holds changes not written to its file.</summary>
        public bool Saved { get { return saved; } set { saved = value; } }
        public object CustomDocumentProperties { get { return properties; } }

        /// <summary>Writes the document to localPath (a copy of its file, or a new file) with its properties.</summary>
        protected void Write(string localPath)
        {
            if (LocalPath != null && LocalPath != localPath) File.Copy(LocalPath, localPath, true);
            if (!File.Exists(localPath)) File.WriteAllBytes(localPath, new byte[0]);
            properties.WriteTo(localPath);
            File.SetLastWriteTime(localPath, DateTime.Now);
            LocalPath = localPath;
            Saved = true;
        }
    }
}
