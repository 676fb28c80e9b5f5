/*
 * Wraps a point-of-sale payment HTTP API in a COM-visible class whose public methods take their
 * inputs from the instance properties. Each operation builds a JSON body and signs it with
 * SHA-256withRSA using the private key held in PrivateKeyBase64. It stores that signature in a
 * static field, and SendRequest then POSTs the body with the signature in the X-Signature header.
 * Activation has to run first, or PrivateKeyBase64 has to be set, because it creates the key pair.
 * After that comes invoice creation, then payment initiation, which records the payment GUID and
 * operation number, then payment confirmation, which sends them back. Refund initiation likewise
 * records the refund invoice number that refund confirmation needs. Failures appear in a
 * FastReport message box and the method returns false.
 */
using System;
using FastReport.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1.Pkcs;
using System.Text;
using RestSharp;

using System.Runtime.InteropServices;
using Method = RestSharp.Method;

namespace MTN
{
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ProgId("MTN.MTN_V4")]
    [Guid("9F83AE6A-3B7E-4468-91FE-0151FF1FC391")]
    [ComVisible(true)]
    public class MTN_V4 : _MTN_V4
    {
        /// <summary>
        /// Read once, when the class is first used; the MTN_URL environment variable overrides a
        /// built-in default, and every request is posted to this host.
        /// </summary>
        private static string URL = Environment.GetEnvironmentVariable("MTN_URL") ?? "https://cashmobile.mtnsyr.com:9000";
        public string terminalId { get; set; }
        public string activationCode { get; set; }
        public string serialNumber { get; set; }
        public int invoiceAmount { get; set; }
        public int invoiceProcessId { get; set; }
        public string userPhone { get; set; }
        public string userCode { get; set; }
        public string BillID { get; set; }
        /// <summary>
        /// Base64 of the DER-encoded PKCS#8 private key; GenerateRSAKeys sets it and SignData reads
        /// it. Its public setter lets a caller supply a saved key instead of activating again.
        /// </summary>
        public string PrivateKeyBase64 { get; set; }
        /// <summary>
        /// Operation number returned by payment initiation and sent back unchanged by PayConfirm.
        /// </summary>
        public long paymentOperationNumber { get; set; }
        /// <summary>
        /// Refund invoice number returned by RefundInit and sent as invoiceNumber by RefundConfirm.
        /// </summary>
        public int RefundInvoice { get; set; }
        public static string acceptLanguage = "ar";

        // Fields
        private static string paymentGuid = "";
        /// <summary>
        /// Static, so all instances share it; each operation overwrites it with the signature of
        /// its own body just before calling SendRequest, which reads it.
        /// </summary>
        private static string signature = "";
        private static RsaKeyPairGenerator rsa = new RsaKeyPairGenerator();
        // Methods
        private AsymmetricCipherKeyPair GenerateRSAKeys()
        {
            // The catch returns this pair, which is still null if generation failed; Activate then
            // throws on .Public and reports the error through its own catch.
            AsymmetricCipherKeyPair pair = null;
            SecureRandom random;
            try
            {
                random = new SecureRandom();

                // The generator is static and is re-initialised on every call, so each activation
                // makes a new 2048-bit key pair.
                rsa.Init(new KeyGenerationParameters(random, 2048));
                pair = rsa.GenerateKeyPair();

                // Converts the private key to a PKCS#8 PrivateKeyInfo, DER-encodes it and keeps it
                // as Base64, so SignData can rebuild the key from text alone.
                byte[] privateKeyBytes = PrivateKeyInfoFactory.CreatePrivateKeyInfo(pair.Private).ToAsn1Object().GetDerEncoded();
                PrivateKeyBase64 = Convert.ToBase64String(privateKeyBytes);
                return pair;
            }
            catch (Exception ex)
            {
                FRMessageBox.Information("mtn GenerateRSAKeys :" + ex.Message);
                return pair;
            }
        }

        private string SignData(string data)
        {

            try
            {
                // Reverses the encoding done in GenerateRSAKeys: Base64 to DER to PrivateKeyInfo
                // to a key parameter; null or malformed key text throws and ends in the catch
                // below.
                AsymmetricKeyParameter keyParameter = PrivateKeyFactory.CreateKey(PrivateKeyInfo.GetInstance(Asn1Object
                   .FromByteArray(Convert.FromBase64String(PrivateKeyBase64))));

                byte[] dataBytes = Encoding.UTF8.GetBytes(data);
               
                // RSA PKCS#1 v1.5 signature over the SHA-256 digest of the UTF-8 bytes of exactly
                // the string passed in.
                ISigner signer = SignerUtilities.GetSigner("SHA-256withRSA");
                signer.Init(true, keyParameter);
                signer.BlockUpdate(dataBytes, 0, dataBytes.Length);
                return (Convert.ToBase64String(signer.GenerateSignature()));
            }
            catch (Exception ex)
            {

                FRMessageBox.Information("error in mtn SignData : " + ex.Message);
                // On failure the empty string becomes the signature, so the request is still sent,
                // with an empty X-Signature header.
                return "";
            }
        }
      
        private static byte[] HashString(string inputString)
        {
          using (SHA256 sha256 = SHA256.Create())
          {
             byte[] inputBytes = Encoding.UTF8.GetBytes(inputString);
            return sha256.ComputeHash(inputBytes);
          }
        }

        /// <summary>
        /// Posts to URL + "/" + endPoint, also sending the endpoint as the Request-Name header and
        /// terminalId as the Subject header. Returns the raw response body, or text starting
        /// "Exception" if the call throws.
        /// </summary>
        private string SendRequest(string jsonRequestBody, string endPoint)
        {
            string content = "";
            try
            {
                var client = new RestClient(URL);

                var request = new RestRequest("/" + endPoint, RestSharp.Method.POST);
                request.AddHeader("content-type", "application/json");
                request.AddHeader("Subject", terminalId);
                request.AddHeader("Request-Name", endPoint);
                request.AddHeader("X-Signature", signature);
                request.AddHeader("Accept-Language", acceptLanguage);
               request.AddJsonBody(jsonRequestBody);
                
                // In milliseconds: 500000 ms is 8 minutes 20 seconds.
                request.Timeout = 500000;
              
                IRestResponse response = client.Execute(request, Method.POST);

                    // The content goes back unchecked. An empty body makes Activate and
                    // CreateInvoice return false. The other operations pass any body to
                    // JObject.Parse, so non-JSON text throws there and is reported by their catch
                    // blocks.
                    if (response != null)
                    {
                        content = response.Content;
                    }
                    else
                    {
                        content = "error response is null";
                    }
                
                return content;
            }
            catch (Exception ex)
            {
                FRMessageBox.Information("Exception SendRequest " + endPoint + ex.Message + content);
                return "Exception  SendRequest "+ endPoint +ex.Message;
            }
        }
        /// <summary>
        /// Runs Activate on the calling thread and returns its result.
        /// </summary>
        public bool  AcyncActivate()
        {
            return Activate();
        }
        private bool Activate()
        {
            
            
            bool result = false;
            try
            {

                // Generating the keys also sets PrivateKeyBase64 as a side effect, which SignData
                // below relies on; the public half is sent as Base64 of its DER
                // SubjectPublicKeyInfo.
                string publicKeyBase64 = Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(GenerateRSAKeys().Public).ToAsn1Object().GetDerEncoded());
                // The body's terminalId field carries serialNumber, while the terminalId property
                // travels separately in the Subject header.
                string jsonBody = JsonConvert.SerializeObject(new { publicKey = publicKeyBase64, activationCode, terminalId = serialNumber });

               
                // The activation body is signed with the new private key, whose public half is
                // inside that same body.
                signature = SignData(jsonBody);

                string activateResponseJSON = SendRequest(jsonBody, "pos_web/pos/activate");

                if (!string.IsNullOrEmpty(activateResponseJSON))
                {

                    dynamic activateResponse = JObject.Parse(activateResponseJSON);
                    // Any non-zero Errno shows the server's Error text and leaves result false.
                    if (activateResponse["Errno"] != 0)
                    {
                        FRMessageBox.Information((string)activateResponse.Error);
                    }
                    else
                    {
                        result = true;
                    }
                }
                
                return result;
            }
            catch (Exception ex)
            {
                FRMessageBox.Information("Exception Activate  :" + ex.Message);
                return false;
            }

        }
        public bool AcyncCreateInvoice()
        {

            return CreateInvoice();
        }


        private bool CreateInvoice()
        {
            try
            {
                bool result = false;
                // The amount goes out as a whole number, and the invoice is set to expire 20
                // minutes after creation.
                string jsonBody = JsonConvert.SerializeObject(new
                {
                    amount = invoiceAmount,
                    invoiceProcessId = invoiceProcessId,
                    expireMinutes = 20
                });

          
                signature = SignData(jsonBody);

                string invoiceResponseJSON = SendRequest(jsonBody, "pos_web/invoice/create");

                if (!string.IsNullOrEmpty(invoiceResponseJSON))
                {
                    dynamic invoiceResponse = JObject.Parse(invoiceResponseJSON);
                    if (invoiceResponse != null)
                    {
                        if (invoiceResponse["Errno"] != 0)
                        {
                            // Errno 409 counts as success just like 0; any other non-zero code
                            // returns false without showing a message.
                            if (invoiceResponse["Errno"] == 409)
                            {
                                result = true;
                            }
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                FRMessageBox.Information("Exception  in create invoice method" + ex.Message);
                return false;
            }

        }
        public bool InitiatePayment()
        {

            return PayInit();
        }
        private bool PayInit()
        {
            try
            {
                bool result = false;
                // Strips dashes from BillID; for example "ab-12-cd" becomes "ab12cd". A null
                // BillID throws here, and the catch returns false.
                string guid = BillID.Replace("-", "");
                // Stored before the request is sent, so the static paymentGuid holds this value
                // even if initiation fails.
                paymentGuid = guid;

                string jsonBody = JsonConvert.SerializeObject(new { invoiceProcessId = invoiceProcessId, userPhone = userPhone, paymentGuid = guid });
                 signature = SignData(jsonBody);

                string initResponseJSON = SendRequest(jsonBody, "pos_web/payment_phone/initiate");

                dynamic initResponse = JObject.Parse(initResponseJSON);
                if (initResponse["Errno"] != 0)
                {

                    FRMessageBox.Information((string)initResponse.Error ?? "");
                }
                else
                {
                    paymentGuid = guid;
                    // The response's OperationNumber is converted to long and kept for PayConfirm.
                    paymentOperationNumber = initResponse.OperationNumber;
                    result = true;
                }
                return result;
            }
            catch (Exception ex)
            {
                FRMessageBox.Information("Exception in PayInit  method" + ex.Message);
                return false;
            }
        }
        public bool ConfirmPayment()
        {
            return PayConfirm();
        }

        private bool PayConfirm()
        {
            try
            {
                bool result = false;

                // The user code is hashed with SHA-256 over its UTF-8 bytes and sent only as
                // Base64: the 32-byte digest always encodes to 44 characters.
                string hashBase64String = Convert.ToBase64String(HashString(userCode));

                // The activationCode field carries the paymentGuid saved by PayInit, so PayInit
                // must have run earlier in this process for the confirmation to refer to the same
                // payment.
                string jsonBody = JsonConvert.SerializeObject(new { userPhone = userPhone, activationCode = paymentGuid, operationNumber = paymentOperationNumber, invoiceProcessId = invoiceProcessId, userPublicCode = hashBase64String });

                signature = SignData(jsonBody);

                string confirmResponseJSON = SendRequest(jsonBody, "pos_web/payment_phone/confirm");

                dynamic confirmResponse = JObject.Parse(confirmResponseJSON);
                if (confirmResponse["Errno"] != 0)
                {

                    FRMessageBox.Information((string)confirmResponse.Error);
                }
                else
                {
                    result = true;
                }
                return result;
            }
            catch (Exception ex)
            {
                FRMessageBox.Information("Exception in PayConfirm  method" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Asks the server to start refunding the invoice identified by invoiceProcessId; on
        /// success it stores the returned refund invoice number.
        /// </summary>
        public bool RefundInit()
        {
            try
            {
                bool result = false;


                string jsonBody = JsonConvert.SerializeObject(new { invoiceProcessId = invoiceProcessId });

                signature = SignData(jsonBody);

                string responseJSON = SendRequest(jsonBody, "pos_web/invoice/refund/initiate");

                dynamic response = JObject.Parse(responseJSON);
                if (response["Errno"] != 0)
                {

                    FRMessageBox.Information((string)response.Error ?? "");

                }
                else
                {

                    // RefundInvoice from the response is converted to int and later sent by
                    // RefundConfirm.
                    RefundInvoice = response.RefundInvoice;

                    result = true;
                }
                return result;
            }
            catch (Exception ex)
            {
                FRMessageBox.Information("Exception in Refund Init  method" + ex.Message);
                return false;
            }
        }
        public bool RefundConfirm()
        {
            try
            {
                bool result = false;

                // If RefundInit has not succeeded and the caller has not set RefundInvoice, the
                // default 0 is sent as invoiceNumber.
                string jsonBody = JsonConvert.SerializeObject(new { invoiceProcessId = invoiceProcessId, invoiceNumber = RefundInvoice });

                signature = SignData(jsonBody);

                string responseJSON = SendRequest(jsonBody, "pos_web/invoice/refund/confirm");

                dynamic response = JObject.Parse(responseJSON);
                // A non-zero Errno shows the server's Error text, or nothing if it is absent, and
                // returns false.
                if (response["Errno"] != 0)
                {

                    FRMessageBox.Information((string)response.Error ?? "");

                }
                else
                {

                    result = true;
                }
                return result;
            }
            catch (Exception ex)
            {
                FRMessageBox.Information("Exception in Refund Confirm  method" + ex.Message);
                return false;
            }
        }


    }
}
