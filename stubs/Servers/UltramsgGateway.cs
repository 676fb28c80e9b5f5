// A small working replacement of the Ultramsg WhatsApp gateway, which can't be had here. It listens on
// 127.0.0.1 for one instance and its token and takes the two form POSTs FRCom makes:
// /{instance}/messages/chat (token, to, body) and /{instance}/messages/document (token, to, filename,
// document as Base64 or an https link, caption). A Base64 document is kept as the file `filename` in the
// folder given at the start. It answers JSON with the message id, or an error with a 4xx status.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class UltramsgGateway : HttpStandIn
    {
        private readonly string instance, token, folder;
        private int lastId;

        public UltramsgGateway(int port, string instance, string token, string folder) : base(port)
        {
            this.instance = instance;
            this.token = token;
            this.folder = folder;
        }

        protected override int Answer(HttpListenerRequest request, string path, string body, out JObject answer)
        {
            int status = Handle(path.Split('/'), HttpUtility.ParseQueryString(body), out string error);
            answer = status == 200
                ? new JObject { ["sent"] = "true", ["message"] = "ok", ["id"] = ++lastId }
                : new JObject { ["error"] = error };
            return status;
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
