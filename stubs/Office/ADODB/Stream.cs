// Stand-in for the ADODB stream (ActiveX Data Objects) that the Outlook add-in uses to hand an .eml
// file to CDO: a byte stream loaded from a file. Only the members the add-in calls.
using System.IO;

namespace ADODB
{
    public enum ConnectModeEnum { adModeUnknown = 0 }

    public enum StreamOpenOptionsEnum { adOpenStreamUnspecified = -1 }

    public interface _Stream
    {
        string Charset { get; set; }
        void Open(object Source, ConnectModeEnum Mode, StreamOpenOptionsEnum Options, string UserName, string Password);
        void LoadFromFile(string FileName);
        void Flush();
        void Close();
    }

    public interface Stream : _Stream { }

    public class StreamClass : Stream
    {
        byte[] data;

        public StreamClass() { }
        internal StreamClass(byte[] data) { this.data = data; }

        public string Charset { get; set; } = "Unicode";

        /// <summary>Opens an empty stream; Source (an URL in the real object) is not read.</summary>
        public void Open(object Source, ConnectModeEnum Mode, StreamOpenOptionsEnum Options, string UserName, string Password)
        {
            data = new byte[0];
        }

        public void LoadFromFile(string FileName)
        {
            if (data == null) throw new IOException("Operation is not allowed when the object is closed.");
            data = File.ReadAllBytes(FileName);
        }

        public void Flush() { }

        public void Close() { data = null; }

        /// <summary>The loaded bytes, for CDO.</summary>
        internal byte[] Data { get { return data; } }
    }
}
