// Stand-in for the Office hosts (Word, Excel, Outlook) that load a COM add-in: the start of the host
// stand-in. "OfficeHost word|excel|outlook <add-in dll> [files]" plays that host with the add-in.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.MSO;

namespace OfficeHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !new[] { "word", "excel", "outlook" }.Contains(args[0]))
            {
                Console.Error.WriteLine("usage: OfficeHost word|excel|outlook <add-in dll> [file [name=value ...] ...]");
                return 2;
            }
            Application.EnableVisualStyles();
            if (args[0] == "outlook")
            {
                OutlookHost.Run(args);
                return 0;
            }
            Application.Run(new DocumentHost(args[0], args[1], args.Skip(2).ToArray()));
            return 0;
        }

        /// <summary>Creates the add-in's module: the public class of the add-in that derives from ADXAddinModule.</summary>
        public static ADXAddinModule CreateModule(string addinPath)
        {
            Assembly addin = Assembly.LoadFrom(addinPath);
            Type type = addin.GetExportedTypes().First(t => t.IsSubclassOf(typeof(ADXAddinModule)));
            return (ADXAddinModule)Activator.CreateInstance(type);
        }
    }
}
