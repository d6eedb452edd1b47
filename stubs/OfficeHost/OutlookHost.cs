// Stand-in for Outlook with a COM add-in loaded: `OfficeHost outlook <add-in dll> [--version N] [--send file] [mails.eml...]`.
// Creates the add-in module, hands it the application, opens an explorer window on the mails and
// raises the module's startup and finalize events; opened mails raise NewInspector. A file after
// --send comes in a new unsent mail, as Windows' "Send To > Mail Recipient" hands it to Outlook.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.MSO;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OfficeHost
{
    public static class OutlookHost
    {
        public static void Run(string[] args)
        {
            OutlookSession session = new OutlookSession(args);
            OutlookExplorer window = new OutlookExplorer(session);
            window.Shown += delegate
            {
                session.Module.RaiseAddinStartupComplete();
                foreach (string file in session.Sent)
                {
                    Outlook.MailItem mail = (Outlook.MailItem)session.App.CreateItem(Outlook.OlItemType.olMailItem);
                    mail.Attachments.Add(file, Outlook.OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                    mail.Display(false);
                }
            };
            window.Show();
            Application.Run(session);
            session.Module.RaiseAddinFinalize();
        }
    }

    /// <summary>The running Outlook: the application object, the add-in module and the mails.</summary>
    class OutlookSession : ApplicationContext
    {
        public OutlookSession(string[] args)
        {
            List<string> rest = args.SkipWhile(a => a == "outlook").ToList();
            string version = "16.0.0.0";
            int at = rest.IndexOf("--version");
            if (at >= 0)
            {
                version = rest[at + 1];
                rest.RemoveRange(at, 2);
            }
            while ((at = rest.IndexOf("--send")) >= 0)
            {
                Sent.Add(Path.GetFullPath(rest[at + 1]));
                rest.RemoveRange(at, 2);
            }
            App = new Outlook.Application(version);
            Mails = rest.Skip(1).Select(path => Outlook.MailItem.Load(App, path)).ToList();

            // As in a host that gives the add-in its own folder to load from.
            string folder = Path.GetDirectoryName(Path.GetFullPath(rest[0]));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string path = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            Module = Program.CreateModule(rest[0]);
            Module.HostApplication = App;

            App.Inspectors.NewInspector += inspector =>
            {
                foreach (Component component in Module.GetContainer().Components)
                    if (component is ADXOutlookAppEvents events) events.RaiseNewInspector(inspector, "Inbox");
                new OutlookInspector(inspector).Show();
            };
            Application.Idle += ExitWithLastExplorer;
        }

        public Outlook.Application App { get; private set; }
        public ADXAddinModule Module { get; private set; }
        public List<Outlook.MailItem> Mails { get; private set; }
        /// <summary>Files given after --send.</summary>
        public List<string> Sent { get; } = new List<string>();

        void ExitWithLastExplorer(object sender, EventArgs e)
        {
            if (App.Explorers.Count == 0)
            {
                Application.Idle -= ExitWithLastExplorer;
                ExitThread();
            }
        }
    }
}
