// A small working replacement of the Ultramsg WhatsApp gateway, which can't be had here. It listens on
// 127.0.0.1 for one instance and its token and takes the two form POSTs FRCom makes:
// /{instance}/messages/chat (token, to, body) and /{instance}/messages/document (token, to, filename,
// document as Base64 or an https link, caption). A Base64 document is kept as the file `filename` in the
// folder given at the start. It answers JSON with the message id, or an error with a 4xx status.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class UltramsgGateway : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string instance, token, folder;
        private int lastId;

        public UltramsgGateway(int port, string instance, string token, string folder)
        {
            this.instance = instance;
            this.token = token;
            this.folder = folder;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;  // stopped
                }
                NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                int status = Handle(context.Request.Url.AbsolutePath.Trim('/').Split('/'), form, out string error);
                var answer = status == 200
                    ? new JObject { ["sent"] = "true", ["message"] = "ok", ["id"] = Interlocked.Increment(ref lastId) }
                    : new JObject { ["error"] = error };
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private int Handle(string[] path, NameValueCollection form, out string error)
        {
            error = null;
            string kind = path.Length == 3 && path[0] == instance && path[1] == "messages" ? path[2] : null;
            if (kind != "chat" && kind != "document")
                error = "No such instance or request";
            else if (form["token"] != token)
                error = "The token is wrong for this instance";
            else if (string.IsNullOrEmpty(form["to"]))
                error = "'to' is required";
            else if (kind == "chat" && string.IsNullOrEmpty(form["body"]))
                error = "'body' is required";
            else if (kind == "document" && (string.IsNullOrEmpty(form["filename"]) || string.IsNullOrEmpty(form["document"])))
                error = "'filename' and 'document' are required";
            if (error != null)
                return kind == null ? 404 : error.StartsWith("The token") ? 401 : 400;
            if (kind == "document" && !form["document"].StartsWith("https://"))
            {
                byte[] document;
                try
                {
                    document = Convert.FromBase64String(form["document"]);
                }
                catch (FormatException)
                {
                    error = "'document' is neither Base64 nor an https link";
                    return 400;
                }
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(form["filename"])), document);
            }
            return 200;
        }
    }
}
