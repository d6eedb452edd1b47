global using System;
global using System.Collections;
global using System.Collections.Generic;
global using System.Diagnostics;
global using System.IO;
global using System.Linq;
global using System.Threading;
global using System.Windows.Forms;
global using AddinExpress.MSO;
global using PrisalioServer;
global using ReminderCore;
global using Xunit;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Win32;

namespace Assistant.Tests
{
    /// <summary>What a test class's environment holds besides its temporary folder and a free loopback port.</summary>
    [Flags]
    public enum Setup
    {
        None = 0,
        /// <summary>The recording browser.exe (writes each URL to opened.txt); with Core/CoreIT also the registry's BROWSER.</summary>
        Browser = 1,
        /// <summary>Core's config paths in the folder, the registry pointing at the server (password Core-encrypted); singletons reset before.</summary>
        Core = 2,
        /// <summary>The same for CoreIT (password CoreIT-encrypted); its config paths are restored after.</summary>
        CoreIT = 4,
        /// <summary>The thread's culture is restored after.</summary>
        Culture = 8,
        /// <summary>The singletons are reset after (Core and CoreIT do it too).</summary>
        Reset = 16,
        /// <summary>The registry's config removed before and after.</summary>
        ClearConfig = 32,
    }

    /// <summary>
    /// Test helper: the environment the test classes share (a temporary folder, a free loopback port, the recording
    /// browser, the registry's config, the server stand-in with the sample data) and the helpers that drive the add-ins.
    /// </summary>
    public abstract class TestEnvironment : IDisposable
    {
        protected const string ConfigKey = "Software\\Welvobex\\Config";

        protected readonly string dir, browser, opened;
        protected readonly int port;
        protected readonly List<string> messages = new List<string>();
        protected Server server;
        readonly Setup setup;
        readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        readonly string usersConf = CoreIT.USERS_CONF_PATH, reminderConf = CoreIT.REMINDER_CONF_PATH;

        protected TestEnvironment(string name, Setup setup)
        {
            this.setup = setup;
            dir = Path.Combine(Path.GetTempPath(), name + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            if (setup.HasFlag(Setup.ClearConfig))
                Registry.CurrentUser.DeleteSubKeyTree(ConfigKey, false);
            opened = Path.Combine(dir, "opened.txt");
            if (setup.HasFlag(Setup.Browser))
            {
                browser = Path.Combine(dir, "browser.exe");
                File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" >> \"" + opened + "\"\n");
                Process.Start("chmod", "+x " + browser).WaitForExit();
            }
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            if (!setup.HasFlag(Setup.Core) && !setup.HasFlag(Setup.CoreIT))
                return;
            Singletons.Reset();
            if (setup.HasFlag(Setup.Core))
            {
                Core.USERS_CONF_PATH = Path.Combine(dir, "userConfList.xml");
                Core.REMINDER_CONF_PATH = Path.Combine(dir, "assistantConf.xml");
            }
            else
            {
                CoreIT.USERS_CONF_PATH = Path.Combine(dir, "userConfList.xml");
                CoreIT.REMINDER_CONF_PATH = Path.Combine(dir, "assistantConf.xml");
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ConfigKey + "\\"))
            {
                key.SetValue("APP_URL", Url);
                key.SetValue("APP_LOGIN", "admin");
                key.SetValue("APP_PASSWORD", setup.HasFlag(Setup.Core) ? Core.Encrypt("admin") : CoreIT.Encrypt("admin"));
                key.SetValue("DOMAIN", "");
                if (browser != null)
                    key.SetValue("BROWSER", browser);
            }
        }

        public virtual void Dispose()
        {
            server?.Stop();
            if (setup != Setup.ClearConfig)
                Singletons.Reset();
            if (setup.HasFlag(Setup.Culture))
                Thread.CurrentThread.CurrentCulture = culture;
            if (setup.HasFlag(Setup.CoreIT))
            {
                CoreIT.USERS_CONF_PATH = usersConf;
                CoreIT.REMINDER_CONF_PATH = reminderConf;
            }
            if (setup.HasFlag(Setup.Core) || setup.HasFlag(Setup.CoreIT) || setup.HasFlag(Setup.ClearConfig))
                Registry.CurrentUser.DeleteSubKeyTree(ConfigKey, false);
            Directory.Delete(dir, true);
        }

        protected string Url => "http://127.0.0.1:" + port + "/app";

        /// <summary>The server on the port as the test class makes it.</summary>
        protected virtual Server NewServer(string path) => new Server(path);

        /// <summary>The server with the sample data, changed by edit (e.g. a permission taken away).</summary>
        protected void StartServer(Func<string, string> edit = null)
        {
            string data = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
            string path = Path.Combine(dir, "data.json");
            File.WriteAllText(path, edit == null ? data : edit(data));
            server = NewServer(path);
            server.Start(port);
        }

        /// <summary>
        /// What OfficeHost does for Word/Excel: create the module, hand it the host application, raise startup; then wait,
        /// as a person would, until the startup's own login has ended and its buttons message (1500) has arrived.
        /// </summary>
        protected DocEditorAddin.AddinModule Start(object app)
        {
            var module = new DocEditorAddin.AddinModule();
            bool started = false;
            module.OnSendMessage += (s, e) => started |= e.Message == 1500;
            module.HostApplication = app;
            module.RaiseAddinStartupComplete();
            Until(() => started);
            return module;
        }

        protected static ADXRibbonButton Ribbon(ADXAddinModule m, string caption) =>
            m.GetContainer().Components.OfType<ADXRibbonButton>().Single(b => b.Caption == caption);

        protected static ADXCommandBarButton Bar(ADXAddinModule m, string caption) =>
            m.GetContainer().Components.OfType<ADXCommandBarButton>().Single(b => b.Caption == caption);

        /// <summary>Runs the UI thread's messages (SendMessage, BeginInvoke, timers) until done.</summary>
        protected void Until(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < 20000, "timed out; messages: " + string.Join(" | ", messages));
                Pump();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Waits until the add-in's core has held no login for a moment, so that a test's own use of the shared core
        /// does not overlap the add-in's background status reloads.
        /// </summary>
        protected void Idle()
        {
            FieldInfo logins = typeof(Core).GetField("loginCounter", BindingFlags.NonPublic | BindingFlags.Instance);
            Core core = Core.GetInstance(null);
            Quiet(() => (int)logins.GetValue(core) > 0);
        }

        /// <summary>Runs Until busy has been false for 300 ms on end.</summary>
        protected void Quiet(Func<bool> busy)
        {
            var quiet = Stopwatch.StartNew();
            Until(() =>
            {
                if (busy()) quiet.Restart();
                return quiet.ElapsedMilliseconds > 300;
            });
        }

        /// <summary>One round of Until.</summary>
        protected virtual void Pump() => Application.DoEvents();

        /// <summary>Notes the text of each open message box and closes it, as a person clicking OK.</summary>
        protected void CloseMessageBoxes()
        {
            FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
                .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType() == text.DeclaringType && f.Visible).ToList())
            {
                messages.Add((string)text.GetValue(box));
                box.Close();
            }
        }

        /// <summary>Runs action while the message boxes it shows are answered.</summary>
        protected void Answering(Action action)
        {
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) => CloseMessageBoxes();
                timer.Start();
                action();
            }
        }

        protected string NewFile(string name, string text = "content")
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        protected static Dictionary<string, string> Props(string name, string value) => new Dictionary<string, string> { { name, value } };
    }
}
