using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using ReminderCore;
using ReminderCore.notification;
using ReminderCore.thesis;

namespace ReminderCore.Example
{
    /// <summary>
    /// The library's calls against a running server: Example.exe [url [login [password]]].
    /// It stores the connection in HKCU\Software\Welvobex\Config, as the add-ins' settings do.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/app";
            string login = args.Length > 1 ? args[1] : "admin";
            string password = args.Length > 2 ? args[2] : "admin";
            string dir = Path.Combine(Path.GetTempPath(), "reminder-example");
            Directory.CreateDirectory(dir);

            // A "browser" that writes down the URLs it is given, so that they can be shown below.
            string opened = Path.Combine(dir, "opened.txt"), browser = Path.Combine(dir, "browser.exe");
            File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" >> \"" + opened + "\"\n");
            Process.Start("chmod", "+x \"" + browser + "\"").WaitForExit();
            File.Delete(opened);

            // The password is stored encrypted and read back by LoadConfig.
            CoreConfig saved = new CoreConfig { WebServiceConfig = new WebServiceConfig { Url = url }, UserLogin = login, UserPassword = Core.Encrypt(password), Locale = "en", BrowserPath = browser };
            Core.SaveConfig(saved);
            CoreConfig config = new CoreConfig { WebServiceConfig = new WebServiceConfig() };
            Core.LoadConfig(config);
            Console.WriteLine("Stored APP_PASSWORD {0}; LoadConfig read url {1}, login {2}, password decrypts to {3}",
                saved.UserPassword, config.WebServiceConfig.Url, config.UserLogin, Core.Decrypt(config.UserPassword));

            // Echo and GetInfo through WebServiceClient, in a session of the core.
            Core core = Core.GetInstance(config);
            try
            {
                core.Connect();
            }
            catch (Exception e)
            {
                Console.WriteLine("Connect failed: {0}", e.Message);
                return;
            }
            WebServiceClient ws = new WebServiceClient(config.WebServiceConfig, config);
            Console.WriteLine("Echo(\"hello\") = {0}", ws.Echo("hello"));
            GetInfoResponse info = ws.GetInfo(core.SessionId);
            Console.WriteLine("GetInfo: {0} [{1}], {2} notification(s)", info.name, info.login, info.notifications.Length);

            // The notifications saved to a file and loaded back.
            string file = Path.Combine(dir, "notifications.xml");
            NotificationsXml.SaveXml(file, info.notifications.Select(n => new Notification(n)).ToList());
            foreach (Notification n in NotificationsXml.LoadXml(file))
                Console.WriteLine("Loaded {0:yyyy-MM-dd HH:mm} {1} - {2} ({3})", n.Date, n.Description, n.CardDescription, n.User);

            // The web client, a screen and a card, opened through the browser.
            core.OpenApp();
            core.OpenScreen("tm$Task.browse");
            core.OpenUrl(info.notifications[0].card.url);
            core.Disconnect();
            for (int i = 0; i < 50 && (!File.Exists(opened) || File.ReadAllLines(opened).Length < 3); i++)
                Thread.Sleep(100);
            foreach (string opening in File.Exists(opened) ? File.ReadAllLines(opened) : new string[0])
                Console.WriteLine("Opened {0} -> {1}", opening, Regex.Match(new WebClient().DownloadString(opening), "<h1>(.*)</h1>").Groups[1].Value);

            // The autorun and hide-password registry switches, set and cleared.
            Console.WriteLine("SetAutorunValue(true) {0}, Run value {1}; SetAutorunValue(false) {2}",
                Core.SetAutorunValue(true, "ReminderExample"), Value("Run", "ReminderExample"), Core.SetAutorunValue(false, "ReminderExample"));
            Console.WriteLine("SetPasswordValue(true) {0}, HideSharePwds {1}; SetPasswordValue(false) {2}",
                Core.SetPasswordValue(true), Value("Policies\\Network", "HideSharePwds"), Core.SetPasswordValue(false));
        }

        static object Value(string key, string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\" + key))
                return k == null ? null : k.GetValue(name);
        }
    }
}
