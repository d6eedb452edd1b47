// Stand-in for the Office hosts (Word, Excel, Outlook) that load a COM add-in: the start of the host
// stand-in. "OfficeHost word|excel|outlook <add-in dll> [files]" plays that host with the add-in.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;

namespace OfficeHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            bool hidden = args.Contains("--hidden");
            args = args.Where(a => a != "--hidden").ToArray();
            if (args.Length < 2 || !new[] { "word", "excel", "outlook" }.Contains(args[0]))
            {
                Console.Error.WriteLine("usage: OfficeHost [--hidden] word|excel|outlook <add-in dll> [file [name=value ...] ...]");
                return 2;
            }
            Application.EnableVisualStyles();
            if (args[0] == "outlook")
            {
                OutlookHost.Run(args);
                return 0;
            }
            DocumentHost host = new DocumentHost(args[0], args[1], args.Skip(2).ToArray());
            if (hidden) StartedByProgram(host);
            Application.Run(host);
            return 0;
        }

        /// <summary>
        /// --hidden: Word or Excel as another program starts it, its application not visible (the window still
        /// lists the documents); that program's calls come on standard input, a line "close" closes the active document.
        /// </summary>
        private static void StartedByProgram(DocumentHost host)
        {
            host.Model.Application.GetType().GetProperty("Visible").SetValue(host.Model.Application, false);
            host.Shown += (s, e) => new Thread(() =>
            {
                while (Console.ReadLine() == "close")
                    host.BeginInvoke((MethodInvoker)(() => { if (host.Model.Active != null) host.Model.Close(host.Model.Active); }));
            }) { IsBackground = true }.Start();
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
