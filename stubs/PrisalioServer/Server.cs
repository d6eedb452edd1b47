// Stand-in for the document-flow server: the SOAP service <url>-portal/ws/assistant and the servlets that the
// client library and the add-ins call, on 127.0.0.1, working on an in-memory copy of a data file.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace PrisalioServer
{
    /// <summary>The server: start it on a port with a data file; Auth (STD/AD), Crypt (MD5/SHA), Salt and MaxUsers are its settings.</summary>
    public class Server
    {
        static readonly XNamespace Ns = "urn:assistant", Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly string[] FinishedStates = { "Finished", "Completed", "Canceled" };

        public string Auth = "STD", Crypt = "MD5", Salt = "";
        public int MaxUsers = 10;
        public TextWriter Log;

        class Val { public string T, V; }
        class Ent { public string Id, Type; public Dictionary<string, Val> F = new Dictionary<string, Val>(); }
        class Fault : Exception { public Fault(string message) : base(message) { } }

        readonly object sync = new object();
        readonly List<Ent> entities = new List<Ent>();
        readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
        readonly Dictionary<string, Dictionary<string, string[]>> permissions = new Dictionary<string, Dictionary<string, string[]>>();
        readonly List<Dictionary<string, object>> cardTypes = new List<Dictionary<string, object>>();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        readonly Dictionary<string, string> fileNames = new Dictionary<string, string>();
        readonly List<Dictionary<string, object>> notifications = new List<Dictionary<string, object>>();
        readonly Dictionary<string, Ent> sessions = new Dictionary<string, Ent>();
        readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
        readonly long maxFileSize;
        HttpListener listener;

        public Server(string dataFile)
        {
            var root = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(dataFile));
            maxFileSize = Convert.ToInt64(root["maxFileSize"]);
            foreach (Dictionary<string, object> u in (object[])root["users"])
            {
                Ent user = Add("sec$User", u);
                passwords[user.Id] = (string)u["password"];
                permissions[user.Id] = ((Dictionary<string, object>)u["permissions"]).ToDictionary(p => p.Key, p => ((string)p.Value).Split(','));
            }
            cardTypes.AddRange(((object[])root["cardTypes"]).Cast<Dictionary<string, object>>());
            foreach (Dictionary<string, object> f in (object[])root["files"])
                NewFile((string)f["name"], Encoding.UTF8.GetBytes((string)f["text"]), (string)f["id"]);
            foreach (Dictionary<string, object> e in (object[])root["entities"])
                Add((string)e["type"], e);
            notifications.AddRange(((object[])root["notifications"]).Cast<Dictionary<string, object>>());
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    try { c = listener.GetContext(); } catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(c));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        #region data

        Ent Add(string type, Dictionary<string, object> values)
        {
            var e = new Ent { Id = (string)values["id"], Type = type };
            foreach (var p in values)
                if (p.Key != "id" && p.Key != "type" && !(p.Value is IDictionary<string, object>))
                    e.F[p.Key] = Infer(p.Value);
            entities.Add(e);
            return e;
        }

        static Val Infer(object v)
        {
            if (v is bool) return new Val { T = "BOOL", V = (bool)v ? "true" : "false" };
            if (v is int || v is long) return new Val { T = "INTEGER", V = v.ToString() };
            string s = Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
            if (Regex.IsMatch(s, @"^[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}$")) return new Val { T = "ID", V = s };
            if (Regex.IsMatch(s, @"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d$")) return new Val { T = "DATE", V = s };
            return new Val { T = "STRING", V = s };
        }

        Ent NewEnt(string type)
        {
            var e = new Ent { Id = Guid.NewGuid().ToString(), Type = type };
            entities.Add(e);
            return e;
        }

        static void Set(Ent e, string name, string type, string value)
        {
            e.F[name] = new Val { T = type, V = value };
        }

        static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        string NewFile(string name, byte[] data, string id = null)
        {
            id = id ?? Guid.NewGuid().ToString();
            files[id] = data;
            fileNames[id] = name;
            return id;
        }

        Ent Find(string id)
        {
            return id == null ? null : entities.FirstOrDefault(e => string.Equals(e.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        Ent Need(string id)
        {
            Ent e = Find(id);
            if (e == null) throw new Fault("entity not found: " + id);
            return e;
        }

        /// <summary>A field by path: "name", "id", "ref.id" (the reference itself) or "ref.field" (a field of the referenced entity).</summary>
        string Resolve(Ent e, string path)
        {
            if (e == null) return null;
            int dot = path.IndexOf('.');
            if (dot < 0)
                return path == "id" ? e.Id : e.F.TryGetValue(path, out Val v) ? v.V : null;
            string reference = Resolve(e, path.Substring(0, dot)), rest = path.Substring(dot + 1);
            return rest == "id" ? reference : Resolve(Find(reference), rest);
        }

        bool IsCard(string type)
        {
            return cardTypes.Any(t => (string)t["name"] == type);
        }

        /// <summary>Whether e is of the meta class asked for: its own, or wf$Card for any card, wf$Attachment for card attachments.</summary>
        bool Is(Ent e, string name)
        {
            return e.Type == name || name == "wf$Card" && IsCard(e.Type) || name == "wf$Attachment" && e.Type == "wf$CardAttachment";
        }

        bool Can(Ent user, string meta, string op)
        {
            return permissions.TryGetValue(user.Id, out var p) && p.TryGetValue(meta, out var ops) && ops.Contains(op);
        }

        bool Finished(Ent card)
        {
            return FinishedStates.Contains((Resolve(card, "state") ?? "").Trim(','));
        }

        bool Editable(Ent user, Ent card)
        {
            return card != null && Can(user, card.Type, "update") && !Finished(card) && Resolve(card, "deleteTs") == null;
        }

        Ent CardOf(string attachId, string cardId)
        {
            return !string.IsNullOrEmpty(cardId) ? Find(cardId) : Find(Resolve(Find(attachId), "card"));
        }

        List<Ent> Versions(Ent attachment)
        {
            string root = Resolve(attachment, "versionOf") ?? attachment.Id;
            return entities.Where(e => e.Id == root || Resolve(e, "versionOf") == root).ToList();
        }

        Ent NewAttachment(Ent user, Ent card, string name, byte[] data, string versionOf, int versionNum)
        {
            if (!Editable(user, card)) throw new Fault("card is not editable");
            if (data.Length > maxFileSize * 1024 * 1024) throw new Fault("file too large");
            Ent a = NewEnt("wf$CardAttachment");
            Set(a, "card", "ID", card.Id);
            Set(a, "name", "STRING", name);
            Set(a, "file", "ID", NewFile(name, data));
            if (versionOf != null) Set(a, "versionOf", "ID", versionOf);
            Set(a, "versionNum", "INTEGER", versionNum.ToString());
            Set(a, "main", "BOOL", "false");
            Set(a, "createdBy", "STRING", Resolve(user, "name"));
            Set(a, "createTs", "DATE", Now());
            return a;
        }

        static string Url(string baseUrl, Ent e)
        {
            return baseUrl + "/open?screen=" + e.Type + ".edit&item=" + e.Type + "-" + e.Id;
        }

        #endregion

        #region http

        void Handle(HttpListenerContext c)
        {
            string path = c.Request.Url.AbsolutePath.TrimEnd('/');
            var q = c.Request.QueryString;
            // The client's configured URL: the path before "-portal", or before the trailing "cc" of the older servlet.
            string baseUrl = c.Request.Url.GetLeftPart(UriPartial.Authority)
                + (path.Contains("-portal") ? path.Substring(0, path.IndexOf("-portal")) : path.Substring(0, Math.Max(0, path.Length - 2)).TrimEnd('/'));
            int status = 200;
            string type = "text/plain; charset=utf-8", text = null, call = "";
            byte[] answer = null;
            lock (sync)
            {
                try
                {
                    if (path.EndsWith("-portal/ws/assistant"))
                    {
                        type = "text/xml; charset=utf-8";
                        text = Soap11(c.Request, baseUrl, ref status, ref call);
                    }
                    else if (path.EndsWith("-portal/edit"))
                        text = Edit(User(q["s"]), Need(q["f"]), c.Request.Headers["name"], ReadAll(c.Request.InputStream), q["c"] == "true", q["main"] == "true");
                    else if (path.EndsWith("-portal/fileCreate"))
                        text = NewAttachment(User(q["s"]), Need(q["c_id"]), q["name"] ?? "file", ReadAll(c.Request.InputStream), null, 1).Id;
                    else if (path.EndsWith("-portal/wseuc"))
                        text = Upload(User(q["s"]), Multipart(c.Request));
                    else if (path.EndsWith("/dispatch/wsfuc"))
                    {
                        User(q["s"]);
                        var part = Multipart(c.Request).First(p => p.Item2 != null);
                        text = NewFile(part.Item1, part.Item2);
                    }
                    else if (path.EndsWith("/dispatch/download"))
                    {
                        User(q["s"]);
                        if (!files.TryGetValue(q["f"] ?? "", out answer)) throw new Fault("file not found: " + q["f"]);
                        type = "application/octet-stream";
                        if (q["a"] == "true") c.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileNames[q["f"]] + "\"");
                    }
                    else if (path.EndsWith("cc") && c.Request.HttpMethod == "POST")
                        text = CreateCard(User(q["s"]), q["m"], Multipart(c.Request), baseUrl);
                    else if (c.Request.HttpMethod == "GET")
                    {
                        type = "text/html; charset=utf-8";
                        text = Page(path, q);
                    }
                    else
                        throw new FileNotFoundException(path);
                }
                catch (Exception e)
                {
                    status = e is FileNotFoundException ? 404 : 403;
                    text = "ERROR: " + e.Message;
                }
                if (Log != null) Log.WriteLine("{0} {1} -> {2} {3}", c.Request.HttpMethod, c.Request.Url.PathAndQuery, status, call);
            }
            answer = text != null ? Encoding.UTF8.GetBytes(text) : answer;
            try
            {
                c.Response.StatusCode = status;
                c.Response.ContentType = type;
                c.Response.ContentLength64 = answer.Length;
                c.Response.OutputStream.Write(answer, 0, answer.Length);
                c.Response.Close();
            }
            catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException || e is IOException)
            {
                // The server was stopped, or the client went away, before the answer was sent.
            }
        }

        static byte[] ReadAll(Stream s)
        {
            var m = new MemoryStream();
            s.CopyTo(m);
            return m.ToArray();
        }

        /// <summary>multipart/form-data as (name, file bytes or null, text).</summary>
        static List<Tuple<string, byte[], string>> Multipart(HttpListenerRequest r)
        {
            Encoding latin = Encoding.GetEncoding(28591);
            string body = latin.GetString(ReadAll(r.InputStream));
            string boundary = "--" + r.ContentType.Substring(r.ContentType.IndexOf("boundary=") + 9).Trim('"');
            var parts = new List<Tuple<string, byte[], string>>();
            foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None).Skip(1))
            {
                int h = part.IndexOf("\r\n\r\n");
                if (h < 0) break;
                string head = Encoding.UTF8.GetString(latin.GetBytes(part.Substring(0, h)));
                byte[] data = latin.GetBytes(part.Substring(h + 4, part.Length - h - 6));
                string name = Regex.Match(head, "; name=\"([^\"]*)\"").Groups[1].Value;
                parts.Add(head.Contains("filename=") ? Tuple.Create(name, data, (string)null) : Tuple.Create(name, (byte[])null, Encoding.UTF8.GetString(data)));
            }
            return parts;
        }

        Ent User(string sessionId)
        {
            if (sessionId != null && sessions.TryGetValue(sessionId, out Ent user)) return user;
            throw new Fault("session is not valid");
        }

        /// <summary>-portal/edit: the body as a new version of the attachment, or (c=true) as a new attachment beside it.</summary>
        string Edit(Ent user, Ent attachment, string encodedName, byte[] data, bool isNew, bool isMain)
        {
            string name = encodedName == null ? Resolve(attachment, "name") : Encoding.UTF8.GetString(Convert.FromBase64String(encodedName));
            Ent card = Find(Resolve(attachment, "card"));
            if (isMain && !Can(user, card.Type, "main")) throw new Fault("user cannot select main attachments");
            Ent a = isNew ? NewAttachment(user, card, name, data, null, 1)
                : NewAttachment(user, card, name, data, Resolve(attachment, "versionOf") ?? attachment.Id,
                    Versions(attachment).Max(v => int.Parse(Resolve(v, "versionNum") ?? "1")) + 1);
            if (isMain)
                foreach (Ent other in entities.Where(e => e.Type == "wf$CardAttachment" && Resolve(e, "card") == card.Id))
                    Set(other, "main", "BOOL", other == a ? "true" : "false");
            return a.Id;
        }

        /// <summary>-portal/wseuc: keeps the uploaded fields and files for the card-creation screen, answers its params.</summary>
        string Upload(Ent user, List<Tuple<string, byte[], string>> parts)
        {
            Ent upload = NewEnt("ws$Upload");
            foreach (var p in parts.Where(p => p.Item2 == null)) Set(upload, p.Item1, "STRING", p.Item3);
            Set(upload, "files", "STRING", string.Join(";", parts.Where(p => p.Item2 != null).Select(p => NewFile(p.Item1, p.Item2))));
            return "upload:" + upload.Id;
        }

        /// <summary>-portal/wscc and the older ...cc: a new card of meta class m from the fields, the files as its attachments; answers the card's URL.</summary>
        string CreateCard(Ent user, string meta, List<Tuple<string, byte[], string>> parts, string baseUrl)
        {
            if (!IsCard(meta) || !Can(user, meta, "create")) throw new Fault("not permitted: " + meta + ":create");
            Ent card = NewEnt(meta);
            Set(card, "state", "STRING", ",New,");
            Set(card, "locState", "STRING", "New");
            Set(card, "createTs", "DATE", Now());
            foreach (var p in parts.Where(p => p.Item2 == null)) card.F[p.Item1] = Infer(p.Item3);
            foreach (var p in parts.Where(p => p.Item2 != null)) NewAttachment(user, card, p.Item1, p.Item2, null, 1);
            return Url(baseUrl, card);
        }

        /// <summary>/open and any other page of the web client: names the screen and its params.</summary>
        static string Page(string path, System.Collections.Specialized.NameValueCollection q)
        {
            var sb = new StringBuilder("<html><head><title>web client</title></head><body><h1>");
            sb.Append(WebUtility.HtmlEncode(path.EndsWith("/open") ? "screen: " + q["screen"] : "web client " + path)).Append("</h1><ul>");
            foreach (string key in q.AllKeys.Where(k => k != "screen"))
                sb.Append("<li>").Append(WebUtility.HtmlEncode(key + ": " + q[key])).Append("</li>");
            return sb.Append("</ul></body></html>").ToString();
        }

        #endregion

        #region soap

        static string S(XElement e, string name)
        {
            XElement child = e.Elements().FirstOrDefault(x => x.Name.LocalName == name);
            return child == null ? null : child.Value;
        }

        static IEnumerable<XElement> Items(XElement e, string name)
        {
            return e.Elements().Where(x => x.Name.LocalName == name).SelectMany(x => x.Elements());
        }

        static XElement X(string name, params object[] content)
        {
            return new XElement(Ns + name, content);
        }

        static string Bool(bool value)
        {
            return value ? "true" : "false";
        }

        string Soap11(HttpListenerRequest r, string baseUrl, ref int status, ref string call)
        {
            XElement request = XDocument.Load(r.InputStream).Descendants().First(x => x.Name.LocalName == "Body").Elements().First();
            string method = Regex.Replace(request.Name.LocalName, "Request$", "");
            XElement body;
            call = method;
            try
            {
                body = X(method + "Response", Call(method, request, baseUrl));
            }
            catch (Exception e)
            {
                status = 500;
                call += ": " + e.Message;
                body = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", e.Message));
            }
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body)).ToString(SaveOptions.DisableFormatting);
        }

        object Call(string method, XElement q, string baseUrl)
        {
            switch (method)
            {
                case "Echo": return q.Value;
                case "GetAuthType": return Auth;
                case "GetCryptType": return Crypt;
                case "GetPublicKey": return Convert.ToBase64String(PublicKey());
                case "GetMaxFileSize": return maxFileSize.ToString();
                case "Login": return Login(S(q, "login"), S(q, "password"));
            }
            Ent user = User(S(q, "sessionId"));
            switch (method)
            {
                case "Logout":
                    sessions.Remove(S(q, "sessionId"));
                    return "true";
                case "IsPermittedEntity":
                    string[] target = S(q, "target").Split(':');
                    return Bool(Can(user, target[0], target[1]));
                case "IsCreateNewAttachmentFromAttachmentEnabled":
                    return Bool(Editable(user, CardOf(S(q, "entityId"), null)));
                case "IsUserCanSelectMainAttachments":
                    Ent card = CardOf(S(q, "entityId"), null);
                    return Bool(card != null && Can(user, card.Type, "main"));
                case "GetAttachmentName": // without the extension: the client adds that of the file it sends
                    return X("attachmentName", Path.GetFileNameWithoutExtension(Resolve(Need(S(q, "attachmentId")), "name")));
                case "ValidationAttachAction":
                    return Statuses(user, S(q, "attachId"), S(q, "cardId"));
                case "GetInfo":
                    return new object[] { X("login", Resolve(user, "login")), X("name", Resolve(user, "name")),
                        X("notifications", notifications.Where(n => (string)n["user"] == user.Id).Select(n => Notification(n, baseUrl))) };
                case "CreateEntity":
                case "SaveEntity":
                    string name = S(q, "entityName");
                    Ent e = method == "CreateEntity" ? null : Need(S(q, "entityId"));
                    if (e != null && !Is(e, name)) throw new Fault("entity " + e.Id + " is not " + name);
                    if (IsCard(name) && !Can(user, name, e == null ? "create" : "update")) throw new Fault("not permitted: " + name);
                    e = e ?? NewEnt(name);
                    foreach (XElement f in Items(q, "fields"))
                        Set(e, S(f, "name"), S(f, "type"), S(f, "type") == "STRING" ? WebUtility.UrlDecode(S(f, "value")) : S(f, "value"));
                    return new object[] { X("entityId", e.Id), X("url", Url(baseUrl, e)) };
                case "LoadEntity":
                    Ent found = Find(S(q, "entityId"));
                    return found != null && Is(found, S(q, "entityName")) ? Entity(found, q, baseUrl) : null;
                case "LoadListEntities":
                    return List(user, q).Select(x => Entity(x, q, baseUrl));
                case "GetBarcode":
                    Ent barcodeCard = CardOf(S(q, "entityId"), S(q, "cardId"));
                    if (barcodeCard == null) throw new Fault("card not found");
                    return X("barcode", Convert.ToBase64String(QrCode(barcodeCard.Id)));
                case "IsTaskFinished":
                    Ent task = CardOf(S(q, "fileId"), S(q, "cardId"));
                    return X("isFinished", Bool(task != null && Is(task, S(q, "entityName")) && Finished(task)));
                case "GetAllowCardTypes":
                    return cardTypes.Select(t => X("cardType", X("name", t["name"]), X("allowCreate", Bool((bool)t["allowCreate"]))));
            }
            throw new Fault("unknown call " + method);
        }

        string Login(string login, string password)
        {
            Ent user;
            if (Auth == "AD")
            {
                login = login.Substring(login.LastIndexOf('\\') + 1);
                password = Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(password), false));
                user = entities.FirstOrDefault(e => e.Type == "sec$User" && string.Equals(Resolve(e, "login"), login, StringComparison.OrdinalIgnoreCase));
                if (user != null && passwords[user.Id] != password) user = null;
            }
            else
                user = entities.FirstOrDefault(e => e.Type == "sec$User" && Resolve(e, "login") == login && Hash(passwords[e.Id]) == password);
            if (user == null) throw new Fault("wrong login or password");
            // The limit counts the users that hold a session: a user who has one always gets another.
            if (!sessions.ContainsValue(user) && sessions.Values.Distinct().Count() >= MaxUsers) throw new Fault("active user count exceeded");
            string id = Guid.NewGuid().ToString();
            sessions[id] = user;
            return id;
        }

        string Hash(string password)
        {
            byte[] hash = Crypt == "SHA"
                ? new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(Salt), 20000).GetBytes(20)
                : MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password));
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }

        /// <summary>The RSA public key as a DER SubjectPublicKeyInfo.</summary>
        byte[] PublicKey()
        {
            RSAParameters p = rsa.ExportParameters(false);
            byte[] algorithm = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
            byte[] key = Der(0x30, Der(0x02, new byte[] { 0 }.Concat(p.Modulus).ToArray()), Der(0x02, p.Exponent));
            return Der(0x30, algorithm, Der(0x03, new byte[] { 0 }, key));
        }

        static byte[] Der(byte tag, params byte[][] parts)
        {
            byte[] content = parts.SelectMany(x => x).ToArray();
            int n = content.Length;
            byte[] length = n < 128 ? new[] { (byte)n } : n < 256 ? new byte[] { 0x81, (byte)n } : new byte[] { 0x82, (byte)(n >> 8), (byte)n };
            return new[] { tag }.Concat(length).Concat(content).ToArray();
        }

        static byte[] QrCode(string text)
        {
            var writer = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.Common.EncodingOptions { Width = 150, Height = 150, Margin = 1 }
            };
            using (var bitmap = writer.Write(text))
            using (var m = new MemoryStream())
            {
                bitmap.Save(m, ImageFormat.Png);
                return m.ToArray();
            }
        }

        string Statuses(Ent user, string attachId, string cardId)
        {
            Ent card = CardOf(attachId, cardId), attachment = string.IsNullOrEmpty(attachId) ? null : Find(attachId);
            if (card == null) throw new Fault("card not found");
            bool editable = Editable(user, card);
            bool barcode = (bool)cardTypes.First(t => (string)t["name"] == card.Type)["barcode"];
            return "addQrCodeEnabled=" + Bool(barcode) + ";compareVersionsEnaled=" + Bool(attachment != null && Versions(attachment).Count > 1)
                + ";addAttachEnabled=" + Bool(editable) + ";addAttachVersionEnabled=" + Bool(editable && attachment != null);
        }

        XElement Notification(Dictionary<string, object> n, string baseUrl)
        {
            Ent card = Need((string)n["card"]), user = Need((string)n["user"]);
            return X("notification", X("id", n["id"]), X("date", n["date"]), X("description", n["description"]),
                X("card", X("id", card.Id), X("description", Resolve(card, "description") ?? Resolve(card, "taskName")), X("url", Url(baseUrl, card))),
                X("user", X("name", Resolve(user, "name")), X("login", Resolve(user, "login"))));
        }

        /// <summary>Entities of the meta class whose fields match every param name (any of its values; "null" matches an empty field).</summary>
        IEnumerable<Ent> List(Ent user, XElement q)
        {
            string name = S(q, "entityName");
            var filters = Items(q, "params").GroupBy(p => S(p, "name"), p => S(p, "type") == "STRING" ? WebUtility.UrlDecode(S(p, "value")) : S(p, "value"));
            return entities.Where(e => Is(e, name) && filters.All(f => f.Any(v =>
                v == "null" ? Resolve(e, f.Key) == null
                : string.Equals(Resolve(e, f.Key), v == "currentOrSubstitutedUserId" ? user.Id : v, StringComparison.OrdinalIgnoreCase)))).ToList();
        }

        XElement Entity(Ent e, XElement q, string baseUrl)
        {
            var fields = Items(q, "fields").Select(f => S(f, "name"))
                .Select(n => n == "id" ? new { n, v = new Val { T = "ID", V = e.Id } } : new { n, v = e.F.TryGetValue(n, out Val v) ? v : null })
                .Where(f => f.v != null)
                .Select(f => X("field", X("name", f.n), X("value", f.v.T == "STRING" ? WebUtility.UrlEncode(f.v.V) : f.v.V), X("type", f.v.T)));
            return X("entity", X("id", e.Id), X("url", Url(baseUrl, e)), X("fields", fields));
        }

        #endregion
    }
}
