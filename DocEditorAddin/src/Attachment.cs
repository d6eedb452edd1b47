/*
 * Plain data holder: each private field is read and written only through its matching property,
 * with no validation, conversion or change notification, so any value, null included, is stored
 * exactly as given.
 */
using System;

namespace DocEditorAddin
{
    public class Attachment
    {
        private string id;
        private string createDate;
        private string creator;
        /// <summary>
        /// Version defaults to 0 and every string field to null until a setter is called.
        /// </summary>
        private int version;

        private string fileId;
        private string versionOfId;

        public string FileId
        {
            get { return fileId; }
            set { fileId = value; }
        }
        
        public string VersionOfId
        {
            get { return versionOfId; }
            set { versionOfId = value; }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        
        public string CreateDate
        {
            get { return createDate; }
            set { createDate = value; }
        }
        
        public string Creator
        {
            get { return creator; }
            set { creator = value; }
        }
        
        public int Version
        {
            get { return version; }
            set { version = value; }
        }
        
        
        
    }
}
