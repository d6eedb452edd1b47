// Stand-in for the Add-in Express add-in module (AddinExpress.MSO.ADXAddinModule): the members the
// Word/Excel and Outlook add-ins call. The host stand-in (stubs/OfficeHost) creates the module on its
// UI thread, sets HostApplication and raises the startup and finalize events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);

    public class ADXSendMessageEventArgs : EventArgs
    {
        public ADXSendMessageEventArgs(int message, IntPtr wParam, IntPtr lParam)
        {
            Message = message;
            WParam = wParam;
            LParam = lParam;
        }

        public int Message { get; }
        public IntPtr WParam { get; }
        public IntPtr LParam { get; }
    }

    public partial class ADXAddinModule : Component
    {
        // Created on the thread that creates the module (the host's UI thread); SendMessage posts
        // through it, so OnSendMessage always runs on that thread, after the caller has moved on.
        private readonly Control messageWindow = new Control();
        private IContainer container;
        private object hostApplication;

        public ADXAddinModule()
        {
            IntPtr handle = messageWindow.Handle;
            CurrentInstance = this;
        }

        public static ADXAddinModule CurrentInstance { get; private set; }

        /// <summary>The host's application object (Word, Excel or Outlook), set once by the host.</summary>
        public object HostApplication
        {
            get { return hostApplication; }
            set
            {
                hostApplication = value;
                foreach (Component component in GetContainer().Components)
                    if (component is HostEvents events) events.Connect(value);
            }
        }

        public ADXOfficeHostApp SupportedApps { get; set; }
        public List<ADXOlFolderPage> FolderPages { get; } = new List<ADXOlFolderPage>();
        /// <summary>Class name of the Options page the host shows.</summary>
        public string PageType { get; set; }
        public bool HandleShortcuts { get; set; }

        public event ADXEvents_EventHandler AddinStartupComplete;
        public event ADXEvents_EventHandler AddinFinalize;
        public event ADXSendMessage_EventHandler OnSendMessage;

        public void SendMessage(int message, IntPtr wParam, IntPtr lParam)
        {
            messageWindow.BeginInvoke((MethodInvoker)delegate
            {
                OnSendMessage?.Invoke(this, new ADXSendMessageEventArgs(message, wParam, lParam));
            });
        }

        public void RaiseAddinStartupComplete()
        {
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseAddinFinalize()
        {
            AddinFinalize?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The designer container that holds the module's controls and event components.</summary>
        public virtual IContainer GetContainer()
        {
            return container ?? (container = new Container());
        }

        /// <summary>Takes the add-in's command bars out of the host.</summary>
        public virtual void UninstallControls()
        {
            foreach (Component component in GetContainer().Components)
                if (component is ADXCommandBar bar) bar.Visible = false;
        }

        private static readonly string[] Hosts = { "Word", "Excel", "Outlook" };

        /// <summary>Lists the add-in (by its ProgId) among the hosts' COM add-ins, loaded at startup.</summary>
        public static void ADXRegister(Type t)
        {
            foreach (string host in Hosts)
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinKey(host, t)))
                {
                    key.SetValue("FriendlyName", t.FullName);
                    key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                }
        }

        public static void ADXUnregister(Type t)
        {
            foreach (string host in Hosts)
                Registry.CurrentUser.DeleteSubKeyTree(AddinKey(host, t), false);
        }

        private static string AddinKey(string host, Type t)
        {
            object[] progIds = t.GetCustomAttributes(typeof(ProgIdAttribute), false);
            string progId = progIds.Length > 0 ? ((ProgIdAttribute)progIds[0]).Value : t.FullName;
            return "Software\\Microsoft\\Office\\" + host + "\\Addins\\" + progId;
        }
    }
}
