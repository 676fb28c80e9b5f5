// A small working replacement of the MTN cash-mobile payment service, which can't be had here, written from
// MTN_V4's calls. It listens on 127.0.0.1 and takes the six POST requests the client makes. Each must come
// from a terminal (the Subject header) whose X-Signature (SHA256withRSA, Base64, over the raw body) checks
// with the public key that terminal sent when it activated. The customer's one-time code for a payment goes
// out as an SMS would, as a line on the writer given at the start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace Servers
{
    public class MtnService : HttpStandIn
    {
        private class Invoice
        {
            public bool Paid;
            public long Operation;
            public string PaymentGuid;
            public string CodeHash;
            public int Refund;
        }

        private readonly TextWriter sms;
        private readonly Dictionary<string, AsymmetricKeyParameter> terminals = new Dictionary<string, AsymmetricKeyParameter>();
        private readonly Dictionary<string, Invoice> invoices = new Dictionary<string, Invoice>();
        private readonly Random random = new Random();
        private long lastOperation = 7000;
        private int lastRefund = 300;

        public MtnService(int port, TextWriter sms) : base(port)
        {
            this.sms = sms;
        }

        protected override int Answer(HttpListenerRequest request, string path, string body, out JObject answer)
        {
            try
            {
                answer = Handle(path, request.Headers["Subject"], request.Headers["X-Signature"], body);
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is ArgumentException || e is InvalidCastException)
            {
                answer = Error(400, "Malformed request: " + e.Message);
            }
            return 200;
        }

        private JObject Handle(string endPoint, string terminal, string signature, string body)
        {
            JObject request = JObject.Parse(body);
            AsymmetricKeyParameter key;
            if (endPoint == "pos_web/pos/activate")
            {
                if (string.IsNullOrEmpty((string)request["activationCode"]) || string.IsNullOrEmpty(terminal))
                    return Error(400, "The terminal and its activation code are required");
                key = PublicKeyFactory.CreateKey(Convert.FromBase64String((string)request["publicKey"]));
            }
            else if (terminal == null || !terminals.TryGetValue(terminal, out key))
                return Error(401, "The terminal is not activated");
            ISigner verifier = SignerUtilities.GetSigner("SHA-256withRSA");
            verifier.Init(false, key);
            byte[] data = Encoding.UTF8.GetBytes(body);
            verifier.BlockUpdate(data, 0, data.Length);
            if (string.IsNullOrEmpty(signature) || !verifier.VerifySignature(Convert.FromBase64String(signature)))
                return Error(403, "The signature does not match the body");

            string id = terminal + "/" + (int?)request["invoiceProcessId"];
            invoices.TryGetValue(id, out Invoice invoice);
            switch (endPoint)
            {
                case "pos_web/pos/activate":
                    terminals[terminal] = key;
                    return Ok();
                case "pos_web/invoice/create":
                    if (invoice != null)
                        return Error(409, "The invoice already exists");
                    invoices[id] = new Invoice();
                    return Ok();
                case "pos_web/payment_phone/initiate":
                case "pos_web/payment_phone/confirm":
                    if (invoice == null)
                        return Error(404, "No such invoice");
                    if (invoice.Paid)
                        return Error(410, "The invoice is already paid");
                    if (endPoint.EndsWith("initiate"))
                    {
                        string code = random.Next(100000, 1000000).ToString();
                        invoice.Operation = ++lastOperation;
                        invoice.PaymentGuid = (string)request["paymentGuid"];
                        invoice.CodeHash = Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(code)));
                        sms.WriteLine("SMS to {0}: your payment code is {1}", request["userPhone"], code);
                        return Ok("OperationNumber", invoice.Operation);
                    }
                    if (invoice.Operation == 0 || (long)request["operationNumber"] != invoice.Operation || (string)request["activationCode"] != invoice.PaymentGuid)
                        return Error(404, "No such payment");
                    if ((string)request["userPublicCode"] != invoice.CodeHash)
                        return Error(402, "The customer code is wrong");
                    invoice.Paid = true;
                    return Ok();
                case "pos_web/invoice/refund/initiate":
                    if (invoice == null || !invoice.Paid)
                        return Error(404, "No paid invoice to refund");
                    invoice.Refund = ++lastRefund;
                    return Ok("RefundInvoice", invoice.Refund);
                case "pos_web/invoice/refund/confirm":
                    if (invoice == null || invoice.Refund == 0 || (int)request["invoiceNumber"] != invoice.Refund)
                        return Error(404, "No such refund");
                    invoices.Remove(id);
                    return Ok();
            }
            return Error(404, "Unknown request " + endPoint);
        }

        private static JObject Ok(string name = null, object value = null)
        {
            var answer = new JObject { ["Errno"] = 0 };
            if (name != null)
                answer[name] = JToken.FromObject(value);
            return answer;
        }

        private static JObject Error(int errno, string text)
        {
            return new JObject { ["Errno"] = errno, ["Error"] = text };
        }
    }
}
